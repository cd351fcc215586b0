/*
 * Sorts server banner records into per-screen groups and builds the quest-screen banner list.
 * Create must run first: it replaces every group from one array. SortQuestBanner later reads the
 * quest group and adds banners for open events, stamped with each event's start and end times. The
 * home, gacha, friend and shop groups are handed out as the stored arrays, while quest banners are
 * copied on each read.
 */
using System.Collections.Generic;

public static class appBannerParam
{
	private static appNetworkElement.DataBanner[] m_HomeDatas = null;
	private static appNetworkElement.DataBanner[] m_GachaDatas = null;
	private static appNetworkElement.DataBanner[] m_FriendDatas = null;
	private static appNetworkElement.DataBanner[] m_ShopDatas = null;
	private static List<appNetworkElement.DataBanner> m_QuestDatas = new List<appNetworkElement.DataBanner>();

	/// <summary>
	/// Every group is reset before sorting, so banners from an earlier call never survive.
	/// Afterwards the four arrays are non-null, possibly empty, even for null or empty input.
	/// </summary>
	public static void Create(appNetworkElement.DataBanner[] datas)
	{
		m_HomeDatas = null;
		m_GachaDatas = null;
		m_FriendDatas = null;
		m_ShopDatas = null;
		m_QuestDatas.Clear();

		List<appNetworkElement.DataBanner> _homeDatas = new List<appNetworkElement.DataBanner>();
		List<appNetworkElement.DataBanner> _gachaDatas = new List<appNetworkElement.DataBanner>();
		List<appNetworkElement.DataBanner> _friendDatas = new List<appNetworkElement.DataBanner>();
		List<appNetworkElement.DataBanner> _shopDatas = new List<appNetworkElement.DataBanner>();

		if (datas != null && datas.Length > 0)
		{
			foreach (appNetworkElement.DataBanner _data in datas)
			{
				// A banner whose disp_id matches none of these cases is dropped without a warning.
				switch (_data.disp_id)
				{
					case appNetworkElement.DataBanner.DispId.Home: _homeDatas.Add(_data); break;
					case appNetworkElement.DataBanner.DispId.Friend: _friendDatas.Add(_data); break;
					case appNetworkElement.DataBanner.DispId.Gacha: _gachaDatas.Add(_data); break;
					case appNetworkElement.DataBanner.DispId.Shop: _shopDatas.Add(_data); break;
					case appNetworkElement.DataBanner.DispId.Quest: m_QuestDatas.Add(_data); break;
				}
			}
		}

		m_HomeDatas = _homeDatas.ToArray();
		m_GachaDatas = _gachaDatas.ToArray();
		m_FriendDatas = _friendDatas.ToArray();
		m_ShopDatas = _shopDatas.ToArray();
	}

