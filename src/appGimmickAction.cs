/*
 * Typed base for gimmick actions: it maps the Type enum onto the integer action ids of
 * sysActionBase and keeps the owning gimmick plus a target object cached from owner.target. Each
 * frame, OnUpdate first asks IsUpdatePause. While paused it requests NUT, unless this already is
 * the NUT action, and skips Update. Otherwise it calls the virtual Update that subclasses
 * override. OnBegin and OnChangeTarget both re-read the target object.
 */
using UnityEngine;

/**
 * ギミック振る舞いクラス.
 */
public class appGimmickAction : sysActionBase 
{

	public enum Type
	{
		NONE,
		NUT,		// 待機
		ACTION,		// 行動
		DEAD,		// 倒された
		MAX,
	}

	// オーナー.
	protected appGimmick m_Owner;

	// ターゲットとなるオブジェクト.
	protected object m_TargetObject;


	public appGimmickAction( string name, Type type, appGimmick owner )
	: base( (int)type, name )
	{
		m_Owner = owner;
	}

	public Type actionType
	{
		get { return (Type)type; }
	}

	/**
	 * 初期化処理.
	 */
	public override bool Initialize( sysActionController controller )
	{
		if( !base.Initialize( controller ) ){
			return false;
		}

		return true;
	}

	/**
	 * 終了処理.
	 */
	public override void Release()
	{
		base.Release();
	}
	
	/**
	 * 更新処理.
	 */
	public virtual void Update()
	{
	}

	/**
	 * アニメーションスタート番号を取得する.
	 */
	public virtual int SetIndex( int startIndex ){
		return startIndex;
	}

	/**
	* 指定の行動に変更できるかどうか.
	*/
	public virtual bool IsActionChangeTo(Type actionType)
	{
		return base.IsActionChangeTo((int)actionType);
	}

	/// <summary>
	/// The integer form is cast and sent to the Type overload, so subclass overrides of the Type
	/// form apply. The Type form here calls the base integer version, so the two don't recurse.
	/// </summary>
	public override bool IsActionChangeTo(int actionType)
	{
		return IsActionChangeTo((Type)actionType);
	}

	public virtual bool IsActionChangeFrom(Type actionType)
	{
		return base.IsActionChangeFrom((int)actionType);
	}

	public override bool IsActionChangeFrom(int actionType)
	{
		return IsActionChangeFrom((Type)actionType);
	}

	// 更新一時停止.

	public virtual bool IsUpdatePause()
	{
		// 操作アクションが一時停止中は何もしない.
		if( m_Owner.IsActionPause() ){
			return true;
		}
		return false;
	}

	/**
	 * 行動開始.
	 */
	public override void OnBegin()
	{
		base.OnBegin();

		m_TargetObject = m_Owner.target.GetObject();
	}

	/**
	 * 行動更新.
	 */
	public override void OnUpdate()
	{
		base.OnUpdate();

		if( IsUpdatePause() ){
			if( actionType != Type.NUT )
			{
				m_Owner.RequestAction( Type.NUT );
			}
			return;
		}

		Update();
	}

	/**
	 * 行動終了.
	 */
	public override void OnEnd()
	{
		base.OnEnd();
	}

	public virtual void OnChangeTarget()
	{
		m_TargetObject = m_Owner.target.GetObject();
	}
}
