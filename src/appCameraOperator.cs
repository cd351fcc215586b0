/*
 * Scene camera operator that stores itself as the static instance in Awake. Through UpdateImpl it
 * writes each computed camera position onto the main camera and then updates the local team's
 * stage fog from that camera. The follow camera reads its serialized far offset and scale to place
 * the far background layer.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Game/Camera/appCameraOperator")]
public class appCameraOperator : sysCameraOperator {
	#region Fields
	private static appCameraOperator m_Instance		= null;
	[SerializeField] private Vector3 m_FarOffset	= Vector3.zero;
	[SerializeField] private float m_FarScale		= 0f;
	private Transform m_MainTransform				= null;
	#endregion

	#region Properties
	public static appCameraOperator		instance			{ get{ return m_Instance;	} }
	public Vector3	farOffset		{ get{ return m_FarOffset;	} }
	public float	farScale		{ get{ return m_FarScale;	} }
	#endregion // Properties

	#region MonoBehaviour functions
	protected override void Awake()
	{
		base.Awake();
		m_Instance = this;
	}
	#endregion // MonoBehaviour functions

	#region Functions
	public override void Initialize()
	{
		base.Initialize();
		// Initialize must run before UpdateImpl; until it has run, the position write is skipped.
		m_MainTransform = Camera.main.transform;	}
	
	public override void Release()
	{
		base.Release();
	}

	protected override void UpdateImpl( Vector3 pos )
	{
		if( m_MainTransform != null ) {
			m_MainTransform.position = pos;
		}
		if( appTeamManager.localTeam != null )
		{
			appStageSetting stageSetting = appTeamManager.localTeam.GetStageSetting();
			if( stageSetting != null )
			{
				stageSetting.FogUpdate( m_MainTransform );
			}
		}
	}
	#endregion // Functions
}
