/*
 * Base for character icons: it binds a root GameObject's button, counter and tweens, fills the
 * registered sprites from a character's data, and drives atlas loading through a state machine
 * with idle, load, setup and main states. Derived classes supply atlas loading and unloading, the
 * loading flags, IsRequestLoad and CheckSameParam. SetCharaParamId does one of three things: it
 * starts a load, applies the sprite at once when the atlas is already loaded, or waits in the load
 * state. The load state is polled inside Update and moves to setup, whose entry calls SetSprite
 * before going on to main. Sprites have to be registered with SetIconObjects or the Set*Sprite
 * methods before data is set, because SetCommonSprite and SetEmpty only touch sprites that are
 * registered.
 */
using UnityEngine;

/// <summary>
/// チャラアイコン.
/// </summary>
/// <remarks>
/// チャラ関連アイコンの基底クラス.
/// 派生してアトラス読み込みを実装する必要がある.
/// </remarks>
public abstract class appUICharaIcon
{
	/// <summary>
	/// レインボーエフェクトのアニメーション.
	/// </summary>
	public const int RARITY_RAINBOW_TWEEN = 2;

	/// <summary>
	/// アイコンの最大アニメーション.
	/// </summary>
	public const int MAX_TWEEN = 3;
	public const int LV_MAX_BG_TWEEN = 10;

	/// <summary>
	/// チャラパラメータ.
	/// </summary>
	private appCharaParam.Data m_ParamData;

	/// <summary>
	/// 各UI.
	/// </summary>
	private GameObject m_Root;

	/// チャラアイコンのスプライト情報
	private CharaSprites m_Sprites = new CharaSprites();
	
	/// <summary>
	/// ボタン.
	/// </summary>
	private UIButton m_Button;
	
	/// <summary>
	/// プレイヤー名.
	/// </summary>
	private UILabel m_PlayerName;

	/// <summary>
	/// フラッシュ.
	/// </summary>
	private GameObject m_Flash;

	/// <summary>
	/// 空欄.
	/// </summary>
	private GameObject m_Empty;

	/// <summary>
	/// アニメーションリスト.
	/// </summary>
	private NGUITweenList m_Tweens;
	
	/// チャラアイコンのステートマシン
	protected sysStateMachine m_State = new sysStateMachine();
	
	/// <summary>
	/// 空データ.
	/// </summary>
	private bool m_IsEmpty;

	/// <summary>
	/// 選択済み.
	/// </summary>
	private bool m_IsSelected;
	
	/// <summary>
	/// 選択インデックス.
	/// </summary>
	private SelectIndex m_SelectIndex;

	/// <summary>
	/// Wraps the "Counter" child: its root is shown or hidden, and an optional CounterLabel under
	/// it displays the selection number. IsActive reads the root directly, so Initialize must have
	/// been given a non-null object.
	/// </summary>
	public class SelectIndex {
		private GameObject root;
		private UILabel label;
		private int index;

		public bool IsActive {
			get {
				return this.root.activeSelf;
			}
		}

		public void Initialize(GameObject obj) {
			this.root = obj;
			// Without a CounterLabel child, SetIndex still stores the number but displays nothing.
			Transform counter = obj.transform.FindChild("CounterLabel");
			if(counter != null) {
				this.label = counter.GetComponent<UILabel>();
			}
		}

		public void Activate() {
			if(this.root != null) {
				this.root.SetActive(true);
			}
		}
		
		public void Disactivate() {
			if(this.root != null) {
				this.root.SetActive(false);
			}
		}

		public void SetIndex(int idx) {
			this.index = idx;
			if(this.label != null) {
				this.label.text = idx.ToString();
			}
		}

		public int GetIndex() {
			return this.index;
		}
	}
	
	/// <summary>
	/// 初期化済み.
	/// </summary>
	private bool m_IsSetuped;
	
	/// <summary>
	/// 表示モード.
	/// </summary>
	private DispMode m_DispMode;

	/// <summary>
	/// Records which of the main and frame sprites is on top: moving between DEFAULT and LIFT swaps
	/// their depths, so the stored mode has to match the actual depth order.
	/// </summary>
	private enum DispMode
	{
		DEFAULT = 0,
		LIFT = 1,
	};

