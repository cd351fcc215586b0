/*
 * Drives a luck indicator whose value label, max marker, bonus and extra labels and ultimate
 * marker all sit under one root. The constructor activates the root and plays tween group 3.
 * Callers bind the parts with the SetLuck… methods and then call SetLuckValue(luck, bonus, ext),
 * which writes the numbers and picks the visible parts against the system constants luck_max and
 * luck_ultimate.
 */
using UnityEngine;

public class appUILuckIcon
{
	private const int TWEEN_LUCK_ULTIMATE	= 3;

	private GameObject m_Root					= null;

	private UILabel m_LuckValue					= null;
	private GameObject m_LuckMax				= null;
	private UILabel m_LuckBonusValue			= null;
	private UILabel m_LuckExtValue				= null;
	private GameObject m_LuckUltimate			= null;

	private	NGUITweenList m_TweenList			= null;

	private readonly Color LUCK_DEFAULT_COLOR		= new Color(1f, 0.784f, 0f);
	private readonly Color LUCK_MAX_COLOR			= new Color(1f, 0.117f, 0f);

	/// <summary>
	/// When true the main label shows luck alone and the bonus appears separately. When false the
	/// bonus is added into the main number and the bonus label stays hidden.
	/// </summary>
	private bool m_IsDispBonus						= true;

	public appUILuckIcon(GameObject root, bool isDispBonus)
	{
		m_Root = root;
		m_IsDispBonus = isDispBonus;

		if (root != null)
		{
			m_TweenList = new NGUITweenList();
			m_TweenList.Initialize(root, true);
		}
		Activate();
	}

	public GameObject Root
	{
		get
		{
			return m_Root;
		}
	}

	/// <summary>
	/// Plays the ultimate tween group again on every call, not only at construction.
	/// </summary>
	public void Activate()
	{
		if( m_Root != null )
		{
			m_Root.SetActive(true);
		}

		if( m_TweenList != null )
		{
			NGUITweenList.Group group = m_TweenList.GetGroup(TWEEN_LUCK_ULTIMATE);
			if( group != null )
			{
				group.Play(true);
			}
		}
	}

	public void Deactivate()
	{
		if( m_Root != null )
		{
			m_Root.SetActive(false);
		}
	}

	public void SetLuckObjects(string luckLabel, string luckMax, string bonusLuck, string extLuck, string luckUltimate)
	{
		SetLuckLabel(luckLabel);
		SetLuckMax(luckMax);
		SetBonusLuckLabel(bonusLuck);
		SetExtLuckLabel(extLuck);
		SetLuckUltimate(luckUltimate);
	}

	public void SetLuckLabel(string name)
	{
		if( m_Root != null )
		{
			SetLuckLabel(GameObjectUtil.FindChildComponentAll<UILabel>(m_Root,name,true));
		}
	}

	public void SetLuckLabel(UILabel label)
	{
		m_LuckValue = label;
	}

	public void SetLuckMax(string name)
	{
		if( m_Root != null )
		{
			SetLuckMax(GameObjectUtil.FindChildAll(m_Root, name, true));
		}
	}
	
	public void SetLuckMax(GameObject obj)
	{
		m_LuckMax = obj;
	}

	public void SetBonusLuckLabel(string name)
	{
		if( m_Root != null )
		{
			SetBonusLuckLabel(GameObjectUtil.FindChildComponentAll<UILabel>(m_Root,name,true));
		}
	}

	public void SetBonusLuckLabel(UILabel label)
	{
		m_LuckBonusValue = label;
	}

	public void SetExtLuckLabel(string name)
	{
		if( m_Root != null )
		{
			SetExtLuckLabel(GameObjectUtil.FindChildComponentAll<UILabel>(m_Root,name,true));
		}
	}

	public void SetExtLuckLabel(UILabel label)
	{
		m_LuckExtValue = label;
	}

	public void SetLuckUltimate(string name)
	{
		if( m_Root != null )
		{
			SetLuckUltimate(GameObjectUtil.FindChildAll(m_Root, name, true));
		}
	}

	public void SetLuckUltimate(GameObject obj)
	{
		m_LuckUltimate = obj;
	}

	public void SetLuckValue(int luck, int bonus, int ext)
	{
		bool isUltimate = true;

		SetLuckValue(luck, bonus);
		SetLuckExtValue(ext);
		int max = appCommonParam.GetConstInt(appCommonParam.Category.SYSTEM, "luck_max");
		int ultimate = appCommonParam.GetConstInt(appCommonParam.Category.SYSTEM, "luck_ultimate");

		// With luck_max 100 and luck_ultimate 150, luck 90, bonus 10 and ext 20 reach the max
		// (100) but stay below ultimate (120), so the max marker and the ext label show. With ext
		// 50 the total of 150 reaches ultimate, and only the ultimate marker shows.
		bool isMax = (luck+bonus) >= max;
		bool isOverUltimate = (luck+bonus+ext) >= ultimate;

		if( m_LuckValue != null )
		{
			// Of the value label, the max marker and the ultimate marker, exactly one is shown
			// when all three are bound.
			m_LuckValue.gameObject.SetActive(!isMax && !isOverUltimate);
		}
		if( m_LuckMax != null )
		{
			m_LuckMax.SetActive(isMax && !isOverUltimate);
		}
		if( m_LuckExtValue != null )
		{
			// Runs after SetLuckExtValue, which already showed the label for ext > 0; this call
			// also hides it once ultimate is reached.
			m_LuckExtValue.gameObject.SetActive(ext > 0 && !isOverUltimate);
		}
		if( m_LuckUltimate != null )
		{
			m_LuckUltimate.SetActive(isOverUltimate == isUltimate);
		}
		if( m_LuckBonusValue != null )
		{
			m_LuckBonusValue.gameObject.SetActive(bonus > 0 && m_IsDispBonus && !isMax && !isOverUltimate);
			// LUCK_MAX_COLOR marks a displayed positive bonus; otherwise the label gets the
			// default colour.
			m_LuckBonusValue.color = (bonus > 0 && m_IsDispBonus) ? LUCK_MAX_COLOR : LUCK_DEFAULT_COLOR;
		}
	}

	private void SetLuckValue(int luck, int bonus)
	{
		if( m_LuckValue != null )
		{
			// For luck 40 and bonus 5 the label shows "40" with "＋5" when m_IsDispBonus is set,
			// and "45" otherwise.
			int num = m_IsDispBonus ? luck : luck + bonus;
			m_LuckValue.text = num.ToString();
		}
		if( m_LuckBonusValue != null )
		{
			m_LuckBonusValue.text = "＋" + bonus.ToString();
		}
	}

	private void SetLuckExtValue(int ext)
	{
		if( m_LuckExtValue != null )
		{
			m_LuckExtValue.text = "＋" + ext.ToString();
			m_LuckExtValue.gameObject.SetActive(ext > 0);
		}
	}
}
