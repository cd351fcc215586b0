/// <summary>
/// エリア単位の AI 管理
///   エリアに置かれた要素の AI をまとめて止めたり、条件をリセットしたりします
/// </summary>
public class appGambitController
{
	private appStageSetting.AreaInfo m_AreaInfo;

	public appStageSetting.AreaInfo areaInfo { get { return m_AreaInfo; } }

	public appGambitController(appStageSetting.AreaInfo areaInfo)
	{
		m_AreaInfo = areaInfo;
	}

	/// <summary>
	/// エリア内の全 AI の一時停止
	/// </summary>
	public void SetPause(bool sw)
	{
		if (m_AreaInfo == null) { return; }
		m_AreaInfo.CallElement(delegate(appObjectElement element) { element.SetGambitPause(sw); });
	}

	/// <summary>
	/// エリア内の全 AI の条件リセット
	/// </summary>
	public void ConditionReset()
	{
		if (m_AreaInfo == null) { return; }
		m_AreaInfo.CallElement(delegate(appObjectElement element)
		{
			if (element.gambit != null) { element.gambit.ConditionReset(); }
		});
	}
}
