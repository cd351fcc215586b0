/*
 * Drives one UI's open/close lifecycle over the tween groups found on a GameObject. Open and Close
 * play a group, 0 and 1 by default. The state moves from OPENING or CLOSING to OPENED or CLOSED
 * when that group's last-ending tween finishes, or at once when the group or the tween list is
 * missing. Reaching OPENED fires the opened callback and then plays the middle group, 2 unless
 * changed. Starting one direction disables the other direction's tweens first. Initialize must run
 * before use: it builds the tween list and forces the closed state.
 */
using UnityEngine;

/// <summary>
/// UIの開閉コントローラー
/// </summary>
[AddComponentMenu("Scripts/Ui/appUiOpenCloseController")]
public class appUiOpenCloseController
{
	public delegate void EventCallback();

	public static readonly int CLOSE_TWEEN_GROUP_ID = 1;// UIを閉じるタイミング
	public static readonly int OPEN_TWEEN_GROUP_ID = 0;	// UIを開くタイミング
	public static readonly int OPENED_TWEEN_GROUP_ID = 2;	// UI開き終わったタイミング

	// 開閉以外のトゥイーングループ
	public enum OpenCloseType
	{
		CONTENTS = 3,	// 開きと同時に中身を出す（views play it right after Open）
	}

	//--------- メンバー変数

	enum STATE
	{
		OPENING, 	// 開きはじめ(Tweenが終わると Open にかわる)
		OPENED, 	// 開き終わっている
		CLOSING, 	// 閉じはじめ(Tweenが終わると Closed にかわる)
		CLOSED, 	// 閉じている
	}

	private NGUITweenList m_TweenList;
	/// <summary>
	/// Starts CLOSED; Initialize sets it again through OnClosed.
	/// </summary>
	STATE m_State = STATE.CLOSED;

	public NGUITweenList TweenList { get { return m_TweenList; } }

	public bool IsOpening {  get { return m_State == STATE.OPENING; } }
	public bool IsOpened { get { return m_State == STATE.OPENED; } }
	/// <summary>
	/// Counts an open in progress as open; IsClose likewise counts closing as closed.
	/// </summary>
	public bool IsOpen { get { return m_State == STATE.OPENED || m_State == STATE.OPENING; } }
	
	public bool IsClosing {  get { return m_State == STATE.CLOSING; } }
	public bool IsClosed { get { return m_State == STATE.CLOSED; } }
	public bool IsClose { get { return m_State == STATE.CLOSED || m_State == STATE.CLOSING; } }

	bool m_DontPlayMiddleTween = false;

	EventCallback m_OpenedCallback;
	EventCallback m_ClosedCallback;

	// 開いている状態にするイベントコールバック
	public EventCallback OpenedEvent
	{
		set { m_OpenedCallback = value; }
	}

	// 閉じている状態にするコールバック
	public EventCallback ClosedEvent
	{
		set { m_ClosedCallback = value; }
	}

	/// <summary>
	/// 開きトゥイーンが終わる時に、中間トゥイーンを再生しない
	/// </summary>
	public bool DontPlayMiddleTween
	{
		set { m_DontPlayMiddleTween = value; }
	}

	public int middleTweenGroupId
	{
		set { m_MiddleTweenGroupId = value; }
	}

	public appUiOpenCloseController()
	{
		// The middle group defaults to the opened group id 2; middleTweenGroupId can point it at
		// another group.
		m_MiddleTweenGroupId = OPENED_TWEEN_GROUP_ID;
	}

	public bool TweenPause(bool isPaused)
	{
		return m_TweenList.TweenPause(isPaused);
	}

	//--------------------------------------
	// 初期処理
	// prefab としてその UI のコンポーネントを以下にセットしておき
	// Initialize で使う
	//--------------------------------------
	public void Initialize(GameObject gobj)
	{
		Initialize(gobj, false);
	}

	public void Initialize(GameObject gobj, bool includeInactive)
	{
		m_TweenList = new NGUITweenList();
		// The closed state is forced once the list is built, and a closed callback that is already
		// set fires here.
		m_TweenList.Initialize(gobj, includeInactive);

		// 閉じた状態にする
		OnClosed();
	}

