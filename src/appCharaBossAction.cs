/// <summary>
/// キャラ型ボスの行動の基底：行動種別はキャラの行動種別（appCharaAction.Type）を使う
/// （appCharaBoss は死亡行動などを appCharaAction.Type の番号で登録する）
/// </summary>
public class appCharaBossAction : appCharaAction
{
	public appCharaBossAction(string name, Type type, appChara owner) : base(name, type, owner)
	{
	}
}
