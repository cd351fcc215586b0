/*
 * Sends NGUI input on a button to a named event group, plays a sound for each event that was
 * actually sent, and adds press-and-hold detection. The chosen Trigger decides which of hover,
 * press, release, click or double-click fires the main event. Separately, Update times a press and
 * fires a hold-start event once it lasts m_HoldCheckTime, and OnPress fires a hold-end event on
 * the release that follows. All three events go through _SendEvent, which adds the fields in
 * values to each message.
 */
using UnityEngine;

/// <summary>
/// NGUIButtonHoldExtention
/// </summary>
public class NGUIButtonHoldExtention : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
		OnDoubleClick
	}

	/// <summary>
	/// Start sets mStarted to true, and OnEnable checks it so the hover refresh is skipped on the
	/// first enable, before Start has run.
	/// </summary>
	bool mStarted = false;
	bool mHighlighted = false;

	/// <summary>
	/// Event group to send the message to.
	/// </summary>
	public string				eventGroup;
	public string				eventType;
	public string				seKeyDefault = string.Empty;

	public float				volumeDefault = 1.0f;

	public string				seKeyHoldStart = string.Empty;
	public float				volumeHoldStart = 1.0f;
	/// <summary>
	/// Stays null until SetHoldEvent is called; together with holdEndEventType it turns all hold
	/// timing on or off through isHoldActive.
	/// </summary>
	private string				holdEventType;

	public string				seKeyHoldEnd = string.Empty;
	public float				volumeHoldEnd = 1.0f;
	private string				holdEndEventType = string.Empty;

	public Trigger				trigger;

	/// <summary>
	/// Seconds a press must last before the hold-start event fires; it is also the divisor of
	/// touchTimeRate.
	/// </summary>
	public float				m_HoldCheckTime = 0.5f;

	private bool				m_IsPressed = false;
	private bool				m_IsDragged = false;
	/// <summary>
	/// Set when the hold fires and cleared only by the next press, so OnClick ignores any click
	/// that arrives after a hold.
	/// </summary>
	private bool				m_IsHolded = false;
	private float				m_Elapse = 0.0f;

	public sysValueList			values = new sysValueList();

	public bool isHoldActive
	{
		get { return !string.IsNullOrEmpty( holdEventType ) || !string.IsNullOrEmpty( holdEndEventType ); }
	}

	public bool isHold
	{
		get { return m_IsHolded; }
	}

	public bool isPressed
	{
		get { return m_IsPressed; }
	}

	public float touchTime
	{
		get { return m_Elapse; }
	}

	/// <summary>
	/// The fraction of the hold delay that has passed, clamped to 0..1; with m_HoldCheckTime 0.5
	/// and 0.2 s pressed it is 0.4.
	/// </summary>
	public float touchTimeRate
	{
		get { return Mathf.Clamp01( m_Elapse / m_HoldCheckTime ); }
	}

	/// <summary>
	/// On re-enable, re-sends the hover state only if the button was highlighted when last hovered,
	/// so a mouse-over or mouse-out trigger can fire again.
	/// </summary>
	void OnEnable () { if (mStarted && mHighlighted) OnHover(UICamera.IsHighlighted(gameObject)); }

	void Awake() { values.Initialize(); }

	// 最初のFrame更新前
	void Start()
	{
		mStarted = true;
	}
	
	// Frame更新
	void Update()
	{
		// Time counts only while pressed, not dragging and not yet held; a drag pauses the count
		// without resetting it. With 0.125 s frames and a 0.5 s delay, the fourth frame reaches
		// 0.5 and fires the hold.
		if( isHoldActive )
		{
			if( m_IsPressed && !m_IsHolded && !m_IsDragged )
			{
				m_Elapse += sysTimerManager.DeltaTime;
				if( m_Elapse >= m_HoldCheckTime )
				{
					m_IsHolded = true;
					HoldSend();
				}
			}
		}
	}

	void OnHover (bool isOver)
	{
		if (enabled)
		{
			if (isOver && trigger == Trigger.OnMouseOver ||
				!isOver && trigger == Trigger.OnMouseOut) Send ();
			mHighlighted = isOver;
		}
	}

	void OnPress (bool isPressed)
	{
		if (enabled)
		{
			if (isPressed && trigger == Trigger.OnPress ||
				!isPressed && trigger == Trigger.OnRelease) Send ();
			// A new press restarts the timer and clears the held state; a release sends hold-end
			// only if the hold actually fired.
			m_IsPressed = isPressed;

			if( m_IsPressed == true )
			{
				m_Elapse = 0.0f;
				m_IsHolded = false;
			}
			else
			{
				if( m_IsHolded == true )
				{
					HoldEndSend();
				}
			}
		}
	}

	void OnClick ()
	{
		if( m_IsHolded == true )
		{
			return;
		}

		if (enabled && trigger == Trigger.OnClick) Send ();
	}

	void OnDoubleClick ()
	{
		if (enabled && trigger == Trigger.OnDoubleClick) Send ();
	}
	
	void OnDragStart()
	{
		m_IsDragged = true;
	}

	void OnDragEnd()
	{
		m_IsDragged = false;
	}
	

	/// <summary>
	/// Send the on-click event.
	/// </summary>
	void Send ()
	{
		if( _SendEvent( eventType ) )
		{
			PlaySound( seKeyDefault , volumeDefault );
		}
	}

	/// <summary>
	/// Send the on-click event.
	/// </summary>
	void HoldSend ()
	{
		if( _SendEvent( holdEventType ) )
		{
			PlaySound( seKeyHoldStart , volumeHoldStart );
		}
	}

	/// <summary>
	/// Send the on-click event.
	/// </summary>
	void HoldEndSend ()
	{
		if( _SendEvent( holdEndEventType ) )
		{
			PlaySound( seKeyHoldEnd , volumeHoldEnd );
		}
	}

	/// <summary>
	/// Returns false for an empty type or when eventGroup names no group, and then the caller plays
	/// no sound. When values has entries, each field is copied into the message through the send
	/// callback.
	/// </summary>
	private bool _SendEvent( string _eventType )
	{
		if ( string.IsNullOrEmpty( _eventType ) )
		{
			return false;
		}

		sysEventController.Group group = sysEventController.GetGroup(eventGroup);
		
		if (group != null)
		{
			if (values.list.Count > 0)
			{
				group.Send(_eventType, (sysEventController.Message p) => {
					for (int i=0; i<values.list.Count; i++)
					{
						p.AddField(values.list[i]);
					}
				});
			}
			else
			{
				group.Send(_eventType);
			}
			return true;
		}
		return false;
	}

	// SE設定 ---- >
	public void SetSESettingDefault(string key, float vol)
	{
		seKeyDefault = key;
		volumeDefault = vol;
	}

	public void SetSESettingDefault(string key)
	{
		SetSESettingDefault(key, volumeDefault);
	}

	public void SetSESettingHoldStart(string key, float vol)
	{
		seKeyHoldStart = key;
		volumeHoldStart = vol;
	}

	public void SetSESettingHoldStart(string key)
	{
		SetSESettingHoldStart(key, volumeHoldStart);
	}

	public void SetSESettingEnd(string key, float vol)
	{
		seKeyHoldEnd = key;
		volumeHoldEnd = vol;
	}

	public void SetSESettingEnd(string key)
	{
		SetSESettingEnd(key, volumeHoldEnd);
	}


	/// <summary>
	/// SE再生
	/// </summary>
	/// <param name="seKey"></param>
	/// <param name="volume"></param>
	void PlaySound(string seKey, float volume)
	{
		if( !string.IsNullOrEmpty( seKey ) )
		{
			sysSoundManager.instance.PlaySE(seKey, volume);
		}
	}
	// < ---- SE設定

	/// <summary>
	/// イベントID設定
	/// </summary>
	/// <param name="viewId"></param>
	///  <param name="eventId"></param>
	public void SetHoldEvent(string viewId, System.Object eventId)
	{
		// Builds keys of the form viewId@eventId, e.g. ("Menu", 3) gives "Menu@3"; eventId must
		// not be null because ToString is called on it.
		holdEventType = viewId + "@" + eventId.ToString();
	}

	public void SetHoldEndEvent( string viewId, System.Object eventId)
	{
		holdEndEventType = viewId + "@" + eventId.ToString();
	}

	/// <summary>
	/// 引数設定
	/// </summary>
	/// <param name="arg"></param>
	public void SetArg(GameObject arg)
	{
		// Every SetArg overload stores into values, which _SendEvent adds to the main, hold-start
		// and hold-end events alike; the overloads without a key pass null.
		values.AddField(null, arg);
	}
	public void SetArg(string arg)
	{
		values.AddField(null, arg);
	}
	public void SetArg(string key, string arg)
	{
		values.AddField(key, arg);
	}
	public void SetArg(int arg)
	{
		values.AddField(null, arg);
	}
	public void SetArg(string key, int arg)
	{
		values.AddField(key, arg);
	}
	public void SetArg(float arg)
	{
		values.AddField(null, arg);
	}
	public void SetArg(string key, float arg)
	{
		values.AddField(key, arg);
	}
}
