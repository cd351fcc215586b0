/*
 * Forwards one chosen NGUI input event (click, hover in or out, press, release or double click) to
 * a named event group as a message, and plays an optional sound effect first. Awake seeds the
 * value list with the sender GameObject, the SetArg overloads add more entries, and Send copies
 * every entry into the outgoing message. mStarted and mHighlighted let a re-enabled button
 * re-check hover.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Button View Message")]
public class UIButtonViewMessage : MonoBehaviour
{
	/// <summary>
	/// An empty or null key means no sound is played.
	/// </summary>
	public string seKey = string.Empty;
	public float  volume = 1.0f;
	public string eventGroup;
	public string eventType;
	public Trigger trigger = Trigger.OnClick;
	public sysValueList values = new sysValueList();
	
	/// <summary>
	/// mStarted marks that Start has run, so an OnEnable that comes before Start does not query
	/// hover. mHighlighted holds the last hover state.
	/// </summary>
	bool mStarted = false;
	bool mHighlighted = false;

	public enum Trigger
	{
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
		OnDoubleClick,
	}
	
	void Awake()
	{
		values.Initialize();
		values.AddField("sender", gameObject );
	}

	void Start ()
	{
		mStarted = true;
	}

	void OnEnable ()
	{
		// When the component is re-enabled after being highlighted, hover is checked again so that
		// an OnMouseOut trigger fires if the pointer left while the component was disabled.
		if (mStarted && mHighlighted)
			OnHover(UICamera.IsHighlighted(gameObject));
	}

	void OnHover (bool isOver)
	{
		if (enabled)
		{
			if ((isOver && trigger == Trigger.OnMouseOver) ||
				(!isOver && trigger == Trigger.OnMouseOut))
			{
				Send();
			}
			// The hover state is recorded even when the trigger does not match.
			mHighlighted = isOver;
		}
	}

	void OnPress (bool isPressed)
	{
		if (enabled)
		{
			if ((isPressed && trigger == Trigger.OnPress) ||
				(!isPressed && trigger == Trigger.OnRelease))
			{
				Send();
			}
		}
	}

	void OnClick ()
	{
		if (enabled && trigger == Trigger.OnClick)
		{
			Send();
		}
	}
	
	void OnDoubleClick ()
	{
		if (enabled && trigger == Trigger.OnDoubleClick)
		{
			Send();
		}
	}
	
	void Send()
	{
		// When no group is found by name, nothing happens, not even the sound.
		sysEventController.Group group = sysEventController.GetGroup(eventGroup);
		if(group != null)
		{
			PlaySound();
			if( values.list.Count > 0 )
			{
				// Entries are added to the message inside the send callback, in list order.
				group.Send(eventType, delegate(sysEventController.Message p)
		    	{
		    		for(int i = 0; i < values.list.Count; ++i)
		    		{
		    			p.AddField( values.list[i] );
		    		}
		    	});
			}
			else
			{
				group.Send(eventType);
			}
		}
	}

	public void SetSESetting(string key, float vol)
	{
		seKey = key;
		volume = vol;
	}
	
	public void SetSESetting(string key)
	{
		// Changes the key but keeps the current volume.
		SetSESetting(key, volume);
	}
	
	void PlaySound()
	{
		if (!string.IsNullOrEmpty(seKey))
		{
			sysMonoSingleton<sysSoundManager>.instance.PlaySE(seKey, volume);
		}
	}
	
	// 引数指定
	public void SetArg( GameObject arg )
	{
		// The overloads without a key pass null as the key.
		values.AddField( null, arg );
	}
	
	public void SetArg( string key, GameObject arg )
	{
		values.AddField( key, arg );
	}
	
	public void SetArg( string arg )
	{
		values.AddField( null, arg );
	}
	
	public void SetArg( string key, string arg )
	{
		values.AddField( key, arg );
	}
	
	public void SetArg( int arg )
	{
		values.AddField( null, arg );
	}
	
	public void SetArg( string key, int arg )
	{
		values.AddField( key, arg );
	}
	
	public void SetArg( float arg )
	{
		values.AddField( null, arg );
	}
	
	public void SetArg( string key, float arg )
	{
		values.AddField( key, arg );
	}

	public void SetArg( bool arg )
	{
		values.AddField( null, arg );
	}
	
	public void SetArg( string key, bool arg )
	{
		values.AddField( key, arg );
	}
}
