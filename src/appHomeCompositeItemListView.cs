/*
 * Builds the screen where the player picks buildup materials for one character, either experience
 * or TAS materials depending on ViewMode. Once the prefab loads, Setup filters and sorts the owned
 * items, clones one ItemButton per item, and binds buttons whose touch events reach the handlers
 * registered in Initialize. Touching an item opens a counter window through the counterOpen,
 * counter and counterClose states, where digit buttons set a use count and a preview shows the
 * result. Confirming writes the count into the item icon and m_Selected and refreshes the totals
 * window. OK stores the icon counts in appHomeParams and pops the view.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The base state machine drives loading, opening, main and closing, and Initialize adds three
/// counter states on top of these.
/// </summary>
public class appHomeCompositeItemListView : sysViewBase
{
	//=====================================================
	// 定数等
	//=====================================================
	
	// Prefab名
	static private readonly string PREFAB_NAME = "Prefabs/UI/Unit/Panel_CompositeItemList.prefab";
	
	// ボタンにつける属性
	private enum TouchEvent
	{
		/// <summary>
		/// Each value indexes a handler registered in Initialize and is bound to buttons in
		/// BindEvents. MAX must stay last because Initialize sizes the event table with it.
		/// </summary>
		RETURN = 0,
		OPEN_COUNTER,
		CLOSE_COUNTER,
		CANCEL_COUNTER,
		TENS_PLACE_UP,
		TENS_PLACE_DOWN,
		ONES_PLACE_UP,
		ONES_PLACE_DOWN,
		SELECT_RESET,
		SELECT_OK,
		
		MAX
	};

	public enum ViewMode
	{
		/// <summary>
		/// The mode decides which buildup category IsPickupItem lists, which title key Setup shows
		/// and which preview RefreshCounterWindow fills.
		/// </summary>
		EXP = 0,
		TAS
	}

	// 以下モーション

	private const int NONE_ANIM_OPEN = 21;
	/// <summary>
	/// Both values are tween group numbers passed to m_OpenClose to show or hide the empty-list
	/// presentation in Setup and SetupObjects.
	/// </summary>
	private const int NONE_ANIM_CLOSE = 20;
	
	// プルダウンボタンの回転
	private const int TWEEN_LEVEL_MAX = 3;
	

	//=====================================================
	// メンバ変数
	//=====================================================
	
	// ボタンコンテナ
	private appUIButtonContainer m_BtnContainer = null;
	// 基本開閉管理
	private appUiOpenCloseController m_OpenClose = null;
	// UI
	private UIItemList m_UI = null;
	// 属性
	private appCommonParam.AttrType m_AttrType = appCommonParam.AttrType.NONE;
	// 表示形式
	private ViewMode m_ViewMode = ViewMode.EXP;
	// 空モーション
	private bool m_PrevNoneFlag = false;

	/// <summary>
	/// The constructor replaces this with the data returned by appPlayerPrefs.TryGetCharaData.
	/// Every experience, level and extend calculation on this screen reads it.
	/// </summary>
	private appNetworkElement.DataChara m_CharaData = new appNetworkElement.DataChara();

	/// <summary>
	/// The working selection. Setup seeds it, OnCloseCounter edits it and OnSelectReset clears it.
	/// OnOpenCounter refuses a new id once it holds 10 entries.
	/// </summary>
	private List<appNetworkElement.DataSendBuildupItem> m_Selected = new List<appNetworkElement.DataSendBuildupItem>();


	//=====================================================
	// 初期化
	//=====================================================

	public appHomeCompositeItemListView(string viewId, long charId) : base(viewId)
	{
		appNetworkElement.DataChara charaData;
		// The attribute type stays NONE when the lookup fails or the param root is not
		// appCharaParam.Data. It later feeds appUIUtil.GetCompExp.
		if (appPlayerPrefs.TryGetCharaData(charId, out charaData))
		{
			appCharaParam.Data param = charaData.param.root as appCharaParam.Data;
			if (param != null)
			{
				m_AttrType = param.GetAttrType();
			}
		}
		m_CharaData = charaData;
	}

	// 初期化
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		
		// The table is sized by TouchEvent.MAX, and every handler is registered for the IDLE state
		// only.
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess((int)sysEventController.StateType.IDLE, TouchEvent.RETURN,				OnTouchReturn);
		touchEvent.SetProcess((int)sysEventController.StateType.IDLE, TouchEvent.OPEN_COUNTER,			OnOpenCounter);
		touchEvent.SetProcess((int)sysEventController.StateType.IDLE, TouchEvent.CLOSE_COUNTER,			OnCloseCounter);
		touchEvent.SetProcess((int)sysEventController.StateType.IDLE, TouchEvent.CANCEL_COUNTER,		OnCancelCounter);
		touchEvent.SetProcess((int)sysEventController.StateType.IDLE, TouchEvent.TENS_PLACE_UP,			OnTensPlaceUp);
		touchEvent.SetProcess((int)sysEventController.StateType.IDLE, TouchEvent.TENS_PLACE_DOWN,		OnTensPlaceDown);
		touchEvent.SetProcess((int)sysEventController.StateType.IDLE, TouchEvent.ONES_PLACE_UP,			OnOnesPlaceUp);
		touchEvent.SetProcess((int)sysEventController.StateType.IDLE, TouchEvent.ONES_PLACE_DOWN,		OnOnesPlaceDown);
		touchEvent.SetProcess((int)sysEventController.StateType.IDLE, TouchEvent.SELECT_RESET,			OnSelectReset);
		touchEvent.SetProcess((int)sysEventController.StateType.IDLE, TouchEvent.SELECT_OK,				OnSelectOK);


		// パブリック状態
		m_State.AddState("counterOpen",	StateCounterOpen_Begin,	StateCounterOpen_Main,	null);
		// These states form the counter cycle. counterOpen disables input and waits for the window
		// tween, counter re-enables input while the player edits, and counterClose returns to main
		// once the window has closed.
		m_State.AddState("counter",		StateCounter_Begin,		StateCounter_Main,		StateCounter_End);
		m_State.AddState("counterClose",StateCounterClose_Begin,StateCounterClose_Main,	null);
	}

	// セットアップ
	private void Setup()
	{
		// 素材合成
		UILabel titleLabel = GameObjectUtil.FindChildComponentAll<UILabel>(m_BtnContainer.RootObject, "TitleLabel");
		if (titleLabel != null)
		{
			// SetViewMode must be called before loading finishes. Setup runs at the end of
			// StateLoad_Main and reads m_ViewMode here, in IsPickupItem and later in
			// RefreshCounterWindow.
			string title = m_ViewMode == ViewMode.EXP ? "expMaterial" : "tasMaterial";
			titleLabel.text = appMessageParam.GetString(appMessageParam.Category.UI, "Unit", "Composite", title);
		}
		// Starting from an empty array means SetupObjects and BindEvents still run when the player
		// has no item list, which shows the empty presentation.
		appNetworkElement.DataItem[] items = new appNetworkElement.DataItem[0];
		if (appPlayerPrefs.playerData.items != null)
		{
			items = System.Array.FindAll(appPlayerPrefs.playerData.items, IsPickupItem);
		}

		// The comparator branches on whether either item has an experience value. Keys are
		// compared as y against x, so larger keys come first.
		System.Array.Sort(items, (x, y) =>
		{
			var xBuildup = appItemParam.GetBuildupData((long)x.item_id);
			var yBuildup = appItemParam.GetBuildupData((long)y.item_id);
			long xExp = xBuildup.GetExp();
			long yExp = yBuildup.GetExp();
			if (xExp != 0 || yExp != 0)
			{
				if (xExp == 0 || yExp == 0)
				{
					return -1;
				}
				else
				{
					// The key is rarity plus (6 - attribute) * 10000. A lower attribute value
					// therefore sorts first and rarity orders within it: attribute 1 rarity 3
					// gives 50003 and comes before attribute 2 rarity 5 at 40005.
					long xKey = xBuildup.GetRarity() + (6 - (int)xBuildup.GetAttriType()) * 10000;
					long yKey = yBuildup.GetRarity() + (6 - (int)yBuildup.GetAttriType()) * 10000;
					return yKey.CompareTo(xKey);
				}
			}
			else
			{
				// Items without experience are ordered by power, then speed, then life, each
				// descending. Scaling by 100000 and truncating to long treats differences below
				// 0.00001 as equal: 1.234561 and 1.234569 both give 123456.
				long xKey = (long)(xBuildup.GetPow() * 100000f);
				long yKey = (long)(yBuildup.GetPow() * 100000f);
				int c = yKey.CompareTo(xKey);
				if (c != 0)
				{
					return c;
				}

				xKey = (long)(xBuildup.GetSpeed() * 100000f);
				yKey = (long)(yBuildup.GetSpeed() * 100000f);
				c = yKey.CompareTo(xKey);
				if (c != 0)
				{
					return c;
				}

				xKey = (long)(xBuildup.GetLife() * 100000f);
				yKey = (long)(yBuildup.GetLife() * 100000f);
				c = yKey.CompareTo(xKey);
				if (c != 0)
				{
					return c;
				}

				return 0;
			}
		});

		// 空状態
		if (m_OpenClose != null)
		{
			// Clearing the flag and playing the hide tween puts the empty presentation in a known
			// state. SetupObjects then only plays the show tween when the list turns out empty.
			m_PrevNoneFlag = false;
			m_OpenClose.Open(NONE_ANIM_CLOSE);
		}

		// オブジェクトを作成
		SetupObjects(items);
		
		// ボタンを紐づけ
		BindEvents(items);
		
		// プルダウンボタンの回転ごにょごにょ
		NGUITweenList.Group ztGroup = m_OpenClose.TweenList.GetGroup(TWEEN_LEVEL_MAX);
		// Group TWEEN_LEVEL_MAX of the open/close tween list is played only when it exists.
		if (ztGroup != null)
		{
			ztGroup.Play(true, true);
		}
	}
	
	// オブジェクト類のセットアップ
	private void SetupObjects(appNetworkElement.DataItem[] items)
	{
		// 空状態か
		bool none = false;
		// A null array and a zero-length array both count as empty.
		if (items == null || items.Length <= 0)
		{
			none = true;
		}

		// 空状態開閉
		if (none)
		{
			// Tweens play only when the empty state differs from m_PrevNoneFlag, so repeated calls
			// in the same state do not replay them. Switching to non-empty first resets the show
			// tween and then plays the hide tween.
			if (m_PrevNoneFlag != none && m_OpenClose != null)
			{
				m_OpenClose.Open(NONE_ANIM_OPEN);
				m_PrevNoneFlag = none;
			}
		}
		else
		{
			if (m_PrevNoneFlag != none && m_OpenClose != null)
			{
				m_OpenClose.Reset(NONE_ANIM_OPEN);
				m_OpenClose.Open(NONE_ANIM_CLOSE);
				m_PrevNoneFlag = none;
			}
		}

		var param = appHomeParams.Instance;

		// The earlier selection kept in appHomeParams seeds both m_Selected and the icon counts,
		// so reopening the screen shows what was picked before.
		var selectedItems = param.GetCompositeItems();
		m_Selected.AddRange(selectedItems);

		// 数が多い場合に複製
		CreateClones(items.Length);

		// The icon list is built after CreateClones so it finds every numbered ItemButton. Icon
		// index i lines up with items[i] because the clones, the bindings and UIItemList all use
		// the ItemButton(i+1) naming.
		m_UI = new UIItemList(m_BtnContainer.RootObject, items.Length);
		// 所持数と選択数を設定
		for (int i = 0; i < items.Length; ++i)
		{
			var icon = m_UI.GetIcon(i);
			if (icon == null)
			{
				continue;
			}
			int itemId = items[i].item_id;
			icon.SetItemId(itemId);
			// An item counts as selected when the matching entry's item_id passes
			// appNetworkUtil.IsValidServerId. The icon then shows selected/owned, such as 3/12,
			// and otherwise 0/owned.
			var selected = System.Array.Find(selectedItems, o => o.item_id == itemId);
			// 選択済みか
			if (appNetworkUtil.IsValidServerId(selected.item_id))
			{
				icon.SetPossessValue(selected.cnt, items[i].cnt);
			}
			else
			{
				icon.SetPossessValue(0, items[i].cnt);
			}
		}
		// The filter and sort windows are hidden on this screen.
		m_UI.FilterWindow.Deactivate();
		m_UI.SortWindow.Deactivate();

		// 経験値量
		appNetworkElement.DataChara chara = m_CharaData;

		float extHp = 0f;
		float extAtk = 0f;
		float extSpd = 0f;
		// The totals window starts from the seeded selection. It shows the experience weighted by
		// the attribute type, the projected level with the extend gains, the cost and the number
		// of selected entries.
		appUIUtil.GetCompExtParams(chara, selectedItems, out extHp, out extAtk, out extSpd);

		// 経験値値を算出
		long compExp = appUIUtil.GetCompExp(m_AttrType, selectedItems);
		m_UI.MaterialWindow.SetExp(compExp);
		m_UI.MaterialWindow.SetLevel(appUIUtil.GetCompLevel(chara, compExp), chara.param.root as appCharaParam.Data, (int)extHp, (int)extAtk, (int)extSpd);
		m_UI.MaterialWindow.SetCost(appUIUtil.GetCompCost(chara, selectedItems));
		m_UI.MaterialWindow.SetSelect(selectedItems.Length);
		// Reset is enabled only when the seeded selection is non-empty.
		m_UI.MaterialWindow.SetButtonResetEnable(selectedItems != null && selectedItems.Length > 0);
	}

	// オブジェクトの複製
	private void CreateClones(int num)
	{
		// The ItemButton template in the prefab is duplicated num times. Each clone is renamed
		// ItemButton01, ItemButton02 and so on by its index, and BindEvents and UIItemList depend
		// on exactly this numbering.
		GameObject template = GameObjectUtil.FindChildAll(m_BtnContainer.RootObject, "ItemButton", true);
		if (template != null)
		{
			GameObject[] clones = appUIUtil.DuplicateObject(template, num);
			for (int i = 0; clones != null && i < clones.Length; ++i)
			{
				// The local scale is read before the transform is reset and written back
				// afterwards, so the clone keeps that scale. The position is only provisional
				// until the grids reposition.
				Vector3 scl = clones[i].transform.localScale;
				clones[i].name = "ItemButton" + (i + 1).ToString("00");
				clones[i].transform.localPosition = Vector3.right * i;
				clones[i].transform.localScale = scl;
				clones[i].transform.localRotation = Quaternion.identity;
			}
		}
		// Every UIGrid under the root, inactive ones included, is repositioned so the clones are
		// laid out in order.
		UIGrid[] grids = m_BtnContainer.RootObject.GetComponentsInChildren<UIGrid>(true);
		foreach (var grid in grids)
		{
			grid.Reposition();
		}
	}

	// イベントのバインド
	private void BindEvents(appNetworkElement.DataItem[] items)
	{
		// 戻るボタン
		m_BtnContainer.BindButtonToEvent("Btn_Return", TouchEvent.RETURN, "btnBack");
		// Both side close buttons cancel without saving, while Btn_CounterOK commits the count
		// through OnCloseCounter.
		m_BtnContainer.BindButtonToEvent("Btn_CounterOK",		TouchEvent.CLOSE_COUNTER);
		m_BtnContainer.BindButtonToEvent("Btn_LeftClose",		TouchEvent.CANCEL_COUNTER);
		m_BtnContainer.BindButtonToEvent("Btn_RightClose",		TouchEvent.CANCEL_COUNTER);
		m_BtnContainer.BindButtonToEvent("Btn_TensPlaceUp",		TouchEvent.TENS_PLACE_UP);
		m_BtnContainer.BindButtonToEvent("Btn_TensPlaceDown",	TouchEvent.TENS_PLACE_DOWN);
		m_BtnContainer.BindButtonToEvent("Btn_OnesPlaceUp",		TouchEvent.ONES_PLACE_UP);
		m_BtnContainer.BindButtonToEvent("Btn_OnesPlaceDown",	TouchEvent.ONES_PLACE_DOWN);
		m_BtnContainer.BindButtonToEvent("Btn_SelectReset",		TouchEvent.SELECT_RESET);
		m_BtnContainer.BindButtonToEvent("Btn_SelectOk",		TouchEvent.SELECT_OK);

		// アイテム一覧
		for (int i = 0; items != null && i < items.Length; ++i)
		{
			// Each item button carries its item id in the id field, which OnOpenCounter reads to
			// find the icon and the saved item data. A missing button is skipped.
			UIButton btn = GameObjectUtil.FindChildComponentAll<UIButton>(m_BtnContainer.RootObject, "ItemButton" + (i + 1).ToString("00"));
			if (btn != null)
			{
                var btnView = m_BtnContainer.BindButtonToEvent(btn, TouchEvent.OPEN_COUNTER, "btnNext");
                if (btnView != null)
                {
                    btnView.values.SetField("id", items[i].item_id);
                }
            }
		}
	}

	// 解放
	public override void Release()
	{
		// The button container is released and cleared before the base release.
		if (m_BtnContainer != null)
		{
			m_BtnContainer.Release();
			m_BtnContainer = null;
		}
		base.Release();
	}

	public override void OnActiveEnable()
	{
		base.OnActiveEnable();

		// 選択数
		if (m_UI == null)
		{
			return;
		}

		// On returning to this view, the selected count is recounted as the number of distinct ids
		// in appHomeParams.Instance.Materials; [5, 5, 7] gives 2. Nothing happens before Setup has
		// created m_UI.
		List<long> itemList = new List<long>();
		long[] materials = appHomeParams.Instance.Materials.ToArray();
		for (int i = 0; i < materials.Length; ++i)
		{
			bool flag = true;
			for (int j = 0; j < itemList.Count; ++j)
			{
				if (materials[i] == itemList[j])
				{
					flag = false;
					break;
				}
			}
			if (flag)
			{
				itemList.Add(materials[i]);
			}
		}
		m_UI.MaterialWindow.SetSelect(itemList.Count);
	}

	private bool OnOpenCounter(sysEventController.Message msg)
	{
		sysValue id;
		// Without an id field or a matching icon, no counter values are set and the window still
		// opens.
		if (msg.valueList.TryGetField("id", out id))
		{
			int itemId = id.v_int;
			var item = m_UI.GetIconFromId(itemId);
			if (item != null)
			{
				// A new item is refused once 10 distinct items are selected, and returning before
				// RequestState keeps the counter closed. An item that is already selected can
				// still be edited.
				int index = m_Selected.FindIndex(o=> o.item_id == itemId);
				// 選択済みか
				if(index < 0 && m_Selected.Count >= 10)
				{
					return false;
				}

				var counter = m_UI.CounterWindow;
				appNetworkElement.DataItem dataItem;
				if (counter != null && appPlayerPrefs.TryGetItemData(itemId, out dataItem))
				{
					counter.SetId(itemId);
					// The counter starts at the icon's current count. The rest value is the owned
					// count from saved item data, which the digit buttons use as their upper
					// bound.
					counter.SetUseNum(item.GetPossessValue());
					counter.SetRestNum(dataItem.cnt);
					
					// 情報
					appItemParam.BuildupData buildup = appItemParam.GetBuildupData(itemId);
					if (buildup != null)
					{
						counter.SetInformation(buildup.GetName(), buildup.GetDesc());
					}
				}
				// The preview uses the current selection with this item's count substituted.
				RefreshCounterWindow(m_CharaData, item.GetPossessValue());
			}
		}
		m_State.RequestState("counterOpen");
		return false;
	}

	private bool OnCloseCounter(sysEventController.Message msg)
	{
		// The committed count is whatever the digit buttons left in the counter window. It is
		// written to the icon first so that RefreshSelectWindow, which reads the icons, sees it.
		int itemId = m_UI.CounterWindow.GetId();
		int count = m_UI.CounterWindow.UseNum;
		var item = m_UI.GetIconFromId(itemId);
		if (item != null)
		{
			item.SetPossessValue(count);
		}
		m_State.RequestState("counterClose");

		// m_Selected is kept in step with the icon. A positive count replaces or adds the entry
		// for this id, and zero removes an existing one; removing and re-adding moves an updated
		// entry to the end of the list.
		int index = m_Selected.FindIndex(o => o.item_id == itemId);
		appNetworkElement.DataSendBuildupItem buildup = index >= 0 ? m_Selected[index] : new appNetworkElement.DataSendBuildupItem();

		if (count > 0)
		{
			// 選択済みか
			if (appNetworkUtil.IsValidServerId(buildup.item_id))
			{
				m_Selected.Remove(buildup);
				buildup.cnt = count;
				m_Selected.Add(buildup);
			}
			else
			{
				buildup.item_id = itemId;
				buildup.cnt = count;
				m_Selected.Add(buildup);
			}
		}
		else
		{
			// 選択済みか
			if (appNetworkUtil.IsValidServerId(buildup.item_id))
			{
				m_Selected.Remove(buildup);
			}
		}
		RefreshSelectWindow();
		appSoundManager.instance.PlaySE("btnBack");
		return false;
	}

	private bool OnCancelCounter(sysEventController.Message msg)
	{
		// Cancelling only closes the window, and the icon and m_Selected keep their previous
		// values.
		m_State.RequestState("counterClose");
		appSoundManager.instance.PlaySE("btnBack");
		return false;
	}

	private bool OnTensPlaceUp(sysEventController.Message msg)
	{
		if (m_UI == null) { return false; }
		var counter = m_UI.CounterWindow;
		if (counter == null) { return false; }
		// Counts are clamped to 0..99 and bounded by the owned count. Tens up adds 10, stops at
		// max and wraps to 0 from max: with max 23, 5 gives 15, 15 gives 23 and 23 gives 0.
		int now = Mathf.Clamp(m_UI.CounterWindow.UseNum, 0, 99);
		int max = Mathf.Clamp(m_UI.CounterWindow.RestNum, 0, 99);
		int res = now;
		if (now >= max)			{ res = 0; }
		else if (max - now <= 10)	{ res = max; }
		else					{ res = now + 10; }
		m_UI.CounterWindow.SetUseNum(res);
		RefreshCounterWindow(m_CharaData, m_UI.CounterWindow.UseNum);
		appSoundManager.instance.PlaySE("btnNext");
		return false;
	}

	private bool OnTensPlaceDown(sysEventController.Message msg)
	{
		if (m_UI == null) { return false; }
		var counter = m_UI.CounterWindow;
		if (counter == null) { return false; }
		// Tens down mirrors tens up: with max 23, 17 gives 7, 7 gives 0 and 0 wraps to 23.
		int now = Mathf.Clamp(m_UI.CounterWindow.UseNum, 0, 99);
		int max = Mathf.Clamp(m_UI.CounterWindow.RestNum, 0, 99);
		int res = now;
		if (now <= 0)		{ res = max; }
		else if (now <= 10)	{ res = 0; }
		else				{ res = now - 10; }
		m_UI.CounterWindow.SetUseNum(res);
		RefreshCounterWindow(m_CharaData, m_UI.CounterWindow.UseNum);
		appSoundManager.instance.PlaySE("btnNext");
		return false;
	}

	private bool OnOnesPlaceUp(sysEventController.Message msg)
	{
		if (m_UI == null) { return false; }
		var counter = m_UI.CounterWindow;
		if (counter == null) { return false; }
		// Ones up adds 1 and wraps from max to 0, so with a max of 0 the count stays at 0.
		int now = Mathf.Clamp(m_UI.CounterWindow.UseNum, 0, 99);
		int max = Mathf.Clamp(m_UI.CounterWindow.RestNum, 0, 99);
		int res = now;
		if (now >= max)		{ res = 0; } else { res = now + 1; }
		m_UI.CounterWindow.SetUseNum(res);
		RefreshCounterWindow(m_CharaData, m_UI.CounterWindow.UseNum);
		appSoundManager.instance.PlaySE("btnNext");
		return false;
	}

	private bool OnOnesPlaceDown(sysEventController.Message msg)
	{
		if (m_UI == null) { return false; }
		var counter = m_UI.CounterWindow;
		if (counter == null) { return false; }
		// Ones down subtracts 1 and wraps from 0 to max.
		int now = Mathf.Clamp(m_UI.CounterWindow.UseNum, 0, 99);
		int max = Mathf.Clamp(m_UI.CounterWindow.RestNum, 0, 99);
		int res = now;
		if (now <= 0)		{ res = max; } else { res = now - 1; }
		m_UI.CounterWindow.SetUseNum(res);
		RefreshCounterWindow(m_CharaData, m_UI.CounterWindow.UseNum);
		appSoundManager.instance.PlaySE("btnNext");
		return false;
	}

	private bool OnSelectReset(sysEventController.Message msg)
	{
		// Reset zeroes every icon and clears m_Selected, after which RefreshSelectWindow shows the
		// character's current values.
		int num = m_UI.GetIconNum();
		for (int i = 0; i < num; ++i)
		{
			var icon = m_UI.GetIcon(i);
			if (icon != null)
			{
				icon.SetPossessValue(0);
			}
		}
		m_Selected.Clear();
		RefreshSelectWindow();
		appSoundManager.instance.PlaySE("btnNext");

		return false;
	}

	/// <summary>
	/// The stored selection is rebuilt from the icon counts through GetSendParam, not from
	/// m_Selected, and then the view is popped.
	/// </summary>
	private bool OnSelectOK(sysEventController.Message msg)
	{
		//	選択情報をセット
		appHomeParams.Instance.SetCompositeItems(m_UI.GetSendParam());
		//	前の画面に戻る
		viewController.Pop();
		appSoundManager.instance.PlaySE("btnNext");
		return false;
	}

	//=====================================================
	// 状態
	//=====================================================

	// ロード
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// 読み込みリストに追加
		m_Requests.Add(GetId(), appAsset.loader.LoadBuiltin(true, PREFAB_NAME, null));
	}

	/// <summary>
	/// Once the prefab is loaded, the container and the open/close controller are created before
	/// Setup because Setup uses both. The root is then hidden until StateOpen_Begin activates it.
	/// </summary>
	protected override void StateLoad_Main(sysStateMachine state)
	{
		switch(state.proc)
		{
		case sysStateMachine.PROC_UPDATE:
			
			// 可変ロードが完了している
			if(m_Requests.IsLoaded())
			{
				// ボタンコンテナの初期化
				m_BtnContainer = appUIUtil.SetupButtonContainer(m_Requests.Get(GetId()), GetId());
				
				// 開閉制御
				m_OpenClose = new appUiOpenCloseController();
				m_OpenClose.Initialize(m_BtnContainer.RootObject, true);
				
				// 各セットアップは後に移動できるな、とかそういうことは考えない事にして、事前に順序をラップしておく
				Setup();
				// ここまで
				
				// 見えなくしておく
				m_BtnContainer.RootObject.SetActive(false);
				
				// アイドル状態にする
				state.RequestState("idle");
			}
			break;
		}
	}
	
	// 状態：開く
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		// The root is activated before the open tween starts, and StateOpen_Main requests main
		// once the controller reports open.
		m_BtnContainer.RootObject.SetActive(true);
		m_OpenClose.Open();
	}
	protected override void StateOpen_Main(sysStateMachine state)
	{
		// 開チェック
		if(m_OpenClose.IsOpened)
		{
			state.RequestState("main");
		}
	}
	protected override void StateOpen_End(sysStateMachine state)
	{
		m_OpenEnd = true;
	}
	
	// 状態：閉じる
	protected override void StateClose_Begin(sysStateMachine state)
	{
		m_OpenClose.Close();
	}
	protected override void StateClose_Main(sysStateMachine state)
	{
		// 閉チェック
		if(m_OpenClose.IsClosed)
		{
			state.RequestState("idle");
		}
	}
	/// <summary>
	/// m_CloseEnd is set and the root hidden only after the close tween has finished and idle was
	/// requested.
	/// </summary>
	protected override void StateClose_End(sysStateMachine state)
	{
		m_CloseEnd = true;
		m_BtnContainer.RootObject.SetActive(false);
	}

	private void StateCounterOpen_Begin(sysStateMachine state)
	{
		// Input stays off while the counter window tweens in, so no touch can start another
		// transition during it.
		OnInputDisable();
		m_UI.CounterWindow.Open();
	}

	private void StateCounterOpen_Main(sysStateMachine state)
	{
		if (m_UI.CounterWindow.IsOpened)
		{
			state.RequestState("counter");
		}
	}

	private void StateCounter_Begin(sysStateMachine state)
	{
		// Input is enabled only while the counter is fully open and is disabled again when the
		// counter state ends.
		OnInputEnable();
	}

	private void StateCounter_Main(sysStateMachine state)
	{
		
	}

	private void StateCounter_End(sysStateMachine state)
	{
		OnInputDisable();
	}

	private void StateCounterClose_Begin(sysStateMachine state)
	{
		m_UI.CounterWindow.Close();
	}

	private void StateCounterClose_Main(sysStateMachine state)
	{
		// Returning to main waits for the window's close tween to finish.
		if (m_UI.CounterWindow.IsClosed)
		{
			state.RequestState("main");
		}
	}

	private void RefreshSelectWindow()
	{
		if (m_UI == null) { return; }
		var window = m_UI.MaterialWindow;
		if (window == null) { return; }

		var icons = m_UI.GetIcons();
		if (icons == null || icons.Length <= 0) { return; }

		List<appNetworkElement.DataSendBuildupItem> items = new List<appNetworkElement.DataSendBuildupItem>();
		// Totals are recomputed from the icons' counts, skipping those at zero or below, so they
		// follow what the icons show. With no icons or no material window the method does nothing.
		for (int i = 0; i < icons.Length; ++i)
		{
			int possess = icons[i].GetPossessValue();
			if (possess <= 0) { continue; }
			items.Add(new appNetworkElement.DataSendBuildupItem { item_id = icons[i].GetId(), cnt = possess });
		}

		appNetworkElement.DataChara chara = m_CharaData;

		appNetworkElement.DataSendBuildupItem[] param = items.ToArray();
		if (param == null || param.Length <= 0)
		{
			// With nothing selected, the window shows the character's own level and real extend
			// values and disables reset.
			window.SetExp(0);
			window.SetLevel((int)chara.level, chara.param.root as appCharaParam.Data, chara.realExtHp, chara.realExtAtk, chara.realExtSpd);
			window.SetCost(0);
			window.SetSelect(0);
			window.SetButtonResetEnable(false);
		}
		else
		{
			long compExp = appUIUtil.GetCompExp(m_AttrType, param);
			int level = appUIUtil.GetCompLevel(chara, compExp);

			// さらに内部強化パラメータを算出
			float extHp = 0f;
			float extAtk = 0f;
			float extSpd = 0f;
			appUIUtil.GetCompExtParams(chara, param, out extHp, out extAtk, out extSpd);
			// The projected extend values are the character's real values plus the gain from the
			// selection. SetLevel uses them to decide whether every extend maximum is reached.
			extHp = chara.realExtHp + extHp;
			extAtk = chara.realExtAtk + extAtk;
			extSpd = chara.realExtSpd + extSpd;

			window.SetExp(compExp);
			window.SetLevel(level, chara.param.root as appCharaParam.Data, (int)extHp, (int)extAtk, (int)extSpd);
			window.SetCost(appUIUtil.GetCompCost(chara, param));
			// The select count is m_Selected.Count, one per distinct selected id.
			window.SetSelect(m_Selected.Count);
			window.SetButtonResetEnable(true);
		}
	}

	public void RefreshCounterWindow(appNetworkElement.DataChara chara, int cnt)
	{
		if (m_UI == null) { return; }
		var window = m_UI.CounterWindow;
		if (window == null) { return; }
		List<appNetworkElement.DataSendBuildupItem> list = new List<appNetworkElement.DataSendBuildupItem>();
		// The preview works on a new list, so adding and removing entries here leaves m_Selected's
		// membership unchanged.
		list.AddRange(m_Selected.ToArray());
		int itemId = window.GetId();
		var item = list.Find(o => o.item_id == itemId );
		// The counter's current item gets cnt in place of its selected count, or is appended with
		// cnt when it is not yet selected.
		if (appNetworkUtil.IsValidServerId(item.item_id))
		{
			list.Remove(item);
			item.cnt = cnt;
			list.Add(item);
		}
		else
		{
			item.item_id = itemId;
			item.cnt = cnt;
			list.Add(item);
		}
		switch (m_ViewMode)
		{
		// The mode chooses the preview panel; SetExp and SetTas each hide the other panel.
		case ViewMode.EXP: window.SetExp(chara, list.ToArray()); break;
		case ViewMode.TAS: window.SetTas(chara, list.ToArray()); break;
		}
	}

	private bool IsPickupItem(appNetworkElement.DataItem item)
	{
		// Listed items must be buildup items with a positive count, have buildup data, and belong
		// to the category for the current mode. A mode without a case keeps NONE as the required
		// category.
		if (item.item_type != (int)appCommonParam.ItemType.BUILDUP)
		{
			return false;
		}
		if (item.cnt <= 0)
		{
			return false;
		}
		var buildup = appItemParam.GetBuildupData((long)item.item_id);
		if (buildup == null)
		{
			return false;
		}
		var buildCategory = appItemParam.BuildupData.Category.NONE;
		switch (m_ViewMode)
		{
		case ViewMode.EXP: buildCategory = appItemParam.BuildupData.Category.EXP; break;
		case ViewMode.TAS: buildCategory = appItemParam.BuildupData.Category.TAS; break;
		}
		return buildup.GetCategory() == buildCategory;
	}

	public void SetViewMode(ViewMode mode)
	{ 
		m_ViewMode = mode;
	}

	private class UIItemList
	{
	    UICounterWindow	m_Counter;
	    UIMaterialWindow	m_Material;
	    UIFilterWindow	m_Filter;
	    UISortWindow	m_Sort;
	    UIIcon[]			m_Icons = new UIIcon[0];

		public UIItemList(GameObject root, int num)
		{
			List<UIIcon> icons = new List<UIIcon>();
			int index = 1;
			// Icons are gathered by numbered name from ItemButton01 until the first missing
			// number, so the icon count comes from the hierarchy rather than from num.
			GameObject icon = GameObjectUtil.FindChildAll( root, "ItemButton" + (index).ToString("00"), true);
			while (icon != null)
			{
				icons.Add(new UIIcon(icon));
				icon = GameObjectUtil.FindChildAll( root, "ItemButton" + (++index).ToString("00"), true);
			}
			m_Icons		= icons.ToArray();
		    m_Counter	= new UICounterWindow(	GameObjectUtil.FindChildAll( root, "CounterWindow", true ) );
		    m_Material	= new UIMaterialWindow(	GameObjectUtil.FindChildAll( root, "SelectWindow", true ) );
		    m_Filter	= new UIFilterWindow(	GameObjectUtil.FindChildAll( root, "FilterWindow", true ) );
		    m_Sort		= new UISortWindow(		GameObjectUtil.FindChildAll( root, "SortWindow", true ) );
		}

		public UICounterWindow CounterWindow{ get{ return m_Counter; } }
		public UIMaterialWindow MaterialWindow{ get{ return m_Material; } }
		public UIFilterWindow FilterWindow{ get{ return m_Filter; } }
		public UISortWindow SortWindow{ get{ return m_Sort; } }

		public UIIcon[] GetIcons()
		{
			return m_Icons;
		}

		public UIIcon GetIcon(int index)
		{
			if (index >= 0 && index < m_Icons.Length)
			{
				return m_Icons[index];
			}
			return null;
		}

		public int GetIconNum()
		{
			if (m_Icons == null) { return 0; }
			return m_Icons.Length;
		}

		public UIIcon GetIconFromId(int id)
		{
			// Returns the first icon whose id matches, or null.
			return System.Array.Find(m_Icons, o => o.GetId() == id);
		}

		public appNetworkElement.DataSendBuildupItem[] GetSendParam()
		{
			// Only icons with a positive count are included, each as one entry of id and count.
			List<appNetworkElement.DataSendBuildupItem> list = new List<appNetworkElement.DataSendBuildupItem>();
			foreach (var icon in m_Icons)
			{
				int possess = icon.GetPossessValue();
				if (possess <= 0) { continue; }
				list.Add(new appNetworkElement.DataSendBuildupItem { item_id = icon.GetId(), cnt = possess });
			}
			return list.ToArray();
		}
	}

	private class UIIcon
	{
		private appUIItemIcon m_Icon = null;
		private UILabel m_Value = null;
		private UIButton m_Button = null;
		private int m_Id = 0;
		private int m_Now = 0;
		private int m_Max = 0;

		public UIIcon(GameObject root)
		{
			// The icon wrapper, the Value label and the button on the same object are looked up
			// once.
			m_Icon = new appUIItemIcon(root);
			m_Value = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Value");
			m_Button = root.GetComponent<UIButton>();
			m_Icon.SetMainSprite("Item");
		}

		public void SetItemId(int id)
		{
			if (m_Icon != null)
			{
				m_Icon.SetId(id);
			}
			m_Id = id;
		}
		
		public void SetPossessValue(int now, int max)
		{
			string text = now.ToString() + "/" + max.ToString();
			appUIUtil.SetLabelText(m_Value, text);

			// A button is disabled when the owned maximum is 0 or less, and nothing in this class
			// enables it again.
			if (m_Button != null && max <= 0)
			{
				m_Button.isEnabled = false;
			}
			m_Now = now;
			m_Max = max;
		}

		public void SetPossessValue(int now)
		{
			// Keeps the stored maximum, so only the selected part of the now/max text changes.
			SetPossessValue(now, m_Max);
		}

		public int GetId()
		{
			return m_Id;
		}

		public int GetPossessValue()
		{
			return m_Now;
		}
	}

	private class UICounterWindow
	{
		// カウンターを開く
		private const int TWEEN_OPEN = 10;
		// カウンターを閉じる
		private const int TWEEN_CLOSE = 11;
		//	使用数
		private const int USE_MAX = 99;
		private const int USE_MIN = 0;

		private GameObject m_Root = null;
		private appUIItemIcon m_Icon = null;
		private UILabel m_Rest = null;
		private UILabel m_Use = null;
		private UILabel m_InfoName = null;
		private UILabel m_InfoDesc = null;
		private appUiOpenCloseController m_OpenClose = null;
		private UIExp m_Exp = null;
		private UITas m_Tas = null;
		private int m_UseNum = 0;
		private int m_RestNum = 0;
		
		public UICounterWindow(GameObject root)
		{
			GameObject obj = null;
			m_Root = root;
			m_Use = GameObjectUtil.FindChildComponentAll<UILabel>(root, "UseValue");
			obj = GameObjectUtil.FindChildAll(root, "ItemIcon");
			if (obj != null)
			{
				m_Icon = new appUIItemIcon(obj);
				m_Icon.SetMainSprite("Sprite");
			}
			obj = GameObjectUtil.FindChildAll(root, "Rest");
			if (obj != null)
			{
				m_Rest = GameObjectUtil.FindChildComponentAll<UILabel>(obj, "Value");
			}
			obj = GameObjectUtil.FindChildAll(root, "Information");
			if (obj != null)
			{
				m_InfoName = GameObjectUtil.FindChildComponentAll<UILabel>(obj, "LabelName");
				m_InfoDesc = GameObjectUtil.FindChildComponentAll<UILabel>(obj, "LabelDesc");
			}
			m_Exp = new UIExp(GameObjectUtil.FindChildAll(root, "Exp", true));
			m_Tas = new UITas(GameObjectUtil.FindChildAll(root, "StrengtheningValue", true));
			// Pushing the initial zeros through the setters fills the labels. The root then starts
			// inactive until Open.
			SetUseNum(m_UseNum);
			SetRestNum(m_RestNum);
			// 開閉制御
			m_OpenClose = new appUiOpenCloseController();
			m_OpenClose.Initialize(root);
			if (m_Root != null)
			{
				m_Root.SetActive(false);
			}
		}

		public int UseNum{ get{ return m_UseNum; } }
		public int RestNum{ get{ return m_RestNum; } }
		public bool IsOpened{ get{ return m_OpenClose.IsOpened; } }
		public bool IsClosed{ get{ return m_OpenClose.IsClosed; } }
		
		public void Open()
		{
			if (m_Root != null)
			{
				m_Root.SetActive(true);
				// Open activates the root before starting the open tween. Close only plays the
				// close tween and leaves the root active.
				m_OpenClose.Open(TWEEN_OPEN);
			}
		}
		
		public void Close()
		{
			if (m_Root != null)
			{
				m_OpenClose.Close(TWEEN_CLOSE);
			}
		}

		public void SetUseNum(int value)
		{
			m_UseNum = value;
			if (m_Use != null)
			{
				// Two-digit formatting shows 7 as 07.
				m_Use.text = m_UseNum.ToString("00");
			}
		}

		public void SetRestNum(int value)
		{
			m_RestNum = value;
			if (m_Rest != null)
			{
				m_Rest.text = m_RestNum.ToString();
			}
		}

		public void SetInformation(string name, string desc)
		{
			if (m_InfoName != null)
			{
				m_InfoName.text = name;
			}
			if (m_InfoDesc != null)
			{
				m_InfoDesc.text = desc;
			}
		}

		public void SetExp(appNetworkElement.DataChara chara, appNetworkElement.DataSendBuildupItem[] items)
		{
			if (m_Exp != null)
			{
				m_Exp.SetActive(true);
				m_Exp.Setup(chara, items);
			}
			if (m_Tas != null)
			{
				m_Tas.SetActive(false);
			}
		}

		public void SetTas(appNetworkElement.DataChara chara, appNetworkElement.DataSendBuildupItem[] items)
		{
			if (m_Tas != null)
			{
				m_Tas.SetActive(true);
				m_Tas.Setup(chara, items);
			}
			if (m_Exp != null)
			{
				m_Exp.SetActive(false);
			}
		}

		public void SetId(int id)
		{
			if (m_Icon != null)
			{
				m_Icon.SetId(id);
			}
		}

		public int GetId()
		{
			if (m_Icon != null)
			{
				return m_Icon.GetId();
			}
			// The id is 0 when there is no icon.
			return 0;
		}
	}

	private class UIExp
	{
		private GameObject m_Root = null;
		private UILabel m_ExpValue = null;
		private UILabel m_LevelValue = null;
		private GameObject m_LevelObject = null;
		private GameObject m_LevelRainbow = null;

		public UIExp(GameObject root)
		{
			if(root != null)
			{
				m_Root			= root;
				m_ExpValue		= GameObjectUtil.FindChildComponentAll<UILabel>(root, "Value", true);
				m_LevelValue	= GameObjectUtil.FindChildComponentAll<UILabel>(root, "LvVal", true);
				m_LevelObject	= GameObjectUtil.FindChildAll(root, "Max", true);
				m_LevelRainbow	= GameObjectUtil.FindChildAll(root, "MaxRainbow", true);
			}
		}

		public void SetActive(bool isActive)
		{
			if (m_Root != null)
			{
				m_Root.SetActive(isActive);
			}
		}

		public void Setup(appNetworkElement.DataChara chara, appNetworkElement.DataSendBuildupItem[] items)
		{
			const bool isTas = true;

			// Returns without touching any label when the character has no param or its root is
			// not appCharaParam.Data.
			if (chara.param == null) { return; }
			appCharaParam.Data param = chara.param.root as appCharaParam.Data;
			if (param == null) { return; }
			appCommonParam.AttrType attrType = param.GetAttrType();
			
			// 経験値パラメータを算出
			long compExp = appUIUtil.GetCompExp(attrType, items);

			// 合成後レベル
			int calcLevel = appUIUtil.GetCompLevel(chara, compExp);
			// 最大レベル(超強化上限に達しているかのオフラグで判定)
			bool isTasMax = calcLevel >= param.GetLvMax();
			// At the level cap, Max shows while not all three extend values have reached their
			// maxima, and MaxRainbow shows when they all have. isTas is true, so the rainbow test
			// equals isTasEnable.
			bool isTasEnable = true;
			float extHpMax = param.GetExtLifeMax();
			float extAtkMax = param.GetExtAtkMax();
			float extSpdMax = param.GetExtSpdMax();
			// Each check also requires a positive maximum, so a stat whose maximum is 0 keeps the
			// result false.
			isTasEnable &= (int)chara.extend_hp >= extHpMax && extHpMax > 0;
			isTasEnable &= (int)chara.extend_attack >= extAtkMax && extAtkMax > 0;
			isTasEnable &= (int)chara.extend_speed >= extSpdMax && extSpdMax > 0;

			if (m_ExpValue != null)
			{
				m_ExpValue.text = compExp.ToString();
			}
			if (m_LevelValue != null)
			{
				m_LevelValue.text = calcLevel.ToString();
				// The level number is hidden once the projected level reaches the cap.
				m_LevelValue.gameObject.SetActive(!isTasMax);
			}
			if (m_LevelObject != null)
			{
				m_LevelObject.SetActive(isTasMax && !isTasEnable);
			}
			if (m_LevelRainbow != null)
			{
				m_LevelRainbow.SetActive(isTasMax && isTasEnable == isTas);
			}
		}
	}

	private class UITas
	{
		private GameObject m_Root = null;
		private Field m_Hp = null;
		private Field m_Attack = null;
		private Field m_Speed = null;

		public UITas(GameObject root)
		{
			if (root != null)
			{
				m_Root		= root;
				m_Hp		= new Field(GameObjectUtil.FindChildAll(root, "Life"), "HP");
				m_Attack	= new Field(GameObjectUtil.FindChildAll(root, "Power"), "Power");
				m_Speed		= new Field(GameObjectUtil.FindChildAll(root, "Speed"), "Speed");
			}
		}

		public void SetActive(bool isActive)
		{
			if (m_Root != null)
			{
				m_Root.SetActive(isActive);
			}
		}
		
		public void Setup(appNetworkElement.DataChara chara, appNetworkElement.DataSendBuildupItem[] items)
		{
			if (chara.param == null) { return; }
			appCharaParam.Data param = chara.param.root as appCharaParam.Data;
			if (param == null) { return; }
			
			// 内部強化パラメータを算出
			float extHp = 0f;
			float extAtk = 0f;
			float extSpd = 0f;
			bool success = appUIUtil.GetCompExtParams(chara, items, out extHp, out extAtk, out extSpd);
			// When the extend calculation reports failure, the panel keeps its previous text.
			if (!success) { return; }
			TasValues up;
			up.hp		= (int)extHp;
			up.attack	= (int)extAtk;
			up.speed	= (int)extSpd;

			// 内部強化パラメータ必要値を算出
			int exMaxHp		= (int)(param.GetExtLifeMax() * 0.001f);
			int exMaxAtk	= (int)(param.GetExtAtkMax() * 0.001f);
			int exMaxSpd	= (int)(param.GetExtSpdMax() * 0.001f);

			TasValues total;
			total.hp		= chara.realExtHp + up.hp;
			total.attack	= chara.realExtAtk + up.attack;
			total.speed		= chara.realExtSpd + up.speed;
			total.hp		= Mathf.Clamp(total.hp, 0, exMaxHp);
			total.attack	= Mathf.Clamp(total.attack, 0, exMaxAtk);
			total.speed		= Mathf.Clamp(total.speed, 0, exMaxSpd);
			TasValues remain;
			remain.hp		= exMaxHp - total.hp;
			remain.attack	= exMaxAtk - total.attack;
			remain.speed	= exMaxSpd - total.speed;

			// Each remaining value replaces <n> in the tas_missing message. The (0) format prints
			// the gain in parentheses, such as (4), and the arrow shows only for a positive gain.
			string str = appMessageParam.GetString(appMessageParam.Category.UI, "Unit", "Params", "tas_missing");
			if (m_Hp != null)
			{
				m_Hp.totalValue.text	= total.hp.ToString("0");
				m_Hp.upValue.text		= up.hp.ToString("(0)");
				m_Hp.remainValue.text	= str.Replace("<n>", remain.hp.ToString());
				m_Hp.upArrow.SetActive(up.hp > 0);
			}
			if (m_Attack != null)
			{
				m_Attack.totalValue.text	= total.attack.ToString("0");
				m_Attack.upValue.text		= up.attack.ToString("(0)");
				m_Attack.remainValue.text	= str.Replace("<n>", remain.attack.ToString());
				m_Attack.upArrow.SetActive(up.attack > 0);
			}
			if (m_Speed != null)
			{
				m_Speed.totalValue.text		= total.speed.ToString("0");
				m_Speed.upValue.text		= up.speed.ToString("(0)");
				m_Speed.remainValue.text	= str.Replace("<n>", remain.speed.ToString());
				m_Speed.upArrow.SetActive(up.speed > 0);
			}
		}

		/// <summary>
		/// Holds the total, rising and remaining labels and the up arrow of one stat row.
		/// </summary>
		private class Field
		{
			public UILabel totalValue = null;
			public UILabel upValue = null;
			public UILabel remainValue = null;
			public GameObject upArrow = null;

			public Field(GameObject root, string suffix)
			{
				if (root == null) { return; }
				// Child names are built from the suffix, so the life row looks for TotalValue_HP,
				// RisingValue_HP and RemainingValue_HP.
				totalValue = GameObjectUtil.FindChildComponentAll<UILabel>(root, "TotalValue_" + suffix, true);
				upValue = GameObjectUtil.FindChildComponentAll<UILabel>(root, "RisingValue_" + suffix, true);
				remainValue = GameObjectUtil.FindChildComponentAll<UILabel>(root, "RemainingValue_" + suffix, true);
				upArrow = GameObjectUtil.FindChildAll(root, "UpIconSprite", true);
			}
		}
		
		/// <summary>
		/// Holds one int per stat so the gain, total and remaining rows share one shape.
		/// </summary>
		private struct TasValues
		{
			public int hp;
			public int attack;
			public int speed;
		};
	}

	private class UIMaterialWindow
	{
		//	選択数
		private const int SELECT_MAX = 10;

		private UILabel m_Exp = null;
		private UILabel m_Level = null;
		private GameObject m_LvMax = null;
		private GameObject m_LvMaxWithTas = null;
		private UILabel m_Cost = null;
		private UILabel m_Select = null;
		private UIButton m_BtnReset = null;
		private long m_ExpValue = 0;
		private int m_CostValue = 0;
		private int m_SelectValue = 0;

		public UIMaterialWindow(GameObject root)
		{
			m_Exp			= GameObjectUtil.FindChildComponentAll<UILabel>(root, "EXPTotalNumberLabel");
			m_Level			= GameObjectUtil.FindChildComponentAll<UILabel>(root, "LevelNumberLabel");
			m_LvMax			= GameObjectUtil.FindChildAll(root, "Max", true);
			m_LvMaxWithTas	= GameObjectUtil.FindChildAll(root, "MaxRainbow", true);
			m_Cost			= GameObjectUtil.FindChildComponentAll<UILabel>(root, "CostTotalNumberLabel");
			m_Select		= GameObjectUtil.FindChildComponentAll<UILabel>(root, "Value");
			m_BtnReset		= GameObjectUtil.FindChildComponentAll<UIButton>(root, "Btn_SelectReset", true);
			// The constructor clears every label. SetLevel with null data only shows the plain
			// level number and hides both max badges.
			SetExp(0);
			SetLevel(0, null, 0, 0, 0);
			SetCost(0);
			SetSelect(0);
		}

		public void SetExp(long value)
		{
			m_ExpValue = value;
			if (m_Exp != null)
			{
				m_Exp.text = value.ToString();
			}
		}

		/// <summary>
		/// Add and Sub adjust the last value set, so SetExp(100) followed by AddExp(20) shows 120.
		/// </summary>
		public void AddExp(long value)
		{
			SetExp(m_ExpValue + value);
		}

		public void SubExp(long value)
		{
			SetExp(m_ExpValue - value);
		}

		// 現在のレベルをセット
		// 強化満発判定に参照するため外部パラメータも渡す
		public void SetLevel(int value, appCharaParam.Data data, int extHp, int extAtk, int extSpd)
		{
			const bool isTas = true;

			if (data == null)
			{
				if (m_Level != null)
				{
					m_Level.text = value.ToString();
					m_Level.gameObject.SetActive(true);
				}
				if (m_LvMax != null)
				{
					m_LvMax.SetActive(false);
				}
				if (m_LvMaxWithTas != null)
				{
					m_LvMaxWithTas.SetActive(false);
				}
				return;
			}
			
			// The number is hidden at the level cap. Max shows when not every extend value reaches
			// its maximum scaled by 0.001, and MaxRainbow when all do; a maximum of 0 never counts
			// as reached.
			bool isMaxLv = value >= data.GetLvMax();
			int exMaxHp = (int)(data.GetExtLifeMax() * 0.001f);
			int exMaxAtk = (int)(data.GetExtAtkMax() * 0.001f);
			int exMaxSpd = (int)(data.GetExtSpdMax() * 0.001f);
			bool isMaxTas = true;
			isMaxTas &= extHp >= exMaxHp && exMaxHp > 0;
			isMaxTas &= extAtk >= exMaxAtk && exMaxAtk > 0;
			isMaxTas &= extSpd >= exMaxSpd && exMaxSpd > 0;

			if (m_Level != null)
			{
				m_Level.text = value.ToString();
				m_Level.gameObject.SetActive(!isMaxLv);
			}
			if (m_LvMax != null)
			{
				m_LvMax.SetActive(isMaxLv && !isMaxTas);
			}
			if (m_LvMaxWithTas != null)
			{
				m_LvMaxWithTas.SetActive(isMaxLv && isMaxTas == isTas);
			}
		}

		public void SetCost(int value)
		{
			m_CostValue = value;
			if (m_Cost != null)
			{
				// The cost is shown with digit grouping from appUIUtil.GetCommaValueString.
				string tmp = appUIUtil.GetCommaValueString(value);
				m_Cost.text = tmp;
			}
		}

		public void AddCost(int value)
		{
			SetCost(m_CostValue + value);
		}

		public void SubCost(int value)
		{
			SetCost(m_CostValue - value);
		}

		public void SetSelect(int value)
		{
			m_SelectValue = value;
			if (m_Select != null)
			{
				m_Select.text = value.ToString();
			}
		}

		public void AddSelect(int value)
		{
			SetSelect(m_SelectValue + value);
		}

		public void SubSelect(int value)
		{
			SetSelect(m_SelectValue - value);
		}

		public void SetButtonResetEnable(bool isEnable)
		{
			if (m_BtnReset != null)
			{
				m_BtnReset.isEnabled = isEnable;
			}
		}
	}

	private class UIFilterWindow
	{
		private GameObject m_Root = null;

		public UIFilterWindow(GameObject root)
		{
			// Holds only the root; Activate and Deactivate toggle it and do nothing when it is
			// missing.
			m_Root = root;
		}

		public void Activate()
		{
			if (m_Root != null)
			{
				m_Root.SetActive(true);
			}
		}

		public void Deactivate()
		{
			if (m_Root != null)
			{
				m_Root.SetActive(false);
			}
		}
	}

	private class UISortWindow
	{
		private GameObject m_Root = null;

		public UISortWindow(GameObject root)
		{
			// Holds only the root; Activate and Deactivate toggle it and do nothing when it is
			// missing.
			m_Root = root;
		}

		public void Activate()
		{
			if (m_Root != null)
			{
				m_Root.SetActive(true);
			}
		}

		public void Deactivate()
		{
			if (m_Root != null)
			{
				m_Root.SetActive(false);
			}
		}
	}
}
