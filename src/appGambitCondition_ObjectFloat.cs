/*
 * Base for conditions that compare a target element's value with a float threshold: enabled is
 * false here, and subclasses override it to compare with m_fValue. Initialize resets the
 * threshold, SetValueFloat or SetValue replace it, Copy carries it over and JSON stores it under
 * "fv". GetGroundHeight is shared by the ground-height subclasses.
 */
using System.Collections;

//! 指定オブジェクト + 実数値で成立が変わる条件
[System.Serializable]
public class appGambitCondition_ObjectFloat : appGambitCondition_Object
{
	/// <summary>
	/// Threshold in the units of the value compared (metres for positions, percent for life).
	/// </summary>
	protected float m_fValue = 0f;

	public appGambitCondition_ObjectFloat() : base() {}

	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			return false;
		}
	}

	//! 足元の床からの高さ（床に立っていれば 0）
	protected float GetGroundHeight()
	{
		// Requires m_ObjectElement to be non-null, so callers check it first. Returns 0 when there
		// is no owner or IsFloorHitResult is true. A missed floor hit falls back to the layer y.
		// Otherwise the result is position y minus the hit point's y, e.g. 5.5 over a floor at 2
		// gives 3.5.
		appObject owner = m_ObjectElement.GetOwner();
		if (owner == null || owner.IsFloorHitResult()) { return 0f; }
		sysHitObject.Result floor = owner.GetFloorHitResult();
		if (!floor.isHit) { return m_ObjectElement.GetBaseObjectLayerPos().y; }
		return m_ObjectElement.GetPos().y - floor.intersection.y;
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
		// The table info is not read, so the threshold starts at 0 until it is set.
		m_fValue = 0f;
	}

	//! コピー
	public override void Copy(appGambitCondition src)
	{
		base.Copy(src);

		appGambitCondition_ObjectFloat cond = src as appGambitCondition_ObjectFloat;
		if (cond != null)
		{
			// Only a float-based source carries a threshold; any other source leaves the current
			// value.
			this.m_fValue = cond.m_fValue;
		}
	}

	//! 解放
	override public void Release()
	{
		base.Release();
	}

	//! 実数値設定
	public override void SetValueFloat(float value)
	{
		m_fValue = value;
	}

	public void SetValue(float value)
	{
		m_fValue = value;
	}
	//-----------------------------------------------------------

	//-----------------------------------------------------------
	//! JSONにエンコードする
	public override sysJson Encode()
	{
		sysJson json = base.Encode();
		// If the base gives no object, a fresh JSON object is made so the threshold can still be
		// written.
		if (json == null)
		{
			json = new sysJson(sysJson.Type.OBJECT);
		}
		json.AddField("fv", m_fValue);
		return json;
	}

	//! JSONからデコードする
	public override void Decode(IDictionary json)
	{
		if (json == null || json.Count == 0) return;

		base.Decode(json);

		// A missing "fv" key decodes as 1, not 0. Null or empty input returns before the base
		// fields are touched.
		m_fValue = MiniJSONUtil.GetSafeFloat(json, "fv", 1f);
	}
	//-----------------------------------------------------------
}
