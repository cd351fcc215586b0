/*
 * Queues timed notification windows ("checkpoint" messages such as a flag taken, a boss appearing,
 * escaping or stunned, wave start, clear or move, ranking and continue prompts) and shows them one
 * at a time in the balloon of each team player. Public Add* methods append a Param to m_Logs, and
 * for flag, boss and treasure events they also record it in m_Params so each key is registered
 * once. Update, called once per frame, runs a four-phase state machine: it opens the window for
 * the queue head through a per-mode Enable method, counts its display time and then closes it
 * through the matching Disable method before taking the next entry. Remove can cut the shown entry
 * short and drop queued ones. The static GetScore reads m_Params across several instances to
 * reward whoever holds the smallest FLAG timer per flag object.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/*
 * チェックポイントクラス.
 * 	(1)旗取得
 * 	(2)ボス出現
 *  (3)ボス討伐
 */
public class appCheckPoint
{
    /// <summary>
    /// Used both as the display time in seconds for the special windows queued by AddEnable* (cast
    /// to float, so 2 seconds) and as the tween group id that EnableAlert plays.
    /// </summary>
    private const int TWEEN_LOOP = 2;
    /// <summary>
    /// Upper bound for the contribution graph sprite height, and also the total percentage split
    /// between players in EnableBossEscapeMulti.
    /// </summary>
    private const int CONTRIBUTE_GRAPH_MAX = 100;

	//チェックポイントタイプ
	public enum Type
	{
		/// <summary>
		/// Selects the message and icon in the common balloon and, with the index, forms the
		/// m_Params key built by GetKey.
		/// </summary>
		NONE = 0,

		FLAG,
		BOSS_APPEAR,
        BOSS_ESCAPE,
        BOSS_DEAD,
        BOSS_DIZZY,

		TRESURE,

		WAVE_START,
		WAVE_CLEAR,

        WAVE_MOVING,
        WAIT_CONTINUE,
	};

    /// <summary>
    /// Phases driven by Update; NONE means no entry is open and the next non-empty frame starts the
    /// queue head.
    /// </summary>
    public enum LogPhase
    {
        NONE = 0,

        DISP_BEGIN, // 表示開始
        DISP, // 表示
        DISP_END // 表示終了
    };

    /// <summary>
    /// Chooses which window of the balloon's NGUIWindowList is opened; values 0 to 7 line up with
    /// WINDOW_KEY, and MAX marks that no window is shown.
    /// </summary>
    public enum WindowMode
    {
        COMMON = 0,
        CLEAR_TIME,
        BOSS_ESCAPE_SOLO,
        BOSS_ESCAPE_MULTI,
        ALERT,
        RANKING,
        WAVE_START,
        WAVE_MOVING,

        MAX
    };

	/// <summary>
	/// One display request: mode picks the window, type picks the text and icon, and the remaining
	/// fields are filled differently by each Add* method.
	/// </summary>
	public class Param
	{
        public WindowMode mode;
		public Type type;
		public int index;

		public float timer;
        /// <summary>
        /// Seconds the entry stays in DISP before it is closed; AddWaveClear, AddWaveMoving and
        /// AddWaitContinue lower it to 1 for everything already queued.
        /// </summary>
        public float timeMax = 3f;

        /// <summary>
        /// Mode-specific numbers: RANKING stores the area index in iValue1, WAVE_CLEAR stores the
        /// area number, and the common balloon formats WAVE_START text from iValue1 and iValue2.
        /// </summary>
        public int iValue1;
        public int iValue2;
        public float fValue1;
	};

    /// <summary>
    /// Frame-driven countdown that calls a callback for one player once time reaches timeMax; the
    /// owner must call Update every frame and poll IsClose before calling Close.
    /// </summary>
    private class AutoClose
    {
        public bool enable;

        public float timeMax = 2f;
        public float time;

        public appTeamPlayer target;
        public System.Action<appTeamPlayer> onClose;

        /// <summary>
        /// True only while enabled and after at least timeMax seconds have accumulated, e.g. with
        /// timeMax 2 it turns true on the first frame where time reaches 2.0.
        /// </summary>
        public bool IsClose { get { return (this.enable && this.time >= this.timeMax); } }

        public void Update()
        {
            if (this.enable)
            {
                this.time += sysTimerManager.DeltaTime;
            }
        }

        /// <summary>
        /// Restarts the countdown from zero and replaces any previous target and callback.
        /// </summary>
        public void Enable(float in_timeMax, appTeamPlayer in_target, System.Action<appTeamPlayer> in_onClose)
        {
            this.enable = true;
            this.timeMax = in_timeMax;
            this.time = 0f;
            this.target = in_target;
            this.onClose = in_onClose;
        }

        /// <summary>
        /// Cancels without calling the callback and clears target and callback.
        /// </summary>
        public void Disable()
        {
            this.enable = false;
            this.time = 0f;
            this.target = null;
            this.onClose = null;
        }

        /// <summary>
        /// Calls onClose only when both a target and a callback are set, then stops counting;
        /// unlike Disable it leaves time, target and callback in place.
        /// </summary>
        public void Close()
        {
            if (this.target != null && this.onClose != null)
            {
                this.onClose(this.target);
            }

            this.enable = false;
        }
    }

    /// <summary>
    /// Team whose players receive the windows; the DISP_BEGIN step checks it for null, while
    /// DISP_END calls it without a check.
    /// </summary>
    private appTeam m_Team;

    // パラメータ
    private Dictionary<string, Param> m_Params = new Dictionary<string, Param>();

	// フィールド表示リクエスト
    private List<Param> m_Logs = new List<Param>();
    /// <summary>
    /// m_Logs[0] is the entry being shown whenever the phase is DISP_BEGIN, DISP or DISP_END, so
    /// the head must stay in place until DISP_END removes it.
    /// </summary>
    private LogPhase m_LogPhase = LogPhase.NONE;
    private float m_LogTime = 0f;

    /// <summary>
    /// Window names inside NGUIWindowList; Enable methods activate by this name and Disable methods
    /// compare it with the current window's name before closing.
    /// </summary>
    private readonly string[] WINDOW_KEY =
    {
        "Common",
        "ClearTime",
        "EscapeSolo",
        "EscapeMulti",
        "Alert",
        "Ranking",
        "WaveStart",
        "WaveMoving"
    };

