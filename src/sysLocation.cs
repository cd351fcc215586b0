// Stand-in for the game's native location service (sysLocation): no GPS here; a fixed position from the setting GAME_LOCATION ("latitude,longitude").
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// 位置情報の取得。Start で開始し、Update を呼びながら IsBusy が false になるのを待って location を読む
/// </summary>
public class sysLocation
{
	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 取得結果
	/// </summary>
	public enum Result
	{
		None,			// 未取得
		Success,		// 成功
		Failed,			// 失敗
	}

	//------------------------------------------------------------------------------------------------------------
	private bool	m_Busy = false;
	private Result	m_Result = Result.None;
	private Vector2	m_Location = Vector2.zero;

	//============================================================================================================
	/// <summary>位置情報が使えるか(設定があれば使える)</summary>
	public static bool isGPSEnable
	{
		get { return !string.IsNullOrEmpty( Environment.GetEnvironmentVariable( "GAME_LOCATION" ) ); }
	}

	/// <summary>取得結果</summary>
	public Result result { get { return m_Result; } }

	/// <summary>位置 (x:緯度 y:経度)</summary>
	public Vector2 location { get { return m_Location; } }

	public sysLocation()
	{
	}

	/// <summary>取得開始</summary>
	public void Start()
	{
		m_Busy = true;
		m_Result = Result.None;
	}

	/// <summary>更新: 設定の位置を読んで完了する</summary>
	public void Update()
	{
		if( !m_Busy ) return;
		m_Busy = false;

		string text = Environment.GetEnvironmentVariable( "GAME_LOCATION" );
		string[] values = string.IsNullOrEmpty( text ) ? new string[0] : text.Split( ',' );
		float latitude, longitude;
		if( values.Length == 2
			&& float.TryParse( values[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out latitude )
			&& float.TryParse( values[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out longitude ) )
		{
			m_Location = new Vector2( latitude, longitude );
			m_Result = Result.Success;
		}
		else
		{
			m_Result = Result.Failed;
		}
	}

	/// <summary>取得中か</summary>
	public bool IsBusy()
	{
		return m_Busy;
	}

	/// <summary>解放</summary>
	public void Release()
	{
		m_Busy = false;
	}
}
//============================================================================================================
//end.
