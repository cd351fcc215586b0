using UnityEngine;

/// <summary>
/// キャラクターアニメーションの基本ID.
/// </summary>
public static class appCharaAnim {
	//=========================================================================
	// メンバ変数.
	//=========================================================================
	public static string NONE;										// なし.
	/// <summary>
	/// Values are animation clip names and must match the clip names on each model.
	/// </summary>
	public static string NUT				= "wait";		// 通常.	NORMAL
	public static string RUN				= "run";		// 走り.	RUN
	public static string DASH				= "dash";		// 走り.	RUN
	public static string BACK				= "back";		// 後退.	SUBSTEP_BACK
	public static string ATTACK				= "attack";		// 攻撃.	ATK
	public static string ATTACK_AIR			= "attack_air"; // 空中攻撃.	ATK_AIR
	public static string DAMAGE				= "damage";		// 被ダメージ.
	public static string DEAD				= "dead";		// 死亡.
	public static string DEADDOWN			= "dead_down";	// 倒れ死亡.	DOWN
	public static string ROAR				= "roar";		// 咆哮(ISE_GUARD_ROAR用).	ROAR
	public static string SP1_BEGIN			= "sp1_begin";	// スキル１(予備動作).
	public static string SP1_FIRE			= "sp1_fire";	// スキル１(発射).
	public static string SP1_LOOP			= "sp1_loop";	// スキル１(持ち).
	/// <summary>
	/// BLOW uses the "bomb" clip name.
	/// </summary>
	public static string BLOW				= "bomb";		// 吹き飛ばされ中.	BLOW
	public static string BLOW_LOOP			= "bomb_loop";	// 吹き飛ばされ中.	BLOW
	public static string DEFENCE			= "defense";	// 守り.	DEFENSE
	public static string JUMP_ATTACK		= "jump_attack";// ジャンプ攻撃.
	public static string JUMP_READY			= "jump_ready";	// ジャンプ準備.
	public static string JUMP_UP			= "jump_up";	// ジャンプ上昇.
	public static string JUMP_DOWN			= "jump_down";	// ジャンプ下降.
	public static string JUMP_AIR			= "jump_air";	// 空中.
	public static string DIZZY_START 		= "dizzy_start";	// 混乱ぐるぐる開始.
	public static string DIZZY_LOOP 		= "dizzy_loop";	// 混乱ぐるぐるループ.
	public static string DIZZY_END 			= "dizzy_end";	// 混乱ぐるぐる終了.
}
