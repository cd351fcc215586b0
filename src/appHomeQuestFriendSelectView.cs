/*
 * Lets the player choose a helper, from friends or other players, before a quest. StateLoad_Main
 * works through numbered steps: it may refresh the friend list from the server, builds the panel
 * from the prefab, may request the buddy list, and then has GetBuddyList pick and order at most 15
 * friends and 5 others into the static m_BuddyList. CloneObjects duplicates one "Friend" row per
 * entry, and ObjectsInitialize fills the rows through UIFriendSelect and UIFriendInfo before
 * binding buttons. Tapping a row stores the chosen buddy in appHomeParams and pops the view, and
 * holding a row or touching its character icon pushes a status view. Because m_BuddyList is
 * static, UpdateBuddyDispCount can use it from the confirm screen after this view has gone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// クエストのフレンド助っ人選択
public class appHomeQuestFriendSelectView : sysViewBase {
    appUIButtonContainer m_BtnContainer;
    appUiOpenCloseController m_OpenClose;
    UIFriendSelect m_UI;

    /// <summary>
    /// Shared by every instance and by the static methods. It is null until GetBuddyList builds it,
    /// and it is set back to null before a server refresh and after display counts are updated.
    /// Load step 20 waits for it to become non-null.
    /// </summary>
    static appPlayerPrefs.BuddyInfo[] m_BuddyList = null;

    UIPanel m_Panel;

    private readonly string RESOURCE_PATH = "Prefabs/UI/Quest/Panel_QuestFriendSelect.prefab";

    /// <summary>
    /// The enum values double as touch-event indexes, so MAX is the table size.
    /// </summary>
    private enum TouchEvent {
        RETURN,
        SHOW_STATUS,
        SELECT_FRIEND,
        MAX
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="id"></param>
    public appHomeQuestFriendSelectView(string id) : base(id) {
    }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="controller"></param>
    public override void Initialize(sysViewController controller) {
        base.Initialize(controller);
        // SetProcess relies on the table being sized to MAX first.
        touchEvent.Initialize((int)TouchEvent.MAX);
        touchEvent.SetProcess(0, TouchEvent.RETURN, OnTouchReturn);
        touchEvent.SetProcess(0, TouchEvent.SHOW_STATUS, OnShowStatus);
        touchEvent.SetProcess(0, TouchEvent.SELECT_FRIEND, OnSelectFriend);
    }

    /// <summary>
    /// オブジェクト初期化
    /// </summary>
    /// <param name="root"></param>
    private void ObjectsInitialize(GameObject root) {
        // The rows must be duplicated before UIFriendSelect is built, because it collects rows by
        // the names Friend01, Friend02 and so on that CloneObjects assigns.
        CloneObjects(root);

        m_UI = new UIFriendSelect(root);
        m_Panel = root.GetComponent<UIPanel>();

        // Row i is paired with buddy i. Missing rows and null buddies are skipped, and a buddy
        // whose leader character id is not a valid server id gets its row hidden instead of
        // filled.
        for (int i = 0; (m_BuddyList != null && i < m_BuddyList.Length); i++) {
            UIFriendInfo info = m_UI.GetFriendInfo(i);
            if (info == null) {
                continue;
            }

            appPlayerPrefs.BuddyInfo buddy = m_BuddyList[i];
            if (buddy == null) {
                continue;
            }

            if (!appNetworkUtil.IsValidServerId(buddy.data.friend_user.leader_user_char.char_id)) {
                info.SetActive(false);
                continue;
            }

            info.Setup(buddy);
        }

        // The grids are laid out again after rows have been filled or hidden.
        UIGrid[] grids = root.GetComponentsInChildren<UIGrid>(true);
        foreach (UIGrid grid in grids) {
            grid.Reposition();
        }

        // Buttons are bound only now, once the duplicated rows exist to be found by name.
        BindEvent(m_BtnContainer.RootObject);
    }

    /// <summary>
    /// オブジェクトの複製
    /// </summary>
    /// <param name="root"></param>
    private void CloneObjects(GameObject root) {
        // With no list the duplicate count is zero.
        int buddies = m_BuddyList != null ? m_BuddyList.Length : 0;

        GameObject tmpl = GameObjectUtil.FindChildAll(root, "Friend", true);
        if (tmpl != null) {
            // Each returned object is renamed Friend01, Friend02 and so on in order, which is the
            // naming that UIFriendSelect and BindEvent search for. Each is offset one unit lower
            // per index before the grid reposition below lays them out.
            GameObject[] objs = appUIUtil.DuplicateObject(tmpl, (buddies));
            for (int i = 0; objs != null && i < objs.Length; ++i) {
                objs[i].name = "Friend" + (i + 1).ToString("00");
                objs[i].transform.localPosition = Vector3.down * i;
            }
        }

        UIGrid[] grids = root.GetComponentsInChildren<UIGrid>(true);
        foreach (UIGrid grid in grids) {
            grid.Reposition();
        }
    }

    /// <summary>
    /// イベントと結びつけ
    /// </summary>
    /// <param name="root"></param>
    private void BindEvent(GameObject root) {
        m_BtnContainer.BindButtonToEvent("Btn_Return", TouchEvent.RETURN);
        // Buddy i maps to the row named with i + 1, so a null buddy skips its row but keeps later
        // rows aligned with their entries.
        for (int i = 0; (m_BuddyList != null && i < m_BuddyList.Length); i++) {
            appPlayerPrefs.BuddyInfo buddy = m_BuddyList[i];
            if (buddy == null) {
                continue;
            }

            UIButton ubtn = GameObjectUtil.FindChildComponentAll<UIButton>(root, "Friend" + (i + 1).ToString("00"), true);
            if (ubtn == null) {
                continue;
            }

            // A tap on the row selects the friend and a hold shows status. Both carry the friend
            // user id as a string in "id", which the handlers parse back to a long.
            NGUIButtonHoldExtention btn = m_BtnContainer.BindHoldButtonToEvent(ubtn, TouchEvent.SELECT_FRIEND);
            if (btn != null) {
                btn.values.SetField("id", buddy.data.friend_user.id.ToString());
                btn.SetHoldEvent(GetId(), TouchEvent.SHOW_STATUS);
            }

            // The character icon inside the row is bound to SHOW_STATUS for both tap and hold, so
            // touching it never selects the friend.
            ubtn = GameObjectUtil.FindChildComponentAll<UIButton>(ubtn.gameObject, "CharaButton", true);
            if (ubtn != null) {
                btn = m_BtnContainer.BindHoldButtonToEvent(ubtn, TouchEvent.SHOW_STATUS);
                if (btn != null) {
                    btn.values.SetField("id", buddy.data.friend_user.id.ToString());
                    btn.SetHoldEvent(GetId(), TouchEvent.SHOW_STATUS);
                }
            }
        }
    }

    /// <summary>
    /// 解放
    /// </summary>
    public override void Release() {
        if (m_BtnContainer != null) {
            m_BtnContainer.Release();
            m_BtnContainer = null;
        }

        base.Release();
    }

    /// <summary>
    /// 更新
    /// </summary>
    public override void Update() {
        base.Update();

        // m_UI stays null until load step 30 builds it, so updates before then do nothing.
        if(m_UI != null) {
            m_UI.Update();
        }
    }

    /// <summary>
    /// ロード状態開始
    /// </summary>
    /// <param name="state"></param>
    protected override void StateLoad_Begin(sysStateMachine state) {
        m_Requests.Add(GetId(), appAsset.loader.LoadBuiltin(RESOURCE_PATH));
    }

    /// <summary>
    /// ロード状態処理
    /// </summary>
    /// <param name="state"></param>
    protected override void StateLoad_Main(sysStateMachine state) {
        // Steps: 0 decides whether to refresh the friend list; 1 idles while that request runs,
        // and its callbacks move on to 5; 5 waits for the prefab and builds the container; 10
        // builds the buddy list or asks the server for it; 20 waits for the list for at most 10
        // seconds; 30 builds the rows; 40 waits for the icons and then goes to "idle". Step 100
        // matches no case and ends the sequence.
        switch (state.proc) {
            case 0:
                if (appPlayerPrefs.callFriendApi == true) {
                    CallFriendListApi();
                    // The flag is cleared so later openings skip the refresh until it is set
                    // again.
                    appPlayerPrefs.callFriendApi = false;
                    state.proc = 1;
                } else {
                    state.proc = 5;
                }
                break;
            case 1:
                // NOP
                break;
            case 5:
                if (m_Requests.IsLoaded() == true) {
                    sysAssetLoader.RequestInfo info = m_Requests.Get(GetId());
                    if (info != null) {
                        m_BtnContainer = appUIUtil.SetupButtonContainer(info, GetId());
                        m_OpenClose = new appUiOpenCloseController();
                        m_OpenClose.Initialize(m_BtnContainer.RootObject);

                        // NGUITweenListの０番目に登録したTweenが終了していなければ終わらない
                        // チュートリアル対策
                        NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(0);
                        // Every tween in group 0 is disabled, rewound and sampled at time 0, so
                        // the panel holds its starting pose while loading and only moves when Open
                        // plays it.
                        if (group != null && group.tweens != null) {
                            for (int i = 0; i < group.tweens.Length; ++i) {
                                group.tweens[i].enabled = false;
                                group.tweens[i].ResetToBeginning();
                                group.tweens[i].Sample(0, false);
                            }
                        }
                    }
                    // The step advances once the asset request reports loaded, whether or not info
                    // was found.
                    state.proc = 10;
                }
                break;
            case 10:
                // True from GetBuddyList means the list should come from the server. The cached
                // list is dropped so that step 20 can detect the one rebuilt by the request
                // callback.
                if (GetBuddyList() == true) {
                    m_BuddyList = null;
                    CallBuddyApi();
                    state.proc = 20;
                    // The state time is reset so that the 10-second limit in step 20 counts from
                    // the request.
                    state.time = 0.0f;
                } else {
                    state.proc = 30;
                }
                break;
            case 20:
                if (m_BuddyList != null) {
                    state.proc = 30;
                }

                // If no list arrives within 10 seconds the view pops itself, and step 100 stops
                // further load steps.
                if (state.time > 10.0f) {
                    viewController.Pop();
                    state.proc = 100;
                }
                break;
            case 30:
                ObjectsInitialize(m_BtnContainer.RootObject);
                state.proc = 40;
                break;
            case 40:
                // Waits until every row reports its icon ready; rows without a data icon count as
                // ready.
                if (m_UI.IsIconsSetuped()) {
                    state.RequestState("idle");
                    state.proc = 100;
                }
                break;
        }
    }

    /// <summary>
    /// ロード状態終了
    /// </summary>
    /// <param name="state"></param>
    protected override void StateLoad_End(sysStateMachine state) {
    }

    /// <summary>
    /// Refreshes the friend data before the buddy list is built. A "connecting" loading screen is
    /// created only if none exists, and the connection-end callback removes it. The callbacks
    /// assign to the view's state member rather than a parameter, and both success and error move
    /// the load sequence on to step 5.
    /// </summary>
    private void CallFriendListApi() {
        appNetElm_FriendList friend = new appNetElm_FriendList();
        friend.OnCnctEnd = delegate () {
            if(NGUILoading.HasInstance() == true) {
                NGUILoading.Destroy();
            }
        };

        friend.OnError = delegate (appNetworkElement elm) {
            state.proc = 5;
        };

        friend.OnSuccess = delegate(appNetworkElement elm) {
            var response = friend.GetResponse<appNetElm_FriendList.Response>();
            if(response != null) {
                // A successful response replaces the stored buddy friends and the received friend
                // requests; a null response changes nothing but still moves on.
                appPlayerPrefs.SetBuddyFriend(response.friend_list, true);
                appPlayerPrefs.receivedFriendDatas = response.received_friend_request_list;
            }
            state.proc = 5;
        };

        if(NGUILoading.HasInstance() == false) {
            NGUILoading.Create("connecting", true);
        }

        appNetwork.instance.RequestAdd(friend);
    }

    /// <summary>
    /// 表示開始状態開始
    /// </summary>
    protected override void StateOpen_Begin(sysStateMachine state) {
    }

    /// <summary>
    /// 表示開始状態処理
    /// </summary>
    /// <param name="state"></param>
    protected override void StateOpen_Main(sysStateMachine state) {

        switch (state.proc) {
            case 0:
                // Opening waits for more than 0.1 seconds of state time. It then plays forward
                // every tweener in tweenGroup 3 under the root, including tweeners on inactive
                // objects.
                if (state.time > 0.1f) {
                    m_OpenClose.Open();
                    UITweener[] uits = m_BtnContainer.RootObject.GetComponentsInChildren<UITweener>(true);
                    for (int i = 0; (uits != null && i < uits.Length); ++i) {
                        if (uits[i] == null) {
                            continue;
                        }

                        if (uits[i].tweenGroup == 3) {
                            uits[i].PlayForward();
                        }
                    }

                    state.proc = 10;
                }
                break;
            case 10:
                // Step 10 polls until the open animation finishes, then moves to "main".
                if (m_OpenClose.IsOpened == true) {
                    state.RequestState("main");
                    state.proc = 100;
                }
                break;
        }
    }

    /// <summary>
    /// 表示開始状態終了
    /// </summary>
    /// <param name="state"></param>
    protected override void StateOpen_End(sysStateMachine state) {
        m_OpenEnd = true;
        if (m_Panel != null) {
            // The panel and its children are invalidated once opening ends so that they redraw in
            // their final state.
            m_Panel.Invalidate(true);
        }
    }

    /// <summary>
    /// 表示終了状態はじめ
    /// </summary>
    /// <param name="state"></param>
    protected override void StateClose_Begin(sysStateMachine state) {
        m_OpenClose.Close();
    }

    /// <summary>
    /// 表示終了状態メイン
    /// </summary>
    /// <param name="state"></param>
    protected override void StateClose_Main(sysStateMachine state) {
        if (m_OpenClose.IsClosed == true) {
            state.RequestState("idle");
        }
    }

    /// <summary>
    /// 表示終了状態終了
    /// </summary>
    /// <param name="state"></param>
    protected override void StateClose_End(sysStateMachine state) {
        m_OpenEnd = true;
    }

    /// <summary>
    /// もどる
    /// </summary>
    /// <param name="msg"></param>
    /// <returns></returns>
    protected override bool OnTouchReturn(sysEventController.Message msg) {
        // Unlike the confirm view, this one pops without first checking that it is the current
        // view.
        appSoundManager.instance.PlaySE("btnBack");

        viewController.Pop();
        return false;
    }

    /// <summary>
    /// キャラステータス表示
    /// </summary>
    /// <param name="msg"></param>
    /// <returns></returns>
    private bool OnShowStatus(sysEventController.Message msg) {
        sysValue v;
        // Each failure (no "id", an id that does not parse, or no stored buddy data for it)
        // returns quietly with no sound and no new view.
        if (msg.valueList.TryGetField("id", out v) == false) {
            return false;
        }

        long id = 0;
        if (!long.TryParse(v.v_string, out id)) {
            return false;
        }

        appNetworkElement.DataFriend friend;
        if (appPlayerPrefs.TryGetBuddyData(id, out friend) == false) {
            return false;
        }

        appSoundManager.instance.PlaySE("btnNext");

        // The status view is pushed in BUDDY mode for the parsed friend user id, leaving this view
        // beneath it on the stack.
        appHomeUnitStatusView newView = new appHomeUnitStatusView("unitStatus", id, appHomeUnitStatusView.ViewMode.BUDDY);
        viewController.Push(newView.GetId(), newView);

        return false;
    }

    /// <summary>
    /// 選択する
    /// </summary>
    /// <param name="msg"></param>
    /// <returns></returns>
    private bool OnSelectFriend(sysEventController.Message msg) {
        sysValue v;
        if (msg.valueList.TryGetField("id", out v) == true) {
            long id = 0;
            if (!long.TryParse(v.v_string, out id)) {
                return false;
            }

            // The parsed id is matched against the friend user id of each listed buddy. With no
            // match nothing happens; with a match the buddy becomes the quest's BuddyData and the
            // view pops.
            appPlayerPrefs.BuddyInfo info = Array.Find(m_BuddyList, delegate (appPlayerPrefs.BuddyInfo o) {
                return (o.data.friend_user.id == id);
            });

            if (info != null) {
                appSoundManager.instance.PlaySE("btnNext");
                appHomeParams.Instance.BuddyData = info;
                viewController.Pop();
            }
        }

        return false;
    }

    /// <summary>
    /// The request is queued before the loading screen is shown. On success it stores the friend
    /// and other buddy lists and then calls GetBuddyList only to rebuild m_BuddyList for step 20 to
    /// see; its return value is ignored. No error callback is set here.
    /// </summary>
    public void CallBuddyApi() {
        appNetElm_FriendBuddyList other = new appNetElm_FriendBuddyList();
        other.OnCnctEnd = delegate () {
            if (NGUILoading.HasInstance() == true) {
                NGUILoading.Destroy();
            }

            appDebugMenu.LogWarning("助っ人通信終了");
        };

        other.OnSuccess = delegate (appNetworkElement elm) {
            appNetElm_FriendBuddyList.Response response = other.GetResponse<appNetElm_FriendBuddyList.Response>();
            if (response != null) {
                appPlayerPrefs.SetBuddyFriend(response.friend_list, false);
                appPlayerPrefs.SetBuddyOther(response.buddy_list);

                GetBuddyList();
            }
        };

        appNetwork.instance.RequestAdd(other);
        if ( !NGUILoading.HasInstance() ) {
            NGUILoading.Create("connecting", true);
        }
    }

    /// <summary>
    /// フレンド助っ人画面を終了する際に、表示した助っ人の表示回数を増やす。
    /// </summary>
    public static void UpdateBuddyDispCount() {
        // With no cached list, GetBuddyList is asked to build one. If it returns true, the method
        // returns without counting anything; if it returns false, it has just filled m_BuddyList
        // and the loop below uses it.
        if( m_BuddyList == null || m_BuddyList.Length == 0 ) {
            if( GetBuddyList() == true ) {
                return;
            }
        }

        for (int i = 0; i < m_BuddyList.Length; i++) {
            appPlayerPrefs.BuddyInfo buddy = m_BuddyList[i];
            if (buddy == null) {
                continue;
            }

            // このbuddyを使って加算してもしょうがないので、情報を探して取得する.
            if ( appPlayerPrefs.TryGetBuddyData(buddy.data.friend_user.id, out buddy) ) {
                buddy.SetDisplayed();
            }
        }
        // The list is cleared so that the next opening of the selection view builds a fresh one.
        m_BuddyList = null;
    }

    /// <summary>
    /// バディリストの取得
    /// </summary>
    private static bool GetBuddyList() {
        // Returns true without building anything when no buddy data is cached at all or when
        // callBuddyApi is set. The flag is cleared so the next call builds from the cached data.
        if ((appPlayerPrefs.buddyFriend == null && appPlayerPrefs.buddyOther == null) || appPlayerPrefs.callBuddyApi) {
            appPlayerPrefs.callBuddyApi = false;
            return true;
        }

        int FRIENDS = 15;
        int OTHERS = 5;
        const int DEFAULT_PRIORITY_RARITY = 4;  // レアの本数がマジックナンバーになっているです。。。酷い。。。

        List<appPlayerPrefs.BuddyInfo> friend_list = new List<appPlayerPrefs.BuddyInfo>();
        List<appPlayerPrefs.BuddyInfo> other_list = new List<appPlayerPrefs.BuddyInfo>();

        long currentTime = appNetworkElement.GetCurrentTime();
        List<appPlayerPrefs.BuddyInfo> buddies = new List<appPlayerPrefs.BuddyInfo>();
        appPlayerPrefs.BuddyInfo[] other;
        other = appPlayerPrefs.buddyFriend;
        for (int i = 0; other != null && i < other.Length; i++) {
            buddies.Add(other[i]);
        }
        // Ascending order puts the least used buddies first, then the least displayed, then the
        // lowest user rank, with the friend user id as a final tie-break. For example, usedNum 2
        // against 0 gives 2, so the buddy with 0 comes first.
        buddies.Sort((a, b) => {
            //クラウンによる助っ人使用率の変動
            if (a.usedNum != b.usedNum) {
                return a.usedNum - b.usedNum;
            }
            if (a.dispNum != b.dispNum) {
                return a.dispNum - b.dispNum;
            }
            if (a.user_rank != b.user_rank) {
                return a.user_rank - b.user_rank;
            }
            return a.data.friend_user.id.CompareTo(b.data.friend_user.id);
        });
        // Friends are taken in that order until 15 are kept. An entry is skipped when
        // CheckElapsedLastPlayedWith is false or when CheckElapsedLastLoginAt is true.
        for (int i = buddies.Count, j=0; j < i; ++j) {
            if (friend_list.Count >= FRIENDS) {
                break;
            }
            // 本来このチェックは描画される前(フレンド助っ人選択開始時)に行われるべきだが、りサイタル決定時にシーンを遷移していないので、
            // このタイミングでelapsedとresentを実施し、クリアスルーな助っ人もしくは助っ人なしへと変更させる。
            appPlayerPrefs.BuddyInfo info = buddies[j];
            if (!info.CheckElapsedLastPlayedWith(currentTime)) {
                continue;
            }
            if (info.CheckElapsedLastLoginAt(currentTime)) {
                continue;
            }
            friend_list.Add(info);
        }


        other = appPlayerPrefs.buddyOther;
        for (int i = 0; other != null && i < other.Length; i++) {
            other_list.Add(other[i]);
        }
        other_list.Sort((a, b) => {
            //クラウンによる助っ人使用率の変動
            if (a.usedNum != b.usedNum) {
                return a.usedNum - b.usedNum;
            }
            if (a.dispNum != b.dispNum) {
                return a.dispNum - b.dispNum;
            }
            if (a.user_rank != b.user_rank) {
                return a.user_rank - b.user_rank;
            }
            return a.data.friend_user.id.CompareTo(b.data.friend_user.id);
        });
        List<appPlayerPrefs.BuddyInfo> highrarity_lists = new List<appPlayerPrefs.BuddyInfo>();
        int other_max = other_list.Count;
        // The first entry in sort order with chara_rarity of at most 4 is placed first, and the
        // next loop fills up to 5 with the rest in sort order. For example, sorted others A (6), B
        // (4), C, D, E, F give B, A, C, D, E.
        for (int i = 0; i < other_max; ++i) {
            appPlayerPrefs.BuddyInfo info = other_list[i];
            if (info.chara_rarity <= DEFAULT_PRIORITY_RARITY) {
                highrarity_lists.Add(info);
                break;
            }
        }
        for (int i = 0; i < other_max; ++i) {
            appPlayerPrefs.BuddyInfo info = other_list[i];
            if (highrarity_lists.Count >= OTHERS) {
                break;
            }

            // 上で追加済みであれば到達しない.
            if (highrarity_lists.Contains(info)) {
                continue;
            }
            highrarity_lists.Add(info);
        }

        // The result is true only if every selected other passes CheckElapsedLastPlayedWith; an
        // empty selection gives true. Selected friends are not checked.
        bool canShuffle = true;
        foreach (var rarity_info in highrarity_lists) {
            if (rarity_info.CheckElapsedLastPlayedWith(currentTime)) {
                continue;
            } else {
                canShuffle = false;
                break;
            }
        }

        // Orders by the leader character's attribute type, putting buddies with no character data
        // last through int.MaxValue and breaking ties by user_id. Applied to both lists, this
        // means the usage order above only decides who is chosen, not the order in which they are
        // shown.
        Comparison<appPlayerPrefs.BuddyInfo> SortByAttr = new Comparison<appPlayerPrefs.BuddyInfo>((a, b) => {
            appCharaParam.Data ac = GetCharaParamFromBuddy(a);
            appCharaParam.Data bc = GetCharaParamFromBuddy(b);
            int prio_a = ac != null ? (int)ac.GetAttrType() : int.MaxValue;
            int prio_b = bc != null ? (int)bc.GetAttrType() : int.MaxValue;
            int cmp = prio_a.CompareTo(prio_b);
            if (cmp == 0) {
                cmp = a.user_id.CompareTo(b.user_id);
            }
            return cmp;
        });

        if (friend_list.Count >= 2) {
            friend_list.Sort(SortByAttr);
        }
        if (highrarity_lists.Count >= 2) {
            highrarity_lists.Sort(SortByAttr);
        }

        // Friends come first and then others, and row i in the panel shows entry i of this array.
        List<appPlayerPrefs.BuddyInfo> mergeList = new List<appPlayerPrefs.BuddyInfo>();
        if (friend_list.Count > 0) {
            mergeList.AddRange( friend_list );
        }
        if (highrarity_lists.Count > 0) {
            mergeList.AddRange( highrarity_lists );
        }
        m_BuddyList = mergeList.ToArray();
        return canShuffle;
    }

    private static appCharaParam.Data GetCharaParamFromBuddy(appPlayerPrefs.BuddyInfo buddy) {
        appNetworkElement.DataChara user_char = buddy.data.friend_user.leader_user_char;
        // Returns null when the leader character has no param, and also when its root is not an
        // appCharaParam.Data.
        return user_char.param != null ? user_char.param.root as appCharaParam.Data : null;
    }

    /// <summary>
    /// Rows are found by consecutive names from Friend01 upward, and the scan stops at the first
    /// missing number, so the row count equals the longest unbroken run.
    /// </summary>
    private class UIFriendSelect {
        private UIFriendInfo[] m_Friends;

        public UIFriendSelect(GameObject root) {
            int index = 1;
            GameObject tmpl = GameObjectUtil.FindChildAll(root, "Friend" + index.ToString("00"), true);

            List<UIFriendInfo> list = new List<UIFriendInfo>();
            while (tmpl != null) {
                list.Add(new UIFriendInfo(tmpl));
                tmpl = GameObjectUtil.FindChildAll(root, "Friend" + (++index).ToString("00"), true);
            }

            m_Friends = list.ToArray();
        }

        public void Update() {
            if (m_Friends != null && m_Friends.Length > 0) {
                foreach (UIFriendInfo info in m_Friends) {
                    info.Update();
                }
            }
        }

        public int GetFriendNum() {
            return m_Friends.Length;
        }

        public UIFriendInfo GetFriendInfo(int index) {
            // Out-of-range indexes return null, which ObjectsInitialize treats as a row to skip.
            if (index < 0 || index >= m_Friends.Length) {
                return null;
            }

            return m_Friends[index];
        }

        public bool IsIconsSetuped() {
            // An empty row set counts as ready.
            for (int i = 0; i < m_Friends.Length; ++i) {
                if (!m_Friends[i].IsIconSetuped()) {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// フレンド情報
    /// </summary>
    private class UIFriendInfo {
        private GameObject m_Root;
        private appUICharaDataIcon m_DataIcon;
        private appUILuckIcon m_LuckIcon;
        private appUiHomeCharaInfo m_Info;
        private UILabel m_PlayerName;
        private UILabel m_Rank;
        private UILabel[] m_Abilities;
        private UILabel m_FriendPoint;
        private GameObject m_FriendMark;
        private UILabel m_CrownNum;
        private UISprite m_CrownSprite;

        public UIFriendInfo(GameObject root) {
            m_Root = root;
            GameObject obj = GameObjectUtil.FindChildAll(root, "CharaButton", true);
            if (obj != null) {
                m_DataIcon = new appUICharaDataIcon(obj, appUICharaDataIcon.IconType.LIST);
                if (m_DataIcon != null) {
                    appUICharaIcon charaIcon = m_DataIcon.charaIcon;
                    if (charaIcon != null) {
                        charaIcon.SetIconObjects("Chara", "UnitIconBG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG", string.Empty);
                    }
                    m_DataIcon.SetLevelLabel("LvLabel");
                    m_DataIcon.SetLvMaxObject("Max");
                    m_DataIcon.SetLvMaxWithTas("MaxRainbow");
                }
            }

            obj = GameObjectUtil.FindChildAll(root, "Luck", true);
            if (obj != null) {
                m_LuckIcon = new appUILuckIcon(obj, false);
                m_LuckIcon.SetLuckObjects("LuckLabel", "LuckMax", string.Empty, "ExtLuck", "ExtLuckMax");
            }

            obj = GameObjectUtil.FindChildAll(root, "Status", true);
            if (obj != null) {
                m_Info = new appUiHomeCharaInfo(obj);
            }

            m_PlayerName = GameObjectUtil.FindChildComponentAll<UILabel>(root, "PlayerName", true);
            m_Rank = GameObjectUtil.FindChildComponentAll<UILabel>(root, "RankValue", true);

            // Only two ability slots are shown, whatever the number of abilities the character
            // has.
            m_Abilities = new UILabel[2];
            m_Abilities[0] = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Ability01Label", true);
            m_Abilities[1] = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Ability02Label", true);

            obj = GameObjectUtil.FindChildAll(root, "FriendPoint", true);
            if (obj != null) {
                m_FriendPoint = GameObjectUtil.FindChildComponentAll<UILabel>(obj, "Value", true);
            }

            m_FriendMark = GameObjectUtil.FindChildAll(root, "FriendMark", true);

            GameObject crown = GameObjectUtil.FindChildAll(root, "Crown", true);
            if (crown != null) {
                m_CrownNum = GameObjectUtil.FindChildComponentAll<UILabel>(crown, "crownRankLabel", true);
                m_CrownSprite = GameObjectUtil.FindChildComponentAll<UISprite>(crown, "crownIcon", true);
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void Update() {
            if (m_DataIcon != null) {
                m_DataIcon.Update();
            }
        }

        /// <summary>
        /// 情報設定
        /// </summary>
        /// <param name="info"></param>
        public void Setup(appPlayerPrefs.BuddyInfo info) {
            // A null buddy leaves the row as it was.
            if (info == null) {
                return;
            }

            appNetworkElement.DataFriend friend = info.data;
            appNetworkElement.DataChara dataChara = friend.friend_user.leader_user_char;
            appCharaParam.Data charaData = GetCharaParamFromBuddy(info);

            if (m_DataIcon != null) {
                m_DataIcon.SetCharaParamId(dataChara.char_id, (int)dataChara.level, true);
                m_DataIcon.ChangeDispType(appUICharaDataIcon.DispType.LEVEL);
                m_DataIcon.CheckAndActivateLvMaxWithTas((int)dataChara.extend_hp, (int)dataChara.extend_attack, (int)dataChara.extend_speed);
            }

            if (m_Info != null) {
                m_Info.Setup(dataChara);
            }

            if (m_PlayerName != null) {
                m_PlayerName.text = friend.friend_user.name;
            }

            if (m_Rank != null) {
                m_Rank.text = info.user_rank.ToString();
            }

            if (m_LuckIcon != null) {
                m_LuckIcon.SetLuckValue(dataChara.luck, dataChara.bonus_luck, dataChara.extend_luck);
            }

            if (charaData != null) {
                // Abilities are filtered to those that are open, and the first two are shown by
                // their message-table names, with "-" in any empty slot. For example, three
                // abilities with one closed show the two open names. With no character data the
                // labels are left unchanged.
                appAbility.Type[] abilityType = charaData.GetAbilities();
                if (abilityType != null) {
                    abilityType = Array.FindAll(abilityType, o => appAbility.IsOpenAbility(o));
                }
                for (int i = 0; i < m_Abilities.Length; ++i) {
                    string ability = abilityType != null && i < abilityType.Length ? appMessageParam.GetString(appMessageParam.Category.ABILITY, abilityType[i].ToString(), "base", "name") : "-";
                    m_Abilities[i].text = ability;
                }
            }

            appNetworkElement.DataFriend data;
            // Friendship is decided by looking up the stored friend data, not by which list the
            // buddy came from.
            bool isFriend = appPlayerPrefs.TryGetFriendData(friend.friend_user.id, out data);

            if (m_FriendPoint != null) {
                var prefType = appCommonParam.Category.SYSTEM;

                //rt2キャラステータスに表示されるフレンドポイントの表記がずれていたので修正
                int friendPoint = isFriend ? appCommonParam.GetConstInt(prefType, "friend_pt") : appCommonParam.GetConstInt(prefType, "other_pt");
                int bonus = appPlayerPrefs.GetCrownAbilityValue(appCrownParam.AbilityType.FRIEND_POINT_BONUS);

                friendPoint += bonus;

                m_FriendPoint.text = "+" + friendPoint.ToString();
                TweenColor tc = m_FriendPoint.GetComponent<TweenColor>();
                // The colour tween plays only for friends.
                if (tc != null && isFriend) {
                    tc.PlayForward();
                }
            }
            if (m_FriendMark != null) {
                m_FriendMark.SetActive(isFriend);
            }

            {
                // The crown count sets both the label text and the sprite, which is chosen from
                // the count.
                int crown_num = friend.friend_user.crown_cnt;
                appUIUtil.SetLabelText( m_CrownNum, crown_num.ToString() );
                if( m_CrownSprite != null ) {
                    m_CrownSprite.spriteName = appUIUtil.GetCrownSpriteNameFromCrownNum( crown_num );
                }
            }
        }

        /// <summary>
        /// アクティブ設定
        /// </summary>
        /// <param name="isActive"></param>
        public void SetActive(bool isActive) {
            if (m_Root != null) {
                m_Root.SetActive(isActive);
            }
        }

        /// <summary>
        /// A row without a data icon has nothing to wait for, so it reports ready.
        /// </summary>
        public bool IsIconSetuped() {
            if (m_DataIcon != null) {
                return m_DataIcon.isIconSetuped;
            }
            return true;
        }
    }
}
