/// <summary>
/// ボスの行動の基底（appCharaBossAction.Type で行動種別を参照する）
/// </summary>
public class appCharaBossAction : appBossAction
{
	public appCharaBossAction(string name, Type type, appChara owner) : base(name, type, owner)
	{
	}
}
