/// <summary>
/// エリア演出パラメータの保存と読み込み
/// </summary>
public interface IAreaInfo_Param
{
	void Save(sysJson json, string prefix);
	/// <summary>
	/// Reads from a plain IDictionary, not the sysJson type that Save writes to.
	/// </summary>
	void Load(System.Collections.IDictionary json, string prefix);
}