    /// <summary>
    /// Mode of the window currently shown, compared by Remove and RemoveOnRequests to avoid
    /// deleting the shown head.
    /// </summary>
    private WindowMode m_CurrentWindow = WindowMode.MAX;

	public appCheckPoint(appTeam team)
	{
        this.m_Team = team;
    }

	/// <summary>
	/// Clears only the duplicate-registration table; entries already queued in m_Logs stay and keep
	/// being displayed.
	/// </summary>
	public void	Initialize()
	{
        this.m_Params.Clear();
    }

    public void Release()
    {
    }

    /// <summary>
    /// One entry advances per call: NONE to DISP_BEGIN takes one frame, DISP lasts timeMax seconds,
    /// and DISP_END closes and returns to NONE, so two back-to-back entries are separated by at
    /// least one idle frame.
    /// </summary>
    public void Update()
    {
        switch(this.m_LogPhase)
        {
        case LogPhase.NONE:
            if(this.m_Logs.Count > 0)
            {
                this.m_LogPhase = LogPhase.DISP_BEGIN;
            }
            break;
        // Opens the head's window for the team's players, resets the timer and records the current
        // mode.
        case LogPhase.DISP_BEGIN:
            if(this.m_Team != null && this.m_Logs.Count > 0)
            {
                switch(this.m_Logs[0].mode)
                {
                // Each lambda reads m_Logs[0] when it runs, so the head must not change while
                // CallPlayer is executing it.
                case WindowMode.COMMON:this.m_Team.CallPlayer((p) => { this.EnableBalloon(p, this.m_Logs[0]);});break;
                case WindowMode.CLEAR_TIME:this.m_Team.CallPlayer((p) => { this.EnableClearTime(p, this.m_Logs[0].index, this.m_Logs[0].timer);});break;
                case WindowMode.BOSS_ESCAPE_SOLO:this.m_Team.CallPlayer((p) => { this.EnableBossEscapeSolo(p); }); break;
                case WindowMode.BOSS_ESCAPE_MULTI:this.m_Team.CallPlayer((p)=> { this.EnableBossEscapeMulti(p, this.m_Logs[0].index); }); break;
                case WindowMode.ALERT:this.m_Team.CallPlayer(p => { this.EnableAlert(p); }); break;
                case WindowMode.RANKING:this.m_Team.CallPlayer(p => { this.EnableRanking(p, this.m_Logs[0].iValue1); }); break;
                case WindowMode.WAVE_START:this.m_Team.CallPlayer((p) => { this.EnableWaveStart(p); }); break;
                case WindowMode.WAVE_MOVING:this.m_Team.CallPlayer((p) => { this.EnableWaveMoving(p); });break;
                }

                // The timer restarts here so timeMax counts from the moment the window opens, not
                // from when the entry was queued.
                this.m_LogTime = 0.0f;

                this.m_LogPhase = LogPhase.DISP;

                this.m_CurrentWindow = this.m_Logs[0].mode;
            }
            else
            {
                // ログがなかったら終了
                if (this.m_Logs.Count > 0)
                {
                    // Reached when m_Team is null: the head is discarded without being shown so
                    // the queue does not stall.
                    this.m_Logs.RemoveAt(0);
                }

                this.m_LogPhase = LogPhase.NONE;

                this.m_CurrentWindow = WindowMode.MAX;
            }
            break;
        case LogPhase.DISP:
            // Once accumulated time reaches the head's timeMax (for example 3 seconds by default,
            // 2 for TWEEN_LOOP entries) the next Update closes it.
            this.m_LogTime += sysTimerManager.DeltaTime;

            if(this.m_LogTime >= this.m_Logs[0].timeMax)
            {
                this.m_LogPhase = LogPhase.DISP_END;
            }
            break;
        case LogPhase.DISP_END:

                // Closes the window with the same mode that DISP_BEGIN opened, then pops the head;
                // Remove also jumps here to close a shown entry early.
                switch (this.m_Logs[0].mode)
                {
                    case WindowMode.COMMON: this.m_Team.CallPlayer((p) => { this.DisableBalloon(p); }); break;
                    case WindowMode.CLEAR_TIME: this.m_Team.CallPlayer((p) => { this.DisableClearTime(p); }); break;
                    case WindowMode.BOSS_ESCAPE_SOLO: this.m_Team.CallPlayer((p) => { this.DisableBossEscapeSolo(p); }); break;
                    case WindowMode.BOSS_ESCAPE_MULTI: this.m_Team.CallPlayer((p) => { this.DisableBossEscapeMulti(p); }); break;
                    case WindowMode.ALERT: this.m_Team.CallPlayer(p => { this.DisableAlert(p); }); break;
                    case WindowMode.RANKING: this.m_Team.CallPlayer(p => { this.DisableRanking(p); }); break;
                    case WindowMode.WAVE_START: this.m_Team.CallPlayer(p => { this.DisableWaveStart(p); }); break;
                    case WindowMode.WAVE_MOVING: this.m_Team.CallPlayer(p => { this.DisableWaveMoving(p); }); break;
                }
                this.m_Logs.RemoveAt(0);

                this.m_LogPhase = LogPhase.NONE;

                this.m_CurrentWindow = WindowMode.MAX;
            break;
        }
    }

    /// <summary>
    /// Skips players that are neither local nor connected, then opens the common balloon window and
    /// fills it from param.
    /// </summary>
    private void EnableBalloon(appTeamPlayer player, Param param)
    {
        if(!player.isLocal && !player.IsConnected())
        {
            return;
        }

        GameObject balloon = player.GetBalloon();
        if(balloon == null)
        {
            return;
        }

        NGUIWindowList windowList = balloon.GetComponent<NGUIWindowList>();
        if(windowList == null)
        {
            return;
        }

        // Activate may return null; SetupCommonBalloon returns early in that case.
        NGUIWindowBase window = windowList.Activate(WINDOW_KEY[0]);

        this.SetupCommonBalloon(player, window, param);
    }

