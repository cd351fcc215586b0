/*
 * Death action for treasure boxes. OnBegin destroys the box at once when it is hidden, sleeping or
 * barred from dropping. Otherwise it plays the dead animation and, for local objects, spawns the
 * "dead" effects. Drops happen in OnAnimation, that is, when the dead animation fires an event.
 * They follow the same sleep and drop rules, read from the creator element when the box has one.
 * Coins and shards go through a drop-item factory. Materials and crystals come out as drop items,
 * and characters and buildup items as dummy crystals. Other types are created through the item
 * controller. Each drop is registered in the battle info.
 */
using UnityEngine;

/**
 * 倒された.
 */
public class appGimmickTreasureBoxAction_Dead : appGimmickAction 
{
	/// <summary>
	/// True while waiting for the dead animation to finish before destroying the element.
	/// </summary>
	private bool m_Animate = false;

	// 排出
	private readonly Vector3 DROP_OFFSET = Vector3.up * 2f;

	// アイテム排出力
	private const float DROP_VELOSITY_X = 0.5f;

	/**
	 * コンストラクタ.
	 */
	public appGimmickTreasureBoxAction_Dead( appGimmick owner )
	: base( "dead", Type.DEAD, owner )
	{
	}

	/**
	 * 初期化処理.
	 */
	public override bool Initialize( sysActionController controller )
	{
		if( !base.Initialize( controller ) ){
			return false;
		}
		
		return true;
	}

	/**
	 * 終了処理.
	 */
	public override void Release()
	{
		base.Release();
	}

	/**
	 * 更新処理.
	 */
	public override void Update()
	{
		base.Update();

		if( m_Animate ) {
			// アニメ再生.
			if(m_Owner.IsAnimEnd()) {
				m_Owner.element.Destroy();
			}
		}
	}

	/**
	 * 指定の行動に変更できるかどうか.
	 */
	public override bool IsActionChangeTo(Type actionType)
	{
		if( actionType == Type.NUT ){
			return false;
		}
		return base.IsActionChangeTo(actionType);
	}
	
	public override bool IsActionChangeFrom(Type actionType)
	{
		return base.IsActionChangeFrom(actionType);
	}

	/// <summary>
	/// True for hidden or sleeping boxes, for a sleeping creator element, and for drop-disabled
	/// elements unless OPTION_DROPFIX is set, which overrides OPTION_DROPDISABLE.
	/// </summary>
	private bool IsDestroyImmidiate()
	{
		if( !m_Owner.isEnableDisp || m_Owner.elementBase.IsOption(appObjectElement.OPTION_SLEEP)){
			return true;
		}

		appObjectElement elemBase = m_Owner.elementBase;

		// The Unity object conversion to bool is true only when the owner is a treasure box that
		// hasn't been destroyed.
		if(m_Owner as appGimmickTreasureBox){
			//本体がなんか持ってるかも
			appGimmickTreasureBox treasBox = (appGimmickTreasureBox)m_Owner;
			if(treasBox.creatorElem != null){
				elemBase = treasBox.creatorElem;
			}
		}

		if( elemBase.IsOption(appObjectElement.OPTION_SLEEP)){
			return true;
		}
		
		// 固定で物を落とす
		if( !elemBase.IsOption(appObjectElement.OPTION_DROPFIX) ){
			// 落とし物禁止
			if( elemBase.IsOption(appObjectElement.OPTION_DROPDISABLE) ){
				return true;
			}
		}
		return false;
	}
	