	/// <summary>
	/// Returns null, not an empty array, when there are no events or quest banners, or when stage
	/// or event params aren't ready, so callers must check for null.
	/// </summary>
	public static appNetworkElement.DataBanner[] SortQuestBanner(Dictionary<long, appEventParam.EventInfo> eventDatas)
	{
		if (eventDatas == null || eventDatas.Count == 0){ return null; }
		if (m_QuestDatas == null || m_QuestDatas.Count == 0){ return null; }

		if (appStageParam.isValid != true)
		{
			appDebugMenu.LogWarning("StageParam が準備前");
			return null;
		}

		if (appEventParam.isValid != true)
		{
			appDebugMenu.LogWarning("EventParam が準備前");
			return null;
		}

		List<appNetworkElement.DataBanner> _outList = new List<appNetworkElement.DataBanner>();
		// Every quest banner not marked EventQuest is copied through here; banners reached through
		// open events are appended by the loop below.
		for (int i = 0; i < m_QuestDatas.Count; ++i)
		{
			appNetworkElement.DataBanner _questBanner = m_QuestDatas[i];
			if (_questBanner.disp_cond == appNetworkElement.DataBanner.DispCondition.EventQuest){ continue; }
			_outList.Add(_questBanner);
		}

		if (eventDatas != null && eventDatas.Count > 0)
		{
			foreach (KeyValuePair<long, appEventParam.EventInfo> _info in eventDatas)
			{
				if (_info.Value.isHaveOpen != true){ continue; }
				appEventParam.Data[] _openDatas = _info.Value.openEvents;
				if (_openDatas.Length > 0)
				{
					// Only the first open entry of each event is used, so an event yields at most
					// one banner. Two events whose stages share a banner id each add their own
					// copy with their own times.
					appEventParam.Data _data = _openDatas[0];
					appStageParam.Data _sData = appStageParam.GetData(_data.GetStageId().ToString());
					// Find returns an empty banner (id 0) when no quest banner has this stage's
					// banner id; IsValidServerId then leaves that event out.
					appNetworkElement.DataBanner _banner = (_sData != null) ? m_QuestDatas.Find(o => o.id == _sData.GetBannerId()) : default(appNetworkElement.DataBanner);
					if (_sData == null || appNetworkUtil.IsValidServerId(_banner.id))
					{
						if (_sData != null)
						{
							// DataBanner is a struct: the event's start and end times go into this
							// copy, the one added to the list, and m_QuestDatas keeps its own.
							_banner.start_at = _data.GetStartAt();
							_banner.end_at   = _data.GetEndAt();
							_outList.Add(_banner);
						}
						else
						{
							appDebugMenu.LogWarning("stageData がない >> " + _openDatas[0].GetStageId() + "");
						}
					}
				}
			}

			// Highest base_priority first: comparing a=10 with b=30 gives 20, a positive result,
			// so 10 is placed after 30. List.Sort isn't stable, so banners of equal priority may
			// come out in any order.
			_outList.Sort(
				(a, b) =>
				{
					return b.base_priority - a.base_priority;
				}
			);

			return _outList.ToArray();
		}
		return null;
	}

	public static bool isValid
	{
		get
		{
			return true;
		}
	}

	public static appNetworkElement.DataBanner[] homeDatas
	{
		get{ return m_HomeDatas; }
	}

	public static appNetworkElement.DataBanner[] friendDatas
	{
		get{ return m_FriendDatas; }
	}

	public static appNetworkElement.DataBanner[] gachaDatas
	{
		get{ return m_GachaDatas; }
	}

	public static appNetworkElement.DataBanner[] shopDatas
	{
		get{ return m_ShopDatas; }
	}

	/// <summary>
	/// Only the home group is cleared; the other groups and the quest list keep their contents
	/// until the next Create.
	/// </summary>
	public static void Initialize()
	{
		m_HomeDatas = null;
	}

	/// <summary>
	/// Returns 0 both before Create and after Initialize, when the home array is null.
	/// </summary>
	public static int GetHomeDataNum()
	{
		if (m_HomeDatas != null) return m_HomeDatas.Length;
		return 0;
	}

	public static appNetworkElement.DataBanner[] GetHomeDatas()
	{
		return m_HomeDatas;
	}

	public static int GetFriendDataNum()
	{
		if (m_FriendDatas != null) return m_FriendDatas.Length;
		return 0;
	}

	public static appNetworkElement.DataBanner[] GetFriendDatas()
	{
		return m_FriendDatas;
	}

	public static int GetGachaDataNum()
	{
		if (m_GachaDatas != null) return m_GachaDatas.Length;
		return 0;
	}

	public static appNetworkElement.DataBanner[] GetGachaDatas()
	{
		return m_GachaDatas;
	}

	public static int GetShopDataNum()
	{
		if (m_ShopDatas != null) return m_ShopDatas.Length;
		return 0;
	}

	public static appNetworkElement.DataBanner[] GetShopDatas()
	{
		return m_ShopDatas;
	}

	public static int GetQuestDataNum()
	{
		if (m_QuestDatas != null) return m_QuestDatas.Count;
		return 0;
	}

	/// <summary>
	/// Unlike the other getters this builds a new array on each call, so changing it leaves the
	/// stored quest list untouched.
	/// </summary>
	public static appNetworkElement.DataBanner[] GetQuestDatas()
	{
		return m_QuestDatas.ToArray();
	}
}
