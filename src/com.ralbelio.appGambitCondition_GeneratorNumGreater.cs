//! ジェネレータから出現した敵数がN以上なら
public class appGambitCondition_GeneratorNumGreater : appGambitCondition_ObjectInt
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// The condition needs a target that is a gimmick element configured as a generator.
			// Any other target, including an unresolved one, gives false.
			if(m_ObjectElement != null &&
				m_ObjectElement.isGimmick == true )
			{
				appGimmickElement gimElem = m_ObjectElement as appGimmickElement;
				if(gimElem != null && gimElem.isGenerator == true)
				{
					// The bound is inclusive: with a count of 3 and N of 3 the result is true.
					return gimElem.GetGenNum() >= m_iValue;
				}
			}

			return false;	
		}
	}
	//-----------------------------------------------------------
	
	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		// The wording depends on the target. The own element gives "自身", another element gives its
		// name, and no target gives the placeholder.
		if( this.m_ObjectElement == this.GetElement() )
		{
			return "自身ジェネレータから出現する敵数 " + m_iValue + "以上";
		}
		else if( this.m_ObjectElement != null )
		{
			return this.m_ObjectElement.GetName() + "ジェネレータから出現する敵数 " + m_iValue + "以上";
		}
		
		return "Xジェネレータから出現する敵数 N 以上";
	}
	//-----------------------------------------------------------
	
	
	//-----------------------------------------------------------
	//! 初期化
	public override void Initialize(appGambit gambit, Type type, TableInfo info)
	{
		// This only forwards to base setup and adds nothing.
		base.Initialize(gambit, type, info);
	}
	
	//! 解放
	override public void Release()
	{
		base.Release();	
	}
	//-----------------------------------------------------------
}
