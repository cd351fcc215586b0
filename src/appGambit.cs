/*
 * Holds an AI list of condition/command pairs, decoded from JSON, and picks the commands to run.
 * Update walks the top-level pairs in order. Check skips disabled pairs and pairs without a
 * condition, then refreshes the condition with UpdateValue. For a pair with children it returns
 * the first child result; otherwise it returns the pair's own commands. Timed resets queued by
 * CallReset count down only in the unfiltered Update. Copy and Decode both Release first, so
 * either call replaces the list rather than adding to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// AI（ガンビット）
///   条件とコマンドの組（Param）を上から順に調べ、最初に成り立った組のコマンドを返します。
///   組は子を持てます（子の中でまた上から調べる）。
///   JSON: { "template":名前, "work":[4], "list":[ { "enabled":bool, "cond":{条件}, "cmd":[{コマンド}], "childs":[...] } ] }
/// </summary>
public class appGambit
{
	/// <summary>
	/// 思考テンプレート
	/// </summary>
	public enum Template
	{
		NPC = 0,
		NORMAL,
	}

	/// <summary>
	/// 条件とコマンドの組
	/// </summary>
	public class Param
	{
		public bool enabled = true;
		public appGambitCondition cond;
		public List<appGambitCommand> cmd = new List<appGambitCommand>();
		/// <summary>
		/// When childs is non-null, the pair's own cmd list is never returned; only its children
		/// can yield commands.
		/// </summary>
		public Param[] childs;
	}

	private class ResetInfo
	{
		/// <summary>
		/// Seconds left, lowered by DeltaTime on each unfiltered Update.
		/// </summary>
		public float time;
		public appGambitCondition cond;
	}

	public static int WORK_NUM = 4;

	public List<Param> List = new List<Param>();

	private appObjectElement m_Element;
	private Template m_Template = Template.NPC;
	private bool m_Pause = false;
	private bool m_LinkCopy = false;
	private appObjectElement m_LinkElement;
	/// <summary>
	/// Indexed slots: an out-of-range GetWork returns 0 and an out-of-range SetWork is ignored.
	/// </summary>
	private int[] m_Work = new int[WORK_NUM];
	private List<ResetInfo> m_Resets = new List<ResetInfo>();

	public appGambit(appObjectElement element)
	{
		m_Element = element;
	}

	public static Template GetTemplate(string name)
	{
		if (!string.IsNullOrEmpty(name))
		{
			try
			{
				// Enum.Parse here is case-sensitive. Unknown names throw and fall through to NPC,
				// as do null and empty: "NORMAL" gives NORMAL, "normal" gives NPC.
				return (Template)Enum.Parse(typeof(Template), name);
			}
			catch (Exception)
			{
			}
		}
		return Template.NPC;
	}

	public appObjectElement GetElement() { return m_Element; }
	public void SetTemplate(Template template) { m_Template = template; }
	public void SetPause(bool sw) { m_Pause = sw; }

	public int GetWork(int index) { return (index >= 0 && index < m_Work.Length) ? m_Work[index] : 0; }
	public void SetWork(int index, int value) { if (index >= 0 && index < m_Work.Length) { m_Work[index] = value; } }

	/// <summary>
	/// リンク先の AI を使う（ジェネレータから出た敵が参照元の AI をコピーする）
	/// </summary>
	public void SetLinkGuid(appObjectElement element) { m_LinkElement = element; }
	public void SetLinkCopy(bool sw) { m_LinkCopy = sw; }

	/// <summary>
	/// リンク先の AI をコピーする
	/// </summary>
	public void SetupLink()
	{
		// Copies only when SetLinkCopy(true) was called and the linked element exists and has a
		// gambit.
		if (m_LinkCopy && m_LinkElement != null && m_LinkElement.gambit != null)
		{
			Copy(m_LinkElement.gambit);
		}
	}

	/// <summary>
	/// 指定秒後に条件をリセットする
	/// </summary>
	public void CallReset(float time, appGambitCondition_Timer cond)
	{
		ResetInfo info = new ResetInfo();
		info.time = time;
		// When time runs out, UpdateReset calls Reset on this condition and drops the entry.
		info.cond = cond;
		m_Resets.Add(info);
	}

	/// <summary>
	/// 全条件リセット
	/// </summary>
	public void ConditionReset()
	{
		m_Resets.Clear();
		for (int i = 0; i < List.Count; i++) { ConditionReset(List[i]); }
	}
	private void ConditionReset(Param param)
	{
		if (param == null) { return; }
		if (param.cond != null) { param.cond.Reset(); }
		if (param.childs != null)
		{
			for (int i = 0; i < param.childs.Length; i++) { ConditionReset(param.childs[i]); }
		}
	}

	/// <summary>
	/// 複製（条件・コマンドはこの AI 用に作り直す）
	/// </summary>
	public void Copy(appGambit src)
	{
		if (src == null) { return; }
		Release();
		m_Template = src.m_Template;
		// Copies m_Work.Length slots from the source work array.
		Array.Copy(src.m_Work, m_Work, m_Work.Length);
		for (int i = 0; i < src.List.Count; i++)
		{
			List.Add(CopyParam(src.List[i]));
		}
	}
	private Param CopyParam(Param src)
	{
		Param param = new Param();
		param.enabled = src.enabled;
		if (src.cond != null)
		{
			// The condition is created anew with this gambit as its owner, and the source state is
			// copied into it.
			param.cond = appGambitCondition.CreateCondition(this, src.cond.GetConditionType());
			param.cond.Copy(src.cond);
		}
		for (int i = 0; i < src.cmd.Count; i++)
		{
			param.cmd.Add(appGambitCommand.CreateCommand(this, src.cmd[i]));
		}
		if (src.childs != null)
		{
			param.childs = new Param[src.childs.Length];
			for (int i = 0; i < src.childs.Length; i++) { param.childs[i] = CopyParam(src.childs[i]); }
		}
		return param;
	}

	public void Release()
	{
		for (int i = 0; i < List.Count; i++) { ReleaseParam(List[i]); }
		List.Clear();
		m_Resets.Clear();
	}
	private void ReleaseParam(Param param)
	{
		if (param == null) { return; }
		if (param.cond != null) { param.cond.Release(); }
		for (int i = 0; i < param.cmd.Count; i++) { param.cmd[i].Release(); }
		if (param.childs != null)
		{
			for (int i = 0; i < param.childs.Length; i++) { ReleaseParam(param.childs[i]); }
		}
	}

	/// <summary>
	/// 判定：成り立った組のコマンドを返す（なければ null）
	/// </summary>
	public List<appGambitCommand> Update(bool force)
	{
		UpdateReset();
		// UpdateReset runs before the pause check, so queued resets keep counting down while
		// paused.
		if (m_Pause && !force) { return null; }
		for (int i = 0; i < List.Count; i++)
		{
			List<appGambitCommand> cmd = Check(List[i], false, appGambitCondition.Type.NONE);
			if (cmd != null) { return cmd; }
		}
		return null;
	}

	/// <summary>
	/// 指定条件タイプの組だけを判定する
	/// </summary>
	public List<appGambitCommand> Update(bool force, appGambitCondition.Type conditionType)
	{
		// This filtered variant does not run UpdateReset.
		if (m_Pause && !force) { return null; }
		for (int i = 0; i < List.Count; i++)
		{
			List<appGambitCommand> cmd = Check(List[i], true, conditionType);
			if (cmd != null) { return cmd; }
		}
		return null;
	}

	private List<appGambitCommand> Check(Param param, bool filter, appGambitCondition.Type conditionType)
	{
		if (param == null || !param.enabled || param.cond == null) { return null; }
		// The type filter applies only to leaf pairs. A parent is judged by its own condition
		// whatever its type, and its children are filtered.
		if (param.childs == null && filter && param.cond.GetConditionType() != conditionType) { return null; }
		param.cond.UpdateValue();
		// enabled is read after UpdateValue, so it reflects this frame's values.
		if (!param.cond.enabled) { return null; }
		if (param.childs != null)
		{
			for (int i = 0; i < param.childs.Length; i++)
			{
				List<appGambitCommand> cmd = Check(param.childs[i], filter, conditionType);
				if (cmd != null) { return cmd; }
			}
			return null;
		}
		return param.cmd;
	}

	private void UpdateReset()
	{
		if (m_Resets.Count == 0) { return; }
		float delta = sysTimerManager.DeltaTime;
		// Iterates backward so RemoveAt does not skip the entry after a removed one.
		for (int i = m_Resets.Count - 1; i >= 0; i--)
		{
			m_Resets[i].time -= delta;
			if (m_Resets[i].time <= 0.0f)
			{
				m_Resets[i].cond.Reset();
				m_Resets.RemoveAt(i);
			}
		}
	}

	#region JSON
	public void Decode(IDictionary json)
	{
		// After Release, a null json leaves an empty list, but the template and work values stay
		// as they were.
		Release();
		if (json == null) { return; }
		m_Template = GetTemplate(MiniJSONUtil.GetSafeString(json, "template", string.Empty));
		IList work = MiniJSONUtil.GetSafeList(json, "work");
		if (work != null)
		{
			// Entries beyond WORK_NUM are ignored, and each value goes through Convert.ToInt32.
			for (int i = 0; i < work.Count && i < m_Work.Length; i++) { m_Work[i] = Convert.ToInt32(work[i]); }
		}
		IList list = MiniJSONUtil.GetSafeList(json, "list");
		if (list != null)
		{
			for (int i = 0; i < list.Count; i++)
			{
				Param param = DecodeParam(list[i] as IDictionary);
				// Entries that are not dictionaries come back null and are skipped.
				if (param != null) { List.Add(param); }
			}
		}
	}

	private Param DecodeParam(IDictionary json)
	{
		if (json == null) { return null; }
		Param param = new Param();
		param.enabled = MiniJSONUtil.GetSafeBool(json, "enabled", true);
		IDictionary cond = MiniJSONUtil.GetSafeDictionary(json, "cond");
		appGambitCondition.Type condType = appGambitCondition.Type.NONE;
		if (cond != null)
		{
			try
			{
				// A missing "type" reads as "NONE", and an unknown name also becomes NONE. Without
				// a "cond" object, NONE is used and Decode receives null.
				condType = (appGambitCondition.Type)Enum.Parse(typeof(appGambitCondition.Type), MiniJSONUtil.GetSafeString(cond, "type", "NONE"));
			}
			catch (Exception)
			{
				condType = appGambitCondition.Type.NONE;
			}
		}
		// Every decoded pair gets a condition, so Check's null-condition skip matters only for
		// pairs built some other way.
		param.cond = appGambitCondition.CreateCondition(this, condType);
		param.cond.Decode(cond);
		IList cmds = MiniJSONUtil.GetSafeList(json, "cmd");
		if (cmds != null)
		{
			for (int i = 0; i < cmds.Count; i++)
			{
				IDictionary c = cmds[i] as IDictionary;
				if (c == null) { continue; }
				// A command with no "type" passes an empty string to CreateCommand.
				appGambitCommand command = appGambitCommand.CreateCommand(this, MiniJSONUtil.GetSafeString(c, "type", string.Empty));
				command.Decode(c);
				param.cmd.Add(command);
			}
		}
		IList childs = MiniJSONUtil.GetSafeList(json, "childs");
		// An empty childs array leaves childs null, so the pair acts as a leaf and returns its own
		// commands.
		if (childs != null && childs.Count > 0)
		{
			List<Param> list = new List<Param>();
			for (int i = 0; i < childs.Count; i++)
			{
				Param child = DecodeParam(childs[i] as IDictionary);
				if (child != null) { list.Add(child); }
			}
			param.childs = list.ToArray();
		}
		return param;
	}
	#endregion
}
