/// <summary>
/// 行動グループ型ボスの行動ID（appBossAction.Type の値と同じ）
/// </summary>
public enum appCharaBossActionId
{
	/// <summary>
	/// Each value is an appBossAction.Type member cast to int, so the two enums convert with a
	/// plain cast.
	/// </summary>
	NUTRAL               = (int)appBossAction.Type.NUT,
	NUTRAL_SERIAL        = (int)appBossAction.Type.SERIAL_NUT,
	ANGER                = (int)appBossAction.Type.ANGER,
	BERSERK_START        = (int)appBossAction.Type.BERSERK_START,
	BERSERK_START_SERIAL = (int)appBossAction.Type.SERIAL_FOR_BERSERK,
}
