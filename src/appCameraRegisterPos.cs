/*
 * Fixed camera that holds a registered position: Initialize copies the operator's position and
 * lens shift, and Update never moves it.
 */
using UnityEngine;
//! 登録ポジションで固定カメラ
public class appCameraRegisterPos : sysCameraBase
{
	Vector3		m_Pos	= Vector3.zero;

	//! コンストラクタ
	public appCameraRegisterPos( string name ) : base( name )
	{
	}

	//! 初期化
	public override void Initialize()
	{
		base.Initialize();

		m_Pos		= appCameraOperator.instance.GetPos();
		m_LensShift	= appCameraOperator.instance.GetLensShift();
	}
	
	//! 更新
	public override void Update()
	{
	}

	//! 座標を取得
	public override Vector3 GetPos()
	{
		Vector3 pos	= m_Pos;
		return pos;
	}

	//! 座標をセット
	public override void SetPos( Vector3 pos )
	{
		m_Pos	= pos;
	}

	//! 有効化
	public override void OnEnabled()
	{
		// When re-enabled, the camera takes the operator's current x and y but keeps its own z.
		float	z	= m_Pos.z;
		m_Pos		= appCameraOperator.instance.GetPos();
		m_Pos.z		= z;
	}

	//! 無効化
	public override void OnDisabled()
	{
	}
}
