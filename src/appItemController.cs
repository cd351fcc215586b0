/*
 * Keeps the list of live items, creates and removes them, and tracks up to two fingers as touch
 * hit spheres. CreateItem reads the item's quest data, may swap one of three weapon IDs for a
 * weighted random pick, then adds an appItemUi, appItemUiHeart or plain appItem under the UI
 * transform or this transform. Update does nothing until isInitialized is set or while paused.
 * Otherwise it destroys items whose isEnd is set, then refreshes the touch spheres on the hit
 * controller made in Initialize. Screen-space move and create ranges are turned into world
 * rectangles, cached per camera z and area index, and shifted by later camera movement.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// アイテム管理.
/// </summary>
[AddComponentMenu("Scripts/Item/appItemController")]
public class appItemController : sysMonoBehaviour
{
	/// <summary>タッチデータ.</summary>
	private class TouchData
	{
		/// <summary>タッチ判定.</summary>
		public sysHitObjectSphere2D		hitTouch = null;
		/// <summary>判定が有効な時間.</summary>
		public float					hitTouchTime = 0.0f;
		/// <summary>判定ID.</summary>
		public int						id = -1;
		/// <summary>指のタッチID.</summary>
		public int						touchID = -1;
		
		/// <summary>コンストラクタ.</summary>
		public TouchData(int id, float radius, sysHitController hitController)
		{
			// Each slot starts with no finger (touchID -1) and no time left, so UpdateTouchHit
			// treats it as free.
			this.id = id;
			touchID = -1;
			hitTouchTime = 0.0f;
			// The sphere is named from the two-digit id, so ids 0 and 1 give "touch00" and
			// "touch01". It both belongs to and masks the ITEM category, with the radius read from
			// the game parameters.
			hitTouch = new sysHitObjectSphere2D();
			hitTouch.SetName("touch" + id.ToString("00"));
			hitTouch.SetCategory(sysHitObject.Category.ITEM);
			hitTouch.AddMask(sysHitObject.Category.ITEM);
			hitTouch.SetRadius(radius);
			hitTouch.Initialize(hitController, null);
		}

		/// <summary>終了.</summary>
		public void Release()
		{
			// Clearing both ids means a released slot can never match a finger's uniqid again.
			id = -1;
			touchID = -1;
			if(hitTouch != null)
			{
				hitTouch.Release();
				hitTouch = null;
			}
		}

		/// <summary>指のタッチを更新.</summary>
		public void SetEnable(Vector3 worldPos, float touchTime, int touch)
		{
			// Turns the sphere on at worldPos and refills the lifetime. After Release, hitTouch is
			// null, so the call changes nothing.
			if(hitTouch != null)
			{
				hitTouch.SetEnable(true);
				hitTouch.Update(worldPos);
				hitTouchTime = touchTime;
				touchID = touch;
			}
		}

		/// <summary>
		/// Returns false once the slot has been released.
		/// </summary>
		public bool IsHitEnable()
		{
			if(hitTouch != null)
			{
				return hitTouch.IsHitEnable();
			}
			return false;
		}

		/// <summary>指のタッチを更新.</summary>
		public bool Update(float elapse)
		{
			// A zero or negative frame time leaves the timer as it is and reports no expiry.
			if(elapse <= 0.0f)
			{
				return false;
			}
			// With a lifetime of 2.0 and frames of about 0.0167, the sphere turns off after about
			// 120 frames. The timer is then clamped to 0. Because touchID is kept, the next frame
			// goes below zero again and returns true again, until SetEnable re-arms the slot.
			hitTouchTime -= elapse;
			if(hitTouchTime < 0.0f)
			{
				if(hitTouch != null)
				{
					hitTouch.SetEnable(false);
					hitTouchTime = 0.0f;
				}
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Lifetime of a touch sphere after its finger was last seen, in sysTimerManager.DeltaTime
	/// units. UpdateTouchHit also uses it as the limit for a slot being free.
	/// </summary>
	private const float TOUCH_ELAPSE = 2.0f;
	
	/// <summary>transformのキャッシュ.</summary>
	private Transform m_CacheTrans = null;

	[SerializeField] private GameObject		m_Prefab = null;
	private List<appItem>					m_ItemList = new List<appItem>();

	/// <summary>
	/// Largest number of item hits one CheckTouch call counts; once reached, the remaining items
	/// are not asked.
	/// </summary>
	public int m_CheckCountMax = 2;
	/// <summary>
	/// Starts at 3 but is replaced by the "itm_hit_num" parameter in Initialize, and is exposed as
	/// hitCheckNumMax.
	/// </summary>
	public int m_CheckItemHitMax = 3;

	private float m_ItemHitRadius = 1.0f;
	private sysHitController m_HitController = null;
	private float m_TouchRadius = 1.0f;
	private TouchData[] m_TouchDatas = null;

	/// <summary>
	/// Corners in screen pixels, already scaled from the base screen size in Initialize.
	/// </summary>
	private Vector2 m_MoveRange2DTL = Vector2.zero;
	private Vector2 m_MoveRange2DRB = Vector2.zero;
	private Vector2 m_CreateRange2DTL = Vector2.zero;
	private Vector2 m_CreateRange2DRB = Vector2.zero;
	/// <summary>
	/// Cache keys for the world rectangles. The -10000 z and -1 area make the first range request
	/// recompute, unless the camera sits exactly at that z.
	/// </summary>
	private float m_RegCamPosZ = -10000f;
	private int m_RegAreaIndex = -1;
	/// <summary>
	/// Camera position at the last recompute; the range getters shift the cached rectangles by the
	/// camera's movement since then.
	/// </summary>
	private Vector3 m_BaseCamPos = Vector3.zero;

	private Rect m_MoveRange3DRect = new Rect();
	private Rect m_CreateRange3DRect = new Rect();

	[SerializeField] private GameObject		m_UiPrefab = null;
	[SerializeField] private GameObject		m_UiHeartPrefab = null;
	private UIPanel							m_UiPanel = null;
	private Transform						m_CacheUiTrans = null;

	protected static appItemController m_Instance = null;

	/// <summary>
	/// Resolved lazily from appCameraOperator in UpdateTouchHit.
	/// </summary>
	private sysCameraBase cacheCam = null;

	public int count
	{
		get
		{
			return m_ItemList.Count;
		}
	}

	public sysHitController hitController
	{
		get
		{
			return m_HitController;
		}
	}

	public int hitCheckNumMax
	{
		get
		{
			return m_CheckItemHitMax;
		}
	}

	public float itemHitRadius
	{
		get
		{
			return m_ItemHitRadius;
		}
	}


	//--------------------------------------------------------------------
	//====================================================================
	/// <summary>transformキャッシュ参照用.</summary>
	protected Transform cacheTrans
	{
		get
		{
			return m_CacheTrans;
		}
	}

	protected Transform cacheUiTrans
	{
		get
		{
			return m_CacheUiTrans;
		}
	}


	//====================================================================
	/// <summary>インスタンスが有効かチェックする.</summary>
	public static bool HasInstance()
	{
		return (m_Instance != null);
	}

	//====================================================================
	/// <summary>インスタンス参照用.</summary>
	public static appItemController		instance { get { return m_Instance; } }


	//--------------------------------------------------------------------
	//====================================================================
	protected virtual void OnDrawGizmos()
	{
		// Draws the same camera-shifted rectangles the range getters return, black for the move
		// range and cyan for the create range at half alpha. It never refreshes the cache.
		Vector3 nowPos = Camera.main.transform.position;
		Vector3 subPos = nowPos - m_BaseCamPos;

		// 移動可範囲を描画.
		const float alpha = 0.5f;
		Rect viewArea = new Rect(m_MoveRange3DRect.xMin + subPos.x, m_MoveRange3DRect.yMin + subPos.y, m_MoveRange3DRect.width, m_MoveRange3DRect.height);

		Gizmos.color = Color.black * alpha;
		Gizmos.DrawCube(viewArea.center, viewArea.size);

		// アイテム作成範囲を描画.
		viewArea = new Rect(m_CreateRange3DRect.xMin + subPos.x, m_CreateRange3DRect.yMin + subPos.y, m_CreateRange3DRect.width, m_CreateRange3DRect.height);

		Gizmos.color = Color.cyan * alpha;
		Gizmos.DrawCube(viewArea.center, viewArea.size);
	}

	//====================================================================
	/// <summary>初期化前リセット.</summary>
	private void Awake()
	{
		// 自身を登録.
		m_Instance = this;

		// transformキャッシュ.
		m_CacheTrans = transform;

		// UIパネル参照.
		m_UiPanel = GetComponentInChildren<UIPanel>();
		// The panel is shown only when a UI prefab is set, but m_CacheUiTrans is still stored, so
		// UI items can be parented under it even when it is hidden.
		if(m_UiPanel != null)
		{
			m_UiPanel.enabled = true;

			// プレハブが指定無しの場合UIは表示しない.
			if(m_UiPrefab == null)
			{
				m_UiPanel.enabled = false;
			}

			m_CacheUiTrans = m_UiPanel.gameObject.transform;
		}
	}

	//====================================================================
	/// <summary>初期化.</summary>
	public override void Initialize()
	{
		base.Initialize();

		// パラメータ取得.
		m_CheckItemHitMax = appCommonParam.GetConstInt(appCommonParam.Category.GAME, "itm_hit_num");
		m_ItemHitRadius = appCommonParam.GetConstFloat(appCommonParam.Category.GAME, "itm_hit_radius");
		m_TouchRadius = appCommonParam.GetConstFloat(appCommonParam.Category.GAME, "itm_touch_radius");

		// Each range parameter is scaled by the actual-to-base screen ratio. For example, 100 on a
		// base width of 640 becomes 200 on a 1280-pixel-wide screen. Y values also subtract
		// cutVerticalHalf.
		Vector2 defaultSize = UIScreenSizeAdjust.baseScreenSize;

		// 移動可範囲.
		m_MoveRange2DTL.x = appCommonParam.GetConstFloat(appCommonParam.Category.GAME, "itm_mv_range_lx") * Screen.width / defaultSize.x;
		m_MoveRange2DTL.y = appCommonParam.GetConstFloat(appCommonParam.Category.GAME, "itm_mv_range_ly") * Screen.height / defaultSize.y - UIScreenSizeAdjust.cutVerticalHalf;
		m_MoveRange2DRB.x = appCommonParam.GetConstFloat(appCommonParam.Category.GAME, "itm_mv_range_rx") * Screen.width / defaultSize.x;
		m_MoveRange2DRB.y = appCommonParam.GetConstFloat(appCommonParam.Category.GAME, "itm_mv_range_ry") * Screen.height / defaultSize.y - UIScreenSizeAdjust.cutVerticalHalf;

		// アイテム作成範囲.
		m_CreateRange2DTL.x = appCommonParam.GetConstFloat(appCommonParam.Category.GAME, "itm_range_lx") * Screen.width / defaultSize.x;
		m_CreateRange2DTL.y = appCommonParam.GetConstFloat(appCommonParam.Category.GAME, "itm_range_ly") * Screen.height / defaultSize.y - UIScreenSizeAdjust.cutVerticalHalf;
		m_CreateRange2DRB.x = appCommonParam.GetConstFloat(appCommonParam.Category.GAME, "itm_range_rx") * Screen.width / defaultSize.x;
		m_CreateRange2DRB.y = appCommonParam.GetConstFloat(appCommonParam.Category.GAME, "itm_range_ry") * Screen.height / defaultSize.y - UIScreenSizeAdjust.cutVerticalHalf;
		// Called only to fill the cached world rectangles; the returned rectangle is ignored.
		GetHitRangeRect();

		// アイテムヒットコントローラ生成.
		m_HitController = sysHitController.AddController();

		// タッチ判定生成.
		CreateHitTouch();
	}
	
	//====================================================================
	/// <summary>タッチ判定生成.</summary>
	private void CreateHitTouch()
	{
		// Only two slots exist, so at most two fingers hold touch spheres at once.
		m_TouchDatas = new TouchData[2];
		for(int i = 0;i < m_TouchDatas.Length;i++)
		{
			m_TouchDatas[i] = new TouchData(i, m_TouchRadius, m_HitController);
		}
	}

	//====================================================================
	/// <summary>移動可能範囲取得.</summary>
	public Rect GetHitRangeRect()
	{
		// 移動可範囲.
		if(Camera.main != null)
		{
			// When a recompute is needed, the camera z, area index and position are recorded. Both
			// rectangles are then rebuilt from their screen corners, using a depth of -z. A camera
			// at z = -10 gives depth 10, which reaches the z = 0 plane when the camera looks along
			// +z.
			Vector3 camPos = Camera.main.transform.position;

			// 初期化 or カメラ座標またはエリア状態に変化があったら再計算する.
			if(CheckUpdateRect(camPos) == true)
			{
				m_RegCamPosZ = camPos.z;
				if(appTeamManager.localTeam != null)
				{
					// ステージ設定参照.
					appStageSetting _setting = appTeamManager.localTeam.stageSetting;
					if(_setting != null)
					{
						// 進行度の情報から現在のエリア取得.
						appStageSetting.AreaInfo _area = _setting.GetCurrentArea();
						if(_area != null)
						{
							m_RegAreaIndex = _area.index;
						}
					}
				}

				m_BaseCamPos = camPos;

				// カメラ小表示を考慮 & 画面演出に合わせて.
				Vector3 tl = Camera.main.ScreenToWorldPoint(new Vector3(m_MoveRange2DTL.x, m_MoveRange2DTL.y, -m_RegCamPosZ));
				Vector3 rb = Camera.main.ScreenToWorldPoint(new Vector3(m_MoveRange2DRB.x, m_MoveRange2DRB.y, -m_RegCamPosZ));
				// Width and height are plain differences, so one of them is negative when the RB
				// corner maps left of or below the TL corner.
				m_MoveRange3DRect.Set(tl.x, tl.y, rb.x - tl.x, rb.y - tl.y);

				tl = Camera.main.ScreenToWorldPoint(new Vector3(m_CreateRange2DTL.x, m_CreateRange2DTL.y, -m_RegCamPosZ));
				rb = Camera.main.ScreenToWorldPoint(new Vector3(m_CreateRange2DRB.x, m_CreateRange2DRB.y, -m_RegCamPosZ));
				m_CreateRange3DRect.Set(tl.x, tl.y, rb.x - tl.x, rb.y - tl.y);
			}

			// Only x and y are shifted, because any change in z causes a recompute above. If the
			// base camera x was 0 and it is now 3, the rectangle moves 3 units right.
			Vector3 subPos = camPos - m_BaseCamPos;
			Rect viewArea = new Rect(m_MoveRange3DRect.xMin + subPos.x, m_MoveRange3DRect.yMin + subPos.y, m_MoveRange3DRect.width, m_MoveRange3DRect.height);
			return viewArea;
		}
		else
		{
			// With no main camera, the last cached rectangle is returned unshifted; it is all
			// zeros if nothing was ever computed.
			return m_MoveRange3DRect;
		}
	}
	
	//====================================================================
	/// <summary>アイテム創成範囲.</summary>
	public Rect GetCreateRangeRect()
	{
		// アイテム創成範囲.
		if(Camera.main != null)
		{
			// Same recompute as GetHitRangeRect, refreshing both rectangles together so the two
			// getters share one cache. It returns the create rectangle shifted by camera movement.
			Vector3 camPos = Camera.main.transform.position;

			// 初期化 or カメラ座標またはエリア状態に変化があったら再計算する.
			if(CheckUpdateRect(camPos) == true)
			{
				m_RegCamPosZ = camPos.z;
				if(appTeamManager.localTeam != null)
				{
					// ステージ設定参照.
					appStageSetting _setting = appTeamManager.localTeam.stageSetting;
					if(_setting != null)
					{
						// 進行度の情報から現在のエリア取得.
						appStageSetting.AreaInfo _area = _setting.GetCurrentArea();
						if(_area != null)
						{
							m_RegAreaIndex = _area.index;
						}
					}
				}

				m_BaseCamPos = camPos;

				// カメラ小表示を考慮 & 画面演出に合わせて.
				Vector3 tl = Camera.main.ScreenToWorldPoint(new Vector3(m_MoveRange2DTL.x, m_MoveRange2DTL.y, -m_RegCamPosZ));
				Vector3 rb = Camera.main.ScreenToWorldPoint(new Vector3(m_MoveRange2DRB.x, m_MoveRange2DRB.y, -m_RegCamPosZ));
				m_MoveRange3DRect.Set(tl.x, tl.y, rb.x - tl.x, rb.y - tl.y);

				tl = Camera.main.ScreenToWorldPoint(new Vector3(m_CreateRange2DTL.x, m_CreateRange2DTL.y, -m_RegCamPosZ));
				rb = Camera.main.ScreenToWorldPoint(new Vector3(m_CreateRange2DRB.x, m_CreateRange2DRB.y, -m_RegCamPosZ));
				m_CreateRange3DRect.Set(tl.x, tl.y, rb.x - tl.x, rb.y - tl.y);
			}

			Vector3 subPos = camPos - m_BaseCamPos;
			Rect viewArea = new Rect(m_CreateRange3DRect.xMin + subPos.x, m_CreateRange3DRect.yMin + subPos.y, m_CreateRange3DRect.width, m_CreateRange3DRect.height);
			return viewArea;
		}
		else
		{
			return m_CreateRange3DRect;
		}
	}

	//====================================================================
	/// <summary>範囲再計算をするかチェック.</summary>
	private bool CheckUpdateRect(Vector3 camPos)
	{
		// カメラの座標に変化があった場合.
		if(camPos.z != m_RegCamPosZ)
		{
			return true;
		}

		// Besides an exact z change, a change of the current area index also forces a recompute.
		// With no team, stage setting or area, only z matters.
		if(appTeamManager.localTeam != null)
		{
			// ステージ設定参照.
			appStageSetting _setting = appTeamManager.localTeam.stageSetting;
			if(_setting != null)
			{
				// 進行度の情報から現在のエリア取得.
				appStageSetting.AreaInfo _area = _setting.GetCurrentArea();
				if(_area != null && m_RegAreaIndex != _area.index)
				{
					// エリア状態に変化があった場合.
					return true;
				}
			}
		}

		return false;
	}

	//====================================================================
	/// <summary>リセット.</summary>
	public override void Reset()
	{
		base.Reset();
	}

	//====================================================================
	/// <summary>クリア.</summary>
	public void Clear()
	{
		// 終了.
		m_ItemList.ForEach((appItem o) =>
		{
			// Items are only released here and their GameObjects are left alone, while Update's
			// removal also destroys them.
			o.Release();
		});
		m_ItemList.Clear();
	}

	//====================================================================
	/// <summary>終了.</summary>
	public override void Release()
	{
		// タッチ判定終了.
		if(m_TouchDatas != null)
		{
			// Touch spheres are released while the controller they were initialized with is still
			// registered; the controller is removed afterwards, then items are cleared and the
			// instance is unset.
			foreach(TouchData touchdata in m_TouchDatas)
			{
				if(touchdata != null)
				{
					touchdata.Release();
				}
			}
			m_TouchDatas = null;
		}

		if(m_HitController != null)
		{
			// 該当を登録解除する.
			sysHitController.RemoveController(m_HitController);
			m_HitController = null;
		}

		Clear();

		base.Release();

		// インスタンスクリア.
		m_Instance = null;
	}

	//====================================================================
	/// <summary>ステート更新.</summary>
	public virtual void Update()
	{
		// 初期化チェック.
		if(isInitialized == false)
		{
			return;
		}
		
		// ポーズチェック.
		if(isPaused)
		{
			return;
		}
			                              
		// 終了していたら破棄.
		List<appItem> res = m_ItemList.FindAll((appItem o) =>
		{
			return o.isEnd;
		});
		// Finished items are collected first and then removed one by one, so m_ItemList is never
		// changed while FindAll walks it. Each one is released and then its GameObject is
		// destroyed.
		if(res != null && res.Count > 0)
		{
			for(int i = 0, j = res.Count;i < j;i++)
			{
				// 登録抹消する.
				m_ItemList.Remove(res[i]);

				// 終了通知をする.
				res[i].Release();

				GameObject.Destroy(res[i].gameObject);
			}
		}

		// Touch spheres are updated after the cleanup, still inside the initialized and unpaused
		// checks.
		UpdateTouchHit();
	}

	//====================================================================
	/// <summary>チェック.</summary>
	/// <param name="pos">スクリーン座標.</param>
	public bool CheckTouch(Vector2 pos)
	{
		// An empty list returns false before Camera.main is used. The screen point is converted at
		// a depth of the camera's -z. With m_CheckCountMax 2 and hits at items 0 and 1, item 2
		// onward is never asked.
		int maxlp = m_ItemList.Count;
		if(maxlp <= 0)
		{
			return false;
		}

		int checkNum = 0;
		bool isCatched = false;
		Vector3 worldPos = Camera.main.ScreenToWorldPoint(new Vector3(pos.x, pos.y, -Camera.main.transform.position.z));
		for(int i = 0;i < maxlp;i++)
		{
			if(m_ItemList[i].CheckTouch(worldPos))
			{
				isCatched = true;

				// チェック回数チェック.
				if(++checkNum >= m_CheckCountMax)
				{
					break;
				}
			}
		}

		return isCatched;
	}


	//====================================================================
	/// <summary>作成.</summary>
	public appItem CreateItem(string itemType, Vector3 pos, Vector3 dstOffset)
	{
		// Returns null on an empty type, missing quest data, no effect entries, or a type that is
		// not an integer.
		if(string.IsNullOrEmpty(itemType))
		{
			return null;
		}

		// パラメータ取得.
		appItemParam.QuestData questData = appItemParam.GetQuestData(itemType);
		if(questData == null)
		{
			return null;
		}

		appItemParam.QuestData.EffectInfo[] effectInfos = questData.GetEffectDatas();
		if(effectInfos == null || effectInfos.Length <= 0)
		{
			return null;
		}
		appItemParam.QuestEffectData effectData = effectInfos[0].GetEffectData();

		// IDへ変換.
		int itemData = 0;
		if(!int.TryParse(itemType, out itemData))
		{
			return null;
		}

		// LV別のアイテムの場合ID変換を行う.
		if(itemData == AUTO_WEAPON_LV1 || itemData == AUTO_WEAPON_LV2 || itemData == AUTO_WEAPON_LV3)
		{
			// Only the type string is replaced. effectData still comes from the original type's
			// first entry, so the heart and anger choice below follows the unconverted ID.
			itemType = ConvWeaponItem(itemType);
			if(string.IsNullOrEmpty(itemType))
			{
				return null;
			}
		}

		// The object is parented under the matching transform before its component is added and
		// initialized.
		GameObject obj = new GameObject();
		obj.name = "Item" + itemType;

		appItem newItem = null;
		// Branch order: a type starting with "4311" gives appItemUi, then RECOVER or ANGER_REC
		// effects give appItemUiHeart, and anything else gives a plain appItem under this
		// transform.
		if(IsPowerupItem(itemType) == true)
		{
			obj.transform.parent = cacheUiTrans;
			newItem = obj.AddComponent<appItemUi>();
			if(newItem != null)
			{
				// 初期化.
				((appItemUi)newItem).Initialize(m_UiPrefab, itemType, pos, dstOffset);
				m_ItemList.Add(newItem);
			}
		}
		else if(IsHeartItem(effectData) == true || IsAngerItem(effectData) == true)
		{
			obj.transform.parent = cacheUiTrans;
			newItem = obj.AddComponent<appItemUiHeart>();
			if(newItem != null)
			{
				// 初期化.
				((appItemUiHeart)newItem).Initialize(m_UiHeartPrefab, itemType, pos, dstOffset);
				m_ItemList.Add(newItem);
			}
		}
		else
		{
			obj.transform.parent = cacheTrans;
			newItem = obj.AddComponent<appItem>();
			if(newItem != null)
			{
				// 初期化.
				newItem.Initialize(m_Prefab, itemType, pos, dstOffset);
				m_ItemList.Add(newItem);
			}
		}

		return newItem;
	}

	//====================================================================
	/// <summary>武器作成.</summary>
	private string ConvWeaponItem(string itemType)
	{
		// Turns a level weapon ID into one of its effect entries' changeDst IDs. Any lookup
		// failure returns null, which makes CreateItem return null.
		appItemParam.QuestData questData = appItemParam.GetQuestData(itemType);
		if(questData == null)
		{
			return null;
		}

		appItemParam.QuestData.EffectInfo[] effectInfos = questData.GetEffectDatas();
		if(effectInfos == null)
		{
			return null;
		}

		List<appItemParam.QuestData.EffectInfo> infos = new List<appItemParam.QuestData.EffectInfo>();
		for(int i = 0;i < effectInfos.Length;i++)
		{
			infos.Add(effectInfos[i]);
		}

		// ID決定.
		int lastItemType = -1;

		// 確率抽選する.
		sysProbSelector<int> selector = new sysProbSelector<int>((int p1, int p2) =>
		{
			return (p1 == p2);
		});
		selector.Initialize();

		// Only changeDst values that parse as integers become candidates, and each gets the same
		// weight of 10.
		for(int i = 0;i < infos.Count;i++)
		{
			int dst = 0;
			if(int.TryParse(infos[i].changeDst, out dst))
			{
				selector.Add(dst, 10.0f);
			}
		}

		// 確率的に決定.
		lastItemType = selector.Select();

		// Only a positive pick is turned back into a type string; any other result gives null.
		if(lastItemType > 0)
		{
			return lastItemType.ToString();
		}
		
		return null;
	}


	/// <summary>
	/// IDs for which CreateItem runs ConvWeaponItem.
	/// </summary>
	private static int AUTO_WEAPON_LV1 = 43119901;
	private static int AUTO_WEAPON_LV2 = 43119902;
	private static int AUTO_WEAPON_LV3 = 43119903;
	
	//====================================================================
	/// <summary>タッチ判定更新.</summary>
	private void UpdateTouchHit()
	{
		// If no camera can be found, the method returns before the timer decay at the end, so
		// every slot keeps its state for this frame.
		if(cacheCam == null)
		{
			if(appCameraOperator.instance != null)
			{
				cacheCam = appCameraOperator.instance.GetCamera();
			}
			if(cacheCam == null)
			{
				return;
			}
		}

		sysInputManager.TouchInfo[] infoArray = sysInputManager.touchInfo;
		if(infoArray != null && infoArray.Length > 0)
		{
			List<sysInputManager.TouchInfo> touchStack = new List<sysInputManager.TouchInfo>();

			for(int i = 0;i < infoArray.Length;i++)
			{
				sysInputManager.TouchInfo info = infoArray[i];
				if(info == null)
				{
					continue;
				}

				// 既に判定に使っている指.
				bool isAlready = false;
				// A finger whose uniqid already owns a slot re-arms that slot at its new position
				// with the full TOUCH_ELAPSE. Its depth comes from this controller's z.
				for(int n = 0;n < m_TouchDatas.Length;n++)
				{
					TouchData data = m_TouchDatas[n];
					if(data == null)
					{
						continue;
					}
					if(data.touchID == info.uniqid)
					{
						data.SetEnable(cacheCam.GetWorldPointFromScreen(info.pos.x, info.pos.y, transform.position.z), TOUCH_ELAPSE, info.uniqid);
						isAlready = true;
						break;
					}
				}
				// Fingers that own no slot are queued for the free-slot pass.
				if(!isAlready)
				{
					// 新規で使用する指としてスタック.
					touchStack.Add(info);
				}
			}

			// 空いている判定でタッチ判定を更新.
			if(touchStack.Count > 0)
			{
				for(int i = 0;i < m_TouchDatas.Length;i++)
				{
					TouchData data = m_TouchDatas[i];
					if(data == null)
					{
						continue;
					}
					// A slot counts as free when its time is below TOUCH_ELAPSE, meaning it was
					// not re-armed this frame. A slot whose finger lifted 0.5 earlier (1.5 left)
					// is handed to the next queued finger. A third finger, with both slots
					// re-armed, gets none.
					if(data.hitTouchTime < TOUCH_ELAPSE)
					{
						sysInputManager.TouchInfo info = touchStack[0];
						data.SetEnable(cacheCam.GetWorldPointFromScreen(info.pos.x, info.pos.y, transform.position.z), TOUCH_ELAPSE, info.uniqid);

						touchStack.RemoveAt(0);
						if(touchStack.Count == 0)
						{
							break;
						}
					}
				}
				touchStack.Clear();
			}
		}

		// 判定の時間減衰処理.
		if(m_TouchDatas != null && m_TouchDatas.Length > 0)
		{
			// Every slot decays after the assignment pass, including those just set to
			// TOUCH_ELAPSE.
			float elapse = sysTimerManager.DeltaTime;
			foreach(TouchData data in m_TouchDatas)
			{
				if(data != null)
				{
					data.Update(elapse);
				}
			}
		}
	}

	//====================================================================
	/// <summary>metaAIで登録したエフェクトの終了.</summary>
	public void StopUiEffects()
	{
		// Calls StopUiEffect on every listed item.
		for(int i = 0;i < m_ItemList.Count;i++)
		{
			m_ItemList[i].StopUiEffect();
		}
	}

	//====================================================================
	/// <summary>パワーアップアイテムかチェック.</summary>
	private bool IsPowerupItem(string itemType)
	{
		// Checks the first four characters, so "43119901" matches while strings shorter than four
		// characters never do.
		if(itemType.Length < 4)
		{
			return false;
		}
		string _head = itemType.Substring(0, 4);
		return (_head == "4311");
	}

	//====================================================================
	/// <summary>ハートのポイント増減かチェック.</summary>
	private bool IsHeartItem(appItemParam.QuestEffectData effData)
	{
		if(effData == null)
		{
			return false;
		}
		// Only the effect type decides this; a null effect counts as no match.
		return (effData.GetEffectType() == appItemParam.QuestEffectType.RECOVER);
	}

	//====================================================================
	/// <summary>怒りゲージのポイント増減かチェック.</summary>
	private bool IsAngerItem(appItemParam.QuestEffectData effData)
	{
		if(effData == null)
		{
			return false;
		}
		return (effData.GetEffectType() == appItemParam.QuestEffectType.ANGER_REC);
	}
}
