/*
 * Builds a confirmation panel for one quest. The panel shows the quest title and the character
 * icon and luck value of the owned character with the highest total luck. Initialize registers the
 * button handlers and three extra states. StateLoad_End builds the panel, one open/close
 * controller for the whole panel and one for its HowToWindow child, fills the content, binds the
 * buttons and rewinds both opening tweens. Opening waits for the character icon, plays the panel
 * tween and then moves straight to detailOpen, so the how-to window shows first. Closing it with
 * Btn_Decision re-enters the open state, which enables input and goes to main.
 */
using System.Collections.Generic;
using UnityEngine;

public class appHomeClearPassView : sysViewBase
{
    /// <summary>
    /// StateLoad_Begin loads this prefab under the view's id, and StateLoad_End reads the request
    /// back under the same key.
    /// </summary>
    private readonly string RESOURCE_PATH = "Prefabs/UI/Quest/Panel_Clearpass.prefab";

    /// <summary>
    /// MAX sizes the handler table in Initialize. Each of the other four values is tied to a button
    /// in BindEvent.
    /// </summary>
    private enum TouchEvent
    {
        DECIDE,
        CANCEL,
        DETAIL_OPEN,
        DETAIL_OK,

        MAX,
    }

    /// <summary>
    /// These values are stored in state.proc while the open state runs. END matches no case, so
    /// StateOpen_Main does nothing once it is reached.
    /// </summary>
    private enum OpenPhase
    {
        ICON_SETUP,
        OPEN_WAIT,

        END,
    }

    /// <summary>
    /// Tween group ids for m_MainOpenClose. They are used for Open/Close and for the rewind in
    /// StateLoad_End.
    /// </summary>
    private const int TWEEN_MAIN_OPEN   =  0;
    private const int TWEEN_MAIN_CLOSE  =  1;

    /// <summary>
    /// Tween group ids for m_DetailOpenClose, the HowToWindow controller.
    /// </summary>
    private const int TWEEN_DETAIL_OPEN  =  5;
    private const int TWEEN_DETAIL_CLOSE =  6;

    private appUIButtonContainer m_BtnContainer = null;
    private appUiOpenCloseController m_MainOpenClose = null;
    private appUiOpenCloseController m_DetailOpenClose = null;
    private appUICharaDataIcon m_CharaIcon;
    private appUILuckIcon m_LuckIcon;
    /// <summary>
    /// Set by the constructor and read only by Setup, which passes it to GetQuestName for the title
    /// label.
    /// </summary>
    private int m_QuestId = -1;

    /*
     *
     *  ConstructorMethods
     * 
     */
    public appHomeClearPassView(string id, int questId) : base(id)
    {
        m_QuestId = questId;
    }

    /*
     *
     *  PublicMethods
     * 
     */
    public override void Initialize( sysViewController controller )
    {
        base.Initialize( controller );
        // The table is sized to TouchEvent.MAX so that every TouchEvent index used in the
        // SetProcess calls below fits.
        touchEvent.Initialize( (int)TouchEvent.MAX );
        touchEvent.SetProcess( (int)sysViewEvent.Event.AUTO, TouchEvent.DECIDE, OnDecide );
        touchEvent.SetProcess( (int)sysViewEvent.Event.AUTO, TouchEvent.CANCEL, OnTouchReturn );
        touchEvent.SetProcess( (int)sysViewEvent.Event.AUTO, TouchEvent.DETAIL_OPEN, OnDetailOpen );
        touchEvent.SetProcess( (int)sysViewEvent.Event.AUTO, TouchEvent.DETAIL_OK, OnDetailOK );

        // detailOpen enables input when it ends. detailClose has no end method. detailMain has no
        // methods at all: it is a resting state in which only OnDetailOK reacts.
        m_State.AddState( "detailOpen",  new sysStateMachine.StateMethod(StateDetailOpen_Begin),  new sysStateMachine.StateMethod(StateDetailOpen_Main),  new sysStateMachine.StateMethod(StateDetailOpen_End)  );
        m_State.AddState( "detailClose", new sysStateMachine.StateMethod(StateDetailClose_Begin), new sysStateMachine.StateMethod(StateDetailClose_Main), null );
        m_State.AddState( "detailMain",  null, null, null );
    }

