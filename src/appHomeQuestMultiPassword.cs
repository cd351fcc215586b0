/*
 * Shows a dialog where the player types a numeric passcode for a multiplayer room and, on confirm,
 * stores it in player prefs. The prefab load builds the button container, the open/close
 * controller and the input hooks, then hides the root until the open state shows it and plays the
 * open animation. The open and close states wait on that controller before moving to main or idle.
 * Both buttons pop the view and turn off the input collider; OK saves the code only when it parses
 * within range.
 */
using UnityEngine;

public class appHomeQuestMultiPassword : sysViewBase
{
	#region enums
	// タッチイベント
	private enum TouchEvent
	{
		RETURN = 0,
		OK,
		MAX
	}
	#endregion enums

	#region members

	private appUIButtonContainer		m_BtnContainer;
	private appUiOpenCloseController	m_OpenClose;

	private UIInput						m_InputPass;
	/// <summary>
	/// The input field's collider, switched on and off with input enabling so the field ignores
	/// taps while input is off.
	/// </summary>
	private Collider2D					m_Collider;

	// 各ウィンドウプレハブ
	private readonly string RESOURCE_PATH		= "Prefabs/UI/Quest/Panel_QuestMultiPassword.prefab";
	#endregion members

	#region function
	/*
	 * コンストラクタ
	 */
	public appHomeQuestMultiPassword( string id )
	: base(id)
	{
	}

	/*
	 * 初期化
	 */
	public override void Initialize( sysViewController controller )
	{
		base.Initialize( controller );

		// The table is sized by MAX so that each TouchEvent value has a slot.
		touchEvent.Initialize( (int)TouchEvent.MAX );
		touchEvent.SetProcess( (int)TouchEvent.RETURN,		TouchEvent.RETURN,		OnTouchReturn);
		touchEvent.SetProcess( 0,			TouchEvent.OK,			OnOK);
	}

	/*
	 * オブジェクトセットアップ
	 */
	private void ObjectsInitialize( GameObject root )
	{
		m_InputPass = GameObjectUtil.FindChildComponentAll<UIInput>( root, "Input", true );
		if( m_InputPass != null )
		{
			EventDelegate cb = new EventDelegate( OnChange );
			// Each edit runs OnChange, which strips hyphens from the typed value.
			m_InputPass.onChange.Add( cb );
			m_Collider = m_InputPass.GetComponent<Collider2D>();
		}
	}

	/*
	 * イベント登録
	 */
	private void BindEvent( GameObject root )
	{
		m_BtnContainer.BindButtonToEvent( "Btn_Cancel",	TouchEvent.RETURN );
		m_BtnContainer.BindButtonToEvent( "Btn_OK",		TouchEvent.OK );
	}

	/*
	 * 解放
	 */
	public override void Release()
	{
		// Nulling the container after release means a second Release call skips it.
		if( m_BtnContainer != null )
		{
			m_BtnContainer.Release();
			m_BtnContainer = null;
		}

		base.Release();
	}

	/*
	 * 状態 : ロード_開始
	 */
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// The key "multiPassword" must match the Get in StateLoad_End.
		m_Requests.Add( "multiPassword", appAsset.loader.LoadBuiltin( true, RESOURCE_PATH, null ) );
	}

	/*
	 * 状態 : ロード_終了待ち
	 */
	protected override void StateLoad_End(sysStateMachine state)
	{
		sysAssetLoader.RequestInfo info = m_Requests.Get( "multiPassword" );
		if( info != null )
		{
			m_BtnContainer = appUIUtil.SetupButtonContainer( info, "multiPassword" );
			m_OpenClose = new appUiOpenCloseController();
			m_OpenClose.Initialize( m_BtnContainer.RootObject );

			ObjectsInitialize( m_BtnContainer.RootObject );
			BindEvent( m_BtnContainer.RootObject );

			// The root stays hidden after setup until StateOpen_Begin activates it.
			m_BtnContainer.RootObject.SetActive( false );
		}
	}

	/*
	 * 状態 : オープン_開始
	 */
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		m_BtnContainer.RootObject.SetActive( true );
		m_OpenClose.Open();
	}

	/*
	 * 状態 : オープン_メイン
	 */
	protected override void StateOpen_Main(sysStateMachine state)
	{
		if( m_OpenClose.IsOpened )
		{
			state.RequestState("main");
		}
	}

	/*
	 * 状態 : オープン_終了
	 */
	protected override void StateOpen_End(sysStateMachine state)
	{
		m_OpenEnd = true;
	}

	/*
	 * 状態 : クローズ_開始
	 */
	protected override void StateClose_Begin(sysStateMachine state)
	{
		m_OpenClose.Close();
	}

	/*
	 * 状態 : クローズ_メイン
	 */
	protected override void StateClose_Main(sysStateMachine state)
	{
		if( m_OpenClose.IsClosed )
		{
			state.RequestState("idle");
		}
	}

	/*
	 * 状態 : クローズ_終了
	 */
	protected override void StateClose_End(sysStateMachine state)
	{
		m_CloseEnd = true;
		m_BtnContainer.RootObject.SetActive( false );
	}

	/*
	 * イベント : 戻る 
	 */
	protected override bool OnTouchReturn(sysEventController.Message msg)
	{
		// Taps are ignored while the on-screen keyboard is visible.
		if( TouchScreenKeyboard.visible )
		{
			return false;
		}

		appSoundManager.instance.PlaySE( "btnBack" );

		viewController.Pop();
		OnInputDisable();

		return(false);
	}

	/*
	 * イベント : 決定
	 */
	private bool OnOK( sysEventController.Message msg )
	{
		if( TouchScreenKeyboard.visible )
		{
			return false;
		}

		if( m_InputPass != null )
		{
			int pass;
			// Only whole numbers from 0 to 999 are stored: "42" saves 42 and enables the passcode,
			// while "1000" or "abc" leaves the prefs unchanged but still closes the dialog.
			if( int.TryParse( m_InputPass.value, out pass ) && ( 0 <= pass && pass <= 999 ) )
			{
				appPlayerPrefs.multiRoomPasscode	= pass;
				appPlayerPrefs.multiRoomPassEnable	= true;
				appPlayerPrefs.SavePlayer();
			}
		}

		appSoundManager.instance.PlaySE( "btnNext" );

		viewController.Pop();
		OnInputDisable();

		return( false );
	}

	/*
	 * 入力値
	 */
	private void OnChange()
	{
		if( m_InputPass == null )
		{
			return;
		}

		// Removing hyphens turns a typed "-5" into "5", so OnOK never parses a negative code.
		m_InputPass.value = m_InputPass.value.Replace( "-", string.Empty );
	}

	/*
	 * 入力を有効にする
	 */
	public override void OnInputEnable()
	{
		base.OnInputEnable();

		// The collider is null when no Input child was found, so it is checked before toggling.
		if( m_Collider != null )
		{
			m_Collider.enabled = true;
		}
	}

	/**
	 * 入力を無効にする
	 */
	public override void OnInputDisable()
	{
		base.OnInputDisable();

		if( m_Collider != null )
		{
			m_Collider.enabled = false;
		}
	}
	#endregion function
}
