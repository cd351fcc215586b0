/*
 * Holds animation events that Unity can serialize and that can also be loaded from decoded JSON
 * dictionaries. The top-level Import clears its list and builds one Param per entry of "params".
 * Each Param in turn builds its three Action lists from "actions", "actions_begin" and
 * "actions_end". GetParam finds a Param by exact name, and Invoke passes an Action to the single
 * callback set by SetCallback. Missing keys leave the defaults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The animation events of one model: for each animation name, the events at given frames
/// (actions), at the start (actions_begin) and at the end (actions_end).
/// </summary>
[Serializable]
public class sysAnimationEvent
{
	/// <summary>
	/// イベントの種類
	/// </summary>
	public enum ActionType
	{
		NONE = 0,
		ATTACK,
		EFFECT,
		SE,
		VOICE,
		OTHER,
	}

	/// <summary>
	/// イベント1つ
	/// </summary>
	[Serializable]
	public class Action
	{
		public ActionType type = ActionType.NONE;
		// 発生フレーム
		public int frame = 0;
		// パラメータ
		public sysValueList valueList = new sysValueList();

		/// <summary>
		/// 発生時間(fps は 1フレームの秒数)
		/// </summary>
		public float GetTime(float fps)
		{
			// Frame 15 with 1/30 s per frame gives 0.5 s.
			return frame * fps;
		}

		public void Import(IDictionary json)
		{
			if(json == null)
			{
				return;
			}
			if(json.Contains("type"))
			{
				object t = json["type"];
				if(t is string)
				{
					// Names are matched case-insensitively; an unknown name gives NONE, and a
					// number is cast directly to ActionType.
					try { type = (ActionType)Enum.Parse(typeof(ActionType), (string)t, true); }
					catch(ArgumentException) { type = ActionType.NONE; }
				}
				else if(t != null)
				{
					type = (ActionType)Convert.ToInt32(t);
				}
			}
			if(json.Contains("frame") && json["frame"] != null)
			{
				frame = Convert.ToInt32(json["frame"]);
			}
			IList values = json.Contains("values") ? json["values"] as IList : null;
			if(values != null)
			{
				// The list is replaced only when "values" is a list; otherwise the list created
				// with the field stays.
				valueList = new sysValueList(values);
			}
		}
	}

	/// <summary>
	/// アニメーション1つ分のイベント
	/// </summary>
	[Serializable]
	public class Param
	{
		public string name = string.Empty;
		public List<Action> actions = new List<Action>();
		public List<Action> actions_begin = new List<Action>();
		public List<Action> actions_end = new List<Action>();

		public void Import(IDictionary json)
		{
			if(json == null)
			{
				return;
			}
			// A missing or non-string name becomes empty, which GetParam never matches.
			name = json.Contains("name") ? (json["name"] as string) ?? string.Empty : string.Empty;
			ImportList(json, "actions", actions);
			ImportList(json, "actions_begin", actions_begin);
			ImportList(json, "actions_end", actions_end);
			// フレーム順に並べておく
			actions.Sort((a, b) => a.frame.CompareTo(b.frame));
		}

		private static void ImportList(IDictionary json, string key, List<Action> list)
		{
			// The list is cleared even when the key is missing.
			list.Clear();
			IList src = json.Contains(key) ? json[key] as IList : null;
			if(src == null)
			{
				return;
			}
			for(int i = 0; i < src.Count; i++)
			{
				Action act = new Action();
				// An element that is not a dictionary still adds an Action with default values.
				act.Import(src[i] as IDictionary);
				list.Add(act);
			}
		}
	}

	/// <summary>
	/// Public so Unity serializes it; the callback below is set at run time only.
	/// </summary>
	public List<Param> m_Params = new List<Param>();

	// イベントの通知先
	[NonSerialized]
	private System.Action<Action> m_Callback = null;

	public List<Param> param { get { return m_Params; } }

	/// <summary>
	/// アニメーション名からイベントを取得
	/// </summary>
	public Param GetParam(string name)
	{
		if(string.IsNullOrEmpty(name))
		{
			return null;
		}
		for(int i = 0; i < m_Params.Count; i++)
		{
			// Null entries are skipped, and the first Param with the name wins.
			if(m_Params[i] != null && m_Params[i].name == name)
			{
				return m_Params[i];
			}
		}
		return null;
	}

	/// <summary>
	/// 通知先の設定
	/// </summary>
	public void SetCallback(System.Action<Action> callback)
	{
		m_Callback = callback;
	}

	/// <summary>
	/// イベント発生
	/// </summary>
	public void Invoke(Action action)
	{
		// With no callback set, events are dropped without notice.
		if(m_Callback != null && action != null)
		{
			m_Callback(action);
		}
	}

	/// <summary>
	/// JSON から読み込み { "params":[ { "name", "actions", "actions_begin", "actions_end" } ] }
	/// </summary>
	public void Import(IDictionary json)
	{
		// Cleared before the checks, so null or malformed JSON leaves no params.
		m_Params.Clear();
		if(json == null)
		{
			return;
		}
		IList list = json.Contains("params") ? json["params"] as IList : null;
		if(list == null)
		{
			return;
		}
		for(int i = 0; i < list.Count; i++)
		{
			Param p = new Param();
			p.Import(list[i] as IDictionary);
			m_Params.Add(p);
		}
	}
}