	/// <summary>
	/// 開放.
	/// </summary>
	public void Release()
	{
		if (m_TweenList != null)
		{
			m_TweenList.Release();
			m_TweenList = null;
		}
	}

	/// <summary>
	/// 中のUIの開く処理を行う
	/// </summary>
	public void Open()
	{
		Open(OPEN_TWEEN_GROUP_ID);
	}

	public void Open(int tweenGroupId)
	{
		// 閉じている途中なら閉じトゥイーンを止めておく
		if (m_State == STATE.CLOSING && TweenList != null && m_ClosedGroupId != -1)
		{
			// Tweens of the group last played by Close are disabled rather than reset, so they
			// stop where they are.
			NGUITweenList.Group closeGroup = TweenList.GetGroup(m_ClosedGroupId);
			if (closeGroup != null && closeGroup.tweens != null)
			{
				for (int i = 0, max = closeGroup.tweens.Length; i < max; i++)
				{
					if (closeGroup.tweens[i] != null)
					{
						closeGroup.tweens[i].enabled = false;
					}
				}
			}
		}

		m_State = STATE.OPENING;

		// トゥイーンを行う開くパラメーターのグループIDを指定する場合
		if (this.TweenList != null)
		{
			// OPEN_TWEEN_GROUP_ID のトゥイーンをすべて開く
			NGUITweenList.Group group = this.TweenList.GetGroup(tweenGroupId);
			if (group != null)
			{
				// 一番時間が長いものを選んで終わったら変わりたいので
				UITweener[] tweens = group.tweens;
				UITweener lastTween = null;
				// Picks the tween that ends last by delay plus duration: delay 0.2 with duration
				// 0.5 (ends at 0.7) beats delay 0 with duration 0.6 (ends at 0.6). On a tie the
				// earlier tween is kept.
				for (int i = 0; tweens != null && i < tweens.Length; i++)
				{
					if (lastTween == null)
						lastTween = tweens[i];
					else if (tweens[i].delay + tweens[i].duration > lastTween.delay + lastTween.duration)
						lastTween = tweens[i];
				}

				// Only the last-ending tween signals completion, so OPENED is reached once the
				// whole group has finished.
				if (lastTween != null)
				{
					// 最大値をもつものが終わったら、実際に開いた状態になるようにする
					lastTween.SetOnFinished(()
					=>
					{
						OnOpened();
					});
				}

				group.Play(true);

				// Remembered so a Close during the opening can stop exactly this group.
				m_OpenedGroupId = tweenGroupId;
			}
			// トリガーテーブルが割り当ててないときは
			else
			{
				// 実開き状態を偽造する
				OnOpened();
			}
		}
		// 処理を行うたwねもがない場合は
		else
		{
			// 実開き状態を偽造する
			OnOpened();
		}
	}
	int m_OpenedGroupId = -1;
	int m_ClosedGroupId = -1;

	protected void OnOpened()
	{
		// State is set before the callback, so handlers already see IsOpened as true.
		m_State = STATE.OPENED;

		if (m_OpenedCallback != null)
		{
			m_OpenedCallback();
		}

		// 開いた時は中間再生を行う
		StartMiddle();
	}

	/// <summary>
	/// 中のUIの閉じる処理を行う
	/// </summary>
	public void Close()
	{
		Close(CLOSE_TWEEN_GROUP_ID);
	}

	public void Close(int tweenGroupId)
	{
		// 開いている途中なら開きトゥイーンを止めておく
		if (m_State == STATE.OPENING)
		{
			if (TweenList != null)
			{
				// Disabling the open tweens keeps their finish callback from running while the UI
				// is closing.
				if (m_OpenedGroupId != -1)
				{
					NGUITweenList.Group group = this.TweenList.GetGroup(m_OpenedGroupId);
					if (group != null)
					{
						UITweener[] tweens = m_TweenList.GetGroup(m_OpenedGroupId).tweens;
						if (tweens != null)
						{
							for (int i = 0, max = tweens.Length; i < max; i++)
							{
								if (tweens[i] != null)
								{
									tweens[i].enabled = false;
								}
							}
						}
					}
				}
			}
		}

		CloseOnly(tweenGroupId);
	}

