/*
 * Shield enemy that floats in air mode with gravity ignored, flies to listed move targets on
 * ACTION gambits, and shows its shield breaking in two stages as its life drops. Each break
 * switches shader flags and plays the break animation; Update then returns to the air animation
 * once that animation finishes.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Objects/Enemy/appCharaEnemyShield")]
public class appCharaEnemyShield : appCharaEnemy
{
	//==============================
	// メンバ

	protected bool m_DamageSkin_1st;
	protected bool m_DamageSkin_2nd;
	protected bool m_ChangeSkinReaction;
	protected readonly string ANIM_SHIELD_BREAKE = "break";

	//==============================
	// プロパティ

	//==============================
	// 関数

	//--------------------
	// 初期化
	public override bool Initialize( appObjectElement element )
	{
		// The options are set before base.Initialize runs, so they are already on the element
		// during base setup.
		element.SetOption( appObjectElement.OPTION_DEFAULTAIRMODE );
		element.SetOption( appObjectElement.OPTION_IGNOREGRV );

		if( false == base.Initialize( element ) ){ return false; }

		return true;
	}

	protected override void Update()
	{
		if( false == isInitialized || isPaused ){ return; }
		base.Update();

		// m_ChangeSkinReaction is set by a break; when the break animation ends, the animation is
		// reset to the air pose and the flag is cleared.
		if( m_ChangeSkinReaction )
		{
			if( IsAnimEnd() )
			{
				animation.Reset();
				PlayAnim(appCharaAnim.JUMP_AIR);
				
				m_ChangeSkinReaction = false;
			}
		}
	}

	//--------------------
	// アクション生成
	protected override void SetupAction()
	{
		base.SetupAction();

		if( m_Action != null )
		{
			// Registers the air move action under MOVE_AIR so OnGambitEvent can request it with a
			// target index.
			m_Action.Add( appCharaAction.Type.MOVE_AIR,				new appCharaEnemyAction_MoveAir( this ) );
		}
	}

	public override void OnDamageLifeDown( appObject.DamageMessageRegister msgReg, float damage )
	{
		base.OnDamageLifeDown( msgReg, damage );
		
		// Thresholds on the life ratio: at or below 0.7 shows the first damage skin, at or below
		// 0.3 the second, each applied once. The 0.3 check comes first, so with max 100 a drop
		// straight to 25 shows only the second skin and leaves m_DamageSkin_1st false.
		float liferate = GetLife()/GetLifeMax();
		if( !m_DamageSkin_2nd && liferate <= 0.3f )
		{
			if( m_DamageSkin_1st )
			{
				SetShaderValue("_damage_switch01", false );
				SetShaderValue("_damageAlpha_switch01", false );
			}

			SetShaderValue("_damage_switch02", true );
			SetShaderValue("_damageAlpha_switch02", true );
			m_DamageSkin_2nd = true;

			PlayAnim( ANIM_SHIELD_BREAKE );
			m_ChangeSkinReaction = true;
		}
		else if( !m_DamageSkin_1st && liferate <= 0.7f )
		{
			SetShaderValue("_damage_switch01", true );
			SetShaderValue("_damageAlpha_switch01", true );
			m_DamageSkin_1st = true;

			PlayAnim( ANIM_SHIELD_BREAKE );
			m_ChangeSkinReaction = true;
		}
	}

	public override void OnGambitEvent( appGambitCommand.Type gambitType )
	{
		int	actIndex = -1;
		switch( gambitType )
		{
		case appGambitCommand.Type.ACTION_1:	actIndex = 0;	break;
		case appGambitCommand.Type.ACTION_2:	actIndex = 1;	break;
		case appGambitCommand.Type.ACTION_3:	actIndex = 2;	break;
		case appGambitCommand.Type.ACTION_4:	actIndex = 3;	break;
		case appGambitCommand.Type.ACTION_5:	actIndex = 4;	break;
		case appGambitCommand.Type.ACTION_6:	actIndex = 5;	break;
		case appGambitCommand.Type.ACTION_7:	actIndex = 6;	break;
		case appGambitCommand.Type.ACTION_8:	actIndex = 7;	break;
		case appGambitCommand.Type.ACTION_9:	actIndex = 8;	break;
		case appGambitCommand.Type.ACTION_10:	actIndex = 9;	break;
		case appGambitCommand.Type.ACTION_11:	actIndex = 10;	break;
		case appGambitCommand.Type.ACTION_12:	actIndex = 11;	break;
		case appGambitCommand.Type.ACTION_13:	actIndex = 12;	break;
		case appGambitCommand.Type.ACTION_14:	actIndex = 13;	break;
		case appGambitCommand.Type.ACTION_15:	actIndex = 14;	break;
		case appGambitCommand.Type.ACTION_16:	actIndex = 15;	break;
		case appGambitCommand.Type.ACTION_17:	actIndex = 16;	break;
		case appGambitCommand.Type.ACTION_18:	actIndex = 17;	break;
		case appGambitCommand.Type.ACTION_19:	actIndex = 18;	break;
		case appGambitCommand.Type.ACTION_20:	actIndex = 19;	break;
		case appGambitCommand.Type.ACTION_21:	actIndex = 20;	break;
		case appGambitCommand.Type.ACTION_22:	actIndex = 21;	break;
		case appGambitCommand.Type.ACTION_23:	actIndex = 22;	break;
		case appGambitCommand.Type.ACTION_24:	actIndex = 23;	break;
		case appGambitCommand.Type.ACTION_25:	actIndex = 24;	break;
		case appGambitCommand.Type.ACTION_26:	actIndex = 25;	break;
		case appGambitCommand.Type.ACTION_27:	actIndex = 26;	break;
		case appGambitCommand.Type.ACTION_28:	actIndex = 27;	break;
		case appGambitCommand.Type.ACTION_29:	actIndex = 28;	break;
		case appGambitCommand.Type.ACTION_30:	actIndex = 29;	break;
		}

		// ACTION_1 to ACTION_30 map to indexes 0 to 29. An index inside MoveTargetList stops the
		// AI and flies to that target, skipping base handling; otherwise base handles it, so
		// ACTION_3 with two targets becomes an attack with id action03.
		if( actIndex >= 0 && null != element.MoveTargetList && actIndex < element.MoveTargetList.Count )
		{
			SetAi( appCharaEnemy.Ai.NUT_STOP );
			RequestAction( appCharaAction.Type.MOVE_AIR, actIndex );
			return;
		}

		base.OnGambitEvent( gambitType );
	}
}
