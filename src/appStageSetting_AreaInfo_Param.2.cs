/*
 * Serializable holder for an area's start time, animation time, base color and blink settings,
 * exposed as read-write properties with IAreaInfo_Param as its interface.
 */
using UnityEngine;

[System.Serializable]
public class appStageSetting_AreaInfo_Param : IAreaInfo_Param
{
	protected float m_StartTime;
	protected float m_AnimateTime;
	protected bool m_Blink;
	protected float m_BlinkInterval;
	/// <summary>
	/// The base color starts white and the blink color black.
	/// </summary>
	protected Color m_Color = Color.white;
	protected Color m_BlinkColor = Color.black;

	// Property
	public Color BaseColor
	{
		set{ m_Color = value; }
		get{ return m_Color; }
	}
	public float BaseColorR
	{
		// Color is a struct, so setting one channel on the field changes the stored color in
		// place; the blink channel setters work the same way.
		set{ m_Color.r = value; }
		get{ return m_Color.r; }
	}
	public float BaseColorG
	{
		set{ m_Color.g = value; }
		get{ return m_Color.g; }
	}
	public float BaseColorB
	{
		set{ m_Color.b = value; }
		get{ return m_Color.b; }
	}
	public float StartTime
	{
		set{ m_StartTime = value; }
		get{ return m_StartTime; }
	}
	public float AnimateTime
	{
		set{ m_AnimateTime = value; }
		get{ return m_AnimateTime; }
	}
	public bool Blink
	{
		set{ m_Blink = value; }
		get{ return m_Blink; }
	}
	public Color BlinkColor
	{
		set{ m_BlinkColor = value; }
		get{ return m_BlinkColor; }
	}
	public float BlinkColorR
	{
		set{ m_BlinkColor.r = value; }
		get{ return m_BlinkColor.r; }
	}
	public float BlinkColorG
	{
		set{ m_BlinkColor.g = value; }
		get{ return m_BlinkColor.g; }
	}
	public float BlinkColorB
	{
		set{ m_BlinkColor.b = value; }
		get{ return m_BlinkColor.b; }
	}
	public float BlinkInterval
	{
		set{ m_BlinkInterval = value; }
		get{ return m_BlinkInterval; }
	}

	// Method
					public virtual void Save( sysJson json, string prefix ){
	}
					/// <summary>
					/// Save and Load have empty bodies here, so nothing is written or read through
					/// them unless a subclass overrides them.
					/// </summary>
					public virtual void Load( System.Collections.IDictionary json, string prefix ){
	}
}
