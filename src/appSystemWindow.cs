/*
 * Shows one modal system dialog at a time from a prefab-backed singleton and turns its button
 * presses into caller callbacks. Static Create helpers instantiate the prefab under the
 * SINGLETON_DIR object and pick a panel by TYPE through ActivateWindow. They then fill the Title
 * and Msg fields and hook ENTER, RETRY, BACK and CLOSED events. Button handlers play an optional
 * sound and deactivate the window, while the CLOSED handler runs the caller's callback and
 * destroys the whole singleton. Update forwards touch input only while the window is open and, in
 * TIMER mode, counts down and presses a default button when time runs out.
 */
using System;
using UnityEngine;

/// <summary>
/// SysWindow.
/// </summary>
[AddComponentMenu("Scripts/Ui/Window/appSystemWindow")]
public class appSystemWindow : NGUIWindowList
{
	/// <summary>
	/// Touch event.
	/// </summary>
	public enum TouchEvent
	{
		/// <summary>
		/// Close.
		/// </summary>
		CLOSE = 0,

		/// <summary>
		/// Ok.
		/// </summary>
		OK,

		/// <summary>
		/// Yes.
		/// </summary>
		YES,

		/// <summary>
		/// No.
		/// </summary>
		NO,

		/// <summary>
		/// Retry.
		/// </summary>
		RETRY,

		/// <summary>
		/// To the title.
		/// </summary>
		TOTITLE,

		/// <summary>
		/// Max.
		/// </summary>
		MAX,

		/// <summary>
		/// None.
		/// </summary>
		NONE
	}
    
    /// <summary>
	/// Window Mode.
	/// </summary>
	public enum TYPE
	{
		/// <summary>
		/// Text only.
		/// </summary>
		TEXT_ONLY,

		/// <summary>
		/// Text only and OK.
		/// </summary>
		HAVE_OK,

		/// <summary>
		/// Text only and YesNo.
		/// </summary>
		HAVE_YESNO,

		/// <summary>
		/// 再試行.
		/// </summary>
		RETRY,
	}
    
    /// <summary>
	/// Mode.
	/// </summary>
	public enum MODE
	{
		/// <summary>
		/// Manual.
		/// </summary>
		MANUAL,

		/// <summary>
		/// Time OK.
		/// </summary>
		TIMER,
	}
    
    // Const.
	public const int RESULT_CLOSE = 0;
	/// <summary>
	/// The RESULT_ values mirror the integer values of TouchEvent, from CLOSE 0 through TOTITLE 5
	/// and NONE 7, so 6, the value of MAX, has no constant.
	/// </summary>
	public const int RESULT_OK = 1;
	public const int RESULT_YES = 2;
	public const int RESULT_NO = 3;
	public const int RESULT_RETRY = 4;
	public const int RESULT_TOTITLE = 5;
	public const int RESULT_NONE = 7;
	
	/// <summary>
	/// The touch event.
	/// </summary>
	protected sysEventController m_TouchEvent;
	
	/// <summary>
	/// The type of the window.
	/// </summary>
	private appSystemWindow.TYPE m_WindowType = appSystemWindow.TYPE.HAVE_OK;
    
    /// <summary>
	/// The mode.
	/// </summary>
	protected appSystemWindow.MODE m_Mode = appSystemWindow.MODE.MANUAL;
	
	/// <summary>
	/// Number of the disp timer.
	/// </summary>
	private int m_DispTimerNum = 0;
    
    /// <summary>
	/// The timer max.
	/// </summary>
	private float m_TimerMax = 10.0f;
	
	/// <summary>
	/// The timer elapse.
	/// </summary>
	private float m_TimerElapse = 0.0f;
	
	/// <summary>
	/// The selfAssigned OK event.
	/// </summary>
	private static NGUIWindowBase.EventMethod s_OkEvent;
	
	/// <summary>
	/// The selfAssigned retry event.
	/// </summary>
	private static NGUIWindowBase.EventMethod s_RetryEvent;
	
	// For Window Prefab. // key is appSystemWindow.TYPE
	private static string[] ACTIVATENAME =
	{
		"Text",
		"Ok",
		"YesNo",
		"Retry",
	};
	
	/// <summary>
	/// Countdown template built once by SetupTimerMode from the UI "Common"/"Time" messages, with
	/// "&lt;n&gt;" where the seconds go; it stays empty if that message set is missing.
	/// </summary>
	private static string s_LeftCountMsg = string.Empty;
	
