/*
 * Shows tips (title, body and banner sprite) under a root object, from a table of appTipsParam.
 * With auto update, Initialize shows the first entry and Update advances one entry every 5 seconds
 * of sysTimerManager.DeltaTime, wrapping around. Without it, one random entry is shown once. Text
 * comes from the "Tips" message set keyed by msgKey.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Ui/appTipsControl")]
public class appTipsControl
{
	public class appTipsParam
	{
		public string msgKey = string.Empty;
		public string bannarName = string.Empty;

		public appTipsParam(string msgKey, string bannar)
		{
			this.msgKey = msgKey;
			this.bannarName = bannar;
		}
	}

	enum Phase
	{
		Open,
		Disp,
		Close,
	}
	
	private const float m_OneTipsTime = 5.0f;

	private float m_Elapse;
	/// <summary>
	/// -1 until Initialize sets it to 0. Only Update advances it.
	/// </summary>
	private int m_Idx = -1;
	private appTipsControl.appTipsParam[] m_ParamTbl;


	private UILabel m_LabelTitle;
	private UILabel m_LabelText;
	private UISprite m_Bannar;
	appMessageParam.CategoryTable m_MsgTbl;

	private bool m_IsAutoUpdate;

	
	public appTipsControl()
	{
		m_MsgTbl = appLocalMessageParam.GetCategoryTable( appLocalMessageParam.Category.UI );
	}
	
	public void Initialize(GameObject rootObj, appTipsControl.appTipsParam[] paramTbl, bool isAutoUpdate)
	{
		m_ParamTbl = paramTbl;
		m_Idx = 0;
		m_LabelTitle = GameObjectUtil.FindChildComponentAll<UILabel>( rootObj, "labelTipTitle" );
		m_LabelText = GameObjectUtil.FindChildComponentAll<UILabel>( rootObj, "labelTipText" );
		m_Bannar = GameObjectUtil.FindChildComponentAll<UISprite>( rootObj, "Banner" );
		m_IsAutoUpdate = isAutoUpdate;

		int t=0;
		if(!isAutoUpdate)
		{
			// Range on ints excludes the upper bound, so t is 0 to Length-1.
			t = UnityEngine.Random.Range(0, paramTbl.Length);
		}	
		SetTipsParam(paramTbl[t]);
	}

	public void Release()
	{
		m_LabelText = null;
		m_LabelTitle = null;
		m_Bannar = null;
	}
	
	public void Update()
	{
		if (!m_IsAutoUpdate)
			return;

		m_Elapse += sysTimerManager.DeltaTime;
		
		if(m_Elapse >= m_OneTipsTime)
		{
			m_Elapse = 0;
			//	次の表示物を決めて表示
			m_Idx = ++m_Idx % m_ParamTbl.Length;
			SetTipsParam(m_ParamTbl[m_Idx]);
		}
	}

	public void SetTipsParam(appTipsControl.appTipsParam param)
	{
		// A null entry, or a missing UI message table, leaves the current tip unchanged.
		if(param == null)
			return;	

		if (m_MsgTbl == null)
			return;

		appMessageParam.MessageSet ms = m_MsgTbl.GetMessageSet("Tips", param.msgKey);
		if(ms != null)
		{
			if(m_LabelTitle != null)
			{
				appMessageParam.Message title = ms.GetMessage("title");
				if(title != null)
				{
					m_LabelTitle.text = title.GetString();
				}
			}
			
			if(m_LabelText != null)
			{
				appMessageParam.Message body = ms.GetMessage("message");
				if(body != null)
				{
					m_LabelText.text = body.GetString();
				}
			}
		}
		
		// An empty banner name keeps the sprite already shown.
		if(m_Bannar != null && !string.IsNullOrEmpty( param.bannarName ) )
		{
			m_Bannar.spriteName = param.bannarName;
		}
	}
}
