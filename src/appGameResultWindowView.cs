/*
 * Builds and runs the result screen shown after a battle. The constructor chooses a window variant
 * from three inputs: the team roster, the "multi" flag and the round-play skip setting.
 * ActivateWindow then opens that variant by using m_Type as an index into WINDOW_KEYS. Initialize
 * binds touch events to handlers and registers the states multiScore, score, rewardDetail, rankup,
 * friend and end. UISetup reads bonus data from appPlayerPrefs and battle info into an InitParams,
 * turning server items into Reward entries through ConvReward, and builds the UI from it;
 * SetupFriendWindow then fills the teammate and helper slots. Update drives the UI every frame,
 * and Release tears down what UISetup created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class appGameResultWindowView : appUIWindowViewBase
{
    private readonly static string PREFAB_NAME;

    private readonly static string PREFAB_HOMEBG;

    /// <summary>
    /// ActivateWindow uses (int)m_Type as the index into this array, so the order of these keys
    /// must match the WindowType values.
    /// </summary>
    private readonly static string[] WINDOW_KEYS;

    /// <summary>
    /// Tween group ids on the shared window background. ActivateWindow plays BACKGROUND_OPEN when a
    /// window is activated.
    /// </summary>
    private const int BACKGROUND_OPEN = 11; 
    private const int BACKGROUND_CLOSE = 12; 

    private const int RANKUP_RANK = 3; 
    private const int RANKUP_STAMINA = 4; 
    private const int RANKUP_FRIEND = 5;
    private const int RANKUP_LOOP = 10;

    private const int TWEEN_WINDOW_OPEN = 110; 
    private const int TWEEN_WINDOW_CLOSE = 111; 



    private const float ANIM_HIGH_SPEED_RATE = 2f;


    /// <summary>
    /// Created in UISetup, updated every frame in Update, and released and nulled in Release.
    /// </summary>
    private appGameResultWindowView.UIGameResultWindow m_UI;

    /// <summary>
    /// Starts as MAX. The constructor always replaces it with MULTI_SCORE, SCORE or SKIP.
    /// </summary>
    private appGameResultWindowView.WindowType m_Type = appGameResultWindowView.WindowType.MAX;
    private int[] RANK_BONUS = new int[]
    {
        1,
        2,
        4
    };
    /// <summary>
    /// Holds every team player at construction, including players with no battle result.
    /// m_ValidPlayers is the subset that has a result in battleInfo.
    /// </summary>
    private System.Collections.Generic.List<appTeamPlayer> m_StaringPlayers = new System.Collections.Generic.List<appTeamPlayer>();
    private System.Collections.Generic.List<appTeamPlayer> m_ValidPlayers = new System.Collections.Generic.List<appTeamPlayer>();
    protected appGameResultWindowView.FriendType m_FriendDispType = appGameResultWindowView.FriendType.RENTAL;
    private const float BUTTON_SE_INTERVAL = 0.5f;
    private const int TWEEN_PLAYER_LIGHT = 10;
    private const int TWEEN_SCORE_TEXT = 11;
    private	const int TWEEN_BONUS_TEXT_IN = 12;
    private	const int TWEEN_BONUS_TEXT_OUT = 13;
    private appGameResultWindowView.Phase m_Phase;
    /// <summary>
    /// Stays at 1 unless UISetup finds more than one valid player and calls SetupContribute.
    /// UISetup copies it onto every contribute reward as its value.
    /// </summary>
    private int m_OwnRank = 1;
    private System.Collections.Generic.List<appGameResultWindowView.WaveClearInfo> m_WaveRankList = new System.Collections.Generic.List<appGameResultWindowView.WaveClearInfo>();
    private int m_WaveBonusIndex;
    private appGameResultWindowView.UIItem m_CurrentItem;
    private int m_DirRareItemId;
    private static readonly string[] RANK_SPRITE;
    /// <summary>
    /// Index of the local player within the starting roster. It stays 0 when no player is local.
    /// </summary>
    private int m_OwnIndex;
    private int[] m_BossScores = new int[0];
    private UITweener[] m_TopTweens = new UITweener[0];
    /// <summary>
    /// Filled from the server bonus in UISetup. SetupFriendWindow searches it by friend user id to
    /// pick the gauge state and the next bonus item for each teammate.
    /// </summary>
    private System.Collections.Generic.List<appNetworkElement.DataGotBonusKizuna> m_KizunaRewards = new System.Collections.Generic.List<appNetworkElement.DataGotBonusKizuna>();
    private System.Collections.Generic.List<appNetworkElement.DataItem> m_StageCompletes = new System.Collections.Generic.List<appNetworkElement.DataItem>();
    /// <summary>
    /// Stays -1 until UISetup reads the last attacker from battleInfo.
    /// </summary>
    private int m_LastAttacker = -1;
    private System.Collections.Generic.List<appNetworkElement.DataItem> m_Achievements = new System.Collections.Generic.List<appNetworkElement.DataItem>();
    private float m_FireWorksIntv;
    private int m_ContributeMax;
    private UnityEngine.GameObject m_FireWorksPivots;
    private UnityEngine.GameObject m_HomeBG;
    /// <summary>
    /// Set to true when any reward is a character that appPlayerPrefs reports as a first-time get.
    /// </summary>
    private bool m_IsUserHomeBG = false;
    private bool m_IsReceivedMaintenance = false;
    private bool m_IsAnimHighSpeed;
    /// <summary>
    /// Id and name of the helper (buddy). SetupFriendWindow sets it only when the helper has a
    /// valid server id.
    /// </summary>
    private appGameResultWindowView.FriendData m_BuddyData;
    /// <summary>
    /// One entry for each multiplayer teammate slot that SetupFriendWindow fills, whether or not
    /// that teammate is already a friend.
    /// </summary>
    private System.Collections.Generic.List<appGameResultWindowView.FriendData> m_FriendDatas = new System.Collections.Generic.List<appGameResultWindowView.FriendData>();
    private float m_LastOpenTime;
    private System.Collections.Generic.List<sysEffect> m_Effects = new System.Collections.Generic.List<sysEffect>();
    /// <summary>
    /// Starts equal to BUTTON_SE_INTERVAL.
    /// </summary>
    private float m_ButtonSEWaitTime = 0.5f;
    private int m_CurrentIndex;
    private long m_ApplyTargetFriendId;
    private bool m_IsSkip;

    /// <summary>
    /// Resolves the roster and the window type at construction, so appCommon.instance and its
    /// battleInfo must already exist. If appTeamManager.instance is null, the roster is empty and
    /// there are no valid players, so the type can only be SCORE or SKIP.
    /// </summary>
    public appGameResultWindowView(string id) : base(id)
	{
        this.m_StaringPlayers = ((appTeamManager.instance != null) ? appTeamManager.instance.GetPlayerList() : new System.Collections.Generic.List<appTeamPlayer>());
        {
            appGameParam.BattleInfo battleInfo = appCommon.instance.battleInfo;
            // A player counts as valid only when battleInfo has a result for that player's id.
            // Players who left before a result was recorded are excluded here.
            this.m_ValidPlayers = this.m_StaringPlayers.FindAll((appTeamPlayer o) => battleInfo.GetPlayerResult(o.GetId()) != null);
        }
        // Example: the multi flag is true and three players have results, so the type is
        // MULTI_SCORE. The multi flag is true but only one player has a result, so the type falls
        // back to SCORE.
        this.m_Type = ((appCommon.instance.valueList.GetFieldBool("multi") && this.m_ValidPlayers.Count >= 2) ? appGameResultWindowView.WindowType.MULTI_SCORE : appGameResultWindowView.WindowType.SCORE);
        appGameParam.RoundPlay roundPlay = appCommon.instance.roundPlay;
        this.m_IsSkip = false;
        if (roundPlay != null)
        {
            // Skip applies only while a round is playing and that round asks for result skip. When
            // it applies, it overrides either score type chosen above.
            this.m_IsSkip = (roundPlay.IsPlay() && roundPlay.IsResultSkip());
            if (this.m_IsSkip)
            {
                this.m_Type = appGameResultWindowView.WindowType.SKIP;
            }
        }
    }
    /// <summary>
    /// Fills the static strings. RANK_SPRITE holds three sprite names, one for each of the first
    /// three places.
    /// </summary>
    static appGameResultWindowView()
    {
        appGameResultWindowView.RANK_SPRITE = new string[]
        {
            "Result_first_player",
            "Result_second_player",
            "Result_third_player"
        };
        appGameResultWindowView.PREFAB_NAME = "Prefabs/UI/Result/Panel_ResultWindow.prefab";
        appGameResultWindowView.PREFAB_HOMEBG = "Prefabs/UI/Result/HomeBGforInGame.prefab";
        appGameResultWindowView.WINDOW_KEYS = new string[]
        {
            "MultiScore",
            "Score",
            "RewardDetail",
            "RankUp",
            "FriendRequest",
            "Skip"
        };
    }
    /// <summary>
    /// Activates the window whose key matches m_Type. If activation returns a window, it plays the
    /// background's BACKGROUND_OPEN tween group and resets tween group 3 of the new window. The
    /// result BGM starts even when activation returned null.
    /// </summary>
    protected override NGUIWindowBase ActivateWindow()
	{
		NGUIWindowBase nGUIWindowBase = Window.Activate(appGameResultWindowView.WINDOW_KEYS[(int)this.m_Type]);
		if (nGUIWindowBase != null)
		{
			NGUITweenList.Group group = Window.background.tweenList.GetGroup(BACKGROUND_OPEN);
			if (group != null)
			{
				group.Play(true, true);
			}
			group = nGUIWindowBase.tweenList.GetGroup(3);
			if (group != null)
			{
				group.Reset();
			}
		}
        appSoundManager.instance.PlayBGMCancelFade("result");

        return nGUIWindowBase;
	}
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
        // The touch event table is sized to TouchEvent.MAX before any handler is bound. Each
        // SetProcess call maps one TouchEvent value to its On* handler.
        this.touchEvent.Initialize((int)TouchEvent.MAX);
        this.touchEvent.SetProcess(0, appGameResultWindowView.TouchEvent.MULTI_SCORE_NEXT, new sysEventController.EventProcess(this.OnMultiScoreNext));
        this.touchEvent.SetProcess(0, appGameResultWindowView.TouchEvent.SHOW_SOCRE_DETAILS, new sysEventController.EventProcess(this.OnScoreDetails));
        this.touchEvent.SetProcess(0, appGameResultWindowView.TouchEvent.SCORE_NEXT, new sysEventController.EventProcess(this.OnScoreNext));
        this.touchEvent.SetProcess(0, appGameResultWindowView.TouchEvent.CHALLENGE_SHINE, new sysEventController.EventProcess(this.OnChallengeShine));
        this.touchEvent.SetProcess(0, appGameResultWindowView.TouchEvent.REWARD_SHINE_NEXT, new sysEventController.EventProcess(this.OnRewardShineNext));
        this.touchEvent.SetProcess(0, appGameResultWindowView.TouchEvent.REWARD_DETAIL_NEXT, new sysEventController.EventProcess(this.OnRewardDetailNext));
        this.touchEvent.SetProcess(0, appGameResultWindowView.TouchEvent.RANK_UP_NEXT, new sysEventController.EventProcess(this.OnRankUpNext));
        this.touchEvent.SetProcess(0, appGameResultWindowView.TouchEvent.FRIEND_NEXT, new sysEventController.EventProcess(this.OnFriendNext));
        this.touchEvent.SetProcess(0, appGameResultWindowView.TouchEvent.FRIEND_REQUEST, new sysEventController.EventProcess(this.OnFriendRequest));
        // Each state gets begin, main and end methods and is referred to by the string name given
        // here. The "end" state has no end method.
        this.m_State.AddState("multiScore", new sysStateMachine.StateMethod(this.StateMultiScore_Begin), new sysStateMachine.StateMethod(this.StateMultiScore_Main), new sysStateMachine.StateMethod(this.StateMultiScore_End));
        this.m_State.AddState("score", new sysStateMachine.StateMethod(this.StateScore_Begin), new sysStateMachine.StateMethod(this.StateScore_Main), new sysStateMachine.StateMethod(this.StateScore_End));
        this.m_State.AddState("rewardDetail", new sysStateMachine.StateMethod(this.StateRewardDetail_Begin), new sysStateMachine.StateMethod(this.StateRewardDetail_Main), new sysStateMachine.StateMethod(this.StateRewardDetail_End));
        this.m_State.AddState("rankup", new sysStateMachine.StateMethod(this.StateRankUp_Begin), new sysStateMachine.StateMethod(this.StateRankUp_Main), new sysStateMachine.StateMethod(this.StateRankUp_End));
        this.m_State.AddState("friend", new sysStateMachine.StateMethod(this.StateFriend_Begin), new sysStateMachine.StateMethod(this.StateFriend_Main), new sysStateMachine.StateMethod(this.StateFriend_End));
        this.m_State.AddState("end", new sysStateMachine.StateMethod(this.StateEnd_Begin), new sysStateMachine.StateMethod(this.StateEnd_Main), null);
    }

    public override void Update()
    {
        base.Update();
        if (this.m_UI != null)
        {
            // Passes the high-speed flag every frame so the UI window can adjust its animation
            // speed. UpdateTimeButtonSE runs even when the UI has not been built yet.
            this.m_UI.Update(this.m_IsAnimHighSpeed);
        }
        this.UpdateTimeButtonSE();
    }
    public override void Release()
    {
        // References are nulled after release, so a second call skips the UI and the button
        // container.
        base.Release();
        if (this.m_UI != null)
        {
            this.m_UI.Release();
            this.m_UI = null;
        }
        if (this.m_BtnContainer != null)
        {
            this.m_BtnContainer.Release();
            this.m_BtnContainer = null;
        }
        if (this.m_HomeBG != null)
        {
            // DestroyImmediate removes the home background object before Release returns, ahead of
            // the atlas unloads that follow.
            UnityEngine.Object.DestroyImmediate(m_HomeBG);
        }
        appUIAtlasContainer.instance.Unload("Atlas_Result");
        appUIAtlasContainer.instance.Unload("atlas_charactericondivision");
    }
    /// <summary>
    /// Needs m_BtnContainer to be set already, because the UI window and the top tweens are taken
    /// from its RootObject. The reward list is built in this order: normal, speed clear, no
    /// continue, host, luck bonus, contribute, crystal, then drops.
    /// </summary>
    private void UISetup()
    {
        appNetworkElement.DataGotBonus dataGotBonus = appPlayerPrefs.gotBonus;
        // A null roster becomes an empty list, so the per-player loops below run zero times.
        System.Collections.Generic.List<appTeamPlayer> playerList = (this.m_StaringPlayers != null) ? this.m_StaringPlayers : new System.Collections.Generic.List<appTeamPlayer>();
        // Contribution ranking only makes sense with at least two players who have results.
        // Otherwise m_OwnRank keeps its current value.
        if (this.m_ValidPlayers.Count > 1)
        {
            this.m_OwnRank = this.SetupContribute(playerList);
        }
        appGameResultWindowView.UIGameResultWindow.InitParams initParams = new appGameResultWindowView.UIGameResultWindow.InitParams();
        initParams.isMulti = appCommon.instance.battleInfo.isMultiPlay;
        initParams.isHost = appCommon.instance.battleInfo.isHostPlayer;
        // The mission name stays empty, and the speed, bonus and continue fields keep their
        // defaults, when there is no quest data.
        initParams.mission = string.Empty;
        appStageParam.QuestData questData = appCommon.instance.battleInfo.questData;
        if (questData != null)
        {
            initParams.mission = questData.GetName();
            initParams.speedClearTime = questData.GetSpeedClearTimeA();
            initParams.speedClearRank = appPlayerPrefs.clearRank;
            initParams.isBonus = questData.IsBonus();
            // isContinue is true when at least one continue was used in this battle.
            initParams.isContinue = (appCommon.instance.battleInfo.continueNum > 0);
        }
        System.Collections.Generic.List<appGameResultWindowView.UIGameResultWindow.InitParams.EvolutionItem> list = new System.Collections.Generic.List<appGameResultWindowView.UIGameResultWindow.InitParams.EvolutionItem>();
        System.Collections.Generic.List<appGameResultWindowView.UIGameResultWindow.InitParams.Reward> rewards = new System.Collections.Generic.List<appGameResultWindowView.UIGameResultWindow.InitParams.Reward>();
        // These four single-item rewards are kept in locals because normal, noContinue and
        // speedClear are also passed to the UI separately, not only inside rewards.
        appGameResultWindowView.UIGameResultWindow.InitParams.Reward reward = null;
        appGameResultWindowView.UIGameResultWindow.InitParams.Reward noContinueReward = null;
        appGameResultWindowView.UIGameResultWindow.InitParams.Reward speedClearReward = null;
        appGameResultWindowView.UIGameResultWindow.InitParams.Reward hostReward = null;
        // Each single-item bucket is validated first and gets its DropType only when ConvReward
        // returns an entry.
        if (this.IsValidItem(dataGotBonus.normal))
        {
            reward = this.ConvReward(dataGotBonus.normal);
            if (reward != null)
            {
                reward.dropType = appGameResultWindowView.DropType.NORMAL_CLEAR;
                rewards.Add(reward);
            }
        }
        if (this.IsValidItem(dataGotBonus.speed_clear))
        {
            speedClearReward = this.ConvReward(dataGotBonus.speed_clear);
            if (speedClearReward != null)
            {
                speedClearReward.dropType = appGameResultWindowView.DropType.SPEED_CLEAR;
                rewards.Add(speedClearReward);
            }
        }
        if (this.IsValidItem(dataGotBonus.no_continue))
        {
            noContinueReward = this.ConvReward(dataGotBonus.no_continue);
            if (noContinueReward != null)
            {
                noContinueReward.dropType = appGameResultWindowView.DropType.NO_CONTINUE;
                rewards.Add(noContinueReward);
            }
        }
        if (this.IsValidItem(dataGotBonus.host))
        {
            hostReward = this.ConvReward(dataGotBonus.host);
            if (hostReward != null)
            {
                hostReward.dropType = appGameResultWindowView.DropType.HOST;
                rewards.Add(hostReward);
            }
        }
        // Each luck bonus entry belongs to one user and may carry several items. Each item becomes
        // a separate LUCK_BONUS reward.
        if (dataGotBonus.luck_crystal != null)
        {
            appNetworkElement.DataItem[] array = null;
            appNetworkElement.DataLuckBonus[] luck_crystal = dataGotBonus.luck_crystal;
            for (int i = 0; i < luck_crystal.Length; i++)
            {
                appNetworkElement.DataLuckBonus dataLuckBonus = luck_crystal[i];
                array = dataLuckBonus.items;
                for (int j = 0; array != null && j < array.Length; j++)
                {
                    appGameResultWindowView.UIGameResultWindow.InitParams.Reward luckReward = this.ConvReward(array[j]);
                    if (luckReward != null)
                    {
                        luckReward.dropType = appGameResultWindowView.DropType.LUCK_BONUS;
                        // Stores the 1-based position of the bonus owner in the roster. Example:
                        // an owner at index 2 gives value 3. An owner not in the roster makes
                        // FindIndex return -1, so value is 0.
                        luckReward.value = this.m_StaringPlayers.FindIndex((appTeamPlayer o) => o.GetUserId() == dataLuckBonus.user_id) + 1;
                        rewards.Add(luckReward);
                    }
                }
            }
        }
        appNetworkElement.DataItem[] bonusItems = dataGotBonus.contribute;
        for (int k = 0; bonusItems != null && k < bonusItems.Length; k++)
        {
            appGameResultWindowView.UIGameResultWindow.InitParams.Reward contributeReward = this.ConvReward(bonusItems[k]);
            if (contributeReward != null)
            {
                contributeReward.dropType = appGameResultWindowView.DropType.CONTRIBUTE;
                // Every contribute reward carries the local player's contribution rank, for
                // example 2 when SetupContribute placed the player second.
                contributeReward.value = this.m_OwnRank;
                rewards.Add(contributeReward);
            }
        }
        bonusItems = dataGotBonus.crystal;
        for (int l = 0; bonusItems != null && l < bonusItems.Length; l++)
        {
            appGameResultWindowView.UIGameResultWindow.InitParams.Reward crystalReward = this.ConvReward(bonusItems[l]);
            if (crystalReward != null)
            {
                crystalReward.dropType = appGameResultWindowView.DropType.OTHER;
                rewards.Add(crystalReward);
            }
        }

        // Kizuna and stage-complete bonuses are not shown as rewards. They are kept on fields, and
        // SetupFriendWindow reads m_KizunaRewards.
        if (dataGotBonus.kizuna != null && dataGotBonus.kizuna.Length > 0)
        {
            m_KizunaRewards.AddRange(dataGotBonus.kizuna);
        }

        if (dataGotBonus.stage_complete != null)
        {
            m_StageCompletes.AddRange(dataGotBonus.stage_complete);
        }

        bonusItems = dataGotBonus.drop;
        for (int m = 0; bonusItems != null && m < bonusItems.Length; m++)
        {
            appNetworkElement.DataItem dataItem = bonusItems[m];
            // Drops are filtered: invalid items and items of type 2 are skipped. Items of type 6
            // are merged into the evolution list. Every other drop goes into rewards.
            if (!this.IsValidItem(dataItem))
            {
                continue;
            }
            if (dataItem.item_type == 2)
            {
                continue;
            }
            appGameResultWindowView.UIGameResultWindow.InitParams.Reward dropReward = this.ConvReward(dataItem);
            switch (dataItem.item_type)
            {
                case 6:
                {
                    // Evolution drops are merged by item id with their counts summed. Example: two
                    // drops of id 500 with cnt 1 and cnt 2 give one EvolutionItem with num 3.
                    appGameResultWindowView.UIGameResultWindow.InitParams.EvolutionItem evolutionItem = list.Find((appGameResultWindowView.UIGameResultWindow.InitParams.EvolutionItem o) => o.id == dataItem.item_id);
                    if (evolutionItem != null)
                    {
                        evolutionItem.num += dataItem.cnt;
                    }
                    else
                    {
                        evolutionItem = new appGameResultWindowView.UIGameResultWindow.InitParams.EvolutionItem();
                        evolutionItem.id = dataItem.item_id;
                        evolutionItem.num = dataItem.cnt;
                        list.Add(evolutionItem);
                    }
                    break;
                }
                default:
                {
                    rewards.Add(dropReward);
                    break;
                }
            }
        }
        initParams.normal = reward;
        initParams.noContinue = noContinueReward;
        initParams.speedClear = speedClearReward;
        initParams.rewards = rewards.ToArray();
        initParams.evolutions = list.ToArray();
        initParams.clearTime = appPlayerPrefs.clearTime;
        initParams.shineResult = appPlayerPrefs.shineResult;
        initParams.exp = appPlayerPrefs.questExp;
        int coinReg = appCommon.instance.battleInfo.coinReg;
        int crownAbilityValue = appPlayerPrefs.GetCrownAbilityValue(appCrownParam.AbilityType.GOLD_BONUS);
        // The gold-bonus crown ability is a percentage added on top and rounded up. Example:
        // coinReg 1000 and ability 15 give 1000 + ceil(150) = 1150. Example: coinReg 99 and
        // ability 10 give 99 + ceil(9.9) = 109.
        coinReg += Mathf.CeilToInt((float)coinReg * ((float)crownAbilityValue * 0.01f));
        initParams.gold = coinReg;
        initParams.players = playerList.ToArray();
        // If several entries are marked local, the last one wins. If none is, m_OwnIndex keeps its
        // value.
        for (int n = 0; n < playerList.Count; n++)
        {
            if (playerList[n].isLocal)
            {
                this.m_OwnIndex = n;
            }
        }
		// One first-time character is enough, so the loop stops at the first match.
		foreach (appGameResultWindowView.UIGameResultWindow.InitParams.Reward current in rewards)
		{
			if (current.rewardType == appGameResultWindowView.UIGameResultWindow.RewardType.CHARA && appPlayerPrefs.IsFirstGet(current.id))
			{
				this.m_IsUserHomeBG = true;
				break;
			}
		}
        if (appPlayerPrefs.buddyPoints != null && appPlayerPrefs.buddyPoints.Length > 0)
        {
            // Tells other code to call the friend API when this battle produced buddy points.
            appPlayerPrefs.callFriendApi = true;
        }
        appGameParam.BattleInfo battleInfo = appCommon.instance.battleInfo;
        this.m_UI = new appGameResultWindowView.UIGameResultWindow(this.m_BtnContainer.RootObject, initParams);
        // This block keys on the "multi" flag, not on the valid-player count. The Players array is
        // indexed in parallel with playerList, so it needs at least as many slots as the roster
        // has players.
        if (appCommon.instance.valueList.GetFieldBool("multi"))
        {
            appGameResultWindowView.UIMultiScoreWindow.UIPlayer[] players = this.m_UI.MultiScoreWindow.Players;
            for (int num = 0; num < playerList.Count; num++)
            {
                // Slots for roster players without a battle result are hidden rather than removed,
                // so slot positions still line up with roster positions.
                if (battleInfo.GetPlayerResult(playerList[num].GetId()) == null)
                {
                    players[num].SetActive(false);
                }
                else
                {
                    appUICharaDataIcon charaDataIcon = players[num].CharaDataIcon;
                    appUICharaIcon appUICharaIcon = (charaDataIcon != null) ? charaDataIcon.charaIcon : null;
                    if (appUICharaIcon != null)
                    {
                        // Binds the icon to its child objects by name. The last name is empty.
                        appUICharaIcon.SetIconObjects("Chara", "UnitIconBG", "Attribute", "Weapon", "LightBG", "Frame", "FrameRainbow", string.Empty);
                    }
                    if (charaDataIcon != null)
                    {
                        charaDataIcon.SetLevelLabel("LvLabel");
                        charaDataIcon.SetLvMaxObject("Max");
                        charaDataIcon.SetLvMaxWithTas("MaxRainbow");
                    }
                    appTeamPlayer.Member leaderMember = playerList[num].GetLeaderMember();
                    appCharaElement appCharaElement = (leaderMember != null) ? leaderMember.GetElement() : null;
                    if (appCharaElement != null)
                    {
                        int charaParamId;
                        // The element id is a string. When it does not parse as an int, the icon
                        // keeps its previous character, but the level is still set.
                        if (int.TryParse(appCharaElement.GetId(), out charaParamId))
                        {
                            charaDataIcon.SetCharaParamId(charaParamId, true);
                        }
                        charaDataIcon.SetLevel(appCharaElement.GetLevel());
                    }
                }
            }
        }
        // The raw previous and current ranks go to the rank-up window as they are. The values
        // below are sanitized only for the rank table lookups.
        this.m_UI.RankupWindow.SetRankValue(appPlayerPrefs.prePlayerRank, appPlayerPrefs.playerData.rank);
        // A previous rank of zero or less means there was none, so the current rank is used for
        // both. Both values are then raised to at least 1. Example: pre 0 and current 12 look up
        // rank 12 twice, so the before and after values are equal.
        int preRank = (appPlayerPrefs.prePlayerRank > 0) ? appPlayerPrefs.prePlayerRank : appPlayerPrefs.playerData.rank;
        int rank = appPlayerPrefs.playerData.rank;
        if (preRank <= 0)
        {
            preRank = 1;
        }
        if (rank <= 0)
        {
            rank = 1;
        }
        appPlayerParam.Rank preRankData = appPlayerParam.GetRank(preRank);
        appPlayerParam.Rank rankData = appPlayerParam.GetRank(rank);
        // If a rank row is missing, stamina falls back to the current stamina max and the friend
        // limit falls back to 0.
        int preStamina = (preRankData != null) ? preRankData.GetStmn() : appPlayerPrefs.GetStaminaMax();
        int stamina = (rankData != null) ? rankData.GetStmn() : appPlayerPrefs.GetStaminaMax();
        int preFriendMax = (preRankData != null) ? preRankData.GetFriend() : 0;
        int friendMax = (rankData != null) ? rankData.GetFriend() : 0;
        this.m_UI.RankupWindow.SetStaminaValue(preStamina, stamina);
        this.m_UI.RankupWindow.SetFriendValue(preFriendMax, friendMax);
        this.SetupFriendWindow(playerList);
        this.m_LastAttacker = appCommon.instance.battleInfo.GetLastAttacker();
        // The no-continue and speed-clear markers are shown only when the quest defines those
        // conditions.
        if (questData != null)
        {
            appGameResultWindowView.UIScoreWindow scoreWindow = this.m_UI.ScoreWindow;
            if (scoreWindow != null)
            {
                if (scoreWindow.NoContinueRoot != null)
                {
                    scoreWindow.NoContinueRoot.SetActive(questData.IsNoContinue());
                }
                if (scoreWindow.SpeedClearRoot != null)
                {
                    scoreWindow.SpeedClearRoot.SetActive(questData.IsSpeedClear());
                }
            }
        }

        // The tweeners on the root object are disabled right after the UI is built, so they do not
        // run until something enables them.
        m_TopTweens = m_BtnContainer.RootObject.GetComponents<UITweener>();

        foreach (UITweener t in m_TopTweens)
        {
            t.enabled = false;
        }
    }
    /// <summary>
    /// Fills the friend window in two parts. In multiplayer, each teammate slot gets that
    /// teammate's leader icon, friend status and kizuna gauge; in single play, all teammate slots
    /// are hidden. The helper slot is then filled from the local player's friend member, if there
    /// is one.
    /// </summary>
    private void SetupFriendWindow(System.Collections.Generic.List<appTeamPlayer> plys)
    {
        // flag is always true, so every comparison with it below reduces to the other operand
        // itself.
        bool flag = true;
        appGameResultWindowView.UIFriendWindow uIFriendWindow = this.m_UI != null ? this.m_UI.FriendWindow : null;
        if (uIFriendWindow == null)
        {
            return;
        }
        System.Collections.Generic.List<appTeamPlayer> list = new System.Collections.Generic.List<appTeamPlayer>();
        bool isMulti = appCommon.instance.valueList.GetFieldBool("multi");
        appGameParam.BattleInfo battleInfo = appCommon.instance.battleInfo;
        if (isMulti)
        {
            // The teammate list is the roster minus the local user, matched on playerData.id. Slot
            // i then shows list[i], so the local player never takes a slot.
            list.AddRange(plys);
            int num = list.FindIndex((appTeamPlayer o) => o.GetUserId() == appPlayerPrefs.playerData.id);
            if (num >= 0 && num < plys.Count)
            {
                list.RemoveAt(num);
            }
            int length = this.m_UI.FriendWindow.GetLength();
            for (int i = 0; i < length; i++)
            {
                appGameResultWindowView.UIFriendWindow.UIPlayer player = this.m_UI.FriendWindow.GetPlayer(i);
                if (!(player == null))
                {
                    // Slots beyond the number of teammates, and teammates without a battle result,
                    // are deactivated.
                    if (i >= list.Count)
                    {
                        player.Deactivate();
                    }
                    else
                    {
                        if (battleInfo.GetPlayerResult(list[i].GetId()) == null)
                        {
                            player.Deactivate();
                        }
                        else
                        {
                            player.FriendId = list[i].GetUserId();
                            appUICharaDataIcon charaIcon = player.CharaIcon;
                            if (charaIcon != null)
                            {
                                int memberCount = list[i].GetMemberCount();
                                // Scans the members for the leader. The leader's character id,
                                // level and extend values set up the slot icon.
                                for (int j = 0; j < memberCount; j++)
                                {
                                    appTeamPlayer.Member member = list[i].GetMember(j);
                                    if (member != null && member.IsLeader())
                                    {
                                        appCharaElement element = member.GetElement();
                                        if (element != null)
                                        {
                                            int charaParamId = 0;
                                            if (int.TryParse(element.GetId(), out charaParamId))
                                            {
                                                charaIcon.SetCharaParamId(charaParamId, true);
                                            }
                                            charaIcon.SetLevel(element.GetLevel());
                                        }
                                        charaIcon.CheckAndActivateLvMaxWithTas(member.GetExtendLife(), member.GetExtendAtk(), member.GetExtendSpd());
                                    }
                                }
                            }
                            if (charaIcon.charaIcon != null)
                            {
                                charaIcon.charaIcon.SetName(list[i].GetName());
                            }
                            appNetworkElement.DataFriend dataFriend;
                            // When the user is not a friend, dataFriend is whatever
                            // TryGetFriendData left in the out parameter. The friend request
                            // button is shown only for non-friends.
                            bool isFriend = appPlayerPrefs.TryGetFriendData(list[i].GetUserId(), out dataFriend);
                            appUIDoubleGauge gauge = player.Gauge;
                            if (player.BtnFriendRequet != null)
                            {
                                player.BtnFriendRequet.SetActive(!isFriend);
                            }
                            if (gauge != null)
                            {
                                // The gauge is visible only for friends. It is filled to
                                // kizuna_max only when the friend's buddy points are locked and
                                // this battle gave no kizuna reward for that friend. In that case
                                // the achievement marker is turned off.
                                gauge.gameObject.SetActive(isFriend == flag);
                                bool showFullGauge = true;
                                showFullGauge &= (isFriend == flag);
                                showFullGauge &= dataFriend.buddy_point_locked == flag;
                                if (this.m_KizunaRewards != null)
                                {
                                    showFullGauge &= (this.m_KizunaRewards.FindIndex((appNetworkElement.DataGotBonusKizuna o) => o.friend_user_id == dataFriend.friend_user.id) < 0);
                                }
                                if (showFullGauge)
                                {
                                    int kizunaMax = appCommonParam.GetConstInt(appCommonParam.Category.SYSTEM, "kizuna_max");
                                    gauge.InitValue(kizunaMax, 0f, kizunaMax);
                                    player.ActivateAchievment(false);
                                }
                            }
                            appUIItemIcon nextKizunaBonus = player.NextKizunaBonus;
                            if (nextKizunaBonus != null)
                            {
                                if (isFriend)
                                {
                                    nextKizunaBonus.Activate();
                                    appNetworkElement.DataGotBonusKizuna dataGotBonusKizuna = this.m_KizunaRewards.Find((appNetworkElement.DataGotBonusKizuna o) => o.friend_user_id == dataFriend.friend_user.id);
                                    // If a kizuna reward with a valid friend user id was found for
                                    // this friend, its item is shown as the bonus. Otherwise the
                                    // friend's next_bonus is shown.
                                    appNetworkElement.DataItem dataItem = appNetworkUtil.IsValidServerId(dataGotBonusKizuna.friend_user_id) ? dataGotBonusKizuna.item : dataFriend.next_bonus;
                                    nextKizunaBonus.SetItemData(dataItem);
                                    nextKizunaBonus.SetNum(dataItem.cnt);
                                }
                                else
                                {
                                    nextKizunaBonus.Deactivate();
                                }
                            }
                            player.SetFriendType(isFriend);
                            // Records the id and name of every teammate shown in a slot, whether
                            // or not that teammate is already a friend.
                            appGameResultWindowView.FriendData friendData = new appGameResultWindowView.FriendData();
                            if (friendData != null)
                            {
                                friendData.user_id = list[i].GetUserId();
                                friendData.name = list[i].GetName();
                                this.m_FriendDatas.Add(friendData);
                            }
                        }
                    }
                }
            }
        }
        else
        {
            // Outside multiplayer there are no teammates to show, so every teammate slot is hidden
            // and only the helper can remain.
            int length2 = uIFriendWindow.GetLength();
            for (int k = 0; k < length2; k++)
            {
                appGameResultWindowView.UIFriendWindow.UIPlayer player2 = uIFriendWindow.GetPlayer(k);
                if (!(player2 == null))
                {
                    player2.Deactivate();
                }
            }
        }
        appNetworkElement.DataFriend data;
        // Stays default unless the local player's team has a friend member and TryGetBuddyData
        // fills it. With no friend member, the IsValidServerId check below hides the helper.
        data = default(appNetworkElement.DataFriend);
        appTeamPlayer.Desc desc = (appTeamManager.instance != null) ? appTeamManager.localPlayer.desc : null;
        if (desc != null)
        {
            int validMemberCount = desc.GetValidMemberCount();
            for (int l = 0; l < validMemberCount; l++)
            {
                appTeamPlayer.Desc.Param param = desc.GetParam(l);
                if (param != null && param.isFriend)
                {
                    appPlayerPrefs.TryGetBuddyData(param.friend, out data);
                    // Only the first friend member among the valid members is used.
                    break;
                }
            }
        }
        appGameResultWindowView.UIFriendWindow.UIPlayer helper = uIFriendWindow.GetHelper();
        if (helper != null)
        {
            if (!appNetworkUtil.IsValidServerId(data.friend_user.id))
            {
                helper.Deactivate();
            }
            else
            {
                appUICharaDataIcon charaIcon2 = helper.CharaIcon;
                if (charaIcon2 != null)
                {
                    // The helper icon comes from the friend's leader character data. Level and
                    // extend values are cast to int for the icon calls.
                    appNetworkElement.DataChara leader_user_char = data.friend_user.leader_user_char;
                    int charaId = leader_user_char.char_id;
                    int level = (int)leader_user_char.level;
                    charaIcon2.SetCharaParamId(charaId, true);
                    charaIcon2.SetLevel(level);
                    charaIcon2.ChangeDispType(appUICharaDataIcon.DispType.LEVEL);
                    charaIcon2.CheckAndActivateLvMaxWithTas((int)leader_user_char.extend_hp, (int)leader_user_char.extend_attack, (int)leader_user_char.extend_speed);
                    charaIcon2.SetLuck(leader_user_char.luck, leader_user_char.bonus_luck, leader_user_char.extend_luck);

                    if (charaIcon2.charaIcon != null)
                    {
                        charaIcon2.charaIcon.SetName(data.friend_user.name);
                    }
                }
                appNetworkElement.DataFriend data2;
                // For the helper the gauge is always hidden. The friend request button shows only
                // when the helper is not already a friend.
                bool isHelperFriend = appPlayerPrefs.TryGetFriendData(data.friend_user.id, out data2);
                appUIDoubleGauge gauge2 = helper.Gauge;
                if (helper.BtnFriendRequet != null)
                {
                    helper.BtnFriendRequet.SetActive(!isHelperFriend);
                }
                if (gauge2 != null)
                {
                    gauge2.gameObject.SetActive(false);
                }
                // Saves the helper's id and name as m_BuddyData.
                appGameResultWindowView.FriendData friendData2 = new appGameResultWindowView.FriendData();
                if (friendData2 != null)
                {
                    friendData2.user_id = data.friend_user.id;
                    friendData2.name = data.friend_user.name;
                    this.m_BuddyData = friendData2;
                }
            }
        }
    }
    /// <summary>
    /// Converts a server item into a display reward: id and count are copied, and rarity and
    /// rewardType are set by item type. It returns null for items that IsValidItem rejects. If the
    /// rarity lookup finds no data, rarity keeps its initial value but rewardType is still set.
    /// Item types outside the four cases leave both fields at their initial values.
    /// </summary>
    private appGameResultWindowView.UIGameResultWindow.InitParams.Reward ConvReward(appNetworkElement.DataItem item)
    {
        if (!this.IsValidItem(item))
        {
            return null;
        }
        appGameResultWindowView.UIGameResultWindow.InitParams.Reward reward = new appGameResultWindowView.UIGameResultWindow.InitParams.Reward();
        if (reward == null)
        {
            return null;
        }
        reward.id = item.item_id;
        reward.cnt = item.cnt;
        switch ((appCommonParam.ItemType)item.item_type)
        {
            case appCommonParam.ItemType.CHARA:
            {
                appCharaParam.Data data = appCharaParam.GetData(item.item_id);
                if (data != null)
                {
                    reward.rarity = data.GetRarity();
                }
                reward.rewardType = appGameResultWindowView.UIGameResultWindow.RewardType.CHARA;
                break;
            }
            case appCommonParam.ItemType.BUILDUP:
            {
                appItemParam.BuildupData buildupData = appItemParam.GetBuildupData((long)item.item_id);
                if (buildupData != null)
                {
                    reward.rarity = buildupData.GetRarity();
                }
                reward.rewardType = appGameResultWindowView.UIGameResultWindow.RewardType.ITEM;
                break;
            }
            case appCommonParam.ItemType.EVOLUTION:
            {
                appItemParam.EvolutionData evolutionData = appItemParam.GetEvolutionData((long)item.item_id);
                if (evolutionData != null)
                {
                    reward.rarity = evolutionData.GetRarity();
                }
                reward.rewardType = appGameResultWindowView.UIGameResultWindow.RewardType.ITEM;
                break;
            }
            // Coins have no rarity table, so rarity is set to 0 directly.
            case appCommonParam.ItemType.COIN:
                reward.rarity = 0;
                reward.rewardType = appGameResultWindowView.UIGameResultWindow.RewardType.COIN;
                break;
        }
        return reward;
    }
}
