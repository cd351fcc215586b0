/*
 * Error result for asset loading and downloading. It holds a Code, where NONE means success, plus
 * free detail text. The implicit conversion from Code lets a method return a bare code where a
 * sysError is expected.
 */
using System;
using UnityEngine;

/// <summary>
/// アセットの読込・ダウンロードのエラー。Code から暗黙に作れる
/// </summary>
public class sysError
{
	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// エラーコード
	/// </summary>
	public enum Code : int
	{
		NONE = 0,

		/// <summary>
		/// Each later code counts up from 100, so FILENOTFOUND is 101 and PACKBODY is 114.
		/// Inserting a code in the middle renumbers every code after it in the logged values.
		/// </summary>
		RESOURCES_TIMEOUT = 100,					// タイムアウト
		RESOURCES_FILENOTFOUND,						// ファイルが無い
		RESOURCES_INVALIDDOWNLOADLIST,				// ダウンロードリストの取得失敗
		RESOURCES_INVALIDDOWNLOAD,					// ダウンロード失敗
		RESOURCES_WRITE_EXCEPTION,					// 保存失敗
		RESOURCES_INVALIDLOAD,						// 読込失敗
		RESOURCES_INVALIDLOAD_BYTENULL,				// 読込データが無い
		RESOURCES_INVALIDLOAD_ZIPDECODE,			// zip展開失敗
		RESOURCES_INVALIDLOAD_BYNARYDECODE,			// バイナリ展開失敗
		RESOURCES_INVALIDLOAD_UNNKOWNTYPE,			// 不明なデータ
		RESOURCES_INVALIDLOAD_UNNKOWNTAG,			// 不明なタグ
		RESOURCES_INVALIDLOAD_UNSUPORTEXT,			// 未対応の拡張子
		RESOURCES_INVALIDLOAD_PACKHEADER,			// packヘッダー読込失敗
		RESOURCES_INVALIDLOAD_PACKINFO,				// pack内にファイルが無い
		RESOURCES_INVALIDLOAD_PACKBODY,				// pack内のファイル読込失敗
	}

	//------------------------------------------------------------------------------------------------------------
	private Code	m_Code = Code.NONE;

	/// <summary>詳細(パスなど)</summary>
	public string	subText = string.Empty;

	//============================================================================================================
	public sysError()
	{
	}

	public sysError( Code code )
	{
		m_Code = code;
	}

	/// <summary>エラー無し(毎回新しいインスタンス)</summary>
	public static sysError None { get { return new sysError(); } }

	/// <summary>
	/// Each conversion creates a new instance, so setting subText on one result never affects
	/// another.
	/// </summary>
	public static implicit operator sysError( Code code )
	{
		return new sysError( code );
	}

	/// <summary>エラーコード</summary>
	public Code code { get { return m_Code; } }

	/// <summary>エラーコードの名前</summary>
	public string codeText { get { return m_Code.ToString(); } }

	/// <summary>エラーか</summary>
	public bool isError { get { return m_Code != Code.NONE; } }

	/// <summary>ログ出力</summary>
	public void Print()
	{
		// Only real errors are logged, for example "sysError > RESOURCES_TIMEOUT(100) " followed
		// by subText. ToString formats the same text even for NONE.
		if( isError ) Debug.LogError( "sysError > " + codeText + "(" + (int)m_Code + ") " + subText );
	}

	public override string ToString()
	{
		return codeText + "(" + (int)m_Code + ") " + subText;
	}
}
//============================================================================================================
//end.