	/// <summary>
	/// パラメータID取得.
	/// </summary>
	/// <value>チャラID.</value>
	public int paramId
	{
		// 0 when no data is set.
		get{ return m_ParamData != null ? m_ParamData.GetIdToInt() : 0; }
	}

	/// <summary>
	/// パラメータデータ取得.
	/// </summary>
	/// <value>チャラデータ.</value>
	public appCharaParam.Data paramData
	{
		get{ return m_ParamData; }
	}
	
	/// <summary>
	/// データが空かどうか.
	/// </summary>
	/// <value>空状態.</value>
	public bool IsDataEmpty
	{
		get
		{
			// Data counts as empty when there is none or when its param for key 1 is null. This is
			// separate from m_IsEmpty, which only SetEmpty and SetCharaParamId change.
			if (m_ParamData == null)return true;
			return m_ParamData.GetParam(1) == null;
		}
	}

	/// <summary>
	/// 空コンテンツかどうか.
	/// </summary>
	/// <value>空状態.</value>
	public bool IsEmpty
	{
		get{ return m_IsEmpty; }
	}

	/// <summary>
	/// 選択されているかどうか.
	/// </summary>
	/// <value>選択状態.</value>
	public bool IsSelected
	{
		get{ return m_IsSelected; }
	}

	/// <summary>
	/// 有効状態.
	/// </summary>
	/// <value>有効状態.</value>
	public bool IsEnableButton
	{
		get{ return m_Button != null ? m_Button.isEnabled : false; }
	}

	/// <summary>
	/// 選択インデックス
	/// </summary>
	public SelectIndex Index
	{
		get{ return this.m_SelectIndex; }
	}

	/// <summary>
	/// アクティブ化.
	/// </summary>
	public bool IsActive
	{
		get{ return m_Root.activeSelf; }
	}

	/// <summary>
	/// Rarity 5 and above turns on the flash object in SetCommonSprite; the same threshold picks
	/// LIFT in SetCharaParamId.
	/// </summary>
	public bool IsEnableContentLine {
		get {
			if(paramData == null) {
				return false;
			}
			return paramData.GetRarity() >= 5;
		}
	}

	/// <summary>
	/// Rarity 6 and above also shows the rainbow sprite. For example, rarity 5 gets the flash and
	/// LIFT but no rainbow.
	/// </summary>
	public bool IsEnableRainbow {
		get {
			if(paramData == null) {
				return false;
			}
			return paramData.GetRarity() >= 6;
		}
	}

	/// <summary>
	/// ゲームオブジェクト名.
	/// </summary>
	/// <value>オブジェクト名.</value>
	public string Name
	{
		get{ return m_Root.name; }
		set{ m_Root.name = value; }
	}

	/// <summary>
	/// ゲームオブジェクト.
	/// </summary>
	/// <value>ゲームオブジェクト.</value>
	public GameObject RootObject
	{
		get{ return m_Root; }
	}

	/// <summary>
	/// データが有効かどうか.
	/// </summary>
	/// <value>有効状態.</value>
	public bool IsValid
	{
		get
		{
			// Needs both: the icon has not been set empty, and its data has param 1.
			return !IsEmpty && !IsDataEmpty;
		}
	}

	/// <summary>
	/// アニメーションリスト.
	/// </summary>
	/// <value>アニメーションリスト.</value>
	public NGUITweenList Tweens
	{
		get{ return m_Tweens; }
	}

	/// <summary>
	/// LoadAtlas runs before the isLoading check in StartAtlasLoad, so any load it begins must
	/// already report as loading when it returns.
	/// </summary>
	public abstract void LoadAtlas();
	public abstract void UnloadAtlas();

	/// <summary>
	/// CheckSameParam tells whether new data can reuse the current atlas, and IsRequestLoad whether
	/// one is already held; both must be true for SetCharaParamId to drop a requested load.
	/// </summary>
	protected abstract bool CheckSameParam(appCharaParam.Data target);
	protected abstract bool IsRequestLoad();

