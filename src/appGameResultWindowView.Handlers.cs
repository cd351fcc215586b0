/*
 * Handles the game result screen's button and network callbacks and holds its nested UI helpers.
 * Next buttons and window-closed events choose the next state (rankup, friend or end) through
 * m_State, and IsChangePhaseFriend decides whether a friend phase is shown. Friend requests go out
 * as network elements. Their success and error callbacks remove the loading overlay and re-enable
 * input. m_ApplyTargetFriendId carries the target id from the request to the error window and the
 * later accept call. UIGameResultWindow builds one helper per section found under its root, while
 * UIMultiScoreWindow and UICrystal wrap per-player score parts and reward crystals with their
 * tween groups.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//	-------------------------
//	ゲームリザルト画面
//	-------------------------

public partial class appGameResultWindowView : appUIWindowViewBase
{
	//プレイヤーごとのスコア演出
	private partial class UIMultiScoreWindow
	{
		/// <summary>Tween groups of the window itself, played when the state opens it (the first user group).</summary>
		public enum UIID { WINDOW_IN = 10 }

		/// <summary>
		/// Tween group ids looked up in m_Tweens, which is built from the whole window root; they
		/// follow WINDOW_IN (10) so each part of the score presentation can be played as its own
		/// group.
		/// </summary>
		const int TWEEN_SLIDE_IN = 11;
		const int TWEEN_SLIDE_OUT = 12;
		const int TWEEN_SCORE_TEXT_OPEN = 13;

		const int TWEEN_CRYSTAL_APPEAR = 14;
		const int TWEEN_MULTI_SCORE_BUTTONS_APPEAR = 15;
		const int TWEEN_OPEN_DETAILS = 16;
		const int TWEEN_CLOSE_DETAILS = 17;


		private GameObject m_Root;
		/// <summary>
		/// Starts as an empty array rather than null, so Update and Release can loop over it even
		/// before the constructor fills it.
		/// </summary>
		private UIPlayer[] m_Players = new UIPlayer[0];
		private UIRanking m_Contribute;
		private UIRanking m_Wave;
		private UINoDeath m_NoDeath;
		private UILastAttack m_LastAttack;
		private UILabel m_MsgLabel;
		/// <summary>
		/// Reports whether the details panel is open; it starts closed.
		/// </summary>
		private bool m_IsDetailsOpen = false;
		private NGUITweenList m_Tweens;


		public UIMultiScoreWindow(GameObject root, appTeamPlayer[] players)
		{
			m_Root = root;

			m_Tweens = new NGUITweenList();
			// The tween list is initialized from the root before any child lookups, so every group
			// under the window is registered when the constructor finishes.
			m_Tweens.Initialize(root, true);

			//プレイヤー情報
			List<UIPlayer> uis = new List<UIPlayer>();
			GameObject player = null;
			// Scans the fixed slots Player01 to Player03. A missing slot object is skipped, and a
			// slot with no matching player is hidden. m_Players therefore holds only filled slots
			// in slot order, and its index matches players only when no earlier slot object is
			// missing.
			for(int i = 0; i < 3; i++)
			{
				// ToString("00") pads the slot number, so i = 0 looks for "Player01".
				player = GameObjectUtil.FindChildAll(root, "Player" + (i+1).ToString("00"), true);
				if(player == null) continue;
				
				if(i >= players.Length)
				{
					player.SetActive(false);
					continue;
				}

				uis.Add(new UIPlayer(player, players[i]));
			}
			// Players beyond the third slot get no UI, because the loop stops at three.
			m_Players = uis.ToArray();

			//ボス貢献度ランキング
			player = GameObjectUtil.FindChildAll(root, "ResultCutInBossDamage", true);
			if(player != null)
			{
				m_Contribute = new UIRanking(player);
				// Each cut-in that exists is put into its standby state right away; the wave
				// ranking only gets its title label here.
				m_Contribute.InStandby();
			}

			//wave対戦相手ランキング
			player = GameObjectUtil.FindChildAll(root, "ResultCutInWAVE1", true);
			if(player != null)
			{
				m_Wave = new UIRanking(player);
				m_Wave.SetTitleLabel(GameObjectUtil.FindChildComponentAll<UILabel>(player, "WAVELabel", true));
			}

			//ノーデス情報
			player = GameObjectUtil.FindChildAll(root, "ResultCutInNoDeath", true);
			if(player != null)
			{
				m_NoDeath = new UINoDeath(player);
				m_NoDeath.InStandby();
			}

			//ラストアタック情報
			player = GameObjectUtil.FindChildAll(root, "ResultCutInBossFinished", true);
			if(player != null)
			{
				m_LastAttack = new UILastAttack(player);
				m_LastAttack.InStandby();
			}

			//メッセージテキスト
			GameObject msg = GameObjectUtil.FindChildAll(root, "ScoreText", true);
			if(msg != null)
			{
				// The score text starts at zero scale, so it stays invisible until something
				// scales it up.
				msg.transform.localScale = Vector3.zero;
				m_MsgLabel = GameObjectUtil.FindChildComponentAll<UILabel>(msg, "Label", true);
			}

			// The true argument also collects grids on inactive objects; repositioning happens
			// after player slots were hidden so the layout is built from the final set of active
			// children.
			UIGrid[] grids = root.GetComponentsInChildren<UIGrid>(true);
			for(int i = 0; grids != null && i < grids.Length; i++) grids[i].Reposition();

			StandbyDetails();
		}

		public UIPlayer[] Players { get { return m_Players; } }
		public UIRanking Contribute { get { return m_Contribute; } }
		public UIRanking WaveRanking { get { return m_Wave; } }
		public UINoDeath NoDeath { get { return m_NoDeath; } }
		public UILastAttack LastAttack { get { return m_LastAttack; } }
		public bool IsDetailsOpen { get { return m_IsDetailsOpen; } }
		public NGUITweenList TweenList { get { return m_Tweens; } }


		public void Update()
		{
			// Forwards the per-frame update to each player part. The multi-score window itself
			// keeps no timer.
			for(int i = 0; m_Players != null && i < m_Players.Length; i++) m_Players[i].Update();
		}


		public void Release()
		{
			// Only the player parts are released here; the ranking, no-death and last-attack parts
			// have no release call.
			for(int i = 0; m_Players != null && i < m_Players.Length; i++) m_Players[i].Release();
		}
	} //class UIMultiScoreWindow

	//フレンド情報
	private class FriendData
	{
		public long user_id;			//!< ユーザーID
		public string name = string.Empty;			//!< ユーザー名
	}

	//ウェーブクリア情報
	private class WaveClearInfo
	{
		public int waveIndex;
		/// <summary>
		/// Ranks are stored per player for one wave, in the order they were passed in.
		/// </summary>
		public int[] playerRanks = new int[0];

		public WaveClearInfo( int index, int[] ranks )
		{
			waveIndex = index;
			playerRanks = ranks;
		}
	}

	//フレンド申請フェーズに進むか
	private bool IsChangePhaseFriend()
	{
		// Defaults to RENTAL so the display type is set on every path, including the one that
		// returns false.
		m_FriendDispType = FriendType.RENTAL;

		bool isMulti = appCommon.instance.valueList.GetFieldBool("multi");
		// Multiplayer results always go to the friend phase with the multiplayer list.
		if(isMulti)
		{
			m_FriendDispType = FriendType.MULTI;
			return true;
		}

		if(appTeamManager.localTeam != null)
		{
			appTeamPlayer.Desc desc = appTeamManager.localPlayer.desc;
			if(desc != null && desc.list != null)
			{
				// In solo play the friend phase is shown only when some valid friend entry in the
				// local player's team description has no stored friend data, i.e. the first such
				// entry found returns true.
				for(int i = 0; i < desc.list.Length; i++)
				{
					appTeamPlayer.Desc.Param param = desc.list[i];
					appNetworkElement.DataFriend friend;
					if(param != null && param.isValid && param.isFriend && !appPlayerPrefs.TryGetFriendData(param.friend, out friend))
					{
						m_FriendDispType = FriendType.RENTAL;
						return true;
					}
				}
			}
		}
		return false;
	}
	
	private void OnRewardDetailNextOnCloseWindow( NGUIWindowBase.EventDesc desc )
	{
		// A rank-up is detected by comparing the rank saved before the battle with the current
		// one. For example, 12 before and 13 now goes to "rankup", and the friend or end decision
		// is postponed to the rank-up screen's next button.
		bool isRankUp = appPlayerPrefs.prePlayerRank < appPlayerPrefs.playerData.rank;
		if(isRankUp)
		{
			m_State.RequestState("rankup");
		}
		else
		{
			if( this.IsChangePhaseFriend() ) {
				m_State.RequestState("friend");
			}
			else {
				m_State.RequestState("end");
			}
		}
	}

	//次へボタン
	private bool OnRankUpNext( sysEventController.Message msg){
		PlayButtonSE("btnNext");

		// When a window is returned, the state change waits for its closed event in
		// OnRankUpNextOnCloseWindow; otherwise the same decision is made at once.
		NGUIWindowBase wnd = Window.Disactivate(false);
		if(wnd != null) {
			wnd.AddEvent( NGUIWindowBase.EVENT_CLOSED, new NGUIWindowBase.EventMethod(OnRankUpNextOnCloseWindow) );
		}
		else
		{
			if( this.IsChangePhaseFriend() ) {
				m_State.RequestState("friend");
			}
			else {
				m_State.RequestState("end");
			}
		}
		
		// The sender button is disabled after the state request, so a second press on the same
		// button sends nothing more.
		GameObject obj = (msg != null) ? msg.valueList.GetFieldGameObject("sender") : null;
		UIButton button = (obj != null) ? obj.GetComponent<UIButton>() : null;
		if(button != null) {
			button.isEnabled = false;
		}
	
		return false;
	}
	
	private void OnRankUpNextOnCloseWindow( NGUIWindowBase.EventDesc desc )
	{
		if( this.IsChangePhaseFriend() ) {
			m_State.RequestState("friend");
		}
		else {
			m_State.RequestState("end");
		}
	}

	
	//次へボタン
	private bool OnFriendNext( sysEventController.Message msg){
		PlayButtonSE("btnNext");
		m_State.RequestState("end");
		
		// Unlike OnRankUpNext, this handler reads the sender without checking msg for null.
		GameObject obj = msg.valueList.GetFieldGameObject("sender");
		UIButton button = (obj != null) ? obj.GetComponent<UIButton>() : null;
		if(button != null) {
			button.isEnabled = false;
		}
	
		return false;
	}

	/// <summary>
	/// チュートリアルからのフレンド申請は結果がわかっているのでスキップ
	/// </summary>
	private void OnFirstFriendNext()
	{
		PlayButtonSE("btnNext");
		
		m_State.RequestState("end");
	}
	//申請ボタン処理
	private bool OnFriendRequest( sysEventController.Message msg )
	{
		bool isBuddy = msg.valueList.GetFieldBool("isBuddy");
		int index = msg.valueList.GetFieldInt("index");
		// Buddy requests use m_BuddyData; other requests must carry an index inside m_FriendDatas,
		// and an out-of-range index returns before any sound or button change.
		if(!isBuddy)
		{
			//バディでなければ検索結果リストにあるか
			if(index < 0 || index >= m_FriendDatas.Count) return false;
		}
		
		PlayButtonSE("btnNext");
		
		{
			GameObject obj = msg.valueList.GetFieldGameObject("sender");
			if(obj != null)
			{
				UIButton button = obj.GetComponent<UIButton>();
				// The sender's button is disabled and its label grayed before the request is
				// built, so the visual change happens even if the chosen data turns out to be
				// null.
				if(button != null && button.isEnabled)
				{
					button.isEnabled = false;
				}
				
				UILabel label = obj.GetComponentInChildren<UILabel>();
				if(label != null)
				{
					label.color = Color.gray;
				}
			}
		}

		FriendData data = (isBuddy) ? m_BuddyData : m_FriendDatas[index];
		if(data == null) return false;


		appNetElm_FriendApply.Request req = new appNetElm_FriendApply.Request();
		long targetId = data.user_id;
		// The target id is kept in a field because the error handler looks up the name with it and
		// OnReceivedAccept sends it if the player accepts.
		m_ApplyTargetFriendId = targetId;
		req.target_user_id = targetId;
		appNetElm_FriendApply element = new appNetElm_FriendApply(req);
		if(element != null)
		{
			element.OnSuccess = OnApplySuccess;
			element.OnErrBegin = OnApplyErrorBegin;
			element.OnError = OnApplyError;
			
			appNetwork.instance.RequestAdd( element );
			
			// The loading overlay is created only if none exists. Input stays disabled until a
			// success or error callback re-enables it.
			if(!NGUILoading.HasInstance()) {
				NGUILoading.Create( "connecting", true );
			}
			OnInputDisable();
		}
		return false;

	}
	
	//成功
	private void OnApplySuccess(appNetworkElement elm)
	{
		// On success a single-button confirmation is pushed; no friend data is stored here.
		appCommonWindowView view = new appCommonWindowView( "friendRequest", appCommonWindowView.WindowType.SINGLE, false );
		if(view != null)
		{
			appMessageParam.MessageSet message = appMessageParam.GetMessageSet( appMessageParam.Category.UI, "GameResult", "FriendRequest" );
			if(message != null)
			{
				view.SetTitle(message.GetString("successTitle"));
				view.SetMessage(message.GetString("successMsg"));
			}
			
			appMessageParam.MessageSet sysMessage = appLocalMessageParam.GetMessageSet( appLocalMessageParam.Category.COMMON, "System", "base" );
			if(sysMessage != null)
			{
				view.SetButtonLabel(sysMessage.GetString("ok"), 0);
			}
			
			viewController.Push( view.GetId(), view );
		}
	
		
		// The overlay is removed after the window is pushed, and input is re-enabled last.
		if(NGUILoading.HasInstance()) {
			NGUILoading.Destroy();
		}
				
		
		OnInputEnable();
	}
	//エラー開始
	private void OnApplyErrorBegin()
	{
		// Runs first on failure and only removes the loading overlay; input is re-enabled by
		// OnApplyError.
		if(NGUILoading.HasInstance()) {
			NGUILoading.Destroy();
		}
	}
	//エラー終了
	private void OnApplyError(appNetworkElement elm)
	{
		if(elm != null)
		{
			appNetworkElement.ResponseCommon resCommon = elm.GetResponse<appNetworkElement.ResponseCommon>();
			// FRIEND_ALREADY_RECEIVED means the target has already sent a request to this player,
			// so a yes/no window offers to accept it instead. Other errors show nothing here.
			if( resCommon != null && resCommon.resultStatus == appNetwork.ResultStatus.FRIEND_ALREADY_RECEIVED)
			{
				appCommonWindowView view = new appCommonWindowView( "friendRequest", appCommonWindowView.WindowType.DOUBLE, false );
				if(view != null)
				{
					appMessageParam.MessageSet message = appMessageParam.GetMessageSet( appMessageParam.Category.UI, "Friend", "Search" );
					if(message != null)
					{
						view.SetTitle(message.GetString("isApplyTitle"));
						string msg = message.GetString("isApplyMsg");
						// The "<n>" placeholder is replaced with the target's name only when the
						// id is found in the search results; otherwise the message is shown as is.
						FriendData data = m_FriendDatas.Find( o => o.user_id == m_ApplyTargetFriendId );
						if(data != null)
						{
							msg = msg.Replace("<n>", data.name);
						}
						view.SetMessage(msg);
					}
					
					appMessageParam.MessageSet sysMessage = appLocalMessageParam.GetMessageSet( appLocalMessageParam.Category.COMMON, "System", "base" );
					if(sysMessage != null)
					{
						view.SetButtonLabel(sysMessage.GetString("yes"), 0);
						view.SetButtonLabel(sysMessage.GetString("no"), 1);
					}
					// Only the left (yes) button is wired; choosing no just closes the window.
					view.SetOnDoubleLeft(OnReceivedAccept);
					viewController.Push( view.GetId(), view );
				}
			}
		}
		
		
		// Input is re-enabled for every error, whether or not a window was shown.
		OnInputEnable();
	}
	
	//フレンドアプローチ(初回用)
	private void OnFirstFriendRequest()
	{
		PlayButtonSE("btnNext");
		
		// フレンド申請
		appNetElm_FriendEstablish.Request req = new appNetElm_FriendEstablish.Request();
		// The first friend request establishes a friendship with the player who sent the invite,
		// instead of sending an apply request.
		req.friend_id = appPlayerPrefs.invitePlayerData.id;
		
		appNetElm_FriendEstablish element = new appNetElm_FriendEstablish(req);
		if(element != null)
		{
			element.OnSuccess = OnEstablishSuccessFirstFriend;
			element.OnErrBegin = OnEstablishErrorBeginFirstFriend;
			element.OnError = OnEstablishErrorEndFirstFriend;
			
			appNetwork.instance.RequestAdd( element );
			
			if(!NGUILoading.HasInstance()) {
				NGUILoading.Create( "connecting", true );
			}
			OnInputDisable();
		}
	}
	
	//成功
	private void OnEstablishSuccessFirstFriend(appNetworkElement elm)
	{
		appNetElm_FriendEstablish.Response res = elm.GetResponse<appNetElm_FriendEstablish.Response>();
		if(res != null)
		{
			// The friend list and received request list from the response replace the locally
			// stored ones.
			appPlayerPrefs.SetBuddyFriend(res.friend_list, true);
			appPlayerPrefs.receivedFriendDatas = res.received_friend_request_list;
		}
		
		appCommonWindowView view = new appCommonWindowView( "friendRequest", appCommonWindowView.WindowType.SINGLE, false );
		if(view != null)
		{
			appMessageParam.MessageSet message = appMessageParam.GetMessageSet( appMessageParam.Category.UI, "GameResult", "FriendRequest" );
			if(message != null)
			{
				view.SetTitle(message.GetString("successTitle"));
				view.SetMessage(message.GetString("successMsg"));
			}

			appMessageParam.MessageSet sysMessage = appLocalMessageParam.GetMessageSet( appLocalMessageParam.Category.COMMON, "System", "base" );
			if(sysMessage != null)
			{
				view.SetButtonLabel(sysMessage.GetString("ok"), 0);
			}

			// OKボタンシングルクリック
			view.SetOnSingle(
					()=>
					{
						// Pressing OK sends FRIEND_NEXT, so the flow continues after the player
						// reads the message.
						touchEvent.Send( TouchEvent.FRIEND_NEXT );
					}
				);
			
			viewController.Push( view.GetId(), view );
		}
		

		// ローディング非表示
		if(NGUILoading.HasInstance()) {
			NGUILoading.Destroy();
		}
				
		
		OnInputEnable();
	}

	//エラー開始
	private void OnEstablishErrorBeginFirstFriend()
	{
		if(NGUILoading.HasInstance()) {
			NGUILoading.Destroy();
		}
	}
	
	//エラー終了
	private void OnEstablishErrorEndFirstFriend(appNetworkElement elm)
	{
		bool singleWindow = false;		//結果シーンに戻ってしまうので、false自体なんか不自然
		// The invite player's id is stored so OnReceivedAccept accepts that player's request.
		m_ApplyTargetFriendId = appPlayerPrefs.invitePlayerData.id;
		
		if(elm != null)
		{
			appNetworkElement.ResponseCommon resCommon = elm.GetResponse<appNetworkElement.ResponseCommon>();
			if( resCommon != null && resCommon.resultStatus == appNetwork.ResultStatus.FRIEND_ALREADY_RECEIVED)
			{
				appCommonWindowView view = new appCommonWindowView( "friendRequest", appCommonWindowView.WindowType.SINGLE, false );
				if(view != null)
				{
					appMessageParam.MessageSet message = appMessageParam.GetMessageSet( appMessageParam.Category.UI, "Friend", "Search" );
					if(message != null)
					{
						view.SetTitle(message.GetString("isApplyTitle"));
						string msg = message.GetString("isApplyMsg");
						// m_ApplyTargetFriendId holds the inviting player in the first-friend flow,
						// so this lookup and the accept use that player.
						FriendData data = m_FriendDatas.Find( o => o.user_id == m_ApplyTargetFriendId );
						if(data != null)
						{
							msg = msg.Replace("<n>", data.name);
						}
						view.SetMessage(msg);
					}
						
					appMessageParam.MessageSet sysMessage = appLocalMessageParam.GetMessageSet( appLocalMessageParam.Category.COMMON, "System", "base" );
					if(sysMessage != null)
					{
						view.SetButtonLabel(sysMessage.GetString("ok"), 0);
					}
					// OK here accepts the pending request at once; there is no way to decline in
					// this window.
					view.SetOnSingle(OnReceivedAccept);
				viewController.Push( view.GetId(), view );
				
					singleWindow = true;
				}
			}
		}
		OnInputEnable();
		
		// When no window was pushed, the result screen moves straight to the end state.
		if(!singleWindow)
		{
			this.state.RequestState("end");
		}
	}
	
	private void OnReceivedAccept()
	{
		appNetElm_FriendAccept.Request req = new appNetElm_FriendAccept.Request();
		// Accepts the request from whichever id the last apply or first-friend flow stored.
		req.friend_id = m_ApplyTargetFriendId;
		appNetElm_FriendAccept element = new appNetElm_FriendAccept(req);
		if(element != null)
		{
			element.OnSuccess = (appNetworkElement elm)=>
			{
				appNetElm_FriendAccept.Response res = elm.GetResponse<appNetElm_FriendAccept.Response>();
				if(res != null)
				{
					appPlayerPrefs.SetBuddyFriend(res.friend_list, true);
					appPlayerPrefs.receivedFriendDatas = res.received_friend_request_list;
				}
				
				if(NGUILoading.HasInstance()) {
					NGUILoading.Destroy();
				}
				OnInputEnable();
				
				// A successful accept clears the beginner flag in the stored player data.
				appPlayerPrefs.playerData.is_beginner = false;
			};
			element.OnErrBegin = ()=>
			{
				if(NGUILoading.HasInstance()) {
					NGUILoading.Destroy();
				}				
			};
			// On error only input is re-enabled; the overlay was already removed in OnErrBegin.
			element.OnError = (appNetworkElement elm)=>
			{
				OnInputEnable();
			};
			
			appNetwork.instance.RequestAdd( element );
			
			if(!NGUILoading.HasInstance()) {
				NGUILoading.Create( "connecting", true );
			}
			OnInputDisable();
		}
	}

	void SetPhase( Phase phase )
	{
		m_Phase = phase;
		// Resetting the state timer makes time-based waits in the new phase count from zero.
		m_State.time = 0.0f;
	}

	//背景をホームのものに切り替え
	private void ChangeBGHome()
	{
		if(Camera.main != null)
		{
			CameraPerspectiveEditor editor = Camera.main.GetComponent<CameraPerspectiveEditor>();
			if(editor != null)
			{
				// Zoom grows with the screen scale ratio: a ratio of 1.5 gives 0.05. Ratios below
				// 1.0 would give a negative value, which is clamped to 0.
				float zoom = (UIScreenSizeAdjust.sclRatio - 1.0f) * 0.1f;
				if(zoom < 0.0f) zoom = 0.0f;
				editor.dollyZoom = zoom;
			}
		}

		appGameScene scene = sysSceneManager.instance.current as appGameScene;
		if(scene != null)
		{
			// The game scene's children and the game main view are hidden so only the home
			// background remains visible.
			scene.SetActiveOnChildren(false);
		}

		sysViewLayer layer = viewController.GetLayer("gameMain");
		if(layer != null)
		{
			appGameMainView mainView = layer.GetView("gameMain") as appGameMainView;
			if(mainView != null)
			{
				mainView.SetActive(false);
			}
		}

		sysAssetLoader.RequestInfo info = m_Requests.Get("homeBG");
		if(info != null && info.unityObject != null)
		{
			// The home background is instantiated only when the "homeBG" request has finished
			// loading an object.
			m_HomeBG = UnityEngine.Object.Instantiate(info.unityObject) as GameObject;
		}
	}

	//貢献度から順位を求める
	private int[] GetRankingFromContribute( List<appTeamPlayer> plys, int[] contributePoints )
	{
		// Entries whose player has no battle result, or all entries when there is no battle info,
		// are dropped before ranking.
		List<int> points = new List<int>();
		for(int i = 0; i < contributePoints.Length; i++)
		{
			appGameParam.BattleInfo battleInfo = appCommon.instance.battleInfo;
			if(battleInfo == null) continue;

			appGameParam.BattleInfo.PlayerResult result = battleInfo.GetPlayerResult(plys[i].GetId());
			if(result == null) continue;

			points.Add(contributePoints[i]);
		}
		contributePoints = points.ToArray();

		// Points are sorted in descending order. Each point's rank is its first index in the
		// sorted list plus one, so equal points share a rank. For example, [300, 500, 300] sorts
		// to [500, 300, 300] and gives ranks [2, 1, 2].
		points.Sort( (a, b) => b.CompareTo(a) );

		List<int> ranks = new List<int>();
		for(int i = 0; i < contributePoints.Length; i++)
		{
			int point = contributePoints[i];
			int index = points.FindIndex( o => o == point );
			if(index >= 0 && index < plys.Count)
			{
				ranks.Add(index + 1);
			}
		}
		return ranks.ToArray();
	}

	//ボタンSE
	private void PlayButtonSE( string seName )
	{
		PlayButtonSE(seName, false);
	}

	private void PlayButtonSE( string seName, bool isForce )
	{
		// The sound is throttled: it plays only when the wait has run out, unless forced, and each
		// play restarts the wait.
		if(isForce || CanPlayButtonSE())
		{
			appSoundManager.instance.PlaySE(seName);
			ResetButtonSE();
		}
	}

	private void UpdateTimeButtonSE()
	{
		// The wait only falls while this method is called each frame, and it is clamped at zero.
		m_ButtonSEWaitTime -= sysTimerManager.DeltaTime;
		if(m_ButtonSEWaitTime < 0.0f) m_ButtonSEWaitTime = 0.0f;
	}

	private bool CanPlayButtonSE()
	{
		if(m_ButtonSEWaitTime <= 0.0f) return true;
		return false;
	}

	private void ResetButtonSE()
	{
		m_ButtonSEWaitTime = BUTTON_SE_INTERVAL;
	}

	//ホームへ
	private void PushSceneHome()
	{
		if(appCommon.instance.roundPlay.IsPlay())
		{
			appGameRoundPlayResultView view = viewController.GetCurrentView<appGameRoundPlayResultView>();
			if(view == null)
			{
				viewController.Push("roundPlayResult", new appGameRoundPlayResultView("roundPlayResult"));
			}
		}
		else
		{
			sysSceneManager.instance.current.PushScene("home", true, 4);
		}
	}

	//タイトルへ
	private void PushSceneTitle()
	{
		sysSceneManager.instance.current.PushScene("title", true, 4);
	}

	//演出の速度切り替え
	private bool ChangeAnimationHighSpeed( NGUITweenList tweenList )
	{
		// With no tweens to change, the flag is returned unchanged, so the speed state cannot flip
		// without an effect.
		if(tweenList == null) return m_IsAnimHighSpeed;

		UITweener[] tweens = tweenList.GetTweens();
		if(tweens == null || tweens.Length <= 0) return m_IsAnimHighSpeed;

		m_IsAnimHighSpeed = !m_IsAnimHighSpeed;
		// Halving and later doubling restores the old timing. For example, a 1.0 s duration
		// becomes 0.5 s and then 1.0 s again. Looping and ping-pong tweens are left untouched.
		float rate = m_IsAnimHighSpeed ? 0.5f : 2.0f;

		if(tweens != null && tweens.Length > 0)
		{
			foreach(UITweener t in tweens)
			{
				if(t.style != UITweener.Style.Once) continue;

				t.duration *= rate;
				t.delay *= rate;
			}
		}
		return m_IsAnimHighSpeed;
	}

	//有効なアイテムか
	private bool IsValidItem( appNetworkElement.DataItem item )
	{
		// Item kinds that refer to a server record are valid only with a valid server id; money,
		// coin and friend points need no id; any other type is rejected.
		switch((appCommonParam.ItemType)item.item_type)
		{
		case appCommonParam.ItemType.CHARA:
		case appCommonParam.ItemType.BUILDUP:
		case appCommonParam.ItemType.EVOLUTION:
		case appCommonParam.ItemType.QUEST_TICKET:
			return appNetworkUtil.IsValidServerId(item.item_id);
		case appCommonParam.ItemType.MONEY:
		case appCommonParam.ItemType.COIN:
		case appCommonParam.ItemType.FRIEND_POINT:
			return true;
		default:
			return false;
		}
	}

	private class UIGameResultWindow
	{

		public UIGameResultWindow( GameObject root, InitParams param )
		{
			//マルチでスコア関連演出がある
			GameObject child = null;
			// Each section is built only if its child object exists, so every accessor below may
			// return null and callers must check.
			child = GameObjectUtil.FindChildAll( root, "ResultMultiScore", true );
			if(child != null) {
				m_MultiScore = new UIMultiScoreWindow(child, param.players);
			}

			//スコア欄
			child = GameObjectUtil.FindChildAll( root, "ResultScore", true );
			if(child != null) {
				m_Score = new UIScoreWindow(child, param);
			}

			//報酬キラキラ演出
			child = GameObjectUtil.FindChildAll( root, "ResultRewardShine", true );
			if(child != null) {
				m_RewardShine = new UIRewardShineWindow(child);
			}

			//報酬表示(敵育成素材 等)
			child = GameObjectUtil.FindChildAll( root, "ResultRewardDetail", true );
			if(child != null) {
				m_RewardDetail = new UIRewardDetailWindow(child, param);
			}

			//ランクアップ演出
			child = GameObjectUtil.FindChildAll( root, "ResultRankUp", true );
			if(child != null) {
				m_Rankup = new UIRankupWindow(child);
			}

			//フレンド申請
			child = GameObjectUtil.FindChildAll( root, "FriendRequest", true );
			if(child != null) {
				m_Friend = new UIFriendWindow(child);
			}
			
			// Mission text, experience and gold are set after all sections are built, and only
			// when the reward detail section exists.
			if(m_RewardDetail != null) {
				m_RewardDetail.SetMission(param.mission);
				m_RewardDetail.SetExp(param.exp);
				m_RewardDetail.SetGold(param.gold);
			}

		}
		
		public const int TWEEN_OPENED = 3;

		private UIMultiScoreWindow m_MultiScore;
		private UIScoreWindow m_Score;
		private UIRewardShineWindow m_RewardShine;
		private UIRewardDetailWindow m_RewardDetail;
		private UIRankupWindow m_Rankup;
		private UIFriendWindow m_Friend;

		public UIMultiScoreWindow MultiScoreWindow { get { return m_MultiScore; } }
		public UIScoreWindow ScoreWindow { get { return m_Score; } }
		public UIRewardShineWindow RewardShineWindow { get { return m_RewardShine; } }
		public UIRewardDetailWindow RewardDetailWindow { get { return m_RewardDetail; } }
		public UIRankupWindow RankupWindow { get { return m_Rankup; } }
		public UIFriendWindow FriendWindow { get { return m_Friend; } }


		/// <summary>
		/// Only the reward detail section receives the high-speed flag; the score and rank-up
		/// sections are not updated here.
		/// </summary>
		public void Update(bool isAnimHighSpeed)
		{
			if(m_MultiScore != null) {
				m_MultiScore.Update();
			}
			
			if(m_RewardShine != null)
				m_RewardShine.Update();

			if(m_RewardDetail != null)
				m_RewardDetail.Update(isAnimHighSpeed);

			if(m_Friend != null)
				m_Friend.Update();
		}

		/// <summary>
		/// The score, reward shine and rank-up sections have no release call here.
		/// </summary>
		public void Release()
		{
			if(m_MultiScore != null) {
				m_MultiScore.Release();
			}

			if(m_RewardDetail != null)
				m_RewardDetail.Release();

			if(m_Friend != null)
				m_Friend.Release();
		}

		//表示データ群
		public class InitParams
		{
			public class Reward
			{
				public int id = 0;
				public RewardType rewardType = RewardType.INIT;
				public int rarity;
				/// <summary>
				/// Value defaults to -1 and count to 1, so an unfilled reward reads as a single
				/// item with no value.
				/// </summary>
				public int value = -1;
				public int cnt = 1;
				public DropType dropType;
			}

			public class EvolutionItem
			{
				public int id = 0;
				public int num = 0;
			}
			
			//結果文字列
		 	public string mission = string.Empty;
			public bool isMulti = false;
			public bool isHost = false;
			public bool isBonus = false;
			public bool isContinue = false;
			
			public int exp = 0;
			public int gold = 0;
			
			//討伐タイム[sec]
			public float clearTime = 0.0f;
			
			public float speedClearTime = 0.0f;
			
			public appCommonParam.SpeedClearRank speedClearRank;
			
			//クリアプレイヤー情報
			public appTeamPlayer[] players = new appTeamPlayer[0];
			
			//リザルトシーンに渡す報酬呼び分け
			public Reward normal = null; //通常
			public Reward noContinue = null;//続けるがなかったとき
			public Reward speedClear = null; //高速クリア報酬
			//リザルト報酬、はじめのクリア情報、続くクリア
			public Reward[] rewards = new Reward[0];
			
			public EvolutionItem[] evolutions = new EvolutionItem[0];
			
			//ガチャシーン情報
			public appNetworkElement.DataShineResultObject shineResult = new appNetworkElement.DataShineResultObject();
			
		}
		
		//報酬タイプ
		public enum RewardType
		{
			INIT = 0, //初期化
			CHARA, //キャラ
			ITEM, //アイテム
			COIN, //コイン
		}
	} //class UIGameResultWindow
	
	private class UICrystal
	{
		/// <summary>
		/// A null root leaves every field unset. Each method below checks for this, so such a
		/// crystal does nothing, and its rarity stays at the field default of 1.
		/// </summary>
		public UICrystal(GameObject in_root, int in_rarity = 0)
		{
			if( in_root == null ) {
				return;
			}

			root = in_root;
			rarity = in_rarity;
			
			sprite = GameObjectUtil.FindChildComponentAll<UISprite>(root, "Sprite", true);

			//クリスタルのtween情報
			tweens = new NGUITweenList();
			tweens.Initialize(root, true);

			//クリスタルが割れたら(サウンドと)
			if( sprite != null ) {
				TweenScale tScale = sprite.GetComponent<TweenScale>();
				if( tScale != null) {
					// The crystal open sound plays when the sprite's scale tween finishes.
					EventDelegate ed = new EventDelegate( delegate() {
																appSoundManager.instance.PlaySE("crystalOpen");
					});
					tScale.SetOnFinished(ed);
				}
			}

			// Applying the rarity at the end sets the sprite name from it once the sprite is
			// found.
			SetRarity(rarity);
		}

		public GameObject Root { get { return root; } }
		public int Rarity { get { return rarity; } }
		public Vector3 Position
		{
			set { if( root != null ) root.transform.position = value; }
			get { return ( root != null ) ? root.transform.position : Vector3.zero; }
		}

		public void Activate()
		{
			if( root != null ) {
				root.SetActive( true );
			}
		}
		public void Deactivate()
		{
			if( root != null ) {
				root.SetActive( false );
			}
		}

		public void PlayTween( int tweenGroup )
		{
			if( tweens != null ) {
				NGUITweenList.Group group = tweens.GetGroup( tweenGroup );
				if( group != null ) {
					// Both arguments are passed as true when playing the whole group stored under
					// the given id; an unknown id does nothing.
					group.Play( true, true );
				}
			}
		}
		public void EndTween( int tweenGroup )
		{
			if( tweens != null ) {
				NGUITweenList.Group group = tweens.GetGroup( tweenGroup );
				if( group != null ) {
					foreach ( UITweener t in group.tweens ) {
						// Sampling at factor 1 and disabling each tween jumps the group straight
						// to its end state, which skips the rest of the animation.
						t.Sample( 1.0f, true );
						t.enabled = false;
					}
				}
			}
		}

		public void SetRarity( int in_rarity )
		{
			if( sprite != null ) sprite.spriteName = appUIUtil.GetCrystalSpriteName( in_rarity );
			rarity = in_rarity;
		}
		public float GetFilledRate()
		{
			// Returns the sprite's fill amount in the 0 to 1 range, or 0 when there is no sprite.
			return ( sprite != null ) ? sprite.fillAmount : 0.0f; 
		}

		public bool IsPlayingTween( int tweenGroup )
		{
			if( tweens == null ) return false;

			NGUITweenList.Group group = tweens.GetGroup( tweenGroup );
			if( group != null ) {
				// A group counts as playing while it is enabled; a missing list or group reports
				// false.
				return group.IsEnable();
			}
			return false;
		}

		private GameObject root;
		private UISprite sprite;

		private NGUITweenList tweens;

		private int rarity = 1;
	}

}
