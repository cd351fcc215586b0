//! ジェネレータから出現した敵数が最大ならTrue
public class appGambitCondition_GeneratorNumMax : appGambitCondition_Object
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// The same generator checks apply as for the count conditions, but there is no N. The
			// limit is the generator's own totalMax.
			if(m_ObjectElement != null &&
				m_ObjectElement.isGimmick == true )
			{
				appGimmickElement gimElem = m_ObjectElement as appGimmickElement;
				if(gimElem != null && gimElem.isGenerator == true)
				{
					// The comparison is >=, so a count above totalMax also counts as maximum.
					return gimElem.GetGenNum() >= gimElem.generator.totalMax;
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
		// The labels use the same three cases: the own element, a named target, or the
		// placeholder.
		if( this.m_ObjectElement == this.GetElement() )
		{
			return "自身ジェネレータから出現する敵数最大";
		}
		else if( this.m_ObjectElement != null )
		{
			return this.m_ObjectElement.GetName() + "ジェネレータから出現する敵数最大";
		}
		
		return "Xジェネレータから出現する敵数最大";
	}
	//-----------------------------------------------------------
	
	
	//-----------------------------------------------------------
	//! 初期化
	public override void Initialize(appGambit gambit, Type type, TableInfo info)
	{
		base.Initialize(gambit, type, info);
	}
	
	//! 解放
	override public void Release()
	{
		base.Release();	
	}
	//-----------------------------------------------------------
}
