// Stand-in for the Bugsnag crash-report service: keeps what it is given and sends nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Bugsnag : MonoBehaviour
{
	static readonly Dictionary<string, Dictionary<string, object>> s_Tabs = new Dictionary<string, Dictionary<string, object>>();
	static readonly List<Exception> s_Notified = new List<Exception>();

	// Valid while the Bugsnag object of the prefab is alive.
	public static bool isValid { get; private set; }

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		isValid = true;
	}

	void OnDestroy()
	{
		isValid = false;
	}

	public static void AddToTab(string tab, string key, object value)
	{
		Dictionary<string, object> entries;
		if (!s_Tabs.TryGetValue(tab, out entries))
		{
			entries = new Dictionary<string, object>();
			s_Tabs[tab] = entries;
		}
		entries[key] = value;
	}

	public static void ClearTab(string tab)
	{
		s_Tabs.Remove(tab);
	}

	public static void Notify(Exception e)
	{
		s_Notified.Add(e);
	}
}