    /*
     *
     *  PrivateMethods
     * 
     */
    private void Setup(GameObject root)
    {
        // Each part below is optional. A missing child leaves its field null, and Update, Release
        // and the end of Setup check for that.
        if( root == null ) return;

        // 「キャラアイコン」設定.
        GameObject icon = GameObjectUtil.FindChildAll( root, "CharaButton", true );
        if( icon != null )
        {
            m_CharaIcon = new appUICharaDataIcon(icon, appUICharaDataIcon.IconType.LIST );

            appUICharaIcon charaIcon = m_CharaIcon.charaIcon as appUICharaIcon;
            if( charaIcon != null )
            {
                charaIcon.SetIconObjects( "Chara", "UnitIconBG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG", string.Empty );
            }

            m_CharaIcon.SetLevelLabel( "LvLabel" );
            m_CharaIcon.SetLvMaxObject( "Max" );
            m_CharaIcon.SetLvMaxWithTas( "MaxRainbow" );
        }

        // 「幸運」設定.
        icon = GameObjectUtil.FindChildAll( root, "Luck", true );
        if( icon != null )
        {
            // The Luck child only decides whether the luck icon is created. The icon itself is
            // built on root, not on that child.
            m_LuckIcon = new appUILuckIcon( root, false );
            m_LuckIcon.SetLuckObjects( "LuckLabel", "LuckMax", string.Empty, "ExtLuck", "ExtLuckMax" );

        }

        // 「確認ウィンドウ」設定.
        GameObject confirmRoot = GameObjectUtil.FindChildAll( root, "ConfirmWindow", true );
        if( confirmRoot != null )
        {
            UILabel label = GameObjectUtil.FindChildComponentAll<UILabel>( confirmRoot, "Title", true );
            if( label != null )
            {
                // GetQuestName returns an empty string when the quest or its stage is not found,
                // so the title is then blank.
                label.text = GetQuestName( m_QuestId );
            }

            // クリアパス消費数.
            label = GameObjectUtil.FindChildComponentAll<UILabel>( confirmRoot, "LabelClearpassCount", true );
            if( label != null )
            {
                label.text = "0";
            }
        }

        // With no character data this is a newly constructed DataChara, so the icon and luck show
        // its default field values.
        appNetworkElement.DataChara data = GetLuckHighest();

        if( m_CharaIcon != null )
        {
            m_CharaIcon.SetCharaDataId( data.id );
        }

        if( m_LuckIcon != null )
        {
            m_LuckIcon.SetLuckValue( data.luck, data.bonus_luck, data.extend_luck );
        }
    }

    private void BindEvent()
    {
        // The handlers for these events were registered in Initialize. The button names must exist
        // under the container root.
        m_BtnContainer.BindButtonToEvent("Btn_Yes", TouchEvent.DECIDE);
        m_BtnContainer.BindButtonToEvent("Btn_No", TouchEvent.CANCEL);
        m_BtnContainer.BindButtonToEvent("Btn_HowTo", TouchEvent.DETAIL_OPEN);
        m_BtnContainer.BindButtonToEvent("Btn_Decision", TouchEvent.DETAIL_OK);
    }

    /*
     *
     *  Override PublicMethods
     * 
     */
    public override void Release()
    {
        // The icon and the button container are released and cleared before base.Release.
        if( m_CharaIcon != null )
        {
            m_CharaIcon.Release();
            m_CharaIcon = null;
        }

        if( m_BtnContainer != null )
        {
            m_BtnContainer.Release();
            m_BtnContainer = null;
        }

        base.Release();
    }

    public override void Update()
    {
        base.Update();

        if( m_CharaIcon != null )
        {
            // The icon is ticked every frame. StateOpen_Main polls its isIconSetuped flag before
            // it plays the panel tween.
            m_CharaIcon.Update();
        }
    }

    /*
     *
     *  Override StateMethods
     * 
     */
    protected override void StateLoad_Begin(sysStateMachine state)
    {
        m_Requests.Add( GetId(), appAsset.loader.LoadBuiltin( true, RESOURCE_PATH, null ) );
    }

