/*
 * Plays the evolution sequence for a character. It hides the home screen, gathers the material
 * icons, flashes, swaps the base model for the evolved one and waits for a touch. Control runs
 * through the view's state machine: load, "baseCharaLoad" back to "idle", then open, "main",
 * "flashIn", "evolvedCharaLoad", "flashOut", "wait" and, if needed, "tutorial". SetMaterials must
 * be called before loading ends, because StateLoad_End fills the icon nodes from m_Materials.
 * SetOnEnd supplies a callback that runs when the view pops itself at the end. The close states
 * and Release restore the home background, menu and characters hidden during loading.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// 進化演出UIクラス
/// </summary>
public class appHomeEvolveDirectionView : sysViewBase
{
    /// <summary>
    /// 表示タイプ
    /// </summary>
    public enum Type
    {
        EVOLUTION,      // 進化
        MUTATE          // 血風醒起
    }

    /// <summary>
    /// One material icon: an id read as a character id or an item id according to type.
    /// </summary>
    public class MaterialParam
    {
        public enum Type
        {
            CHARA,          // キャラ
            ITEM,           // アイテム
        }

        public int id;
        public Type type;
    }

    #region Define

    /// <summary>
    /// Loaded as a builtin asset in StateLoad_Begin and stored under this view's id.
    /// </summary>
    private readonly string PREFAB_PATH = "Prefabs/UI/Unit/Panel_EvolveDirection.prefab";

    /// <summary>
    /// Tween group ids inside the prefab. Each material node plays TWEEN_GATHER, and
    /// StateClose_Main also reuses its value as a step number.
    /// </summary>
    private const int TWEEN_GATHER = 10;
    /// <summary>
    /// Group played on the result block when the wait state begins.
    /// </summary>
    private const int TWEEN_RESULT = 20;
    /// <summary>
    /// The flash groups bracket the model swap: 30 plays before the evolved character is created,
    /// and 31 after it exists.
    /// </summary>
    private const int TWEEN_FLASH_OPEN = 30;
    private const int TWEEN_FLASH_CLOSE = 31;
    /// <summary>
    /// Field name on the home chara manager's value list that holds the parent object for both
    /// models.
    /// </summary>
    private readonly string MODEL_PIVOT = "EVOLVE_ROOT";

    #endregion

    #region Variable

    /// <summary>
    /// These arrays start empty rather than null, so length checks and loops work before loading.
    /// </summary>
    private UIItem[] m_Items = new UIItem[0];
    private MaterialParam[] m_Materials = new MaterialParam[0];
    private appUIButtonContainer m_BtnContainer;
    private appUiOpenCloseController m_OpenClose;

    /// <summary>
    /// Character parameter id of the model shown before the flash.
    /// </summary>
    private int m_BaseId;
    /// <summary>
    /// Character parameter id of the model shown after the flash.
    /// </summary>
    private int m_EvolvedId;
    /// <summary>
    /// Passed with the evolved character to decide whether a leader-action tutorial follows.
    /// </summary>
    private int m_Luck;
    /// <summary>
    /// Set in StateWait_Main; it is both the tutorial to start and the key of its completion flag.
    /// </summary>
    private long m_TutorialId;

    private appHomeChara m_BaseChara;
    private appHomeChara m_EvolvedChara;
    /// <summary>
    /// Shadow object under the scene's "bg_staging_main"; hidden at load end, shown when main
    /// begins and hidden again in Release.
    /// </summary>
    private GameObject m_Shadow;
    private Type m_Type;
    /// <summary>
    /// The "Result" node, activated together with its tween in the wait state.
    /// </summary>
    private GameObject m_Result;

    private Action m_OnEnd;

    #endregion

    #region Constructor & Destructor

    /// <summary>
    /// Only stores the values; no assets are touched until loading.
    /// </summary>
    public appHomeEvolveDirectionView(string id, int baseId, int evolvedId, int luck, Type type)
        : base(id)
    {
        m_BaseId = baseId;
        m_EvolvedId = evolvedId;
        m_Luck = luck;
        m_Type = type;
    }

    #endregion

    #region MainRoutine

    /// <summary>
    /// 初期化
    /// </summary>
    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);

        // Registers the extra sequence states with their begin and update handlers; the load,
        // open, main and close handlers are the overrides below.
        m_State.AddState("baseCharaLoad", StateBaseCharaLoad_Begin, StateBaseCharaLoad_Main);
        m_State.AddState("evolvedCharaLoad", StateEvolvedCharaLoad_Begin, StateEvolvedCharaLoad_Main);
        m_State.AddState("flashIn", StateFlashIn_Begin, StateFlashIn_Main);
        m_State.AddState("flashOut", StateFlashOut_Begin, StateFlashOut_Main);
        m_State.AddState("wait", StateWait_Begin, StateWait_Main);
        m_State.AddState("tutorial", StateTutorial_Begin, StateTutorial_Main);

        // The word atlas name is "atlas_word" plus this suffix. Release unloads the same name, so
        // both places must stay in step.
        string lang = "_ja";
        appUIAtlasContainer.instance.AtlasLoad("atlas_word" + lang, true);
    }

    /// <summary>
    /// ボタンセットアップ
    /// </summary>
    private void SetupButton()
    {
        // Components are set up before events; BindEvents registers nothing.
        CompornentSetup(m_BtnContainer.RootObject);
        BindEvents();
    }

    /// <summary>
    /// コンポーネントセットアップ
    /// </summary>
    private void CompornentSetup(GameObject root)
    {
        List<UIItem> items = new List<UIItem>();

        // Nodes are found by two-digit numbers starting at 1, e.g. "Node01", "Node02" … "Node10".
        // The search stops at the first missing number, so a gap hides every later node.
        int i = 1;
        GameObject node = GameObjectUtil.FindChildAll(root, "Node" + i.ToString("00"));

        while (node != null)
        {
            items.Add(new UIItem(node));
            node = GameObjectUtil.FindChildAll(root, "Node" + (++i).ToString("00"));
        }

        m_Items = items.ToArray();

        // Node j shows material j. With three materials and five nodes, the fourth and fifth nodes
        // are deactivated; materials beyond the node count are not shown.
        for(int j = 0; m_Items!=null && j<m_Items.Length; ++j)
        {
            if(j<m_Materials.Length)
            {
                // Each type fills one icon and hides the other one in the same node.
                switch(m_Materials[j].type)
                {
                    case MaterialParam.Type.CHARA:
                        m_Items[j].SetCharaId(m_Materials[j].id);
                        break;
                    case MaterialParam.Type.ITEM:
                        m_Items[j].SetItemId(m_Materials[j].id);
                        break;
                }
            }
            else
            {
                m_Items[j].Deactivate();
            }
        }
    }

    /// <summary>
    /// イベントを登録
    /// </summary>
    private void BindEvents()
    {
    }

    private void SetupObject()
    {
        // Only one of the "Evolution" and "Mutate" children stays active, chosen by m_Type. The
        // whole result block stays hidden until StateWait_Begin.
        GameObject result = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "Result");
        if (result!=null)
        {
            GameObject toggle = GameObjectUtil.FindChildAll(result, "Evolution");
            if(toggle!=null)
            {
                toggle.SetActive(m_Type == Type.EVOLUTION);
            }
            toggle = GameObjectUtil.FindChildAll(result, "Mutate");
            if (toggle != null)
            {
                toggle.SetActive(m_Type == Type.MUTATE);
            }
            result.SetActive(false);
        }
        m_Result = result;

        // GameObject.Find returns only active objects, so the shadow is found only if that
        // background is active at load end.
        GameObject bg = GameObject.Find("bg_staging_main");
        if(bg!=null)
        {
            m_Shadow = GameObjectUtil.FindChild(bg, "Shadow");
            if(m_Shadow!=null)
            {
                m_Shadow.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// 更新
    /// </summary>
    public override void Update()
    {
        base.Update();

        // Each node's update advances its character icon and checks whether its gather tween has
        // ended.
        for(int i = 0; m_Items!=null && i< m_Items.Length; ++i)
        {
            m_Items[i].Update();
        }
    }

    /// <summary>
    /// 解放
    /// </summary>
    public override void Release()
    {
        // Tears down the container, both models and the shadow, restores the home characters,
        // unloads the word atlas, and calls the base release last.
        if (m_BtnContainer != null)
        {
            m_BtnContainer.Release();
            m_BtnContainer = null;
        }

        if (m_BaseChara != null)
        {
            m_BaseChara.Release();
            // Each model is released, its GameObject is destroyed immediately, and the field is
            // cleared so a second Release skips it.
            GameObject.DestroyImmediate(m_BaseChara.gameObject);
            m_BaseChara = null;
        }

        if (m_EvolvedChara != null)
        {
            m_EvolvedChara.Release();
            GameObject.DestroyImmediate(m_EvolvedChara.gameObject);
            m_EvolvedChara = null;
        }

        if (m_Shadow != null)
        {
            m_Shadow.SetActive(false);
        }

        // Shows the home characters again after StateLoad_Begin hid them.
        if (appHomeCharaManager.HasInstance == true)
        {
            appHomeCharaManager.instance.SetDisp(true);
        }

        string lang = "_ja";
        appUIAtlasContainer.instance.Unload("atlas_word" + lang);

        base.Release();
    }

    /// <summary>
    /// ロード開始
    /// </summary>
    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // Besides queuing the prefab, loading hides the home background, switches the common menu
        // to the direction background and hides the home characters.
        m_Requests.Add(GetId(), appAsset.loader.LoadBuiltin(true, PREFAB_PATH));

        appHomeMainView mainView = appHomeMainView.GetHomeMainView();
        if(mainView!=null)
        {
            mainView.SetBackgroundActive(false);
        }

        appCommonMenuView commonView = appCommonMenuView.GetCommonMenuView();
        if(commonView!=null)
        {
            commonView.CloseUI();
            commonView.SetHomeDirectionBg();
        }

        if(appHomeCharaManager.HasInstance==true)
        {
            appHomeCharaManager.instance.SetDisp(false);
        }
    }

    /// <summary>
    /// ロード時の更新
    /// </summary>
    protected override void StateLoad_Main(sysStateMachine state)
    {
        // Waits until every queued request has loaded before creating the base character.
        if (m_Requests.IsLoaded() )
        {
            state.RequestState("baseCharaLoad");
        }
    }

    /// <summary>
    /// ロード終了
    /// </summary>
    protected override void StateLoad_End(sysStateMachine state)
    {
        var info = m_Requests.Get(GetId());
        if (info != null)
        {
            m_BtnContainer = appUIUtil.SetupButtonContainer(info, GetId());

            m_OpenClose = new appUiOpenCloseController();
            m_OpenClose.Initialize(m_BtnContainer.RootObject);

            m_BtnContainer.RootObject.SetActive(false);
        }

        // CompornentSetup reads m_Materials here, so SetMaterials has to be called before this
        // point.
        SetupButton();
        SetupObject();
    }

    /// <summary>
    /// キャラ生成
    /// </summary>
    private void StateBaseCharaLoad_Begin(sysStateMachine state)
    {
        // A missing character parameter or a failed creation pops the view instead of continuing
        // the sequence.
        var baseCharaData = appCharaParam.GetData(m_BaseId);
        if (baseCharaData == null)
        {
            viewController.Pop();
            return;
        }

        var baseRoot = appHomeCharaManager.instance.valueList.GetFieldGameObject(MODEL_PIVOT);

        m_BaseChara = appHomeCharaManager.instance.Create(1, m_BaseId.ToString(), this);
        if (m_BaseChara == null)
        {
            viewController.Pop();
            return;
        }
        m_BaseChara.gameObject.transform.parent = baseRoot.transform;

        // The base model is created hidden and parked 1000 units below the origin until
        // StateMain_Begin places it.
        m_BaseChara.SetDisp(false);
        m_BaseChara.SetPosImmediate(UnityEngine.Vector3.down * 1000);
    }

    private void StateBaseCharaLoad_Main(sysStateMachine state)
    {
        // Moves to "idle" only once the model reports valid; until then the state keeps polling.
        if (m_BaseChara != null && m_BaseChara.isValid == true)
        {
            state.RequestState("idle");
        }
    }

    /// <summary>
    /// キャラ生成
    /// </summary>
    private void StateEvolvedCharaLoad_Begin(sysStateMachine state)
    {
        var evolvedCharaData = appCharaParam.GetData(m_EvolvedId);
        if(evolvedCharaData==null)
        {
            viewController.Pop();
            return;
        }

        var evolvedRoot = appHomeCharaManager.instance.valueList.GetFieldGameObject(MODEL_PIVOT);
        
        // A missing parameter or failed creation pops the view, as for the base model.
        m_EvolvedChara = appHomeCharaManager.instance.Create(1, m_EvolvedId.ToString(), this);
        if (m_EvolvedChara == null )
        {
            viewController.Pop();
            return;
        }
        m_EvolvedChara.gameObject.transform.parent = evolvedRoot.transform;
        
        var size = m_EvolvedChara.GetBodyRadius();
        // The evolved model appears at the origin and plays the same animation the base model
        // used, while the base model is hidden, between the flash in and the flash out.
        m_EvolvedChara.SetPosImmediate(UnityEngine.Vector3.zero);
        m_EvolvedChara.SetDisp(true);
        m_EvolvedChara.PlayAnim(appCharaAnim.NUT);

        if(m_BaseChara!=null)
        {
            m_BaseChara.SetDisp(false);
        }
    }

    private void StateEvolvedCharaLoad_Main(sysStateMachine state)
    {
        // The flash out starts only after the evolved model reports valid.
        if (m_EvolvedChara != null && m_EvolvedChara.isValid == true)
        {
            state.RequestState("flashOut");
        }
    }

    /// <summary>
    /// 開く開始
    /// </summary>
    protected override void StateOpen_Begin( sysStateMachine state)
    {
        m_BtnContainer.RootObject.SetActive(true);

        m_OpenClose.Open();
    }

    /// <summary>
    /// 開く時の更新
    /// </summary>
    protected override void StateOpen_Main(sysStateMachine state)
    {
        if (m_OpenClose.IsOpened)
        {
            state.RequestState("main");
        }
    }

    /// <summary>
    /// 開く終了
    /// </summary>
    protected override void StateOpen_End(sysStateMachine state)
    {
        m_OpenEnd = true;
    }

    /// <summary>
    /// 閉じる開始
    /// </summary>
    protected override void StateClose_Begin(sysStateMachine state)
    {
        // Closing restores the home background and the common menu at once. StateClose_Main then
        // waits for both the home back transition and the close tween.
        m_OpenClose.Close();

        appHomeMainView mainView = viewController.GetView("homeMain") as appHomeMainView;
        if(mainView!=null)
        {
            mainView.SetBackgroundActive(true);
        }

        appCommonMenuView commonView = viewController.GetView("commonInfo") as appCommonMenuView;
        if(commonView!=null)
        {
            commonView.OpenUI();
        }
    }

    /// <summary>
    /// 閉じる時の更新
    /// </summary>
    protected override void StateClose_Main(sysStateMachine state)
    {
        switch (state.proc)
        {
            // Step 0 waits until the home view is missing or reports isBackOpened; the step then
            // becomes TWEEN_GATHER (10), which here is only a label.
            case 0:
                {
                    appHomeMainView mainView = viewController.GetView("homeMain") as appHomeMainView;

                    if(mainView==null || mainView.isBackOpened == true)
                    {
                        state.proc = TWEEN_GATHER;
                    }
                }
                break;
            // Step 10 waits for the close tween, then returns to "idle".
            case TWEEN_GATHER:
                if (m_OpenClose.IsClosed)
                {
                    state.RequestState("idle");
                }
                break;
        }
    }

    /// <summary>
    /// 閉じる終了
    /// </summary>
    protected override void StateClose_End(sysStateMachine state)
    {
        // The common menu is switched back to the home background before the root is hidden.
        appCommonMenuView commonView = viewController.GetView("commonInfo") as appCommonMenuView;
        if (commonView != null)
        {
            commonView.SetHomeMainBg();
        }
        m_CloseEnd = true;

        m_BtnContainer.RootObject.SetActive(false);
    }

    protected override void StateMain_Begin(sysStateMachine state)
    {
        if(m_Items==null)
        {
            viewController.Pop();
            return;
        }

        // The base model moves from its parking spot to one body radius below the origin and
        // starts its animation; for example, a radius of 0.5 puts it at y = -0.5.
        if (m_BaseChara != null)
        {
            var size = m_BaseChara.GetBodyRadius();
            m_BaseChara.SetPosImmediate(UnityEngine.Vector3.down * size);
            m_BaseChara.SetDisp(true);
            m_BaseChara.PlayAnim(appCharaAnim.NUT);
        }

        if (m_Shadow != null)
        {
            m_Shadow.SetActive(true);
        }

        // Every node, active or not, starts its gather tween. When a node's first tween finishes,
        // a light effect spawns at the base model's position.
        foreach (var item in m_Items)
        {
            item.Start();
            item.SetTweenFinishDelegate(new EventDelegate(() =>
            {
                appUiEffectFactory.Create( "UI_compound_light", m_BaseChara.transform.position);
            }));
        }

        appSoundManager.instance.PlaySE("evolMaterial");
    }

    /// <summary>
    /// 開く時の更新
    /// </summary>
    protected override void StateMain_Main(sysStateMachine state)
    {
        // isEnd is always true, so allEnd stays true only if every active node has finished.
        // Finished nodes deactivate themselves and drop out of the check; with no active nodes it
        // is true on the first update.
        bool isEnd = true;
        bool allEnd = true;
        for (int i = 0; m_Items != null && i < m_Items.Length; i++)
        {
            if (m_Items[i].IsActive == true)
            {
                allEnd &= (m_Items[i].IsEnd == isEnd);
            }
        }

        if (allEnd == true)
        {
            state.RequestState("flashIn");
            appSoundManager.instance.PlaySE("evolShine");
        }
    }

    /// <summary>
    /// 終了
    /// </summary>
    protected override void StateMain_End(sysStateMachine state)
    {
    }

    private void StateFlashIn_Begin(sysStateMachine state)
    {
        var group = m_OpenClose.TweenList.GetGroup(TWEEN_FLASH_OPEN);
        if (group != null) group.Play();
    }

    private void StateFlashIn_Main(sysStateMachine state)
    {
        var group = m_OpenClose.TweenList.GetGroup(TWEEN_FLASH_OPEN);
        // A missing group counts as finished, so the sequence moves on.
        if (group == null || group.IsDisable())
        {
            // The evolved model is created right after the flash opens.
            state.RequestState("evolvedCharaLoad");
            appSoundManager.instance.PlaySE("evoSuccess");
        }
    }

    private void StateFlashOut_Begin(sysStateMachine state)
    {
        var group = m_OpenClose.TweenList.GetGroup(TWEEN_FLASH_CLOSE);
        if (group != null) group.Play();
    }

    private void StateFlashOut_Main(sysStateMachine state)
    {
        var group = m_OpenClose.TweenList.GetGroup(TWEEN_FLASH_CLOSE);
        // After the flash closes, the result is shown in the wait state.
        if (group == null || group.IsDisable())
        {
            state.RequestState("wait");
        }
    }

    private void StateWait_Begin(sysStateMachine state)
    {
        // The evolved model roars, and StateWait_Main waits for that animation to end.
        if(m_EvolvedChara!=null)
        {
            m_EvolvedChara.PlayAnim(appCharaAnim.ROAR);
        }


        if (m_Result != null)
        {
            m_Result.SetActive(true);

            var group = m_OpenClose.TweenList.GetGroup(TWEEN_RESULT);
            if(group!=null)
            {
                group.Play();
            }
        }
    }

    private void StateWait_Main(sysStateMachine state)
    {
        // While the roar plays, the state timer is held at 0 and touches are ignored.
        if( m_EvolvedChara != null )
        {
            if( m_EvolvedChara.IsAnimEnd()==false)
            {
                state.time = 0;
                return;
            }
        }

        // A touch ends the sequence. If the evolved character with this luck triggers a
        // leader-action tutorial not yet flagged, the view goes to "tutorial"; otherwise it pops
        // and m_OnEnd runs.
        if (sysInputManager.IsTouch())
        {
            long id;
            bool isTutorial = appUIUtil.IsLeaderActionTutorial(appCharaParam.GetData(m_EvolvedId), m_Luck, out id);

            if(isTutorial==true && appPlayerPrefs.IsTutorialFlag(id.ToString())==false)
            {
                m_TutorialId = id;
                state.RequestState("tutorial");
            }
            else
            {
                viewController.Pop();
                if (m_OnEnd != null)
                {
                    m_OnEnd();
                }
            }
        }
    }

    private void StateTutorial_Begin(sysStateMachine state)
    {
        var homeMain = viewController.GetView<appHomeMainView>();
        if(homeMain!=null)
        {
            // The home view starts the tutorial; StateTutorial_Main then waits for it to close.
            homeMain.StartTutorial(m_TutorialId);
        }
    }

    private void StateTutorial_Main(sysStateMachine state)
    {
        switch(state.proc)
        {
            case 0:
                {
                    // Step 0 waits until no tutorial view remains, then pops, calls m_OnEnd, flags
                    // the tutorial as done and saves. Step 100 has no case, so this runs once.
                    var tutVew =  viewController.GetView<appGameTutorialView>();
                    if(tutVew==null)
                    {
                        viewController.Pop();
                        if (m_OnEnd != null)
                        {
                            m_OnEnd();
                        }

                        appPlayerPrefs.SetTutorialFlag(m_TutorialId.ToString(), true);
                        appPlayerPrefs.SaveTutorial();

                        state.proc = 100;
                    }
                }
                break;
        }
    }

    #endregion

    #region OtherMethod

    /// <summary>
    /// Must be called before loading ends; CompornentSetup reads the array by index against the
    /// numbered nodes.
    /// </summary>
    public void SetMaterials(MaterialParam[] mats)
    {
        m_Materials = mats;
    }

    /// <summary>
    /// The callback runs after the view pops itself, either from the wait state or after the
    /// tutorial.
    /// </summary>
    public void SetOnEnd(Action method)
    {
        m_OnEnd = method;
    }
    #endregion

    #region InnerClass

    /// <summary>
    /// One numbered node holding a character icon, an item icon and the node's tween list. Once its
    /// gather tween finishes, it reports IsEnd and hides itself.
    /// </summary>
    private class UIItem
    {
        private GameObject m_Root;

        private appUICharaDataIcon m_CharIcon;
        private appUIItemIcon m_ItemIcon;

        private bool m_IsStart = false;
        private bool m_IsEnd = false;

        private NGUITweenList m_Tweens;
        private NGUITweenList.Group m_CachGroup;

        public bool IsActive
        {
            get
            {
                // A node with no root counts as inactive.
                return ( m_Root != null ) ? m_Root.activeSelf : false;
            }
        }

        public bool IsStart
        {
            get
            {
                return m_IsStart;
            }
        }

        public bool IsEnd
        {
            get
            {
                return m_IsEnd;
            }
        }

        public UIItem(GameObject root)
        {
            m_Root = root;

            // Both icons are built for every node; SetCharaId or SetItemId later deactivates the
            // one not used.
            m_CharIcon = new appUICharaDataIcon( GameObjectUtil.FindChildAll( root, "Chara"), appUICharaDataIcon.IconType.LIST);
            if (m_CharIcon != null)
            {
                var icon = m_CharIcon.charaIcon;
                if (icon != null)
                {
                    icon.SetIconObjects("Chara", "UnitIconBG", "Attribute", "Weapon", "LightBG", "Frame","RainbowBG",string.Empty);
                }
            }

            m_ItemIcon = new appUIItemIcon( GameObjectUtil.FindChildAll( root, "Item"));
            if(m_ItemIcon != null)
            {
                m_ItemIcon.SetMainSprite("Sprite");
            }
            
            m_Tweens = new NGUITweenList();
            m_Tweens.Initialize(root, true);
            if (m_Tweens != null)
            {
                // Caches the gather group (id TWEEN_GATHER) that Start plays and Update polls.
                m_CachGroup = m_Tweens.GetGroup(TWEEN_GATHER);
            }
        }

        public void SetTweenFinishDelegate(EventDelegate eventDelegate)
        {
            if (m_Tweens != null && eventDelegate != null)
            {
                // The delegate is attached only to the first tween of the gather group.
                m_CachGroup.tweens[0].AddOnFinished(eventDelegate);
            }
        }

        public void Update()
        {
            if(m_CharIcon!=null)
            {
                m_CharIcon.Update();
            }

            // The end check runs only after Start. Once the group is disabled, the node hides
            // itself and sets m_IsEnd.
            if (m_IsStart == true && m_CachGroup != null)
            {
                if (m_CachGroup.IsDisable() == true)
                {
                    OnTweenEnd();
                }
            }
        }

        public void Deactivate()
        {
            if(m_Root!=null)
            {
                m_Root.SetActive(false);
            }
        }

        public void SetCharaId(int id)
        {
            if(m_CharIcon!=null)
            {
                m_CharIcon.SetCharaParamId(id);
            }
            if(m_ItemIcon!=null)
            {
                m_ItemIcon.Deactivate();
            }
        }

        public void SetItemId(int id)
        {
            if(m_ItemIcon!=null)
            {
                m_ItemIcon.SetId(id);
            }
            if(m_CharIcon!=null)
            {
                m_CharIcon.Deactivate();
            }
        }

        public void Start()
        {
            if (m_CachGroup != null) m_CachGroup.Play();
            m_IsStart = true;
        }

        private void OnTweenEnd()
        {
            // Deactivating makes IsActive false, so StateMain_Main stops counting this node.
            Deactivate();
            m_IsEnd = true;
        }
    }

    #endregion
}
