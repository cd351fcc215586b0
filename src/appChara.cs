/*
 * Adds the character layer over appObject. It registers the shared set of actions and starts in
 * the neutral one. It loads the model bundle under prefabs/chara in the load state and
 * instantiates the model during setup. Death, revival and attack requests are mapped onto those
 * actions. It also keeps per-character input timing, a jump counter that resets on landing, a jump
 * combo counter and a dash attack flag. Jump combo, dash attack and guard buff come from the
 * character's own abilities or, for allies, from its team.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// キャラクタ共通処理
///   プレイヤー、敵、ボス、召喚キャラの基底。appObject の上に
///   操作入力の経過時間、ジャンプ、ダッシュ攻撃などの状態を持ちます
/// </summary>
[AddComponentMenu("Scripts/Objects/Chara/appChara")]
public class appChara : appObject
{
	/// <summary>
	/// キャラクタ種別
	/// </summary>
	public enum CharaType
	{
		HERO = 0,
		KOBUN = 1,
		BOSS = 2,
		SUMMON = 3,
	}

	/// <summary>
	/// キャラクタ行動の種別名（appChara.Action.Type.NEUTRAL は待機 = appCharaAction.Type.NUT）
	/// </summary>
	public static class Action
	{
		public enum Type
		{
			NEUTRAL = (int)appCharaAction.Type.NUT,
		}
	}

	/// <summary>
	/// ジャンプコンボの上限
	/// </summary>
	public static int JUMP_COMBO_MAX = 3;

	/// <summary>
	/// ジャンプ回数の上限（二段ジャンプ）
	/// </summary>
	public static int JUMP_COUNT_MAX = 2;

	/// <summary>
	/// Set in Initialize by casting the element to appCharaElement. It is null for other element
	/// types, and then every is* property below returns false.
	/// </summary>
	protected appCharaElement m_Element = null;

	protected float m_OperationTime = 0.0f;      ///<最後の操作からの経過時間
	protected float m_OperationHoldTime = 0.0f;  ///<ホールド継続時間
	/// <summary>
	/// True from the first OnOperationHold until ResetOperationHoldTime. While it is set,
	/// UpdateOperationTime also advances the hold time.
	/// </summary>
	protected bool  m_OperationHold = false;
	protected bool  m_OperationUpdate = false;   ///<操作更新フラグ

	/// <summary>
	/// Jumps counted since the last landing. Update resets it to 0 on the floor.
	/// </summary>
	protected int   m_JumpCount = 0;
	/// <summary>
	/// Jump attacks in the current combo, compared with JUMP_COMBO_MAX by IsJumpComboLimit.
	/// </summary>
	protected int   m_JumpComboCount = 0;
	/// <summary>
	/// Forward push of a jump. Zero means an upright jump, as IsForwardJump reports.
	/// </summary>
	protected float m_ForwardJumpPow = 0.0f;
	protected bool  m_DashAttack = false;

	public appCharaElement element { get { return m_Element; } }

	public bool isHero { get { return m_Element != null && m_Element.isHero; } }
	public bool isKobun { get { return m_Element != null && m_Element.isKobun; } }
	public bool isBoss { get { return m_Element != null && m_Element.isBoss; } }
	public bool isSummon { get { return m_Element != null && m_Element.isSummon; } }

	/// <summary>
	/// 行動グループ制御（行動グループ型ボスのみ）
	/// </summary>
	protected sysActionGroupController m_ActionGroupControl
	{
		get
		{
			// Only an appCharaBossActGrp has a controller. Every other character gets null.
			appCharaBossActGrp grp = this as appCharaBossActGrp;
			return grp != null ? grp.actionGroupControl : null;
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public override bool Initialize( appObjectElement element )
	{
		m_Element = element as appCharaElement;
		bool ret = base.Initialize( element );
		// キャラは地形判定あり（死亡で切り、復活で戻す）
		SetHitCheckGeo( true );
		// Passes the number of appCharaAction types, appCharaAction.Type.MAX, to InitializeAction.
		InitializeAction( (int)appCharaAction.Type.MAX );
		return ret;
	}

	/// <summary>
	/// 共通の行動を登録して待機から始める（派生クラスが固有の行動を足す）
	/// </summary>
	protected override void SetupAction()
	{
		base.SetupAction();
		// Without an action table nothing is added and no action is requested.
		if( m_Action == null ) { return; }
		m_Action.Add( new appCharaAction_Nut( this ) );
		m_Action.Add( new appCharaAction_Run( this ) );
		m_Action.Add( new appCharaAction_Attack( this ) );
		m_Action.Add( new appCharaAction_Critical( this ) );
		m_Action.Add( new appCharaAction_Damage( this ) );
		m_Action.Add( new appCharaAction_Nockback( this ) );
		m_Action.Add( new appCharaAction_Blow( this ) );
		m_Action.Add( new appCharaAction_ConditionDamage( this ) );
		m_Action.Add( new appCharaAction_Dead( this ) );
		m_Action.Add( new appCharaAction_Fall( this ) );
		m_Action.Add( new appCharaAction_Revive( this ) );
		m_Action.Add( new appCharaAction_Win( this ) );
		m_Action.Add( new appCharaAction_AirSwap( this ) );
		m_Action.Add( new appCharaAction_AirLanding( this ) );
		// The neutral action is requested only after every shared action has been added.
		m_Action.Request( (int)appCharaAction.Type.NUT );
	}

	/// <summary>
	/// ロード開始：モデルのバンドル（prefabs/chara/ファイル名）を読む（ボス・召喚は派生側で読む）
	/// </summary>
	protected override void StateLoad_Begin( sysStateMachine state )
	{
		base.StateLoad_Begin( state );
		appObjectData.AssetBase asset = ( m_ElementBase != null && m_ElementBase.dataBase != null ) ? m_ElementBase.dataBase.GetAsset() : null;
		// With no asset or an empty file name, no bundle request is made here.
		if( asset != null && !string.IsNullOrEmpty( asset.GetFileName() ) )
		{
			m_LoadRequest = appAsset.loader.Load( true, "prefabs/chara/" + asset.GetFileName() );
		}
	}

	/// <summary>
	/// セットアップ開始：読んだバンドルからモデルを生成して子にする
	/// </summary>
	protected override void StateSetup_Begin( sysStateMachine state )
	{
		base.StateSetup_Begin( state );
		// Skips when nothing was requested or a model already exists, so a model made elsewhere is
		// kept.
		if( m_LoadRequest == null || m_Model != null ) { return; }
		appObjectData.AssetBase asset = m_ElementBase.dataBase.GetAsset();
		// The object name is preferred, and an empty object name falls back to the file name.
		string name = ( asset != null && !string.IsNullOrEmpty( asset.GetObjectName() ) ) ? asset.GetObjectName() : asset.GetFileName();
		GameObject prefab = LoadRequest( name );
		if( prefab == null )
		{
			appDebugMenu.LogError( "モデルが存在しません > " + GetId() + ": " + name );
			return;
		}
		m_Model = Instantiate( prefab ) as GameObject;
		// The model becomes a child placed at the character's origin before SetupModel runs.
		m_Model.transform.parent = transform;
		m_Model.transform.localPosition = Vector3.zero;
		SetupModel();
	}

	/// <summary>
	/// セットアップ終了：被ダメージ判定と標準の攻撃判定を有効にする（ボス・召喚は派生側で切り替える）
	/// </summary>
	protected override void StateSetup_End( sysStateMachine state )
	{
		base.StateSetup_End( state );
		SetDamageHitEnable( true );
		SetDefaultAttackActivate();
	}

	/// <summary>
	/// 死亡：死亡行動へ移る（ボスは派生側で自前の死亡行動を要求する）
	/// </summary>
	protected override void OnDead()
	{
		base.OnDead();
		// If the normal request for the dead action is refused, the same action is forced.
		if( !RequestAction( appCharaAction.Type.DEAD ) )
		{
			RequestActionForce( appCharaAction.Type.DEAD );
		}
	}

	/// <summary>
	/// 復活：死亡行動は復活行動でのみ抜けるので、死亡行動中なら復活行動へ移る
	/// </summary>
	public override void OnRevive()
	{
		base.OnRevive();
		// Only a character whose current action is the dead action is switched. Any other current
		// action continues.
		if( m_Action != null && m_Action.current != null && m_Action.current.type == (int)appCharaAction.Type.DEAD )
		{
			RequestActionForce( appCharaAction.Type.REVIVE );
		}
	}

	/// <summary>
	/// 攻撃行動の要求：空中ならジャンプ攻撃、溜め操作なら溜め攻撃、それ以外は通常攻撃
	/// </summary>
	public override bool RequestAttackAction( object work )
	{
		if( isAirMode )
		{
			// In the air, a jump combo attack is tried first when the character has the combo
			// ability, with the plain jump attack as the fallback. For example, when HasJumpCombo
			// is false, only JUMP_ATTACK is requested.
			if( HasJumpCombo() && RequestAction( appCharaAction.Type.JUMP_COMBO_ATTACK, work ) ) { return true; }
			return RequestAction( appCharaAction.Type.JUMP_ATTACK, work );
		}
		if( m_ElementBase != null && m_ElementBase.GetOperationType() == appObject.OperationType.CHARGE )
		{
			// A refused charge attack falls through to the normal attack.
			if( RequestAction( appCharaAction.Type.CHARGEATTACK, work ) ) { return true; }
		}
		return RequestAction( appCharaAction.Type.ATTACK, work );
	}

	/// <summary>
	/// 更新：着地したらジャンプ回数を戻す
	/// </summary>
	protected override void Update()
	{
		base.Update();
		if( !isInitialized || !isValid ) { return; }
		// Landing means the floor was hit with no upward speed, so a jump still rising off the
		// floor keeps its count.
		if( m_JumpCount > 0 && IsFloorHitResult() && GetUpperSpeed() <= 0.0f )
		{
			m_JumpCount = 0;
		}
	}

	#region 操作
	/// <summary>
	/// 操作経過時間を進める（チームプレイヤーから毎フレーム）
	/// </summary>
	public void UpdateOperationTime( float deltaTime )
	{
		// Operation time grows on every call. Hold time grows only while a hold is active.
		m_OperationTime += deltaTime;
		if( m_OperationHold )
		{
			m_OperationHoldTime += deltaTime;
		}
	}
	public void ResetOperationTime()
	{
		m_OperationTime = 0.0f;
	}
	public void ResetOperationHoldTime()
	{
		m_OperationHold = false;
		m_OperationHoldTime = 0.0f;
	}
	public void OnOperationHold()
	{
		// Repeated calls during one hold do not restart the hold time.
		if( !m_OperationHold )
		{
			m_OperationHold = true;
			m_OperationHoldTime = 0.0f;
		}
	}
	public void OnOperationUpdate()
	{
		m_OperationUpdate = true;
		// New input clears the idle time as well as setting the flag.
		m_OperationTime = 0.0f;
	}
	public void ResetOperationUpdate()
	{
		m_OperationUpdate = false;
	}
	/// <summary>
	/// 操作が更新されたか（プレイヤーは操作の更新フラグ、それ以外は自分のフラグ）
	/// </summary>
	public virtual bool IsOperationUpdate()
	{
		// A character driven by a team player's operation reads that operation's flag.
		// m_OperationUpdate is used only when there is no operation.
		appTeamPlayer.Operation operation = GetPlayerOperation();
		if( operation != null )
		{
			return operation.IsOperationUpdate();
		}
		return m_OperationUpdate;
	}
	/// <summary>
	/// 溜め時間（ホールドしている間の経過時間）
	/// </summary>
	public float GetChargeTime()
	{
		// Returns 0 whenever no hold is active.
		return m_OperationHold ? m_OperationHoldTime : 0.0f;
	}
	public void SetOperationType( appObject.OperationType type )
	{
		if( m_ElementBase != null )
		{
			m_ElementBase.SetOperationType( type );
		}
	}
	#endregion

	#region ジャンプ
	public void SetDoubleJumpOn()
	{
		// Counts each jump. IsEnableJump allows another jump in the air only while the count is
		// below JUMP_COUNT_MAX.
		m_JumpCount++;
	}
	public int GetJumpCount()
	{
		return m_JumpCount;
	}
	public bool IsEnableJump()
	{
		// On the floor a jump is allowed. In the air, with the maximum of 2, a count of 1 allows
		// one more jump and a count of 2 does not.
		if( IsFloorHitResult() ) { return true; }
		return m_JumpCount < JUMP_COUNT_MAX;
	}
	/// <summary>
	/// 慣性付きジャンプか
	/// </summary>
	public bool IsForwardJump()
	{
		return m_ForwardJumpPow != 0.0f;
	}
	public float GetForwardJumpPow()
	{
		return m_ForwardJumpPow;
	}
	public void SetForwardJumpPow( float pow )
	{
		m_ForwardJumpPow = pow;
	}
	public void AddJumpComboCount()
	{
		m_JumpComboCount++;
	}
	public void ResetJumpComboCount()
	{
		m_JumpComboCount = 0;
	}
	/// <summary>
	/// ジャンプコンボを続けられるか（上限未満）
	/// </summary>
	public bool IsJumpComboLimit()
	{
		// With JUMP_COMBO_MAX at 3, counts 0 to 2 return true and 3 returns false.
		return m_JumpComboCount < JUMP_COMBO_MAX;
	}
	#endregion

	#region 能力アクション
	public bool HasDashAttack()
	{
		// An ability on the character itself is enough. Otherwise an ally character gets the
		// ability from its team.
		if( HasAbility( appAbility.Type.LEADERACTION_DASHATTACK ) || HasAbility( appAbility.Type.LUCK_DASHATTACK ) ) { return true; }
		appTeam team = GetTeam();
		return isAlly && team != null && team.HasDashAttack();
	}
	public bool HasJumpCombo()
	{
		if( HasAbility( appAbility.Type.LEADERACTION_JUMPATTACK ) || HasAbility( appAbility.Type.LUCK_JUMPATTACK ) ) { return true; }
		appTeam team = GetTeam();
		return isAlly && team != null && team.HasJumpCombo();
	}
	public bool HasGuardBuff()
	{
		if( HasAbility( appAbility.Type.LEADERACTION_GUARDBUFF ) || HasAbility( appAbility.Type.LUCK_GUARDBUFF ) ) { return true; }
		appTeam team = GetTeam();
		return isAlly && team != null && team.HasGuardBuff();
	}
	public void SetDashAttack( bool sw )
	{
		m_DashAttack = sw;
	}
	public bool IsDashAttack()
	{
		return m_DashAttack;
	}
	#endregion

	/// <summary>
	/// 復活状態にする（ライフ・フラグを戻す）
	/// </summary>
	public void SetRevive()
	{
		// Goes through the virtual OnRevive, so a character in its dead action is also moved to
		// the revive action.
		OnRevive();
	}
}
