/*
 * Simulates one collectible drop: it falls under scaled gravity, bounces on a slightly jittered
 * ground height, and then either fades out or flies along a screen-space quadratic curve to a
 * target point, where its value is credited to the battle info. Update applies gravity and
 * velocity to the shared m_Pos and m_Velocity each frame, then hands control to one handler per
 * state. NormalProc moves the item to REFLECTED or TOUCHED after enough bounces. ReflectProc fades
 * it until it is marked deleted, and TouchedProc interpolates it to the target and then calls
 * OnArrived. Awake pulls bounce tuning from the manager, and Initialize sets the start position
 * and velocity. The item only raises IsDelete and stops updating; it does not destroy its own
 * GameObject here.
 */
using System;

using UnityEngine;

// ドロップアイテム.
[AddComponentMenu("Scripts/Application/DropItem/appDropItem")]
public class appDropItem : sysMonoBehaviour
{
	/// <summary>
	/// Downward acceleration, multiplied each frame by m_GravityRate and by the frame's scaled
	/// delta.
	/// </summary>
	protected const float GRAVITY = 9.8f;

	/// <summary>
	/// SetItemType assigns this for every item type, so with m_LerpTime at 1 the fly-in lasts about
	/// 1 / 1.2 ≈ 0.83 s of timer time.
	/// </summary>
	const float COIN_LERP_TIME_RATE = 1.2f;
	/// <summary>
	/// Speeds up only the physics step in Update; the fade and fly-in handlers read the unscaled
	/// DeltaTime.
	/// </summary>
	const float TIME_RATE = 1.3f;

	/// <summary>
	/// Sprite scale factors returned by GetRarityScale for rarity up to 3, exactly 4, and 5 or
	/// more.
	/// </summary>
	const float RARITY_SCALE_LOWER_3 = 1f;
	const float RARITY_SCALE_4 = 1.2f;
	const float RARITY_SCALE_UPPER_5 = 1.5f;

	private enum STATE
	{
		NORMAL = 0,	//通常状態.
		REFLECTED,	//空中に跳ねて消えていく.
		TOUCHED,	//タップされたので取得状態へ.
	};

	public bool IsDelete {
	get {
		return this.m_IsDelete;
	}}

	//願いの水晶以外回収
	public Vector2 DestPosGather{
		// Screen-space end point of the collection curve. Set it before ChangeTouched, because
		// _StartLerpPos uses it to derive the curve's middle point.
		set {
			this.m_LerpEndPos2D = value;
		}
	}

	/// <summary>
	/// When true, the final bounce sends the item straight into the collection flight instead of
	/// the fade-out.
	/// </summary>
	public bool setAutoCollect {
		set {
			this.m_AutoCollect = value;
		}
	}

	public Vector3 lerpCenterPos {
		// Only coins keep this control point; for other items _StartLerpPos overwrites it when
		// collection starts.
		set {
			m_LerpCenterPos2D = value;
		}
	}

	public bool isCoin {
		get {
			return m_ItemType == appDropItemManager.ItemType.COIN_L || 
			m_ItemType == appDropItemManager.ItemType.COIN_M || 
				m_ItemType == appDropItemManager.ItemType.COIN_S;
		}
	}

	Transform		m_CacheTrans;
	Vector3			m_Pos = Vector3.zero;
	Vector3			m_Velocity = Vector3.zero;
	/// <summary>
	/// Per-axis factor applied at each bounce; y is also negated, so 0.5 turns a fall of -4 into a
	/// rise of +2.
	/// </summary>
	Vector3			m_ReflectRate = new Vector3(1.0f, 0.5f, 1.0f);
	float			m_GroundHeight;
	float			m_FadeTime = 0.5f;
	float			m_FadeElapse;
	float			m_TotalElapse;
	STATE			m_State;
	/// <summary>
	/// Radius around the item, in the units of its x/y position, within which CheckTouch accepts a
	/// touch.
	/// </summary>
	float			m_TouchAllowDist = 1.0f;
	int				m_BoundCount;	//バウンドカウント.
	int				m_BoundCountMax = 2;
	float			m_GravityRate = 1.0f;
	long			m_Id;
	UISprite		m_Sprite;

