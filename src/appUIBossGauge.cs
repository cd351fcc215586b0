/*
 * Shows the life of one boss on a double gauge. Awake finds or adds the appUIDoubleGauge, sets its
 * sprites and sets LerpTime to 1. Setup must be called with a boss before anything is shown: it
 * sets the range to 0..GetLifeMax, sets the value at once with SetValueForce, and picks colours
 * from BossLifeGaugeCount. Update then passes the boss's current life to SetValue every frame. A
 * null boss hides the gauge and makes Setup return false.
 */
using UnityEngine;

public class appUIBossGauge : appUI3D
{

	appUIDoubleGauge m_Gauge;
    appBossElement m_CurrentBossElement = null;
    UISprite m_Back = null;

    readonly Color[] GAUGE_COLORS = new Color[]{
            new Color(0,0,0,0),
            new Color(1f,0.9882353f,0f,1f),
            new Color(0f,0.7294118f,0.039215688f,1f),
            new Color(0f,0.70980394f,1f,1f),
            new Color(0.80784315f, 1f, 0.99215686f, 1f),
            new Color(0.6862745f, 0.3882353f, 1f, 1f),
            new Color(0.5058824f, 0.9764706f, 1f, 1f),
            new Color(0.31764707f, 0.7764706f, 0.5137255f, 1f),
            new Color(1f,0.76862746f, 0.9647059f, 1f)
        };

    /// <summary>
    /// Equals the highest index SetSprite reads from GAUGE_COLORS. SetSprite never reads the
    /// transparent entry at index 0.
    /// </summary>
    public static readonly int GAUGE_MAX = 8;

    protected override void Awake()
	{
		base.Awake();

		m_Gauge = GetComponent<appUIDoubleGauge>();

		if (m_Gauge == null)
		{
			m_Gauge = gameObject.AddComponent<appUIDoubleGauge>();
		}

		if (m_Gauge != null)
		{
			m_Gauge.LerpTime = 1.0f;
			m_Gauge.SetFrontSprite("gauge_bar");
			m_Gauge.SetMiddleDamageSprite("gauge_bar_damage");
			m_Gauge.SetMiddleRecoverSprite("gauge_bar_recover");
		}

        m_Back = GameObjectUtil.FindChildComponentAll<UISprite>(this.gameObject, "gauge_bar_back");
        
	}


	void Update()
	{
		if (!gameObject.activeSelf) return;

		if (m_Gauge != null && m_CurrentBossElement != null)
		{
            m_Gauge.SetValue(m_CurrentBossElement.GetLife(), true);

        }

	}

    public bool Setup(appBossElement boss)
    {
        if (boss != null)
        {
            gameObject.SetActive(true);

            if (m_Gauge != null)
            {
                float lifeVal = boss.GetLife();
                float lifeMax = boss.GetLifeMax();
                m_Gauge.SetMaxMinValue(0, lifeMax);
                m_Gauge.SetValueForce(lifeVal);
            }

            SetSprite(boss.BossLifeGaugeCount);

            m_CurrentBossElement = boss;

            return true;
        }

        gameObject.SetActive(false);
        return false;
    }

    void SetSprite(int index)
    {
        if (m_Gauge != null)
        {
            Color col = Color.white;
            // The front colour comes from GAUGE_COLORS for index 1..8 and is white otherwise. The
            // back sprite shows only from index 2 and uses the colour one step lower. Example:
            // count 3 gives front [3] and back [2]; count 1 gives front [1] and hides the back;
            // count 9 gives a white front and back [8].
            if (index>=1 && index < GAUGE_COLORS.Length)
            {
                col = GAUGE_COLORS[index];
            }

            m_Gauge.SetFrontSpriteColor(col);
        }

        if(m_Back != null)
        {
            if(index-1 >=1)
            {
                m_Back.enabled = true;
                Color col = Color.white;
                if (index-1 >= 1 && index-1 < GAUGE_COLORS.Length)
                {
                    col = GAUGE_COLORS[index-1];
                }

                m_Back.color=col;
            }
            else
            {
                m_Back.enabled = false;
            }
        }        
    }


    public bool IsFinalTargetBoss()
    {
        return (m_CurrentBossElement != null) ? m_CurrentBossElement.IsFinalTargetBoss : false;
    }


}