	/**
	 * 行動開始.
	 */
	public override void OnBegin()
	{
		ResetTimer();

		m_Owner.SetGeoHitEnable(false, "geo_floor");
		
		// ここで消滅演出.
		
		if( IsDestroyImmidiate()){
			// 画面外はすぐに消す.
			m_Animate = false;
			// An immediate destroy plays no animation, so OnAnimation never runs and nothing
			// drops.
			m_Owner.element.Destroy();
		} else if( m_Owner.HasAnim(appGimmickAnim.DEAD) ) {
			// アニメする.
			m_Animate = true;
			m_Owner.PlayAnim(appGimmickAnim.DEAD, 1.0f);

		} else {
			// A box without a dead animation is also destroyed at once and therefore drops
			// nothing.
			m_Animate = false;

			// ギミックを削除する.
			m_Owner.element.Destroy();
		}
		
		m_Owner.UpdateGambitForce(appGambitCondition.Type.OBJECT_DEAD);
		
		// Dead effects are only spawned for local objects, but OBJECT_DEAD is raised either way.
		if(m_Owner.isLocalObject){
			appObjectData.EffectBase deadEffect = m_Owner.element.data.GetEffect("dead");
			if(deadEffect != null){
				string[] effectNames = deadEffect.GetEffectNames();
				if(effectNames != null){
					for(int i=0;i<effectNames.Length;i++){
						sysEffect eff = appEffectFactory.Create(effectNames[i], m_Owner.GetBodyCenter(0.2f) + m_Owner.GetDrawOffset());
						if (eff != null && eff.IsLoopFlag()) {
							// Looping effects stop after more than 1.0 of effect time, or once the
							// owner is gone or no longer in DEAD.
							eff.SetEventUpdate((sysEffect effect) => {
								if (effect.GetTime() > 1.0f) {
									effect.Stop();
									return;
								}
								if (m_Owner == null) {
									effect.Stop();
									return;
								}
								if(m_Owner.GetActionType() != (int)Type.DEAD){
									effect.Stop();
									return;
								}
							});
						}
					}
				}
			}
		}
	}
	
	/**
	 * 行動終了.
	 */
	public override void OnEnd()
	{
		base.OnEnd();
	}
	
	public override void OnAnimation(sysAnimationEvent.Action action)
	{
		base.OnAnimation(action);
		
		// Only the default-layer instance drops, so a box shown on several layers drops once.
		if (!m_Owner.IsDefaultLayer()) {
			// 本体生成は1回のみ.
			return;
		}
		
		if(!m_Owner.isEnableDisp || m_Owner.elementBase.IsOption(appObjectElement.OPTION_SLEEP)){
			//スリープ中はドロップ禁止
			return;
		}
		
		appObjectElement elemBase = m_Owner.elementBase;
		
		appGimmickTreasureBox treasBox = m_Owner as appGimmickTreasureBox;
		if(treasBox != null){
			//本体がなんか持ってるかも
			if(treasBox.creatorElem != null){
				elemBase = treasBox.creatorElem;
			}
		}
		
		if( elemBase.IsOption(appObjectElement.OPTION_SLEEP) ){
			// スリープ中は落とすアイテムがない.
			return;
		}
		
		if( !elemBase.IsOption(appObjectElement.OPTION_DROPFIX) ){
			// 落とし物禁止
			if( elemBase.IsOption(appObjectElement.OPTION_DROPDISABLE) ){
				return;
			}
		}

		// Owners that aren't treasure boxes have no drop list and return here, so treasBox is
		// non-null in the loop.
		appObjectData.DropBase.Item[] dropItems = treasBox != null ? treasBox.GetItemDropDatas() : null;
		if( dropItems == null ){
			// ドロップアイテムがない.
			return;
		}

		// Every drop is registered in the battle info, so nothing drops without it.
		appGameParam.BattleInfo btlInfo = appCommon.instance.battleInfo;
		if( btlInfo == null ){
			return;
		}

		for( int itemNo = 0; itemNo < dropItems.Length; itemNo++ ){
			appObjectData.DropBase.Item drop = dropItems[itemNo];

			Vector3 pos = treasBox.GetPos() + DROP_OFFSET;

			bool isSkip = false;

			appDropItemFactory fact = null;
			// Coins and crystal shards are handled by a factory and skip the rest of the loop.
			// Coins become a dummy crystal when the box forces it.
			switch( drop.type ){
			case appCommonParam.ItemType.COIN:
				if(treasBox != null && treasBox.IsForceDummyCrystal) {
					isSkip = DropDummyCrystal( drop, pos, btlInfo );
				} else {
					fact = appDropItemManager.instance.CreateFactory( drop.cnt, 0 );
					
					// Coin factories start 1 unit above the box instead of at DROP_OFFSET.
					pos = treasBox.GetPos() + Vector3.up * 1f;
					btlInfo.AddCoinReg( drop.cnt );
				}
				break;

			case appCommonParam.ItemType.CRYSTAL_SHARD:
				fact = appDropItemManager.instance.CreateFactory( 0, drop.cnt );
				btlInfo.AddCrystalShardReg( drop.cnt );
				break;
			}

			if( fact != null ){
				fact.Initialize( pos );
				fact.setAutoCollect = true;
				// SE.
				appSoundManager.instance.PlaySE( "reward3" );
				continue;
			}


			if( isSkip ){
				continue;
			}

			// The first item stays at the centre; later items are spread by their index across the
			// list length.
			if( itemNo != 0 ){
				// 1個以上は分散する.
				pos = CalcDropPos( pos, dropItems.Length, itemNo, 1.0f );
			}

			switch( drop.type ){
			case appCommonParam.ItemType.EVOLUTION:
				if(treasBox != null && treasBox.IsForceDummyCrystal) {
					isSkip = DropDummyCrystal(drop, pos, btlInfo);
				} else {
					isSkip = DropEvolutionItem(drop, pos, btlInfo);
				}
				break;
				
			case appCommonParam.ItemType.CHARA:
				// キャラなら専用クリスタルに置き換える.
				isSkip = DropDummyCrystal( drop, pos, btlInfo );
				break;
			case appCommonParam.ItemType.BUILDUP:
				// 交換素材なら専用クリスタルに置き換える.
				isSkip = DropDummyCrystal( drop, pos, btlInfo );
				break;
			case appCommonParam.ItemType.CRYSTAL:
				// クリスタルを落とす.
				isSkip = DropCrystal( drop, pos, btlInfo );
				break;
			}
			if( isSkip ){
				continue;
			}

			// Types not handled above reach here. They create drop.cnt items: the first at pos,
			// the rest offset by -3 to 3 across and 0 to 3 up.
			appItemController.instance.CreateItem(drop.id.ToString(), pos, Vector3.zero );

			int count = drop.cnt;
			for( int k = 1; k < count; k++ ){
				Vector3 offset = Vector3.right * Random.Range( -3.0f, 3.0f ) + Vector3.up * Random.Range( 0.0f, 3.0f );
				appItemController.instance.CreateItem(drop.id.ToString(), pos + offset, Vector3.zero );
			}

			// SE.
			appSoundManager.instance.PlaySE( "reward3" );
		}
	}