	/// <summary>
	/// Unlike Close, this does not stop any opening tweens; the state becomes CLOSING at once.
	/// </summary>
	public void CloseOnly(int tweenGroupId)
	{
		m_State = STATE.CLOSING;

		// トゥイーンを行う開くパラメーターのグループIDを指定する場合
		if (TweenList != null)
		{
			// CLOSE_TWEEN_GROUP_ID のトゥイーンをすべて閉じる
			NGUITweenList.Group group = TweenList.GetGroup(tweenGroupId);
			if (group != null)
			{
				// 一番時間が長いものを選んで終わったら変わりたいので
				UITweener[] tweens = group.tweens;
				UITweener lastTween = null;
				for (int i = 0; tweens != null && i < tweens.Length; i++)
				{
					if (lastTween == null)
						lastTween = tweens[i];
					else if (tweens[i].delay + tweens[i].duration > lastTween.delay + lastTween.duration)
						lastTween = tweens[i];
				}
				if (lastTween != null)
				{
					// 最大値をもつものが終わったら、実際に閉じた状態になるようにする
					lastTween.SetOnFinished(()
					=>
					{
						OnClosed();
					});
				}
				group.Play(true);

				// Remembered so an Open during the closing can stop exactly this group.
				m_ClosedGroupId = tweenGroupId;
			}
			// トリガーテーブルが割り当ててないときは
			else
			{
				// 実閉じ状態を偽造する
				OnClosed();
			}
		}
		// 処理を行うたwねもがない場合は
		else
		{
			// 実閉じ状態を偽造する
			OnClosed();
		}
	}

	protected void OnClosed()
	{
		// Also reached directly from Initialize and whenever no close group or tween list exists.
		m_State = STATE.CLOSED;
		if (m_ClosedCallback != null)
		{
			m_ClosedCallback();
		}
	}

	int m_MiddleTweenGroupId = -1;
	/// <summary>
	/// 中間再生
	/// </summary>
	private void StartMiddle()
	{
		// コンポーネントにあったら中間Tweenを開始する
		if (!m_DontPlayMiddleTween && TweenList != null)
		{
			// OpenedGroupId のトゥイーンをすべて開く
			NGUITweenList.Group group = TweenList.GetGroup(m_MiddleTweenGroupId);
			if (group != null)
			{
				group.Play(true, true);
			}
		}
	}

	public void StopMiddle()
	{
		// Does nothing when middle tweens are switched off through DontPlayMiddleTween.
		if (!m_DontPlayMiddleTween)
		{
			NGUITweenList.Group group = TweenList.GetGroup(m_MiddleTweenGroupId);
			if (group != null)
			{
				UITweener[] tweens = group.tweens;
				if (tweens != null)
				{
					// Disables rather than resets, so ResumeMiddle continues from the same point.
					for (int i = 0, max = tweens.Length; i < max; i++)
					{
						if (tweens[i] != null)
						{
							tweens[i].enabled = false;	// シンプルに切ってしまえ
						}
					}
				}
			}
		}
	}

	public void ResumeMiddle()
	{
		if (!m_DontPlayMiddleTween)
		{
			NGUITweenList.Group group = TweenList.GetGroup(m_MiddleTweenGroupId);
			if (group != null)
			{
				UITweener[] tweens = group.tweens;
				if (tweens != null)
				{
					for (int i = 0, max = tweens.Length; i < max; i++)
					{
						if (tweens[i] != null)
						{
							tweens[i].enabled = true;	// シンプルに入れる
						}
					}
				}
			}
		}
	}

	public void Reset(int tweenGroupId)
	{
		NGUITweenList.Group group = TweenList.GetGroup(tweenGroupId);
		if (group != null)
		{
			UITweener[] tweens = group.tweens;
			if (tweens != null)
			{
				for (int i = 0, max = tweens.Length; i < max; i++)
				{
					if (tweens[i] != null)
					{
						// Puts each tween back at its start value without playing it.
						tweens[i].ResetToBeginning();
					}
				}
			}
		}
	}

	public bool IsPlaying(int tweenGroupId)
	{
		if (TweenList == null)
		{
			return false;
		}
		NGUITweenList.Group group = TweenList.GetGroup(tweenGroupId);

		if (group != null)
		{
			// True while the group reports enabled tweens; false for an unknown id or when there
			// is no tween list.
			return group.IsEnable();
		}
		else
		{
			return false;
		}
	}
}
