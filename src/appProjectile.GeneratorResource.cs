/*
 * Builds and manages a projectile's child-projectile generation data and its visual resources.
 * Generator entries are cloned into m_TempGeneratorParams by SetupGenerator or written into slot 0
 * by SetGeneratorParam, and can then be patched by index. StartGenerate turns one entry into a
 * GeneratorController, and UpdateGenerate ticks each controller every frame until it reports
 * deletion. SetupResource creates model and effect objects from m_OrgParam, the update methods
 * drive them with direction, velocity, scale and the values accumulated by UpdateTween, and one of
 * the two release methods tears them down. Small nested classes keep hit counters and move a point
 * along randomized Hermite or Bezier paths toward a target.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using appInput;
using sbyte1 = System.SByte;
using sbyte2 = System.SByte;
using sbyte3 = System.SByte;

//! プロジェクタイル(ActからProjectileを呼ぶクラス.)
public partial class appProjectile : sysMonoBehaviour
{
	//!	プロジェクタイル情報を元に、生成情報を作成.
	public void SetupGenerator(appProjectileParam.Data.GeneratorParam[] geneParams)
	{

		// Null or empty input returns early and leaves any existing generator array as it was.
		if (geneParams == null || 0 == geneParams.Length) {
			return;
		}

		// The new array has the input's length and keeps its indices, so null or disabled input
		// entries become null slots and later index-based calls (StartGenerate,
		// OverwriteGeneratorParam) still line up with the source table.
		m_TempGeneratorParams = new appProjectileParam.Data.GeneratorParam[geneParams.Length];
		for (int i = 0, count = geneParams.Length; i < count; ++i) {
			appProjectileParam.Data.GeneratorParam curtb = geneParams[i];
			// Each enabled entry is built with the copy constructor, so later overwrites change
			// this projectile's entry rather than the entry in the source array.
			if (curtb != null && curtb.IsEnable()) {
				//親の弾にコピー
				m_TempGeneratorParams[i] = new appProjectileParam.Data.GeneratorParam(curtb);
			}
		}

	}

	//! 生成情報の上書き
	public void SetGeneratorParam(long projId, int num, appProjectileParam.Data.GeneratorParam.FireType fireType, float delay, float range, appObject.Type objType)
	{
		// Starts at 0..range; only TARGET_ENEMY reshapes it by object type. With range 90, GIMMICK
		// gives -45..45 and CHARA gives -90..0; any other object type or fire type keeps 0..90.
		float rangeMin = 0;
		float rangeMax = range;
		//NがGimmickだったら範囲を全方位に
		if( fireType == appProjectileParam.Data.GeneratorParam.FireType.TARGET_ENEMY ){
			if( objType == appObject.Type.GIMMICK ){
				rangeMin = range * -0.5f;
				rangeMax = range * 0.5f;
			}else
			if( objType == appObject.Type.CHARA ){
				rangeMin = range * -1.0f;
				rangeMax = range * 0.0f;
			}
		}
		SetGeneratorParam( projId, num, fireType, delay, rangeMin, rangeMax );
	}
	public void SetGeneratorParam(long projId, int num, appProjectileParam.Data.GeneratorParam.FireType fireType, float delay, float range)
	{
		// Unlike the overload above, TARGET_ENEMY always centers the range regardless of object
		// type: range 60 gives -30..30. Other fire types keep 0..range.
		float rangeMin = 0;
		float rangeMax = range;

		//NがGimmickだったら範囲を全方位に
		if( fireType == appProjectileParam.Data.GeneratorParam.FireType.TARGET_ENEMY ){
			rangeMin = range * -0.5f;
			rangeMax = range * 0.5f;
		}

		SetGeneratorParam( projId, num, fireType, delay, rangeMin, rangeMax );
	}
	public void SetGeneratorParam(long projId, int num, appProjectileParam.Data.GeneratorParam.FireType fireType, float delay, float rangeMin, float rangeMax)
	{
		// プロジェクタイルIDの確認.
		if (!appProjectileParam.CheckValidId(projId)) {
			return;
		}

		if (0 >= num) {
			return;
		}

		// Only slot 0 is written. This replaces the first entry of an array built by
		// SetupGenerator and leaves its other slots unchanged; a one-slot array is created when
		// none exists.
		if (null == m_TempGeneratorParams) {
			m_TempGeneratorParams = new appProjectileParam.Data.GeneratorParam[1];
		}

		appProjectileParam.Data.GeneratorParam curtb = new appProjectileParam.Data.GeneratorParam();
		curtb.projectileId = projId;
		curtb.fireNum = num;
		curtb.fireDelay = delay;
		curtb.fireType = fireType;
		// var1 and var2 hold the range minimum and maximum here. For CIRCLE entries,
		// SetGenerateCircleFireParam writes distance and rotation offset into the same two fields.
		curtb.var1 = rangeMin;
		curtb.var2 = rangeMax;
		m_TempGeneratorParams[0] = curtb;
	}

	//! 既存の情報を上書き
	public void OverwriteGeneratorParam(long projId, int num, int targetIndex)
	{
		if (null == m_TempGeneratorParams){
			return;
		}

		// Out-of-range indices, and null or disabled entries, are ignored without error.
		if (targetIndex < 0 || m_TempGeneratorParams.Length <= targetIndex) {
			return;
		}

		appProjectileParam.Data.GeneratorParam curtb = m_TempGeneratorParams[targetIndex];
		if( curtb != null && curtb.IsEnable() ) {
			// A non-positive ID or a negative count keeps the current value. A count of zero is
			// accepted here, although SetGeneratorParam rejects it.
			if (0 < projId) {
				curtb.projectileId = projId;
			}
			if ( 0 <= num) {
				curtb.fireNum = num;
			}
		}
	}

	//! 生成対象のプロジェクタイルIDを取得
	public long GetGeneratorProjectileId( int index )
	{
		// Returns -1 for a missing array, an out-of-range index or a null slot. IsEnable is not
		// checked, so a disabled but non-null entry still reports its ID.
		if (null == m_TempGeneratorParams){
			return -1;
		}

		if (index < 0 || m_TempGeneratorParams.Length <= index) {
			return -1;
		}

		appProjectileParam.Data.GeneratorParam curtb = m_TempGeneratorParams[index];
		if (null != curtb) { 
			return curtb.projectileId;
		}
		return -1;
	}

	//! 弾を対象の方角に生成させる時のずらす距離を渡す
	public void SetGenerateCircleFireParam(float dist, float rotOfs)
	{
		// Targets slot 0, the slot SetGeneratorParam writes.
		SetGenerateCircleFireParam(0, dist, rotOfs);
	}
	public void SetGenerateCircleFireParam(int index, float dist, float rotOfs)
	{
		if (null == m_TempGeneratorParams)
		{
			return;
		}

		if (index < 0 || m_TempGeneratorParams.Length <= index)
		{
			return;
		}

		appProjectileParam.Data.GeneratorParam curtb = m_TempGeneratorParams[index];
		// Only enabled CIRCLE entries change. dist must be positive and rotOfs zero or more;
		// otherwise that field keeps its value.
		if (curtb != null && curtb.IsEnable() && curtb.fireType == appProjectileParam.Data.GeneratorParam.FireType.CIRCLE)
		{
			if (0 < dist)
			{
				curtb.var1 = dist;
			}
			if (0 <= rotOfs)
			{
				curtb.var2 = rotOfs;
			}
		}
	}

	// 生成開始.
	protected virtual void StartGenerate(int generateIdx, bool isDeleteOthers, bool isImmediate)
	{
		// Clearing happens before the index is checked. With an invalid index the list therefore
		// ends up empty, and with a valid one only the controller started here remains.
		if( isDeleteOthers && 0 < m_GeneCtrls.Count )
		{
			m_GeneCtrls.Clear();
		}

		if(null != m_TempGeneratorParams && (0 <= generateIdx && generateIdx < m_TempGeneratorParams.Length))
		{
			appProjectileParam.Data.GeneratorParam curtb = m_TempGeneratorParams[generateIdx];
			if (curtb != null && curtb.IsEnable())
			{
				// The stored array entry itself is handed to the controller together with its
				// index and this projectile.
				GeneratorController genecont = new GeneratorController(generateIdx, m_TempGeneratorParams[generateIdx], this);
				if (null != genecont) {
					genecont.Start(isImmediate);

					// The weapon level becomes an ID offset: level 1 gives 0 and level 3 gives 2.
					// Level 1 is assumed when the owner has no player operation.
					if (IsGenerateIdFromWeaponLevel && null != m_OwnerElem){
						//武器レベルによって生成プロジェクタイルを変更するケース
						int wpLv = 1;
						appObject owner = m_OwnerElem.GetOwner();
						appTeamPlayer.Operation ope = owner.GetPlayerOperation();
						if (null != ope)
						{
							wpLv = ope.GetWeaponLv(owner.GetWeaponType());
						}
						genecont.ProjectileIDOffset = wpLv - 1;
					}

					m_GeneCtrls.Add(genecont);
					m_GeneratorUpdate = true;
				}
			}
		}
	}

	// 生成更新.
	protected virtual void UpdateGenerate()
	{
		// Removal shrinks the list, so num is stepped down alongside i below.
		int num = m_GeneCtrls.Count;
		if (0 >= num) {
			return;
		}

		// 生成処理.
		for( int i=0; i<num; ++i ){							
			m_GeneCtrls[i].Update(m_DeltaTime);
			if (m_GeneCtrls[i].isDelete) {
				// Stepping i and num back after a removal makes the next pass read the element
				// that shifted into slot i. With three controllers where the first is deleted, the
				// old second one is still updated in this frame instead of being skipped.
				m_GeneCtrls.Remove(m_GeneCtrls[i]);
				--i;
				--num;
			}
		}
	}

	// 生成のための情報のコピー.
	public void CopyForGenerate(appProjectile src, float damageRate)
	{
		if (null == src) {
			return;
		}

		// Damage type, attribute, margin, condition owner and owner-through flag come from the
		// source. The margin rate is scaled: a source rate of 1.2 with damageRate 0.5 gives 0.6.
		SetDamageType(src.m_DamageType);
		SetAttackAttribute(src.m_MainAttrType);
		SetDamageMarginRate(src.m_DamageMarginRate * damageRate);
		SetDamageMarginPow(src.m_DamageMarginPowUnit, src.m_DamageMarginPowGmk);
		SetConditionOwner(src.m_ConditionProcessorOwner);
		ThroughOwnerCheck = src.ThroughOwnerCheck;

		if (null != src.m_CacheDamageRecord) {
			// This projectile is added to the source's damage record and then set to use that same
			// record object, so parent and child share one record.
			src.m_CacheDamageRecord.projectiles.Add( this );

			SetDamageRecord(src.m_CacheDamageRecord);
		}

		// haveHorming is this projectile's own flag; the source's homing target is copied only
		// when it is set.
		if (haveHorming) {
			SetHomingTarget(src.m_HomingTarget);
		}

		// The floor mask is copied only when the source changed it; otherwise this projectile
		// keeps its own.
		if (src.m_IsChangedFloorMask) {
			SetFloorCheckMask(src.m_FloorCheckMasks);
		}
	}


	// アクションのセットアップ.
	protected void SetupResource()
	{
		// Both arrays are sized from resourceParam. Slots stay null for disabled entries and for
		// Texture resources, which create nothing.
		int num = m_OrgParam.resourceParam.Length;

		m_ResourceModel = new ModelInfo[ num ];
		m_ResourceEffect = new EffectData[ num ];

		for (int i = 0; i < m_OrgParam.resourceParam.Length; ++i) {
			appProjectileParam.Data.ResourceParam curtb = m_OrgParam.resourceParam[i];
			if (!curtb.IsEnable()) {
				continue;
			}

			if (curtb.resType == appProjectileParam.Data.ResourceType.Model) {
				m_ResourceModel[i] = new ModelInfo(i, curtb, ownTrans, m_MainAttrType, null);
			}else
			if (curtb.resType == appProjectileParam.Data.ResourceType.Texture) {
			}else
			if (curtb.resType == appProjectileParam.Data.ResourceType.OwnerModel) {
				// OwnerModel entries need an owner element; without one the slot stays null. The
				// prefab is loaded through the owner and instantiated as a new object.
				if (null != m_OwnerElem) {
					GameObject go = null;
					// When the name is empty, the owner's NonUnderbar loader is used. The current
					// action's first animation resource is also set to "dash" if blank, which
					// writes into m_OrgParam itself. After the ModelInfo is built, the instance is
					// turned -180 degrees about Y.
					if(curtb.resName == string.Empty){//resNameが空ならdashのものを作る
						go = UnityEngine.Object.Instantiate(m_OwnerElem.GetOwner().LoadRequestAddBandleNameNonUnderbar(curtb.resName)) as GameObject;
						if(m_OrgParam.action[m_NowAction].data.animation[0].resource == string.Empty ){
							m_OrgParam.action[m_NowAction].data.animation[0].resource = "dash";
						}
					}else{
						go = UnityEngine.Object.Instantiate(m_OwnerElem.GetOwner().LoadRequestAddBandleName(curtb.resName)) as GameObject;
					}
					if (go) {
						go.SetActive(true);
					}
					m_ResourceModel[i] = new ModelInfo(i, curtb, ownTrans, m_MainAttrType, go);
					if(curtb.resName == string.Empty){ go.transform.rotation = Quaternion.Euler(0,-180,0); }
				}
			}
		}

		// A transform-update delegate is chosen only when some model has an act. The scaling
		// variant is used when any model scales, the rotation-only one otherwise. When no model
		// has an act, the delegate is left as it was.
		if (IsContainResourceAct()) {
			if (IsScale()) {
				m_UpdateResourceTransform = UpdateResourceTransform;
			}else {
				m_UpdateResourceTransform = UpdateResourceTransformRotation;
			}
		}

		// エフェクト.
		for (int i = 0; i < m_OrgParam.effectParam.Length; ++i) {
			// Each effect is created hidden (activate false) and stays hidden until
			// ActivateResourceEffect runs.
			appProjectileParam.Data.Effect curtb = m_OrgParam.effectParam[i];
			if (!curtb.IsEnable()) {
				continue;
			}
			m_ResourceEffect[i] = new EffectData(CreateEffect(curtb));
			m_ResourceEffect[i].activate = false;
		}
	}

	// 弾にモデルを追加する
	public ModelInfo AddModel( GameObject obj, bool isSetupAnm ) {
		// The delegate choice from SetupResource is repeated, because the new model may be the
		// first one with an act or with scaling.
		ModelInfo model = new ModelInfo(obj, ownTrans, isSetupAnm, null);
		m_AddModels.Add(model);

		if (IsContainResourceAct()) {
			if (IsScale()) {
				m_UpdateResourceTransform = UpdateResourceTransform;
			} else {
				m_UpdateResourceTransform = UpdateResourceTransformRotation;
			}
		}

		return model;
	}

	// モデルを表示.
	private void ActivateResourceEffect()
	{
		if( null != m_ResourceEffect && 0 < m_ResourceEffect.Length ){
			for( int i = 0; i < m_ResourceEffect.Length; ++i ){
				if( null != m_ResourceEffect[i] ){
					// Display is refreshed before activation so the effect shows its current state
					// when it turns on.
					m_ResourceEffect[i].UpdateDisp();
					m_ResourceEffect[i].activate = true;
				}
			}
		}
	}


#region Effect

	private sysEffect CreateEffect(appProjectileParam.Data.Effect effect)
	{
		if (null != effect) {
			string effName = effect.effect;
			//属性アリエフェクトだったら属性に合わせたエフェクトを作る
			if (null != effect.attrEffect && 0 < effect.attrEffect.Length && 0 < (int)m_MainAttrType && (int)m_MainAttrType < 6) {
				string attrEffName = effect.attrEffect[(int)m_MainAttrType-1];
				if( !string.IsNullOrEmpty(attrEffName) ) {
					effName = attrEffName;
				}
			}
			return CreateEffect(effName, 0.0f, effect.attachType, effect.offset, effect.scale);
		}

		return null;
	}
	private sysEffect CreateEffect(string effName, float renderDepth, appProjectileParam.Data.EffectAttachType attachType, Vector3 offset, Vector3 scale)
	{
		// An empty name yields null, and every caller must handle a null effect.
		if (string.IsNullOrEmpty(effName)) {
			return null;
		}

		bool isAttachPos = false;
		bool isAttachRot = false;
		// ATTACH_POS_DIR and ATTACH_POS_REVERSEDIR attach position only, and ATTACH_POS_ROT
		// attaches both. REVERSEDIR and any unlisted type attach neither.
		switch (attachType) {
			case appProjectileParam.Data.EffectAttachType.ATTACH_POS:		isAttachPos = true;		break;
			case appProjectileParam.Data.EffectAttachType.ATTACH_ROT:		isAttachRot = true;		break;
			case appProjectileParam.Data.EffectAttachType.ATTACH_POS_ROT:	isAttachPos = true;  isAttachRot = true;	break;
			case appProjectileParam.Data.EffectAttachType.ATTACH_POS_DIR:	isAttachPos = true;		break;
			case appProjectileParam.Data.EffectAttachType.ATTACH_POS_REVERSEDIR:	isAttachPos = true;		break;
		}

		sysEffect effect = null;
		if (attachType == appProjectileParam.Data.EffectAttachType.REVERSEDIR) {
			effect = appEffectFactory.Create(effName, ownTrans, isAttachPos, isAttachRot);
			// This branch mirrors for any negative x, like ATTACH_POS_REVERSEDIR below.
			if(null != effect && m_Direction.x < 0.0f){
				effect.MulSclX(-1.0f);
				effect.SetShaderScl(true);
			}
		}else
		if (attachType == appProjectileParam.Data.EffectAttachType.ATTACH_POS_REVERSEDIR) {
			// This type and ATTACH_POS_DIR create the effect at the current position, then attach
			// it to m_SrcTrans when set, or to this projectile's transform otherwise.
			effect = appEffectFactory.Create(effName, GetPos());
			if( null != effect ) {
				Transform baseTr = m_SrcTrans != null ? m_SrcTrans : ownTrans;
				effect.Attach(baseTr, isAttachPos, isAttachRot);
				if(m_Direction.x < 0.0f){
					effect.MulSclX(-1.0f);
					effect.SetShaderScl(true);
				}
			}
		}else
		if (attachType == appProjectileParam.Data.EffectAttachType.ATTACH_POS_DIR) {
			// The factory also receives m_Direction here, but no mirroring is applied.
			effect = appEffectFactory.Create(effName, GetPos(), m_Direction);
			if( null != effect ) {
				Transform baseTr = m_SrcTrans != null ? m_SrcTrans : ownTrans;
				effect.Attach(baseTr, isAttachPos, isAttachRot);
			}
		}else {
			effect = appEffectFactory.Create(effName, ownTrans, isAttachPos, isAttachRot);
		}

		if( null != effect )
		{
			// Every created effect gets this shared setup: position, scale with shader scaling,
			// offset and layer.
			effect.SetPos(GetPos());

			if( isLeftDirc ) {
				// offset is a struct parameter, so the flip does not touch the caller's vector.
				// Facing left, (1, 0.5, 0) becomes (-1, 0.5, 0).
				offset.x = -offset.x;
			}
			effect.SetScl(scale);
			effect.SetShaderScl( true );
			effect.SetOffset(offset);

			// Effects of an owner outside the default layer have their local layer turned off.
			if (null != m_OwnerElem && !m_OwnerElem.IsDefaultLayer()) {
				effect.SetLocalLayer(false);
			}
		}

		return effect;
	}


	/// <summary>
	/// Effects added here use unit scale and live in m_AddEffects, which is updated and released
	/// separately from m_ResourceEffect.
	/// </summary>
	public void AddEffect(string effName, float renderDepth, appProjectileParam.Data.EffectAttachType attachType, Vector3 offset)
	{
		if (!string.IsNullOrEmpty(effName)) {
			sysEffect effect = CreateEffect(effName, renderDepth, attachType, offset, Vector3.one);
				m_AddEffects.Add( new EffectData(effect));
		}
	}

	private void AddEffect(appProjectileParam.Data.Effect effect)
	{
		if (null != effect) {
			string effName = effect.effect;
			//属性アリエフェクトだったら属性に合わせたエフェクトを作る
			if (null != effect.attrEffect && 0 < effect.attrEffect.Length && 0 < (int)m_MainAttrType && (int)m_MainAttrType < 6) {
				string attrEffName = effect.attrEffect[(int)m_MainAttrType-1];
				if( !string.IsNullOrEmpty(attrEffName) ) {
					effName = attrEffName;
				}
			}
			AddEffect(effName, 0.0f, effect.attachType, effect.offset);
		}
	}

	/// <summary>
	/// The arrays are nulled, while the lists are cleared but kept. The update methods then skip
	/// the null arrays until SetupResource rebuilds them.
	/// </summary>
	protected void ReleaseResource()
	{
		// エフェクトの解放.
		if(null != m_ResourceEffect && 0 < m_ResourceEffect.Length ){
			for( int i=0, max=m_ResourceEffect.Length; i<max; ++i ){
				if( null != m_ResourceEffect[i] ){
					m_ResourceEffect[i].Release();
					m_ResourceEffect[i] = null;
				}
			}
			m_ResourceEffect = null;
		}

		// 追加エフェクトの解放.
		if (null != m_AddEffects && 0 < m_AddEffects.Count) {
			for( int i=0, max = m_AddEffects.Count; i<max; ++i ){
				if( null != m_AddEffects[i] ){
					// Added effects are released with (false, true), while registered effects use
					// the parameterless Release.
					m_AddEffects[i].Release(false, true);
				}
			}
			m_AddEffects.Clear();
		}

		// モデルの解放.
		if(null != m_ResourceModel && 0 < m_ResourceModel.Length ){
			for( int i=0, max=m_ResourceModel.Length; i<max; ++i ){
				if( null != m_ResourceModel[i] ){
					m_ResourceModel[i].Release();
					m_ResourceModel[i] = null;
				}
			}
			m_ResourceModel = null;
		}

		// 追加モデルの解放.
		if (null != m_AddModels && 0 < m_AddModels.Count) {
			for( int i=0, max = m_AddModels.Count; i<max; ++i ){
				if( null != m_AddModels[i] ){
					m_AddModels[i].Release();
				}
			}
			m_AddModels.Clear();
		}
	}

	/// <summary>
	/// Performs the same teardown as ReleaseResource, except that effects are stopped through
	/// DrawDisableStop instead of Release.
	/// </summary>
	protected void ReleaseResourceDrawDisable()
	{
		// エフェクトの解放.
		if( null != m_ResourceEffect && 0 < m_ResourceEffect.Length )
		{
			for( int i=0, max=m_ResourceEffect.Length; i<max; ++i ){
				if( null != m_ResourceEffect[i] ){
					// エフェクト製作者予定では、DrawEnable退出時にエフェクトを即止めるオプションがあるので、
					// リクエストにしたがってこうしている
					m_ResourceEffect[i].DrawDisableStop(false);
					m_ResourceEffect[i] = null;
				}
			}
			m_ResourceEffect = null;
		}
		// 追加エフェクトの解放.
		if( null != m_AddEffects && 0 < m_AddEffects.Count )
		{
			for( int i=0, max = m_AddEffects.Count; i<max; ++i ){
				if( null != m_AddEffects[i] ){
					m_AddEffects[i].DrawDisableStop(true);
				}
			}
			m_AddEffects.Clear();
		}

		// モデルの解放.
		if(null != m_ResourceModel && 0 < m_ResourceModel.Length ){
			for( int i=0, max=m_ResourceModel.Length; i<max; ++i ){
				if( null != m_ResourceModel[i] ){
					m_ResourceModel[i].Release();
					m_ResourceModel[i] = null;
				}
			}
			m_ResourceModel = null;
		}

		// 追加モデルの解放.
		if (null != m_AddModels && 0 < m_AddModels.Count) {
			for( int i=0, max = m_AddModels.Count; i<max; ++i ){
				if( null != m_AddModels[i] ){
					m_AddModels[i].Release();
				}
			}
			m_AddModels.Clear();
		}
	}

	protected void UpdateModel()
	{
		// Facing is read once so that every model in this frame uses the same direction.
		bool isLeftDir = isLeftDirc;
		// 登録済みのモデルの更新.
		if (null != m_ResourceModel && 0 < m_ResourceModel.Length) {
			for (int i = 0, max = m_ResourceModel.Length; i < max; ++i) {
				if (m_ResourceModel[i] != null) {
					m_ResourceModel[i].Update(isLeftDir, m_Velocity, m_FinalScale, m_DeltaTime);
				}
			}
		}
			
		// 追加モデルの更新.
		for (int j = 0, max = m_AddModels.Count; j < max; ++j) {
			// Added models are updated with the same facing, velocity, final scale and delta time
			// as the registered ones.
			m_AddModels[j].Update(isLeftDir, m_Velocity, m_FinalScale, m_DeltaTime);
		}
	}

	/// <summary>
	/// Pushes the scale, rotation and color accumulated by the latest UpdateTween into every
	/// effect. The tween position is not passed to the effects here.
	/// </summary>
	protected void UpdateEffect()
	{
		// 登録済みのエフェクトの更新.
		if( null != m_ResourceEffect && 0 < m_ResourceEffect.Length ){
			for( int i=0, max=m_ResourceEffect.Length; i<max; ++i ){
				if( null != m_ResourceEffect[i] ){
					m_ResourceEffect[i].ApplyTween(
											m_TweenScale,
											m_TweenRotation,
											m_TweenColor
										);
				}
			}
		}
		// 追加エフェクトの更新.
		if( null != m_AddEffects && 0 < m_AddEffects.Count ){
			for( int i=0, max = m_AddEffects.Count; i<max; ++i ){
				if( null != m_AddEffects[i] ){
					m_AddEffects[i].ApplyTween(
											m_TweenScale,
											m_TweenRotation,
											m_TweenColor
										);
				}
			}
		}

	}

	/// <summary>
	/// Returns true as soon as any registered or added model has an act. The added models are
	/// scanned from last to first.
	/// </summary>
	private bool IsContainResourceAct()
	{
		if (null != m_ResourceModel && 0 < m_ResourceModel.Length) {
			for (int i = 0, max = m_ResourceModel.Length; i < max; ++i) {
				if (null != m_ResourceModel[i] && m_ResourceModel[i].IsContainAct()) {
					return true;
				}
			}
		}

		for (int i = m_AddModels.Count; i-->0; ) {
			if (m_AddModels[i].IsContainAct()) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Uses the same scan as IsContainResourceAct, but checks for scaling. SetupResource and
	/// AddModel use the result to choose the transform-update delegate.
	/// </summary>
	private bool IsScale()
	{
		if (null != m_ResourceModel && 0 < m_ResourceModel.Length) {
			for (int i = 0, max = m_ResourceModel.Length; i < max; ++i) {
				if (null != m_ResourceModel[i] && m_ResourceModel[i].IsScale()) {
					return true;
				}
			}
		}

		for (int i = m_AddModels.Count; i-->0; ) {
			if (m_AddModels[i].IsScale()) {
				return true;
			}
		}

		return false;
	}

	public void SetRorateSpeed( int idx, float rotSpd, float baseSpd ) {
		if (null != m_ResourceModel && 0 < m_ResourceModel.Length) {
			// An index outside the array is ignored.
			if (0 <= idx && idx < m_ResourceModel.Length) {
				m_ResourceModel[idx].SetRotateSpeed(rotSpd, baseSpd);
			}
		}
	}
#endregion

#region Tween
	protected void InitializeTween(appProjectileParam.Data.ActionParamData.TweenParam[] tweenParam)
	{
		// The list is rebuilt from scratch, and entries of type None are skipped.
		m_TweenList.Clear();

		foreach(var param in tweenParam)
		{
			if(param.m_Type == appProjectileParam.Data.ActionParamData.TweenDataType.None) continue;

			TweenFloat tween = new TweenFloat();
			if(tween != null)
			{
				tween.Initialize(param.m_Type,
								 param.m_From,
								 param.m_To,
								 param.m_PlayStyle,
								 param.m_Duration,
								 param.m_StartDelay,
								 param.m_IgnoreTimeScale,
								 param.m_Curve
								 );
				m_TweenList.Add(tween);
			}
		}
	}

	protected void UpdateTween(float deltaTime, float timeScale)
	{
		// With no tweens, the accumulated values keep whatever they last held, and m_PosUpdate is
		// left as it was.
		if(m_TweenList.Count == 0) return;

		// Tweenを使った場合は座標指定を有効にする
		m_PosUpdate = true;

		// The accumulators are reset every frame. Position and rotation add from zero, and scale
		// multiplies from one. Color adds onto Color.black, which is (0,0,0,1), so alpha starts at
		// 1: a ColorA tween at -0.5 yields alpha 0.5.
		m_TweenPosition = Vector3.zero;
		m_TweenRotation = Vector3.zero;
		m_TweenScale = Vector3.one;
		m_TweenColor = Color.black;

		foreach(var tween in m_TweenList)
		{
			tween.Update(deltaTime, timeScale);

			switch(tween.DataType)
			{
			case appProjectileParam.Data.ActionParamData.TweenDataType.PositionX:
				m_TweenPosition.x += tween.GetParam();
				break;
			case appProjectileParam.Data.ActionParamData.TweenDataType.PositionY:
				m_TweenPosition.y += tween.GetParam();
				break;
			case appProjectileParam.Data.ActionParamData.TweenDataType.PositionZ:
				m_TweenPosition.z += tween.GetParam();
				break;
			case appProjectileParam.Data.ActionParamData.TweenDataType.RotationX:
				m_TweenRotation.x += tween.GetParam();
				break;
			case appProjectileParam.Data.ActionParamData.TweenDataType.RotationY:
				m_TweenRotation.y += tween.GetParam();
				break;
			case appProjectileParam.Data.ActionParamData.TweenDataType.RotationZ:
				m_TweenRotation.z += tween.GetParam();
				break;
			case appProjectileParam.Data.ActionParamData.TweenDataType.ScaleX:
				// Scale tweens multiply, so two ScaleX tweens at 2 and 0.5 together give 1.
				m_TweenScale.x *= tween.GetParam();
				break;
			case appProjectileParam.Data.ActionParamData.TweenDataType.ScaleY:
				m_TweenScale.y *= tween.GetParam();
				break;
			case appProjectileParam.Data.ActionParamData.TweenDataType.ScaleZ:
				m_TweenScale.z *= tween.GetParam();
				break;
			case appProjectileParam.Data.ActionParamData.TweenDataType.ScaleXYZ:
				// ScaleXYZ applies the same value to all three axes.
				m_TweenScale.x *= tween.GetParam();
				m_TweenScale.y *= tween.GetParam();
				m_TweenScale.z *= tween.GetParam();
				break;
			case appProjectileParam.Data.ActionParamData.TweenDataType.ColorA:
				m_TweenColor.a += tween.GetParam();
				break;
			case appProjectileParam.Data.ActionParamData.TweenDataType.ColorR:
				m_TweenColor.r += tween.GetParam();
				break;
			case appProjectileParam.Data.ActionParamData.TweenDataType.ColorG:
				m_TweenColor.g += tween.GetParam();
				break;
			case appProjectileParam.Data.ActionParamData.TweenDataType.ColorB:
				m_TweenColor.b += tween.GetParam();
				break;
			case appProjectileParam.Data.ActionParamData.TweenDataType.ColorRGB:
				m_TweenColor.r += tween.GetParam();
				m_TweenColor.g += tween.GetParam();
				m_TweenColor.b += tween.GetParam();
				break;
			}
		}
	}
#endregion

	// ダメージ確認用.
	protected class HitCountInfo {
		public int key;				// キー情報
		public int hitCount;		// ヒットした数
		public float hitElapse;		// ヒットしてからの経過時間

		/// <summary>
		/// A new record already counts one hit, whereas Clear resets the count to zero.
		/// </summary>
		public HitCountInfo() {
			Clear();
			hitCount = 1;
		}

		public void AddHitCount() {
			// Resetting the elapsed time makes the interval count from the latest hit.
			hitElapse = 0.0f;
			hitCount++;
		}

		public void UpdateElapse(float elapse) {
			hitElapse += elapse;
		}

		public void Clear() {
			hitCount = 0;
			hitElapse = 0.0f;
		}

		public bool Check(int maxHitCount, float interval) {
			// With max 3 and interval 0.5: at two hits, 0.3 seconds elapsed gives false and 0.6
			// gives true; at three hits the result is always false. An interval of zero or less
			// skips the time check.
			if (maxHitCount <= hitCount) {
				return false;
			}

			if (0.0f < interval) {
				return hitElapse >= interval;
			}
			return true;
		}
	}


	// エルミート補間で移動計算をしてみる.
	private class HermiteParam
	{
		private Vector3 m_Pos;		// 現在の位置.
		private Vector3 m_Move;		// 移動量.

		private Vector3 m_PosStart;		// 始点.
		private Vector3 m_PosTarget;	// ターゲットの位置.

		/// <summary>
		/// Start and end tangents, re-randomized on each Initialize.
		/// </summary>
		private Vector2 m_NormalS;
		private Vector2 m_NormalE;

		private float m_Speed;
		private float m_LearpTime;
		private float m_Learp;

		private bool m_End;

		// コンストラクタ.

		public HermiteParam() {
		}

		public bool IsEnd() {
			return m_End;
		}
		public Vector3 GetPos() {
			return m_Pos;
		}
		public Vector3 GetMove() {
			return m_Move;
		}

		public void Initialize(
			Vector3 pos,
			float speed,
			Vector3 target,
			float hermiteScaleMin,
			float hermiteScaleMax,
			float nxsmin, float nxsmax,
			float nysmin, float nysmax
		) {
			m_End = false;
			m_Pos = pos;
			m_PosStart = pos;
			m_PosTarget = target;
			m_Speed = speed;
			m_Learp = 0.0f;

			// Each tangent direction is drawn from the given x and y ranges, normalized, then
			// given a random length between hermiteScaleMin and hermiteScaleMax.
			m_NormalS = new Vector2(UnityEngine.Random.Range(nxsmin, nxsmax), UnityEngine.Random.Range(nysmin, nysmax));
			m_NormalS.Normalize();
			m_NormalS *= (float)UnityEngine.Random.Range(hermiteScaleMin, hermiteScaleMax);
			m_NormalE = new Vector2(UnityEngine.Random.Range(nxsmin, nxsmax), UnityEngine.Random.Range(nysmin, nysmax));
			m_NormalE.Normalize();
			m_NormalE *= (float)UnityEngine.Random.Range(hermiteScaleMin, hermiteScaleMax);

			// Duration is distance divided by speed, with a floor of 1: distance 20 at speed 5
			// gives 4, and distance 3 gives 0.6, raised to 1.
			m_LearpTime = Vector3.Distance(m_PosStart, m_PosTarget) / m_Speed;
			if (m_LearpTime < 1.0f) {
				m_LearpTime = 1.0f;
			}
		}

		public void Update(float dt) {
			if (m_End) {
				return;
			}

			// 補間値を更新.
			m_Learp += dt;
			//移動が終わっていたら終了.
			if( m_Learp >= m_LearpTime * 0.95f)
			{
				// Once 95% of the duration has passed, the parameter snaps to the full duration.
				// That step lands on the target and ends, skipping the last 5%.
				m_Learp = m_LearpTime;
				m_End = true;
			}

			// The step displacement is the difference from the previous position and is read
			// through GetMove.
			Vector3 pos = calcHermite(m_PosStart, m_NormalS, m_PosTarget, m_NormalE, m_Learp / m_LearpTime);
			//移動量を計算 
			m_Move = pos - m_Pos;
			m_Pos = pos;
		}
	}

	private class BezierParam
	{
		private Vector3 m_Pos;		// 現在の位置.
		private Vector3 m_Move;		// 移動量.

		private Vector3 m_PosStart;		// 始点.
		private Vector3 m_PosTarget;	// ターゲットの位置.

		/// <summary>
		/// Bezier control points. Assigning them from the Vector3 sums keeps only x and y.
		/// </summary>
		private Vector2 m_Point1;
		private Vector2 m_Point2;

		private float m_Speed;
		private float m_LearpTime;
		private float m_Learp;

		private bool m_End;

		// コンストラクタ.

		public BezierParam() {
		}

		public bool IsEnd() {
			return m_End;
		}

		public Vector3 GetPos() {
			return m_Pos;
		}

		public Vector3 GetMove() {
			return m_Move;
		}

		public void Initialize(
			Vector3 pos,
			float speed,
			Vector3 target,
			float pointRate1Min,
			float pointRate1Max,
			float pointRate2Min,
			float pointRate2Max,
			float randomRate1Min,
			float randomRate1Max,
			float randomRate2Min,
			float randomRate2Max
		) {
			m_End = false;
			m_Pos = pos;
			m_PosStart = pos;
			m_PosTarget = target;
			m_Speed = speed;
			m_Learp = 0.0f;

			Vector3 delta = m_PosTarget - m_PosStart;
			// Each control point sits a random fraction along the start-to-target line, plus a
			// random vertical offset. Start (0,0,0), target (10,0,0), rate 0.25 and offset 2 give
			// (2.5, 2).
			m_Point1 = m_PosStart + delta * UnityEngine.Random.Range(pointRate1Min, pointRate1Max) + new Vector3(0, UnityEngine.Random.Range(randomRate1Min, randomRate1Max));
			m_Point2 = m_PosStart + delta * UnityEngine.Random.Range(pointRate2Min, pointRate2Max) + new Vector3(0, UnityEngine.Random.Range(randomRate2Min, randomRate2Max));

			// Uses the same duration rule as HermiteParam: distance over speed, at least 1.
			m_LearpTime = Vector3.Distance(m_PosStart, m_PosTarget) / m_Speed;
			if (m_LearpTime < 1.0f) {
				m_LearpTime = 1.0f;
			}
		}

		public void Update(float dt) {
			if (m_End) {
				return;
			}

			// 補間値を更新.
			m_Learp += dt;
			//当たるぎりぎりにつじつまあわせ
			if( m_Learp >= m_LearpTime - dt)
			{
				// The end is flagged once elapsed time is within one dt of the duration. With
				// duration 2 and dt 0.25, elapsed 1.75 ends the path at t = 0.875, short of the
				// target.
				m_End = true;
			}
			//移動が終わっていたら終了.
			if( m_Learp >= m_LearpTime)
			{
				// Elapsed time is clamped so that t never exceeds 1.
				m_Learp = m_LearpTime;
			}

			Vector3 pos = calcBezier(m_PosStart, m_Point1, m_Point2, m_PosTarget, m_Learp / m_LearpTime);
			//移動量を計算 
			m_Move = pos - m_Pos;
			m_Pos = pos;
		}
	}

	private partial class AutoSearchParam
	{
		private const float HermiteScale = 15.0f;

		private float m_StateCount;
		private STATE m_State;
		private appTeam m_Team;
		private appStageSetting.AreaInfo m_AreaInfo;
		private Vector3 m_Pos;		// 現在の位置.
		private Vector3 m_Move;		// 移動量.

		private Vector3 m_PosStart;		// 始点.
		private Vector3 m_PosTarget;	// ターゲットの位置.

		private Vector2 m_NormalS;
		private Vector2 m_NormalE;

		private float m_Speed;
		private float m_LearpTime;
		private float m_Learp;

		private int m_SearchCount;

		private bool m_End;

		private int m_Index = -1;

		private appObjectElement m_TargetElement;
		private Vector3 m_Target;
		private appObjectElement m_Owner;
		private bool m_OnFire;

		public float m_Value02;
		public float m_Value03;
		public float m_Value04;
		public float m_Value05;
		public float m_Value06;
		public float m_Value07;
		public float m_Value08;

		// プロパティ.
		public bool LookTarget{	get;	set;	}

		//static変数
		static float m_LastPlayTime = 0;//この弾が最後に鳴らした時間、選択した時間
		//static変数リセット
		public static void ResetStatic()
		{
			// m_LastPlayTime is static and shared by every instance, so this reset affects all of
			// them.
			m_LastPlayTime = 0.0f;
		}

		// コンストラクタ.
		public AutoSearchParam() {
		}

		public bool IsOnFire() {
			// The fire flag is one-shot: it reports true once, then clears.
			if (m_OnFire) {
				m_OnFire = false;
				return true;
			}
			return false;
		}

		public Vector3 GetTarget() {
			return m_Target;
		}

		public void SetIndex(int index) {
			m_Index = index;
		}

		public bool IsEnd() {
			return m_End;
		}

		public Vector3 GetPos() {
			return m_Pos;
		}

		public Vector3 GetMove() {
			return m_Move;
		}

		public void Initialize(
			appTeam team,
			appObjectElement owner,
			Vector3 pos,
			float speed,
			int searchCount
		) {
			m_StateCount = 0.0f;
			m_Owner = owner;
			m_Pos = pos;
			m_PosStart = pos;
			// The target starts at the current position, and the area comes from the team's stage
			// setting at the time of initialization.
			m_PosTarget = pos;
			m_Team = team;
			m_AreaInfo = m_Team.stageSetting.GetCurrentArea();
			m_Speed = speed;
			m_SearchCount = searchCount;
			// SinTime gets a random phase between 0 and 2π.
			this.SinTime = UnityEngine.Random.Range(0.0f, 6.28318548f);
		}

		public void SetValue(appProjectileParam.Data.ActionParam action) {
			// Copies action values val02 to val08 into the public fields, which other methods
			// read, such as IsDirectionHalf with m_Value05.
			m_Value02 = action.val02;
			m_Value03 = action.val03;
			m_Value04 = action.val04;
			m_Value05 = action.val05;
			m_Value06 = action.val06;
			m_Value07 = action.val07;
			m_Value08 = action.val08;
		}

		public bool IsDirectionHalf() {
			if( 1.0f > m_Value05 ){ return true; }	//1未満の場合（ほぼこの条件下）はtrue
			return false;
		}


	}
}
