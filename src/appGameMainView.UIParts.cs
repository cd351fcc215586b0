/*
 * Holds the UI-side parts of the game main view: the phase list that drives its flow, lookups from
 * time-display kinds to tween groups, the auto-mode and boss-anger-flash toggles, and small helper
 * classes for HUD effects. The crystal drop effect has three layers. UIFullCrystalController
 * starts one crystal at a time at least 0.3 seconds apart and takes a pooled UIDirectionItem from
 * UIDirectionItemController. Each item then runs its own state machine from toCenter through wait
 * and toCounter to end, and calls back so the view raises its displayed crystal count. The other
 * helpers wrap widgets found under a root object, and their timers and animations advance only
 * when their Update is called.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// ゲームメインビュー.
/// </summary>
public partial class appGameMainView : sysViewBase
{
	//**************************************************
	// ハイスピード・フェーズ定義

	#region 

	/// <summary>
	/// フェーズ定義.
	/// </summary>
	protected enum Phase
	{
		/// <summary>
		/// NONE is zero, so a default-initialized Phase reads as NONE. The entries after it follow
		/// the flow: loading and server calls, start-up actions, the main loop, end-of-game effects
		/// and continue handling, then revive and wipe-out. Most steps come in pairs, where the
		/// plain entry starts the work and the _WAIT entry polls for it to finish.
		/// </summary>
		NONE = 0,	// 基本状態.

		//**************************************************
		// リソース読み込み
		LOAD_INIT,				// 初期化.
		PREPARE_API,			// 挑戦する.API実行.
		PREPARE_API_WAIT,		// 挑戦する.API実行終了待ち.
		ADJUST_API,				// 時刻同期.API実行.
		ADJUST_API_WAIT,		// 時刻同期.API実行終了待ち.
		CHECK_NEXTDAY,			// 翌日チェック.
		START_API,				// ゲーム開始.API実行.GET_FLOOR_DATA.
		START_API_WAIT,			// ゲーム開始.API実行終了待ち.
		END_API,				// ゲーム終了.API実行.
		END_API_WAIT,			// ゲーム終了.API実行終了待ち.
		LOAD_STAGEDATA,			// ステージデータの読み込み待ち.
		LOAD_MAPDATA,			// マップデータ読み込み待ち.
		LOAD_STAGE,				// ステージの読み込み.
		LOAD_GIMMICK,			// ギミックの読み込み.
		LOAD_CHARA,				// キャラクター読み込み.
		LOAD_CHARA_MULTI,		// マルチ用キャラクター読み込み.
		LOAD_UI,				// UIの読み込み.
		LOAD_EXEC,				// 実行前の調整.

		//**************************************************
		// ゲーム開始
		START_WAIT,				// 開始前処理最初の１フレーム待ち.
		START_SETUP,			// シーンのセットアップ.
		START_SETUPED,			// セットアップ後処理終了.ボスアクション待ち.
		START_BOSSACTION,		// ボスアクション.
		START_BOSSACTION_WAIT,	// ボスアクション終了待ち.
		START_ACTION,			// ゲーム開始のアクション開始
		START_ACTION_WAIT,		// ゲーム開始のアクション待ち.

		//**************************************************
		// メイン
		MAIN_SELECT,			// メイン.

		MAIN_CLEAR,				// ゲームクリア検出.
		MAIN_GAMEOVER,			// ゲームオーバー検出.

		//**************************************************
		// ゲーム終了
		END_WAIT,				// ボス撃破演出終了待機.
		END_TIPS,				// TIPS.
		END_ANIM,				// ゲームクリア演出.
		END_ANIM_WAIT,			// ゲームクリア演出終了待ち.
		END_SLOW_WAIT,			// スロー状態解除待ち.
		END_OPEN_LUCK_BONUS,	// ラッキーボーナス取得表示UI.
		END_CLOSE_LUCK_BONUS,	// ラッキーボーナス取得表示UI.
		END_TREASURE_ERASE,		// 消えかけの宝箱をコミット消去.
		END_ITEM_CONPLETE,		// アイテム最終ゲット演出.
		END_CRYSTAL_CONPLETE,	// クリスタル最終ゲット演出.
		END_JINGLE,				// 終了ジングルを再生.
		END_JINGLE_WAIT,		// 終了ジングルの再生を待つ.
		END_DIRECTION,			// モンスターメダルスロットがいっぱいで、変わりにクリスタルを帰るという演出.
		END_DIRECTION_WAIT,		// モンスターメダルスロットがいっぱいで、変わりにクリスタルを帰るという演出.
		END_RESULT,				// リザルト.
		END_RESULT_WAIT,		// リザルト終了待ち.
		END_CONTINUE_API,		// コンティニューAPI.
		END_CONTINUE_API_WAIT,	// コンティニュー終了待ち.
		END_CONTINUE_SHOP_PRE,	// サーバー連携が取れてからコンティニューショップにするため、その直前.
		END_CONTINUE_SHOP_PRE_WAIT,	// サーバー連携が取れてからコンティニューショップにするため、その直前.
		END_CONTINUE_SHOP,		// コンティニューショップ.
		END_CONTINUE_SHOP_WAIT,	// コンティニューショップ終了待ち.
		END_CONTINUE,			// 撃破されたボスを帰還.
		END_CONTINUE_WAIT,		// 撃破されたボスを帰還終了待ち.

		//**のちのち差し込んだのでこの位置に
		END_CHECK_NOTIFY,		// ゲーム終了時にチェック.
		END_CHECK_NOTIFY_WAIT,	//	チェック終了まち.

		//**************************************************
		// 蘇生.
		REVIVE_WAIT,			// 蘇生演出終了待ち.
		REVIVE_END,				// 蘇生演出の後始末.

		//**************************************************
		// 死亡.
		DEAD_WAIT,				// 全滅演出終了待ち.
		DEAD_END,				// 全滅演出の後始末.
	}

	#endregion

	//**************************************************
	// 時間表示の種類定義

	#region 

	private enum TimeDispType
	{
		/// <summary>
		/// Each kind maps to one open and one close tween group through GetTimeOpenTween and
		/// GetTimeCloseTween.
		/// </summary>
		SPEED_CLAER_A,
		SPEED_CLEAR_S,
		FASTEST,
	}

	#endregion
		
	//**************************************************
	// タッチイベントの種類定義

	#region 

	private enum TouchEvent
	{
		/// <summary>
		/// MAX is a count rather than an event. With nine events before it, its value is 9.
		/// </summary>
		EDIT,
		SET_TARGET,
		PAUSE,
		ANGER_ATTACK,
		BOSS_APPEAR,
		DISP_TAP_ICON,
		ENERGY_BOMB,
		ENERGY_BOMB_TOUCH,
		AUTO_MODE,
		MAX
	}

	#endregion

	//**************************************************
	// 時間表示・オートモード・ボス発狂演出

	#region

	/// <summary>
	/// 時間表示のオープン演出グループを取得.
	/// </summary>
	private int GetTimeOpenTween(TimeDispType type)
	{
		// Any value outside the three handled kinds falls through to -1, which the caller has to
		// treat as no group.
		switch (type)
		{
			case TimeDispType.SPEED_CLEAR_S:	return TWEEN_SWITCH_TIME_SPEED_S_OPEN;
			case TimeDispType.SPEED_CLAER_A:	return TWEEN_SWITCH_TIME_SPEED_A_OPEN;
			case TimeDispType.FASTEST:			return TWEEN_SWITCH_TIME_FASTEST_OPEN;
		}
		return -1;
	}

	/// <summary>
	/// 時間表示のクローズ演出グループを取得.
	/// </summary>
	private int GetTimeCloseTween(TimeDispType type)
	{
		// Mirrors GetTimeOpenTween with the close groups and the same -1 fallback.
		switch (type)
		{
			case TimeDispType.SPEED_CLEAR_S:	return TWEEN_SWITCH_TIME_SPEED_S_CLOSE;
			case TimeDispType.SPEED_CLAER_A:	return TWEEN_SWITCH_TIME_SPEED_A_CLOSE;
			case TimeDispType.FASTEST:			return TWEEN_SWITCH_TIME_FASTEST_CLOSE;
		}
		return -1;
	}

	/// <summary>
	/// オートモードボタンの表示切替.
	/// </summary>
	public void SetAutoModeButtons(bool isEnable)
	{
		// The two buttons are kept opposite: true shows the on button and hides the off button,
		// and false does the reverse. A missing button is skipped.
		if (m_BtnOnAuto != null)
		{
			m_BtnOnAuto.SetActive(isEnable);
		}
		if (m_BtnOffAuto != null)
		{
			m_BtnOffAuto.SetActive(!isEnable);
		}
	}

	/// <summary>
	/// ボス発狂演出の予約フラグ設定.
	/// </summary>
	public void SetScheduleFlagBossFlash(bool flag)
	{
		// This only stores the request. SetBossFlashEnable(true) clears it again when the flash
		// actually starts.
		m_BossFlashSchedule = flag;
	}

	/// <summary>
	/// ボス発狂演出の予約フラグ取得.
	/// </summary>
	public bool GetScheduleFlagBossFlash()
	{
		return m_BossFlashSchedule;
	}

	/// <summary>
	/// ボス発狂演出の有効無効.
	/// </summary>
	public void SetBossFlashEnable(bool isEnable)
	{
		// Acts only when the state changes, so repeated calls with the same value do not reset the
		// timer or replay the tween.
		if (m_BossFlash.IsEnable != isEnable)
		{
			m_BossFlash.SetEnable(isEnable);
			if (isEnable)
			{
				// Enabling sets m_BossFlashTime to 0.5, clears the pending schedule flag and plays
				// the anger flash group from the start if it exists. Disabling only flips the flag
				// and lets UIBossFlash fade the widget out.
				m_BossFlashTime = 0.5f;
				m_BossFlashSchedule = false;
				NGUITweenList.Group group = m_Tweens.GetGroup(TWEEN_BOSS_ANGER_FLASH);
				if (group != null)
				{
					group.Play(true);
				}
			}
		}
	}

	#endregion
	
	//**************************************************
	// UIコンポーネント定義
	
	/// <summary>
	/// ダメージアラートクラス.
	/// ゲージの色が変わる閾値はここで設定.
	/// </summary>
	private class UIDamageAlert
	{
		/// <summary>
		/// Expressed as a ratio of life, so 0.3 corresponds to 30 percent.
		/// </summary>
		public const float LIFE_PARCENTAGE_THRESHOLD = 0.3f;	// 閾値.

		public const float MIN_ANIM_SPEED = 1.0f;				// 最小点滅速度.
		public const float MAX_ANIM_SPEED = 5.0f;				// 最大点滅速度.

		public UIWidget widget = null;		// 書き換え対象のウィジット.
		public float alpha = 0.0f;			// 不透明度.
		public float sinCount = 0.0f;		// サイン用タイマー.
		public float dir = 1.0f;			// 向き（サインなので-1が使われることは無い気がする）.

		/// <summary>
		/// 解放.
		/// </summary>
		public void Release()
		{
			// Only drops the reference. The widget's object is left as it is.
			widget	= null;
		}

		/// <summary>
		/// 有効性を調べる.
		/// </summary>
		public bool IsActive
		{
			// False when no widget is attached. Otherwise it reflects the object's own active
			// flag, not whether the object is active in the hierarchy.
			get { return (widget != null) ? widget.gameObject.activeSelf : false;}
		}

		/// <summary>
		/// 表示非表示.
		/// </summary>
		public void SetActive(bool isActive)
		{
			if (widget != null)
			{
				widget.gameObject.SetActive(isActive);
			}
		}
	}

	/// <summary>
	/// ボス発狂演出クラス.
	/// </summary>
	private class UIBossFlash
	{
		/// <summary>
		/// The flash fades toward alpha 1 while enabled and toward 0 while disabled.
		/// </summary>
		private const float ENABLE_TARGET_ALPHA		= 1.0f;
		private const float DISABLE_TARGET_ALPHA	= 0.0f;

		/// <summary>
		/// Fraction of the remaining gap to the target covered on each Update, so fading in is
		/// faster than fading out.
		/// </summary>
		private const float ENABLE_LERP_RATE		= 0.6f;	// 表示補間率.
		private const float DISABLE_LERP_RATE		= 0.3f;	// 非表示補間率.

		private UIWidget	m_Widget;
		private bool		m_IsEnable;

		public UIBossFlash()
		{
			
		}

		public bool IsEnable
		{
			get
			{
				return m_IsEnable;
			}
		}

		public void Initialize(UIWidget _widget)
		{
			m_Widget = _widget;
		}

		public void Release()
		{
			m_Widget = null;
		}

		public void Update()
		{
			if (m_Widget == null)
			{
				return;
			}
			float target = DISABLE_TARGET_ALPHA;
			float rate   = DISABLE_LERP_RATE;
			if (m_IsEnable)
			{
				target	= ENABLE_TARGET_ALPHA;
				rate	= ENABLE_LERP_RATE;
			}
			// Each call moves alpha by the rate times the remaining gap. Enabling from 0 gives
			// 0.6, 0.84, then 0.936. Disabling from 1 gives 0.7, 0.49, then 0.343. The step is
			// applied per call and not scaled by time, so the fade speed follows how often Update
			// is called.
			m_Widget.alpha = Mathf.Lerp(m_Widget.alpha, target, rate);
		}

		/// <summary>
		/// Only sets the target. Alpha changes over the following Update calls.
		/// </summary>
		public void SetEnable(bool isEnable)
		{
			m_IsEnable = isEnable;
		}
	}

	/// <summary>
	/// 揺れ.
	/// </summary>
	private class UIShakers
	{
		public UIShaker playerLifeGauge = null;
		public UIShaker enemyLifeGauge 	= null;

		public UIShakers()
		{
		}

		/// <summary>
		/// Either gauge shaker may be null and is then skipped.
		/// </summary>
		public void Update()
		{
			if (playerLifeGauge != null)
			{
				playerLifeGauge.Update();
			}
			if (enemyLifeGauge != null)
			{
				enemyLifeGauge.Update();
			}
		}

		public class UIShaker
		{
			public GameObject target = null;
			public sysShaker shaker	= new sysShaker();
			public Vector3 pivot = Vector3.zero;

			public UIShaker(GameObject in_target)
			{
				target = in_target;

				// 揺れの中心は設定されている座標.
				pivot = in_target.transform.localPosition;
			}

			public void Update()
			{
				shaker.Update();

				// Writes pivot plus the current offset on every call, so the target sits exactly
				// on the pivot whenever the offset is zero.
				Vector3 pos = pivot + shaker.offset;
				target.transform.localPosition = pos;
			}

			public void Shake(Vector3 pow, Vector3 vec, float hold, float time)
			{
				// Always uses random shaking and passes a fresh random int drawn from the full int
				// range. The wrapper's argument order differs from the call: time goes before pow
				// and vec, and hold goes last.
				shaker.Shake(sysShaker.Type.RANDOM, UnityEngine.Random.Range( int.MinValue, int.MaxValue ), time, pow, vec, hold);
			}
		}
	}

	/// <summary>
	/// パワーアップ演出のためのクラス.
	/// </summary>
	private class UIPowerUp
	{
		//UIのパフパフ.
		private UISprite icon;
		private GameObject back;
		private GameObject message;
		private NGUITweenList tweens;
		private bool msgWait;
		private float msgElapsed;

		private Action<appCommonParam.WeaponType> onChanged;	// アクション.

		/// <summary>
		/// Sprite names are built from this prefix, the weapon part from GetSptiteName and the
		/// level suffix from GetLv.
		/// </summary>
		private readonly string PREFIX = "itm_attackup_";	//プレフィックス　itm_attackup_fast02

		/// <summary>
		/// Group ids in this object's own tween list, separate from the view's groups.
		/// </summary>
		private const int TWEEN_MESSAGE_OPEN = 26;	// TweenMessage_01 //アイテムメッセージのオープン.
		private const int TWEEN_MESSAGE_CLOSE = 27;	// TweenMessage_02 //アイテムメッセージのオーバー.


		public UIPowerUp(GameObject root)
		{
			// Children are found by name anywhere under root. Any of them may be missing, and each
			// later use checks for null.
			icon 		= GameObjectUtil.FindChildComponentAll<UISprite>(root, "Icon", true);
			back		= GameObjectUtil.FindChildAll(root, "Icon_empty", true);
			message		= GameObjectUtil.FindChildAll(root, "Message", true);
			tweens		= new NGUITweenList();
			tweens.Initialize(root);

			if (message != null)
			{
				message.SetActive(false);
			}

			NGUITweenList.Group group = null;
			{
				group = tweens.GetGroup(TWEEN_MESSAGE_OPEN);
				if (group != null)
				{
					// Only the first tween of each group gets the finish callback, so each group
					// needs at least one tween for the callback to be registered.
					group.tweens[0].SetOnFinished(new EventDelegate(OnMsgOpened));
				}
				group = tweens.GetGroup(TWEEN_MESSAGE_CLOSE);
				if (group != null)
				{
					group.tweens[0].SetOnFinished(new EventDelegate(OnMsgClosed));
				}
			}

			if (icon != null)
			{
				// Cleared so that no weapon icon shows until OnChange sets one.
				icon.spriteName	= string.Empty;
			}
		}

		/// <summary>
		/// 更新処理.
		/// </summary>
		public void Update()
		{
			// The static flash controller is advanced here as well.
			appUIPowerUpFlashController.Update();

			if (msgWait)
			{
				// msgWait turns true when the open tween finishes. Once more than 2 seconds of
				// DeltaTime have accumulated, the close tween plays and the timer resets, and
				// OnMsgClosed later hides the message.
				msgElapsed += sysTimerManager.DeltaTime;
				if (msgElapsed > 2.0f)
				{
					NGUITweenList.Group group = tweens.GetGroup(TWEEN_MESSAGE_CLOSE);
					if (group != null)
					{
						group.Play(true);
					}
					msgElapsed = 0.0f;
					msgWait = false;
				}
			}

		}

		//よくつかう.
		private string GetSptiteName(appCommonParam.WeaponType type)
		{
			switch (type)
			{
				// NONE and any unlisted type give an empty part, so the sprite name is just the
				// prefix plus the level.
				case appCommonParam.WeaponType.NONE: 	return string.Empty;
				case appCommonParam.WeaponType.SWORD: 	return "sword";
				case appCommonParam.WeaponType.SPEAR: 	return "lance";
				case appCommonParam.WeaponType.BOW: 	return "arrow";
				case appCommonParam.WeaponType.MAGIC: 	return "mg";
				case appCommonParam.WeaponType.CANNON: 	return "cannon";
			}
			return string.Empty;
		}

		/// <summary>
		/// レベルに応じた修正文字列.
		/// </summary>
		private string GetLv(int lv)
		{
			// Level 2 gives Lv2.
			return "Lv" + lv;
		}

		/// <summary>
		/// コールバック登録.
		/// </summary>
		public void SetOnChanged(Action<appCommonParam.WeaponType> method)
		{
			onChanged = method;
		}

		/// <summary>
		/// 変更時.
		/// </summary>
		public void OnChange(int weaponType, int level, bool se)
		{
			// The int is cast without a range check, and values outside the enum get the empty
			// sprite part. For example, SWORD at level 3 builds itm_attackup_swordLv3.
			appCommonParam.WeaponType type = (appCommonParam.WeaponType)weaponType;

			if (icon != null)
			{
				icon.spriteName = PREFIX + GetSptiteName(type) + GetLv(level);
			}
			if (back != null)
			{
				// The empty-slot background shows only when no weapon is set.
				back.SetActive(type == appCommonParam.WeaponType.NONE);
			}

			if (onChanged != null)
			{
				// The callback fires on every call, even when the type has not changed.
				onChanged(type);
			}

			if (se == true)
			{
				appSoundManager.instance.PlaySE("powerUpBuf");
			}
		}

		/// <summary>
		/// This overload always plays the power-up sound.
		/// </summary>
		public void OnChange(int weaponType, int lv)
		{
			OnChange(weaponType, lv, true);
		}

		private void OnMsgOpened()
		{
			// Starts the 2-second hold that Update counts.
			msgWait = true;
		}


		private void OnMsgClosed()
		{
			msgWait = false;
			if(message != null)
				message.SetActive(false);
		}

		/// <summary>
		/// メッセージを表示して消すアニメを.
		/// </summary>
		public void Open()
		{
			if (message != null)
			{
				message.SetActive(true);
			}
			// 26 is the same group as TWEEN_MESSAGE_OPEN. The message is switched on before the
			// tween plays and is switched off again only by OnMsgClosed.
			NGUITweenList.Group group = tweens.GetGroup(26);	// メッセージ.
			if (group != null)
			{
				group.Play(true);
			}
		}

	}

		
	/// <summary>
	/// ゲームクリア時のクリスタルゲット演出管理用クラス.
	/// </summary>
	private class UIDirectionItemController
	{
		/// <summary>
		/// Template that is hidden and only cloned. It never plays an effect itself.
		/// </summary>
		private GameObject m_Origin;
		private List<UIDirectionItem> m_Items = new List<UIDirectionItem>();
		
		public UIDirectionItemController(GameObject origin)
		{
			m_Origin = origin;
			if (m_Origin != null)
			{
				// The template is hidden before Standby clones it, so the clones are created
				// inactive.
				m_Origin.SetActive(false);
			}

			// 個数をあらかじめ作っておく.
			Standby();
		}

		private void Standby()
		{
			// Pre-builds five items beside the template, copying its parent and local transform.
			// Each is forced hidden and idle, so all are free for Add.
			for (int i = 0; i < 5; i++)
			{
				GameObject clone = GameObject.Instantiate(m_Origin) as GameObject;
				if (clone == null)
				{
					continue;
				}
				clone.transform.parent = m_Origin.transform.parent;
				clone.transform.localPosition = m_Origin.transform.localPosition;
				clone.transform.localScale = m_Origin.transform.localScale;
				clone.transform.localRotation = m_Origin.transform.localRotation;

				UIDirectionItem item = new UIDirectionItem(clone, this);
				if (item != null)
				{
					item.DeactivateForce();
					m_Items.Add(item);
				}
			}
		}

		public void Update()
		{
			if(m_Items != null)
			{
				// Only active items are stepped. An item goes inactive when its end state hides
				// its root.
				foreach(UIDirectionItem item in m_Items)
				{
					if (item.IsActive == false)
					{
						continue;
					}
					item.Update();
				}
			}
		}

		/// <summary>
		/// データを指定してドロップ演出.
		/// </summary>
		public UIDirectionItem Add(appNetworkElement.DataItem item)
		{
			// Reuses the first inactive pooled item. Only when every item is busy is a new clone
			// made and kept permanently, so the pool grows to the peak number of running effects.
			// The data argument is not used here, and the returned item still needs Activate to
			// start.
			UIDirectionItem find = m_Items.Find((UIDirectionItem o) =>
			{
				return !o.IsActive;
			});

			if (find != null)
			{
				return find;
			}

			if(m_Origin == null)
			{
				return null;
			}

			GameObject clone = GameObject.Instantiate(m_Origin) as GameObject;
			if (clone == null)
			{
				return null;
			}
			clone.SetActive(true);
			Transform tOr = m_Origin.transform;
			Transform tCl = clone.transform;
			tCl.parent = tOr.parent;
			tCl.localPosition = tOr.localPosition;
			tCl.localScale = tOr.localScale;
			tCl.localRotation = tOr.localRotation;

			UIDirectionItem order = new UIDirectionItem(clone, this);
			m_Items.Add(order);

			return order;
		}

		/// <summary>
		/// False means every pooled effect has finished or none was started.
		/// </summary>
		public bool IsActive()
		{
			if (m_Items == null)
			{
				return false;
			}
			UIDirectionItem find = m_Items.Find((UIDirectionItem o) =>
			{
				return o.IsActive;
			});
			return (find != null);
		}
	}

	/// <summary>
	/// アイテム演出UIクリスタル版管理クラス.
	/// </summary>
	private class UIFullCrystalController
	{
		/// <summary>
		/// Sprite scale by rarity, chosen in GetRarityScale.
		/// </summary>
		private const float CRYSTAL_SCALE_RARITY_LOWER_3 = 0.6f;
		private const float CRYSTAL_SCALE_RARITY_4 = 0.8f;
		private const float CRYSTAL_SCALE_RARITY_UPPER_5 = 1.0f;


		private appGameMainView m_Parent;

		private UIDirectionItemController m_Controller;
		private Transform m_Arrive;
		/// <summary>
		/// m_BeginNum counts crystals whose effect has started, and m_EndNum counts those that have
		/// arrived. Both start at the constructor's count, so only crystals beyond it are animated.
		/// </summary>
		private int m_BeginNum;
		private int m_EndNum;
		private float m_Elapsed;

		public UIFullCrystalController(appGameMainView parent, GameObject arrive, UIDirectionItemController controller, int num)
		{
			m_Parent = parent;
			m_Controller = controller;
			m_Arrive = (arrive != null) ? arrive.transform : null;
			m_BeginNum = num;
			m_EndNum = num;
		}

		public int BeginNum
		{
			get
			{
				return m_BeginNum;
			}
		}

		public int EndNum
		{
			get
			{
				return m_EndNum;
			}
		}

		/// <summary>
		/// Starts at most one crystal per call, and only after more than 0.3 seconds, while fewer
		/// than crystalNum have begun. The data comes from crystalDropTbl at index m_BeginNum. For
		/// example, built with 2 and called with 5, it starts entries 2, 3 and 4 about 0.3 seconds
		/// apart. If the index is out of range or Add fails, nothing advances and the timer keeps
		/// running, so the next call retries at once.
		/// </summary>
		public void Update(int crystalNum)
		{
			m_Elapsed += sysTimerManager.DeltaTime;
			if (m_Elapsed > 0.3f)
			{
				if (m_BeginNum < crystalNum)
				{
					// クリスタルの不足.
					appNetworkElement.DataItem[] items = appCommon.instance.battleInfo.crystalDropTbl;
					if( items != null && m_BeginNum >= 0 && m_BeginNum < items.Length )
					{
						bool result = Add(items[m_BeginNum]);
						if (result == true)
						{
							m_BeginNum++;
							m_Elapsed = 0.0f;
						}
					}
				}
			}
		}

		/// <summary>
		/// データを指定してドロップ演出.
		/// </summary>
		public bool Add(appNetworkElement.DataItem item)
		{
			if (m_Controller == null)
			{
				return false;
			}

			// Returns false when no item can be obtained, which makes Update retry.
			UIDirectionItem order = m_Controller.Add(item);
			if (order == null)
			{
				return false;
			}

			int rarity = appUIUtil.GetRarity(item);
			// Order matters here: Activate clears the end callback and centre sound key, so
			// SetOnEnd and SetCenterSEKey must come after it.
			order.Activate(item);
			order.SetOnEnd(OnCrystalAnimEnd);
			order.SetSpriteName("atlas_ingame", appUIUtil.GetCrystalSpriteName(rarity));
			order.SetCenterSEKey("crystalSet");
			order.SetTweenType(UIDirectionItem.TweenType.MOVE_TO_CENTER);
			// Rarity 4, for example, gives scale 0.8.
			order.SetSpriteScale(GetRarityScale(rarity));

			return true;
		}

		private void OnCrystalAnimEnd()
		{
			// Runs once per arriving crystal: counts the arrival, raises the view's displayed
			// crystal count and plays the coin sound.
			m_EndNum++;	// 終端到着の数.
			if(m_Parent != null)
			{
				m_Parent.AddCrystalNumOnDisp();
			}
			if (m_Arrive != null)
			{
				// 到着時のトランスフォーム.
			}

			appSoundManager.instance.PlaySE("getCoin");
		}

		private float GetRarityScale(int rarity)
		{
			// Rarity 3 or below gives 0.6, exactly 4 gives 0.8, and 5 or above gives 1.0.
			if (rarity <= 3)
			{
				return CRYSTAL_SCALE_RARITY_LOWER_3;
			}
			else if (rarity <= 4)
			{
				return CRYSTAL_SCALE_RARITY_4;
			}
			return CRYSTAL_SCALE_RARITY_UPPER_5;
		}
	}
	
	/// <summary>
	/// クリスタルゲット演出用個別クラス.
	/// </summary>
	private class UIDirectionItem
	{
		/// <summary>
		/// Group ids in the item's own tween list. MOVE_TO_CENTER uses 28 then 29, APPER_ON_CENTER
		/// uses 60 then 61, and both use 30 and 31 for the light.
		/// </summary>
		protected const int TWEEN_TO_CENTER = 28;		// Group 28.中央寄せ時の演出.
		protected const int TWEEN_TO_COUNTER = 29;		// Group 29.終了地点へ向かう演出.
		protected const int TWEEN_APPER = 60;			// Group 60.出現時演出.
		protected const int TWEEN_DISAPPER = 61;		// Group 61.消滅時演出.
		protected const int TWEEN_ENABLE_LIGHT = 30;	// Group 30.光の展開演出.
		protected const int TWEEN_DISABLE_LIGHT = 31;	// Group 31.光の撤収演出.
		/// <summary>
		/// Seconds spent in the wait state before leaving for the end point.
		/// </summary>
		protected const float MID_WAIT = 1.0f;

		protected GameObject m_Root;
		protected UISprite m_Sprite;
		protected System.Action m_OnEnd;
		protected UIDirectionItemController m_Controller;
		protected string m_CenterSEKey = string.Empty;
		protected TweenType m_Type = TweenType.APPER_ON_CENTER;

		/// <summary>
		/// Each item owns its state machine and tween list, so pooled items animate independently.
		/// </summary>
		protected sysStateMachine m_State = new sysStateMachine();
		protected NGUITweenList m_Tweens = new NGUITweenList();

		public enum TweenType
		{
			MOVE_TO_CENTER,
			APPER_ON_CENTER,
		};

		public UIDirectionItem(GameObject root, UIDirectionItemController controller)
		{
			m_Root = root;
			m_Controller = controller;

			// UIコンポーネントの探索.
			m_Sprite = GameObjectUtil.FindChildComponentAll<UISprite>(root, "Sprite", true);

			// ステート
			m_State.AddState("idle", null, null, null);
			// Flow: toCenter plays the arrival group and waits for it, wait shows the light for
			// MID_WAIT seconds, toCounter plays the leaving group, and end hides the item, calls
			// the end callback and returns to idle.
			m_State.AddState("toCenter", new sysStateMachine.StateMethod(StateToCenter_Begin), new sysStateMachine.StateMethod(StateToCenter_Main), null);
			m_State.AddState("wait", new sysStateMachine.StateMethod(StateWait_Begin), new sysStateMachine.StateMethod(StateWait_Main), null);
			m_State.AddState("toCounter", new sysStateMachine.StateMethod(StateToCounter_Begin), new sysStateMachine.StateMethod(StateToCounter_Main), null);
			m_State.AddState("end", new sysStateMachine.StateMethod(StateEnd_Begin), null, null);
			m_State.Reset("init");

			// Tween初期化.
			m_Tweens.Initialize(root, true);
		}

		public bool IsActive
		{
			get
			{
				// Activate sets this flag and the end state clears it. The controller treats items
				// with it cleared as free.
				return (m_Root != null) ? m_Root.activeSelf : false;
			}
		}

		public void Update()
		{
			m_State.Update();
		}

		/// <summary>
		/// 有効化.
		/// </summary>
		public virtual void Activate(appNetworkElement.DataItem item)
		{
			if (m_Root != null)
			{
				m_Root.SetActive(true);
			}

			// 光の初期化.
			NGUITweenList.Group group = m_Tweens.GetGroup(TWEEN_ENABLE_LIGHT);
			if (group != null && group.tweens != null)
			{
				// The light tweens are rewound, sampled at their start and disabled, so a reused
				// item shows no leftover light until the wait state plays it.
				foreach (UITweener tween in group.tweens)
				{
					tween.ResetToBeginning();
					tween.Sample(0.0f, false);
					tween.enabled = false;
				}
			}

			// Only these per-run settings are cleared. The tween type stays at its last value
			// unless it is set again.
			m_OnEnd = null;
			m_CenterSEKey = string.Empty;

			m_State.RequestState("toCenter");
		}

		/// <summary>
		/// 強制非表示化.
		/// </summary>
		public void DeactivateForce()
		{
			if (m_Root != null)
			{
				m_Root.SetActive(false);
			}
			// Hides the item and drops any effect in progress without calling the end callback.
			m_State.Reset("idle");
		}

		/// <summary>
		/// Sprite設定.
		/// </summary>
		public void SetSpriteName(string atlasName, string spriteName)
		{
			if (m_Sprite != null)
			{
				// The atlas name is lower-cased before lookup. If no atlas is found, the sprite
				// keeps its current atlas but still takes the new sprite name, and NGUIUtil.Snap
				// is applied afterwards.
				atlasName = atlasName.ToLower();
				appUIAtlasContainer.TexInfo info = appUIAtlasContainer.instance.GetTexInfo(atlasName);
				if (info != null)
				{
					m_Sprite.atlas = info.atlas;
				}
				m_Sprite.spriteName = spriteName;
				NGUIUtil.Snap(m_Sprite);
			}
		}

		/// <summary>
		/// 終了時のアクション.
		/// </summary>
		public void SetOnEnd(System.Action onEnd)
		{
			m_OnEnd = onEnd;
		}

		public void SetCenterSEKey(string key)
		{
			m_CenterSEKey = key;
		}

		public void SetTweenType(TweenType type)
		{
			m_Type = type;
		}

		public void SetSpriteScale(float value)
		{
			if(m_Sprite != null)
			{
				// Uses the same value on all three axes, and applies it to the sprite's transform
				// rather than the root.
				Vector3 scale = Vector3.one;
				scale.x = value;
				scale.y = value;
				scale.z = value;
				m_Sprite.transform.localScale = scale;
			}
		}

		/// <summary>
		/// ステート：中央演出開始.
		/// </summary>
		protected virtual void StateToCenter_Begin(sysStateMachine state)
		{
			if (m_Root != null)
			{
				m_Root.SetActive(true);
			}

			// For MOVE_TO_CENTER, the appear group's alpha targets are forced fully opaque. For
			// APPER_ON_CENTER, objects moved by the centre group's position tweens are placed at
			// local zero, so the item starts centred.
			if (m_Type == TweenType.MOVE_TO_CENTER)
			{
				NGUITweenList.Group group = m_Tweens.GetGroup(TWEEN_APPER);
				if (group != null && group.tweens != null)
				{
					foreach (UITweener tween in group.tweens)
					{
						TweenAlpha item = tween as TweenAlpha;
						if (item != null)
						{
							item.cachedRect.alpha = 1.0f;
						}
					}
				}
			}
			else if(m_Type == TweenType.APPER_ON_CENTER)
			{
				NGUITweenList.Group group = m_Tweens.GetGroup(TWEEN_TO_CENTER);
				if (group != null && group.tweens != null)
				{
					foreach (UITweener tween in group.tweens)
					{
						if (tween is TweenPosition)
						{
							tween.gameObject.transform.localPosition = Vector3.zero;
						}
					}
				}
			}

			// Then plays the type's arrival group: 28 for MOVE_TO_CENTER, 60 otherwise.
			int index = (m_Type == TweenType.MOVE_TO_CENTER) ? TWEEN_TO_CENTER : TWEEN_APPER;
			NGUITweenList.Group tGroup = m_Tweens.GetGroup(index);
			if (tGroup != null)
			{
				tGroup.Play(true);
			}
		}

		/// <summary>
		/// ステート：中央演出実行.
		/// </summary>
		protected virtual void StateToCenter_Main(sysStateMachine state)
		{
			int index = (m_Type == TweenType.MOVE_TO_CENTER) ? TWEEN_TO_CENTER : TWEEN_APPER;
			NGUITweenList.Group tGroup = m_Tweens.GetGroup(index);
			// Once that group has finished, or does not exist, the appear sound plays and the wait
			// state is requested.
			if (tGroup == null || tGroup.IsDisable())
			{
				appSoundManager.instance.PlaySE("gachaCrstlAppear");
				state.RequestState("wait");
			}
		}

		/// <summary>
		/// ステート：待機開始.
		/// </summary>
		protected virtual void StateWait_Begin(sysStateMachine state)
		{
			NGUITweenList.Group group = m_Tweens.GetGroup(TWEEN_ENABLE_LIGHT);
			if (group != null)
			{
				group.Play(true);
			}

			// The centre sound plays only if a key was set after Activate.
			if(string.IsNullOrEmpty(m_CenterSEKey) == false)
			{
				appSoundManager.instance.PlaySE(m_CenterSEKey);
			}
		}

		/// <summary>
		/// ステート：待機処理.
		/// </summary>
		protected virtual void StateWait_Main(sysStateMachine state)
		{
			// Uses the state machine's time in the current state. After 1 second the light closes
			// and toCounter is requested.
			if (state.GetTime() > MID_WAIT)
			{
				state.RequestState("toCounter");

				NGUITweenList.Group group = m_Tweens.GetGroup(TWEEN_DISABLE_LIGHT);
				if (group != null)
				{
					group.Play(true);
				}
			}
		}

		/// <summary>
		/// ステート：終了地点へ向かう演出開始.
		/// </summary>
		protected virtual void StateToCounter_Begin(sysStateMachine state)
		{
			// Plays 29 for MOVE_TO_CENTER or 61 otherwise, mirroring the choice made in toCenter.
			int index = (m_Type == TweenType.MOVE_TO_CENTER) ? TWEEN_TO_COUNTER : TWEEN_DISAPPER;
			NGUITweenList.Group group = m_Tweens.GetGroup(index);
			if (group != null)
			{
				group.Play(true);
			}
		}

		/// <summary>
		/// ステート：終了地点へ向かう演出実行.
		/// </summary>
		protected virtual void StateToCounter_Main(sysStateMachine state)
		{
			int index = (m_Type == TweenType.MOVE_TO_CENTER) ? TWEEN_TO_COUNTER : TWEEN_DISAPPER;
			NGUITweenList.Group group = m_Tweens.GetGroup(index);
			if (group == null || group.IsDisable())
			{
				state.RequestState("end");
			}
		}

		/// <summary>
		/// ステート：終了.
		/// </summary>
		protected virtual void StateEnd_Begin(sysStateMachine state)
		{
			if (m_Root != null)
			{
				// Scale goes back to 1 so a reused item starts at full size. The root is hidden
				// before the callback runs, so IsActive already reads false inside it.
				SetSpriteScale(1.0f);
				m_Root.SetActive(false);
			}
			if(m_OnEnd != null)
			{
				m_OnEnd();
			}
			state.RequestState("idle");
		}
	}

		
	/// <summary>
	/// パカパカ用クラス.
	/// </summary>
	protected class UIMultiWait
	{
		/// <summary>
		/// Group ids handed to the open/close controller.
		/// </summary>
		private const int TWEEN_OPEN	= 3;	// パカっと開く.
		private const int TWEEN_CLOSE	= 4;	// パカっと閉じる.

		/// <summary>
		/// The message shows zero to four trailing dots, and the count changes once per 0.6
		/// seconds.
		/// </summary>
		private const int SUFFIX_MAX		= 4;
		private const float SUFFIX_INTERVAL	= 0.6f;
		
		private GameObject m_Root;
		private UILabel m_Msg;
		
		private string m_Text = string.Empty;
		private float m_Time;
		private int m_SuffixCount;

		private appUiOpenCloseController m_OpenClose;

		public UIMultiWait(GameObject root)
		{
			m_Root	= root;
			m_Msg	= GameObjectUtil.FindChildComponentAll<UILabel>(root, "Message", true);
			m_Time	= 0.0f;
			m_Text = appMessageParam.GetString(appMessageParam.Category.UI, "Panel_Game", "MultiWait", "message");

			m_OpenClose = new appUiOpenCloseController();
			if (m_OpenClose != null)
			{
				m_OpenClose.Initialize( root, true );
			}

			if (m_Msg != null)
			{
				m_Msg.text = m_Text;
				// Places the label half its width to the left of the root's origin.
				Vector3 pos = Vector3.left * (float)m_Msg.width * 0.5f;
				m_Msg.transform.localPosition = pos;
			}
		}

		public bool isOpen
		{
			// These flags read the controller's state and return false when the controller is
			// missing.
			get { return (m_OpenClose != null) ? m_OpenClose.IsOpen : false; }
		}

		public bool isClose
		{
			get { return (m_OpenClose != null) ? m_OpenClose.IsClose : false; }
		}

		public bool isOpened
		{
			get { return (m_OpenClose != null) ? m_OpenClose.IsOpened : false; }
		}

		public bool isClosed
		{
			get { return (m_OpenClose != null) ? m_OpenClose.IsClosed : false; }
		}
		
		public void Update(float delta)
		{
			// Once the total passes 0.6 seconds, the dot count advances, the text is rebuilt and
			// the timer restarts at zero, dropping any excess time. The suffix is always four
			// characters, dots then spaces. A count of 2 gives two dots and two spaces, and after
			// 4 the count wraps to 0, which gives four spaces.
			m_Time += delta;
			if (m_Time > SUFFIX_INTERVAL)
			{
				m_SuffixCount++;
				if (m_SuffixCount > SUFFIX_MAX)
				{
					m_SuffixCount = 0;
				}
				m_Time = 0.0f;

				string suffix = string.Empty;
				for (int i = 0; i < SUFFIX_MAX; i++)
				{
					suffix += (i < m_SuffixCount) ? "." : " ";
				}
				if (m_Msg != null)
				{
					m_Msg.text = m_Text + suffix;
				}
			}
		}
		
		public void Open()
		{
			if (m_OpenClose != null)
			{
				// Only starts the controller's tween. Progress is read back through the flags
				// above.
				m_OpenClose.Open(TWEEN_OPEN);
			}
		}
		
		public void Close()
		{
			if (m_OpenClose != null)
			{
				m_OpenClose.Close(TWEEN_CLOSE);
			}
		}
		
		public void SetActive(bool isActive)
		{
			if( m_Root != null )
			{
				// Toggles the root directly, without the open or close tweens.
				m_Root.SetActive(isActive);
			}
		}
	}

	/// <summary>
	/// クリスタル獲得表示クラス.
	/// </summary>
	protected class UIRewardSet
	{
		private UILabel				m_Label  = null;	// ラベル.
		private NGUITweenList.Group m_TwnGrp = null;	// トゥイーン.

		/// <summary>
		/// Starts at -1 so the first SetValue updates the label, unless that value is -1 itself.
		/// </summary>
		private int m_Value = -1;	// セット値.

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public UIRewardSet()
		{
		}

		/// <summary>
		/// セットアップ.
		/// </summary>
		public void Setup( UILabel label, NGUITweenList twnList, int twnGrp )
		{
			m_Label = label;
			m_Value = -1;
			if (twnList != null)
			{
				// Without a tween list, the group keeps its previous value, which is null on a
				// fresh instance.
				m_TwnGrp = twnList.GetGroup(twnGrp);
			}
		}

		/// <summary>
		/// 値の設定.
		/// </summary>
		public void SetValue(int val, bool isPlayTwn)
		{
			SetValue(val, isPlayTwn, false);
		}

		/// <summary>
		/// 値の設定.
		/// </summary>
		public void SetValue(int val, bool isPlayTwn, bool isComma)
		{
			// A repeated value does nothing: the label is not rewritten and the tween does not
			// replay, even if the comma flag differs.
			if (m_Value == val)
			{
				return;
			}

			m_Value = val;
			if (m_Label != null)
			{
				// Comma formatting is left to appUIUtil.GetCommaValueString. Otherwise the plain
				// decimal string is used.
				string str = (isComma) ? appUIUtil.GetCommaValueString(val) : val.ToString();
				m_Label.text = str;
			}

			if (isPlayTwn && m_TwnGrp != null)
			{
				// When requested, the group replays from the start on each change.
				m_TwnGrp.Play(true);
			}
		}
	}
}
