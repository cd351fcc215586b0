/*
 * Shows a floating damage number. Create takes a cached instance, positions it, shows the one of
 * five children named after the Type with the value, and opens it. When opening finishes, OnOpened
 * releases the instance immediately, so each popup lasts one open animation. Hits on the ALLY side
 * tint Default, Critical and High labels red. High hits also give a balloon sprite a random
 * rotation and spawn one of three sound effects.
 */
using System;
using UnityEngine;

[AddComponentMenu("Scripts/Ui/appUIDamageCount")]
public class appUIDamageCount : appUI3D
{
	private class UIDamage
	{
		public GameObject root;

		public UILabel label;

		public UIDamage(GameObject in_root)
		{
			this.root = in_root;
			this.label = in_root.GetComponentInChildren<UILabel>();
		}

		public void SetActivate(bool isActive)
		{
			if (this.root != null)
			{
				this.root.SetActive(isActive);
			}
		}

		public void SetValue(int value)
		{
			if (this.label != null)
			{
				NGUIUtil.SetNumToText(this.label, value);
			}
		}
	}

	public enum Type
	{
		Default,
		Critical,
		Recover,
		High,
		Low,
		Max
	}

	private UISprite m_HighBalloon;

	/// <summary>
	/// Holds the Default through Low entries, indexed by Type; Max is only the count and has no
	/// child.
	/// </summary>
	private appUIDamageCount.UIDamage[] m_Damages = new appUIDamageCount.UIDamage[5];

	private appUIDamageCount.Type m_Type;

	private int m_Value;

	private Vector3 m_Pos = Vector3.zero;

	public bool IsActive
	{
		get
		{
			return base.gameObject.activeSelf;
		}
	}

	public static string key
	{
		get
		{
			return "DmgLabel";
		}
	}

	public static string loadPath
	{
		get
		{
			return "Prefabs/UI/GamePlay/" + appUIDamageCount.key;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		NGUIUtil.ChangeParentNGUI(base.trans, appUIRootContainer.Anchor3D);
		for (int i = 0; i < 5; i++)
		{
			appUIDamageCount.Type type = (appUIDamageCount.Type)i;
			// Each child is found by its enum name, for example Type.Critical looks up "Critical".
			this.m_Damages[i] = new appUIDamageCount.UIDamage(GameObjectUtil.FindChildAll(base.gameObject, type.ToString(), true));
			if (type == appUIDamageCount.Type.High)
			{
				this.m_HighBalloon = GameObjectUtil.FindChildComponentAll<UISprite>(base.gameObject, "HighBalloon", true);
				if (this.m_HighBalloon == null)
				{
					appDebugMenu.LogWarning("high bal null");
				}
			}
		}
		// Applies the Default type with value 0 and side NONE, so the Default child shows in white
		// until Create sets real values.
		this._SetTypeAndValue(this.m_Type, this.m_Value, appObject.Side.NONE);
	}

	private void Update()
	{
		// While TweenPause reports a pause, the position is not reapplied that frame.
		if (base.OpenCloseCtrl.TweenPause(this.isPaused))
		{
			return;
		}
		this.SetPos3D(this.m_Pos);
	}

	private void _SetTypeAndValue(appUIDamageCount.Type type, int value, appObject.Side side)
	{
		// Recover and Low skip this tint and keep their own label colours.
		Color white = Color.white;
		if (side == appObject.Side.ALLY)
		{
			white = Color.red;
		}
		for (int i = 0; i < 5; i++)
		{
			if (this.m_Damages[i] != null)
			{
				if (i != (int)type)
				{
					this.m_Damages[i].SetActivate(false);
				}
				else
				{
					this.m_Damages[i].SetActivate(true);
					this.m_Damages[i].SetValue(value);
					if (type == appUIDamageCount.Type.Critical || type == appUIDamageCount.Type.Default || type == appUIDamageCount.Type.High)
					{
						this.m_Damages[i].label.color = white;
					}
				}
			}
		}
		this.m_Type = type;
		this.m_Value = value;
		if (this.m_Type == appUIDamageCount.Type.High && this.m_HighBalloon != null)
		{
			// Each High hit turns the balloon to a random angle between 0 and 360 degrees around
			// z.
			this.m_HighBalloon.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, UnityEngine.Random.Range(0f, 360f)));
		}
	}

	public void SetPos(Vector3 pos)
	{
		this.m_Pos = pos;
		this.SetPos3D(pos);
	}

	public override void Open()
	{
		// The callback is set before Open so that the finished opening triggers ImmediateRelease.
		base.OpenCloseCtrl.OpenedEvent = new appUiOpenCloseController.EventCallback(this.OnOpened);
		base.OpenCloseCtrl.Open();
		this.CreateSoundEffect();
	}

	private void OnOpened()
	{
		this.ImmediateRelease();
	}

	private void CreateSoundEffect()
	{
		if (this.m_Type == appUIDamageCount.Type.High)
		{
			// Range(0, 10000) excludes 10000, and % 3 + 1 gives 1 to 3, formatted with two digits
			// such as "03".
			int num = UnityEngine.Random.Range(0, 10000) % 3 + 1;
			appEffectFactory.Create("Eff_critical_soundeffect_" + num.ToString("00"), this.m_Pos);
		}
	}

	public static appUIDamageCount Create(Vector3 pos, appUIDamageCount.Type type, int value, appObject.Side side)
	{
		GameObject cacheAlloc = appUIRootContainer.instance.GetCacheAlloc(appUIDamageCount.key);
		if (cacheAlloc == null)
		{
			Debug.LogError("ゲームオブジェクトインスタンス化エラー > " + appUIDamageCount.loadPath);
			return null;
		}
		appUIDamageCount component = cacheAlloc.GetComponent<appUIDamageCount>();
		if (component != null)
		{
			// Position and type must be set before Open, because CreateSoundEffect reads m_Type
			// and m_Pos.
			component.SetPos(pos);
			component._SetTypeAndValue(type, value, side);
			component.Open();
		}
		return component;
	}
}
