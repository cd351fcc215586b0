//----------------------------------------------------------------
/*!
	@brief	直列アクションがNutに戻った時専用クラス
*/
public class appBossAction_SerialNut : appBossAction
{
	public appBossAction_SerialNut( appChara owner )
	: base( "serial_nut", appBossAction.Type.SERIAL_NUT, owner )
	{
	
	}

	//! 初期化
	public override bool Initialize(
		sysActionController controller
	)
	{
		if( !base.Initialize( controller ) ) {
			return( false );
		}

		return( true );
	}

	//! 解放
	public override void Release()
	{
		base.Release();
	}

	//! 更新
	public override void Update()
	{
		base.Update();
	}	
	
	/*!
		------------------------------------------------
		MSG_PROC_GAME
		------------------------------------------------
		@brief	姿勢変更(指定したタイプへは)できる？
		@param	[in]	actionType	変更先の姿勢タイプ
		　　　　[out]	none
		        [in,out]none
		@retval	false		変更できない
		@retval	true		変更できる
	*/
	public override bool IsActionChangeTo(
		appBossAction.Type actionType
	)
	{
		return( base.IsActionChangeTo( actionType ) );
	}
	
	/*!
		------------------------------------------------
		MSG_PROC_GAME
		------------------------------------------------
		@brief	姿勢変更(指定したタイプからは)できる？
		@param	[in]	actionType	変更元の姿勢タイプ
		　　　　[out]	none
		        [in,out]none
		@retval	false		変更できない
		@retval	true		変更できる
	*/
	public override bool IsActionChangeFrom(
		appBossAction.Type actionType
	)
	{
		return( base.IsActionChangeFrom( actionType ) );
	}
	
	public override void OnBegin()
	{
		base.OnBegin();
		
		// 直列のトランジション以外のケースを考慮し一応アニメーションがNUT専用アニメのままになっていないか確認する
		appBossAction_Attack.ToNutInfo attackWorkInfo = this.GetWork() as appBossAction_Attack.ToNutInfo;
		// After an attack returns to neutral as part of a serial chain, the animation is left
		// unchanged so that the chain's own transition is kept.
		if( attackWorkInfo != null && attackWorkInfo.isSerial ) {	// 攻撃アクションからNutに戻った時で、かつ直列ビヘイビアに指定されていた時
			return;
		}

		// 登場ループに復帰させるため、すでに出現済みならNUTアニメ的を、なければループアニメに設定
		if( this.bossActGrp.IsAppeared() ) {
			// The clip is restarted only if it differs, so an NUT clip already playing is not
			// reset.
			if( this.m_Owner.GetAnim() != appCharaAnim.NUT ) {
				this.m_Owner.PlayAnim( appCharaAnim.NUT, 1.0f );
			}
		}
        else {
			string anmName = appCharaAnim.NUT;
			if( this.m_Owner.HasAnim( "appear_loop" ) ) {
				anmName = "appear_loop";
			}
			
            this.m_Owner.PlayAnim( anmName, 1.0f );
		}

	}
	
	public override void OnEnd()
	{
		base.OnEnd();
				

	}
};