	// The se for system window.
	private static string m_SeButtonOk = string.Empty;
	/// <summary>
	/// Button sounds are static, so the handlers play whatever name the latest Create call stored
	/// at the moment the button is pressed; an empty name plays nothing.
	/// </summary>
	private static string m_SeButtonRetry = string.Empty;
	private static string m_SeButtonBack = string.Empty;

    #region instance

    /// <summary>
	/// Instance of this class.
	/// </summary>
	public static appSystemWindow m_Instance = null;
    
    /// <summary>
	/// 生成チェック
	/// </summary>
	/// <returns>
	/// 生成されているか.
	/// </returns>
	public static bool HasInstance()
	{
		// In this class m_Instance is assigned only by Initialize, so this stays false until the
		// instantiated prefab has been initialized, and again after Destroy.
		return m_Instance != null ;
	}
	
	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <value>
	/// The instance.
	/// </value>
	public static appSystemWindow instance
	{
		get
		{
			return m_Instance;
		}
	}
	
	/// <summary>
	/// Create this instance.
	/// </summary>
	private static void _Create()
	{
		// _Create never assigns m_Instance itself; it only makes sure a tagged system window
		// object exists, loading "Singleton/appSystemWindow" from Resources when none is found,
		// and callers then read m_Instance as filled by Initialize.
		if( m_Instance == null )
		{
			// Already exists.
			GameObject go = GameObject.FindWithTag( "UISYSTEMWINDOW" );
			// An object already tagged UISYSTEMWINDOW is reused as it is, so no second copy is
			// instantiated even when m_Instance is still null.
			if( go == null )
			{
				UnityEngine.Object asset = Resources.Load( "Singleton/appSystemWindow" );
				if( asset != null )
				{
					go = Instantiate( asset ) as GameObject;
					if( go != null )
					{
						// When no SINGLETON_DIR object exists, the parenting step is skipped and
						// the window stays at the scene root.
						GameObject SingletonDir = GameObject.FindGameObjectWithTag("SINGLETON_DIR");
						if( SingletonDir != null )
						{
							go.transform.parent = SingletonDir.transform;
						}
					}
				}
			}
		}
        else
        {
            // Calling Create while an instance exists only logs this warning; the existing window
            // is kept.
            Debug.LogWarning("SystemWindowは既に生成されています");
        }
	}

	/// <summary>
	/// Create this instance.
	/// </summary>
	public static void Create()
	{
		_Create();
	}

	/// <summary>
	/// Creates the window of the given type.
	/// </summary>
	/// <returns>The window.</returns>
	/// <param name="windowType">Window type.</param>
	public static NGUIWindowBase Create( appSystemWindow.TYPE windowType )
	{
		// Only one dialog can be shown at a time: while a window is active, every Create helper
		// gets null here and its callbacks are never hooked.
		if( m_Instance != null && m_Instance.current != null )
		{
			Debug.LogWarning( "SystemWindowは既に生成されています" );
			return null;
		}
		
		_Create();
		
		// If the prefab could not be loaded or Initialize has not run, m_Instance is still null
		// and null is returned.
		if( m_Instance != null )
		{
			return m_Instance.ActivateWindow( windowType );
		}
		
		return null;
	}

	/// <summary>
	/// Destroy this instance.
	/// </summary>
	public static void Destroy()
	{
		// Destroy releases the event group and destroys the game object, so the next Create
		// instantiates the prefab again; the CLOSED handlers below call this, which makes each
		// dialog single-use.
		if( m_Instance != null )
		{
			m_Instance.Release();
			GameObject.Destroy( m_Instance.gameObject );
			m_Instance = null;
		}
	}
    #endregion

    #region create
	
	/// <summary>
	/// 「OK」表示
	/// </summary>
	public static NGUIWindowBase CreateOk( string title , string msg , System.Action action )
	{
		return CreateOk( title , msg , action , string.Empty );
	}
	
