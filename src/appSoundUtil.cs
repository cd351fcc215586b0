/*
 * Plays the battle-end jingle SE, taking its key from a table indexed by the collaboration type's
 * integer value.
 */
using UnityEngine;

public static class appSoundUtil
{
	private static readonly string[] BATTLE_END_JINGLE_KEY_TBL = new string[]
	{
		"btlClear",
		"Jingle_monstClear",
	};
	public static void PlayBattleEndJingle(appCommonParam.CollaboType collaboType)
	{
		appSoundManager.instance.PlaySE(BATTLE_END_JINGLE_KEY_TBL[(int)collaboType]);
	}
}