    /// <summary>
    /// Fills the common balloon for one Param: sets the label text and shows only the icon that
    /// matches param.type, hiding the others.
    /// </summary>
    private void SetupCommonBalloon(appTeamPlayer player, NGUIWindowBase window, Param param)
    {
        if(window == null)
        {
            return;
        }
        // On first use the child label and icons are looked up once and cached in valueList; a
        // window whose list is already populated skips this search.
        if(window.valueList.Count == 0)
        {
            GameObject go = window.gameObject;
            if(go != null)
            {
                GameObject textLabel = GameObjectUtil.FindChildAll(go, "textLabel");
                if(textLabel != null)
                {
                    window.valueList.AddField("label", textLabel.GetComponent<UILabel>());
                }
                window.valueList.AddField("flag", GameObjectUtil.FindChildAll(go, "IconFlag", true));
                window.valueList.AddField("enemy", GameObjectUtil.FindChildAll(go, "IconEnemy", true));
                window.valueList.AddField("wave", GameObjectUtil.FindChildAll(go, "IconWave", true));
            }
        }

        // All texts come from the UI "Balloon" message set; without it the window stays as it was
        // activated.
        appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Balloon", "text");
        if(messageSet == null)
        {
            return;
        }

        UILabel label = window.valueList.GetFieldUILabel("label");

        GameObject flag = window.valueList.GetFieldGameObject("flag");
        if(flag != null)
        {
            if(param.type == Type.FLAG)
            {
                // Timers are printed with no decimals and rounded, e.g. a timer of 12.6 is shown
                // as "13".
                label.text = messageSet.GetString("flag", string.Format("{0:F0}", param.timer));
                flag.SetActive(true);
            }
            else
            {
                flag.SetActive(false);
            }
        }

        GameObject enemy = window.valueList.GetFieldGameObject("enemy");
        if(enemy != null)
        {
            if(param.type == Type.BOSS_APPEAR)
            {
                label.text = messageSet.GetString("boss_appear", string.Format("{0:F0}", param.timer));
                enemy.SetActive(true);
            }
            else if (param.type == Type.BOSS_ESCAPE)
            {
                // An escaped boss shows the "boss_dead" message with the enemy icon.
                label.text = messageSet.GetString("boss_dead", string.Format("{0:F0}", param.timer));
                enemy.SetActive(true);
            }
            else if(param.type == Type.BOSS_DIZZY)
            {
                // For BOSS_DIZZY, param.index is decoded by appObjectUtil.GetIndex to find which
                // object layer the event belongs to.
                appObjectLayer objectLayer = null;
                appObject.Side objectSide = appObject.Side.NONE;
                appObject.Type objectType = appObject.Type.NONE;
                int objectValue = 0;
                appObjectUtil.GetIndex(param.index, out objectLayer, out objectSide, out objectType, out objectValue);

                // ここで対象のプレイヤー検索しとく
                string userName = string.Empty;
                if (objectLayer != null)
                {
                    // Finds the team owning that layer and takes its leader's name, except when
                    // the leader is the local player, in which case the name stays empty.
                    foreach (var team in appTeamManager.instance.GetTeamList())
                    {
                        if (team.GetObjectLayer().index == objectLayer.index)
                        {
                            var leader = team.GetPlayerLeader();
                            if(leader != null && leader != appTeamManager.localPlayer)
                            {
                                userName = leader.GetName();
                            }
                        }
                    }
                }
                // A found name selects the message naming another player; otherwise the "self"
                // variant is used.
                if(string.IsNullOrEmpty(userName) == false)
                {
                    label.text = messageSet.GetString("boss_dizzy", userName);
                }
                else
                {
                    label.text = messageSet.GetString("boss_dizzy_self");
                }
                enemy.SetActive(true);
            }
            else
            {
                enemy.SetActive(false);
            }
        }

        // "tresure" and "cntn" are not added by the caching step above, so these blocks act only
        // when the window's valueList already holds those fields.
        GameObject tresure = window.valueList.GetFieldGameObject("tresure");
        if(tresure != null)
        {
            if(param.type == Type.TRESURE)
            {
                label.text = messageSet.GetString("tresure", string.Format("{0:F0}", param.timer));
                tresure.SetActive(true);
            }
            else
            {
                tresure.SetActive(false);
            }
        }

        GameObject wave = window.valueList.GetFieldGameObject("wave");
        if(wave != null)
        {
            if(param.type == Type.WAVE_START)
            {
                // Shows the wave as current over total, e.g. iValue1 2 and iValue2 5 give "2/5".
                label.text = messageSet.GetString("wavestart", param.iValue1.ToString() + "/" + param.iValue2.ToString());
                wave.SetActive(true);
            }
            else if(param.type == Type.WAVE_CLEAR)
            {
                label.text = messageSet.GetString("waveclear", param.iValue1.ToString());
                wave.SetActive(true);
            }
            else if(param.type == Type.WAVE_MOVING)
            {
                label.text = messageSet.GetString("wavemoving");
                wave.SetActive(true);
            }
            else
            {
                wave.SetActive(false);
            }
        }

        GameObject conti = window.valueList.GetFieldGameObject("cntn");
        if( conti != null )
        {
            if( param.type == Type.WAIT_CONTINUE )
            {
                label.text = messageSet.GetString("waitcont" );
                conti.SetActive( true );
            }
            else
            {
                conti.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Closes the common balloon only when it is the window on top; if it is not shown, the phase
    /// is reset to NONE immediately.
    /// </summary>
    private void DisableBalloon(appTeamPlayer player)
    {
        GameObject balloon = player.GetBalloon();
        if(balloon == null)
        {
            return;
        }

        NGUIWindowList windowList = balloon.GetComponent<NGUIWindowList>();
        if(windowList == null)
        {
            return;
        }

        if(windowList.current != null && windowList.current.name == WINDOW_KEY[0])
        {
            NGUIWindowBase window = windowList.Disactivate();

            if(window != null)
            {
                // The phase is set to NONE once the window finishes closing, through the window's
                // EVENT_CLOSED callback.
                window.AddEvent(NGUIWindowBase.EVENT_CLOSED, delegate(NGUIWindowBase.EventDesc desc) {
                    this.m_LogPhase = LogPhase.NONE;
                });
            }
        }
        else
        {
            this.m_LogPhase = LogPhase.NONE;
        }
    }

    // クリアタイムを表示するのに必要な情報を追加
    public void AddEnableClearTime(int index, float time)
    {
        Param param = new Param();
        param.mode = WindowMode.CLEAR_TIME;
        param.type = Type.WAVE_CLEAR;
        param.index = index;
        param.timer = time;
        // The clear-time window stays for TWEEN_LOOP seconds rather than the default 3.
        param.timeMax = (float)TWEEN_LOOP;

        this.m_Logs.Add(param);
    }

    /// <summary>
    /// Shows the area clear time in its own window, replacing any common balloon, and plays the
    /// reward sound.
    /// </summary>
    private void EnableClearTime(appTeamPlayer player, int index, float time)
    {
        if(!player.isLocal && !player.IsConnected())
        {
            return;
        }

        GameObject balloon = player.GetBalloon();
        if(balloon == null)
        {
            return;
        }

        NGUIWindowList windowList = balloon.GetComponent<NGUIWindowList>();
        if(windowList == null)
        {
            return;
        }

        // Closes a common balloon that may still be up before switching windows; Update sets the
        // phase to DISP right after CallPlayer returns.
        this.DisableBalloon(player);
        this.m_LogPhase = LogPhase.NONE;

        NGUIWindowBase window = windowList.Activate(WINDOW_KEY[1]);
        if(window == null)
        {
            return;
        }

        UILabel times = window.valueList.GetFieldUILabel("Time");
        if(times != null)
        {
			// Truncates to hundredths and formats with three integer digits, using ":" as
			// separator, e.g. 83.456 becomes 8345, then 83.45, "083.45" and "083:45".
			string value = ( Mathf.FloorToInt(time * 100f) * 0.01f ).ToString("000.00");
			times.text = value.Replace(".", ":");
        }

		UILabel message = window.valueList.GetFieldUILabel("Message");
		if(message != null)
		{
			string value = appMessageParam.GetString(appMessageParam.Category.UI, "Balloon", "text", "waveclear");
			// Inserts the area index where the "waveclear" text has the "<n>" placeholder.
			message.text = value.Replace("<n>", index.ToString());
		}

        appSoundManager.instance.PlaySE("reward1");
	}

	/// <summary>
	/// Closes the clear-time window only if it is still the current one, so a window opened since
	/// then is left untouched.
	/// </summary>
	private void DisableClearTime(appTeamPlayer player)
    {
        if(!player.isLocal && !player.IsConnected())
        {
            return;
        }

        GameObject balloon = player.GetBalloon();
        if(balloon == null)
        {
            return;
        }

        NGUIWindowList windowList = balloon.GetComponent<NGUIWindowList>();
        if(windowList == null)
        {
            return;
        }

        if(windowList.current != null && windowList.current.name == WINDOW_KEY[1])
        {
            windowList.Disactivate();
        }
    }

    /// <summary>
    /// Opens the solo boss-escape window; it needs no data from the Param.
    /// </summary>
    private void EnableBossEscapeSolo(appTeamPlayer player)
    {
        if (!player.isLocal && !player.IsConnected())
        {
            return;
        }

        GameObject balloon = player.GetBalloon();
        if (balloon == null)
        {
            return;
        }

        NGUIWindowList windowList = balloon.GetComponent<NGUIWindowList>();
        if (windowList == null)
        {
            return;
        }

        NGUIWindowBase window = windowList.Activate(WINDOW_KEY[2]);
    }

    private void DisableBossEscapeSolo(appTeamPlayer player)
    {
        if (!player.isLocal && !player.IsConnected())
        {
            return;
        }

        GameObject balloon = player.GetBalloon();
        if (balloon == null)
        {
            return;
        }

        NGUIWindowList windowList = balloon.GetComponent<NGUIWindowList>();
        if (windowList == null)
        {
            return;
        }

        if (windowList.current != null && windowList.current.name == WINDOW_KEY[2])
        {
            windowList.Disactivate();
        }
    }

    /// <summary>
    /// Queues the solo escape window for TWEEN_LOOP seconds; it is not registered in m_Params, so
    /// repeated calls queue it repeatedly.
    /// </summary>
    public void AddEnableBossEscapeSolo()
    {
        Param param = new Param();
        param.mode = WindowMode.BOSS_ESCAPE_SOLO;
        param.type = Type.BOSS_ESCAPE;
        param.index = 0;
        param.timer = 0f;
        param.timeMax = (float)TWEEN_LOOP;

        this.m_Logs.Add(param);
    }

    /// <summary>
    /// Shows each of up to three players' share of the fixed score for areaIndex as a bar and a
    /// percentage, then lays out the window's grids.
    /// </summary>
    private void EnableBossEscapeMulti(appTeamPlayer player, int areaIndex)
    {
        if (!player.isLocal && !player.IsConnected())
        {
            return;
        }

        GameObject balloon = player.GetBalloon();
        if (balloon == null)
        {
            return;
        }

        NGUIWindowList windowList = balloon.GetComponent<NGUIWindowList>();
        if (windowList == null)
        {
            return;
        }

        NGUIWindowBase window = windowList.Activate(WINDOW_KEY[3]);

        if (window != null)
        {
            // Sums only scores above 1.0, and playerNum ends as the index of the last player with
            // such a score; that player and any after it receive the remainder of 100.
            List<appTeamPlayer> playerList = appTeamManager.instance.GetPlayerList();

            int playerNum = 0;
            float scoreSum = 0.0f;

            for (int i = 0; i < playerList.Count; i++)
            {
                float score = playerList[i].GetFixedScore(areaIndex);
                if (score > 1.0f)
                {
                    scoreSum += score;
                    playerNum = i;
                }
            }

            // Running total of the percentages already shown, clamped to 0..100.
            int percnetage = 0;

            for (int i = 0; i < 3; i++)
            {
                GameObject root = window.valueList.GetFieldGameObject("Root" + (i + 1).ToString("00"));
                if (root == null)
                {
                    continue;
                }

                if (i >= playerList.Count)
                {
                    root.SetActive(false);
                    continue;
                }

                if (playerList[i] == null)
                {
                    continue;
                }

                float score = playerList[i].GetFixedScore(areaIndex);
                // Share of the summed score; a non-positive score gives 0.
                float probably = (score > 0.0f) ? score / scoreSum : 0.0f;

                UISprite graph = GameObjectUtil.FindChildComponentAll<UISprite>(root, "Graph", true);
                if (graph != null)
                {
                    // Bar height is the share of CONTRIBUTE_GRAPH_MAX, e.g. a share of 0.3 gives
                    // height 30.
                    graph.height = (int)(CONTRIBUTE_GRAPH_MAX * probably);
                }

                UISprite[] contribute = new UISprite[3];
                contribute[0] = GameObjectUtil.FindChildComponentAll<UISprite>(root, "Contribution100", true);
                contribute[1] = GameObjectUtil.FindChildComponentAll<UISprite>(root, "Contribution010", true);
                contribute[2] = GameObjectUtil.FindChildComponentAll<UISprite>(root, "Contribution001", true);

                int contributeNum = (int)(probably * 100);

                // The last scoring player takes 100 minus what earlier rows used, so the shown
                // numbers add up to 100 despite truncation; e.g. scores 30 and 70 give 30, then
                // 100 - 30 = 70 even if 0.7 * 100 truncates to 69.
                if (i >= playerNum)
                {
                    contributeNum = CONTRIBUTE_GRAPH_MAX - percnetage;
                }

                percnetage = Mathf.Clamp(percnetage + contributeNum, 0, CONTRIBUTE_GRAPH_MAX);

                string number = contributeNum.ToString();
                string numberDigit = contributeNum.ToString("000");

                // Digit sprites are set from the three-digit form while leading zeros are hidden:
                // for 45, numberDigit "045" and number "45" hide sprite 0 (3 <= 2 fails) and show
                // "4" and "5".
                for (int j = 0; j < numberDigit.Length; j++)
                {
                    if (contribute[j] != null)
                    {
                        contribute[j].gameObject.SetActive((contribute.Length - j <= number.Length));
                        contribute[j].spriteName = "Result_kagayaki_num_" + numberDigit[j];
                    }
                }
            }
        }

        // If Activate returned null, there are no layouts to reposition.
        var layouts = window != null ? window.gameObject.GetComponentsInChildren<UIGrid>(true) : null;
        // Repositions every UIGrid under the window, including inactive ones, after roots were
        // shown or hidden.
        for(int i = 0; layouts != null && i < layouts.Length; i++)
        {
            layouts[i].Reposition();
        }
    }

    private void DisableBossEscapeMulti(appTeamPlayer player)
    {
        if (!player.isLocal && !player.IsConnected())
        {
            return;
        }

        GameObject balloon = player.GetBalloon();
        if (balloon == null)
        {
            return;
        }

        NGUIWindowList windowList = balloon.GetComponent<NGUIWindowList>();
        if (windowList == null)
        {
            return;
        }

        if (windowList.current != null && windowList.current.name == WINDOW_KEY[3])
        {
            windowList.Disactivate();
        }
    }

    /// <summary>
    /// Queues the multi-player escape window for an area; index carries the area used to read fixed
    /// scores, and bossLifeMax is kept in fValue1.
    /// </summary>
    public void AddEnableBossEscape_MultiLocal(int areaIndex, float bossLifeMax)
    {
        Param param = new Param();
        param.mode = WindowMode.BOSS_ESCAPE_MULTI;
        param.type = Type.BOSS_ESCAPE;
        param.index = areaIndex;
        param.timer = 0f;
        param.timeMax = (float)TWEEN_LOOP;
        param.fValue1 = bossLifeMax;

        this.m_Logs.Add(param);
    }

    /// <summary>
    /// Opens the alert window, restarts its tween group and sound player, and asks the game main
    /// view to flash for the boss.
    /// </summary>
    public void EnableAlert(appTeamPlayer player)
    {
        if(!player.isLocal && !player.IsConnected())
        {
            return;
        }

        GameObject balloon = player.GetBalloon();
        if(balloon == null)
        {
            return;
        }

        NGUIWindowList windowList = balloon.GetComponent<NGUIWindowList>();
        if(windowList == null)
        {
            return;
        }

        NGUIWindowBase window = windowList.Activate(WINDOW_KEY[4]);
        if(window != null)
        {
            // Plays the tween group with id TWEEN_LOOP in the alert window, if that group exists.
            NGUITweenList.Group tween = window.tweenList.GetGroup(TWEEN_LOOP);
            if(tween != null)
            {
                tween.Play(true);
            }
            
            // Reset before enabling so the window's sound starts again each time the alert opens.
            appUiSEPlayer uiSEPlayer = window.gameObject.GetComponent<appUiSEPlayer>();
            if(uiSEPlayer != null)
            {
                uiSEPlayer.Reset();
                uiSEPlayer.SetEnable(true);
            }
        }

        // The boss flash request is sent even when no balloon window opened, as long as a player
        // passed the first check.
        appGameMainView gameMainView = sysSceneManager.instance.current.viewController.GetView("gameMain") as appGameMainView;
        if (gameMainView != null)
        {
            gameMainView.SetScheduleFlagBossFlash(true);
        }
    }

    public void DisableAlert(appTeamPlayer player)
    {
        if(!player.isLocal && !player.IsConnected())
        {
            return;
        }

        GameObject balloon = player.GetBalloon();
        if (balloon == null)
        {
            return;
        }

        NGUIWindowList windowList = balloon.GetComponent<NGUIWindowList>();
        if(windowList == null)
        {
            return;
        }

        if(windowList.current != null && windowList.current.name == WINDOW_KEY[4])
        {
            windowList.Disactivate();
        }
    }

    /// <summary>
    /// Queues the alert with type BOSS_APPEAR; a Remove(ALERT, BOSS_APPEAR) call can end it early.
    /// </summary>
    public void AddEnableAlert()
    {
        Param param = new Param();
        param.mode = WindowMode.ALERT;
        param.type = Type.BOSS_APPEAR;
        param.index = 0;
        param.timer = 0f;
        param.timeMax = (float)TWEEN_LOOP;

        this.m_Logs.Add(param);
    }

    /// <summary>
    /// Shows the top three local or connected teams for areaIndex with names and time gaps to first
    /// place, marks the viewing player's own rank, and fills the window background with the
    /// wave-moving balloon text.
    /// </summary>
    public void EnableRanking(appTeamPlayer player, int areaIndex)
    {
        if(!player.isLocal && !player.IsConnected())
        {
            return;
        }

        GameObject balloon = player.GetBalloon();
        if(balloon == null)
        {
            return;
        }

        NGUIWindowList windowList = balloon.GetComponent<NGUIWindowList>();
        if(windowList == null)
        {
            return;
        }

        NGUIWindowBase window = windowList.Activate(WINDOW_KEY[5]);
        if (window != null)
        {
            List<appTeam> teams = appTeamManager.instance.GetTeamList();

            // Keeps only teams that are local or connected, matching the per-player check used
            // elsewhere.
            teams = teams.FindAll(o =>
            {
                return (o.isLocal || o.IsConnected());
            });

            // Sorts by area rank ascending; a rank of 0 or below is treated as int.MaxValue so
            // teams without a rank fall to the end.
            teams.Sort((a, b) =>
            {
                int rankA = a.GetAreaRank(areaIndex);
                int rankB = b.GetAreaRank(areaIndex);

                if(rankA <= 0)
                {
                    rankA = int.MaxValue;
                }
                if(rankB <= 0)
                {
                    rankB = int.MaxValue;
                }

                return rankA.CompareTo(rankB);
            });

            // Reads the viewing player's own rank for areaIndex, or -1 when team, stage setting or
            // area info is missing; it drives the first/second/third labels below.
            appTeam player_team = player.GetTeam();
            appStageSetting player_stageSetting = player_team != null? player_team.stageSetting : null;
            appStageSetting.AreaInfo player_areaInfo = player_stageSetting != null ? player_stageSetting.GetAreaInfo(areaIndex) : null;
            UILabel node = null;
            int player_areaRank = -1;
            if(player_areaInfo != null)
            {
                player_areaRank = player_areaInfo.GetRank();
            }
            player_team = null;
            player_stageSetting = null;
            player_areaInfo = null;

            // Clear time of the rank-1 team, recorded when its row is processed; the sort places
            // rank 1 first, so later rows can subtract from it.
            float time1st = 0f;
            for (int i = 0; i < 3; i++)
            {
                GameObject root = window.valueList.GetFieldGameObject("Root" + (i + 1).ToString("00"));
                if (root == null)
                {
                    continue;
                }

                if (i >= teams.Count)
                {
                    root.SetActive(false);
                    continue;
                }

                appTeam team = teams[i];

                // Shows the name of the first player in the team's player list when the team has
                // any players.
                node = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Name", true);
                if (node != null && team.GetPlayerNum() > 0)
                {
					List<appTeamPlayer> pl = team.GetPlayerList();
                    node.text = pl[0].GetName();
                }

                node = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Time", true);
                if (node != null)
                {
                    team = teams[i];

                    int rank = team.GetAreaRank(areaIndex);
					// First place shows a zero gap instead of its own time, with the value kept in
					// time1st.
					if(rank == 1)
					{
						// 1位の時は、自分の時間を提示
						var ai = team.GetAreaInfo(areaIndex);
						if( ai != null )
						{
							time1st = ai.GetClearTime();
							node.text = "000:00";
						}
					}
					else
					{
						bool end = true;
						if(rank > 1)
						{
							node.gameObject.SetActive(true);
							appStageSetting.AreaInfo ai = team.GetAreaInfo(areaIndex);
							if(ai != null && ai.GetClearTime() > 0f)
							{
								// Gap to first place, e.g. 101.25 - 95.5 = 5.75, formatted as
								// "005.75" then "005:75"; any minus sign is removed so a negative
								// gap shows as its magnitude.
								float passtime = ai.GetClearTime() - time1st;
								string str = passtime.ToString("000.00");
								str = str.Replace(".", ":");
								str = str.Replace("-", string.Empty);
								node.text = str;
								end = false;
							}
						}
						// Teams with rank 0 or below, or without a positive clear time, show the
						// localized "timing" text instead of a gap.
						if(end)
						{
							// 入ってこんほうがええんやけども・・・
							node.text = appMessageParam.GetString(appMessageParam.Category.UI, "Panel_Game", "Ranking", "timing");
						}
					}
                }
            }

            // Only the label matching the viewing player's own rank is shown; ranks outside 1 to 3
            // hide all three.
            GameObject label = window.valueList.GetFieldGameObject("firstLabel");

            if (label != null)
            {
                label.SetActive(player_areaRank == 1);
            }

            label = window.valueList.GetFieldGameObject("secondLabel");
            if (label != null)
            {
                label.SetActive(player_areaRank == 2);
            }

            label = window.valueList.GetFieldGameObject("thirdLabel");
            if (label != null)
            {
                label.SetActive(player_areaRank == 3);
            }
        }

        // The ranking window's background is filled as a common balloon with WAVE_MOVING text,
        // shown alongside the ranking.
        NGUIWindowBase  waveMovingWindow = windowList.GetWindowBackground(WINDOW_KEY[5]);
		Param waveMoving = new Param();

		if (waveMoving != null)
		{
			waveMoving.mode = WindowMode.COMMON;
			waveMoving.type = Type.WAVE_MOVING;
			waveMoving.index = areaIndex;
			waveMoving.timer = 0.0f;
		}

        this.SetupCommonBalloon(player, waveMovingWindow, waveMoving);
    }

	public void DisableRanking(appTeamPlayer player)
    {
        if(!player.isLocal && !player.IsConnected())
        {
            return;
        }

        GameObject balloon = player.GetBalloon();
        if(balloon == null)
        {
            return;
        }

        NGUIWindowList windowList = balloon.GetComponent<NGUIWindowList>();
        if(windowList == null)
        {
            return;
        }

        if(windowList.current != null && windowList.current.name == WINDOW_KEY[5])
        {
            windowList.Disactivate();
        }
    }

    /// <summary>
    /// Queues the ranking for TWEEN_LOOP seconds; the area index travels in iValue1, which the
    /// RANKING case in Update passes on.
    /// </summary>
    public void AddEnableRanking(int areaIndex)
    {
        Param param = new Param();
        param.mode = WindowMode.RANKING;
        param.type = Type.WAVE_START;
        param.index = 0;
        param.timer = 0f;
        param.timeMax = (float)TWEEN_LOOP;

        param.iValue1 = areaIndex;

        this.m_Logs.Add(param);
    }

    /// <summary>
    /// Opens the wave-start window by name; its content is not set here.
    /// </summary>
    private void EnableWaveStart(appTeamPlayer player)
    {
        if(!player.isLocal && !player.IsConnected())
        {
            return;
        }

        GameObject balloon = player.GetBalloon();
        if(balloon == null)
        {
            return;
        }

        NGUIWindowList windowList = balloon.GetComponent<NGUIWindowList>();
        if(windowList == null)
        {
            return;
        }

        windowList.Activate(WINDOW_KEY[6]);
    }

    private void DisableWaveStart(appTeamPlayer player)
    {
        if(!player.isLocal && !player.IsConnected())
        {
            return;
        }

        GameObject balloon = player.GetBalloon();
        if(balloon == null)
        {
            return;
        }

        NGUIWindowList windowList = balloon.GetComponent<NGUIWindowList>();
        if(windowList == null)
        {
            return;
        }

        if(windowList.current != null && windowList.current.name == WINDOW_KEY[6])
        {
            windowList.Disactivate();
        }
    }

    /// <summary>
    /// Opens the wave-moving window by name; its content is not set here.
    /// </summary>
    private void EnableWaveMoving(appTeamPlayer player)
    {
        if(!player.isLocal && !player.IsConnected())
        {
            return;
        }

        GameObject balloon = player.GetBalloon();
        if(balloon == null)
        {
            return;
        }

        NGUIWindowList windowList = balloon.GetComponent<NGUIWindowList>();
        if(windowList == null)
        {
            return;
        }

        windowList.Activate(WINDOW_KEY[7]);
    }

    private void DisableWaveMoving(appTeamPlayer player)
    {
        if(!player.isLocal && !player.IsConnected())
        {
            return;
        }

        GameObject balloon = player.GetBalloon();
        if(balloon == null)
        {
            return;
        }

        NGUIWindowList windowList = balloon.GetComponent<NGUIWindowList>();
        if(windowList == null)
        {
            return;
        }

        if(windowList.current != null && windowList.current.name == WINDOW_KEY[7])
        {
            windowList.Disactivate();
        }
    }

    // フラグ登録
    public void AddFlag(int index, float timer)
    {
        // 同じものが登録されていたら、抜ける
        string key = this.GetKey(Type.FLAG, index);
        // A flag with the same index is shown once; later calls with that index return until
        // Initialize clears m_Params.
        if(this.m_Params.ContainsKey(key) == true)
        {
            return;
        }

        // 登録
        Param param   = new Param();
        param.mode    = WindowMode.COMMON;
        param.type    = Type.FLAG;
        param.index   = index;
        param.timer   = timer;
        // The same Param instance is stored in the table and queued, so GetScore later reads the
        // timer given here.
        this.m_Params.Add(key, param);

        // 表示
        this.m_Logs.Add(param);
    }

    // ボス出現登録
    public void AddBossAppear(int index, float timer)
    {
        // 同じものが登録されていたら、抜ける
        string key = this.GetKey(Type.BOSS_APPEAR, index);
        // Boss appearances are deduplicated per index the same way as flags.
        if(this.m_Params.ContainsKey(key) == true)
        {
            return;
        }

        // 登録
        Param param   = new Param();
        param.mode  = WindowMode.COMMON;
        param.type    = Type.BOSS_APPEAR;
        param.index   = index;
        param.timer   = timer;
        this.m_Params.Add(key, param);

        // 表示
        this.m_Logs.Add(param);
    }

    /// <summary>
    /// Registers a boss escape for one index once, shown in the common balloon with the "boss_dead"
    /// text.
    /// </summary>
    public void AddBossEscape_MultiNotLocal(int index, float timer)
    {
        // 同じものが登録されていたら、抜ける
        string key = this.GetKey(Type.BOSS_ESCAPE, index);
        if (this.m_Params.ContainsKey(key) == true)
        {
            return;
        }

        // 登録
        Param param = new Param();
        param.mode = WindowMode.COMMON;
        param.type = Type.BOSS_ESCAPE;
        param.index = index;
        param.timer = timer;
        this.m_Params.Add(key, param);

        // 表示
        this.m_Logs.Add(param);
    }

    /// <summary>
    /// Keeps one Param per index and re-queues it whenever it is not already waiting or showing, so
    /// the stun message can repeat after it has been displayed.
    /// </summary>
    public void AddBossDizzy(int index)
    {
        string key = this.GetKey(Type.BOSS_DIZZY, index);

        Param param = null;

        // 一つだけ
        if (this.m_Params.ContainsKey(key) == false)
        {
            // 登録
            param = new Param();
            param.mode = WindowMode.COMMON;
            param.type = Type.BOSS_DIZZY;
            this.m_Params.Add(key, param);
        }
        else
        {
            param = this.m_Params[key];
        }
        // Updates the index on the stored instance; an entry still in the queue shows the latest
        // value.
        param.index = index;
        // 表示
        if(this.m_Logs.Contains(param) == true)
        {
            // Contains compares by reference because Param does not override Equals, so only this
            // exact instance counts as queued.
            return;
        }
        this.m_Logs.Add(param);


    }

    // 宝箱出現登録
    public void AddTresure(int index,float timer){
        // 同じものが登録されていたら、抜ける
        string key = this.GetKey(Type.TRESURE, index);
        // Treasure appearances are deduplicated per index like flags.
        if(this.m_Params.ContainsKey(key) == true)
        {
            return;
        }

        // 登録
        Param param   = new Param();
        param.mode  = WindowMode.COMMON;
        param.type    = Type.TRESURE;
        param.index   = index;
		param.timer	  = timer;
        this.m_Params.Add(key, param);

        // 表示
        this.m_Logs.Add(param);
    }

    /// <summary>
    /// Queues the wave-start window with the default 3-second display time.
    /// </summary>
    public void AddWaveStart(int nowAreaIdx, int maxAreaIdx)
    {
        Param param = new Param();
        param.mode = WindowMode.WAVE_START;
        param.type = Type.WAVE_START;

        this.m_Logs.Add(param);
    }

    public void AddWaveClear(int nowAreaIdx)
    {
        // ウェーブクリアが終わったら、次。
        foreach(var it in this.m_Logs)
        {
            if(it != null)
            {
                // Shortens every queued entry, including the one on screen, to 1 second so the
                // backlog drains quickly; a head already shown for 1 second or more closes on the
                // next Update.
                it.timeMax = 1f;
            }
        }

        Param param = new Param();
        param.mode = WindowMode.COMMON;
        param.type = Type.WAVE_CLEAR;
        param.index = nowAreaIdx;
        param.timer = 0.0f;        
        param.iValue1 = nowAreaIdx;

        // The new entry keeps the default 3-second timeMax because it is added after the loop.
        this.m_Logs.Add(param);
    }

    public void AddWaveMoving(int nowAreaIdx)
    {
        // ウェーブESCPAEが終わったら、次。
        foreach(var it in this.m_Logs)
        {
            if(it != null)
            {
                // Same 1-second shortening as in AddWaveClear, applied before the wave-moving
                // window is queued.
                it.timeMax = 1f;
            }
        }

        Param param = new Param();
        param.mode = WindowMode.WAVE_MOVING;
        param.type = Type.WAVE_MOVING;
        param.index = nowAreaIdx;
        param.timer = 0.0f;

        this.m_Logs.Add(param);
    }

    public void AddWaitContinue()
    {
        // メッセージウィンドウが終わったら、次。
        foreach(var it in this.m_Logs)
        {
            if(it != null)
            {
                // Same 1-second shortening, applied before the continue prompt is queued.
                it.timeMax = 1f;
            }
        }

        Param param = new Param();
        param.mode = WindowMode.COMMON;
        param.type = Type.WAIT_CONTINUE;
        param.index = 0;
        param.timer = 0.0f;

        this.m_Logs.Add(param);
    }

    /* チェックポイントフィールドの排除
	 * mode:排除するモード
	 * type:排除するタイプ
	 */
    public void Remove(WindowMode mode, Type type)
    {
        // MAX and NONE act as "nothing" values and are ignored.
        if(mode == WindowMode.MAX || type == Type.NONE)
        {
            return;
        }

        // 表示中のモードの場合は、表示終了させる
        if (this.m_CurrentWindow == mode 
            && this.m_Logs.Count > 0 && this.m_Logs[0].mode == mode && this.m_Logs[0].type == type)
        {
            // Only the shown head that matches both mode and type is ended; Update closes its
            // window and pops it on the next call.
            this.m_LogPhase = LogPhase.DISP_END; 
        }
        
        // ログ内に見つかったものを殺す。
        this.RemoveOnRequests(mode, type);
    }

    // リクエスト(ログ)内に存在するものの中から、指定されたデータを削除。
    private void RemoveOnRequests(WindowMode mode, Type type)
    {
        // Removes queued entries matching both mode and type, leaving the head when its mode is
        // the one on screen, because the head is closed and removed by Update.
        if(this.m_Logs.Count <= 0)
        {
            return;
        }

        int cnt = this.m_Logs.Count;
        List<Param> removelist = new List<Param>();

        for(int i=0 ; i<cnt ; i++)
        {
            // Skips the head only when its mode equals m_CurrentWindow; otherwise a matching head
            // is removed like any other entry.
            if (i == 0 && this.m_CurrentWindow == this.m_Logs[i].mode)
            {
                continue;
            }
            
            if(this.m_Logs[i].mode == mode 
                && this.m_Logs[i].type == type)
            {
                removelist.Add(this.m_Logs[i]);
            }
        }

        // Matches are collected first and removed afterwards, so the loop's indexes stay valid
        // while scanning.
        cnt = removelist.Count;
        for(int i=0 ; i<cnt ; i++)
        {
            this.m_Logs.Remove(removelist[i]);
        }
    }

    public string GetKey(Type type, int index)
    {
        // Builds keys such as "5@FLAG" for index 5 and Type.FLAG, since an enum converts to its
        // member name.
        return index.ToString() + "@" + type;
    }

    public Param GetLog(Type type)
    {
        // Returns the first queued entry of that type, or null when none is queued.
        return this.m_Logs.Find(o =>
        {
            return o.type == type;
        });
    }

    public bool IsContainsLog(WindowMode mode)
    {
        // True when any queued entry, including the one on screen, uses the given mode.
        int index = this.m_Logs.FindIndex(0, o =>
        {
            return o.mode == mode;
        });

        return (index >= 0);
    }

    /* スコア計測
     * m_Params内の全てを解析
     * type = FLAGならtimerを見て、早い方の+20%
     */
    public static float[] GetScore(List<appCheckPoint> list)
    {
        // Groups FLAG registrations of every checkpoint by flag object number, each item pairing
        // the Param with its position in list.
        Dictionary<int, List<sysHelper.Work<Param, int>>> table = new Dictionary<int, List<sysHelper.Work<Param, int>>>();

        float[] score = new float[list.Count];
        for (int i = 0; i < list.Count; i++)
        {
            // Every entry starts at 1.0 and is multiplied by 1.2 for each flag it reached with the
            // smallest timer, so two such flags give 1.44.
            score[i] = 1.0f;
        }

        for (int i = 0; i < list.Count; i++)
        {
            foreach (var it in list[i].m_Params)
            {
                var param = it.Value;
                if (param.type == Type.FLAG)
                {
                    // Groups by the number appObjectUtil.GetIndexNum takes from the flag's index,
                    // so registrations from different checkpoints for that number compete.
                    int objIndex = appObjectUtil.GetIndexNum(param.index);

                    List<sysHelper.Work<Param, int>> l = null;
                    if (table.TryGetValue(objIndex, out l) == false)
                    {
                        l = new List<sysHelper.Work<Param, int>>();
                        table.Add(objIndex, l);
                    }

                    l.Add(new sysHelper.Work<Param, int>(param, i));
                }
            }
        }

        foreach (var it in table)
        {
            // Orders each group by timer ascending so element 0 holds the smallest timer.
            it.Value.Sort((p1, p2) =>
            {
                return p1.obj.timer.CompareTo(p2.obj.timer);
            });
        }

        foreach (var it in table)
        {
            // Every group has at least one item because a list is only created when a Param is
            // added to it.
            float first = it.Value[0].obj.timer;

            // 最初のプレイヤー
            score[it.Value[0].value] *= 1.2f;

            for (int i = 1; i < it.Value.Count; i++)
            {
                if (it.Value[i].obj.timer == first)
                {
                    // Entries whose timer exactly equals the smallest also get the bonus, e.g.
                    // timers 10, 10 and 12 reward the first two.
                    score[it.Value[i].value] *= 1.2f;
                }
            }
        }

        // Returned scores are in the same order as the input list.
        return score;
    }
}