	/// <summary>
	/// The base defaults report neither loading nor loaded. With these defaults, a call with isLoad
	/// false passes through the load state and straight on to setup.
	/// </summary>
	public virtual bool isLoading {
		get {
			return false;
		}
	}

	public virtual bool isLoaded {
		get {
			return false;
		}
	}

	/// <summary>
	/// 初期化済み.
	/// </summary>
	public bool isSetuped
	{
		// True when no data is set. Otherwise it is true only after SetSprite has run since
		// StartAtlasLoad last cleared the flag.
		get{ return m_ParamData != null ? m_IsSetuped : true; }
	}

	/// <summary>
	/// コンストラクタ.
	/// </summary>
	/// <param name="root">ルートオブジェクト.</param>
	public appUICharaIcon(GameObject root)
	{
		// Initialize runs from the base constructor, before any derived constructor body.
		Initialize(root);
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	public void Initialize(GameObject root)
	{
		m_Root = root;

		// The button is taken from the root first, then from its children. It may stay null, and
		// every later use checks for that.
		m_Button = root.GetComponent<UIButton>();
		if(m_Button == null) {
			m_Button = root.GetComponentInChildren<UIButton>();
		}

		// 選択インデックス.
		GameObject counter = GameObjectUtil.FindChildAll(root, "Counter", true);
		// The counter starts hidden, and Select(int) only updates its number, so showing it is
		// left to Index.Activate.
		if(counter != null) {
			m_SelectIndex = new SelectIndex();
			m_SelectIndex.Initialize(counter);
			m_SelectIndex.Disactivate();
		}
		
		m_Tweens = new NGUITweenList();
		m_Tweens.Initialize(root, true);
		
		// Idle has only a main handler; the other states get begin, main and end handlers. Reset
		// leaves the machine idle until a load or setup is requested.
		this.m_State.AddState("idle", null, new sysStateMachine.StateMethod(StateIdle_Main), null);

		this.m_State.AddState("load", new sysStateMachine.StateMethod(StateLoad_Begin), new sysStateMachine.StateMethod(StateLoad_Main), new sysStateMachine.StateMethod(StateLoad_End));
		this.m_State.AddState("setup", new sysStateMachine.StateMethod(StateSetup_Begin), new sysStateMachine.StateMethod(StateSetup_Main), new sysStateMachine.StateMethod(StateSetup_End));
		this.m_State.AddState("main", new sysStateMachine.StateMethod(StateMain_Begin), new sysStateMachine.StateMethod(StateMain_Main), new sysStateMachine.StateMethod(StateMain_End));
		
		m_State.Reset("idle");
	}

	/// <summary>
	/// 解放.
	/// </summary>
	public void Release()
	{
		// Only releases the atlas; the registered sprites and the data stay as they are.
		EndAtlas();
	}

	/// <summary>
	/// 更新.
	/// </summary>
	public void Update()
	{
		// ステート更新.
		m_State.Update();
	}

	/// <summary>
	/// スプライト設定.
	/// </summary>
	public virtual void SetSprite()
	{
		m_IsSetuped = true;
	}

	/// <summary>
	/// 有効.
	/// </summary>
	public void Activate()
	{
		m_Root.SetActive(true);
	}
	
	/// <summary>
	/// 無効.
	/// </summary>
	public void Disactivate()
	{
		m_Root.SetActive(false);
	}
	
	/// <summary>
	/// 有効状態設定.
	/// </summary>
	public void SetActive(bool isActive)
	{
		m_Root.SetActive(isActive);
	}

	/// <summary>
	/// アトラス読み込み開始.
	/// </summary>
	public void StartAtlasLoad()
	{
		// Cleared before LoadAtlas so that isSetuped reports false until the setup state's
		// SetSprite runs.
		m_IsSetuped = false;
		LoadAtlas();
		
		// A load still in progress waits in the load state. Otherwise, even when LoadAtlas started
		// nothing, setup applies the sprite when its state begins.
		if (isLoading)
		{
			m_State.RequestState("load");
		}
		else
		{
			m_State.RequestState("setup");
		}
	}
	
	/// <summary>
	/// アトラス読み込み終了.
	/// </summary>
	public void EndAtlas()
	{
		UnloadAtlas();
	}

	/// <summary>
	/// チャラID設定.
	/// </summary>
	/// <param name="paramData">チャラデータ.</param>
	public void SetCharaParamId(appCharaParam.Data paramData, bool isLoad)
	{
		// Null data clears the icon through SetEmpty and skips everything below.
		if (paramData == null)
		{
			SetEmpty();
			return;
		}

		// Resetting to DEFAULT first restores the main/frame depth order, so the LIFT switch at
		// the end swaps from a known state.
		SetDispMode(DispMode.DEFAULT);

		bool isSameChara = false;

		m_IsEmpty = false;

		// Compares against the old data, so it has to run before m_ParamData is replaced; with no
		// previous data it stays false.
		if (m_ParamData != null && paramData != null) {
			isSameChara = CheckSameParam(paramData);
		}

		m_ParamData = paramData;

		// Example: moving to a character that uses the same atlas, while that atlas is already
		// held, turns a requested load into one of the no-load branches below.
		if(this.IsRequestLoad() && isSameChara) {
			isLoad = false;
		}

		// A requested load goes through StartAtlasLoad. An atlas that is already loaded gets its
		// sprite now and the icon jumps to main. Otherwise the icon waits in load until isLoading
		// is false.
		if (isLoad)
		{
			StartAtlasLoad();
		}
		else if (this.isLoaded)
		{
			SetSprite();
			m_State.RequestState("main");
		}
		else
		{
			m_State.RequestState("load");
		}

		// Common sprites and the display mode are applied even while the atlas is still loading.
		SetCommonSprite();

		appUICharaIcon.DispMode mode;
		// Example: rarity 5 ends in LIFT and swaps the main and frame depths; rarity 4 stays in
		// DEFAULT.
		if(paramData.GetRarity() >= 5) {
			mode = DispMode.LIFT;
		}
		else {
			mode = DispMode.DEFAULT;
		}

		SetDispMode(mode);
	}

	/// <summary>
	/// Shows the back, frame, attribute and weapon sprites and picks the frame, attribute and
	/// weapon names from the attribute and weapon types; the rainbow and flash follow rarity.
	/// Requires paramData to be set.
	/// </summary>
	protected void SetCommonSprite() {
		if(m_Sprites.back != null) {
			m_Sprites.back.gameObject.SetActive(true);
		}
		if(m_Sprites.frame != null) {
			m_Sprites.frame.gameObject.SetActive(true);
			m_Sprites.frame.spriteName = appUIUtil.GetAttributeFrameName(paramData.GetAttrType());
		}
		if(m_Sprites.attribute != null) {
			m_Sprites.attribute.gameObject.SetActive(true);
			m_Sprites.attribute.spriteName = appUIUtil.GetAttributeIconName(paramData.GetAttrType());
		}
		if(m_Sprites.weapon != null) {
			m_Sprites.weapon.gameObject.SetActive(true);
			m_Sprites.weapon.spriteName = appUIUtil.GetWeaponIconName(paramData.GetWeaponType());
		}
		if(m_Sprites.rainbow != null) {
			m_Sprites.rainbow.gameObject.SetActive(IsEnableRainbow);
		}

		SetActivateFlash(IsEnableContentLine);

		if (m_Empty != null)
		{
			m_Empty.SetActive(false);
		}
	}

	/// <summary>
	/// 表示モードを設定する.
	/// </summary>
	/// <param name="mode"></param>
	private void SetDispMode(DispMode mode) {
		
		if(m_Sprites == null) {
			// スプライトが設定されてなかったら切り替えるだけ.
			m_DispMode = mode;
			return;
		}
		
		// Depths swap only on a real change between modes, so setting the current mode leaves them
		// alone. Example: main at depth 5 and frame at depth 6 become 6 and 5 on entering LIFT,
		// and swap back on returning to DEFAULT.
		switch(mode) {
		case DispMode.DEFAULT:
			if(m_DispMode == DispMode.LIFT) {
				ExchangeDepth(m_Sprites.main, m_Sprites.frame);
			}
			break;
		
		case DispMode.LIFT:
			if(m_DispMode == DispMode.DEFAULT) {
				ExchangeDepth(m_Sprites.main, m_Sprites.frame);
			}
			break;
		}
		
		m_DispMode = mode;
	}

	/// <summary>
	/// UIのデプスを変える.
	/// </summary>
	/// <param name="wid01"></param>
	/// <param name="wid02"></param>
	/// <returns></returns>
	private bool ExchangeDepth(UIWidget wid01, UIWidget wid02) {
		
		// Leaves both widgets untouched when either is missing; SetDispMode still records the new
		// mode in that case.
		if(wid01 == null || wid02 == null) {
			return false;
		}
		
		int depth = wid01.depth;
		wid01.depth = wid02.depth;
		wid02.depth = depth;
		return true;
		
	}	

	/// <summary>
	/// プレイヤー名を表示.
	/// </summary>
	/// <param name="value"></param>
	public void SetName(string value)
	{
		if (m_PlayerName != null)
		{
			m_PlayerName.text = value;
		}
	}

	/// <summary>
	/// 空データを設定.
	/// </summary>
	public void SetEmpty()
	{
		// Hides every registered sprite, shows the empty object and restores the DEFAULT depth
		// order. The selection flag and any loaded atlas are left as they are.
		m_ParamData = null;

		if (m_Sprites != null)
		{
			if(m_Sprites.main != null) {
				m_Sprites.main.gameObject.SetActive(false);
			}
			
			if (m_Sprites.back != null) {
				m_Sprites.back.gameObject.SetActive(false);
			}

			if (m_Sprites.frame != null) {
				m_Sprites.frame.gameObject.SetActive(false);
			}

			if(m_Sprites.weapon != null) {
				m_Sprites.weapon.gameObject.SetActive(false);
			}
			
			if(m_Sprites.attribute != null) {
				m_Sprites.attribute.gameObject.SetActive(false);
			}

			if(m_Sprites.rainbow != null) {
				m_Sprites.rainbow.gameObject.SetActive(false);
			}
		}

		SetActivateFlash(false);

		if (m_Empty != null)
		{
			m_Empty.SetActive(true);
		}
		
		SetDispMode(DispMode.DEFAULT);
		// From here on Select and Free return false until SetCharaParamId clears the flag.
		m_IsEmpty = true;
	}
	
	/// <summary>
	/// カラー設定.
	/// </summary>
	/// <param name="color">カラー.</param>
	/// <remarks>
	/// NGUIコンポーネントを持っているオブジェクトの色を変える.
	/// </remarks>
	public void SetColor(Color color)
	{
		SetColor(color, UIButtonColor.State.Normal);
	}
	
	/// <summary>
	/// カラー設定.
	/// </summary>
	/// <param name="color">カラー.</param>
	/// <param name="req">反映タイプ.</param>
	public void SetColor(Color color,UIButtonColor.State req)
	{
		// Applies one color to the button's normal, hover and pressed colors and sets the
		// requested state instantly, then tints the main sprite directly as well.
		if (m_Button != null)
		{
			m_Button.defaultColor = color;
			m_Button.hover = color;
			m_Button.pressed = color;

			m_Button.SetState(req, true);
		}

		if (m_Sprites.main != null)
		{
			m_Sprites.main.color = color;
		}
	}
	
	public bool SelectButtonDisable(int index)
	{
		// Nothing changes when the icon is empty or already selected; otherwise the icon is marked
		// with a number and its button is disabled.
		bool result = Select(index);
		if (result == false)return false;
		if(m_Button != null) {
			m_Button.isEnabled = false;
		}
		return true;
	}
	
	/// <summary>
	/// 選択設定.
	/// </summary>
	/// <param name="color">カラー.</param>
	/// <returns>false：すでに選択されている.</returns>
	public bool SelectColor(Color color, int index)
	{
		bool result = Select(index);
		if (result == false)return false;
		SetColor(color);
		return true;
	}

	/// <summary>
	/// 選択設定.
	/// </summary>
	/// <param name="color">カラー.</param>
	/// <returns>false：すでに選択されている.</returns>
	public bool SelectColor(Color color)
	{
		bool result = Select();
		if (result == false)return false;
		SetColor(color);
		return true;
	}
	
	/// <summary>
	/// 選択設定.
	/// </summary>
	/// <returns>false：すでに選択されている.</returns>
	public bool Select(int index)
	{
		// Empty or already selected icons are refused, so a second call never overwrites the
		// stored index.
		if (IsEmpty)return false;
		if (IsSelected)return false;
		
		m_IsSelected = true;
		// Skipped when the root has no "Counter" child, because m_SelectIndex is then null.
		if(m_SelectIndex != null) {
			m_SelectIndex.SetIndex(index);
		}
		
		return true;
	}
	
	/// <summary>
	/// 選択設定.
	/// </summary>
	/// <returns>false：すでに選択されている.</returns>
	public bool Select()
	{
		// Unlike Select(int), this hides the counter, for selections that carry no number.
		if (IsEmpty)return false;
		if (IsSelected)return false;
		
		m_IsSelected = true;

		if(m_SelectIndex != null) {
			m_SelectIndex.Disactivate();
		}
		
		return true;
	}

	public bool FreeDisableButton()
	{
		// Clears the selection and re-enables the button; the counter's index and visibility are
		// not touched.
		bool result = this.Free();
		
		if (result == false) { return false; }
		
		if(m_Button != null) {
			m_Button.isEnabled = true;
		}

		return true;
	}
	
	/// <summary>
	/// 選択解除設定.
	/// </summary>
	/// <param name="color">カラー.</param>
	/// <returns>false：未選択状態.</returns>
	public bool FreeColor(Color color)
	{
		bool result = this.Free();
		
		if (result == false)return false;

		SetColor(color);
		return true;
	}
	
	/// <summary>
	/// 選択解除設定.
	/// </summary>
	/// <returns>false：未選択状態.</returns>
	public bool Free()
	{
		// Refused for empty or unselected icons; only the flag is cleared.
		if (IsEmpty)return false;
		if (IsSelected == false)return false;
		
		m_IsSelected = false;
		
		return true;
	}
	
	/// <summary>
	/// フラッシュ状態設定.
	/// </summary>
	public void SetActivateFlash(bool activate)
	{
		if (m_Flash != null)
		{
			m_Flash.SetActive(activate);
		}
	}

	/// <summary>
	/// オブジェクト設定（空表示オブジェクトなし）.
	/// </summary>
	public void SetIconObjects(string iconName,string bgName,string attributeName,string weaponName,
	                  string lightBgName,string frameName,string rainbowBgName)
	{
		// Passing null for the empty object keeps any earlier one registered, because null or
		// empty names are skipped.
		SetIconObjects(iconName, bgName, attributeName, weaponName, lightBgName, frameName, rainbowBgName, null);
	}

	/// <summary>
	/// オブジェクト設定.
	/// </summary>
	public void SetIconObjects(string mainSpr,string backSpr,string attrSpr,string weaponSpr,
	                  string flashSpr,string frameSpr,string rainbowSpr,string empty)
	{
		// Each name is searched among the root's descendants; null or empty names leave the
		// current registration in place.
		if(string.IsNullOrEmpty(mainSpr) == false) {
			SetMainSprite(mainSpr);
		}
		if(string.IsNullOrEmpty(backSpr) == false) {
			SetBackSprite(backSpr);
		}
		if(string.IsNullOrEmpty(frameSpr) == false) {
			SetFrameSprite(frameSpr);
		}
		if(string.IsNullOrEmpty(attrSpr) == false) {
			SetAttrSprite(attrSpr);
		}
		if(string.IsNullOrEmpty(weaponSpr) == false) {
			SetWeaponSprite(weaponSpr);
		}
		if(string.IsNullOrEmpty(flashSpr) == false) {
			SetFlashObject(flashSpr);
		}

		if(string.IsNullOrEmpty(rainbowSpr) == false) {
			SetRainbowSprite(rainbowSpr);
		}
		
		if(string.IsNullOrEmpty(empty) == false) {
			SetEmptyObject(empty);
		}
	}

	/// <summary>
	/// チャラステータスのアイコンスプライトを設定.
	/// </summary>
	public void SetMainSprite(string name) {
		SetMainSprite(GameObjectUtil.FindChildComponentAll<UISprite>(m_Root, name, true));
	}

	/// チャラステータスのアイコンスプライトを設定.
	public void SetMainSprite(UISprite spr)
	{
		// A lookup miss keeps the previous main sprite, unlike the other sprite setters, which
		// store null. A hit also becomes the button's tween target, so its press and hover colors
		// act on it.
		if (spr != null)
		{
			m_Sprites.main = spr;
			if(m_Button != null) {
				m_Button.tweenTarget = spr.gameObject;
			}
		}
	}

	/// <summary>
	/// チャラステータスの背景スプライトを設定.
	/// </summary>
	public void SetBackSprite(string name) {
		SetBackSprite(GameObjectUtil.FindChildComponentAll<UISprite>(m_Root, name, true));
	}
	
	/// チャラステータスの背景スプライトを設定.
	public void SetBackSprite(UISprite spr)
	{
		m_Sprites.back = spr;
	}

	/// <summary>
	/// チャラステータスの枠スプライトを設定.
	/// </summary>
	public void SetFrameSprite(string name) {
		SetFrameSprite(GameObjectUtil.FindChildComponentAll<UISprite>(m_Root, name, true));
	}
	
	/// チャラステータスの枠スプライトを設定.
	public void SetFrameSprite(UISprite spr) {
		m_Sprites.frame = spr;
	}

	/// <summary>
	/// チャラステータスの武器スプライトを設定.
	/// </summary>
	public void SetWeaponSprite(string name) {
		SetWeaponSprite(GameObjectUtil.FindChildComponentAll<UISprite>(m_Root, name, true));
	}
	
	/// チャラステータスの武器スプライトを設定.
	public void SetWeaponSprite(UISprite spr)
	{
		m_Sprites.weapon = spr;
	}
	
	/// <summary>
	/// チャラステータスの属性スプライトを設定.
	/// </summary>
	public void SetAttrSprite(string name) {
		SetAttrSprite(GameObjectUtil.FindChildComponentAll<UISprite>(m_Root, name, true));
	}
	
	/// チャラステータスの属性スプライトを設定.
	public void SetAttrSprite(UISprite spr)
	{
		m_Sprites.attribute = spr;
	}

	/// チャラステータスのレインボースプライトを設定.
	public void SetRainbowSprite(string name) {
		SetRainbowSprite(GameObjectUtil.FindChildComponentAll<UISprite>(m_Root, name, true));
	}
	
	/// チャラステータスのレインボースプライトを設定.
	public void SetRainbowSprite(UISprite spr)
	{
		m_Sprites.rainbow = spr;
	}

	/// <summary>
	/// 空オブジェクト設定.
	/// </summary>
	public void SetEmptyObject(string name)
	{
		// A miss keeps the earlier empty object.
		GameObject go = GameObjectUtil.FindChildAll(m_Root, name, true);
		if (go != null)
		{
			m_Empty = go;
		}
	}

	/// <summary>
	/// プレイヤー名ラベルを設定.
	/// </summary>
	/// <param name="name">オブジェクト名.</param>
	public void SetNameLabel(string name)
	{
		// Only a UILabel on the found object itself is used; if it has none, null is stored.
		GameObject go = GameObjectUtil.FindChildAll(m_Root, name, true);
		if (go != null)
		{
			SetNameLavel(go.GetComponent<UILabel>());
		}
	}
	
	/// <summary>
	/// 名前のラベルを設定.
	/// </summary>
	/// <param name="label">名前のラベル.</param>
	public void SetNameLavel(UILabel label)
	{
		m_PlayerName = label;
	}

	/// <summary>
	/// フラッシュのオブジェクトを登録.
	/// </summary>
	/// <param name="name">オブジェクト名.</param>
	public void SetFlashObject(string name)
	{
		SetFlashObject(GameObjectUtil.FindChildAll(m_Root, name, true));
	}

	/// <summary>
	/// フラッシュのオブジェクトを登録.
	/// </summary>
	/// <param name="obj">ゲームオブジェクト.</param>
	public void SetFlashObject(GameObject obj)
	{
		m_Flash = obj;
	}

	/// <summary>
	/// 距離タイプを取得.
	/// </summary>
	/// <returns>距離タイプ.</returns>
	public appCommonParam.RangeType GetRangeType()
	{
		// NONE when no data is set.
		if (m_ParamData != null)
		{
			return appCommonParam.GetRangeType(m_ParamData.GetWeaponType());
		}
		return appCommonParam.RangeType.NONE;
	}

	/// <summary>
	/// コピー.
	/// </summary>
	/// <param name="source">ソース.</param>
	public void Copy(appUICharaIcon source)
	{
		// Copying non-empty data always asks for a load, which SetCharaParamId then drops if the
		// same atlas is already held.
		if (source.IsEmpty){
			SetEmpty();
		}else{
			SetCharaParamId(source.paramData, true);
		}
	}

	protected void SetSpriteName(UIAtlas atlas, string name)
	{
		// Without a registered main sprite nothing is shown. With one, the name is also passed to
		// NGUIUtil.ChangeSprite together with the button.
		if (m_Sprites.main != null)
		{
			m_Sprites.main.atlas = atlas;
			m_Sprites.main.gameObject.SetActive(true);
			m_Sprites.main.spriteName = name;

			if(m_Button != null) {
				NGUIUtil.ChangeSprite(m_Button, name);
			}
		}
	}

	/// <summary>
	/// 何もしないステート.
	/// </summary>
	/// <param name="state">ステート.</param>
	protected void StateIdle_Main(sysStateMachine state)
	{
	}

	/// <summary>
	/// 読み込みの入り口.
	/// </summary>
	/// <param name="state">ステート状態.</param>
	protected void StateLoad_Begin(sysStateMachine state)
	{
	}

	/// <summary>
	/// 読み込みの実処理.
	/// </summary>
	/// <param name="state">ステート状態.</param>
	protected virtual void StateLoad_Main(sysStateMachine state)
	{
		// Checked on each state update until isLoading is false; in the list icon that flag covers
		// the whole container, so any other pending atlas delays setup.
		if (isLoading)return;

		m_State.RequestState("setup");
	}

	/// <summary>
	/// 読み込みの終了処理
	/// </summary>
	/// <param name="state">ステート状態.</param>
	protected void StateLoad_End(sysStateMachine state)
	{
	}

	/// <summary>
	/// 設定の入り口.
	/// </summary>
	/// <param name="state">ステート状態.</param>
	protected void StateSetup_Begin(sysStateMachine state)
	{
		// スプライトを設定.
		SetSprite();
	}

	/// <summary>
	/// 設定の実処理.
	/// </summary>
	/// <param name="state">ステート状態.</param>
	protected void StateSetup_Main(sysStateMachine state)
	{
		// Setup lasts one step, because its entry has already applied the sprite.
		m_State.RequestState("main");
	}

	/// <summary>
	/// 設定の終了処理.
	/// </summary>
	/// <param name="state">ステート状態.</param>
	protected void StateSetup_End(sysStateMachine state)
	{
	}

	/// <summary>
	/// メイン処理の入り口.
	/// </summary>
	/// <param name="state">ステート状態..</param>
	protected void StateMain_Begin(sysStateMachine state)
	{
	}

	/// <summary>
	/// メイン処理の実行.
	/// </summary>
	/// <param name="state">ステート状態.</param>
	protected void StateMain_Main(sysStateMachine state)
	{
	}

	/// <summary>
	/// メイン処理の終了.
	/// </summary>
	/// <param name="state">ステート状態.</param>
	protected void StateMain_End(sysStateMachine state)
	{
	}
	
	/// <summary>
	/// チャラアイコンのスプライト群.
	/// </summary>
	private class CharaSprites
	{
		/// <summary>
		/// Any of these may be null, and every use checks before touching one.
		/// </summary>
		public UISprite main;//メインイラスト
		public UISprite back;//後方枠イラスト
		public UISprite frame;//前方枠イラスト
		public UISprite weapon;//武器アイコンイラスト
		public UISprite attribute;//属性アイコンイラスト
		public UISprite rainbow;//レインボーエフェクトイラスト
	}
}
