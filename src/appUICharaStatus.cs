/*
 * Shows a status balloon over a character in 3D-anchored UI space, with two balloon children of
 * which the current Type makes at most one visible. Open activates the object and starts the
 * shared open/close controller. The controller's OpenedEvent and ClosedEvent callbacks move the
 * four phase flags from opening to opened, or from closing to closed. While the controller reports
 * opened and not closing, Update counts elapsed time and calls Close once the auto-close duration
 * has passed. When closing finishes, the type is reset to NONE and the object is deactivated.
 */
using System;
using UnityEngine;

[AddComponentMenu("Scripts/Ui/appUICharaStatus")]
public class appUICharaStatus : appUI3D
{
	/// <summary>
	/// Wraps one balloon child, running its tween list from that root; offset keeps the running
	/// total of depth shifts applied to its sprites.
	/// </summary>
	private class UIBalloon
	{
		public GameObject root;
		public NGUITweenList tweens;
		public int offset;

		public UIBalloon(GameObject in_root)
		{
			this.root = in_root;
			this.tweens = new NGUITweenList();
			this.tweens.Initialize(in_root, true);
		}

		public void SetActivate(bool isActive)
		{
			if (this.root != null)
			{
				this.root.SetActive(isActive);
			}
		}

		/// <summary>
		/// Adds offVal to every UISprite under the root, inactive ones included, and accumulates
		/// it; calls of 5 and then -2 leave offset at 3 and each sprite 3 deeper than its prefab
		/// value.
		/// </summary>
		public void SetDepthOffset(int offVal)
		{
			if (this.root == null)
			{
				return;
			}
			UISprite[] componentsInChildren = this.root.GetComponentsInChildren<UISprite>(true);
			if (componentsInChildren != null)
			{
				UISprite[] array = componentsInChildren;
				for (int i = 0; i < array.Length; i++)
				{
					UISprite aSprite = array[i];
					aSprite.depth += offVal;
				}
			}
			this.offset += offVal;
		}
	}

	/// <summary>
	/// ANGER_MAX and POEWR_UP double as indexes 0 and 1 into m_Balloons; MAX and NONE match no
	/// balloon, so SetType with either hides both.
	/// </summary>
	public enum Type
	{
		ANGER_MAX,
		POEWR_UP,
		MAX,
		NONE
	}

	private bool m_IsAutoClose;

	private float m_ElapsedTime;

	private float m_CloseTime;

	private bool m_IsOpening;

	private bool m_IsOpened;

	private bool m_IsClosing;

	private bool m_IsClosed;

	private bool m_IsPlayed;

	/// <summary>
	/// Index 0 holds the "AngerMax" child and index 1 the "PowerUp" child, matching the Type
	/// values; filled in Awake.
	/// </summary>
	private appUICharaStatus.UIBalloon[] m_Balloons = new appUICharaStatus.UIBalloon[2];

	private Vector3 m_Pos = Vector3.zero;

	/// <summary>
	/// The displayed position is always m_Pos plus m_Offset, and either setter recombines them.
	/// </summary>
	private Vector3 m_Offset = Vector3.zero;

	private appUICharaStatus.Type m_Type = appUICharaStatus.Type.NONE;

	public bool IsActive
	{
		get
		{
			return base.gameObject.activeSelf;
		}
	}

	public bool IsAngerMax
	{
		get
		{
			return this.m_Type == appUICharaStatus.Type.ANGER_MAX;
		}
	}

	public bool IsPowerUp
	{
		get
		{
			return this.m_Type == appUICharaStatus.Type.POEWR_UP;
		}
	}

	public bool IsOpening
	{
		get
		{
			return this.m_IsOpening;
		}
	}

	public bool IsOpened
	{
		get
		{
			return this.m_IsOpened;
		}
	}

	public bool IsClosing
	{
		get
		{
			return this.m_IsClosing;
		}
	}

	public bool IsClosed
	{
		get
		{
			return this.m_IsClosed;
		}
	}

	public bool IsPlayed
	{
		get
		{
			return this.m_IsPlayed;
		}
		set
		{
			this.m_IsPlayed = value;
		}
	}

	public static string key
	{
		get
		{
			return "CharaStatus";
		}
	}

