/*
 * Holds the nested types behind the game result window: enums for the phases, reward kinds, touch
 * events, window kinds and friend kinds, plus small wrappers over scene objects. The friend,
 * rank-up and drop-item wrappers look up child objects by name and push values into labels,
 * sprites, gauges and tweens. The coin effect runs in one direction. UIDropCoinController splits a
 * total value into ten parts and spawns one cloned coin per part during its Update calls. Each
 * UICoin runs a state machine from init to bound to gather to end, then reports its part through
 * the onFinished callback. A controller does nothing until isEnable is set to true, and
 * CreateCoinController leaves it false.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Unit.CharacterData.SkillData;
using ItemData = Unit.ItemData;

public partial class appGameResultWindowView : appUIWindowViewBase
{
    /// <summary>
    /// Phases of the result sequence, grouped as multi score, score, reward details, rank up,
    /// friend and end. Each bonus group steps through text in, text wait and text out, then its own
    /// step and a wait.
    /// </summary>
    private enum Phase
	{
		START,					// 開始演出

		MULTI_SCORE_START,		// マルチスコア表示開始演出
		MULTI_SCORE_WAVE_BONUS_TEXT_IN,   // 美食家ボーナス
		MULTI_SCORE_WAVE_BONUS_TEXT_WAIT,
		MULTI_SCORE_WAVE_BONUS_TEXT_OUT,
		MULTI_SCORE_WAVE_BONUS_BEGIN,
		MULTI_SCORE_WAVE_BONUS_EXTEND,
		MULTI_SCORE_WAVE_BONUS_WAIT,
		MULTI_SCORE_CONTRIBUTE_TEXT_IN,		// 貢献ボーナス
		MULTI_SCORE_CONTRIBUTE_TEXT_WAIT,
		MULTI_SCORE_CONTRIBUTE_TEXT_OUT,
		MULTI_SCORE_CONTRIBUTE,
		MULTI_SCORE_CONTRIBUTE_WAIT,
        MULTI_SCORE_NO_DEATH_TEXT_IN,   // 今回は死者なし
        MULTI_SCORE_NO_DEATH_TEXT_WAIT,
        MULTI_SCORE_NO_DEATH_TEXT_OUT,
        MULTI_SCORE_NO_DEATH,
        MULTI_SCORE_NO_DEATH_WAIT,
        MULTI_SCORE_LAST_ATTACK_TEXT_IN,   // ラストアタック
		MULTI_SCORE_LAST_ATTACK_TEXT_WAIT,
		MULTI_SCORE_LAST_ATTACK_TEXT_OUT,
        MULTI_SCORE_LAST_ATTACK,
        MULTI_SCORE_LAST_ATTACK_WAIT,
		MULTI_SCORE_END,            // マルチスコア演出終了
		MULTI_SCORE_END_WAIT,

		SCORE_START,				// スコア表示開始演出
		SCORE_END,					// スコア表示終了演出
		SCORE_END_WAIT,

        REWARD_DETAILS_START,           // 報酬明細演出開始演出
        REWARD_DETAILS_OPEN,
        REWARD_DETAILS_OPEN_END_WAIT,
        REWARD_DETAILS_END,             // 報酬明細演出終了演出
        REWARD_DETAILS_END_WAIT,

        REWARD_DETAILS_NEW_UNIT_OPEN_WAIT,       // 初期NEWキャラ演出
        REWARD_DETAILS_NEW_UNIT_WAIT,
        REWARD_DETAILS_NEW_UNIT_CLOSE_WAIT,
        REWARD_DETAILS_NEW_UNIT_AFTER_WAIT,

        REWARD_DETAILS_RARE_ITEM_START,
        REWARD_DETAILS_RARE_ITEM_CLOSE_WAIT,

        REWARD_DETAILS_STAGE_COMPLETE_START,
        REWARD_DETAILS_STAGE_COMPLETE_WAIT,

        RANK_UP_START,				// ランク表示開始演出

        RANK_UP_RANK_WAIT,
        RANK_UP_STAMINA_WAIT,
        RANK_UP_FRIEND_WAIT,
        RANK_UP_END,                // ランク表示表示終了演出
		RANK_UP_END_WAIT,

        FRIEND_BONUS_WAIT,          // フレンド表示
        FRIEND_ACHIEVEMENT,
        FRIEND_END,
        FRIEND_END_WAIT,

        END,						// 終了演出

        TO_HOME,
        TO_HOME_WAIT,

		TO_HOME_NOTIFY,
		TO_HOME_NOTIFY_WAIT,
	}

    // 報酬タイプ
    private enum DropType
    {
        /// <summary>
        /// INVALID is zero, so a DropType field that is never assigned reads as INVALID, and
        /// SetWindow and SetRibbon hide their objects for it.
        /// </summary>
        INVALID = 0,

        NORMAL_CLEAR,               // 連戦クリアボーナス
        SPEED_CLEAR,                // スピードクリアボーナス
        NO_CONTINUE,                // 連戦失敗なしボーナス

        // ホスト勝利ドロップ報酬
        HOST,                       // ホストボーナス
        IN_QUEST,                   // 討伐対象クエストボーナス

        LUCK_BONUS, // 幸運ボーナス
        CONTRIBUTE, // 貢献度ボーナス
        OTHER, // それ以外
    }

	// ボタンイベント
	private enum TouchEvent
	{
		MULTI_SCORE_NEXT,
		SHOW_SOCRE_DETAILS,
		SCORE_NEXT,
		CHALLENGE_SHINE,
		REWARD_SHINE_NEXT,
		REWARD_DETAIL_NEXT,
		RANK_UP_NEXT,
		FRIEND_NEXT,
        FRIEND_REQUEST,
        /// <summary>
        /// MAX takes the value 9, the number of events listed above it.
        /// </summary>
        MAX,
	}

	// 画面のタイプ
	public enum WindowType
	{
        MULTI_SCORE,    // マルチ演出
		SCORE,	        // スコア表示
		REWARD_DETAIL,  // 報酬明細
		RANK_UP,		// 各種アップ
		FRIEND_REQUEST, // フレンド申請
		SKIP,

		/// <summary>
		/// MAX takes the value 6, one past SKIP.
		/// </summary>
		MAX,
	}

    public enum FriendType
    {
        FIRST_FRIEND,       // 初フレンド
        RENTAL,             // レンタル
        MULTI,              // マルチプレイ
    }

    // フレンド機能UI
    private class UIFriendWindow
    {
        /// <summary>
        /// Tween group id played on the achievement mark when ActivateAchievment is asked to
        /// animate.
        /// </summary>
        private const int TWEEN_ACHIEVEMENT = 70;

        private UIPlayer m_Helper;
        /// <summary>
        /// Starts as an empty array so the length is never null before construction ends. The
        /// constructor replaces it with two slots, and Release sets it to null.
        /// </summary>
        private UIPlayer[] m_Players = new UIPlayer[0];

        public UIPlayer GetPlayer(int index)
        {
            // Any index outside 0 to Length - 1 returns null rather than throwing, so callers can
            // probe past the two slots.
            if(index >= 0 && index <= (m_Players.Length - 1))
                return m_Players[index];
            return null;
        }

        public UIPlayer GetHelper()
        {
            return m_Helper;
        }

        public int GetLength()
        {
            return m_Players.Length;
        }

        public UIFriendWindow(GameObject root)
        {
            string objName = "FriendRequestCharaIcon";
            // Two player slots, named FriendRequestCharaIcon01 and FriendRequestCharaIcon02
            // because the "00" format pads the one-based index.
            m_Players = new UIPlayer[2];
            for(int i = 0; i < m_Players.Length; i++)
            {
                string num = (i + 1).ToString("00");
                m_Players[i] = new UIPlayer(GameObjectUtil.FindChildAll(root, objName + num));
            }

            // The helper row is looked up separately under the _Helper suffix and is not part of
            // m_Players, so GetLength counts only the two players.
            m_Helper = new UIPlayer(GameObjectUtil.FindChildAll(root, objName + "_Helper"));
        }
        
        ///<summary>
        /// 更新
        ///</summary>
        public void Update()
        {
            // Release sets m_Players to null, so this guard lets Update keep running safely after
            // release.
            if(m_Players != null && m_Players.Length > 0)
            {
                for(int i = 0; i < m_Players.Length; i++)
                {
                    UIPlayer player = m_Players[i];
                    if(player != null)
                        player.Update();
                }
            }

            if(m_Helper != null)
                m_Helper.Update();
        }

        ///<summary>
        /// 破棄
        ///</summary>
        public void Release()
        {
            // Only the players' character icons are released here. The helper's icon is not
            // touched by this method.
            if(m_Players != null && m_Players.Length > 0)
            {
                for(int i = 0; i < m_Players.Length; i++)
                {
                    UIPlayer player = m_Players[i];
                    if(player != null)
                    {
                        if(player.CharaIcon != null)
                            player.CharaIcon.Release();
                    }
                }
                // After this, Update skips the player loop and GetPlayer no longer has an array to
                // read.
                m_Players = null;
            }
        }

        public class UIPlayer
        {
            private GameObject m_Root;
            private appUICharaDataIcon m_CharaIcon;
            private appUIDoubleGauge m_Gauge;
            private GameObject m_Achievment;
            private NGUITweenList m_Tweens;
            private GameObject m_BtnFriendRequest;
            private GameObject m_IsBeginner;
            private UILabel m_FriendType;
            private appUIItemIcon m_KizunaBonus;

            // フレンド申請に必要なID
            private long m_FriendId;

            /// <summary>
            /// Wraps one friend row. Every child part is looked up by name under root, and each
            /// later call checks its part for null, so a row can lack any of them.
            /// </summary>
            public UIPlayer(GameObject root)
            {
                m_Root = root;

                // キャラアイコン
                m_CharaIcon = new appUICharaDataIcon(GameObjectUtil.FindChildAll(root, "CharaIcon"), appUICharaDataIcon.IconType.BATTLE);
                if (null != m_CharaIcon)
                {
                    appUICharaIcon charaIcon = m_CharaIcon.charaIcon;
                    if (null != m_CharaIcon.charaIcon)
                    {
                        charaIcon.SetIconObjects(
                            iconName: "Chara",
                            bgName: "UnitIconBG",
                            attributeName: "Attribute",
                            weaponName: "Weapon",
                            lightBgName: "LightBG",
                            frameName: "Frame",
                            rainbowBgName: "RainbowBG"
                        );
                        charaIcon.SetNameLabel("UserNameLabel");
                    }

                    // レベル
                    m_CharaIcon.SetLevelLabel("LvLabel");
                    m_CharaIcon.SetLvMaxObject("Max");
                    m_CharaIcon.SetLvMaxWithTas("MaxRainbow");
                }

                // 絆ゲージ
                GameObject gauge = GameObjectUtil.FindChildAll(root, "Gauge");
                if (gauge != null)
                {
                    // A new appUIDoubleGauge component is added to the Gauge object on each
                    // construction rather than fetched, so building two wrappers over the same row
                    // adds two components.
                    m_Gauge = gauge.AddComponent<appUIDoubleGauge>();
                    m_Gauge.SetFrontSprite("Sprite");
                }

                // 友達達成
                m_Achievment = GameObjectUtil.FindChildAll(root, "SpriteAchievement");
                // The achievement mark starts hidden and only ActivateAchievment shows it again.
                if(m_Achievment != null)
                    m_Achievment.SetActive(false);

                // 初心者マーク
                m_IsBeginner = GameObjectUtil.FindChildAll(root, "BeginnerIcon");
                if(m_IsBeginner != null)
                {
                    m_IsBeginner.SetActive(false);
                }

                // 絆ボーナスアイテム
                GameObject objKizunaBonus = GameObjectUtil.FindChildAll(root, "KizunaReward");
                if(objKizunaBonus != null)
                {
                    m_KizunaBonus = new appUIItemIcon(objKizunaBonus);
                    m_KizunaBonus.SetMainSprite("NextRewardIcon");
                    m_KizunaBonus.SetNumLabel("CodeLabel");
                    // The item icon's count label is given the "x " prefix, and the icon is set to
                    // read NextRewardIcon and CodeLabel.
                    m_KizunaBonus.SetNumPrefix("x ");
                }

                // The tween list built from the row root is what ActivateAchievment searches for
                // group TWEEN_ACHIEVEMENT.
                m_Tweens = new NGUITweenList();
                m_Tweens.Initialize(root);
                m_BtnFriendRequest = GameObjectUtil.FindChildAll(root, "Btn_FriendRequest");

                m_FriendType = GameObjectUtil.FindChildComponentAll<UILabel>(root, "FriendTypeLabel");
            }

            ///<summary>
            /// アクティブ
            /// アクティブ・非アクティブの状態によって、内部の処理を変えるのは避けてください。
            ///</summary>
            public bool IsActive { get { return m_Root != null ? m_Root.activeSelf : false; } }

            public appUICharaDataIcon CharaIcon { get { return m_CharaIcon; } }
            public appUIItemIcon NextKizunaBonus { get { return m_KizunaBonus; } }
            public appUIDoubleGauge Gauge { get { return m_Gauge; } }
            public GameObject BtnFriendRequet {
                get { return m_BtnFriendRequest; }
            }

            /// <summary>
            /// Not filled by the constructor. It stays 0 until a caller assigns the id used for the
            /// friend request.
            /// </summary>
            public long FriendId
            {
                get { return m_FriendId; }
                set { m_FriendId = value; } 
            }

            public void Update()
            {
                if(m_CharaIcon != null)
                    m_CharaIcon.Update();
            }

            public void Deactivate()
            {
                if(m_Root != null)
                    m_Root.SetActive(false);
            }

            /// <summary>
            /// Shows the achievement mark. With false the mark appears at once and the tween group
            /// is not played. Nothing happens when the row has no SpriteAchievement child.
            /// </summary>
            public void ActivateAchievment(bool isPlayAnim)
            {
                if(m_Achievment != null)
                {
                    m_Achievment.SetActive(true);
                    if(isPlayAnim == true)
                    {
                        var group = m_Tweens.GetGroup(TWEEN_ACHIEVEMENT);
                        if(group != null)
                        {
                            group.Play();
                        }
                    }
                }
            }

            public bool IsActiveAchievment()
            {
                if(m_Achievment != null)
                {
                    return m_Achievment.activeSelf;
                }
                return false;
            }

            /// <summary>
            /// Looks up the UI message under GameResult/FriendType with the key "friend" or
            /// "notFriend" and writes it to FriendTypeLabel.
            /// </summary>
            public void SetFriendType(bool isFriend)
            {
                if(m_FriendType != null)
                {
                    string key = isFriend == true ? "friend" : "notFriend";
                    m_FriendType.text = appMessageParam.GetString(appMessageParam.Category.UI, "GameResult", "FriendType", key);
                }
            }   
        }
    }

    // 各種ランク登録
    private class UIRankupWindow
    {
        /// <summary>
        /// Three before/after rows, each built from a child object and the names of its two labels.
        /// </summary>
        private BeforeAfter rank;
        private BeforeAfter stamina;
        private BeforeAfter friend;

        public UIRankupWindow(GameObject root)
		{
            rank = new BeforeAfter(GameObjectUtil.FindChildAll(root, "RankUp"), "RankUpNumberBeforeLabel", "RankUpNumberAfterLabel");

            stamina = new BeforeAfter(GameObjectUtil.FindChildAll(root, "Stamina"), "StaminaBeforeLabel", "StaminaAfterLabel");

            friend = new BeforeAfter(GameObjectUtil.FindChildAll(root, "Friend"), "FriendBeforeLabel", "FriendAfterLabel");
		}


		/// <summary>
		/// Writes both values, then hides the rank row when nothing changed. For example, 12 to 12
		/// is hidden and 12 to 13 stays as it is.
		/// </summary>
		public void SetRankValue(int before, int after)
		{
            if(rank == null)
                return;

            rank.SetValue(before, after);
            if(before == after)
                rank.Disactivate();        
		}

        public void SetStaminaValue(int before, int after)
        {
            if(stamina == null)
                return;

            stamina.SetValue(before, after);
            // Stamina is also hidden when either side is 0. For example, 0 to 50 or 50 to 0 hides
            // the row, the same as 50 to 50.
            if(before == after || before == 0 || after == 0)
                stamina.Disactivate();
        }

        public void SetFriendValue(int before, int after)
        {
            if(friend == null)
                return;

            friend.SetValue(before, after);
            // Uses the same hiding rule as stamina: the friend row hides when the values are equal
            // or either one is 0.
            if(before == after || before == 0 || after == 0)
                friend.Disactivate(); 
        }

        /// <summary>
        /// One row showing a value before and after. The root is toggled as a whole, and the two
        /// labels receive plain integer text.
        /// </summary>
        private class BeforeAfter
        {
            private GameObject root;
            private UILabel before;
            private UILabel after;

            public BeforeAfter(GameObject in_root, string beforeName, string afterName)
            {
                // With no root object the constructor returns, leaving the root and both labels
                // null. SetValue then writes nothing because it checks each label.
                if(in_root == null)
                    return;
                
                root = in_root;
                before = GameObjectUtil.FindChildComponentAll<UILabel>(in_root, beforeName);
                after = GameObjectUtil.FindChildComponentAll<UILabel>(in_root, afterName);
            }

            public void SetValue(int in_before, int in_after)
            {
                if(before != null)
                    before.text = in_before.ToString();
                
                if(after != null)
                    after.text = in_after.ToString();
            }

            public void Activate()
            {
                root.SetActive(true);
            }

            public void Disactivate()
            {
                root.SetActive(false);
            }
        }
    }

    // ドロップアイテム
    private partial class UIItem
    {
        /// <summary>
        /// Sets up the bonus window above a drop item. Only CONTRIBUTE and LUCK_BONUS use it, and
        /// value is a rank or player count.
        /// </summary>
        public void SetWindow(DropType type, int value)
        {
            if(windowRoot != null)
            {
                switch(type)
                {
                    case DropType.CONTRIBUTE:
                    case DropType.LUCK_BONUS:
                        // Clamped to 0..3. At 0 the window is hidden, while the child sprites
                        // below are still toggled for the type.
                        value = Mathf.Clamp(value, 0, 3);
                        windowRoot.SetActive(value > 0);

                        // 貢献度ボーナスのランクスプライト
                        GameObject objRank = GameObjectUtil.FindChildAll(windowRoot, "Rank");
                        if(objRank != null)
                        {
                            // The Rank child is shown only for CONTRIBUTE, so the same window
                            // serves both bonus types with one child visible.
                            objRank.SetActive(type == DropType.CONTRIBUTE);
                            if(objRank.activeSelf == true)
                            {
                                UISprite rank = GameObjectUtil.FindChildComponentAll<UISprite>(objRank, "RankSprite");
                                if(rank != null && value > 0)
                                {
                                    // Values 1 to 3 map to RANK_SPRITE entries 0 to 2. The value >
                                    // 0 guard keeps index -1 from being read when value is 0.
                                    rank.spriteName = RANK_SPRITE[value - 1];
                                }
                            }
                        }

                        // 幸福ボーナスの人数スプライト
                        GameObject objLuckBonus = GameObjectUtil.FindChildAll(windowRoot, "LuckBonus");
                        if(objLuckBonus != null)
                        {
                            objLuckBonus.SetActive(type == DropType.LUCK_BONUS);
                            if(objLuckBonus.activeSelf == true)
                            {
                                UISprite luckbonus = GameObjectUtil.FindChildComponentAll<UISprite>(objLuckBonus, "LuckBonusPlayer");
                                if(luckbonus != null)
                                {
                                    // Builds the sprite name from the clamped count. For example,
                                    // 2 gives "Result_2P", and an input of 5 is clamped to 3 and
                                    // gives "Result_3P".
                                    luckbonus.spriteName = "Result_" + value.ToString() + "P";
                                }
                            }
                        }
                        break;

                    // Every other drop type hides the whole window.
                    default:
                        windowRoot.SetActive(false);
                        break;
                }
            }
        }

        // DropTypeに応じてリボンの文言を設定
        public void SetRibbon(DropType type)
        {
            if(ribbon != null)
            {
                switch(type)
                {
                    case DropType.CONTRIBUTE:
                    case DropType.LUCK_BONUS:
                    case DropType.NORMAL_CLEAR:
                    case DropType.NO_CONTINUE:
                    case DropType.SPEED_CLEAR:
                    case DropType.HOST:
                    case DropType.IN_QUEST:
                        ribbon.SetActive(true);
                        UILabel label = GameObjectUtil.FindChildComponentAll<UILabel>(ribbon, "RibbonLabel");
                        if(label != null)
                        {
                            // Looks up GameResult/RewardType using the enum name as the key. When
                            // the lookup is null or empty, the raw name, such as "SPEED_CLEAR", is
                            // shown instead.
                            string key = appMessageParam.GetString(appMessageParam.Category.UI, "GameResult", "RewardType", type.ToString());
                            if(string.IsNullOrEmpty(key))
                                key = type.ToString();
                            label.text = key;
                        }
                        
                        break;

                    // INVALID and OTHER, the only DropType values not listed above, hide the
                    // ribbon.
                    default:
                        ribbon.SetActive(false);
                        break;
                }
            }
        }

        public void PlayTween(int tweenGroup)
        {
            // Tweens are not started on an inactive item, so hidden items never begin an
            // animation.
            if(root.activeSelf == false)
                return;
            
            if(tweens != null)
            {
                var group = tweens.GetGroup(tweenGroup);
                if(group != null)
                {
                    group.Play();
                }
            }
        }

        public Phase GetPhase()
        {
            return phase;
        }

        /// <summary>
        /// Reports whether the tween group is still enabled, and false for an inactive item or an
        /// unknown group. Callers can poll it to wait for PlayTween to finish.
        /// </summary>
        public bool IsPlayTween(int tweenGroup)
        {
            if(root.activeSelf == false)
                return false;

            var group = tweens.GetGroup(tweenGroup);
            if(group != null)
                return group.IsEnable();
            else
                return false;
        }

        /// <summary>
        /// An item that is not a coin counts as finished at once, and so does a coin item whose
        /// controller was never created.
        /// </summary>
        public bool IsCoinEnd()
        {
            if(!IsCoin)
            {
                return true;
            }

            return coinController != null ? coinController.IsEnd() : true;
        }

        private bool CreateCoinController(UIGameResultWindow.InitParams.Reward reward)
        {
            // The Coins container is found once and reused on later calls. The spawned coins are
            // parented under it.
            if(coinsRoot == null)
            {
                coinsRoot = GameObjectUtil.FindChildAll(root, "Coins");
            }
            coinController = new UIDropCoinController
            (
                root, 
                coinsRoot, 
                coinGather, 
                reward.cnt,
                onCoinGatherOnFinished
            );

            if(coinController != null)
            {
                // The controller starts disabled, so no coins spawn until a caller sets isEnable
                // to true.
                coinController.isEnable = false;
            }

            return coinController != null;
        }

        public enum Phase
        {
            CRYSTAL,
            CHARA,
            ITEM,
        }
    }

	/// <summary>
	/// コインが舞い踊りながら飛び跳ねるやつ
	/// </summary>
	private class UIDropCoinController
	{
		public enum COIN_TYPE
		{
			SMALL,
			MIDDLE,
			LARGE,
		}

		/// <summary>
		/// Seconds of accumulated time before spawning begins.
		/// </summary>
		private const float GENERATE_INTERVAL = 0.1f;
		/// <summary>
		/// The total value is always split into this many parts, so at most ten coins spawn per
		/// controller.
		/// </summary>
		private const int GENERATE_MAX = 10;

		private bool										m_IsEnable;
		private bool										m_IsHighSpeed;
		/// <summary>
		/// m_TotalValue is the full amount to hand out, and m_GeneratedValue is the part already
		/// given to spawned coins. Spawning stops once the second reaches the first.
		/// </summary>
		private int											m_TotalValue;
		private int											m_GeneratedValue;
        private float										m_ElapsedTime;
        private GameObject                                  m_Origin;
        private GameObject                                  m_Parent;
        private GameObject                                  m_GatherTarget;
        private Action<int>                                 m_OnFinished;
        private List<UICoin>                                m_CoinList = new List<UICoin>();
        /// <summary>
        /// Pending parts, consumed from the front with one part per spawned coin.
        /// </summary>
        private List<GenerateParam>							m_GenerateParamList = new List<GenerateParam>();

		private class GenerateParam
		{
			public int			value;
		}

		public UIDropCoinController(GameObject root, GameObject parent, GameObject gatherTarget, int value, Action<int> onFinished)
		{
			m_TotalValue		= value;
			m_GeneratedValue	= 0;

			m_Origin			= GameObjectUtil.FindChildAll(root, "Coin");
			m_Parent			= parent;
			m_GatherTarget		= gatherTarget;
			m_OnFinished		= onFinished;

			// The split is computed once here. Update only consumes the list.
			m_GenerateParamList = GetGenerateParam(value);
		}

		public bool isEnable
		{
			get
			{
				return m_IsEnable;
			}
			set
			{
				m_IsEnable = value;
			}
		}

		public bool isHighSpeed
		{
			get
			{
				return m_IsHighSpeed;
			}
			set
			{
				m_IsHighSpeed = value;
			}
		}

        /// <summary>
        /// Call once per frame. It advances the live coins, then spawns at most one new coin per
        /// call.
        /// </summary>
        public void Update(bool isAnimHighSpeed)
        {
            // Stored before the enable check, so coins reading isHighSpeed follow the latest flag
            // even while the controller is disabled.
            m_IsHighSpeed = isAnimHighSpeed;

            if(!m_IsEnable)
            {
                return;
            }

            // 有効コインのアップデート
			if(m_CoinList != null)
			{
				foreach(var coin in m_CoinList)
				{
					coin.Update();
				}
			}

            // コイン生成中ではない様なら何もしない
            if(m_TotalValue <= m_GeneratedValue)
            {
                return;
            }

			// コイン生成
			m_ElapsedTime += sysTimerManager.DeltaTime;
			// A coin spawns only after at least GENERATE_INTERVAL seconds have accumulated, while
			// a template exists and parts remain.
			if (m_ElapsedTime >= GENERATE_INTERVAL && m_Origin != null && 0 < m_GenerateParamList.Count)
			{
				var param = m_GenerateParamList[0];
				int coinValue = param.value;

				GameObject origin = GameObject.Instantiate(m_Origin) as GameObject;
				if (origin != null)
				{
					origin.SetActive(true);

					if (m_Parent != null)
					{
						// The clone is parented first and then given the template's world
						// position, scale and rotation, so it appears exactly over the template.
						origin.transform.parent = m_Parent.transform;
					}

					origin.transform.position = m_Origin.transform.position;
                    origin.transform.localScale = m_Origin.transform.localScale;
                    origin.transform.localRotation = m_Origin.transform.localRotation;

                    var coin = new UICoin(origin, m_GatherTarget, this);
					if (coin != null)
					{
						var coinParam = new UICoin.InitParams();
						if (coinParam != null)
						{
							coinParam.value = coinValue;
							coinParam.pos = origin.transform.position;
							// Each coin gets a small random sideways drift and an upward kick of
							// 0.02 to 0.04 per frame, so the coins scatter apart.
							coinParam.movement = new Vector3(UnityEngine.Random.Range(-0.005f, 0.005f), UnityEngine.Random.Range(0.02f, 0.04f), 0.0f);
							// The spawn height is the ground, so the first upward move lifts the
							// coin above it before any bounce check.
							coinParam.groundHeight = origin.transform.position.y;
							coinParam.onFinished = m_OnFinished;
						}

						coin.Setup(coinParam);

						m_CoinList.Add(coin);
					}
				}

                // The part is counted and removed even if Instantiate returned null, so the spawn
                // loop still reaches its end.
                m_GeneratedValue += coinValue;
				m_GenerateParamList.RemoveAt(0);
			}

			
        }

        /// <summary>
        /// True when no coin is still running, including when none have spawned yet. Callers
        /// waiting for the effect should therefore check it only after spawning is finished.
        /// </summary>
        public bool IsEnd()
        {
            if(m_CoinList == null)
            {
                return false;
            }

            var coin = m_CoinList.Find(o => !o.isEnd);

            return (coin == null);
        }

		// 指定数値を指定回数値に分割して、リストで返却。
		private List<GenerateParam> GetGenerateParam(int value)
		{
			var keepList = new List<GenerateParam>();
			int division = Mathf.FloorToInt((float)value / GENERATE_MAX);
			int totalGenerate = 0;
			for (int i = 0; GENERATE_MAX > i; ++i)
			{
				var param = new GenerateParam();
				if (param != null)
				{
					// Giving the last part whatever is left keeps the ten parts summing exactly to
					// value.
					int generateValue = (i == GENERATE_MAX - 1) ? value - totalGenerate : division;

					param.value = generateValue;

					keepList.Add(param);

					totalGenerate += generateValue;
				}
			}

			return keepList;
		}
	}

	/// <summary>
	/// コイン
	/// </summary>
	private class UICoin
	{
		/// <summary>
		/// A coin starts gathering after its third ground contact, because the check is count &gt;
		/// BOUND_MAX.
		/// </summary>
		private const int BOUND_MAX = 2;
        /// <summary>
        /// Seconds a coin may bounce before it is forced to gather. This is halved in high-speed
        /// mode.
        /// </summary>
        private const float BOUND_LIMIT = 2.0f;
		/// <summary>
		/// Added to the vertical movement scaled by DeltaTime. The movement itself is then applied
		/// once per Update, not scaled by time.
		/// </summary>
		private const float GRAVITY = -0.05f;
		/// <summary>
		/// Seconds taken to fly to the gather target. High-speed mode uses 0.2 instead.
		/// </summary>
		private const float GATHER_DURATION = 0.4f;

		private GameObject				    m_Root;
		private GameObject				    m_GatherTarget;
		private int							m_Value;
		private Vector3						m_Pos = Vector3.zero;
		private Vector3						m_Movement = Vector3.zero;
		private float						m_GroundHeight;
		private int							m_BoundCount;
        private Action<int>                 m_OnFinished;
        private sysStateMachine             m_State;
        private Vector3                     m_GatherBeginPos = Vector3.zero;
        private UIDropCoinController        m_Controller;

		public UICoin(GameObject root, GameObject gatherTarget, UIDropCoinController controller)
		{
			m_Root = root;
			m_GatherTarget = gatherTarget;
            m_Controller = controller;

            // State order: init moves straight to bound, bound moves to gather, and gather moves
            // to end. isEnd checks for the "end" state name.
            m_State = new sysStateMachine();
            m_State.AddState("init", StateInit_Begin);
            m_State.AddState("bound", StateBound_Begin, StateBound_Main, StateBound_End);
            m_State.AddState("gather", StateGather_Begin, StateGather_Main);
            m_State.AddState("end", StateEnd_Begin);
            m_State.Reset("init");

            // Plays every UITweener under the clone forward, including those on inactive children,
            // so the coin's own animation starts when it spawns.
            UITweener[] tweeners = root.GetComponentsInChildren<UITweener>(true);
            if(tweeners != null)
            {
                foreach(var tweener in tweeners)
                {
                    tweener.PlayForward();
                }
            }
		}

        public bool isEnd { get { return (m_State != null) ? m_State.GetCurrentStateName() == "end" : true; } }

		public void Update()
		{
			if(m_State != null)
            {
                m_State.Update();
            }
		}

		// 初期化
		public void Setup(InitParams param)
		{
			if(param == null)
			{
				return;
			}

			m_Value = param.value;
			m_Pos = param.pos;
			m_Movement = param.movement;
			m_GroundHeight = param.groundHeight;
            m_OnFinished = param.onFinished;
		}

        //----------------------------------------------------
        // ステート
        //----------------------------------------------------

        // 初期化
        private void StateInit_Begin(sysStateMachine state)
        {
            state.RequestState("bound");
        }

        // 飛び跳ねながら回転
        private void StateBound_Begin(sysStateMachine state)
        {
            // The coin sound plays once when bouncing starts and again when the coin ends.
            appSoundManager.instance.PlaySE("getCoin");
        }

        private void StateBound_Main(sysStateMachine state)
        {
            // In high-speed mode the bounce time limit is halved, from 2.0 to 1.0 seconds.
            var speedRate = (m_Controller != null && m_Controller.isHighSpeed) ? 0.5f : 1.0f;
            
			// The sideways drift loses 0.1% each frame.
			m_Movement.x *= 0.999f;
			m_Movement.y += GRAVITY * sysTimerManager.DeltaTime;

			m_Pos += m_Movement;

			// 地面に着地したら跳ね返る
			if (m_Pos.y <= m_GroundHeight)
			{
				// At or below the ground the vertical speed reverses and keeps 80%. For example, a
				// fall of -0.03 becomes a rise of 0.024.
				m_Movement.y = -m_Movement.y * 0.8f;
                m_BoundCount+=1;
                if (m_BoundCount > BOUND_MAX)
                {
                    state.RequestState("gather");
                }
			}

			if (m_Root != null)
			{
				m_Root.transform.position = m_Pos;
			}

            // A second exit from bouncing, so a coin whose bounces never add up still gathers
            // after the time limit.
            if(state.time >= (BOUND_LIMIT * speedRate))
            {
                state.RequestState("gather");
            }
        }
        private void StateBound_End(sysStateMachine state)
        {
            
        }

        // 目標地点に収束
        private void StateGather_Begin(sysStateMachine state)
        {
            // 収束目標地点なしの場合は何もしない
            if(m_GatherTarget == null)
            {
                state.RequestState("end");
                return;
            }

            // The gather lerp starts from wherever the bounce left the coin.
            m_GatherBeginPos = m_Pos;
        }

        private void StateGather_Main(sysStateMachine state)
        {
            var gatherDuration = (m_Controller != null && m_Controller.isHighSpeed) ? 0.2f : GATHER_DURATION;
            // The rate is elapsed time over duration. For example, 0.2 s of a 0.4 s gather places
            // the coin halfway, and from 0.4 s on it sits on the target. Vector3.Lerp clamps the
            // rate at 1.
            var rate = (state.time > 0) ? state.time / gatherDuration : 0.0f;
            m_Pos = Vector3.Lerp(m_GatherBeginPos, m_GatherTarget.transform.position, rate);

            // Reaching the target ends the coin in the same frame its final position is written
            // below.
            if(rate >= 1.0f)
            {
                
                state.RequestState("end");
            }

            if(m_Root != null)
            {
                m_Root.transform.position = m_Pos;
            }
        }
        
        // 終了
        private void StateEnd_Begin(sysStateMachine state)
        {
            // Hands this coin's part of the total to the callback passed through the controller,
            // so the parts reported across all coins add up to the controller's total.
            if(m_OnFinished != null)
            {
                m_OnFinished(m_Value);
            }

            // 自身を破棄
            if(m_Root != null)
            {
                // The clone is hidden rather than destroyed, so it stays under its parent object.
                m_Root.SetActive(false);
            }

            appSoundManager.instance.PlaySE("getCoin");
        }

		/// <summary>
		/// Values for Setup. pos and groundHeight come from the clone's spawn position, and
		/// movement is the per-frame velocity.
		/// </summary>
		public class InitParams
		{
			public int								value;
			public Vector3							pos = Vector3.zero;
			public Vector3							movement = Vector3.zero;
			public float							groundHeight;
            public Action<int>                      onFinished;
		}
	}
}
