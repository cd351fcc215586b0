/*
 * Shows a screen that keeps the app awake while assets are downloaded again, then leaves on its
 * own when the download ends. Initialize turns simple-download mode off and disables sleep, and
 * Release turns both back, so the two calls are paired. Loading instantiates a back-collider
 * prefab under the 2D anchor at panel depth 80. Opening goes straight to MAIN, whose Begin starts
 * the re-download and whose Main polls it each frame until a RETURN touch event is sent.
 */
using UnityEngine;
using Network;
public class appHomeDownloadView : sysViewBase
{
	/// <summary>
	/// Depth given to the instantiated back collider's UIPanel in StateLoad_End.
	/// </summary>
	private const int PANEL_DEPTH = 80;
	private readonly string RESOURCE_PATH = "Prefabs/UI/Panel_Backcollider.prefab";

	/** フェイズ */
	protected enum Phase
	{
		NONE,
		DOWNLOAD,
	}

	/// <summary>
	/// Sub-phase inside the MAIN state; SetPhase also resets the shared state timer and step
	/// counter.
	/// </summary>
	private Phase m_Phase;
	/// <summary>
	/// Instance of the back-collider prefab; this view owns it and destroys it in Release.
	/// </summary>
	private GameObject m_BackCollider;

	/** 
	 * @brief	コンストラクタ.
	 */
	public appHomeDownloadView( string id ) : 
		base( id )
	{
	}

	/** 
	 * @brief	初期化.
	 */
	public override void Initialize( sysViewController controller )
	{
		base.Initialize( controller );

		// タッチイベント定義の初期化
		touchEvent.Initialize( (int)TouchEvent.MAX );
		// RETURN is registered only for MAIN, which is the state that StateMain_Download sends it
		// from.
		touchEvent.SetProcess( (int)State.MAIN, TouchEvent.RETURN, OnTouchReturn );
		// ダウンロードの開始
		appAsset.instance.SetSimpleDownload( false );
		// アプリをスリープさせない
		appGameManager.instance.SetSleep( sysGameManager.Sleep.NEVER_SLEEP );
	}

	/** 
	 * @brief	リソースの解放.
	 */
	public override void Release()
	{
		base.Release();

		if(m_BackCollider != null){
			// DestroyImmediate removes the object at once rather than at the end of the frame.
			GameObject.DestroyImmediate(m_BackCollider);
			m_BackCollider = null;
		}

		// ダウンロード完了を受ける
		appAsset.instance.SetSimpleDownload( true );
		// Restores the sleep setting that Initialize replaced with NEVER_SLEEP.
		appGameManager.instance.SetSleep( sysGameManager.Sleep.SYSTEM_SETTING );
	}

	/** 
	 * @brief	 フェイズ管理.
	 */
	protected void SetPhase( Phase phase )
	{
		m_Phase = phase;
		// Reset so that timing and step logic in the new phase start from zero.
		m_State.time = 0.0f;
		m_State.proc = 0;
	}

	/** 
	 * @brief	 フェイズ取得.
	 */
	protected Phase GetPhase()
	{
		return m_Phase;
	}

	/** 
	 * @brief	ロードステートの開始.
	 */
	protected override void StateLoad_Begin( sysStateMachine state )
	{
		// The request is keyed by the view id, the same key StateLoad_End reads back.
		m_Requests.Add( GetId(), appAsset.loader.LoadBuiltin( true, RESOURCE_PATH, null ) );
	}
	/** 
	 * @brief	ロードステートの終了.
	 */
	protected override void StateLoad_End( sysStateMachine state )
	{
		var info = m_Requests.GetLoadedInfo( GetId() );
		if( info != null )
		{
			// Each step is null-checked, so a failed load or instantiate leaves m_BackCollider
			// null and Release skips it.
			GameObject go = info.unityObject as GameObject;
			if (go != null) {
					GameObject svc = GameObject.Instantiate(go) as GameObject;
					if (svc != null) {
							NGUIUtil.ChangeParentNGUI (svc.transform, appUIRootContainer.Anchor2D);
							m_BackCollider=svc; 
							UIPanel panel = svc.GetComponent<UIPanel> ();
							if (panel != null) panel.depth = PANEL_DEPTH;
					}
			}
		}
	}
	/** 
	 * @brief	開くステートの開始.
	 */
	protected override void StateOpen_Begin( sysStateMachine state )
	{
	}
	/** 
	 * @brief	開くステートの実行.
	 */
	protected override void StateOpen_Main( sysStateMachine state )
	{
		// No opening animation, so the view asks for MAIN on its first update.
		state.RequestState( State.MAIN );
	}
	/** 
	 * @brief	開くステートの終了.
	 */
	protected override void StateOpen_End( sysStateMachine state )
	{
		base.StateOpen_End( state );
	}
	/** 
	 * @brief	閉じるステートの開始.
	 */
	protected override void StateClose_Begin( sysStateMachine state )
	{
	}
	/** 
	 * @brief	閉じるステートの実行.
	 */
	protected override void StateClose_Main( sysStateMachine state )
	{
		state.RequestState( State.IDLE );
	}
	/** 
	 * @brief	閉じるステートの終了.
	 */
	protected override void StateClose_End( sysStateMachine state )
	{
		m_CloseEnd = true;
	}

	/** 
	 * @brief	メインステートの開始.
	 */
	protected override void StateMain_Begin( sysStateMachine state )
	{
		base.StateMain_Begin( state );

		// The download starts only on entering MAIN, after the back collider has been set up.
		appAsset.instance.StartReDownload();
		SetPhase( Phase.DOWNLOAD );
	}
	/** 
	 * @brief	メインステートの実行.
	 */
	protected override void StateMain_Main( sysStateMachine state )
	{
		base.StateMain_Main( state );

		// フェイズ処理
		switch( m_Phase )
		{
		case Phase.DOWNLOAD: // アセットのダウンロード
			// Polled every frame while in DOWNLOAD; once IsDownloading reports false, it sends
			// RETURN to the OnTouchReturn handler bound in Initialize.
			StateMain_Download();
			break;
		}
	}
	//==============================================================================
// Download
	//==============================================================================
	protected virtual void StateMain_Download()
	{
		// ダウンロード中なら待機
		if( appAsset.instance.IsDownloading() ) return;

		// ダウンロードが終了したので戻る
		touchEvent.Send( TouchEvent.RETURN );
	}

	//==============================================================================
// 内部クラス
//==============================================================================
	private enum TouchEvent
	{
		/// <summary>
		/// Index 0 of the touch table that Initialize sizes with MAX.
		/// </summary>
		RETURN = 0,
		MAX,
	}
}
