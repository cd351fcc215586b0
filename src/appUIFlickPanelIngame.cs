/*
 * Tracks one touch at a time by its id. Update asks FindTouch for it, BeginTouch records the start
 * point and runs the operate delegate, CheckSwipe classifies the first move past the threshold,
 * and EndTouch turns a short touch with no swipe into a tap. Nothing runs before Initialize or
 * after Release. The energy bomb fields are kept through Clear and are reset only when the next
 * touch begins.
 */
using System;
using UnityEngine;

/// <summary>
/// The battle's touch panel: reads the first touch from sysInputManager and turns it into
/// swipe (right, left, up, down), tap, hold and flick flags. IsChanged marks a frame with a new
/// swipe or a release; Clear drops the one-frame flags after they were handled.
/// </summary>
[AddComponentMenu("Scripts/Ui/appUIFlickPanelIngame")]
public class appUIFlickPanelIngame : MonoBehaviour
{
	/// <summary>
	/// エナジーボムへの入力の段階
	/// </summary>
	public enum BBInputPhase
	{
		None = 0,
		Start,		// タップ
		Fire,		// フリック
	}

	// スワイプとみなす移動量(画面の高さに対する割合)
	private const float SWIPE_RATE = 0.05f;
	// タップとみなす時間
	private const float TAP_TIME = 0.3f;
	// ホールドとみなす時間
	private const float HOLD_TIME = 0.2f;
	// フリックとみなす時間
	private const float FLICK_TIME = 0.25f;

	private Func<Vector2, bool> m_OperateDelegate = null;
	private bool m_Initialized = false;

	private bool m_Touching = false;
	private bool m_Ignore = false;
	/// <summary>
	/// -1 means no touch is being followed; otherwise it holds the followed TouchInfo.uniqid.
	/// </summary>
	private int m_TouchId = -1;
	private Vector2 m_StartPos = Vector2.zero;
	private float m_TouchTime = 0f;
	/// <summary>
	/// Set once the first swipe is classified, so later movement in the same touch changes no flag
	/// and no hold or tap is reported.
	/// </summary>
	private bool m_Swiped = false;

	public Vector2 CurrentTouchPos = Vector2.zero;
	public bool IsChanged = false;
	public bool IsSwipeOn = false;
	public bool IsLeftOn = false;
	public bool IsTopOn = false;
	public bool IsBottomOn = false;
	public bool IsClickOn = false;
	public bool IsPressOn = false;
	public bool isInputEnergyBomb = false;
	public BBInputPhase getInputEBPhase = BBInputPhase.None;

	public void Initialize()
	{
		m_Initialized = true;
		m_Touching = false;
		m_Ignore = false;
		m_TouchId = -1;
		ResetState();
		Clear();
		ClearEnergyBomb();
	}

	public void Release()
	{
		m_Initialized = false;
		m_OperateDelegate = null;
		ResetState();
		Clear();
		ClearEnergyBomb();
	}

	/// <summary>
	/// タッチ開始時に先に判定させる処理(true なら操作に使わない)
	/// </summary>
	public void SetOperateDelegate(Func<Vector2, bool> func)
	{
		m_OperateDelegate = func;
	}

	/// <summary>
	/// 1回分の入力を消す(押している状態とスワイプの状態は残す)
	/// エナジーボムの入力は次のタッチまで残す(送ったイベントは次のフレームにこれを見る)
	/// </summary>
	public void Clear()
	{
		IsChanged = false;
		IsClickOn = false;
	}

	private void ClearEnergyBomb()
	{
		isInputEnergyBomb = false;
		getInputEBPhase = BBInputPhase.None;
	}

	private void ResetState()
	{
		IsSwipeOn = false;
		IsLeftOn = false;
		IsTopOn = false;
		IsBottomOn = false;
		IsPressOn = false;
		m_Swiped = false;
	}

