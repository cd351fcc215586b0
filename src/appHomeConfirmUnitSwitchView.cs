/*
 * Shows a confirmation popup that places a current character ("before") next to a candidate
 * ("after") and lets the player accept or cancel the switch. During the load state it loads the
 * prefab, builds the button container, and wraps each side in a UIChara that fills an icon, info
 * labels and a UIParamater from stored character data. It then binds the buttons and holds and
 * waits until both icons report ready before going idle. The open and close states drive an
 * open/close controller and toggle the root object. OK passes the after id to the callback set by
 * SetOnOK and pops the view, cancel only pops, and holding either character pushes a status view
 * for that character.
 */
using UnityEngine;

public class appHomeConfirmUnitSwitchView : sysViewBase
{
    /// <summary>
    /// ボタン管理
    /// </summary>
    private appUIButtonContainer m_BtnContainer;
    /// <summary>
    /// 開閉管理クラス
    /// </summary>
    private appUiOpenCloseController m_OpenClose;

    /// <summary>
    /// Created in Setup only when the matching child exists in the prefab, so either may stay null.
    /// Load step 20 treats a null side as nothing to wait for.
    /// </summary>
    private UIChara m_Before;
    private UIChara m_After;

    /// <summary>
    /// Set in the constructor and used three ways: to look up data in Setup, as the "dataId" string
    /// written into the hold buttons, and (after only) as the argument to the OK callback.
    /// </summary>
    private long m_BeforeId;
    private long m_AfterId;

    /// <summary>
    /// Stays null until SetOnOK is called. OnOK skips the call when it is null.
    /// </summary>
    private System.Action<long> m_CallBackOnOK;

    /// <summary>
    /// ユニット比較用UI
    /// </summary>
    private readonly string RESOURCE_PATH = "Prefabs/UI/Unit/Panel_UnitComfirmSwitch.prefab";

