//! 実数値を持つ条件
public class appGambitCondition_Float : appGambitCondition
{
	/// <summary>
	/// Initialize sets this to 0. Decode passes 1f as the third argument to GetSafeFloat, so a
	/// decoded value can start from a different number than a freshly created one.
	/// </summary>
	protected float	m_fValue = 0f;

	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// This template is never true. Subclasses supply the comparison against m_fValue.
			return false;
		}
	}
	//-----------------------------------------------------------
	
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
		
		// The value is cleared after base setup, so a reused instance does not keep an older
		// threshold.
		this.m_fValue = 0f;
	}
	
	//! コピー
	public override void Copy(appGambitCondition src)
	{
		base.Copy(src);
		
		// The value is copied only when the source also derives from this class. Otherwise the
		// current value is left unchanged.
		appGambitCondition_Float cond = src as appGambitCondition_Float;
		if (cond != null)
		{
			this.m_fValue = cond.m_fValue;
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
		
	}
	
	//! 値設定
	public void SetValue(float value)
	{
		// This does the same as SetValueFloat. It is available to callers holding the concrete
		// type.
		m_fValue = value;
	}
	
	//! 実数値設定
	public override void SetValueFloat(float value)
	{
		m_fValue = value;
	}
	//-----------------------------------------------------------
	 
	//-----------------------------------------------------------
	//! JSONにエンコードする
	public override sysJson Encode()
	{
		sysJson json = base.Encode();
		
		// This guards against an override further up returning null, so "fv" always has an object
		// to go into.
		if(json == null)
		{
			json = new sysJson(sysJson.Type.OBJECT);
		}

		json.AddField("fv", m_fValue );
		
		return json;
	}

	//! JSONからデコードする
	public override void Decode(System.Collections.IDictionary json)
	{
		// The method returns before base.Decode on empty input, so nothing is changed.
		if(json == null || json.Count == 0)	return;
		
		base.Decode(json);
		
		m_fValue = MiniJSONUtil.GetSafeFloat(json, "fv", 1f);

	}
	//-----------------------------------------------------------
}
