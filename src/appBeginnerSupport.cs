/*
 * Shows beginner guidance windows on the home, unit and quest screens, and sends the player to the
 * screen each one points at when its button is tapped. Update drives a three-state machine. In
 * idle, it watches the current main view layer and, when that changes, has HomeMain, HomeUnit or
 * HomeQuest fill m_SupportList with rows from TBL. In load, it instantiates the window prefab. In
 * main, it sorts the list by priority and activates the window for the head entry. Initialize
 * registers the touch event and the states and starts in idle. Guidance that was tapped, or that
 * is ruled out by player rank, is recorded through appPlayerPrefs flags and saved.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Scripts/Ui/Window/appBeginnerSupport")]
public class appBeginnerSupport : MonoBehaviour
{
    /// <summary>
    /// Values index both TBL and m_IsDisped. NONE (0) maps to TBL's null row and MAX sizes
    /// m_IsDisped, so any new value needs a TBL row at the same position.
    /// </summary>
    public enum Type
    {
        NONE = 0,

        HOME_QUEST,
        HOME_MISSION,
        HOME_MAILBOX,
        HOME_STRENGTHENING,
        HOME_EVOLUTION,
        HOME_RENTALUNIT,

        UNIT_STRENGTHENING,
        UNIT_EVOLUTION,
        UNIT_RENTALUNIT,

        QUEST_NORMAL,

        MAX,
    }

    enum TouchEvent
    {
        ENTER = 0,
        MAX,
    }

    private const string TOUCH_EVENT_GROUP = "BeginnerSupport";
    /// <summary>
    /// Used both as the touch event key and as the name of the main state; BindButtonToEvent builds
    /// event types as this key, '@' and the event id.
    /// </summary>
    private const string TOUCH_EVENT_KEY = "main";

    /// <summary>
    /// Singleton set in Awake and cleared in Release, so HasInstance is false after Release.
    /// </summary>
    public static appBeginnerSupport m_Instance = null;
    public static appBeginnerSupport instance { get { return m_Instance; } }
    public static bool HasInstance() { return m_Instance != null; }

    /// <summary>
    /// One guidance entry: its Type, the window key passed to m_Window.Activate, and a sort
    /// priority. Priorities are only compared within one screen's list, which is why each screen's
    /// rows restart at 0.
    /// </summary>
    class Param
    {
        public Type type;
        public string key;
        public int priority;

        public Param(Type _type, string _key, int _pri)
        {
            type = _type;
            key = _key;
            priority = _pri;
        }
    }
    /// <summary>
    /// Indexed by (int)Type, so rows must stay in enum order. Row 0 is null for NONE, and
    /// AddSupport skips it.
    /// </summary>
    Param[] TBL = new Param[]
    {
        null,
        new Param(Type.HOME_QUEST,          "Quest",                0),
        new Param(Type.HOME_MISSION,        "Mission",              1),
        new Param(Type.HOME_MAILBOX,        "Mailbox",              2),
        new Param(Type.HOME_STRENGTHENING,  "Strengthening",        3),
        new Param(Type.HOME_EVOLUTION,      "Evolution",            4),
        new Param(Type.HOME_RENTALUNIT,     "RentalUnit",           5),
        new Param(Type.UNIT_STRENGTHENING,  "StrengtheningCommon",  0),
        new Param(Type.UNIT_EVOLUTION,      "EvolutionCommon",      1),
        new Param(Type.UNIT_RENTALUNIT,     "RentalUnitCommon",     2),
        new Param(Type.QUEST_NORMAL,        "QuestNormal",          0),
    };

    private sysStateMachine m_State = new sysStateMachine();
    private sysEventController m_TouchEvent;
    private NGUIWindowListMulti m_Window;
    /// <summary>
    /// True only while the main state runs; Update processes touch events only while this is set.
    /// </summary>
    private bool m_Input;
    /// <summary>
    /// Id of the main view layer the list was last built for. Null makes the next idle frame
    /// rebuild the list for whatever view is current.
    /// </summary>
    private string m_CurrentView;
    private bool m_Active = true;

    private List<Param> m_SupportList = new List<Param>( );

    /// <summary>
    /// Per Type, set when that window is activated in the main state. Only Awake resets it, so it
    /// is separate from the saved flags.
    /// </summary>
    private bool[] m_IsDisped = new bool[(int)Type.MAX];



    void Awake()
    {
        m_Instance = this;

        for (int i=0; i<m_IsDisped.Length; i++)
        {
            m_IsDisped[i] = false;
        }
    }
    public void Initialize()
    {
        sysEventController.AddGroup(TOUCH_EVENT_GROUP);
        m_TouchEvent = new sysEventController(TOUCH_EVENT_GROUP, TOUCH_EVENT_KEY);
        m_TouchEvent.Initialize( (int)TouchEvent.MAX );
        // Clicks bound in BindButtonToEvent arrive as ENTER and are handled by OnTouchEnter.
        m_TouchEvent.SetProcess((int)TouchEvent.ENTER, TouchEvent.ENTER, OnTouchEnter);

        m_State.AddState("idle", StateIdle_Begin, StateIdle_Main, StateIdle_End);
        m_State.AddState("load", StateLoad_Begin, StateLoad_Main, StateLoad_End);
        m_State.AddState(TOUCH_EVENT_KEY, StateMain_Begin, StateMain_Main, StateMain_End);

        // Clearing m_CurrentView before entering idle makes the first main layer seen count as a
        // view change and build the list.
        Clear();
        m_State.Reset("idle");
    }
    public void Clear()
    {
        m_CurrentView = null;
        m_SupportList.Clear();
    }
    public void Release()
    {
        // Stops Update from ticking the touch events and the state machine while the rest is torn
        // down.
        SetActive(false);   //Release前に非表示に

        //もし既に存在したら壊しておく
        Clear();

        if (m_TouchEvent != null)
        {
            m_TouchEvent.Release();
            m_TouchEvent = null;
        }
        sysEventController.RemoveGroup(TOUCH_EVENT_GROUP);

        m_Window = null;
        m_Instance = null;
    }
    void Update()
    {
        if (!m_Active) return;

        if (m_TouchEvent != null)
        {
            // While no guidance window takes input, pending touch messages are discarded rather
            // than handled later.
            if (!m_Input)   m_TouchEvent.Clear();
            else            m_TouchEvent.Update();
        }

        m_State.Update();
    }

    public string GetCurrentView()
    {
        // Unlike StateIdle_Main, this does not check isMain, so it returns the id of whatever
        // layer is on top, or null when there is none.
        sysViewLayer last = sysSceneManager.instance.current.viewController.GetCurrentLayer();
        if (last != null) return last.GetId();

        return null;
    }

    public void SetActive(bool value)
    {
        m_Active = value;
    }
    private void AddSupport(Type type)
    {
        // NONE, and any type whose row is null, adds nothing.
        if (TBL[(int)type] == null) return;
        m_SupportList.Add(TBL[(int)type]);
    }
    /// <summary>
    /// Adds a UIButtonViewMessage to the button so a click posts, in TOUCH_EVENT_GROUP, an event
    /// whose int arg "type" OnTouchEnter reads back. The click sound is turned off. Logs and
    /// returns null when there is no button.
    /// </summary>
    private UIButtonViewMessage BindButtonToEvent(Type type, UIButton button, object eventId)
    {
        if ((button == null) || (button.gameObject == null))
        {
            appDebugMenu.LogWarning("failure set >> " + eventId.ToString());
            return null;
        }

        UIButtonViewMessage bm = button.gameObject.AddComponent<UIButtonViewMessage>();
        if (bm != null)
        {
            bm.eventGroup = TOUCH_EVENT_GROUP;
            // For TouchEvent.ENTER this yields "main@ENTER".
            bm.eventType = TOUCH_EVENT_KEY + "@" + eventId.ToString();
            bm.trigger = UIButtonViewMessage.Trigger.OnClick;
            bm.SetArg("type", (int)type);
            bm.SetSESetting(string.Empty, 0f);  //ボタン音なし
        }

        return bm;
    }


    /// <summary>
    /// 該当のものが出て可能性があるか？
    /// </summary>
    public bool IsDisp(Type type)
    {
        // Reports whether the window has been activated since Awake, not whether the guidance was
        // completed.
        return m_IsDisped[(int)type];
    }

    /// <summary>
    /// 遷移ボタンが押下された
    /// </summary>
    private bool OnTouchEnter(sysEventController.Message msg)
    {
        // The arg is the Type stored by BindButtonToEvent. The three HOME_ unit-related types all
        // open commonInfo@UNIT, where the UNIT_ guidance can then be shown.
        Type type = (Type)msg.GetValueInt("type");
        switch (type)
        {
            case Type.HOME_QUEST:           sysEventController.SendEvent("view", "homeMain@QUEST");     break;
            case Type.HOME_MISSION:         sysEventController.SendEvent("view", "homeMain@MISSION");   break;
            case Type.HOME_MAILBOX:         sysEventController.SendEvent("view", "homeMain@MAIL");      break;
            case Type.HOME_STRENGTHENING:   sysEventController.SendEvent("view", "commonInfo@UNIT");  break;
            case Type.HOME_EVOLUTION:       sysEventController.SendEvent("view", "commonInfo@UNIT");  break;
            case Type.HOME_RENTALUNIT:      sysEventController.SendEvent("view", "commonInfo@UNIT");  break;
            case Type.UNIT_STRENGTHENING:   sysEventController.SendEvent("view", "unitTop@COMPOSITE");   break;
            case Type.UNIT_EVOLUTION:       sysEventController.SendEvent("view", "unitTop@EVOLVE");     break;
            case Type.UNIT_RENTALUNIT:      sysEventController.SendEvent("view", "unitTop@FRIEND");     break;
            case Type.QUEST_NORMAL:         sysEventController.SendEvent("view", "questTop@NORMAL");    break;
        }

        // Marks this guidance done and saves at once, so later list builds skip it.
        appPlayerPrefs.SetBeginnerSupportFlag(type, true);
        appPlayerPrefs.SaveBeginnerSupport();

        return false;
    }


    /// <summary>
    /// サポートすべきものリストを作成（ホーム画面）
    /// </summary>
    private void HomeMain()
    {
        // Collects whether any flag was set here, so prefs are saved once at the end rather than
        // per button.
        bool isChange = false;
        int rank = appPlayerPrefs.playerData.rank;

        // クエストボタン
        if (!appPlayerPrefs.IsBeginnerSupportFlag(Type.HOME_QUEST))
        {
            bool isEnable = false;
            // Rank 3 or higher marks quest guidance done for good. At rank 1–2 it shows only once
            // quest 61000101 is cleared.
            if (rank <= 2) //LV.3以降は表示しない
            {
                isEnable = appEventParam.IsQuestClear(61000101);    //ﾌﾟﾛﾛｰｸﾞ33クリアで表示
            }
            else
            {
                isChange = true;
                appPlayerPrefs.SetBeginnerSupportFlag(Type.HOME_QUEST, true);
            }

            if (isEnable)
            {
                AddSupport(Type.HOME_QUEST);
            }
        }

        // ミッションボタン
        if (!appPlayerPrefs.IsBeginnerSupportFlag(Type.HOME_MISSION))
        {
            bool isEnable = false;
            if(rank <= 10)
            {
                isEnable = appPlayerPrefs.IsMissionAchieved(93400101);    //LVアップ報酬受け取りで表示
            }
            else
            {
                isChange = true;
                appPlayerPrefs.SetBeginnerSupportFlag(Type.HOME_MISSION, true);
            }

            if (isEnable)
            {
                AddSupport(Type.HOME_MISSION);
            }
        }


        // メールボタン
        if (!appPlayerPrefs.IsBeginnerSupportFlag(Type.HOME_MAILBOX))
        {
            bool isEnable = false;
            // Shown only at rank 10 or below, with no mail read yet, and while IsNotReadMail is
            // true. Once any mail is read, or rank passes 10, the guidance is marked done.
            if (rank <= 10 && appPlayerPrefs.GetReadMailNum() == 0)
            {
                isEnable = appPlayerPrefs.IsNotReadMail();     //未読メールがあり未読が0ならば表示
            }
            else
            {
                isChange = true;
                appPlayerPrefs.SetBeginnerSupportFlag(Type.HOME_MAILBOX, true);
            }

            if (isEnable)
            {
                AddSupport(Type.HOME_MAILBOX);
            }
        }


        // 強化ボタン
        if (!appPlayerPrefs.IsBeginnerSupportFlag(Type.HOME_STRENGTHENING))
        {
            bool isRankOver = false;
            // isRankOver comes back true only above rank 10. Otherwise the helper reports whether
            // guidance should show now.
            if (IsStrengthening(ref isRankOver))
            {
                AddSupport(Type.HOME_STRENGTHENING);
            }
            if (isRankOver)
            {
                isChange = true;
                appPlayerPrefs.SetBeginnerSupportFlag(Type.UNIT_STRENGTHENING, true);
            }
        }


        // 進化ボタン
        if (!appPlayerPrefs.IsBeginnerSupportFlag(Type.HOME_EVOLUTION))
        {
            bool isRankOver = false;
            if (IsEvolution(ref isRankOver))
            {
                AddSupport(Type.HOME_EVOLUTION);
            }
            // IsEvolution sets isRankOver only above rank 10 when mission 93400103 is achieved or
            // received. The same check repeats here before the flag is written.
            if (isRankOver)
            {
                //強化や進化の案内は進化ボタンの表示位置設定で必要なためLv10以降はミッションの受け取り情報で動的に設定
                if (appPlayerPrefs.IsMissionAchieved(93400103) || appPlayerPrefs.IsMissionReceived(93400103))
                {
                    isChange = true;
                    appPlayerPrefs.SetBeginnerSupportFlag(Type.HOME_EVOLUTION, true);
                }
            }
        }


        // レンタルボタン
        if (!appPlayerPrefs.IsBeginnerSupportFlag(Type.HOME_RENTALUNIT))
        {
            bool isRankOver = false;
            if (IsRentalUnit(ref isRankOver))
            {
                AddSupport(Type.HOME_RENTALUNIT);
            }
            if (isRankOver)
            {
                isChange = true;
                appPlayerPrefs.SetBeginnerSupportFlag(Type.HOME_RENTALUNIT, true);
            }
        }

        if (isChange) appPlayerPrefs.SaveBeginnerSupport();
    }

    /// <summary>
    /// サポートすべきものリストを作成（ユニット画面）
    /// </summary>
    private void HomeUnit()
    {
        // Same pattern as HomeMain, for the unit screen's own flags.
        bool isChange = false;

        // 強化ボタン
        if (!appPlayerPrefs.IsBeginnerSupportFlag(Type.UNIT_STRENGTHENING))
        {
            bool isRankOver = false;
            if (IsStrengthening(ref isRankOver))
            {
                AddSupport(Type.UNIT_STRENGTHENING);
            }
            if (isRankOver)
            {
                isChange = true;
                appPlayerPrefs.SetBeginnerSupportFlag(Type.UNIT_STRENGTHENING, true);
            }
        }


        // 進化ボタン
        if (!appPlayerPrefs.IsBeginnerSupportFlag(Type.UNIT_EVOLUTION))
        {
            bool isRankOver = false;
            if (IsEvolution(ref isRankOver))
            {
                AddSupport(Type.UNIT_EVOLUTION);
            }
            if (isRankOver)
            {
                //強化や進化の案内は進化ボタンの表示位置設定で必要なためLv10以降はミッションの受け取り情報で動的に設定
                if (appPlayerPrefs.IsMissionAchieved(93400103) || appPlayerPrefs.IsMissionReceived(93400103))
                {
                    isChange = true;
                    appPlayerPrefs.SetBeginnerSupportFlag(Type.UNIT_EVOLUTION, true);
                }
            }
        }

        // Rental guidance on the unit screen, with the same rank-30 rule as the home screen.
        if (!appPlayerPrefs.IsBeginnerSupportFlag(Type.UNIT_RENTALUNIT))
        {
            bool isRankOver = false;
            if (IsRentalUnit(ref isRankOver))
            {
                AddSupport(Type.UNIT_RENTALUNIT);
            }
            if (isRankOver)
            {
                isChange = true;
                appPlayerPrefs.SetBeginnerSupportFlag(Type.UNIT_RENTALUNIT, true);
            }
        }

        if (isChange) appPlayerPrefs.SaveBeginnerSupport();
    }

    /// <summary>
    /// サポートすべきものリストを作成（クエスト画面）
    /// </summary>
    private void HomeQuest()
    {
        // Same rule as HOME_QUEST, tracked under its own QUEST_NORMAL flag.
        bool isChange = false;
        int rank = appPlayerPrefs.playerData.rank;

        // クエストボタン
        if (!appPlayerPrefs.IsBeginnerSupportFlag(Type.QUEST_NORMAL))
        {
            bool isEnable = false;
            if (rank <= 2)
            {
                isEnable = appEventParam.IsQuestClear(61000101);    //ﾌﾟﾛﾛｰｸﾞ33クリアで表示
            }
            else
            {
                isChange = true;
                appPlayerPrefs.SetBeginnerSupportFlag(Type.QUEST_NORMAL, true);
            }

            if (isEnable)
            {
                AddSupport(Type.QUEST_NORMAL);
            }
        }

        if (isChange) appPlayerPrefs.SaveBeginnerSupport();
    }




    //============================================================
    //ステートマシン
    //============================================================

    public void ToIdle()
    {
        // Only leaves the main state. In idle or load this does nothing.
        if (m_State.GetCurrentStateName() == TOUCH_EVENT_KEY)
            m_State.RequestState("idle");
    }

    /// <summary>
    /// 状態：待機
    /// </summary>
    private void StateIdle_Begin(sysStateMachine state)
    {
        Clear();
    }
    private void StateIdle_Main(sysStateMachine state)
    {
        //「表示すべき」リストが作成されていたら処理を開始
        sysViewLayer last = sysSceneManager.instance.current.viewController.GetCurrentLayer();
        string viewName = null;
        // With no layer, or a non-main layer on top, the frame is skipped and m_CurrentView stays
        // as it was.
        if (last != null)
        {
            if (!last.isMain) return;
            viewName = last.GetId();
        }
        else return;

        // The list is built only on a view change. Entering idle clears m_CurrentView, so the
        // current view is re-evaluated on the next idle frame.
        if (m_CurrentView != viewName)
        {
            m_CurrentView = viewName;

            switch ( m_CurrentView )
            {
                case "homeMain":    HomeMain();     break;
                case "unitTop":     HomeUnit();   break;
                case "questTop":    HomeQuest();   break;
            }


            // An empty list stays in idle without rebuilding until the view changes. For example,
            // on homeMain at rank 1 with quest 61000101 cleared, HOME_QUEST is added and the state
            // moves to load when no window exists yet.
            if (m_SupportList.Count > 0)
            {
                //内部保持しているリストは古いので再生成要求する
                if (m_Window == null)   state.RequestState("load");
                else                    state.RequestState(TOUCH_EVENT_KEY);
            }
        }
    }
    private void StateIdle_End(sysStateMachine state)
    {

    }


    /// <summary>
    /// 状態：データ読み込み
    /// </summary>
    private void StateLoad_Begin(sysStateMachine state)
    {
        if (m_Window != null)           state.RequestState(TOUCH_EVENT_KEY);


        // Loads the prefab and parents it under Anchor2D. If it has no NGUIWindowListMulti, the
        // instance is destroyed and m_Window stays null.
        UnityEngine.Object obj = Resources.Load("FilesBuiltin/Prefabs/UI/Home/Panel_BeginnerSupport");
        if (obj != null)
        {
            GameObject go = Instantiate(obj) as GameObject;
            if (go != null)
            {
                m_Window = go.GetComponent<NGUIWindowListMulti>();
                if (m_Window != null)
                {
                    NGUIUtil.ChangeParentNGUI(go.transform, appUIRootContainer.Anchor2D);
                }
                else
                {
                    Destroy(go);
                }
            }
        }
    }
    private void StateLoad_Main(sysStateMachine state)
    {
        // If the view changed while loading, the list is stale, so this returns to idle to rebuild
        // it; otherwise it shows the guidance.
        if (m_CurrentView != GetCurrentView())  state.RequestState("idle");
        else                                    state.RequestState(TOUCH_EVENT_KEY);
    }
    private void StateLoad_End(sysStateMachine state)
    {

    }


    /// <summary>
    /// 状態：本編
    /// </summary>
    private void StateMain_Begin(sysStateMachine state)
    {
        m_Input = true;
        // Ascending priority, so on the home screen HOME_QUEST (0) is shown before HOME_MAILBOX
        // (2).
        m_SupportList.Sort(delegate(Param p1, Param p2) { return p1.priority.CompareTo(p2.priority); } );
    }
    private void StateMain_Main(sysStateMachine state)
    {
        string cv = GetCurrentView();
        // A "checkDay" layer on top does not count as leaving the view, so guidance stays up
        // behind it.
        if (m_CurrentView != cv && cv != "checkDay")
        {
            state.RequestState("idle");
            return;
        }
        if (m_SupportList.Count == 0)
        {
            state.RequestState("idle");
            return;
        }

        // Only the head entry is shown. It is not removed after activation, so the same window
        // stays until the view changes or ToIdle is called.
        Param param = m_SupportList[0];

        //エントリとしてnullを登録
        if (param == null)
        {
            // Null entries are dropped one per frame before anything is shown.
            m_SupportList.RemoveAt(0);
            return;
        }

        // Checking for an active window makes the per-frame call activate and bind the button only
        // once per window.
        if (m_Window.GetActiveWindowObject(param.key) == null)
        {
            NGUIWindowBase win = m_Window.Activate(param.key);
            if (win != null) BindButtonToEvent(param.type, win.valueList.GetFieldUIButton("button"), TouchEvent.ENTER);

            m_IsDisped[(int)param.type] = true;
        }
    }
    private void StateMain_End(sysStateMachine state)
    {
        // Turning input off first makes Update discard touches while the windows are hidden.
        m_Input = false;
        m_Window.DisactivateAll();
    }




    /// <summary>
    /// 強化ボタンの表示判定
    /// </summary>
    public static bool IsStrengthening()
    {
        bool isRankOver = false;    //Rank制限で表示しない制御の記録を破壊しないためダミー作成
        return IsStrengthening(ref isRankOver);
    }

    /// <summary>
    /// Returns true at rank 10 or below while mission 93500001 is not achieved and IsUseItemKam is
    /// true. Above rank 10 it returns false and sets isRankOver. It never writes false, so callers
    /// must initialise the flag.
    /// </summary>
    private static bool IsStrengthening(ref bool isRankOver)
    {
        if (appPlayerPrefs.playerData.rank <= 10)
        {
            //Lv.10までの判定
            if (!appPlayerPrefs.IsMissionAchieved(93500001))        //	初回カムラ強化完了まで
            {
                if (appPlayerPrefs.IsUseItemKam())                  //	強化可能な状態なら
                {
                    return true;                                    //	「ボタンを押すよう」案内を表示する
                }
            }
        }
        else
        {
            //「以降非表示にした」設定しているなら制限を受けるべき
            isRankOver = true;  //特別に制御
        }

        return false;
    }

    /// <summary>
    /// 進化ボタンの表示判定
    /// </summary>
    public static bool IsEvolution()
    {
        bool isRankOver = false;    //Rank制限で表示しない制御の記録を破壊しないためダミー作成
        return IsEvolution(ref isRankOver);
    }

    /// <summary>
    /// True at rank 10 or below when mission 93500001 is achieved, 93500002 is not, and 93400103 is
    /// achieved. Above rank 10 it returns false, setting isRankOver only when 93400103 is achieved
    /// or received.
    /// </summary>
    public static bool IsEvolution(ref bool isRankOver)
    {
        if (appPlayerPrefs.playerData.rank <= 10)
        {
            //Lv.10までの判定
            if (appPlayerPrefs.IsMissionAchieved(93500001) &&          //    カムラの強化完了後
                !appPlayerPrefs.IsMissionAchieved(93500002) &&          //	初回進化だけ表示
                appPlayerPrefs.IsMissionAchieved(93400103))             //	初回進化クエストクリアで下地消え
            {
                return true;                                            //	「ボタンを押すよう」案内を表示する
            }
        }
        else
        {
            //「以降非表示にした」設定しているなら制限を受けるべき
            if (appPlayerPrefs.IsMissionAchieved(93400103) || appPlayerPrefs.IsMissionReceived(93400103))
            {                                                           //  初回進化クエストクリア or ミッション受け取るなら訪れることはないので、特別に制御
                isRankOver = true;
            }
        }

        return false;
    }

    /// <summary>
    /// レンタルユニットの表示判定
    /// </summary>
    public static bool IsRentalUnit()
    {
        bool isRankOver = false;    //Rank制限で表示しない制御の記録を破壊しないためダミー作成
        return IsRentalUnit(ref isRankOver);
    }

    private static bool IsRentalUnit(ref bool isRankOver)
    {
        // At rank 30 or below, returns true only when the friend rental unit's data is valid, its
        // char_id is 11100101, and IsUseRareChara(5) holds. Above rank 30 it sets isRankOver.
        if (appPlayerPrefs.playerData.rank <= 30)
        {
            //Lv.30までの判定
            appNetworkElement.DataChara data;
            // The return value is not checked; data.isValid below guards against a failed lookup.
            appPlayerPrefs.TryGetCharaData(appPlayerPrefs.GetFriendRentalId(), out data); //レンタルユニットをうまく使えていないような現象が出た時には決められたユニットを使ったレンタルを促す

            if(data.isValid && data.char_id == 11100101 && 
                appPlayerPrefs.IsUseRareChara(5))
            {
                return true;
            }
        }
        else
        {
            //「以降非表示にした」設定しているなら制限を受けるべき
            isRankOver = true;  //特別に制御
        }

        return false;
    }
}