	/// <summary>
	/// 交換素材生成.
	/// </summary>
	private bool DropEvolutionItem( appObjectData.DropBase.Item drop, Vector3 pos, appGameParam.BattleInfo battleInfo ){
		
		// Returns false only for other types; for EVOLUTION it always returns true, even if no
		// item was created.
		if( drop.type != appCommonParam.ItemType.EVOLUTION ) {
			return false;
		}
		
		for( int i = 0; i < drop.cnt; i++ ) {
			// The param is looked up for each copy; when it is missing, every copy is skipped
			// without a drop.
			appItemParam.EvolutionData prm = appItemParam.GetEvolutionData( drop.id );
			if(prm == null){
				continue;
			}

			appDropItem itm = appDropItemManager.instance.CreateDropItem( appDropItemManager.ItemType.MATERIAL, 1.0f, drop.id, prm.GetRarity() );
			if( itm != null ) {
				
				Vector3 posm = m_Owner.GetPos();
				// Each copy is spread across drop.cnt positions around pos.
				Vector3 posc = CalcDropPos( pos, drop.cnt, i, 1.0f );
				Vector3 vel = Vector3.zero;
				
				vel.x = Random.Range( -DROP_VELOSITY_X, DROP_VELOSITY_X );
				// Vertical launch speed is half of the manager's maximum.
				vel.y = appDropItemManager.instance.Param.velYMax * 0.5f;
				
				itm.Initialize( posc, vel, posm.y );
				battleInfo.AddMaterialReg( 1 );
				itm.setAutoCollect = true;
				
				// 投擲中に不要になると選択できないからこの処理.
				UISprite sprite = itm.gameObject.GetComponentInChildren<UISprite>();
				if( sprite != null ){
					sprite.spriteName = prm.GetUiThumbnail();
				}
			}			
		}
		
		// SE.
		appSoundManager.instance.PlaySE( "reward3" );

		return true;
	}