	/// <summary>
	/// 「OK」表示
	/// </summary>
	public static NGUIWindowBase CreateOk( string title , string msg , System.Action action , string okSe )
	{
		// HAVE_OK panel; when another dialog is already open this returns null and so does
		// CreateOk.
		NGUIWindowBase window = Create( appSystemWindow.TYPE.HAVE_OK  );
        
		if( window != null )
		{
			window.valueList.SetField( "Title" , title );
			window.valueList.SetField( "Msg" , msg );
			
			// The callback runs from the CLOSED event, not from the OK press, and Destroy follows
			// it, so the singleton is gone once the callback returns.
			window.AddEvent( NGUIWindowBase.EVENT_CLOSED , (NGUIWindowBase.EventDesc desc) => 
			{
				if( action != null )
				{
					action();
				}
				
				appSystemWindow.Destroy();
			});
            
			// The Close child is hidden, so this dialog has no separate close button.
			window.SetChildActive( "Close" , false );
			
			m_SeButtonOk = okSe;
			// ENTER is the OK press: it plays the stored sound if one is set and deactivates the
			// window, leaving the callback to the CLOSED handler.
			window.AddEvent( NGUIWindowBase.EVENT_ENTER , (NGUIWindowBase.EventDesc desc) =>
			{
				if( string.IsNullOrEmpty( m_SeButtonOk ) == false )
				{
					appSoundManager.instance.PlaySE( m_SeButtonOk );
				}
                
				instance.Disactivate();
			});
            
			return window;
		}
        
		return null;
	}
    
    /// <summary>
    /// Creates the error ok.
    /// </summary>
    /// <returns>The error ok.</returns>
    public static NGUIWindowBase CreateErrorOk( string key , string sub , System.Action action )
    {
        return appSystemWindow.CreateErrorOk( key , sub , action , string.Empty );
	}
    
    /// <summary>
    /// Creates the OK.
    /// </summary>
    /// <returns>The error ok.</returns>
    public static NGUIWindowBase CreateErrorOk( string key , string sub , System.Action action , string okSe )
    {
        NGUIWindowBase window = Create(appSystemWindow.TYPE.HAVE_OK);

        if (window != null)
		{
            // Title and text come from the ERROR category, "System" group, entry key; with no such
            // entry the title falls back to "ERROR" and the raw key is shown as the message.
            appMessageParam.MessageSet msgSet = appLocalMessageParam.GetMessageSet( appLocalMessageParam.Category.ERROR , "System" , key );
			
            if( msgSet != null )
            {
                window.valueList.SetField("Title", msgSet.GetString( "title" ));

                string desc = msgSet.GetString("desc");
                window.valueList.SetField("Msg", desc );
            }
            else
            {
                window.valueList.SetField("Title" , "ERROR" );

                string desc = key;
                window.valueList.SetField("Msg", desc);
            }

            // As in CreateOk, the callback and Destroy run on close, not on the button press.
            window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) =>
            {

                if (action != null)
                {
                    action();
                }
                appSystemWindow.Destroy();
            });

            window.SetChildActive("Close", false);
			
			m_SeButtonOk = okSe;
			window.AddEvent( NGUIWindowBase.EVENT_ENTER , (NGUIWindowBase.EventDesc desc) =>
             {
				if( string.IsNullOrEmpty( m_SeButtonOk ) == false )
				{
					appSoundManager.instance.PlaySE( m_SeButtonOk );
				}
				instance.Disactivate();
			});

