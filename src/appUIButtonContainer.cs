/*
 * Gathers the UIButtons under one UI root and attaches message components to them, so that clicks,
 * holds, tween points and 2D collider touches become view events. Initialize must run first: it
 * fixes the owner id that prefixes every event type and fills the button list that all name
 * lookups search. Name-based binders resolve buttons through GetSearchButton or
 * GetSearchButtonArray. They then pass the results to the UIButton-based overloads, which add the
 * component and set its group, event type, trigger and optional sound. Release destroys the root,
 * while ReleaseOnlyRef only hides it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

// ====================================================================================== class

/// <summary>
/// 指定したウィンドウのボタンを一括管理するクラス
/// </summary>
public class appUIButtonContainer {
	#region property
	/// <summary>親オブジェクト</summary>
	private GameObject m_RootObject;
	/// <summary>親オブジェクト</summary>
	public GameObject RootObject { get { return m_RootObject; } }
	
	/// <summary>ボタンコンポーネントのリスト</summary>
	private List<UIButton> m_ButtonList = new List<UIButton>();
	/// <summary>ボタンコンポーネントのリスト</summary>
	public List<UIButton> ButtonList { get { return m_ButtonList; } }
	#endregion
	
	/// <summary>
	/// Prefix of every event type built here; it stays empty if Initialize received a null root.
	/// </summary>
	string m_OwnerId = string.Empty;
	
	#region function
	/// <summary>
	/// Collects every UIButton under the root, inactive ones included, so buttons hidden at setup
	/// can still be found and bound later. A null root returns at once and leaves the owner id and
	/// list unchanged.
	/// </summary>
	public void Initialize(string viewId, GameObject uiRootObj)
	{
		if(null == uiRootObj)
		{
			return;
		}
		
		m_OwnerId = viewId;
		
		m_RootObject = uiRootObj;
		
		// ボタンリストに入れる
		UIButton[] btnArray = m_RootObject.GetComponentsInChildren<UIButton>(true);
		
		m_ButtonList.AddRange(btnArray);
	}
	
	/// <summary>
	/// Destroys the root object, unlike ReleaseOnlyRef, which only deactivates it and drops the
	/// reference.
	/// </summary>
	public void Release()
	{
		m_ButtonList.Clear();
		
		if(null != m_RootObject)
		{
			UnityEngine.Object.Destroy(m_RootObject);
			m_RootObject = null;
		}
	}
	public void ReleaseOnlyRef()
	{
		m_ButtonList.Clear();
		
		if(null != m_RootObject)
		{
			m_RootObject.SetActive(false); // optimize
			m_RootObject = null;
		}
	}
	/// <summary>
	/// パネルの深度を再計算する
	/// </summary>
	/// <param name="panelDepth"></param>
	public void RecalculatePanelDepth(int panelDepth)
	{
		// Adds panelDepth to each panel's current depth, inactive panels included, so repeated
		// calls stack. Panels at 0 and 2 shifted by 100 become 100 and 102, and a second call
		// makes them 200 and 202.
		UIPanel[] panels = m_RootObject.GetComponentsInChildren<UIPanel>(true);
		if(panels == null)
		{
			Debug.LogWarning("UIPanel がありません >> " + m_RootObject.name);
			return;
		}
		
		foreach(var panel in panels)
		{
			panel.depth += panelDepth;
		}
	}
	
	public void AddButton(UIButton button)
	{
		m_ButtonList.Add(button);
	}
	
	public void RemoveButton(UIButton button)
	{
		m_ButtonList.Remove(button);
	}

	/// <summary>
	/// Removes every listed button whose object name matches, not just the first match; the objects
	/// themselves stay in the scene.
	/// </summary>
	public void RemoveButton(string btnName)
	{
		UIButton[] remBtns = GetSearchButtonArray(btnName);
		if(remBtns == null)
		{
			return;
		}
		foreach(UIButton rb in remBtns)
		{
			RemoveButton(rb);
		}
	}

	/// <summary>
	/// 全部のボタンを押下不可にする
	/// </summary>
	public void DisableAllButton()
	{
		m_ButtonList.ForEach(o => {o.isEnabled = false;});
	}

	/// <summary>
	/// 全部のボタンを押下可能にする
	/// </summary>
	public void EnableAllButton()
	{
		m_ButtonList.ForEach(o => {o.isEnabled = true;});
	}

	/// <summary>
	/// ボタンのコンポーネントを取得する
	/// </summary>
	public UIButton GetSearchButton(string buttonName)
	{
		// Matches on the GameObject name and returns the first hit in list order. It returns null
		// when nothing matches or when the name is null or empty.
		if(string.IsNullOrEmpty(buttonName))
		{
			return null;
		}
		
		return m_ButtonList.Find( o => o.name == buttonName );
	}

	/// <summary>
	/// ボタンのコンポーネントを取得する（配列）
	/// </summary>
	public UIButton[] GetSearchButtonArray(string buttonName)
	{
		if(string.IsNullOrEmpty(buttonName))
		{
			Debug.LogWarning("ボタンコンポーネント " + buttonName + " が見つかりません");
			return null;
		}

		// FindAll returns an empty list when nothing matches, so an unknown name yields an empty
		// array rather than null.
		var list = m_ButtonList.FindAll( o => o.name == buttonName );
		if(list != null)
		{
			return list.ToArray();
		}
		
		return null;
	}

	public UIButton[] GetSearchButtonArray(string[] buttonNames)
	{
		if(buttonNames == null || buttonNames.Length == 0)
		{
			return null;
		}
		
		// The result has one slot per name, in the same order, with null where no button matched;
		// for {"A","B"} with only A present it is {A, null}.
		UIButton[] btns = new UIButton[buttonNames.Length];
		for(int i = 0, max = buttonNames.Length ; i < max ; ++i)
		{
			btns[i] = GetSearchButton(buttonNames[i]);
		}
		
		return btns;
	}
	#endregion
	#region ボタンイベント
	/// <summary>
	/// ボタンにイベントメッセージを付与
	/// GUIの親オブジェクトと同じViewである場合向き
	/// </summary>
	public UIButtonViewMessage BindButtonToEventEx(UIButton button, System.Object eventId)
	{
		return BindButtonToEvent(button, eventId, string.Empty, 1.0f, UIButtonViewMessage.Trigger.OnClick);
	}
	
	/// <summary>
	/// ボタンにイベントメッセージを付与
	/// GUIの親オブジェクトと同じViewである場合向き
	/// 値用
	/// </summary>
	public UIButtonViewMessage BindButtonToEventEx(UIButton button, System.Object eventId, int    value)
	{
		// Stores value as a "proc" field on the new component; nothing is added when binding
		// failed and null came back.
		UIButtonViewMessage comp = BindButtonToEvent(button, eventId, string.Empty, 1.0f, UIButtonViewMessage.Trigger.OnClick);
		if(comp != null)
		{
			comp.values.NewField(new sysValue("proc", value));
		}
		
		return comp;
	}
	/// <summary>
	/// ボタンにイベントメッセージを付与
	/// GUIの親オブジェクトと同じViewである場合向き
	/// 値用
	/// </summary>
	public UIButtonViewMessage BindButtonToEventEx(UIButton button, System.Object eventId, string value)
	{
		UIButtonViewMessage comp = BindButtonToEvent(button, eventId, string.Empty, 1.0f, UIButtonViewMessage.Trigger.OnClick);
		if(comp != null)
		{
			// Same as the int overload, but the "proc" field holds a string.
			comp.values.NewField(new sysValue("proc", value));
		}
		
		return comp;
	}

	/// <summary>
	/// ボタンにイベントメッセージを付与
	/// GUIの親オブジェクトと同じViewである場合向き（SEなし）
	/// </summary>
	public UIButtonViewMessage BindButtonToEvent(string buttonName, System.Object eventId)
	{
		return BindButtonToEvent(buttonName, eventId, string.Empty, 1.0f);
	}
	
	/// <summary>
	/// ボタンにイベントメッセージを付与し、OnClickを編集
	/// </summary>
	public UIButtonViewMessage BindButtonToEvent(string buttonName, System.Object eventId, bool enable)
	{
		return BindButtonToEvent(buttonName, eventId, string.Empty, 1.0f, UIButtonViewMessage.Trigger.OnClick, enable);
	}
	
	/// <summary>
	/// ボタンにイベントメッセージを付与
	/// GUIの親オブジェクトと同じViewである場合向き
	/// </summary>
	public UIButtonViewMessage BindButtonToEvent(string buttonName, System.Object eventId, string seKey, float volume = 1.0f)
	{
		return BindButtonToEvent(buttonName, eventId, seKey, volume, UIButtonViewMessage.Trigger.OnClick, true);
	}

	/// <summary>
	/// ボタンにイベントメッセージを付与し、OnClickを編集
	/// </summary>
	public UIButtonViewMessage BindButtonToEvent(string buttonName, System.Object eventId, string seKey, float volume, bool enable)
	{
		return BindButtonToEvent(buttonName, eventId, seKey, volume, UIButtonViewMessage.Trigger.OnClick, enable);
	}
	
	/// <summary>
	/// ボタンにイベントメッセージを付与（全パラメータ指定可）
	/// GUIの親オブジェクトと同じViewである場合向き
	/// </summary>
	public UIButtonViewMessage BindButtonToEvent(string buttonName, System.Object eventId, string seKey, float volume, UIButtonViewMessage.Trigger trigger, bool enable)
	{
		// All name-based single-button overloads end here, and each call binds the first button
		// with that name.
		UIButton button = GetSearchButton(buttonName);
		if(button == null)
		{
			Debug.LogWarning("ボタンコンポーネント " + buttonName + " が見つかりません");
			return null;
		}

		// Disabling happens before binding, so a disabled button still receives its event
		// component and keeps that binding if it is enabled later.
		if(!enable)
		{
			button.isEnabled = false;
		}
		
		return BindButtonToEvent(button, eventId, seKey, volume, trigger);
	}

	/// <summary>
	/// ボタンにイベントメッセージを付与（同じ名前のボタンがある場合一括処理）
	/// </summary>
	public UIButtonViewMessage[] BindButtonToEventArray(string buttonName, System.Object eventId)
	{
		return BindButtonToEventArray(buttonName, eventId, string.Empty, 1.0f, UIButtonViewMessage.Trigger.OnClick);
	}

	/// <summary>
	/// ボタンにイベントメッセージを付与（同じ名前のボタンがある場合一括処理）
	/// </summary>
	public UIButtonViewMessage[] BindButtonToEventArray(string buttonName, System.Object eventId, string seKey, float volume)
	{
		return BindButtonToEventArray(buttonName, eventId, seKey, volume, UIButtonViewMessage.Trigger.OnClick);
	}
	
	/// <summary>
	/// ボタンにイベントメッセージを付与（同じ名前のボタンがある場合一括処理・全パラメータ指定可）
	/// </summary>
	public UIButtonViewMessage[] BindButtonToEventArray(string buttonName, System.Object eventId, string seKey, float volume, UIButtonViewMessage.Trigger trigger)
	{
		// An unmatched name gives an empty array, which the array binder below turns into null.
		UIButton[] buttonArray = GetSearchButtonArray(buttonName);
		if(buttonArray == null)
		{
			return null;
		}
		
		return BindButtonToEvent(buttonArray, eventId, seKey, volume, trigger);
	}
	
	/// <summary>
	/// ボタンにイベントメッセージを付与（複数指定）
	/// </summary>
	public UIButtonViewMessage[] BindButtonToEventArray(string[] buttonNames, System.Object eventId, string seKey, float volume)
	{
		return BindButtonToEventArray(buttonNames, eventId, seKey, volume, UIButtonViewMessage.Trigger.OnClick);
	}
	
	/// <summary>
	/// ボタンにイベントメッセージを付与（複数指定・全パラメータ指定可）
	/// </summary>
	public UIButtonViewMessage[] BindButtonToEventArray(string[] buttonNames, System.Object eventId, string seKey, float volume, UIButtonViewMessage.Trigger trigger)
	{
		// Names that matched nothing leave null slots, which the array binder skips.
		UIButton[] buttonArray = GetSearchButtonArray(buttonNames);
		if(buttonArray == null)
		{
			return null;
		}
		
		return BindButtonToEvent(buttonArray, eventId, seKey, volume, trigger);
	}
	
	/// <summary>
	/// ボタンにイベントメッセージを付与
	/// GUIの親オブジェクトと同じViewである場合向き
	/// </summary>
	public UIButtonViewMessage BindButtonToEvent(UIButton button, System.Object eventId)
	{
		return BindButtonToEvent(button, eventId, string.Empty, 1.0f, UIButtonViewMessage.Trigger.OnClick);
	}
	
	/// <summary>
	/// ボタンにイベントメッセージを付与
	/// GUIの親オブジェクトと同じViewである場合向き
	/// </summary>
	public UIButtonViewMessage BindButtonToEvent(UIButton button, System.Object eventId, string seKey, float volume = 1.0f)
	{
		return BindButtonToEvent(button, eventId, seKey, volume, UIButtonViewMessage.Trigger.OnClick);
	}
	
	/// <summary>
	/// ボタンにイベントメッセージを付与
	/// </summary>
	public UIButtonViewMessage BindButtonToEvent(UIButton button, System.Object eventId, string seKey, float volume, UIButtonViewMessage.Trigger trigger)
	{
		// Each call adds a new UIButtonViewMessage, so binding the same button twice leaves two
		// components on it.
		if(button == null || button.gameObject == null)
		{
			appDebugMenu.LogWarning("failure set >> " + eventId.ToString());
			return null;
		}
		
		UIButtonViewMessage comp = button.gameObject.AddComponent<UIButtonViewMessage>();
		if(comp != null)
		{
			comp.eventGroup = "view";
			// The event type is the owner id, "@", then the event id's ToString; owner "viewA" and
			// an enum value SINGLE give "viewA@SINGLE".
			comp.eventType = m_OwnerId + "@" + eventId.ToString();
			comp.trigger = trigger;
			
			// Without a sound key, no sound setting is made on the component.
			if(!string.IsNullOrEmpty(seKey))
			{
				comp.SetSESetting(seKey ,volume);
			}
		}
		
		return comp;
	}
	
	/// <summary>
	/// ボタンにイベントメッセージを付与（配列対応）
	/// </summary>
	public UIButtonViewMessage[] BindButtonToEvent(UIButton[] buttons, System.Object eventId, string seKey, float volume)
	{
		return BindButtonToEvent(buttons, eventId, seKey, volume, UIButtonViewMessage.Trigger.OnClick);
	}
	
	/// <summary>
	/// ボタンにイベントメッセージを付与（配列対応） 付与のみ
	/// </summary>
	public UIButtonViewMessage[] BindButtonToEvent(UIButton[] buttons, System.Object eventId, string seKey, float volume, UIButtonViewMessage.Trigger trigger)
	{
		// Null or empty input gives null rather than an empty array. Null entries inside are
		// skipped, so the result can be shorter than the input: {A, null} yields one component.
		if(buttons == null || buttons.Length == 0)
		{
			return null;
		}
		
		List<UIButtonViewMessage> list = new List<UIButtonViewMessage>();
		foreach(UIButton b in buttons)
		{
			if(b == null)
			{
				continue;
			}
			
			UIButtonViewMessage comp = b.gameObject.AddComponent<UIButtonViewMessage>();
			comp.eventGroup = "view";
			comp.eventType = m_OwnerId + "@" + eventId.ToString();
			comp.trigger = trigger;
			
			if(!string.IsNullOrEmpty(seKey))
			{
				comp.SetSESetting(seKey ,volume);
			}
			
			list.Add(comp);
		}
		
		return list.ToArray();
	}
	
	/// <summary>
	/// ボタンにイベントメッセージを付与（長押し対応）
	/// </summary>
	public NGUIButtonHoldExtention BindHoldButtonToEvent(string buttonName, System.Object eventId)
	{
		return BindHoldButtonToEvent(buttonName, eventId, NGUIButtonHoldExtention.Trigger.OnClick);
	}
	
	/// <summary>
	/// ボタンにイベントメッセージを付与（長押し対応・トリガー指定可）
	/// </summary>
	public NGUIButtonHoldExtention BindHoldButtonToEvent(string buttonName, System.Object eventId, NGUIButtonHoldExtention.Trigger trigger)
	{
		UIButton button = GetSearchButton(buttonName);
		if(button == null)
		{
			Debug.LogWarning("ボタンコンポーネント " + buttonName + " が見つかりません");
			return null;
		}
		
		return BindHoldButtonToEvent(button, eventId, trigger);
	}

	/// <summary>
	/// ボタンにイベントメッセージを付与（同じ名前のボタンがある場合一括処理）
	/// </summary>
	public NGUIButtonHoldExtention[] BindHoldButtonToEventArray(string buttonName, System.Object eventId)
	{
		return BindHoldButtonToEventArray(buttonName, eventId, NGUIButtonHoldExtention.Trigger.OnClick);
	}
	
	/// <summary>
	/// ボタンにイベントメッセージを付与（同じ名前のボタンがある場合一括処理・トリガー指定可）
	/// </summary>
	public NGUIButtonHoldExtention[] BindHoldButtonToEventArray(string buttonName, System.Object eventId, NGUIButtonHoldExtention.Trigger trigger)
	{
		// An unmatched name gives an empty array here, so this warning path is taken only for a
		// null or empty name; the hold binder then returns an empty array.
		UIButton[] buttonArray = GetSearchButtonArray(buttonName);
		if(buttonArray == null)
		{
			Debug.LogWarning("ボタンコンポーネント " + buttonName + " が見つかりません");
			return null;
		}
		
		return BindHoldButtonToEventArray(buttonArray, eventId, trigger);
	}
	
	/// <summary>
	/// ボタンを取得（長押し限定）
	/// </summary>
	public NGUIButtonHoldExtention GetHoldButton(string buttonName)
	{
		UIButton button = GetSearchButton(buttonName);
		if(button == null)
		{
			Debug.LogWarning("ボタンコンポーネント " + buttonName + " が見つかりません");
			return null;
		}
		
		return GetHoldButton(button);
	}

	/// <summary>
	/// ボタンを取得（長押し限定、同じ名前のボタンがある場合一括処理）
	/// </summary>
	public NGUIButtonHoldExtention[] GetHoldButtonArray(string buttonName)
	{
		UIButton[] buttonArray = GetSearchButtonArray(buttonName);
		if(buttonArray == null)
		{
			Debug.LogWarning("ボタンコンポーネント " + buttonName + " が見つかりません");
			return null;
		}
		
		return GetHoldButtonArray(buttonArray);
	}

	/// <summary>
	/// ボタンにイベントメッセージを付与（長押し対応）
	/// </summary>
	public NGUIButtonHoldExtention BindHoldButtonToEvent(UIButton button, System.Object eventId)
	{
		return BindHoldButtonToEvent(button, eventId, NGUIButtonHoldExtention.Trigger.OnClick);
	}
	
	/// <summary>
	/// ボタンにイベントメッセージを付与（長押し対応・トリガー指定可）
	/// </summary>
	public NGUIButtonHoldExtention BindHoldButtonToEvent(UIButton button, System.Object eventId, NGUIButtonHoldExtention.Trigger trigger)
	{
		// Adds a new hold component on every call, using the same group and event type format as
		// the click binders.
		NGUIButtonHoldExtention comp = button.gameObject.AddComponent<NGUIButtonHoldExtention>();
		comp.eventGroup = "view";
		comp.eventType = m_OwnerId + "@" + eventId.ToString();
		comp.trigger = trigger;
		
		return comp;
	}

	/// <summary>
	/// ボタンにイベントメッセージを付与（配列対応）
	/// </summary>
	public NGUIButtonHoldExtention[] BindHoldButtonToEventArray(UIButton[] buttons, System.Object eventId)
	{
		return BindHoldButtonToEventArray(buttons, eventId, NGUIButtonHoldExtention.Trigger.OnClick);
	}
	
	/// <summary>
	/// ボタンにイベントメッセージを付与（長押し対応・トリガー指定可）
	/// </summary>
	public NGUIButtonHoldExtention[] BindHoldButtonToEventArray(UIButton[] buttons, System.Object eventId, NGUIButtonHoldExtention.Trigger trigger)
	{
		List<NGUIButtonHoldExtention> holds = new List<NGUIButtonHoldExtention>();
		
		foreach(UIButton b in buttons)
		{
			NGUIButtonHoldExtention comp = b.gameObject.AddComponent<NGUIButtonHoldExtention>();
			comp.eventGroup = "view";
			comp.eventType = m_OwnerId + "@" + eventId.ToString();
			comp.trigger = trigger;
			
			holds.Add(comp);
		}
		
		return holds.ToArray();
	}

	/// <summary>
	/// ボタンを取得（長押し限定）
	/// </summary>
	public NGUIButtonHoldExtention GetHoldButton(UIButton button)
	{
		// Adds a hold component with only the "view" group set and no event type, so the caller
		// must configure the rest.
		NGUIButtonHoldExtention comp = button.gameObject.AddComponent<NGUIButtonHoldExtention>();
		comp.eventGroup = "view";
		
		return comp;
	}

	/// <summary>
	/// ボタンを取得（長押し限定・配列対応）
	/// </summary>
	public NGUIButtonHoldExtention[] GetHoldButtonArray(UIButton[] buttons)
	{
		List<NGUIButtonHoldExtention> holds = new List<NGUIButtonHoldExtention>();
		
		foreach(UIButton b in buttons)
		{
			NGUIButtonHoldExtention comp = b.gameObject.AddComponent<NGUIButtonHoldExtention>();
			comp.eventGroup = "view";
			
			holds.Add(comp);
		}
		
		return holds.ToArray();
	}
	#endregion
	#region tweenイベント
	/// <summary>
	/// Tweenイベントを追加
	/// </summary>
	public UITweenViewMessage BindTweenToEvent(string tweenName, System.Object eventId, float targetTime, string seKey, float volume)
	{
		// Searches the hierarchy under RootObject by name and binds the UITweener found on that
		// object. It returns null when no object matches or the object has no UITweener.
		GameObject tweenObj = GameObjectUtil.FindChildAll(RootObject, tweenName, true);
		if(tweenObj != null)
		{
			return BindTweenToEvent(tweenObj.GetComponent<UITweener>(), eventId, targetTime, seKey, volume);
		}
		
		return null;
	}
	/// <summary>
	/// Tweenイベントを追加
	/// </summary>
	public UITweenViewMessage BindTweenToEvent(UITweener tween, System.Object eventId, float targetTime, string seKey, float volume)
	{
		if(tween == null)
		{
			return null;
		}
		
		// The component records the tweener and targetTime, plus a sound setting when a key is
		// given.
		UITweenViewMessage comp = tween.gameObject.AddComponent<UITweenViewMessage>();
		if(comp != null)
		{
			comp.targetTweener = tween;
			comp.targetTime = targetTime;
			
			if(!string.IsNullOrEmpty(seKey))
			{
				comp.SetSESetting(seKey ,volume);
			}
		}
		
		return comp;
	}
	#endregion
	#region collider2Dイベント
	/// <summary>
	/// collider2Dイベントを追加
	/// </summary>
	public UIButtonViewMessage BindCollider2DToEvent(string name, System.Object eventId, string seKey = "", float volume = 1.0f, UIButtonViewMessage.Trigger trigger = UIButtonViewMessage.Trigger.OnClick)
	{
		// Looks the object up by name under RootObject and binds its BoxCollider2D; it returns
		// null when the object or the collider is missing.
		GameObject obj = GameObjectUtil.FindChildAll(RootObject, name);
		if(obj != null)
		{
			return BindCollider2DToEvent(obj.GetComponent<BoxCollider2D>(), eventId, seKey, volume, trigger);
		}
		
		return null;
	}
	/// <summary>
	/// collider2Dイベントを追加
	/// </summary>
	public UIButtonViewMessage BindCollider2DToEvent(BoxCollider2D col2d, System.Object eventId, string seKey, float volume, UIButtonViewMessage.Trigger trigger = UIButtonViewMessage.Trigger.OnClick)
	{
		if(col2d == null)
		{
			return null;
		}
		
		// Uses the same event group, event type format and trigger setup as the button binders,
		// placed on the collider's object.
		UIButtonViewMessage comp = col2d.gameObject.AddComponent<UIButtonViewMessage>();
		if(comp != null)
		{
			comp.eventGroup = "view";
			comp.eventType = m_OwnerId + "@" + eventId.ToString();
			comp.trigger = trigger;
			
			if(!string.IsNullOrEmpty(seKey))
			{
				comp.SetSESetting(seKey ,volume);
			}
		}
		
		return comp;
	}
	#endregion
}