	/// <summary>
	/// Always makes one dummy crystal, whatever drop.cnt is. Its rarity comes from the character,
	/// buildup or evolution data, and is 0 for coins, missing data or other types. It always
	/// returns true.
	/// </summary>
	private bool DropDummyCrystal( appObjectData.DropBase.Item drop, Vector3 pos, appGameParam.BattleInfo battleInfo )
	{
		int rarity = 0;
		switch( drop.type ){
		case appCommonParam.ItemType.CHARA:
		{
			appCharaParam.Data prm = appCharaParam.GetData( drop.id );
			rarity = (prm != null) ? prm.GetRarity() : 0;
			break;
		}
		case appCommonParam.ItemType.BUILDUP:
		{
			appItemParam.BuildupData prm = appItemParam.GetBuildupData( drop.id );
			rarity = (prm != null) ? prm.GetRarity() : 0;
			break;
		}
		case appCommonParam.ItemType.EVOLUTION:
		{
			
			appItemParam.EvolutionData prm = appItemParam.GetEvolutionData( drop.id );
			rarity = (prm != null) ? prm.GetRarity() : 0;
			break;
		}
		case appCommonParam.ItemType.COIN:
			// コインはなんも無いやつを置き換える.
			rarity = 0;
			break;
		}
		appDropItem itm = appDropItemManager.instance.CreateDropItem( appDropItemManager.ItemType.CRYSTAL_DUMMY, 1.0f, 0, rarity );
		if( itm != null ) {
			
			Vector3 posm = m_Owner.GetPos();
			Vector3 vel = Vector3.zero;
			vel.x = Random.Range( -DROP_VELOSITY_X, DROP_VELOSITY_X );
			vel.y = appDropItemManager.instance.Param.velYMax * 0.5f;
			itm.Initialize( pos, vel, posm.y );
			battleInfo.AddCrystalDummyReg( 1 );
			itm.setAutoCollect = true;
			
			// 投擲中に不要になると選択できないからこの処理.
			UISprite sprite = itm.gameObject.GetComponentInChildren<UISprite>();
			if( sprite != null ){
				sprite.spriteName = appUIUtil.GetCrystalSpriteName( rarity );
			}
		}
		
		// SE.
		appSoundManager.instance.PlaySE( "gachaCrstlAppear" );
		
		return true;
	}

	/// <summary>
	/// Creates drop.cnt crystals spread around pos, each registered once. It returns false only for
	/// non-CRYSTAL types.
	/// </summary>
	private bool DropCrystal( appObjectData.DropBase.Item drop, Vector3 pos, appGameParam.BattleInfo battleInfo )
	{
		if( drop.type != appCommonParam.ItemType.CRYSTAL ) {
			return false;
		}

		for( int i = 0; i < (int)drop.cnt; i++ ) {
			appDropItem itm = appDropItemManager.instance.CreateDropItem( appDropItemManager.ItemType.CRYSTAL, 1.0f, 0, 0 );
			if( itm != null ) {
				
				Vector3 posm = m_Owner.GetPos();
				Vector3 posc = CalcDropPos( pos, drop.cnt, i, 1.0f );
				Vector3 vel = Vector3.zero;
				
				vel.x = Random.Range( -DROP_VELOSITY_X, DROP_VELOSITY_X );
				vel.y = appDropItemManager.instance.Param.velYMax * 0.5f;
				
				itm.Initialize( posc, vel, posm.y );
				battleInfo.AddCrystalReg( 1 );
				itm.setAutoCollect = true;
			}			
		}
		
		// SE.
		appSoundManager.instance.PlaySE( "gachaCrstlAppear" );
		
		return true;
	}

	/// <summary>
	/// Spreads items evenly across, centred on centerPos, with random height. With max 3 and offset
	/// 1, off is 2, so x shifts by -1, 0 and +1, and y shifts by up to ±1.2.
	/// </summary>
	private Vector3 CalcDropPos( Vector3 centerPos, int max, int current, float offset )
	{
		Vector3 pos = centerPos;
		
		// 横 オフセット値で固定.
		float off = offset * (max-1);
		pos.x += current * offset - off * 0.5f;
		// 縦 ランダム.
		pos.y += Random.Range( -offset, offset ) * 1.2f;
		
		return pos;
	}
}
