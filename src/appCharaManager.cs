/*
 * Builds character elements from a parameter id. Normal and summon elements use appCharaParam
 * data. Boss elements prefer appBossParam data and fall back to appCharaParam. Every path ends in
 * Setup, which initializes the element with guid, layer, side, level and id and then places it at
 * pos. An unknown id logs an error and yields null. Awake publishes the component as the static
 * instance, and isValid holds true from Initialize until Release.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// キャラクタ管理
///   パラメータIDからキャラクタ要素（通常・ボス・召喚）を作ります
/// </summary>
[AddComponentMenu("Scripts/Objects/Chara/appCharaManager")]
public class appCharaManager : sysMonoBehaviour
{
	private static appCharaManager m_Instance = null;
	public static appCharaManager instance { get { return m_Instance; } }

	private bool m_Valid = false;
	public bool isValid { get { return m_Valid; } }

	void Awake()
	{
		m_Instance = this;
	}

	public new bool Initialize()
	{
		base.Initialize();
		m_Valid = true;
		return true;
	}

	public override void Release()
	{
		m_Valid = false;
		base.Release();
	}

	/// <summary>
	/// キャラクタ要素生成
	/// </summary>
	public appCharaElement CreateElement(string guid, appObjectLayer layer, appObject.Side side, int lv, string id, Vector3 pos)
	{
		appCharaParam.Data data = appCharaParam.GetData(id);
		if (data == null)
		{
			appDebugMenu.LogError("キャラクタパラメータが存在しません > " + id);
			return null;
		}
		return Setup(new appCharaElement(data), guid, layer, side, lv, id, pos);
	}

	/// <summary>
	/// ボス要素生成（ボスパラメータがなければキャラパラメータで作る）
	/// </summary>
	public appCharaElement CreateBossElement(string guid, appObjectLayer layer, appObject.Side side, int lv, string id, Vector3 pos)
	{
		appCharaParam.Data data = appBossParam.GetData(id);
		if (data == null)
		{
			data = appCharaParam.GetData(id);
		}
		if (data == null)
		{
			appDebugMenu.LogError("ボスパラメータが存在しません > " + id);
			return null;
		}
		// appBossElement のコンストラクタは公開されていないので反射で作る
		appCharaElement element = Activator.CreateInstance(typeof(appBossElement), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { data }, null) as appCharaElement;
		// Setup also returns null if the "as appCharaElement" cast after CreateInstance gives
		// null, so callers need only one null check.
		return Setup(element, guid, layer, side, lv, id, pos);
	}

	/// <summary>
	/// 召喚キャラ要素生成
	/// </summary>
	public appCharaElement CreateSummonElement(string guid, appObjectLayer layer, appObject.Side side, int lv, string id, Vector3 pos)
	{
		// A summon element is built the same way as a normal one, from appCharaParam data.
		return CreateElement(guid, layer, side, lv, id, pos);
	}

	private appCharaElement Setup(appCharaElement element, string guid, appObjectLayer layer, appObject.Side side, int lv, string id, Vector3 pos)
	{
		if (element == null) { return null; }
		element.Initialize(guid, layer, side, lv, id);
		element.SetPos(pos);
		return element;
	}
}
