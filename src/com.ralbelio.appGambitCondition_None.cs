//! ギミック条件無し
public class appGambitCondition_None : appGambitCondition
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// This is always true and ignores m_Enabled. It is also the object CreateCondition
			// falls back to for an unusable row.
			return true;
		}
	}
	//-----------------------------------------------------------
	
	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		// This is the fixed editor label, since the condition has no parameters to show.
		return "条件なし";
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
	
	//-----------------------------------------------------------
	//! 条件確認
	public override bool Update(appObjectElement element)
	{
		// This matches the base Update, so a None condition never blocks the check.
		return true;
	}
	//-----------------------------------------------------------
	

	//-----------------------------------------------------------
	//! JSONにエンコードする
	public override sysJson Encode()
	{
		// Only "type" is written, because there are no parameters.
		return base.Encode();
	}

	//! JSONからデコードする
	public override void Decode(System.Collections.IDictionary json)
	{
		// There is nothing to read, so non-empty input is ignored as well.
		if(json == null || json.Count == 0)	return;
	}
	//-----------------------------------------------------------
	
}
