/**
 * ギミックアニメ名.
 */
public static class appGimmickAnim
{
	/// <summary>
	/// 待機.
	/// </summary>
	public static string NUT = "wait";

	/// <summary>
	/// 倒された.
	/// </summary>
	public static string DEAD = "dead";
}