	void Update()
	{
		if(!m_Initialized)
		{
			return;
		}

		sysInputManager.TouchInfo info = FindTouch();
		// Null means the followed touch is gone, or no touch is followed and none began this
		// frame.
		if(info == null)
		{
			if(m_Touching)
			{
				// 取りこぼした終了
				EndTouch();
			}
			return;
		}

		CurrentTouchPos = info.pos;

		if(!m_Touching)
		{
			BeginTouch(info);
		}
		// An ignored touch adds no time and sets no flag; only its end frame is watched, so that
		// the next touch can be taken.
		if(m_Ignore)
		{
			if(info.isEnd)
			{
				m_Touching = false;
				m_Ignore = false;
				m_TouchId = -1;
			}
			return;
		}

		m_TouchTime += sysTimerManager.DeltaTime;
		CheckSwipe(info.pos);

		// With HOLD_TIME at 0.2, a touch that has not swiped sets IsPressOn on the first frame its
		// time reaches 0.2 s; a swipe clears it and blocks it for the rest of the touch.
		if(!m_Swiped && m_TouchTime >= HOLD_TIME)
		{
			IsPressOn = true;
		}

		if(info.isEnd)
		{
			EndTouch();
		}
	}

	// 追っているタッチ(無ければ新しいタッチ)
	private sysInputManager.TouchInfo FindTouch()
	{
		int count = sysInputManager.touchCount;
		sysInputManager.TouchInfo first = null;
		for(int i = 0; i < count; i++)
		{
			sysInputManager.TouchInfo info = sysInputManager.GetTouchInfo(i);
			if(info == null)
			{
				continue;
			}
			if(m_Touching && info.uniqid == m_TouchId)
			{
				return info;
			}
			if(first == null && info.isBegin)
			{
				first = info;
			}
		}
		// While a touch is followed but its id is missing, null is returned even if another touch
		// began, so EndTouch runs first; otherwise the first beginning touch is taken.
		return m_Touching ? null : first;
	}

	private void BeginTouch(sysInputManager.TouchInfo info)
	{
		m_Touching = true;
		m_TouchId = info.uniqid;
		m_StartPos = info.pos;
		m_TouchTime = 0f;
		ResetState();
		ClearEnergyBomb();
		// Runs after ResetState and ClearEnergyBomb, so even an ignored touch clears the previous
		// touch's flags.
		m_Ignore = (m_OperateDelegate != null && m_OperateDelegate(info.pos));
	}

	private void CheckSwipe(Vector2 pos)
	{
		if(m_Swiped)
		{
			return;
		}
		Vector2 d = pos - m_StartPos;
		// The threshold scales with screen height: on a 1080-pixel screen it is 1080 * 0.05 = 54
		// pixels. Max(1, ...) keeps it positive when the height is zero.
		float limit = Mathf.Max(1, Screen.height) * SWIPE_RATE;
		if(d.magnitude < limit)
		{
			return;
		}
		m_Swiped = true;
		IsChanged = true;
		IsPressOn = false;
		// Ties go horizontal, so a move of (40, -40) counts as a left swipe. IsSwipeOn is the
		// right swipe.
		if(Mathf.Abs(d.x) >= Mathf.Abs(d.y))
		{
			if(d.x > 0f) { IsSwipeOn = true; }
			else         { IsLeftOn = true; }
		}
		else
		{
			if(d.y > 0f)
			{
				IsTopOn = true;
				// 素早く上に払ったらエナジーボム
				if(m_TouchTime <= FLICK_TIME)
				{
					isInputEnergyBomb = true;
					getInputEBPhase = BBInputPhase.Fire;
				}
			}
			else
			{
				IsBottomOn = true;
			}
		}
	}

	private void EndTouch()
	{
		// Computed before ResetState clears m_Swiped. A release after 0.25 s without a swipe is a
		// tap; at 0.35 s it is not, though IsChanged is still set.
		bool tap = !m_Swiped && m_TouchTime <= TAP_TIME;
		m_Touching = false;
		m_TouchId = -1;
		ResetState();
		IsChanged = true;
		if(tap)
		{
			IsClickOn = true;
			getInputEBPhase = BBInputPhase.Start;
		}
	}
}
