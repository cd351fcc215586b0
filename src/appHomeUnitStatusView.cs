/*
 * Builds and runs the character detail screen for one unit, taken from the player's own roster,
 * from a static parameter id, or from a friend, received-friend or buddy record, depending on the
 * view mode. The sysViewBase state machine drives it: loading instantiates the prefab, UISetup
 * reads the record and fills every panel, "modelLoad" creates the 3D character and the attribute
 * back effect, and the open, close and "modelClose" states run the tweens. Any setters must run
 * before the load finishes, because UISetup reads the level, luck and extension fields once. The
 * nested UIUnitStatus, UIParamater and UILock classes only hold widget references found by name
 * under the prefab root and write data into them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The fields are filled in two stages: the constructor and public setters set them before loading,
/// and UISetup then overwrites most of them from the stored record. StateModelLoad_Begin and the
/// touch handlers read them afterwards.
/// </summary>
public class appHomeUnitStatusView : sysViewBase
{
    private enum Phase
    {
        LOAD_CHARA = 0,
        LOAD_UI,
    }

    /// <summary>
    /// Each value is an event slot in touchEvent, which Initialize sizes with MAX. ButtonSetup
    /// binds prefab buttons to these slots, so adding an event means adding it before MAX and
    /// registering a handler for it.
    /// </summary>
    private enum TouchEvent
    {
        RETURN = 0,
        LOCK,
        MODEL_SWITCH,
        LOCKED_LUCK_ABILITY_PRESS,
        LOCKED_LUCK_ABILITY_RELEASE,
        MAX,
    }
    
    /// <summary>
    /// Selects which id field the constructor fills and which store UISetup reads from. Every mode
    /// except DATA and PARAM also counts as a friend mode in UIUnitStatus, which shows the friend
    /// panel and the short scroll bar.
    /// </summary>
    public enum ViewMode {
        DATA,
        PARAM,
        FRIEND,
        FRIEND_RECIEVE,
        BUDDY,
    }

    /// <summary>
    /// Tween group ids passed to m_ModelOpenClose.Open and Close, which play the model-switch panel
    /// under "LeftSide".
    /// </summary>
    private const int TWEEN_MODEL_OPEN = 20;
    private const int TWEEN_MODEL_CLOSE = 21;

    // 固有能力のロックされてる部分を開くボタンを押したとき
    private const int TWEEN_LOCKED_LUCK_OPEN_01 = 30;
    private const int TWEEN_LOCKED_LUCK_OPEN_02 = 31;
    private const int TWEEN_LOCKED_LUCK_OPEN_03 = 32;
    private const int TWEEN_LOCKED_LUCK_OPEN_04 = 33;

    // ロックを閉じるボタンを押したとき
    private const int TWEEN_LOCKED_LUCK_CLOSE_01 = 35;
    private const int TWEEN_LOCKED_LUCK_CLOSE_02 = 36;
    private const int TWEEN_LOCKED_LUCK_CLOSE_03 = 37;
    private const int TWEEN_LOCKED_LUCK_CLOSE_04 = 38;

    /// <summary>
    /// Loaded through appAsset.loader in StateLoad_Begin under the request key "unitStatus", which
    /// StateLoad_Main reads back.
    /// </summary>
    private readonly string PREFAB_NAME = "Prefabs/UI/Unit/Panel_UnitCharacterDetails.prefab";

    private appUIButtonContainer m_BtnContainer = null;

    /// <summary>
    /// m_OpenClose animates the whole panel, and its TweenList also holds the lock and luck-ability
    /// lock tween groups. m_ModelOpenClose animates only the "LeftSide" model area and is created
    /// later, in StateModelLoad_Begin.
    /// </summary>
    private appUiOpenCloseController m_OpenClose = null;
    private appUiOpenCloseController m_ModelOpenClose = null;

    private Phase m_Phase = Phase.LOAD_CHARA;

    /// <summary>
    /// Owned by this view: Release destroys its GameObject, while the back effect is only stopped
    /// and hidden.
    /// </summary>
    private appHomeChara m_Chara = null;
    private sysEffect m_BackEffect = null;

    /// <summary>
    /// Created in UISetup. Update and Release check it for null, and the touch handlers use it
    /// directly because their buttons only exist once the prefab has loaded.
    /// </summary>
    private UIUnitStatus m_UI = null;

    /// <summary>
    /// These defaults of 1 and 0 stay in effect in PARAM mode and whenever no record is found.
    /// Otherwise UISetup replaces them with the values from the stored character.
    /// </summary>
    private int m_Level = 1;
    private int m_Luck = 1;
    /// <summary>
    /// Also the key for the lock flag in appPlayerPrefs, both when UIUnitStatus is built and when
    /// OnLock toggles it.
    /// </summary>
    private long m_DataId = 0;
    /// <summary>
    /// In PARAM mode the constructor sets this field. In the other modes UISetup sets it from the
    /// loaded parameter data, and StateModelLoad_Begin creates the model and back effect only when
    /// it is non-zero.
    /// </summary>
    private int m_ParamId = 0;
    private long m_FriendId = 0;

    // ロールバック用のView情報
    private string m_Rollback = string.Empty;
    private ViewMode m_ViewMode = ViewMode.DATA;

    /// <summary>
    /// Bonus and extension luck are added to base luck only when the leader-ability list is built.
    /// For example, 100 + 20 + 30 gives 150 passed to UIParamater.Setup.
    /// </summary>
    private int m_BonusLuck = 0;
    private int m_ExtLuck = 0;

    /// <summary>
    /// Extension stats passed to appUiHomeCharaInfo.SetupExt together with the character level.
    /// </summary>
    private float m_ExtHP = 0;
    private float m_ExtAttack = 0;
    private float m_ExtSpeed = 0;
    
    /// <summary>
    /// Read once in UISetup to show or hide the "Level" and "Luck" objects under "StatusBG", so the
    /// setters matter only before loading completes.
    /// </summary>
    private bool m_IsLevelActive = true;
    private bool m_IsLuckActive = true;
    
    /// <summary>
    /// Interprets id by mode: as a roster data id, as a parameter id, or as the friend id shared by
    /// the three friend modes. The view mode is stored for every case.
    /// </summary>
    public appHomeUnitStatusView(string viewId, long id, ViewMode mode)
            : base(viewId)
    {
        switch(mode)
        {
            case ViewMode.DATA:
                m_DataId = id;
                break;
            case ViewMode.PARAM:
                // Truncated to int, because parameter ids are handled as int everywhere else in
                // this view.
                m_ParamId = (int)id;
                break;
            case ViewMode.FRIEND:
                m_FriendId = id;
                break;
            case ViewMode.FRIEND_RECIEVE:
                m_FriendId = id;
                break;
            case ViewMode.BUDDY:
                m_FriendId = id;
                break;
        }
        m_ViewMode = mode;
    }

    //Initialize
    public override void Initialize(sysViewController controller)
    {
        // The base call must come first so touchEvent and m_State exist before slots and states
        // are registered.
        base.Initialize(controller);

        // ボタンのイベント割り当て.
        touchEvent.Initialize((int)TouchEvent.MAX);

        // Every handler is registered at BASE_UI priority and keyed by the TouchEvent slot the
        // buttons are bound to.
        touchEvent.SetProcess((int)appTouchEvent.Priority.BASE_UI, TouchEvent.RETURN, this.OnTouchReturn);
        touchEvent.SetProcess((int)appTouchEvent.Priority.BASE_UI, TouchEvent.LOCK, this.OnLock);
        touchEvent.SetProcess((int)appTouchEvent.Priority.BASE_UI, TouchEvent.MODEL_SWITCH, this.OnModelSwitch);
        touchEvent.SetProcess((int)appTouchEvent.Priority.BASE_UI, TouchEvent.LOCKED_LUCK_ABILITY_PRESS, this.OnLockedLuckAbilityPress);
        touchEvent.SetProcess((int)appTouchEvent.Priority.BASE_UI, TouchEvent.LOCKED_LUCK_ABILITY_RELEASE, this.OnLockedLuckAbilityRelease);


        // Custom states beyond the base load, open, close and idle ones: "modelLoad" is requested
        // at the end of StateLoad_Main, and "modelClose" runs the model panel close followed by a
        // view pop.
        m_State.AddState("modelLoad", StateModelLoad_Begin, StateModelLoad_Main);
        m_State.AddState("modelClose", StateModelClose_Begin, StateModelClose_Main);
    }

    //UISetup
    private void UISetup()
    {
        // Must run after m_BtnContainer and m_OpenClose exist, because the UI reads their root
        // object and tween list. The lock flag comes from m_DataId even in friend modes.
        m_UI = new UIUnitStatus(m_BtnContainer.RootObject, m_OpenClose.TweenList, appPlayerPrefs.IsLockUnit(m_DataId), m_ViewMode);

        // The starting record with level 1 and luck 1 is what reaches AddExtendParam and Setup in
        // PARAM mode, where no stored character is read.
        appNetworkElement.DataChara chara = new appNetworkElement.DataChara();
        chara.level = 1;
        chara.luck = 1;
        appCharaParam.Data param = null;

        switch (m_ViewMode)
        {
            case ViewMode.DATA:
                // Clears the unit's "new" flag and saves before its data is read, so opening the
                // detail screen is what marks the unit as seen.
                appPlayerPrefs.ChangeCharaFlagNewOff(m_DataId);
                appPlayerPrefs.SavePlayer();
                // When the lookup fails, param stays null and the whole status block below is
                // skipped, leaving the panel with its prefab defaults.
                if (appPlayerPrefs.TryGetCharaData(m_DataId, out chara)==true)
                {
                    param = appCharaParam.GetData(chara.char_id);
                    m_Level = (int)chara.level;
                    m_Luck = chara.luck;
                    m_BonusLuck = chara.bonus_luck;
                    m_ExtLuck = chara.extend_luck;
                    m_ExtHP = chara.realExtHp;
                    m_ExtAttack = chara.realExtAtk;
                    m_ExtSpeed = chara.realExtSpd;
                }
                break;
            case ViewMode.PARAM:
                // Only static parameter data is read here, so level, luck and the extension values
                // keep their defaults or the values set through the setters.
                param = appCharaParam.GetData(m_ParamId);
                break;
            case ViewMode.FRIEND:
                appNetworkElement.DataFriend friend;
                if (appPlayerPrefs.TryGetFriendData(m_FriendId, out friend))
                {
                    // The friend's leader character supplies the displayed unit and its level,
                    // luck and extension values, just as a roster record does in DATA mode.
                    chara = friend.friend_user.leader_user_char;
                    param = appCharaParam.GetData(chara.char_id);
                    m_Level = (int)chara.level;
                    m_Luck = chara.luck;
                    m_BonusLuck = chara.bonus_luck;
                    m_ExtLuck = chara.extend_luck;
                    m_ExtHP = chara.realExtHp;
                    m_ExtAttack = chara.realExtAtk;
                    m_ExtSpeed = chara.realExtSpd;
                }

                // The friend header (name, code, rank, bond gauge, crown) is filled only when the
                // friend user's id passes IsValidServerId.
                if (appNetworkUtil.IsValidServerId(friend.friend_user.id))
                {
                    m_UI.SetupFriendData(friend);
                }
                break;
            case ViewMode.FRIEND_RECIEVE:
                appNetworkElement.DataFriend recieve_friend;
                if (appPlayerPrefs.TryGetReceivedFriendData(m_FriendId, out recieve_friend))
                {
                    chara = recieve_friend.friend_user.leader_user_char;
                    param = appCharaParam.GetData(chara.char_id);
                    m_Level = (int)chara.level;
                    m_Luck = chara.luck;
                    m_BonusLuck = chara.bonus_luck;
                    m_ExtLuck = chara.extend_luck;
                    m_ExtHP = chara.realExtHp;
                    m_ExtAttack = chara.realExtAtk;
                    m_ExtSpeed = chara.realExtSpd;
                }
                
                if (appNetworkUtil.IsValidServerId(recieve_friend.friend_user.id))
                {
                    m_UI.SetupFriendData(recieve_friend);
                }
                break;
            case ViewMode.BUDDY:
                appNetworkElement.DataFriend buddy;
                if (appPlayerPrefs.TryGetBuddyData(m_FriendId, out buddy))
                {
                    chara = buddy.friend_user.leader_user_char;
                    param = appCharaParam.GetData(chara.char_id);
                    m_Level = (int)chara.level;
                    m_Luck = chara.luck;
                    m_BonusLuck = chara.bonus_luck;
                    m_ExtLuck = chara.extend_luck;
                    m_ExtHP = chara.realExtHp;
                    m_ExtAttack = chara.realExtAtk;
                    m_ExtSpeed = chara.realExtSpd;
                }

                if (appNetworkUtil.IsValidServerId(buddy.friend_user.id))
                {
                    m_UI.SetupFriendData(buddy);
                }
                break;
        }

        // Runs only when parameter data was found. It also rewrites m_ParamId, which lets DATA and
        // friend modes produce a non-zero id for the model load that follows.
        if( m_UI != null && param != null )
        {
            // The extension stats are applied before Setup, so the stat display that Setup fills
            // can draw on them.
            m_ParamId = param.GetIdToInt();
            // 拡張パラメータの加算
            m_UI.AddExtendParam( param, chara.level, m_ExtHP, m_ExtAttack, m_ExtSpeed );
            
            //ステータス情報
            m_UI.Setup(chara, param, m_DataId, m_ParamId, m_FriendId, m_Level, m_Luck, m_BonusLuck, m_ExtLuck);

            UIParamater paramater = m_UI.Params;

            if(paramater != null)
            {
                // The leader-ability section uses the combined luck, so luck-ability unlocks
                // reflect bonus and extension luck as well.
                paramater.Setup(chara, param, (m_Luck + m_BonusLuck + m_ExtLuck));
            }
            
            // Switches the background to the character's attribute.
            m_UI.SetAttributeBack(param.GetAttrType());
        }

        // A missing "StatusBG", "Level" or "Luck" object is skipped silently, so the visibility
        // flags work only with prefabs that contain them.
        GameObject statusBG = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "StatusBG", true);
        if (statusBG != null)
        {
            GameObject level = GameObjectUtil.FindChildAll(statusBG, "Level", true);
            if (level != null)
            {
                level.SetActive(m_IsLevelActive);
            }
            
            GameObject luck = GameObjectUtil.FindChildAll(statusBG, "Luck", true);
            if (luck != null)
            {
                luck.SetActive(m_IsLuckActive);
            }
        }
    }

    //ButtonSetup
    private void ButtonSetup()
    {
        // "btnBack" is passed as the sound key for the return button, while the lock and model
        // buttons bind without one.
        m_BtnContainer.BindButtonToEvent("Btn_Return", TouchEvent.RETURN, "btnBack");
        m_BtnContainer.BindButtonToEvent("Btn_Key", TouchEvent.LOCK);
        m_BtnContainer.BindButtonToEvent("Btn_ModelSwitching", TouchEvent.MODEL_SWITCH);

        // Buttons are named 01 to 04 for i = 0 to 3, the same names UIParamater uses for its
        // lockIcon objects, so the button index equals the leader-ability slot index.
        for(int i = 0; i < UIParamater.LEADER_ABILITY_MAX; ++i)
        {
            // Bound as hold buttons, so a press starts the open tween and the end of the hold
            // plays the close tween.
            NGUIButtonHoldExtention btn = m_BtnContainer.BindHoldButtonToEvent("Btn_LuckAbilityLock" + (i+1).ToString("00"), TouchEvent.LOCKED_LUCK_ABILITY_PRESS);
            if( btn != null )
            {
                // A hold check time of zero makes the hold event fire as soon as the button is
                // pressed.
                btn.m_HoldCheckTime = 0.0f;
                btn.SetHoldEvent(GetId(), TouchEvent.LOCKED_LUCK_ABILITY_PRESS);
                btn.SetHoldEndEvent(GetId(), TouchEvent.LOCKED_LUCK_ABILITY_RELEASE);
                btn.seKeyHoldStart = "btnNext";
                btn.seKeyHoldEnd = "btnBack";
                // The slot index stored here is read back with GetValueInt("index") in both
                // luck-ability handlers to choose the tween group.
                btn.values.SetField("index", i);
            }
        }
    }

    //Update
    public override void Update()
    {
        // Forwards the per-frame update so the luck-ability descriptions blink.
        base.Update();

        if (m_UI != null)
        {
            m_UI.Update();
        }
    }

    //Release
    public override void Release()
    {
        base.Release();

        // DestroyImmediate removes the model in the same frame, before any new view sets up its
        // own.
        if (m_Chara != null)
        {
            m_Chara.Release();
            GameObject.DestroyImmediate(m_Chara.gameObject);
            m_Chara = null;
        }

        if (m_BackEffect != null)
        {
            m_BackEffect.Stop();
            // エフェクト変更時に残像されないように、表示も消しておく
            m_BackEffect.DrawDisable();
        }

        // Each reference is nulled after release so a second Release call does nothing more.
        if (m_BtnContainer != null)
        {
            m_BtnContainer.Release();
            m_BtnContainer = null;
        }

        if (m_UI != null)
        {
            m_UI.Release();
            m_UI = null;
        }
    }

    /// <summary>
    /// Besides storing the phase, this resets the state machine's elapsed time and proc counter so
    /// the next step starts from proc 0.
    /// </summary>
    private void SetPhase(Phase phase)
    {
        m_Phase = phase;

        m_State.time = 0.0f;
        m_State.proc = 0;
    }

    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // The shared common menu is hidden while this screen loads, and StateClose_Begin shows it
        // again.
        appCommonMenuView commonMenu = appCommonMenuView.GetCommonMenuView();
        if (commonMenu != null)
        {
            commonMenu.CloseUI();
        }


        // The request is keyed "unitStatus", and StateLoad_Main looks it up by the same key once
        // loading finishes.
        m_Requests.Add("unitStatus", appAsset.loader.LoadBuiltin(true, PREFAB_NAME));
    }

    protected override void StateLoad_Main(sysStateMachine state)
    {
        switch (state.proc)
        {
            // Proc 0 polls every frame until the requests finish, then sets proc to 100, which no
            // case handles, so setup runs once even if the state lingers.
            case 0:
                {
                    //リソースの読み込みが終わったら
                    if (m_Requests.IsLoaded())
                    {
                        sysAssetLoader.RequestInfo prefabLoad = m_Requests.Get("unitStatus");
                        // When the request is missing, the container and UI are never built, but
                        // the view still moves on to "modelLoad".
                        if (prefabLoad != null)
                        {
                            //コンテナのリソースを参照
                            m_BtnContainer = appUIUtil.SetupButtonContainer(prefabLoad, "unitStatus");

                            // The open/close controller has to exist before UISetup, which passes
                            // its tween list to UIUnitStatus and UILock.
                            m_OpenClose = new appUiOpenCloseController();
                            m_OpenClose.Initialize(m_BtnContainer.RootObject);
                            
                            //UISetup
                            UISetup();
                            
                            // Resetting the open tween group returns the widgets to their start
                            // pose before StateOpen_Begin plays it.
                            NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(appUiOpenCloseController.OPEN_TWEEN_GROUP_ID);
                            if (group != null)
                            {
                                group.Reset();
                            }

                            //ボタンの情報
                            ButtonSetup();
                        }

                        state.proc = 100;
                        
                        // Hands control to the custom model-load state rather than to the base
                        // open state.
                        state.RequestState("modelLoad");
                    }
                }
                break;
        }
    }

    protected override void StateLoad_End(sysStateMachine state)
    {
    }

    // モデルのロード.
    private void StateModelLoad_Begin(sysStateMachine state)
    {
        // キャラ表示のDummy情報.
        GameObject leftSideObj = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "LeftSide", true);
        // The model is parented under "dummyForStatus" inside "LeftSide". If either object is
        // missing, the model gets no parent.
        GameObject dummyObj = leftSideObj != null ? GameObjectUtil.FindChildAll(leftSideObj, "dummyForStatus", true) : null;

        // モデル切り替えボタンの開閉演出.
        m_ModelOpenClose = new appUiOpenCloseController();
        // The second argument to Initialize is true here but left out for the main panel. The
        // model panel is driven by the explicit tween ids 20 and 21.
        m_ModelOpenClose.Initialize(leftSideObj, true);

        // Zero means no parameter data was resolved, so no 3D character or back effect is created.
        if (m_ParamId != 0)
        {
            // 3Dキャラ表示の生成
            appHomeChara chara = appHomeCharaManager.instance.Create(1, m_ParamId.ToString(), this, 1);
            if (chara != null)
            {
                // The position is set to zero and then replaced at once: the model waits 1000
                // units below its anchor until StateOpen_End puts it back at zero.
                chara.transform.parent = dummyObj != null ? dummyObj.transform : null;
                chara.transform.localPosition = Vector3.zero;
                chara.transform.localPosition = (Vector3.down) * 1000;

                m_Chara = chara;
            }

            // 背面エフェクト生成.
            appCharaParam.Data data = appCharaParam.GetData(m_ParamId);
            // The back effect is chosen from the character's attribute and placed under
            // "BackEffectDummy".
            if (data != null)
            {
                GameObject effectDummyObj = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "BackEffectDummy", true);
                if (effectDummyObj != null)
                {
                    string effId = appUIUtil.GetAttributeBackEffect2D(data.GetAttrType());
                    m_BackEffect = appUiEffectFactory.Create(effId, effectDummyObj.transform, true, true);
                    // The effect is created hidden and only made visible in StateOpen_End, after
                    // the open tween has finished.
                    m_BackEffect.DrawDisable();
                }
            }
        }
    }

    private void StateModelLoad_Main(sysStateMachine state)
    {
        // No waiting happens here, because the creation in the begin step is synchronous, so the
        // view goes straight to "idle".
        state.RequestState("idle");
    }

    protected override void StateOpen_Begin(sysStateMachine state)
    {
        // Starts the main panel tween. The model panel is closed at the same time, so the screen
        // opens with the model area collapsed.
        m_OpenClose.Open();

        if (m_ModelOpenClose.IsOpened)
        {
            m_ModelOpenClose.Close(TWEEN_MODEL_CLOSE);
        }

        appSoundManager.instance.PlaySE("btnNext");
    }

    protected override void StateOpen_Main(sysStateMachine state)
    {
        // Waits for the open tween to finish before entering "main".
        if (m_OpenClose.IsOpened)
        {
            state.RequestState("main");
        }
    }

    protected override void StateOpen_End(sysStateMachine state)
    {
        // Marks the view as opened for the base class.
        m_OpenEnd = true;

        // The character comes back from its parked offset at this point.
        if (m_Chara != null)
        {
            // さっきの演出の名残でチラつかないように、位置を初期位置に戻しておく
            m_Chara.transform.localPosition = Vector3.zero;
        }

        if( m_BackEffect != null )
        {
            m_BackEffect.DrawEnable();
        }
    }

    protected override void StateClose_Begin(sysStateMachine state)
    {
        // The 3D model and back effect are hidden first, before the close tween starts.
        if (m_Chara != null)
        {
            // 3Dキャラは不要なので非表示にする
            m_Chara.gameObject.SetActive(false);
        }

        if( m_BackEffect != null )
        {
            m_BackEffect.Stop();
            // 退出演出は不要なので非表示にする
            m_BackEffect.DrawDisable();
        }

        {
            // Brings back the common menu that StateLoad_Begin closed.
            appCommonMenuView commonMenu = appCommonMenuView.GetCommonMenuView();
            if (commonMenu != null)
            {
                commonMenu.OpenUI();
            }
        }

        m_OpenClose.Close();
    }

    protected override void StateClose_Main(sysStateMachine state)
    {
        // Once the panel has finished closing, a stored rollback id makes the controller roll back
        // to that view, and otherwise the view just goes idle.
        if (m_OpenClose.IsClosed)
        {
            if (string.IsNullOrEmpty(m_Rollback) == false)
            {
                viewController.Rollback(m_Rollback);
            }
            state.RequestState("idle");
        }
    }
    
    protected override void StateClose_End(sysStateMachine state)
    {
        m_CloseEnd = true;
    }

    private void StateModelClose_Begin(sysStateMachine state)
    {
        // Only an opened model panel is closed. Otherwise the main step finds it already closed
        // and pops the view.
        if (m_ModelOpenClose.IsOpened)
        {
            m_ModelOpenClose.Close(TWEEN_MODEL_CLOSE);
        }
    }

    private void StateModelClose_Main(sysStateMachine state)
    {
        if (m_ModelOpenClose.IsClosed)
        {
            // Pop is called on every frame the panel reports closed while this state stays active.
            viewController.Pop();
        }
    }

    /// <summary>
    /// A non-empty id makes StateClose_Main roll the controller back to that view after the close
    /// tween.
    /// </summary>
    public void SetRollback(string id)
    {
        m_Rollback = id;
    }

    /// <summary>
    /// In DATA and friend modes a found record overwrites this value in UISetup, so it affects the
    /// display mainly in PARAM mode.
    /// </summary>
    public void SetLevel(int value)
    {
        m_Level = value;
    }

    /// <summary>
    /// All three luck values are summed for the leader-ability display. They are overwritten in
    /// UISetup whenever a stored record is found.
    /// </summary>
    public void SetLuck(int luck, int bonus, int extLuck)
    {
        m_Luck = luck;
        m_BonusLuck = bonus;
        m_ExtLuck = extLuck;
    }

    public void SetExtParams(float extHp, float extAtk, float extSpd)
    {
        m_ExtHP = extHp;
        m_ExtAttack = extAtk;
        m_ExtSpeed = extSpd;
    }

    public void SetIsLevelActive(bool isActive)
    {
        m_IsLevelActive = isActive;
    }
    
    public void SetIsLuckActive(bool isActive)
    {
        m_IsLuckActive = isActive;
    }
    
    private Phase GetPhase()
    {
        return m_Phase;
    }

    private bool OnLock( sysEventController.Message msg )
    {
        // The lock flag is keyed by the roster data id, and the "LockObject" button is shown only
        // in DATA mode.
        long id = m_DataId;

        // Toggles the stored flag, plays the matching lock or unlock animation through UILock.Set
        // with animation enabled, then saves once for either branch.
        if (appPlayerPrefs.IsLockUnit(id) == false)
        {
            appPlayerPrefs.AddLockUnit(id);
            m_UI.Lock.Set(true, true);
            appSoundManager.instance.PlaySE("btnNext");
        }
        else
        {
            appPlayerPrefs.EraseLockUnit(id);
            m_UI.Lock.Set(false, true);
            appSoundManager.instance.PlaySE("btnBack");
        }

        appPlayerPrefs.SavePlayer();

        return false;
    }

    private bool OnModelSwitch(sysEventController.Message msg)
    {
        // Presses during a running tween are ignored, so the panel state and the label cannot
        // drift apart.
        if( m_ModelOpenClose.IsOpening == true || m_ModelOpenClose.IsClosing == true )
        {
            return false;
        }

        if (m_ModelOpenClose.IsOpened)
        {
            m_ModelOpenClose.Close(TWEEN_MODEL_CLOSE);
        }
        else if( m_ModelOpenClose.IsClosed )
        {
            m_ModelOpenClose.Open(TWEEN_MODEL_OPEN);
        }

        // The label is updated from the controller's IsClose state right after the tween is
        // started.
        m_UI.SetModelOn( m_ModelOpenClose.IsClose );

        appSoundManager.instance.PlaySE("btnNext");

        return false;
    }

    private bool OnLockedLuckAbilityPress(sysEventController.Message msg)
    {
        // The index comes from the button's stored "index" value. Indices 0 to 3 map to the open
        // tween groups 30 to 33, and any other index returns without playing anything.
        int index = msg.GetValueInt("index");
        int tweenId = -1;
        switch( index )
        {
        case 0: tweenId = TWEEN_LOCKED_LUCK_OPEN_01; break;
        case 1: tweenId = TWEEN_LOCKED_LUCK_OPEN_02; break;
        case 2: tweenId = TWEEN_LOCKED_LUCK_OPEN_03; break;
        case 3: tweenId = TWEEN_LOCKED_LUCK_OPEN_04; break;
        default: return false;
        }

        // The luck tween groups live in the main panel's tween list, not in the model panel's.
        NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(tweenId);
        if( group != null )
        {
            group.Play(true);
        }

        return false;
    }

    private bool OnLockedLuckAbilityRelease(sysEventController.Message msg)
    {
        // Mirrors the press handler but uses the close groups 35 to 38 for the same slot indices.
        int index = msg.GetValueInt("index");
        int tweenId = -1;
        switch( index )
        {
        case 0: tweenId = TWEEN_LOCKED_LUCK_CLOSE_01; break;
        case 1: tweenId = TWEEN_LOCKED_LUCK_CLOSE_02; break;
        case 2: tweenId = TWEEN_LOCKED_LUCK_CLOSE_03; break;
        case 3: tweenId = TWEEN_LOCKED_LUCK_CLOSE_04; break;
        default: return false;
        }

        NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(tweenId);
        if( group != null )
        {
            group.Play(true);
        }

        return false;
    }

    /// <summary>
    /// Finds the main widgets once under the prefab root, in the constructor, and hands data to
    /// appUiHomeCharaInfo, UIParamater and UILock. Release frees only the info object.
    /// </summary>
    private class UIUnitStatus
    {
        private GameObject rootObj;
        private appUiHomeCharaInfo info;
        private UIParamater param;
        private UILock locked;

        private GameObject friendRoot;

        private GameObject modelOn;
        private GameObject modelOff;

        /// <summary>
        /// Applied as the scroll view's pivot offset only in friend modes, together with the short
        /// scroll bar.
        /// </summary>
        private readonly Vector4 SCROLL_VIEW_OFFSET = new Vector4(0.0f, 0.0f, 0.0f, 130.0f);
        
        public UIUnitStatus(GameObject root, NGUITweenList twList, bool isLock, ViewMode mode)
        {
            rootObj = root;

            GameObject child = null;

            //リーダー情報
            info = new appUiHomeCharaInfo(root);
            // The tween list is handed to info here, so it can use the same groups that
            // m_OpenClose plays.
            if (info != null)
            {
                info.SetTweenList(twList);
            }

            //パラメーター
            param = new UIParamater(root);

            //ロック情報
            locked = new UILock(root, GameObjectUtil.FindChildAll(root, "Lock"), GameObjectUtil.FindChildAll(root, "unLock"), twList, isLock);

            // Friend, received friend and buddy modes all share the friend layout.
            bool isFriend = false;
            isFriend |= mode == ViewMode.FRIEND;
            isFriend |= mode == ViewMode.FRIEND_RECIEVE;
            isFriend |= mode == ViewMode.BUDDY;

            // The lock key area appears only for the player's own units.
            child = GameObjectUtil.FindChildAll(root, "LockObject", true);
            if (child != null)
                child.SetActive(mode == ViewMode.DATA);

            child = GameObjectUtil.FindChildAll(root, "Friend", true);
            if (child != null)
                child.SetActive(isFriend);
            // Kept even when the object is inactive, and SetupFriendData returns early when it is
            // null.
            friendRoot = child;

            child = GameObjectUtil.FindChildAll(root, "NotFriend", true);
            if (child != null)
                child.SetActive(!isFriend);

            // スクロールバーの切り替え
            UIScrollViewExt scrollView = GameObjectUtil.FindChildComponentAll<UIScrollViewExt>(root, "Scroll View", true);
            // In friend modes the friend block takes up room, so the short bar is attached with
            // the pivot offset, while other modes use the long bar. Each bar's GameObject is shown
            // only when it is the attached one.
            if(scrollView != null)
            {
                if(isFriend)
                {
                    scrollView.pivotOffset = SCROLL_VIEW_OFFSET;
                }
                UIScrollBar shortBar = GameObjectUtil.FindChildComponentAll<UIScrollBar>(root, "ScrollBarShort", true);
                UIScrollBar longBar = GameObjectUtil.FindChildComponentAll<UIScrollBar>(root, "ScrollBarLong", true);

                scrollView.verticalScrollBar = ((isFriend == true) ? shortBar : longBar);

                if (shortBar != null) shortBar.gameObject.SetActive((isFriend == true) ? true : false);
                if (longBar != null) longBar.gameObject.SetActive((isFriend == true) ? false : true);
            }

            modelOn = GameObjectUtil.FindChildAll(root, "modelOnLabel", true);
            modelOff = GameObjectUtil.FindChildAll(root, "modelOffLabel", true);
            // Starts with the "model on" label visible, matching a closed model panel.
            SetModelOn( true );
        }

        public void SetupFriendData(appNetworkElement.DataFriend friend)
        {
            if (friendRoot == null)
            {
                return;
            }

            // 名前.
            UILabel label = GameObjectUtil.FindChildComponentAll<UILabel>(friendRoot, "FriendName", true);
            if (label != null)
            {
                label.text = friend.friend_user.name;
            }

            // フレンドID.
            label = GameObjectUtil.FindChildComponentAll<UILabel>(friendRoot, "FriendIDValue", true);
            if (label != null)
            {
                // The custom format groups digits in threes with leading zeros, for example
                // 12345678 becomes "012,345,678".
                label.text = friend.friend_user.friend_code.ToString("000,000,000");
            }

            // ランク.
            label = GameObjectUtil.FindChildComponentAll<UILabel>(friendRoot, "FriendRank", true);
            if (label != null)
            {
                label.text = friend.friend_user.rank.ToString();
            }

            // 絆ゲージ.
            UISprite gauge = GameObjectUtil.FindChildComponentAll<UISprite>(friendRoot, "KizunaGage", true);
            if (gauge != null)
            {
                gauge.type = UIBasicSprite.Type.Filled;
                gauge.fillDirection = UIBasicSprite.FillDirection.Horizontal;

                // A locked bond point value fills the gauge completely. Otherwise the fill is
                // buddy_point divided by the "kizuna_max" constant, for example 50 / 200 = 0.25.
                if (friend.buddy_point_locked == true)
                {
                    // 絆ゲージ固定解除.
                    gauge.fillAmount = 1.0f;
                }
                else
                {
                    gauge.fillAmount = (float)friend.buddy_point / (float)appCommonParam.GetConstInt(appCommonParam.Category.SYSTEM, "kizuna_max");
                }
            }

            // 絆ゲージ固定解除アイコン.
            GameObject achievementObj = GameObjectUtil.FindChildAll(friendRoot, "SpriteAchievement", true);
            if (achievementObj != null)
            {
                // The icon shows only when the bond points are locked, matching the full gauge.
                achievementObj.SetActive(friend.buddy_point_locked);
            }

            // 絆ボーナス.
            label = GameObjectUtil.FindChildComponentAll<UILabel>(friendRoot, "NextReward", true);
            if (label != null)
            {
                // Label text for the next bond reward, and its count goes in the label below.
                label.text = GetNextKizunaBonusName(friend.next_bonus);
            }

            // 絆ボーナス個数.
            label = GameObjectUtil.FindChildComponentAll<UILabel>(friendRoot, "NextRewardVal", true);
            if (label != null)
            {
                label.text = friend.next_bonus.cnt.ToString();
            }

            // 王冠情報.
            GameObject obj = GameObjectUtil.FindChildAll(friendRoot, "Crown", true);
            if (obj != null)
            {
                // The crown count drives both the rank label text and the crown sprite name.
                int crown = friend.friend_user.crown_cnt;

                // 王冠ランク.
                label = GameObjectUtil.FindChildComponentAll<UILabel>(obj, "crownRankLabel", true);
                appUIUtil.SetLabelText(label, crown.ToString());

                // 王冠アイコン.
                gauge = GameObjectUtil.FindChildComponentAll<UISprite>(obj, "crownIcon", true);
                if (gauge != null)
                {
                    gauge.spriteName = appUIUtil.GetCrownSpriteNameFromCrownNum(crown);
                }
            }
        }

        /// <summary>
        /// Uses the item's parameter name when one exists, and otherwise falls back to the UI
        /// message whose key is the item type's enum name.
        /// </summary>
        private string GetNextKizunaBonusName(appNetworkElement.DataItem item)
        {
            appParamData paramData = appUIUtil.GetItemParam(item);
            if (paramData != null)
            {
                return paramData.GetName();
            }

            return appMessageParam.GetString(appMessageParam.Category.UI, "Common", "Item", ((appCommonParam.ItemType)item.item_type).ToString());
        }

        public void SetAttributeBack(appCommonParam.AttrType attribute)
        {
            if (rootObj == null)
            {
                return;
            }

            GameObject baseObj = GameObjectUtil.FindChildAll(rootObj, "AttributeBG", true);
            if (baseObj == null)
            {
                return;
            }

            // Walks attribute values 0 to 5 and activates only "Attribute_<name>" for the given
            // attribute, hiding the others. An attribute outside that range leaves all six hidden.
            for( int i = 0; i < 6; ++i )
            {
                appCommonParam.AttrType attr = (appCommonParam.AttrType)i;
                GameObject obj = GameObjectUtil.FindChildAll(baseObj, "Attribute_" + attr.ToString(), true);
                if (obj != null)
                {
                    obj.SetActive(attribute == attr);
                }
            }
        }

        //情報の更新
        public void Update()
        {
            // The parameter panel's update runs the leader-ability blink.
            if (param != null)
            {
                param.Update();
            }

            if (info != null)
            {
                info.Update();
            }
        }

        //情報の開放
        public void Release()
        {
            // Only info is released; the parameter and lock helpers hold scene references only.
            if (info != null)
            {
                info.Release();
                info = null;
            }
        }

        public appUiHomeCharaInfo Info
        {
            get
            {
                return info;
            }
        }

        public UIParamater Params
        {
            get
            {
                return param;
            }
        }

        public UILock Lock
        {
            get
            {
                return locked;
            }
        }

        /// <summary>
        /// Fills only the character info, without parameter data.
        /// </summary>
        public void Setup(appNetworkElement.DataChara chara)
        {
            if (info != null)
            {
                info.Setup(chara);
            }
        }

        public void Setup(appNetworkElement.DataChara chara, appCharaParam.Data param, long charaDataId, int charaParamId, long friendId, int lv, int luck, int bonus, int ext)
        {
            if (info != null)
            {
                // A record with a valid server char_id is shown from its own values, and otherwise
                // the display is built from parameter data with the given level and luck values.
                if (appNetworkUtil.IsValidServerId(chara.char_id))
                {
                    //キャラの数値情報
                    info.Setup(chara);
                }
                else
                {
                    //キャラパラメータの数値情報
                    info.Setup(param, lv, luck, bonus, ext);
                }
            }
        }

        /// <summary>
        /// Calls info without a null check, unlike the other methods here.
        /// </summary>
        public void AddExtendParam(appCharaParam.Data data, int lv, float hp, float atk, float spd)
        {
            info.SetupExt(data, lv, hp, atk, spd);
        }

        /// <summary>
        /// Shows exactly one of the two labels: "on" when isOn is true, "off" when it is false.
        /// </summary>
        public void SetModelOn( bool isOn )
        {
            bool onActive = true;
            if( modelOn != null ) modelOn.SetActive( isOn == onActive ); 
            if( modelOff != null ) modelOff.SetActive( isOn != onActive );
        }
    }
    
    /// <summary>
    /// Holds the widget references of the parameter panel, fills them from parameter data, and
    /// blinks the leader-ability descriptions frame by frame.
    /// </summary>
    private class UIParamater
    {
        /// <summary>
        /// Slot counts for the brave ball and leader-ability rows. LEADER_ABILITY_MAX also sets how
        /// many lock buttons ButtonSetup binds.
        /// </summary>
        public const int BRAVE_BALL_MAX = 2;
        public const int LEADER_ABILITY_MAX = 4;

        /// <summary>
        /// Height of one normal-ability row, used to size the "Status02" widget.
        /// </summary>
        private const int ABILITY_WIDGET_ONE_SIZE = 100;

        private const float BLINK_ANIM_DURATION = 1.0f;

        private readonly Color ENABLE_LUCK_ABILITY_COLOR = new Color(255f/255f, 196f/255f, 0.0f/255f); // FFC400
        
        private UISprite m_Attribute = null;
        private UILabel m_Number = null;
        private UILabel m_Species = null;

        private UILabel m_MaxLv = null;

        private UIWidget m_AbilityWidget = null;
        /// <summary>
        /// Two normal-ability rows, named AbilityName01/02 and AbilityDesc01/02 in the prefab.
        /// </summary>
        private LabelSet[] m_Abilities = new LabelSet[2];

        private LabelSet m_StrikeSaber = new LabelSet();
        private LabelSet[] m_BraveBalls = new LabelSet[BRAVE_BALL_MAX];
        /// <summary>
        /// Struct arrays are modified through their index, since copying an element out and writing
        /// to it would leave the array unchanged.
        /// </summary>
        private LeaderAbilityLabelSet[] m_LeaderAbilities = new LeaderAbilityLabelSet[LEADER_ABILITY_MAX];
        
        /// <summary>
        /// Fixed luck thresholds checked in array order by GetNextLuckAbilityNotInterp to find the
        /// next luck at which a non-interpolated ability's value goes up.
        /// </summary>
        private readonly int[] LUCK_ABILITY_CHECK = new int[]
        {
            1, // 白
            appCommonParam.LUCK_MAX, // 銀
            appCommonParam.LUCK_MAX + 200, // 金
            appCommonParam.LUCK_MAX + 500, // 紅
            appCommonParam.LUCKEXT_MAX, // 最大値
        };

        /// <summary>
        /// Missing objects leave their entries null or default. Setters pass labels to
        /// appUIUtil.SetLabelText, or skip null references directly.
        /// </summary>
        public UIParamater(GameObject root)
        {
            m_Attribute = GameObjectUtil.FindChildComponentAll<UISprite>(root, "TipIconSprite", true);
            m_Number = GameObjectUtil.FindChildComponentAll<UILabel>(root, "CharNoValLabel", true);
            m_Species = GameObjectUtil.FindChildComponentAll<UILabel>(root, "FamilyTypeLabel", true);

            m_MaxLv = GameObjectUtil.FindChildComponentAll<UILabel>(root, "MaximalLevelNumberLabel", true);

            // アビリティのテキスト情報を取り出しておく
            GameObject abilityObj = GameObjectUtil.FindChildAll(root, "Status02", true);
            if ( abilityObj != null )
            {
                m_AbilityWidget = abilityObj.GetComponent<UIWidget>();
                for ( int i = 0; i < m_Abilities.Length; ++i )
                {
                    m_Abilities[i].name = GameObjectUtil.FindChildComponentAll<UILabel>(abilityObj, "AbilityName" + (i+1).ToString("00"), true);
                    m_Abilities[i].desc = GameObjectUtil.FindChildComponentAll<UILabel>(abilityObj, "AbilityDesc" + (i+1).ToString("00"), true);
                }
            }

            // 必殺技
            abilityObj = GameObjectUtil.FindChildAll(root, "Status03", true);
            if (abilityObj != null)
            {
                m_StrikeSaber.root  = abilityObj;
                m_StrikeSaber.name  = GameObjectUtil.FindChildComponentAll<UILabel>(abilityObj, "StrikeSaberName", true);
                m_StrikeSaber.desc  = GameObjectUtil.FindChildComponentAll<UILabel>(abilityObj, "StrikeSaberDesc", true);
                m_StrikeSaber.value = GameObjectUtil.FindChildComponentAll<UILabel>(abilityObj, "ChargeTime", true);
            }

            // ブレイブボール（カテゴリとステータス）
            abilityObj = GameObjectUtil.FindChildAll(root, "Status04", true);
            if (abilityObj != null)
            {
                for( int i = 0; i < m_BraveBalls.Length; ++i )
                {
                    GameObject braveBallObj = GameObjectUtil.FindChildAll(abilityObj, "BraveBall" + (i+1).ToString("00"), true);
                    if( braveBallObj != null )
                    {
                        m_BraveBalls[i].root = braveBallObj;
                        m_BraveBalls[i].name = GameObjectUtil.FindChildComponentAll<UILabel>(braveBallObj, "BraveBallName", true);
                        m_BraveBalls[i].desc = GameObjectUtil.FindChildComponentAll<UILabel>(braveBallObj, "BraveBallDesc", true);
                    }
                }
            }

            // リーダー能力
            abilityObj = GameObjectUtil.FindChildAll( root, "Status05", true );
            if( abilityObj != null )
            {
                for( int i = 0; i < m_LeaderAbilities.Length; ++i )
                {
                    // Slot i is looked up as "LeaderAbility0(i+1)". Its lock icon carries the same
                    // name suffix as the buttons bound in ButtonSetup.
                    GameObject lockObj = GameObjectUtil.FindChildAll(abilityObj, "LeaderAbility" + (i + 1).ToString("00"), true);
                    if ( lockObj != null )
                    {
                        m_LeaderAbilities[i].baseSet.root = lockObj;
                        m_LeaderAbilities[i].baseSet.name = GameObjectUtil.FindChildComponentAll<UILabel>(lockObj, "LeaderAbilityName", true);
                        m_LeaderAbilities[i].baseSet.desc = GameObjectUtil.FindChildComponentAll<UILabel>(lockObj, "LeaderAbilityDesc", true);
                        m_LeaderAbilities[i].baseSet.value = GameObjectUtil.FindChildComponentAll<UILabel>(lockObj, "ReleaseConditionsLabel", true);

                        m_LeaderAbilities[i].nextSet.root = GameObjectUtil.FindChildAll(lockObj, "LuckAbilityNext", true);
                        m_LeaderAbilities[i].nextSet.desc = GameObjectUtil.FindChildComponentAll<UILabel>(lockObj, "LuckAbilityNextLabel", true);

                        m_LeaderAbilities[i].luckSprite = GameObjectUtil.FindChildComponentAll<UISprite>(lockObj, "LuckSprite", true);
                        m_LeaderAbilities[i].lockIcon = GameObjectUtil.FindChildAll(lockObj, "Btn_LuckAbilityLock" + (i + 1).ToString("00"), true);
                    }
                }
            }
        }
        
        public void Update()
        {
            // Only slots with a cached colour-tagged description blink. For others, descCach is
            // empty and they are skipped.
            for(int i = 0; i < m_LeaderAbilities.Length; ++i)
            {
                string descCach = m_LeaderAbilities[i].descCach;
                if( string.IsNullOrEmpty(descCach) == true )
                {
                    continue;
                }

                float t = m_LeaderAbilities[i].elapsedTime;
                Color color = m_LeaderAbilities[i].blinkColor;
                // The rate is the absolute value of sin(3t), which repeats about every 1.05
                // seconds. At t = 0.5 it is about 0.997, so the colour is nearly full green.
                float rate = Mathf.Abs(Mathf.Sin( m_LeaderAbilities[i].elapsedTime * 3.0f ));
                color = Color.Lerp(Color.white, Color.green, rate);
                // The "[color]" marker from GetColorChangeCashString becomes an NGUI colour tag
                // built from the RGBA hex string, and the label is rewritten every frame.
                string descString = descCach.Replace("[color]", "[" + ColorUtility.ToHtmlStringRGBA(color) + "]");
                appUIUtil.SetLabelText(m_LeaderAbilities[i].baseSet.desc, descString);
                m_LeaderAbilities[i].blinkColor = color;
                // Elapsed time is stored back through the array index, because the slot is a
                // struct.
                m_LeaderAbilities[i].elapsedTime += sysTimerManager.DeltaTime;
            }
        }

        public bool Setup(appNetworkElement.DataChara chara, appCharaParam.Data data, int luck)
        {
            // The &= operator does not short-circuit, so every setter still runs after an earlier
            // one fails, and the result is true only when all succeed.
            bool check = true;

            check &= SetAttribute(data);
            check &= SetCollectionNumber(data);
            check &= SetSpeciesType(data);

            check &= SetMaxLevel(data);

            check &= SetAbilities(data);
            check &= SetStrikeSaber(data);
            check &= SetBraveBall(data);
            check &= SetLeaderAbility(data, luck);

            return check;
        }

        public bool SetAttribute(appCharaParam.Data data)
        {
            if (data == null)
            {
                return false;
            }

            if (m_Attribute != null)
            {
                m_Attribute.spriteName = appUIUtil.GetAttributeIconName(data.GetAttrType());
            }

            return true;
        }

        public bool SetCollectionNumber(appCharaParam.Data data)
        {
            if (data == null)
            {
                return false;
            }

            // The number shown is the collection number looked up by the character's id. Without a
            // collection entry the label is left as it was and false is returned.
            appCollectionParam.Data collectionData = appCollectionParam.GetData(data.GetIdToLong());
            if (collectionData == null)
            {
                return false;
            }

            int no = collectionData.GetNo();

            appUIUtil.SetLabelText(m_Number, no.ToString());

            return true;
        }

        public bool SetSpeciesType(appCharaParam.Data data)
        {
            if (data == null)
            {
                return false;
            }
            
            // The species label text comes from the UI message keyed by the species type's enum
            // name.
            appUIUtil.SetLabelText(m_Species, appMessageParam.GetString( appMessageParam.Category.UI, "Unit", "Species", data.GetSpeciesType().ToString() ));

            return true;
        }

        public bool SetMaxLevel(appCharaParam.Data data)
        {
            if (data == null)
            {
                return false;
            }

            appUIUtil.SetLabelText(m_MaxLv, data.GetLvMax().ToString());

            return true;
        }

        public bool SetAbilities(appCharaParam.Data data)
        {
            if (data == null)
            {
                return false;
            }

            appAbility.Type[] abilities = data.GetAbilities();

            if (m_Abilities == null || m_Abilities.Length <= 0)
            {
                return false;
            }

            if (abilities != null)
            {
                // Only abilities that pass IsOpenAbility are listed, and hidden ones do not take a
                // row.
                abilities = Array.FindAll(abilities, (o) => { return appAbility.IsOpenAbility(o); });
            }

            //何もなければ「はたらきふじゅうぶん」
            if (abilities == null || abilities.Length == 0)
            {
                // With nothing to show, the first row shows the NONE ability's name and every
                // other label is cleared.
                for (int i = 0; i < m_Abilities.Length; ++i)
                {
                    if( i == 0 )
                    {
                        string nameText = appMessageParam.GetString(appMessageParam.Category.ABILITY, appAbility.Type.NONE.ToString(), "base", "name");
                        appUIUtil.SetLabelText(m_Abilities[i].name, nameText);
                    }
                    else
                    {
                        appUIUtil.SetLabelText(m_Abilities[i].name, string.Empty);
                    }
                    appUIUtil.SetLabelText(m_Abilities[i].desc, string.Empty);
                }
                // １個分のサイズスペースを詰める
                if( m_AbilityWidget != null )
                {
                    // Shrinks the widget to one row. For example, with a top anchor of -20, the
                    // bottom becomes -120 and the height 100.
                    int topValue = m_AbilityWidget.topAnchor.absolute;
                    m_AbilityWidget.bottomAnchor.absolute = -ABILITY_WIDGET_ONE_SIZE + topValue;
                    m_AbilityWidget.height = (ABILITY_WIDGET_ONE_SIZE);
                }
            }
            else
            {
                for (int i = 0; i < m_Abilities.Length; ++i)
                {
                    // Rows past the ability count are cleared. A third ability or more is not
                    // displayed, though it still adds to the widget height below.
                    if (i >= abilities.Length)
                    {
                        appUIUtil.SetLabelText(m_Abilities[i].name, string.Empty);
                        appUIUtil.SetLabelText(m_Abilities[i].desc, string.Empty);
                        continue;
                    }

                    appAbilityParam.Data abilityData = appAbilityParam.GetData(abilities[i]);

                    string nameText = abilityData != null ? abilityData.GetName() : string.Empty;
                    string descText = abilityData != null ? abilityData.GetDesc() : string.Empty;

                    appUIUtil.SetLabelText(m_Abilities[i].name, nameText);
                    appUIUtil.SetLabelText(m_Abilities[i].desc, descText);
                }
                // 能力が複数行になるので、ウィジェットの高さを延ばす
                if( m_AbilityWidget != null )
                {
                    int topValue = m_AbilityWidget.topAnchor.absolute;
                    // The height grows with the ability count. For example, two abilities with a
                    // top anchor of 0 give a bottom of -200 and a height of 200.
                    m_AbilityWidget.bottomAnchor.absolute = -ABILITY_WIDGET_ONE_SIZE * abilities.Length + topValue;
                    m_AbilityWidget.height = (ABILITY_WIDGET_ONE_SIZE * abilities.Length);
                }
            }

            return true;
        }

        public bool SetStrikeSaber(appCharaParam.Data data)
        {
            if (data == null)
            {
                return false;
            }

            string nameString = string.Empty;
            string descString = string.Empty;
            // Name and description come from the character's "anger" message set, and both labels
            // are cleared when it is missing.
            appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(appMessageParam.Category.CHARA, data.GetId(), "anger");
            if (messageSet != null)
            {
                nameString = messageSet.GetString("name");
                descString = messageSet.GetString("desc");
            }

            appUIUtil.SetLabelText(m_StrikeSaber.name, nameString);
            appUIUtil.SetLabelText(m_StrikeSaber.desc, descString);

            string angerString = appMessageParam.GetString(appMessageParam.Category.UI, "Unit", "Status", "chargeTime");
            // The stored value is divided by 1000 and shown with one decimal, for example 12500
            // becomes "12.5" in place of "<n>".
            float angerMax = data.GetAngerMax() / 1000.0f;
            angerString = angerString.Replace("<n>", angerMax.ToString("0.0"));

            appUIUtil.SetLabelText(m_StrikeSaber.value, angerString);

            return true;
        }

        public bool SetBraveBall(appCharaParam.Data data)
        {
            if (data == null)
            {
                return false;
            }

            appMessageParam.MessageSet messageSet = null;

            // idx counts the filled slots. The bomb entry, when its message exists, takes slot 0,
            // and the attribute condition entry takes the next free slot.
            int idx = 0;

            appCharaParam.Data.BombParam bombParam = data.GetBombParam();
            if (bombParam != null)
            {
                messageSet = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Braveball", bombParam.GetBufId().ToString());
                if( messageSet != null )
                {
                    appUIUtil.SetLabelText(m_BraveBalls[idx].name, messageSet.GetString("title"));
                    appUIUtil.SetLabelText(m_BraveBalls[idx].desc, messageSet.GetString("message"));
                    ++idx;
                }
            }

            // The condition shown in the second entry depends only on the character's attribute,
            // and its name is followed by the "adding_effect" text.
            appCondition.Type condition = appUIUtil.GetBraveBallCondition(data.GetAttrType());
            messageSet = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Condition", condition.ToString());
            if (messageSet != null)
            {
                string addingText = appMessageParam.GetString(appMessageParam.Category.UI, "Braveball", "DeckSelect", "adding_effect");
                appUIUtil.SetLabelText(m_BraveBalls[idx].name, messageSet.GetString("name") + " " + addingText);
                appUIUtil.SetLabelText(m_BraveBalls[idx].desc, messageSet.GetString("desc"));
                ++idx;
            }

            return true;
        }

        public bool SetLeaderAbility(appCharaParam.Data charaData, int luck)
        {
            if (charaData == null)
            {
                return false;
            }

            // Rows are built in this order: leader abilities, acquired luck abilities, then locked
            // ones. Only the first LEADER_ABILITY_MAX rows reach the widgets.
            List<LeaderAbilityNameDesc> leaderActionSetting = new List<LeaderAbilityNameDesc>();
            appAbility.Type[] abilities = charaData.GetAbilities();

            if( abilities != null && abilities.Length > 0 )
            {
                // Filtered to leader abilities, each becomes an unlocked row with no next-unlock
                // text.
                abilities = Array.FindAll(abilities, (o)=>{return appAbility.IsLeaderAbility(o);});
            }

            for( int i = 0; abilities != null && i < abilities.Length; ++i )
            {
                appAbilityParam.Data abilityData = appAbilityParam.GetData(abilities[i]);
                if( abilityData != null )
                {
                    leaderActionSetting.Add(GetLeaderActionNameDesc(abilityData));
                }
            }

            // Both lists are split by the combined luck value, and each acquired entry also looks
            // up its next upgrade among the unacquired ones.
            appAbility.LuckAbility[] acquisitionLuckAbility = charaData.GetAcquisitionLuckAbilities(luck);
            appAbility.LuckAbility[] unacquiredLuckAbilities = charaData.GetUnacquiredLuckAbilities(luck);
            List<appAbility.LuckAbility> compLA = new List<appAbility.LuckAbility>();
            for( int i = 0; acquisitionLuckAbility != null && i < acquisitionLuckAbility.Length; ++i )
            {
                appAbility.LuckAbility la = acquisitionLuckAbility[i];
                if( la != null )
                {
                    appAbility.LuckAbility nextLuck = GetNextLuckAbility(la, unacquiredLuckAbilities, luck);
                    leaderActionSetting.Add(GetLuckAbilityNameDesc(la, nextLuck, luck, false));
                    compLA.Add(la);
                }
            }
            
            for( int i = 0; unacquiredLuckAbilities != null && i < unacquiredLuckAbilities.Length; ++i )
            {
                appAbility.LuckAbility la = unacquiredLuckAbilities[i];
                if( la != null )
                {
                    // 出ていなときだけ、ロックされてる情報を表示
                    if( compLA.Count > 0 )
                    {
                        // とりあえずタイプだけで
                        int findIndex = compLA.FindIndex((o)=>{return IsMatchLuckAbilityType(o, la);});
                        if( findIndex >= 0 ) { continue; }
                    }

                    appAbility.LuckAbility nextLuck = GetNextLuckAbility(la, unacquiredLuckAbilities, luck);
                    leaderActionSetting.Add(GetLuckAbilityNameDesc(la, nextLuck, luck, true));
                    compLA.Add(la);
                }
            }

            // An empty list gets one placeholder row with the NONE ability name, so slot 0 is
            // never hidden.
            if( leaderActionSetting.Count <= 0 )
            {
                LeaderAbilityNameDesc noupAbility = new LeaderAbilityNameDesc();
                noupAbility.name = appMessageParam.GetString(appMessageParam.Category.ABILITY, appAbility.Type.NONE.ToString(), "base", "name");
                noupAbility.desc = string.Empty;
                noupAbility.nextDesc = string.Empty;
                noupAbility.isLock = false;
                noupAbility.nameColor = ENABLE_LUCK_ABILITY_COLOR;
                noupAbility.descColor = Color.white;
                noupAbility.nextDescColor = Color.white;
                leaderActionSetting.Add(noupAbility);
            }

            // labelSet is a struct copy and is only read. descCach is written through
            // m_LeaderAbilities[i] so that Update sees it.
            for( int i = 0; i < m_LeaderAbilities.Length; ++i )
            {
                LeaderAbilityLabelSet labelSet = m_LeaderAbilities[i];
                if( i < leaderActionSetting.Count )
                {
                    appUIUtil.SetLabelText(labelSet.baseSet.name, leaderActionSetting[i].name, leaderActionSetting[i].nameColor);
                    appUIUtil.SetLabelText(labelSet.baseSet.desc, leaderActionSetting[i].desc, leaderActionSetting[i].descColor);
                    appUIUtil.SetLabelText(labelSet.nextSet.desc, leaderActionSetting[i].nextDesc, leaderActionSetting[i].nextDescColor);
                    appUIUtil.SetLabelText(labelSet.baseSet.value, leaderActionSetting[i].release);
                    m_LeaderAbilities[i].descCach = leaderActionSetting[i].changeColorDesc;
                    // The next-unlock line shows only when it has text, and the lock icon and grey
                    // sprite tint follow isLock.
                    if (labelSet.nextSet.root != null)
                        labelSet.nextSet.root.SetActive(string.IsNullOrEmpty(leaderActionSetting[i].nextDesc)==false);
                    if( labelSet.lockIcon != null )
                        labelSet.lockIcon.SetActive(leaderActionSetting[i].isLock);
                    if( labelSet.luckSprite != null )
                        labelSet.luckSprite.color = leaderActionSetting[i].isLock ? Color.gray : Color.white;
                    
                }
                else if( labelSet.baseSet.root != null )
                {
                    // Slots with no row are hidden but never shown again here, so a later call
                    // with more rows leaves them hidden.
                    labelSet.baseSet.root.SetActive(false);
                }
            }

            return true;
        }

        /// <summary>
        /// Two luck abilities count as the same kind when type, dropType and dropAttr all match.
        /// Luck and dropValue are ignored.
        /// </summary>
        private bool IsMatchLuckAbilityType(appAbility.LuckAbility a, appAbility.LuckAbility b)
        {
            bool match = true;

            match &= (a.type == b.type);
            match &= (a.dropType == b.dropType);
            match &= (a.dropAttr == b.dropAttr);

            return match;
        }

        /// <summary>
        /// Interpolated abilities take their next step from the unacquired list, while fixed ones
        /// compute it from the threshold table. Missing ability data gives null.
        /// </summary>
        private appAbility.LuckAbility GetNextLuckAbility(appAbility.LuckAbility luckAbility, appAbility.LuckAbility[] luckAbilities, int luck)
        {
            // 現在の固有能力情報
            appAbilityParam.Data param = luckAbility.GetData();
            if (param == null)
            {
                return null;
            }

            if (param.IsInterpType() == true)
            {
                return GetNextLuckAbilityInterp(luckAbility, luckAbilities);
            }
            else 
            {
                return GetNextLuckAbilityNotInterp(luckAbility, luck);
            }
        }

        private appAbility.LuckAbility GetNextLuckAbilityInterp(appAbility.LuckAbility luckAbility, appAbility.LuckAbility[] luckAbilities)
        {
            if( luckAbilities == null || luckAbilities.Length <= 0 )
            {
                return null;
            }

            List<appAbility.LuckAbility> nextAbility = new List<appAbility.LuckAbility>();

            for( int i = 0; i < luckAbilities.Length; ++i )
            {
                appAbilityParam.Data param = luckAbilities[i].GetData();
                if (param == null)
                {
                    continue;
                }

                // Candidates must have a higher unlock luck and the same kind, and the lowest such
                // luck wins. For example, with current luck 100 and same-kind candidates at 300
                // and 200, the result is the 200 entry.
                if( luckAbility.luck >= luckAbilities[i].luck )
                {
                    continue;
                }

                if( IsMatchLuckAbilityType(luckAbility, luckAbilities[i]) )
                {
                    nextAbility.Add(luckAbilities[i]);
                }
            }

            if( nextAbility.Count > 0 )
            {
                nextAbility.Sort((a, b)=>{return a.luck.CompareTo(b.luck);});
                return nextAbility[0];
            }

            return null;
        }
    
        private appAbility.LuckAbility GetNextLuckAbilityNotInterp(appAbility.LuckAbility luckAbility, int luck)
        {
            // 現在の固有能力情報
            appAbilityParam.Data param = luckAbility.GetData();
            if (param == null)
            {
                return null;
            }

            // Values are rounded up before comparison, so a rise within the same integer does not
            // count. For example, 4.2 to 4.8 both become 5, and that threshold is passed over.
            int beforeValue = Mathf.CeilToInt(param.GetValue(luck));
            int nextLuckValue = -1;
            // Thresholds at or below the current luck are skipped. The first later threshold whose
            // rounded value exceeds the current one is returned as a new LuckAbility copying the
            // type and drop fields, with its luck set to that threshold.
            for (int i = 0; i < LUCK_ABILITY_CHECK.Length; ++i)
            {
                if (luck >= LUCK_ABILITY_CHECK[i])
                {
                    continue;
                }

                int nextValue = Mathf.CeilToInt(param.GetValue(LUCK_ABILITY_CHECK[i]));
                if (beforeValue < nextValue)
                {
                    nextLuckValue = LUCK_ABILITY_CHECK[i];

                    return new appAbility.LuckAbility()
                    {
                        luck = nextLuckValue,
                        type = luckAbility.type,
                        dropType = luckAbility.dropType,
                        dropAttr = luckAbility.dropAttr,
                        dropValue = luckAbility.dropValue,
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Leader abilities are always shown unlocked, with the highlight name colour and no next
        /// text.
        /// </summary>
        private LeaderAbilityNameDesc GetLeaderActionNameDesc(appAbilityParam.Data data)
        {
            LeaderAbilityNameDesc leaderActionData = new LeaderAbilityNameDesc();
            leaderActionData.name = data.GetName();
            leaderActionData.desc = data.GetDesc();
            leaderActionData.nextDesc = string.Empty;
            leaderActionData.isLock = false;
            leaderActionData.nameColor = ENABLE_LUCK_ABILITY_COLOR;
            leaderActionData.descColor = Color.white;
            leaderActionData.nextDescColor = Color.white;
            return leaderActionData;
        }
        
        private LeaderAbilityNameDesc GetLuckAbilityNameDesc(appAbility.LuckAbility luckAbility, appAbility.LuckAbility nextLuckAbility, int luck, bool isLock)
        {
            // 「予測しない幸運」判定
            appAbilityParam.Data param = luckAbility.GetData();
            // Missing data is treated as non-interpolated.
            bool isLuckType = (param != null) ? param.IsInterpType() : false;
            
            bool nextDescSet = false;
            // Only luck-type abilities can get a next-unlock line. An interpolated one gets it
            // when unlocked or when no next step exists, and any other gets it only when unlocked
            // and a next step exists.
            if (appAbility.IsLuckAbility(luckAbility.type))
            {
                if(isLuckType == true)
                {
                    // 「予測しない幸運」の場合は解放されてるか、次の能力が存在してないときに設定する
                    nextDescSet = (isLock == false) || (nextLuckAbility == null);
                }
                else
                {
                    // それ以外は、鍵かかってない時設定する
                    nextDescSet = (isLock == false) && (nextLuckAbility != null);
                }
            }
            
            LeaderAbilityNameDesc leaderActionData = new LeaderAbilityNameDesc();
            leaderActionData.name = luckAbility.GetName(luck);
            leaderActionData.desc = luckAbility.GetDesc(luck);
            // The release text uses the entry's own unlock luck, while name and description are
            // read at the current luck.
            leaderActionData.nextDesc = nextDescSet ? GetLuckAbilityNextDesc(luckAbility.dropType, nextLuckAbility, luck) : string.Empty;
            leaderActionData.release = GetLuckAbilityReleaseString(luckAbility.luck);
            leaderActionData.isLock = isLock;
            leaderActionData.nameColor = isLock ? Color.gray : ENABLE_LUCK_ABILITY_COLOR;
            leaderActionData.descColor = isLock ? Color.gray : Color.white;
            leaderActionData.nextDescColor = isLock ? Color.gray : Color.white;
            // Non-empty only for interpolated abilities, and that makes Update blink this row.
            leaderActionData.changeColorDesc = GetColorChangeCashString(luckAbility, luck);
            return leaderActionData;
        }

        private string GetLuckAbilityNextDesc(appAbility.DropType dropType, appAbility.LuckAbility nextLuckAbility, int luck)
        {
            // 現在運値で解放される次のの固有能力名が存在するなら、「現在の運＋xxx」、「現在の運＋『次の固有能力名』」
            if (nextLuckAbility != null)
            {
                return GetNextLuckAbilityReleaseString(nextLuckAbility);
            }
            else if (dropType != appAbility.DropType.ABILITY )    // 属性つきドロップ (DROP_CHARA / DROP_EVO)
            {
                return GetGearLuckString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Replaces "&lt;n&gt;" in the "abilityUnlock" message with the formatted unlock luck.
        /// </summary>
        private string GetLuckAbilityReleaseString(int luck)
        {
            string value = appMessageParam.GetString(appMessageParam.Category.UI, "Unit", "Status", "abilityUnlock");
            string luckText = appUIUtil.GetLuckString(luck);
            value = value.Replace("<n>", luckText);

            return value;
        }

        private string GetNextLuckAbilityReleaseString(appAbility.LuckAbility luckAbility)
        {
            if (luckAbility == null)
            {
                return string.Empty;
            }

            string value = appMessageParam.GetString(appMessageParam.Category.UI, "Unit", "Status", "nextLuckAbility");
            string luckText = appUIUtil.GetLuckString(luckAbility.luck);
            string luckNameText = luckAbility.GetName(luckAbility.luck);
            // Both parts are wrapped in NGUI colour tags ending with "[-]" before they replace
            // "<luck>" and "<next>" in the template.
            luckText =("[2FE550FF]" + luckText + "[-]");
            luckNameText = ("[FFC400FF]" + luckNameText + "[-]");
            value = value.Replace("<luck>", luckText);
            value = value.Replace("<next>", luckNameText);

            return value;
        }
        
        /// <summary>
        /// Same template as the overload above, but the luck text and the ability name are both
        /// taken at luckValue instead of at the ability's own luck.
        /// </summary>
        private string GetNextLuckAbilityReleaseString(appAbility.LuckAbility luckAbility, int luckValue, int rarity)
        {
            if (luckAbility == null)
            {
                return string.Empty;
            }

            string value = appMessageParam.GetString(appMessageParam.Category.UI, "Unit", "Status", "nextLuckAbility");
            string luckText = appUIUtil.GetLuckString(luckValue);
            string luckNameText = luckAbility.GetName(luckValue);
            luckText = ("[2FE550FF]" + luckText + "[-]");
            luckNameText = ("[FFC400FF]" + luckNameText + "[-]");
            value = value.Replace("<luck>", luckText);
            value = value.Replace("<next>", luckNameText);

            return value;
        }

        private string GetGearLuckString()
        {
            string value = appMessageParam.GetString(appMessageParam.Category.UI, "Unit", "Status", "gearLuckAbility");
            // Wrapped in the same colour tag as the luck text of the next-unlock line.
            value = ("[2FE550FF]" + value + "[-]");
            return value;
        }

        /// <summary>
        /// Builds a description template for interpolated abilities where each "{n}" placeholder is
        /// wrapped as "[color]{n}[-]". Update later swaps "[color]" for the blink colour.
        /// </summary>
        private string GetColorChangeCashString(appAbility.LuckAbility luckAbility, int luck)
        {
            appAbilityParam.Data param = luckAbility.GetData();
            if (param == null)
            {
                return string.Empty;
            }

            if (param.IsInterpType() == false)
            {
                return string.Empty;
            }

            // LUCK_RECOVER_ANGER values are scaled by 0.001, for example 1500 becomes 1.5 before
            // formatting.
            float setValue = param.GetValue(luck);
            // 倍率系の場合は％表示なので、倍率を変換しておく
            if (luckAbility.type == appAbility.Type.LUCK_RECOVER_ANGER)
            {
                setValue *= 0.001f;
            }

            string descString = appMessageParam.GetString(appMessageParam.Category.ABILITY, luckAbility.type.ToString(), "base", "desc");
            descString = descString.Replace("{", "[color]{");
            // When a placeholder is followed by "%", the close tag goes after the percent sign so
            // it blinks too. For example, "Heals {0}% HP" becomes "Heals [color]{0}%[-] HP".
            descString = descString.Contains("}%") ? descString.Replace("}%", "}%[-]") : descString.Replace("}", "}[-]");

            if( string.IsNullOrEmpty(descString) == false )
            {
                // The value goes through sysMath.RoundDown with 1 before string.Format fills the
                // placeholder.
                double roundDownedValue = sysMath.RoundDown(setValue, 1);
                descString = string.Format(descString, roundDownedValue);
            }
            return descString;
        }
        
        /// <summary>
        /// Widget references for one row. Fields a row does not use stay null.
        /// </summary>
        private struct LabelSet
        {
            public GameObject root;
            public UILabel name;
            public UILabel desc;
            public UILabel value;
        }

        private struct LeaderAbilityLabelSet
        {
            public LabelSet baseSet;
            public LabelSet nextSet;
            public UISprite luckSprite;
            public GameObject lockIcon;
            /// <summary>
            /// Colour-tagged description template, empty when the row does not blink. blinkColor
            /// and elapsedTime are the per-slot blink state that Update advances.
            /// </summary>
            public string descCach;

            public Color blinkColor;
            public float elapsedTime;
        }

        /// <summary>
        /// One fully resolved leader-ability row, built before any widget is touched so that
        /// ordering and filtering can happen in a list.
        /// </summary>
        private struct LeaderAbilityNameDesc
        {
            public string name;
            public string desc;
            public string nextDesc;
            public string release;
            public bool isLock;
            public string changeColorDesc;

            public Color nameColor;
            public Color descColor;
            public Color nextDescColor;
        }
    }
    
    /// <summary>
    /// Shows the lock key sprites and plays the lock or unlock animation objects, using tween
    /// groups from the main panel's list.
    /// </summary>
    private class UILock
    {
        private UISprite on;
        private UISprite off;

        private GameObject locked;
        private GameObject unlocked;
        private bool isLocked;

        private NGUITweenList tweens;
        /// <summary>
        /// Group ids looked up in the shared tween list by Play.
        /// </summary>
        private readonly int TWEEN_UNLOCK = 4;
        private readonly int TWEEN_LOCK = 5;

        public UILock(GameObject root, GameObject in_locked, GameObject in_unlocked, NGUITweenList twList, bool isLock)
        {
            on = GameObjectUtil.FindChildComponentAll<UISprite>(root, "Btn_KeySprOn");
            off = GameObjectUtil.FindChildComponentAll<UISprite>(root, "Btn_KeySprOff");
            locked = in_locked;
            unlocked = in_unlocked;
            tweens = twList;
            Set(isLock);
        }

        /// <summary>
        /// The sprites always follow isLock. The lock or unlock object is shown, and its tween
        /// played, only when isAnim is true, so the constructor's call hides both.
        /// </summary>
        public bool Set(bool isLock, bool isAnim = false)
        {
            bool isActive = true;
            if( on != null ) on.gameObject.SetActive(isLock == isActive);
            if( off != null ) off.gameObject.SetActive(isLock != isActive);

            if( locked != null )
            {
                // Active only for an animated lock. The tween is played only when the object
                // actually became active.
                locked.SetActive(isLock == isActive && isAnim == isActive);
                if( isAnim == isActive && locked.activeSelf == isActive ) { Play(TWEEN_LOCK); }
            }
            if( unlocked != null )
            {
                unlocked.SetActive(isLock != isActive && isAnim == isActive);
                if( isAnim == isActive && unlocked.activeSelf == isActive ) { Play(TWEEN_UNLOCK); }
            }

            isLocked = isLock;

            return isLocked;
        }

        /// <summary>
        /// A missing tween list or group just skips the animation.
        /// </summary>
        private void Play(int tweenGroup)
        {
            if (tweens == null)
            {
                return;
            }

            NGUITweenList.Group group = tweens.GetGroup(tweenGroup);
            if (group != null)
            {
                group.Play(true);
            }
        }
    }
}
