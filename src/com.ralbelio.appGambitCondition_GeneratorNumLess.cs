//! ジェネレータから出現した敵数がN未満なら
public class appGambitCondition_GeneratorNumLess : appGambitCondition_ObjectInt
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			if(m_ObjectElement != null &&
				m_ObjectElement.isGimmick == true )
			{
				appGimmickElement gimElem = m_ObjectElement as appGimmickElement;
				if(gimElem != null && gimElem.isGenerator == true)
				{
					// The test is strict: with a count of 3 and N of 3 the result is false.
					// Because a non-generator target gives false here too, Less and Greater are
					// not complements when the target is missing.
					return gimElem.GetGenNum() < m_iValue;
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
		// The labels use the same three cases as Greater: the own element, a named target, or the
		// placeholder when there is no target.
		if( this.m_ObjectElement == this.GetElement() )
		{
			return "自身ジェネレータから出現する敵数 " + m_iValue + "未満";
		}
		else if( this.m_ObjectElement != null )
		{
			return this.m_ObjectElement.GetName() + "ジェネレータから出現する敵数 " + m_iValue + "未満";
		}
		
		return "Xジェネレータから出現する敵数 N 未満";
	}
	//-----------------------------------------------------------
	
	
	
	//-----------------------------------------------------------
	//! 初期化
	public override void Initialize(appGambit gambit, Type type, TableInfo info)
	{
		// This only forwards to base setup.
		base.Initialize(gambit, type, info);
	}
	
	//! 解放
	override public void Release()
	{
		base.Release();	
	}
	//-----------------------------------------------------------
}
