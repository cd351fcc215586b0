/*
 * Wraps an NGUI UIDragObject to limit the drag axis, clamp one-sided drags at a base position,
 * spring back on release and rotate with how far it has been dragged. Initialize, run from Awake,
 * sets the drag axis, records the base position and registers callbacks when the drag object is a
 * UIDragObjectExt. It also builds a two-state machine that Update steps every frame. Press,
 * release and drag callbacks run the registered action lists in order. Press then requests the
 * drag state and release requests idle. While idle, the rotation follows the current position each
 * frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class appUIDragObject : MonoBehaviour
{
	public enum DraggableDirection
	{
		Horizontal,
		Vertical,
		Left,
		Right,
		Up,
		Down,
		Free,
	}

	/// <summary>
	/// Strength passed to SpringPanel.Begin when returning to the base position.
	/// </summary>
	private const float RETURN_STRENGTH = 5.0f;
	[SerializeField]
	private UIDragObject m_DragObject;
	[SerializeField]
	private DraggableDirection m_Direction;
	[SerializeField]
	private bool m_IsAutoReturn = false;
	[SerializeField]
	private int m_Group = 0;
	[SerializeField]
	private int m_PriorityInGroup = 0;
	/// <summary>
	/// value is the distance at which the drag rate reaches 1. A disabled option or a value of zero
	/// or less makes the rate 0 and SetDragRate do nothing.
	/// </summary>
	[SerializeField]
	private ExtendOption m_DragEnd = new ExtendOption();
	/// <summary>
	/// value is the z angle in degrees reached at rate 1.
	/// </summary>
	[SerializeField]
	private ExtendOption m_RotateFromRate = new ExtendOption();

	private Transform m_TargetTrans;
	private Vector3 m_BasePos = Vector3.zero;
	private Quaternion m_RotateEndQuat = Quaternion.identity;
	private SpringPanel m_SpringPanel;
	private BoxCollider2D m_DragCollider;

	private sysStateMachine m_State;
	/// <summary>
	/// Id returned by AddState for the drag state, compared against the current state by
	/// isDragging.
	/// </summary>
	private int m_DragState = -1;

	private List<System.Action> m_OnPressList = new List<System.Action>();
	private List<System.Action> m_OnReleaseList = new List<System.Action>();
	private List<System.Action> m_OnDraggingList = new List<System.Action>();

	public int group { get { return m_Group; } }
	public int priorityInGroup { get { return m_PriorityInGroup; } }
	public bool isDragging { get { return m_State.GetCurrentState() == m_DragState; } }
	public bool isSpring { get { return (m_SpringPanel != null)?m_SpringPanel.enabled:false; } }
	
	void Awake()
	{
		Initialize();
	}

	void Update()
	{
		m_State.Update();
	}

	private void Initialize()
	{
		if(m_DragObject == null)
		{
			m_DragObject = GetComponent<UIDragObject>();
			if(m_DragObject == null)
			{
				// Falls back to a UIDragObject on a child when none is on this object.
				m_DragObject = GetComponentInChildren<UIDragObject>();
			}
		}

		switch(m_Direction)
		{
			default:																
				break;

			case DraggableDirection.Horizontal:
			case DraggableDirection.Left:
			case DraggableDirection.Right:
				m_DragObject.dragMovement = Vector3.right;
				break;

			case DraggableDirection.Vertical:
			case DraggableDirection.Up:
			case DraggableDirection.Down:
				m_DragObject.dragMovement = Vector3.up;
				break;

			case DraggableDirection.Free:
				m_DragObject.dragMovement = Vector3.one;
				break;
		}

		// One-sided directions turn off UIDragObject's drag effect, and CalcPos clamps their
		// position.
		if(HasLimit())
		{
			m_DragObject.dragEffect = UIDragObject.DragEffect.None;
		}
		
		// The press, release and drag lists are invoked from drags only through a UIDragObjectExt.
		// With a plain UIDragObject, only direct calls to the handlers run them.
		UIDragObjectExt tmp = m_DragObject as UIDragObjectExt;
		if(tmp != null)
		{
			tmp.SetOnPress(OnPressDragObject);
			tmp.SetOnRelease(OnReleaseDragObject);
			tmp.SetOnDrag(OnDragging);
		}
		
		m_TargetTrans	= m_DragObject.transform;
		// The base position, taken once here, is the reference for clamping, the drag rate,
		// SetDragRate and the return spring.
		m_BasePos		= m_TargetTrans.localPosition;

		m_DragCollider	= m_DragObject.GetComponent<BoxCollider2D>();

		// Press stops a running return spring, and release starts a new one toward the base.
		if(m_IsAutoReturn)
		{
			AddPressEvent(DisableSpringPanel);
			AddReleaseEvent(ReturnToBase);
		}
		
		AddDraggingEvent(CalcPos);

		if(m_RotateFromRate.isEnable)
		{
			// Example: a value of 30 and a rate of 0.5 give a 15-degree z rotation.
			m_RotateEndQuat = Quaternion.Euler(0.0f, 0.0f, m_RotateFromRate.value);
		}

		m_State = new sysStateMachine();
		// Updating the rotation every idle frame keeps it in step while the return spring moves
		// the object.
		m_State.AddState(0, "idle",	null, StateIdle_Main, null);
		m_DragState = m_State.AddState(0, "drag", StateDrag_Begin, StateDrag_Main, StateDrag_End);
		m_State.Reset("idle");
	}

	private void StateIdle_Main(sysStateMachine state)
	{
		SetRotate(GetDragRate());
	}

	private void StateDrag_Begin(sysStateMachine state)
	{
	}

	private void StateDrag_Main(sysStateMachine state)
	{
	}

	private void StateDrag_End(sysStateMachine state)
	{
	}

	public void OnPressDragObject()
	{
		for(int i = 0; i < m_OnPressList.Count; i++)
		{
			m_OnPressList[i]();
		}

		// Listeners run before the state change is requested.
		m_State.RequestState("drag");
	}

	public void OnReleaseDragObject()
	{
		for(int i = 0; i < m_OnReleaseList.Count; i++)
		{
			m_OnReleaseList[i]();
		}

		m_State.RequestState("idle");
	}

	public void OnDragging()
	{
		for(int i = 0; i < m_OnDraggingList.Count; i++)
		{
			m_OnDraggingList[i]();
		}
	}

	public void AddPressEvent(System.Action method)
	{
		m_OnPressList.Add(method);
	}

	public void AddReleaseEvent(System.Action method)
	{
		m_OnReleaseList.Add(method);
	}

	public void AddDraggingEvent(System.Action method)
	{
		m_OnDraggingList.Add(method);
	}
	
	private Vector3 GetCalcPos()
	{
		Vector3 pos = m_TargetTrans.localPosition;
		switch(m_Direction)
		{
			case DraggableDirection.Left:
				// Example: with base x 0, a position of x 25 is clamped to 0, x -40 stays, and y
				// is reset to the base.
				pos.x = Mathf.Min(pos.x, m_BasePos.x);
				pos.y = m_BasePos.y;
				return pos;

			case DraggableDirection.Right:
				pos.x = Mathf.Max(pos.x, m_BasePos.x);
				pos.y = m_BasePos.y;
				return pos;

			// Up keeps y at or below the base. This matches GetDragRate, which measures Up as
			// negative y, and SetDragRate, which moves Up toward negative y.
			case DraggableDirection.Up:
				pos.y = Mathf.Min(pos.y, m_BasePos.y);
				pos.x = m_BasePos.x;
				return pos;

			case DraggableDirection.Down:
				pos.y = Mathf.Max(pos.y, m_BasePos.y);
				pos.x = m_BasePos.x;
				return pos;
		}

		return pos;
	}

	public void DisableSpringPanel()
	{
		if(m_SpringPanel != null)
		{
			m_SpringPanel.enabled = false;
		}
	}

	private void ReturnToBase()
	{
		// The returned spring is kept so DisableSpringPanel and SetDragRate can stop it.
		m_SpringPanel = SpringPanel.Begin(m_DragObject.gameObject, m_BasePos, RETURN_STRENGTH);
	}
	private void SetPos(Vector3 pos)
	{
		m_TargetTrans.localPosition = pos;
	}

	private void SetRotate(float rate)
	{
		if(!m_RotateFromRate.isEnable)
		{
			return;
		}

		// Quaternion.Lerp clamps the rate to 0..1, so rotation stops at the full angle past the
		// drag end.
		m_TargetTrans.localRotation = Quaternion.Lerp(Quaternion.identity, m_RotateEndQuat, rate);
	}

	/// <summary>
	/// Example: for Left with value 100, a rate of 0.3 puts x at base minus 30. Horizontal,
	/// Vertical and Free return without moving.
	/// </summary>
	public void SetDragRate(float rate)
	{
		if(!m_DragEnd.isEnable
		|| m_DragEnd.value <= 0.0f)
		{
			return;
		}

		Vector3 pos = m_BasePos;

		switch(m_Direction)
		{
			case DraggableDirection.Horizontal:
			case DraggableDirection.Vertical:
			case DraggableDirection.Free:
				return;
			
			case DraggableDirection.Left:
				pos.x -= m_DragEnd.value * rate;
				break;
			
			case DraggableDirection.Right:
				pos.x += m_DragEnd.value * rate;
				break;

			case DraggableDirection.Up:
				pos.y -= m_DragEnd.value * rate;
				break;

			case DraggableDirection.Down:
				pos.y += m_DragEnd.value * rate;
				break;
		}
		
		m_TargetTrans.localPosition = pos;
		SetRotate(rate);

		// Stops any return spring so it does not pull the object away from the set position.
		if(m_SpringPanel != null)
		{
			m_SpringPanel.enabled = false;
		}
	}

	public void SetColliderEnable(bool isEnable)
	{
		if(m_DragCollider != null)
		{
			m_DragCollider.enabled = isEnable;
		}
	}
	
	public void CalcPos()
	{
		// Only one-sided directions are clamped. The others keep wherever the drag left them.
		if(HasLimit())
		{
			Vector3 pos = GetCalcPos();
			m_TargetTrans.localPosition = pos;
		}

		SetRotate(GetDragRate());
	}

	public UIDragObject GetDragObject()
	{
		return m_DragObject;
	}

	public UIDragObjectExt GetDragObjectExt()
	{
		return m_DragObject as UIDragObjectExt;
	}
	
	public float GetDragRate()
	{
		if(!m_DragEnd.isEnable
		|| m_DragEnd.value <= 0.0f)
		{
			return 0.0f;
		}

		Vector3 pos = m_TargetTrans.localPosition - m_BasePos;

		float movedDistance = 0.0f;
		switch(m_Direction)
		{
			case DraggableDirection.Horizontal:
				movedDistance = Mathf.Abs(pos.x);
				break;
			
			case DraggableDirection.Left:
				// Only leftward movement counts: an offset of -30 gives 30, and +20 gives 0.
				movedDistance = Mathf.Abs(Mathf.Min(pos.x, 0.0f));
				break;
			
			case DraggableDirection.Right:
				movedDistance = Mathf.Max(pos.x, 0.0f);
				break;

			case DraggableDirection.Vertical:
				movedDistance = Mathf.Abs(pos.y);
				break;

			case DraggableDirection.Up:
				movedDistance = Mathf.Abs(Mathf.Min(pos.y, 0.0f));
				break;

			case DraggableDirection.Down:
				movedDistance = Mathf.Max(pos.y, 0.0f);
				break;

			// Free has no single axis and always gives 0.
			default:
				return 0.0f;
		}

		if(movedDistance <= 0.0f)
		{
			return 0.0f;
		}

		// Example: value 100 and moved 30 give 0.3. The rate is not capped, so 150 gives 1.5.
		return movedDistance / m_DragEnd.value;
	}

	private bool HasLimit()
	{
		switch(m_Direction)
		{
			case DraggableDirection.Left:
			case DraggableDirection.Right:
			case DraggableDirection.Up:
			case DraggableDirection.Down:
				return true;

			default:
				return false;
		}
	}

	/// <summary>
	/// Enable flag with a value, serialized so both can be set in the inspector.
	/// </summary>
	[System.Serializable]
	private class ExtendOption
	{
		public bool isEnable;
		public float value;
	}
}
