/*
 * Base for conditions keyed by an integer: enabled is false here, and subclasses compare or index
 * with m_iValue. The value comes from the table row at Initialize, SetValueInt can replace it,
 * Copy carries it and it round-trips through JSON under "iv".
 */
using System.Collections;

//! 指定オブジェクト + 整数値で成立が変わる条件
public class appGambitCondition_ObjectInt : appGambitCondition_Object
{
	/// <summary>
	/// Integer threshold or id compared by the subclasses.
	/// </summary>
	protected int m_iValue = 0;

	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			return false;
		}
	}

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
		// Unlike the float base, the starting value is taken from the table's ivalue.
		m_iValue = info.ivalue;
	}

	//! コピー
	public override void Copy(appGambitCondition src)
	{
		base.Copy(src);

		appGambitCondition_ObjectInt cond = src as appGambitCondition_ObjectInt;
		if (cond != null)
		{
			this.m_iValue = cond.m_iValue;
		}
	}

	//! 解放
	override public void Release()
	{
		base.Release();
	}

	//! 数値設定
	public override void SetValueInt(int value)
	{
		m_iValue = value;
	}
	//-----------------------------------------------------------

	//-----------------------------------------------------------
	//! JSONにエンコードする
	public override sysJson Encode()
	{
		sysJson json = base.Encode();
		if (json == null)
		{
			json = new sysJson(sysJson.Type.OBJECT);
		}
		json.AddField("iv", m_iValue);
		return json;
	}

	//! JSONからデコードする
	public override void Decode(IDictionary json)
	{
		// Null or empty input leaves all state untouched, including the base fields.
		if (json == null || json.Count == 0) return;

		base.Decode(json);

		// A missing "iv" key decodes as 0.
		m_iValue = MiniJSONUtil.GetSafeInt(json, "iv", 0);
	}
	//-----------------------------------------------------------
}
