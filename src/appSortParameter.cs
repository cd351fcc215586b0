/*
 * Holds a long value on a UI object, written by SetParamValue and read through paramValue.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Ui/appSortParameter")]
public class appSortParameter : MonoBehaviour
{
	public long paramValue
	{
		get{ return m_ParamValue; }
	}

	public void SetParamValue(long val)
	{
		this.m_ParamValue = val;
	}

	private long m_ParamValue;
}