    /// <summary>
    /// Each value is a handler slot in touchEvent. MAX is only the slot count (3) given to
    /// Initialize and is never bound to a button.
    /// </summary>
    private enum TouchEvent
    {
        OK,
        CANCEL,
        SHOW_STATUS,
        MAX
    };
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public appHomeConfirmUnitSwitchView(string id, long beforeId, long afterId) : base(id)
    {
        // Only stores the ids. No UI exists until the load state builds it.
        m_BeforeId = beforeId;
        m_AfterId = afterId;
    }
    /// <summary>
    /// コントロールのセットアップ
    /// </summary>
    /// <param name="controller"></param>
    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);
        // The table must be sized before SetProcess registers the three handlers in group 0.
        touchEvent.Initialize((int)TouchEvent.MAX);
        touchEvent.SetProcess(0, TouchEvent.OK, OnOK);
        touchEvent.SetProcess(0, TouchEvent.CANCEL, OnTouchReturn);
        touchEvent.SetProcess(0, TouchEvent.SHOW_STATUS, OnShowStatus);
    }
    /// <summary>
    /// Runs once, in load step 10, after m_BtnContainer exists. If a data lookup fails, that
    /// UIChara still exists but its labels keep their prefab contents.
    /// </summary>
    private void Setup()
    {
        {
            GameObject obj = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "UnitBefore");
            if (null != obj)
            {

                // The flag picks which CharaButton child the UIChara searches for under obj. true
                // gives "CharaButtonBefore", matching the hold button bound in BindEvent.
                m_Before = new UIChara(obj, true);
                appNetworkElement.DataChara data;
                if (appPlayerPrefs.TryGetCharaData(m_BeforeId, out data))
                {
                    m_Before.Setup(data);
                }
            }
        }
        {
            GameObject obj = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "UnitAfter");
            if (null != obj)
            {
                m_After = new UIChara(obj, false);
                appNetworkElement.DataChara data;
                if (appPlayerPrefs.TryGetCharaData(m_AfterId, out data))
                {
                    m_After.Setup(data);
                }
            }
        }
    }
    /// <summary>
    /// コントロールとイベントを紐付ける
    /// </summary>
    private void BindEvent()
    {
        {
            // Button names must match the prefab. A name that is not found simply leaves that
            // action unbound.
            m_BtnContainer.BindButtonToEvent("Btn_decide", TouchEvent.OK);
        }
        {
            m_BtnContainer.BindButtonToEvent("Btn_back", TouchEvent.CANCEL);
        }
        {
            // Both character holds share SHOW_STATUS, so the "dataId" field written below is the
            // only way OnShowStatus can tell which character was held.
            NGUIButtonHoldExtention ext = m_BtnContainer.BindHoldButtonToEvent("CharaButtonBefore", TouchEvent.SHOW_STATUS);
            if (ext != null)
            {
                ext.SetHoldEvent(GetId(), TouchEvent.SHOW_STATUS);
                // The id is stored as a decimal string and parsed back in OnShowStatus. For
                // example, 1234 becomes "1234" and then 1234 again.
                ext.values.SetField("dataId", m_BeforeId.ToString());
            }
        }
        {
            NGUIButtonHoldExtention ext = m_BtnContainer.BindHoldButtonToEvent("CharaButtonAfter", TouchEvent.SHOW_STATUS);
            if (ext != null)
            {
                ext.SetHoldEvent(GetId(), TouchEvent.SHOW_STATUS);
                ext.values.SetField("dataId", m_AfterId.ToString());
            }
        }
    }

    /// <summary>
    /// 解放
    /// </summary>
    public override void Release()
    {
        // The null check covers Release before loading finished. Clearing the field makes a second
        // Release skip the container.
        if (m_BtnContainer != null)
        {
            m_BtnContainer.Release();
            m_BtnContainer = null;
        }
        base.Release();
    }

    /// <summary>
    /// リソースロード開始
    /// </summary>
    /// <param name="state"></param>
    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // The request is keyed by the view id so that load step 10 can fetch it back with
        // Get(GetId()).
        m_Requests.Add(GetId(), appAsset.loader.LoadBuiltin(true, RESOURCE_PATH));
    }
    /// <summary>
    /// リソースロード更新
    /// </summary>
    /// <param name="state"></param>
    protected override void StateLoad_Main(sysStateMachine state)
    {
        // proc advances 0 → 10 → 20 → 100. Step 0 waits for the asset, step 10 builds the UI, step
        // 20 waits for both icons, and step 100 matches no case, so the method idles after
        // requesting the "idle" state.
        switch (state.proc)
        {
            case 0:
                {
                    if (m_Requests.IsLoaded())
                    {
                        state.proc = 10;
                    }
                }
                break;

            case 10:
                {
                    var info = m_Requests.Get(GetId());
                    // When info is null, proc stays at 10 and the lookup is retried on the next
                    // call.
                    if (info != null)
                    {
                        m_BtnContainer = appUIUtil.SetupButtonContainer(info, GetId());
                        m_OpenClose = new appUiOpenCloseController();
                        // The controller is bound to the root before the root is hidden, so Open
                        // in StateOpen_Begin has a target.
                        m_OpenClose.Initialize(m_BtnContainer.RootObject);
                        //コントロールのセットアップ
                        Setup();
                        //アクションイベントとUIを紐付ける
                        BindEvent();
                        // Kept hidden until StateOpen_Begin, so the half-filled panel is never
                        // visible while the icons load.
                        m_BtnContainer.RootObject.SetActive(false);
                        state.proc = 20;
                    }
                }
                break;
            case 20:
                {
                    // With a side missing, the ready check below could never pass, so loading ends
                    // at once.
                    if (m_Before == null || m_After == null)
                    {
                        state.RequestState("idle");
                        state.proc = 100;
                    }
                    else
                    {
                        // Icons advance their own setup only through Update, so this step must
                        // keep ticking them until both report ready.
                        m_Before.Update();
                        m_After.Update();
                        if (m_Before.IsIconSetuped() && m_After.IsIconSetuped())
                        {
                            state.RequestState("idle");
                            state.proc = 100;
                        }
                    }
                }
                break;

        }//switch
    }
    /// <summary>
    /// リソースロード完了
    /// </summary>
    /// <param name="state"></param>
    protected override void StateLoad_End(sysStateMachine state)
    {
    }
    /// <summary>
    /// オープン開始
    /// </summary>
    /// <param name="state"></param>
    protected override void StateOpen_Begin(sysStateMachine state)
    {
        // The root is reactivated before Open so that the open transition runs on an active
        // object.
        m_BtnContainer.RootObject.SetActive(true);
        m_OpenClose.Open();
    }

    /// <summary>
    /// オープン処理中
    /// </summary>
    /// <param name="state"></param>
    protected override void StateOpen_Main(sysStateMachine state)
    {
        // Polled every frame. The state moves to main only after the open transition completes.
        if (m_OpenClose.IsOpened)
        {
            state.RequestState("main");
        }
    }
    /// <summary>
    /// オープン完了
    /// </summary>
    /// <param name="state"></param>
    protected override void StateOpen_End(sysStateMachine state)
    {
        m_OpenEnd = true;
    }

    /// <summary>
    /// クローズ開始
    /// </summary>
    /// <param name="state"></param>
    protected override void StateClose_Begin(sysStateMachine state)
    {
        m_OpenClose.Close();
    }
    /// <summary>
    /// クローズ処理中
    /// </summary>
    /// <param name="state"></param>
    protected override void StateClose_Main(sysStateMachine state)
    {
        // Polled every frame. The state returns to idle only after the close transition completes.
        if (m_OpenClose.IsClosed)
        {
            state.RequestState("idle");
        }
    }
    /// <summary>
    /// クローズ完了
    /// </summary>
    /// <param name="state"></param>
    protected override void StateClose_End(sysStateMachine state)
    {
        m_CloseEnd = true;
        // Hiding the root leaves it in the same state as after loading, so StateOpen_Begin can
        // show it again.
        m_BtnContainer.RootObject.SetActive(false);
    }

    /// <summary>
    /// 戻るボタンタッチイベント
    /// </summary>
    protected override bool OnTouchReturn(sysEventController.Message msg)
    {
        // Touches are ignored while the view is closing. Every path returns false.
        if (isClose)
        {
            return false;
        }
        // Cancel never calls m_CallBackOnOK, so the caller learns of the choice only through OK.
        appSoundManager.instance.PlaySE("btnBack");
        viewController.Pop();
        return false;
    }

    /// <summary>
    /// 決定ボタンタッチイベント
    /// </summary>
    private bool OnOK(sysEventController.Message msg)
    {
        if (isClose)
        {
            return false;
        }
        // The callback runs before the pop and always receives the after id, never the before id.
        if (m_CallBackOnOK != null)
        {
            m_CallBackOnOK(m_AfterId);
        }
        appSoundManager.instance.PlaySE("btnNext");
        viewController.Pop();
        return false;
    }

    private bool OnShowStatus(sysEventController.Message msg)
    {
        // Reads back the string written in BindEvent. A missing or non-numeric value, or an id
        // with no stored character, ends the handler without pushing anything.
        string dataId = msg.GetValueString("dataId");
        long id = 0;
        if (!long.TryParse(dataId, out id))
        {
            return false;
        }
        appNetworkElement.DataChara data;
        if (!appPlayerPrefs.TryGetCharaData(id, out data))
        {
            return false;
        }
        // Opens the status view in DATA mode for the held character's id.
        appHomeUnitStatusView unitStatus = new appHomeUnitStatusView("unitStatus",id, appHomeUnitStatusView.ViewMode.DATA);
        viewController.Push(unitStatus.GetId(), unitStatus);
        return false;
    }



    /// <summary>
    /// Replaces any earlier callback. Passing null makes OK only play the sound and pop.
    /// </summary>
    public void SetOnOK(System.Action<long> method)
    {
        m_CallBackOnOK = method;
    }

    /// <summary>
    /// Holds one side of the comparison. Its icon, info and parameters are each optional, and each
    /// is used only when its child was found.
    /// </summary>
    private class UIChara
    {
        private appUICharaDataIcon m_Icon;
        private appUiHomeCharaInfo m_Info;
        private UIParamater m_Params;



        public UIChara(GameObject root, bool isBefore)
        {
            // Builds "CharaButtonBefore" or "CharaButtonAfter", the same names BindEvent binds the
            // hold events to.
            string type = "CharaButton";
            type += isBefore ? "Before" : "After";
            {
                GameObject obj = GameObjectUtil.FindChildAll(root, type);
                if (null != obj)
                {
                    m_Icon = new appUICharaDataIcon(obj, appUICharaDataIcon.IconType.LIST);
                    if (m_Icon != null)
                    {
                        m_Icon = new appUICharaDataIcon(obj.gameObject, appUICharaDataIcon.IconType.LIST);
                        appUICharaIcon charaIcon = m_Icon.charaIcon;
                        if (charaIcon != null)
                        {
                            // Passes the child names for the icon's parts, in the fixed order the
                            // icon expects.
                            charaIcon.SetIconObjects(
                                "Chara",
                                "UnitIconBG",
                                "Attribute",
                                "Weapon",
                                "LightBG",
                                "Frame",
                                "RainbowBG",
                                string.Empty
                            );
                        }
                        // Child names for the level label and the two max-level markers inside the
                        // icon's object.
                        m_Icon.SetLevelLabel("LvLabel");
                        m_Icon.SetLvMaxObject("Max");
                        m_Icon.SetLvMaxWithTas("MaxRainbow");
                    }
                }
            }
            {
                // The lookup names "StatusObjs" and "AbirityObjs" must match the prefab exactly as
                // spelled here.
                GameObject obj = GameObjectUtil.FindChildAll(root, "StatusObjs");
                if (null != obj)
                {
                    m_Info = new appUiHomeCharaInfo(obj);
                }
            }
            {
                GameObject obj = GameObjectUtil.FindChildAll(root, "AbirityObjs");
                if (null != obj)
                {
                    m_Params = new UIParamater(obj);
                }
            }
        }
        /// <summary>
        /// 更新
        /// </summary>
        public void Update()
        {
            // Called by load step 20 until IsIconSetuped returns true.
            if (m_Icon != null)
            {
                m_Icon.Update();
            }
        }
        public void Setup(appNetworkElement.DataChara data)
        {
            // An invalid server id leaves every part unfilled. The same happens when
            // data.param.root is not an appCharaParam.Data, and then the icon id is not set
            // either.
            if (!appNetworkUtil.IsValidServerId(data.id))
            {
                return;
            }
            appCharaParam.Data param = data.param.root as appCharaParam.Data;
            if (param != null)
            {

                if (m_Icon != null)
                {
                    m_Icon.SetCharaDataId(data.id);
                }
                if (m_Info != null)
                {
                    m_Info.Setup(data);
                }
                if (m_Params != null)
                {
                    m_Params.Setup(param, data.totalLuck);
                }
            }
        }
        /// <summary>
        /// A null icon returns false. When both UIChara objects exist, one of them lacking an icon
        /// keeps load step 20 from finishing.
        /// </summary>
        public bool IsIconSetuped()
        {
            if (null == m_Icon)
            {
                return false;
            }
            return m_Icon.isIconSetuped;
        }

    }
    /// <summary>
    /// Fills the ability, anger-skill, species, max-level and leader-skill labels for one
    /// character. Luck affects only the leader-skill names.
    /// </summary>
    private class UIParamater
    {
        /// <summary>
        /// These sizes fix the label arrays at 2 and 4 entries, and the lookup loops run to the
        /// same bounds.
        /// </summary>
        private const int ABILITY_MAX = 2;
        private const int LEADER_ABILITY_MAX = 4;

        //種族
        private UILabel species;
        //最大Lv
        private UILabel maxLv;

        //アビリティ
        private UILabel[] abilities = new UILabel[ABILITY_MAX];//2つ
        //怒り技名
        private UILabel anger;
        //怒り技説明
        private UILabel angDetail;
        //リーダースキル
        private UILabel[] leaderAbilities = new UILabel[LEADER_ABILITY_MAX];

        public UIParamater(GameObject root)
        {
            species = GameObjectUtil.FindChildComponentAll<UILabel>(root, "FamilyTypeLabel");
            maxLv = GameObjectUtil.FindChildComponentAll<UILabel>(root, "MaximalLevelNumberLabel");
            anger = GameObjectUtil.FindChildComponentAll<UILabel>(root, "AngerAttackLabel01");
            angDetail = GameObjectUtil.FindChildComponentAll<UILabel>(root, "AngerAttackLabel02");

            {
                GameObject ability = GameObjectUtil.FindChildAll(root, "Ability");
                if (null != ability)
                {
                    for (int i = 0; i < ABILITY_MAX; ++i)
                    {
                        // Names are zero-padded: i = 0 gives "AbilityLabel01" and i = 1 gives
                        // "AbilityLabel02". If "Ability" is missing, both entries stay null.
                        abilities[i] = GameObjectUtil.FindChildComponentAll<UILabel>(ability, "AbilityLabel" + (i + 1).ToString("00"));
                    }
                }
            }
            {
                GameObject ability = GameObjectUtil.FindChildAll(root, "LeaderSkill");
                if (null != leaderAbilities)
                {
                    for (int i = 0; i < LEADER_ABILITY_MAX; ++i)
                    {
                        // Looks up "LeaderSkillDesc01" through "LeaderSkillDesc04" under the
                        // "LeaderSkill" object.
                        leaderAbilities[i] = GameObjectUtil.FindChildComponentAll<UILabel>(ability, "LeaderSkillDesc" + (i + 1).ToString("00"));
                    }
                }
            }
        }

        /// <summary>
        /// The setters run in a fixed order, and each writes its own labels only. Every setter
        /// except SetLeaderAbility returns early on null data.
        /// </summary>
        public void Setup(appCharaParam.Data data, int luck)
        {
            SetSpeciesType(data);
            SetMaxLevel(data);
            SetAbilities(data);
            SetAngerDetail(data);
            SetLeaderAbility(data, luck);
        }

        /// <summary>
        /// 種族
        /// </summary>
        /// <param name="data"></param>
        public void SetSpeciesType(appCharaParam.Data data)
        {
            if (null == data)
            {
                return;
            }
            appCommonParam.SpeciesType species_type = data.GetSpeciesType();
            if (null != species)
            {
                // The message key is the enum member's name, so the message table must contain one
                // entry per species name.
                species.text = appMessageParam.GetString(appMessageParam.Category.UI, "Unit", "Species", species_type.ToString());
            }
        }
        /// <summary>
        /// 最大Lv
        /// </summary>
        /// <param name="data"></param>
        public void SetMaxLevel(appCharaParam.Data data)
        {
            if (null == data)
            {
                return;
            }
            if (null != maxLv)
            {
                maxLv.text = data.GetLvMax().ToString();
            }
        }
        /// <summary>
        /// アビリティ
        /// </summary>
        /// <param name="data"></param>
        public void SetAbilities(appCharaParam.Data data)
        {
            if (null == data)
            {
                return;
            }

            // Only abilities that pass IsOpenAbility are shown. If none remain, the single
            // placeholder "なし" ("none") fills the first label.
            appAbility.Type[] abilityIds = data.GetAbilities();
            if (abilityIds != null && abilityIds.Length > 0)
            {
                abilityIds = System.Array.FindAll(abilityIds, (o) => appAbility.IsOpenAbility(o));

            }
            if (abilityIds != null && abilityIds.Length > 0)
            {
                string[] texts = new string[abilityIds.Length];
                for (int i = 0; i < abilityIds.Length; ++i)
                {
                    texts[i] = appMessageParam.GetString(appMessageParam.Category.ABILITY, abilityIds[i].ToString(), "base", "name");
                }
                SetAbilities(texts);
            }
            else
            {
                string[] names = { "なし" };
                SetAbilities(names);
            }
        }
        /// <summary>
        /// Writes every label slot. Texts beyond the 2 labels are dropped, and missing texts become
        /// empty strings. For example, {"A"} sets label 0 to "A" and label 1 to "".
        /// </summary>
        public void SetAbilities(string[] texts)
        {
            if (null != abilities && abilities.Length > 0)
            {
                for (int i = 0; i < abilities.Length; ++i)
                {
                    abilities[i].text = (i < texts.Length ? texts[i] : string.Empty);
                }
            }
        }
        /// <summary>
        /// 怒り技情報
        /// </summary>
        /// <param name="data"></param>
        public void SetAngerDetail(appCharaParam.Data data)
        {
            if (null == data)
            {
                return;
            }
            string name = string.Empty;
            string detail = string.Empty;
            // The message set is keyed by the character id and "anger". If no set is found, both
            // labels are set to empty strings rather than left unchanged.
            appMessageParam.MessageSet ms = appMessageParam.GetMessageSet(appMessageParam.Category.CHARA, data.GetId(), "anger");
            if (ms != null)
            {
                name = ms.GetString("name");
                detail = ms.GetString("desc");
            }
            if (null != anger)
            {
                anger.text = name;
            }
            if (null != angDetail)
            {
                angDetail.text = detail;
            }
        }
        /// <summary>
        /// リーダースキル
        /// </summary>
        /// <param name="data"></param>
        /// <param name="luck"></param>
        public void SetLeaderAbility(appCharaParam.Data data, int luck)
        {

            // Labels with a name get its text, and the rest are deactivated. For example, 2 names
            // fill labels 0–1 and hide labels 2–3. Nothing here reactivates a hidden label, so a
            // later call with more names leaves it hidden.
            string[] names = appUIUtil.GetLeaderAbilityNames(data, luck);
            for (int i = 0; i < LEADER_ABILITY_MAX; ++i)
            {
                if (i < names.Length)
                {
                    appUIUtil.SetLabelText(leaderAbilities[i], names[i]);
                }
                else
                {
                    if (leaderAbilities[i] != null)
                    {
                        leaderAbilities[i].gameObject.SetActive(false);
                    }
                }
            }
        }
    }
}