	appDropItemManager.ItemType m_ItemType = appDropItemManager.ItemType.NONE;
	float			m_Value = 1.0f;
	int				m_Rarity;
	float			m_LerpTime = 1.0f;
	float			m_LerpElapse;
	float			m_LerpTimeRate = 1.0f;
	Vector3			m_LerpStartPos2D = Vector3.zero;
	Vector3			m_LerpCenterPos2D = Vector3.zero;
	Vector3			m_LerpEndPos2D = Vector3.zero;
	
	bool			m_AutoCollect = false;
	bool			m_IsDelete;

	void Awake()
	{
		m_CacheTrans = this.transform;

		// Requires the manager instance to exist; the defaults above stay in place when it has no
		// parameter object.
		appDropParamBehavior _Param = appDropItemManager.instance.Param;

		if(_Param != null){
			m_ReflectRate = _Param.lossAtReflect;
			m_BoundCountMax = _Param.boundCnt;
			m_TouchAllowDist = _Param.touchAllowDist;
			m_GravityRate = _Param.gravityRate;
		}
	}

	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (appTeamManager.localTeam == null) {
			return;
		}

		if (m_IsDelete) {
			return;
		}

		if (this.isPaused) {
			return;
		}

		// A 16 ms timer step becomes about 20.8 ms of simulated time here.
		float deltaTime = sysTimerManager.DeltaTime * TIME_RATE;
		m_TotalElapse += deltaTime;

		if (m_Sprite != null) {
			// Alpha is forced back to 1 every frame (0 for the first 0.1 s), so the fade in
			// ReflectProc must run after this to have any effect.
			m_Sprite.alpha = 1.0f;
			if (m_TotalElapse < 0.1f) {
				m_Sprite.alpha = 0.0f;
			}
		}

		// Gravity is integrated in every state; in TOUCHED, TouchedProc then overwrites x and y,
		// so only z keeps the integrated motion.
		m_Velocity.y -= GRAVITY * deltaTime * m_GravityRate;
		m_Pos += m_Velocity * deltaTime;
		
		switch (m_State) {
			case STATE.NORMAL:
				NormalProc();
				break;
			case STATE.REFLECTED:
				ReflectProc();
				break;
			case STATE.TOUCHED:
				TouchedProc();
				break;
		}
		