            return window;
		}

		return null;
	}
	
	/// <summary>
	/// 「Retry」表示
	/// </summary>
	public static NGUIWindowBase CreateRetry( string title , string msg , System.Action action_retry , System.Action action_back )
	{
		return CreateRetry( title , msg , action_retry , action_back , string.Empty , string.Empty );
	}
	
	/// <summary>
	/// 「Retry」表示
	/// </summary>
	public static NGUIWindowBase CreateRetry( string title , string msg , System.Action action_retry , System.Action action_back , string retrySe , string backSe )
	{
		NGUIWindowBase window = Create( appSystemWindow.TYPE.RETRY );
		
		if( window != null )
		{
			// The result of retry
			window.valueList.AddField( "button" , 0 );
			window.valueList.SetField( "Title" , title );
			window.valueList.SetField( "Msg" , msg );
			
			// While closing
			window.AddEvent( NGUIWindowBase.EVENT_CLOSED , (NGUIWindowBase.EventDesc desc) => 
			{
				// The "button" field holds 0 for retry and 1 for back; it starts at 0 from
				// AddField, so if the window closes without either button handler having run,
				// action_retry is chosen.
				int result = window.valueList.GetFieldInt( "button" );
								
				if( result == 0 )
				{
					if( action_retry != null )
					{
						action_retry();
					}
				}
				else
				{
					if( action_back != null )
					{
						action_back();
					}
				}
				
				appSystemWindow.Destroy();
            });
			
			window.SetChildActive( "Close" , false );
			
			// While Retry.
			m_SeButtonRetry = retrySe;
			// RETRY writes 0 before deactivating so the CLOSED handler picks action_retry; BACK
			// below writes 1 so it picks action_back.
			window.AddEvent( NGUIWindowBase.EVENT_RETRY , (NGUIWindowBase.EventDesc desc) =>
			{
				if( string.IsNullOrEmpty( m_SeButtonRetry ) == false )
				{
					appSoundManager.instance.PlaySE( m_SeButtonRetry );
				}
				window.valueList.SetField( "button" , 0 );
				instance.Disactivate();
			});
			
			m_SeButtonBack = backSe;
			window.AddEvent(NGUIWindowBase.EVENT_BACK, (NGUIWindowBase.EventDesc desc) =>
            {
				if( string.IsNullOrEmpty( m_SeButtonBack ) == false )
				{
					appSoundManager.instance.PlaySE( m_SeButtonBack );
				}
				window.valueList.SetField( "button" , 1 );
				instance.Disactivate();
			});
			
			return window;
		}
		
		return null;
	}
	
	/// <summary>
	/// Creates the error retry.
	/// </summary>
	public static NGUIWindowBase CreateErrorRetry( string title, string sub , string desc , System.Action action_retry , System.Action action_back )
	{
        return CreateErrorRetry( title, sub, desc , action_retry, action_back , string.Empty , string.Empty );
    }

	/// <summary>
	/// 「CreateRetry」表示(se つき)
	/// </summary>
	public static NGUIWindowBase CreateErrorRetry( string title, string sub , string desc , System.Action action_retry , System.Action action_back , string retrySe , string backSe )
	{
		// Same flow as CreateRetry, with the message text taken from desc.
		NGUIWindowBase window = Create( appSystemWindow.TYPE.RETRY );
		
        if (window != null)
        {
			// The result of retry
			window.valueList.AddField( "button" , 0 );
			window.valueList.SetField("Title" , title );
			
			string text = desc;
			window.valueList.SetField("Msg", text);
			
			// While closing
			window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc ev) =>
			{
                int result = window.valueList.GetFieldInt("button");
				
				if ( result == 0 )
				{
					if( action_retry != null )
					{
						action_retry();
					}
				}
				else
				{
					if( action_back != null )
					{
						action_back();
					}
				}
				
				appSystemWindow.Destroy();
            });
			
			window.SetChildActive( "Close" , false );
			
			// While Retry
			m_SeButtonRetry = retrySe;
			window.AddEvent( NGUIWindowBase.EVENT_RETRY , (NGUIWindowBase.EventDesc ev) =>
			{
				if( string.IsNullOrEmpty( m_SeButtonRetry ) == false )
				{
					appSoundManager.instance.PlaySE( m_SeButtonRetry );
				}
				window.valueList.SetField( "button" , 0 );
				instance.Disactivate();
			});
			
			m_SeButtonBack = backSe;
			window.AddEvent(NGUIWindowBase.EVENT_BACK, (NGUIWindowBase.EventDesc ev) =>
            {
				if( string.IsNullOrEmpty( m_SeButtonBack ) == false )
				{
					appSoundManager.instance.PlaySE( m_SeButtonBack );
				}
				window.valueList.SetField("button" , 1 );
				instance.Disactivate();
			});
			
			return window;
		}
		
		return null;
	}
	
	/// <summary>
	/// Creates the error retry.
	/// </summary>
	public static NGUIWindowBase CreateErrorRetry( string key , string sub, System.Action action_retry, System.Action action_back )
	{
		return CreateErrorRetry( key , sub , action_retry , action_back , string.Empty , string.Empty );
	}

	/// <summary>
	/// Creates the error retry.
	/// </summary>
	public static NGUIWindowBase CreateErrorRetry( string key , string sub , System.Action action_retry, System.Action action_back , string retrySe , string backSe )
	{
		// Resolves key to a localized title and description like CreateErrorOk, then delegates;
		// for an unknown key such as "NET_TIMEOUT" the dialog shows title "ERROR" and text
		// "NET_TIMEOUT".
		appMessageParam.MessageSet msgSet = appLocalMessageParam.GetMessageSet( appLocalMessageParam.Category.ERROR , "System" , key );
		
		if( msgSet != null )
		{
			return CreateErrorRetry( msgSet.GetString( "title" ) , sub , msgSet.GetString( "desc" ) , action_retry , action_back , retrySe , backSe );
		}
		
		return CreateErrorRetry( "ERROR" , sub , key , action_retry , action_back , retrySe , backSe );
	}
    #endregion create

    #region NGUIWindowList override
	
	/// <summary>
	/// 初期化
	/// </summary>
	public override void Initialize()
	{
		// base.Initialize runs first, then the object registers itself as the singleton;
		// DontDestroyOnLoad keeps the dialog alive across scene loads until Destroy is called.
		base.Initialize();
		m_Instance = this;
		GameObject.DontDestroyOnLoad( this );
	}
	
	/// <summary>
	/// 破棄
	/// </summary>
	public override void Release()
	{
        // Events registered under the "sysWin" group are removed before the base release.
        sysEventController.RemoveGroup( "sysWin" );
		base.Release();	
	}

	/// <summary>
	/// FramePost.
	/// </summary> 
	protected override void Update()
	{
        base.Update();
		// Only TIMER mode counts down; SetupTimerMode switches to it and ActivateWindow switches
		// back to MANUAL.
		if( m_Mode == appSystemWindow.MODE.TIMER )
		{
			UpdateTimerMode();
		}
		UpdateEvent();
	}
	#endregion NGUIWindowList override
	
	/// <summary>
	/// Updates the event.
	/// </summary>
	public void UpdateEvent()
	{
		if( m_TouchEvent != null )
		{
			NGUIWindowBase current = this.current;
				
			// Touch events are processed when no window is active or the current one is fully
			// open; while a window is opening or closing, pending events are cleared instead of
			// being kept for later.
			if( current == null || current.IsOpened() )
			{
				// For sysEventController.
				m_TouchEvent.Update();
			}
			else
			{
				m_TouchEvent.Clear();
			}
		}
	}
	
	/// <summary>
	/// Activates the window.
	/// </summary>
	/// <returns>The window.</returns>
	/// <param name="windowType">Window type.</param>
	public NGUIWindowBase ActivateWindow( appSystemWindow.TYPE windowType )
	{
		// A second activation while a window is shown is refused with null.
		if( this.current != null )
		{
			Debug.LogWarning( "SystemWindowは既に生成されています" );
			return null;
		}
		
		m_WindowType = windowType;
		// Every activation starts in MANUAL mode; timer mode must be requested afterwards with
		// SetupTimerMode, which also shows the Count label hidden below.
		m_Mode = appSystemWindow.MODE.MANUAL;
		// ACTIVATENAME is indexed by the TYPE value, so its order must match the enum: TEXT_ONLY 0
		// gives "Text", HAVE_OK 1 "Ok", HAVE_YESNO 2 "YesNo", RETRY 3 "Retry".
		NGUIWindowBase current = Activate( ACTIVATENAME[(int)windowType] );
		
		if( current != null )
		{
			current.SetChildActive( "Count" , false );
		}
		
		return current;
	}
	
	/// <summary>
	/// Setups the timer mode.
	/// </summary>
	public void SetupTimerMode()
	{
		// Call this after activating a window, because ActivateWindow resets the mode to MANUAL;
		// the elapsed time restarts at zero and the label first shows the full m_TimerMax, 10 by
		// default.
		m_Mode = appSystemWindow.MODE.TIMER;
		m_TimerElapse = 0.0f;

		if( string.IsNullOrEmpty( s_LeftCountMsg ) == true )
		{
			appMessageParam.MessageSet msgSet = appMessageParam.GetMessageSet( appMessageParam.Category.UI , "Common" , "Time" );
			if( msgSet != null )
			{
				// The template is the remaining text, the "<n>" placeholder and the second text,
				// built once and reused by every later countdown.
				s_LeftCountMsg = msgSet.GetString( "remaining" ) + "<n>" + msgSet.GetString( "second" );
			}
		}
		
		if( this.current != null )
		{
			this.current.SetChildActive( "Count" , true );
			SetLabelText( "Count" , s_LeftCountMsg.Replace( "<n>" , m_TimerMax.ToString() ) , -1);
		}
	}
    
	/// <summary>
    /// Updates the timer mode.
    /// </summary>
	protected void UpdateTimerMode()
	{
        NGUIWindowBase current = this.current;

        // Time accumulates only while the window is open, using sysTimerManager.DeltaTime.
        if (current != null && current.IsOpened())
        {
            m_TimerElapse += sysTimerManager.DeltaTime;
            float left = m_TimerMax - m_TimerElapse;

            if (left < 0.0f)
            {
                left = 0.0f;
            }

            // CeilToInt rounds up, so 1 is shown until the time is fully spent: with m_TimerMax 10
            // and 3.2 seconds elapsed, left is 6.8 and 7 is shown; the label is rewritten only
            // when that whole number changes.
            int disp = Mathf.CeilToInt(left);
            if (disp != m_DispTimerNum)
            {
                SetLabelText("Count", s_LeftCountMsg.Replace("<n>", disp.ToString()) , -1 );
            }

            m_DispTimerNum = disp;

            // On expiry the default button is pressed: OnEnter for TEXT_ONLY and HAVE_OK, OnBack
            // for RETRY and OnNo for HAVE_YESNO.
            if (m_TimerElapse >= m_TimerMax)
            {
                // Process.
                switch (m_WindowType)
                {
                    case appSystemWindow.TYPE.TEXT_ONLY:
                    case appSystemWindow.TYPE.HAVE_OK:
                        current.OnEnter();
                        break;
                    case appSystemWindow.TYPE.RETRY:
                        current.OnBack();
                        break;
                    case appSystemWindow.TYPE.HAVE_YESNO:
                        current.OnNo();
                        break;
                }
            }
		}
	}
	
	/// <summary>
	/// Ses the label.
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="text">Text.</param>
	/// <param name="fontSize">Font size.</param>
	public void SetLabelText( string key , string text , int fontSize )
	{
		// Only the current window is edited; without one, or without a UILabel in the key field,
		// nothing changes.
		if( this.current != null )
		{
			UILabel ui = this.current.valueList.GetFieldUILabel( key );
			if( ui != null )
			{
				// ResizeFreely lets the label grow to fit the new text; a fontSize of zero or
				// less, such as the -1 the helpers pass, keeps the label's current size.
				ui.overflowMethod = UILabel.Overflow.ResizeFreely;
                ui.text = text;
				if( fontSize > 0 )
				{
					if( ui.fontSize != fontSize )
					{
						ui.fontSize = fontSize;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Ses the label ext.
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="text">Text.</param>
	/// <param name="fontSize">Font size.</param>
	public void SetLabelExtText( string key , string text , int fontSize )
	{
		if( this.current != null )
		{
			// Tagged text needs a UILabelExt; if the field holds a plain UILabel, the cast yields
			// null and the call does nothing.
			UILabelExt ui = this.current.valueList.GetFieldUILabel( key ) as UILabelExt;
			if( ui != null )
			{
				ui.overflowMethod = UILabel.Overflow.ResizeFreely;
                
                UILabelExtUtil.SetTagText(ui, text );
				if( fontSize > 0 )
				{
					if( ui.fontSize != fontSize )
					{
						ui.fontSize = fontSize;
					}
				}
			}
		}
	}

    #region NGUI interface

	/// <summary>
	/// Sets the Text the title.
	/// </summary>
	/// <param name="text">Text.</param>
	public static void SetTitleText( string text )
	{
		// All static setters do nothing when no system window instance exists.
		if( HasInstance() == true )
		{
			instance.SetLabelText( "Title" , text , -1 );
		}
	}
    
    /// <summary>
    /// Sets the text the message.
    /// </summary>
    /// <param name="text">Text.</param>
    public static void SetMessageText(string text)
    {
        appSystemWindow.SetMessageText( text , false );
    }
	
	/// <summary>
	/// Sets the text the message.
	/// </summary>
	/// <param name="text">Text.</param>
	public static void SetMessageText( string text , bool isTag )
	{
		if( HasInstance() == true )
        {
			// With isTag false the text is written plainly; with true it goes through
			// UILabelExtUtil.SetTagText on a UILabelExt label.
			if( isTag == false )
			{
				instance.SetLabelText( "Msg" , text , -1 );
			}
			else
			{
				instance.SetLabelExtText( "Msg" , text , -1 );
			}
		}
	}
	
	/// <summary>
	/// Sets the text the button ok.
	/// </summary>
	/// <param name="text">Text.</param>
	public static void SetButtonText( string key , string text )
	{
		// key names the button's label field in the window's value list; this overload and the
		// fontSize one always write plain text.
		SetButtonText( key , text , false , -1 );
	}

	public static void SetButtonText( string key , string text , int fontSize )
	{
		SetButtonText( key , text , false , fontSize );
	}

	public static void SetButtonText( string key , string text , bool isTag , int fontSize )
	{
		if( HasInstance() == true )
		{
			if( isTag == false )
			{
				instance.SetLabelText( key , text , fontSize );
			}
			else
			{
				instance.SetLabelExtText( key , text , fontSize );
			}
		}
	}
	#endregion NGUI Interface
}
