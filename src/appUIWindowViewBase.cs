/*
 * Base view for windows built from a loaded prefab. SetupLoadedWindowObject builds the button
 * container from the load request and takes the window list from its root, kept disabled until
 * opened. Opening and closing activate or deactivate that window and move the state machine to
 * "main" or "idle" once the window, or else its background, reports the transition done. If
 * neither exists, the move happens at once. Release destroys the window and then the button
 * container.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// UIウィンドウ系Viewを扱う際のベースクラス
/// </summary>
public class appUIWindowViewBase : sysViewBase
{
	/// <summary>
	/// Keeps a text and a target object name, so text set before the window exists is applied when
	/// SearchLabel finds the label. UILabelExt targets receive tag text and other labels receive
	/// plain text.
	/// </summary>
	protected class LabelExt
	{
		private UILabel label;
		private bool resizeFreely;
		public LabelExt(string in_objName, bool rfFlag) : this(in_objName, string.Empty, rfFlag)
		{
			objName = in_objName;
			resizeFreely = rfFlag;
		}
		
		private string text = string.Empty;
		private string objName = string.Empty;
		public LabelExt(string in_objName, string in_text, bool rfFlag)
		{
			objName = in_objName;
			SetText(in_text);
			resizeFreely = rfFlag;
		}
		
		private void _SetLabel(UILabel in_label)
		{
			label = in_label;
			if(label != null)
			{
				UILabelExt labelExt = label as UILabelExt;
				if(labelExt != null)
				{
					UILabelExtUtil.SetTagText (labelExt, text, false);
				}
				else
				{
					label.text = text;
				}
				// ResizeFreely is reapplied on every write so the label grows to fit its text.
				if(resizeFreely)
				{
					label.overflowMethod = UILabel.Overflow.ResizeFreely;
				}
			}
		}
		
		public void SearchLabel(NGUIWindowBase window)
		{
			if(window == null)
			{
				return;
			}
			
			// Looks the label up by objName in the window's value list; a missing name leaves the
			// text stored for a later lookup.
			_SetLabel(window.valueList.GetFieldUILabel(objName));
		}
		
		public void SetText(string in_text)
		{
			text = in_text;
			if(label != null)
			{
				UILabelExt labelExt = label as UILabelExt;
				if(labelExt != null)
				{
					UILabelExtUtil.SetTagText (labelExt, text, false);
				}
				else
				{
					label.text = text;
				}
				
				if(resizeFreely)
				{
					label.overflowMethod = UILabel.Overflow.ResizeFreely;
				}
			}
		}
	}
	
	private NGUIWindowList m_Window;

	protected NGUIWindowList Window
	{
		get
		{
			return m_Window;
		}
	}

	protected appUIButtonContainer m_BtnContainer;
	private sysValueList m_ValueList;

	/// <summary>
	/// Each AddLabelParam call appends a new entry, and the same key can appear more than once.
	/// </summary>
	protected List<LabelExt> m_Labels = new List<LabelExt>();

	/// <summary>
	/// -1 means no value-list group; GroupSetup then returns without touching the window.
	/// </summary>
	protected int m_ValueListGroupId = -1;

	public appUIWindowViewBase(string id) : base(id)
	{
	}

	protected virtual NGUIWindowBase ActivateWindow()
	{
		return null;
	}

	protected virtual NGUIWindowBase ActivateWindow(string name)
	{
		if(m_Window != null)
		{
			return m_Window.Activate(name);
		}
		
		return null;
	}

	protected virtual NGUIWindowBase GetActiveWindow()
	{
		if(m_Window != null)
		{
			return m_Window.current;
		}
		
		return null;
	}

	protected virtual NGUIWindowBase GetActiveBg()
	{
		if(m_Window != null)
		{
			return m_Window.background;
		}
		
		return null;
	}

	protected void ReleaseWindow()
	{
		if(m_Window != null)
		{
			m_Window.Release();

			// 一応最適化のためにオブジェクトの消滅検討
			UnityEngine.Object.Destroy(m_Window.gameObject);
			m_Window = null;
		}
	}

	protected void DisableWindow()
	{
		if(m_Window != null)
		{
			m_Window.Disable();
		}
	}

	protected NGUIWindowBase DisactivateWindow()
	{
		if(m_Window != null)
		{
			return m_Window.Disactivate();
		}
		
		return null;
	}

	public override void Release()
	{
		// The window goes first, then the base view, then the container, whose Release also
		// destroys its root object.
		ReleaseWindow();

		base.Release();
		if(m_BtnContainer != null)
		{
			m_BtnContainer.Release();
			m_BtnContainer = null;
		}
	}

	/// <summary>
	/// Starts the return and plays the back sound; it returns false in every case.
	/// </summary>
	protected virtual bool OnTouchClose(sysEventController.Message msg)
	{
		OnTouchReturn(null);
		
		appSoundManager.instance.PlaySE("btnBack", 1.0f);

		return false;
	}

	/// <summary>
	/// windowが持つValueListを参照し、GUIの初期設定を行うメソッド
	/// </summary>
	protected void GroupSetup(NGUIWindowBase window)
	{
		if(m_ValueListGroupId == -1)
		{
			return;
		}

		// All group objects are disabled first, so only those in the chosen group, together with
		// the background's list, end up enabled.
		window.DisableGroupObject();

		m_ValueList = window.GetGroupValueListAll(m_ValueListGroupId);
		
		NGUIWindowBase bg = GetActiveBg();
		if(bg != null)
		{
			m_ValueList.Add(bg.valueList);
		}

		// 全グループに作用するオブジェクトのEnable設定
		m_ValueList.EnableGroupObjectAll();
	}
	
	public void AddLabelParam(string key, string text)
	{
		AddLabelParam(key, text, false);
	}
	
	public void AddLabelParam(string key, string text, bool isForceResizeFreely)
	{
		m_Labels.Add(new LabelExt(key, text, isForceResizeFreely));;
	}
	
	protected override void StateLoad_End(sysStateMachine state)
	{
		base.StateLoad_End(state);
	}

	protected void SetupLoadedWindowObject(sysAssetLoader.RequestInfo req)
	{
		if(req == null)
		{
			return;
		}
		
		// The container's owner id is this view's id, so bound events are tagged for this view.
		m_BtnContainer = appUIUtil.SetupButtonContainer(req, GetId());
		if(m_BtnContainer != null)
		{
			// 生成
			m_Window = m_BtnContainer.RootObject.GetComponent<NGUIWindowList>();
			
			// 一度OFFにする
			DisableWindow();
		}
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
		NGUIWindowBase aw = ActivateWindow();
		if(aw != null)
		{
			// Moves to "main" only when the window reports that it has opened.
			aw.AddEvent(NGUIWindowBase.EVENT_OPENED, (_) =>
				{
					state.RequestState("main");
				});
		}
		else
		{
			NGUIWindowBase bg = GetActiveBg();
			if(bg != null)
			{
				bg.AddEvent(NGUIWindowBase.EVENT_OPENED, (_) =>
					{
						state.RequestState("main");
					});
			}
			else
			{
				state.RequestState("main");
			}
		}
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
		// NOP
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		m_OpenEnd = true;
	}

	protected override void StateClose_Begin(sysStateMachine state)
	{
		NGUIWindowBase aw = DisactivateWindow();
		if(aw != null)
		{
			aw.AddEvent(NGUIWindowBase.EVENT_CLOSED, (_) =>
				{
					state.RequestState("idle");
				});
		}
		else
		{
			NGUIWindowBase bg = GetActiveBg();
			// A background that is already closed is not waited on, and idle is requested at once.
			if(bg != null && !bg.IsClosed())
			{
				bg.AddEvent(NGUIWindowBase.EVENT_CLOSED, (_) =>
					{
						state.RequestState("idle");
					});
			}
			else
			{
				state.RequestState("idle");
			}
		}
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
		// NOP
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		m_CloseEnd = true;
	}
}