		m_CacheTrans.localPosition = m_Pos;
	}
	
	protected virtual void NormalProc()	//通常状態. 物理演算で落下中
	{
		float height = m_Pos.y - m_GroundHeight;
		// A contact counts only within 0.2 of the ground and while moving down, so an item still
		// rising through that band is not bounced.
		if (height < 0.2f && m_Velocity.y < 0.0) {
			m_Pos.y = m_GroundHeight;
			m_Velocity.x *= m_ReflectRate.x;
			m_Velocity.y *= -m_ReflectRate.y;
			m_Velocity.z *= m_ReflectRate.z;

			switch (m_ItemType) {
				case appDropItemManager.ItemType.COIN_L:
				case appDropItemManager.ItemType.COIN_M:
				case appDropItemManager.ItemType.COIN_S:
					appSoundManager.instance.PlaySE ("getCoin");
					break;
			}
				
			//バウンドカウントがMAX値を超えた場合は状態を減衰に切り替え.
			++ m_BoundCount;
			// SetReflectParams can preset m_BoundCount, so with a max of 2 and a preset of 1 the
			// first bounce already ends this state.
			if (m_BoundCount >= m_BoundCountMax) {
			
				if(m_AutoCollect){
					ChangeTouched();
				}else{
					m_State = STATE.REFLECTED;
					m_FadeElapse = 0.0f;
				}
			}
		}
	}
	
	protected virtual void ReflectProc()	//反射状態. 徐々に透明になって消えていく
	{
		// With m_FadeTime at 0.5, alpha reaches 0.5 after 0.25 s and 0 at 0.5 s, when the item is
		// marked deleted.
		m_FadeElapse += sysTimerManager.DeltaTime;
		if (m_Sprite != null) {
			float clompedRateElapse = Mathf.Clamp01(m_FadeElapse/m_FadeTime);
			m_Sprite.alpha = 1.0f - clompedRateElapse;
		}
		
		//フェードアウト後削除.
		if (m_FadeElapse >= m_FadeTime) {
			m_IsDelete = true;
		}
	}
	
	protected virtual void TouchedProc()	//タップされた状態. 取得Lerp中
	{
		m_LerpElapse += (sysTimerManager.DeltaTime * m_LerpTimeRate);
		// The elapsed time is clamped to 0..1 so the curve never overshoots the end point on the
		// final frame.
		float clompedRateElapse = Mathf.Clamp01(m_LerpElapse/m_LerpTime);

		//Lerp
		Vector3 Pos2D = QuadraticCurveInterp(m_LerpStartPos2D, m_LerpEndPos2D, m_LerpCenterPos2D, clompedRateElapse);
		// The curve is computed in screen pixels; the depth passed is the camera's distance to the
		// z = 0 plane when the camera sits at negative z.
		Pos2D = Camera.main.ScreenToWorldPoint(
			new Vector3(Pos2D.x, Pos2D.y, -Camera.main.transform.position.z));
		m_Pos.x = Pos2D.x;
		m_Pos.y = Pos2D.y;

		//消滅チェック、到着
		if (m_LerpElapse >= m_LerpTime) {
			// The deleted flag makes Update return early from the next frame on, so OnArrived runs
			// once per item.
			m_IsDelete = true;
			OnArrived();
		}
	}


	//線形補間
	private Vector3 CalcLinerInterp(Vector3 start, Vector3 dest, float rate){
		return Vector3.Lerp(start, dest, rate);
	}

	//曲線補間
	private Vector3 QuadraticCurveInterp(Vector3 start, Vector3 dest, Vector3 center, float rate){
        // Quadratic Bezier with the center as control point: at rate 0.5 the result is 0.25·start
        // + 0.5·center + 0.25·dest.
        float sTime = 1f - rate;
        return start * (sTime * sTime) + (2f * rate * sTime * center) + dest * (rate * rate);
	}
	
	//ベジェ曲線補間
	private Vector3 BezierInterp(Vector3 start, Vector3 dest, Vector3 p1, Vector3 p2, float rate){
		return appProjectile.calcBezier(start, (Vector2)p1, p2, dest, rate);
	}
	
	

	/* モデルをスポーン */
	public void SetupModel(GameObject obj){
		if(obj != null){
			obj.transform.parent = m_CacheTrans;
			obj.transform.localPosition = Vector3.zero;
			
			
			
			// Alpha starts at 0 so the model stays hidden until Update first shows it.
			m_Sprite = this.GetComponentInChildren<UISprite>();
			m_Sprite.alpha = 0;
		}
	}
	
	//アイテム登録
	public void SetItemType(appDropItemManager.ItemType itemType, float value, long id, int rarity){
		m_ItemType = itemType;
		m_Value = value;
		m_Id = id;
		m_Rarity = rarity;

		m_LerpTimeRate = COIN_LERP_TIME_RATE;
	}

	/* スケール調整 */
	public void SetScale(float scale, bool isWithTween){
		
		UISprite adjustSprite = this.GetComponentInChildren<UISprite>();
		
		if(adjustSprite != null){
			Vector3 v = adjustSprite.transform.localScale;
			// Multiplies the current scale, so repeated calls compound; z is reset to 1.
			float x = v.x * scale;
			float y = v.y * scale;

				v.x = x;
				v.y = y;
				v.z = 1.0f;
			
			adjustSprite.transform.localScale = v;
			
			
			//シュッと跳ねる可変Tween
			if(isWithTween == true){
				TweenScale _Tween = this.GetComponentInChildren<TweenScale>();
				if(_Tween != null){
					// The tween squashes x from the scaled width to 0 while keeping y.
					_Tween.from.x = x;
					_Tween.from.y = y;
					_Tween.to.x = 0;
					_Tween.to.y = y;
				}
			}
		}
	}


	/* 跳ね返り系の数値を登録 */
	public void SetReflectParams (Vector3 rate, int count){
		m_ReflectRate = rate;
		// Sets the starting bounce count, not the maximum, so fewer bounces remain before the
		// state changes.
		m_BoundCount = count;
	}
	
	/* 重力のかかり具合を変更する */
	public void SetGravityRate (float gravityRate){
		m_GravityRate = gravityRate;
	}

	// Only call at spawn.
	public void Initialize(Vector3 startPos, Vector3 startVel, float groundHeight)
	{
		m_Pos = startPos;
		// The item starts 0.2 above the given point; this writes world position, while Update
		// later writes localPosition.
		m_Pos.y += 0.2f;
		m_CacheTrans.position = m_Pos;
		// The ±0.05 jitter makes items dropped together settle at slightly different heights.
		m_GroundHeight = groundHeight + UnityEngine.Random.Range(-0.05f, 0.05f);
		m_Velocity = startVel;
	}

	/* タップされるかどうか */
	public bool CheckTouch(Vector2 touchPos){
		
		// Items already flying to the target ignore touches; fading items can still be picked up.
		if (m_State == STATE.TOUCHED) {
			return false;
		}
		
		Vector2 m_Pos2D = new Vector2(m_Pos.x, m_Pos.y);
		float	sqrlen = (m_Pos2D - touchPos).sqrMagnitude;
		if (sqrlen <= m_TouchAllowDist*m_TouchAllowDist) {
			ChangeTouched();
			return true;
		}
		return false;
	}

	public void ChangeTouched(){
		m_State = STATE.TOUCHED;
		_StartLerpPos();
	}

	void _StartLerpPos(){
		
		// The start point is converted to screen space to match the screen-space end point used by
		// the curve.
		m_LerpStartPos2D = Camera.main.WorldToScreenPoint(m_Pos);

		//曲線
		if(!isCoin){
			m_LerpCenterPos2D = appDropItemManager.instance.CalcLerpCenter2D(m_LerpStartPos2D, m_LerpEndPos2D, 200f);
		}
	}
	
	/* ゴールへの到着処理 */
	protected virtual void OnArrived()
	{
		appGameParam.BattleInfo battleInfo = appCommon.instance.battleInfo;
		if (battleInfo == null) {
			return;
		}

		sysScene scene = sysSceneManager.HasInstance() ? sysSceneManager.instance.current : null;
		sysViewController viewController = scene != null ? scene.viewController : null;

		appGameMainView gameView = null;
		if (viewController != null) {
			// The multi-play view is held through the appGameMainView variable, so both modes
			// share the calls below.
			gameView = battleInfo.isMultiPlay ? viewController.GetView<appGameMultiView>() : viewController.GetView<appGameMainView>();
		}

		switch (m_ItemType) {
			/* コイン回収 */
			case appDropItemManager.ItemType.COIN_L:
			case appDropItemManager.ItemType.COIN_M:
			case appDropItemManager.ItemType.COIN_S:
				battleInfo.AddCoinDisp((int)m_Value);
				break;
			
			/* シャード回収 */
			case appDropItemManager.ItemType.CRYSTAL_SHARD_L:
			case appDropItemManager.ItemType.CRYSTAL_SHARD_M:
			case appDropItemManager.ItemType.CRYSTAL_SHARD_S:
				// A non-zero result is passed on as a crystal count to both the registered and the
				// displayed crystal totals.
				Int64 num = battleInfo.AddCrystalShardDisp((int)m_Value);

				//オーバーしたら
				if(num != 0){
					battleInfo.AddCrystalFromShardReg( (int)num );
					battleInfo.AddCrystalFromShardDisp( (int)num );
				}

				break;
			
			/* クリスタル回収 */
			case appDropItemManager.ItemType.CRYSTAL:
				battleInfo.AddCrystalDisp((int)m_Value);

				if(gameView != null) {
					gameView.AddCrystalNumOnDisp();
				}

				break;
				
			/* クリスタルダミー回収 */
			case appDropItemManager.ItemType.CRYSTAL_DUMMY:
				battleInfo.AddCrystalDummyDisp((int)m_Value);

				if(gameView != null) {
					gameView.AddCrystalNumOnDisp();
				}

				break;
				
			/* マテリアル回収 */
			case appDropItemManager.ItemType.MATERIAL:
				battleInfo.AddMaterialDisp((int)m_Value);
				// Rarityが5以上で演出追加
				if ( m_Rarity >= 5 && gameView != null ) {
					// マテリアルの追加演出の設定
					gameView.AddItemDirection(m_Id,appCommonParam.ItemType.EVOLUTION,(int)m_Value,"sKishingyoku");
				}
				break;
			}

		// Reached for every item type once battle info exists, including types no case handles.
		appSoundManager.instance.PlaySE("getCoin");
	}

	public static float GetRarityScale(int rarity)
	{
		// For example, rarity 0 gives 1, rarity 4 gives 1.2, and rarity 7 gives 1.5.
		if (rarity <= 3) {
			return RARITY_SCALE_LOWER_3;
		}
		else if (rarity <= 4) {
			return RARITY_SCALE_4;
		}
		return RARITY_SCALE_UPPER_5;
	}
}
