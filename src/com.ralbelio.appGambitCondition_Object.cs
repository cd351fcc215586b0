//! 指定オブジェクトが何か状態の時 
public class appGambitCondition_Object : appGambitCondition
{
	/// <summary>
	/// m_ObjectElement is the element being watched. m_ObjectIndex is the stable key that
	/// UpdateValue and Encode use to look the element up again in the area.
	/// </summary>
	protected appObjectElement m_ObjectElement;
	protected int m_ObjectIndex;

	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return "テンプレート";
	}
	//-----------------------------------------------------------
	
	//-----------------------------------------------------------
	//! 初期化
	public override void Initialize(appGambit gambit, Type type, TableInfo info)
	{
		base.Initialize(gambit, type, info);
		
		// The default target is the condition's own element. Subclass ToString methods check for
		// this case to print "自身".
		m_ObjectElement = base.GetElement();
		if(m_ObjectElement != null)
		{
			m_ObjectIndex = m_ObjectElement.GetIndex();
		}
	}

	//! コピー
	public override void Copy(appGambitCondition src)
	{
		base.Copy(src);
		
		appGambitCondition_Object cond = src as appGambitCondition_Object;
		if(cond != null)
		{
			// 同一オブジェクトならそのままでいい
			if( cond.m_ObjectElement == cond.GetElement() )
			{
				// A source that watched its own element makes this copy watch this condition's own
				// element, not the source's. The own element must be non-null for GetIndex.
				this.m_ObjectElement = base.GetElement();
				this.m_ObjectIndex = this.m_ObjectElement.GetIndex();
			}
			else
			{
				// Otherwise both conditions share the same target and index.
				this.m_ObjectElement = cond.m_ObjectElement;
				this.m_ObjectIndex = cond.m_ObjectIndex;	
			}
		}
	}
	
	//! 解放
	override public void Release()
	{
		base.Release();	
	}

	//! 数値を更新する
	public override void UpdateValue()
	{
		// This re-resolves the target from the stored index in the area. If the lookup fails, the
		// target becomes null and the target-based checks above return false.
		m_ObjectElement = base.FindAreaElement(m_ObjectIndex);
	}
	//-----------------------------------------------------------	
	
	//-----------------------------------------------------------
	protected bool isNeutral()
	{
		// This is true only when the target's owner is a chara or a gimmick whose current action
		// type equals appChara's NEUTRAL value. Gimmicks are compared against the chara enum as
		// well, and a missing target gives false.
		bool neutral = false;

		appObjectElement target = m_ObjectElement;
		if (target != null)
		{
			appChara chara = target.GetOwner() as appChara;
			if (chara)
			{
				neutral = (chara.action != null && chara.action.current != null && chara.action.current.type == (int)appChara.Action.Type.NEUTRAL);
			}
			else
			{
				appGimmick gimmick = target.GetOwner() as appGimmick;
				if (gimmick)
				{
					neutral = (gimmick.action != null && gimmick.action.current != null && gimmick.action.current.type == (int)appChara.Action.Type.NEUTRAL);
				}

			}
		}

		return neutral;
	}
	//-----------------------------------------------------------


	//-----------------------------------------------------------
	public void SetGuid(string guid)
	{
		// When the guid is not found, the target becomes null but the old index is kept. A later
		// UpdateValue or Encode can then bring back the previous target.
		m_ObjectElement = FindAreaElement(guid);
		if(m_ObjectElement != null)
		{
			m_ObjectIndex = m_ObjectElement.GetIndex();
		}
	}
	
	/// <summary>
	/// The index is stored even if no element is found, so the target can resolve later through
	/// UpdateValue.
	/// </summary>
	public void SetIndex(int index)
	{
		m_ObjectElement = FindAreaElement(index);
		m_ObjectIndex = index;
	}
	//! Index指定数値設定
	public override void SetValueIndex(int index)
	{
		// This does the same as SetIndex, reached through the base class's value-setter interface.
		m_ObjectElement = FindAreaElement(index);
		m_ObjectIndex = index;
	}

	//! JSONにエンコードする
	public override sysJson Encode()
	{
		sysJson json = base.Encode();
		
		if(json == null)
		{
			json = new sysJson(sysJson.Type.OBJECT);
		}

		// This refreshes m_ObjectElement as a side effect. "guid" is written only if the index
		// still resolves, so an unresolved target encodes with no "guid".
		m_ObjectElement = FindAreaElement(m_ObjectIndex);
		if(m_ObjectElement != null)
		{
			json.AddField("guid", m_ObjectElement.GetGuid());
		}
	
		return json;
	}

	//! JSONからデコードする
	public override void Decode(System.Collections.IDictionary json)
	{
		if(json == null || json.Count == 0)	return;
		
		base.Decode(json);

		// A missing or unknown "guid" leaves the target null and keeps the previous index.
		m_ObjectElement = FindAreaElement(MiniJSONUtil.GetSafeString(json, "guid"));
		if(m_ObjectElement != null)
		{
			m_ObjectIndex = m_ObjectElement.GetIndex();
		}
	}
	//-----------------------------------------------------------
}
