/// <summary>
/// ドロップ時に付く能力の種類 (appAbility.DropType と同じ並び; NONE は通常の能力付与)
/// </summary>
public enum DropSmithAbilityType
{
	NONE = 0,		// 通常の能力付与
	DROP_CHARA,		// キャラクターのドロップ
	DROP_EVO,		// 進化素材ドロップ
}