	public static string loadPath
	{
		get
		{
			return "Prefabs/UI/GamePlay/" + appUICharaStatus.key;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		NGUIUtil.ChangeParentNGUI(base.trans, appUIRootContainer.Anchor3D);
		this.m_Balloons[0] = new appUICharaStatus.UIBalloon(GameObjectUtil.FindChildAll(base.gameObject, "AngerMax", true));
		this.m_Balloons[1] = new appUICharaStatus.UIBalloon(GameObjectUtil.FindChildAll(base.gameObject, "PowerUp", true));
		// m_Type still holds its NONE default here, so both balloons are hidden, and the whole
		// object then stays inactive until Open.
		this.SetType(this.m_Type);
		this.Deactivate();
		base.OpenCloseCtrl.OpenedEvent = new appUiOpenCloseController.EventCallback(this.OnOpened);
		base.OpenCloseCtrl.ClosedEvent = new appUiOpenCloseController.EventCallback(this.OnClosed);
	}

	private void Update()
	{
		bool flag = true;
		bool flag2 = true;
		// flag is always true, so this only requires the controller to be fully opened; the timer
		// does not advance while opening or closing.
		flag2 &= (base.OpenCloseCtrl.IsOpened == flag);
		flag2 &= !base.OpenCloseCtrl.IsClose;
		if (flag2)
		{
			this.m_ElapsedTime += sysTimerManager.DeltaTime;
			// The check is strict, so with a duration of 2 the close happens on the first frame
			// where elapsed time exceeds 2 seconds.
			if (this.m_IsAutoClose && this.m_ElapsedTime > this.m_CloseTime)
			{
				this.Close();
			}
		}
	}

	private void Activate()
	{
		base.gameObject.SetActive(true);
	}

	private void Deactivate()
	{
		base.gameObject.SetActive(false);
	}

	public void SetType(appUICharaStatus.Type type)
	{
		for (int i = 0; i < 2; i++)
		{
			if (this.m_Balloons[i] != null)
			{
				this.m_Balloons[i].SetActivate(i == (int)type);
			}
		}
		this.m_Type = type;
	}

	public void SetPos(Vector3 pos)
	{
		this.m_Pos = pos;
		// With pos (1,2,0) and offset (0,0.5,0), the label sits at (1,2.5,0).
		this.SetPos3D(this.m_Pos + this.m_Offset);
	}

	public void SetOffset(Vector3 offset)
	{
		this.m_Offset = offset;
		this.SetPos3D(this.m_Pos + offset);
	}

	public void SetAutoClose(bool isEnable, float duration)
	{
		this.m_IsAutoClose = isEnable;
		// Clearing the timer here restarts counting, and OnOpened clears it again, so time is
		// measured from when the open finishes.
		this.m_ElapsedTime = 0f;
		this.m_CloseTime = duration;
	}

	/// <summary>
	/// Shifts both balloons, including the hidden one, so the depth stays the same whichever type
	/// is shown later.
	/// </summary>
	public void SetDepthOffset(int offset)
	{
		if (this.m_Balloons != null)
		{
			appUICharaStatus.UIBalloon[] balloons = this.m_Balloons;
			for (int i = 0; i < balloons.Length; i++)
			{
				appUICharaStatus.UIBalloon uIBalloon = balloons[i];
				uIBalloon.SetDepthOffset(offset);
			}
		}
	}

	public appUICharaStatus.Type GetCurrentType()
	{
		return this.m_Type;
	}

	public override void Open()
	{
		// The object is activated before the controller starts opening it, because Deactivate left
		// it inactive.
		this.Activate();
		base.OpenCloseCtrl.Open();
		this.m_IsOpening = true;
		this.m_IsOpened = false;
		this.m_IsClosing = false;
		this.m_IsClosed = false;
	}

	private void OnOpened()
	{
		this.m_ElapsedTime = 0f;
		this.m_IsOpening = false;
		this.m_IsOpened = true;
	}

	public override void Close()
	{
		base.Close();
		this.m_IsOpening = false;
		this.m_IsOpened = false;
		this.m_IsClosing = true;
		this.m_IsClosed = false;
	}

	protected override void OnClosed()
	{
		base.OnClosed();
		// Resetting to NONE means the next Open shows no balloon until SetType is called again.
		this.SetType(appUICharaStatus.Type.NONE);
		this.Deactivate();
		this.m_IsClosing = false;
		this.m_IsClosed = true;
	}
}