    protected override void StateLoad_End(sysStateMachine state)
    {
        sysAssetLoader.RequestInfo req = m_Requests.Get( GetId() );
        if( req != null )
        {
            // The view's setup only runs when the load request is found under this view's id.
            m_BtnContainer = appUIUtil.SetupButtonContainer(req, GetId());

            m_MainOpenClose = new appUiOpenCloseController();
            m_MainOpenClose.Initialize( m_BtnContainer.RootObject, true );

            m_DetailOpenClose = new appUiOpenCloseController();
            // A separate controller on HowToWindow lets the how-to part open and close while the
            // main panel stays open.
            m_DetailOpenClose.Initialize( GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "HowToWindow", true ), true );

            Setup( m_BtnContainer.RootObject );

            BindEvent();

            // デフォルトのアニメを強制消去.
            NGUITweenList.Group group = m_MainOpenClose.TweenList.GetGroup( TWEEN_MAIN_OPEN );
            if( group != null && group.tweens != null )
            {
                for( int i = 0;i < group.tweens.Length;++i )
                {
                    UITweener tween = group.tweens[ i ];
                    if( tween != null )
                    {
                        tween.ResetToBeginning();
                        tween.Sample( 0.0f, false );
                        tween.enabled = false;
                    }
                }
            }

            group = m_DetailOpenClose.TweenList.GetGroup( TWEEN_DETAIL_OPEN );
            if( group != null && group.tweens != null )
            {
                for( int i = 0;i < group.tweens.Length;++i )
                {
                    UITweener tween = group.tweens[ i ];
                    if( tween != null )
                    {
                        tween.ResetToBeginning();
                        tween.Sample( 0.0f, false );
                        tween.enabled = false;
                    }
                }
            }
        }
    }

    protected override void StateOpen_Begin(sysStateMachine state)
    {
        // This path is taken when detailClose requests "open" with the panel already shown. Input,
        // which detailClose turned off, comes back on and the view goes straight to main without
        // replaying the tween.
        if( m_MainOpenClose.IsOpened )
        {
            OnInputEnable();
            state.RequestState( "main" );
        }
        else
        {
            state.proc = (int)OpenPhase.ICON_SETUP;
        }
    }
    
    protected override void StateOpen_Main(sysStateMachine state)
    {
        switch((OpenPhase)state.proc)
        {
            case OpenPhase.ICON_SETUP:
            {
                // A null icon skips the wait. Otherwise the panel only starts animating once the
                // character icon has finished its setup.
                if( m_CharaIcon == null || m_CharaIcon.isIconSetuped )
                {
                    m_MainOpenClose.Open(TWEEN_MAIN_OPEN);

                    // 次.
                    state.proc = (int)OpenPhase.OPEN_WAIT;
                }
            }
            break;

            case OpenPhase.OPEN_WAIT:
            {
                if( m_MainOpenClose.IsOpened )
                {
                    // Once the panel is open, the how-to window opens automatically. Setting proc
                    // to END stops this branch from requesting the state again on later frames.
                    string stateName = "detailOpen";
                    state.RequestState( stateName );
                    state.proc = (int)OpenPhase.END;
                }
            }
            break;
        }
    }
    
    protected override void StateOpen_End(sysStateMachine state)
    {
        // Set each time the open state ends, including the short re-entry after the how-to window
        // closes.
        m_OpenEnd = true;
    }

    protected override void StateClose_Begin(sysStateMachine state)
    {
        // An already closed panel goes to idle at once. Otherwise the close tween plays and
        // StateClose_Main polls until it finishes.
        if( m_MainOpenClose.IsClosed )
        {
            state.RequestState( "idle" );
        }
        else
        {
            m_MainOpenClose.Close(TWEEN_MAIN_CLOSE);
        }
    }
    
    protected override void StateClose_Main(sysStateMachine state)
    {
        if( m_MainOpenClose.IsClosed )
        {
            state.RequestState( "idle" );
        }
    }
    
    protected override void StateClose_End(sysStateMachine state)
    {
        m_CloseEnd = true;
    }

    private void StateDetailOpen_Begin(sysStateMachine state)
    {
        // Same pattern as the close state: an already open window skips ahead, otherwise the tween
        // plays and StateDetailOpen_Main polls it.
        if( m_DetailOpenClose.IsOpened )
        {
            state.RequestState( "detailMain" );
        }
        else
        {
            m_DetailOpenClose.Open(TWEEN_DETAIL_OPEN);
        }
    }

    private void StateDetailOpen_Main(sysStateMachine state)
    {
        if( m_DetailOpenClose.IsOpened )
        {
            state.RequestState( "detailMain" );
        }
    }
    
    private void StateDetailOpen_End(sysStateMachine state)
    {
        // Input is turned on once the how-to window is fully open.
        OnInputEnable();
    }

    private void StateDetailClose_Begin(sysStateMachine state)
    {
        // Input stays off while the how-to window closes and the open state runs again. It is
        // turned back on when the open state returns to main.
        OnInputDisable();

        if( m_DetailOpenClose.IsClosed )
        {
            state.RequestState( "open" );
        }
        else
        {
            // When the window is already closed, "open" is requested at once and no tween plays.
            m_DetailOpenClose.Close(TWEEN_DETAIL_CLOSE);
        }
    }

    private void StateDetailClose_Main(sysStateMachine state)
    {
        if( m_DetailOpenClose.IsClosed )
        {
            state.RequestState( "open" );
        }
    }

    private bool OnDecide(sysEventController.Message msg)
    {
        // Each handler acts only in its own state, so taps during the tweens are ignored.
        if( m_State.GetCurrentStateName() != "main" ) return false;

        appSoundManager.instance.PlaySE("btnNext");

        return false;
    }

    private bool OnDetailOpen(sysEventController.Message msg)
    {
        if( m_State.GetCurrentStateName() != "main" ) return false;

        // Requesting detailOpen from main reopens the how-to window. Input stays on until
        // detailOpen ends, because nothing here disables it.
        m_State.RequestState( "detailOpen" );

        appSoundManager.instance.PlaySE("btnNext");

        return false;
    }

    private bool OnDetailOK(sysEventController.Message msg)
    {
        // detailMain is only reached once the how-to window is fully open.
        if( m_State.GetCurrentStateName() != "detailMain" ) return false;

        m_State.RequestState( "detailClose" );

        appSoundManager.instance.PlaySE("btnNext");

        return false;
    }

    /// <summary>
    /// The copy is sorted by total luck (luck + bonus_luck + extend_luck) from highest to lowest,
    /// then by attribute type from lowest to highest, then by id from lowest to highest, and the
    /// first entry is returned. For example, A with 10+5+0=15 and B with 12+0+3=15 tie, so if A's
    /// attribute is 2 and B's is 3, A is returned.
    /// </summary>
    private appNetworkElement.DataChara GetLuckHighest()
    {
        if( appPlayerPrefs.charaDatas == null || appPlayerPrefs.charaDatas.Length <= 0 )
        {
            return new appNetworkElement.DataChara();
        }

        List<appNetworkElement.DataChara> list = new List<appNetworkElement.DataChara>();
        // Sorting this list leaves the order of appPlayerPrefs.charaDatas itself unchanged.
        list.AddRange( appPlayerPrefs.charaDatas );

        System.Comparison<appNetworkElement.DataChara> comp = delegate(appNetworkElement.DataChara a, appNetworkElement.DataChara b)
        {
            int luck1 = a.luck + a.bonus_luck + a.extend_luck;
            int luck2 = b.luck + b.bonus_luck + b.extend_luck;

            // Comparing b with a, instead of a with b, puts higher totals first.
            int ret = luck2.CompareTo(luck1);

            if (ret == 0)
            {
                var data1 = a.param != null ? a.param.root as appCharaParam.Data : null;
                var data2 = b.param != null ? b.param.root as appCharaParam.Data : null;
                // A character without param data gets int.MaxValue, so it sorts after every tied
                // character that has an attribute.
                var type1 = data1 != null ? (int)data1.GetAttrType() : int.MaxValue;
                var type2 = data2 != null ? (int)data2.GetAttrType() : int.MaxValue;

                ret = type1.CompareTo(type2);
            }

            if( ret == 0 )
            {
                ret = a.id.CompareTo( b.id );
            }

            return ret;
        };

        list.Sort(comp);

        return list[0];
    }

    private string GetQuestName(int questId)
    {
        // An empty string is returned if either the quest or its stage lookup fails.
        appStageParam.QuestData questData = appStageParam.GetQuestData( questId.ToString() );
        appStageParam.Data stageData = questData != null ? appStageParam.GetData( questData.GetStageId() ) : null;

        if( questData == null || stageData == null )
        {
            return string.Empty;
        }

        string name = questData.GetName();
        string infix = string.Empty;
        string category = string.Empty;

        var cate = stageData.GetCategory();

        // Only NORMAL and HARD stages get the infix and category text appended. Every other
        // category returns the bare quest name.
        switch ( cate )
        {
            case appCommonParam.StageCategory.NORMAL:
            case appCommonParam.StageCategory.HARD:
                infix = appMessageParam.GetString( appMessageParam.Category.UI, "Achievement", "Suport", "mode_prefix");
                // cate.ToString() gives the enum member name, such as "HARD", and this is used as
                // the message key.
                category = appMessageParam.GetString( appMessageParam.Category.UI, "HomeTop", "StageCategory", cate.ToString() );
                break;

        }
        return name + infix + category;
    }
}
