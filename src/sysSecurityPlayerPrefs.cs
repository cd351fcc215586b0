/*
 * Wraps PlayerPrefs string storage. SetEncrypt stores text through the Rijndael encryption of one
 * static sysCipher, and GetEncrypt decrypts it back.
 */
using System;
using UnityEngine;

/// <summary>
/// 暗号化して PlayerPrefs に保存する。鍵はネイティブ側から得られない(無い)ので、暗号化せずに保存する
/// </summary>
public class sysSecurityPlayerPrefs
{
	//------------------------------------------------------------------------------------------------------------
	// 鍵(無し)
	private static sysCipher s_Cipher = new sysCipher( sysCipher.CreateSharedKey( appNativeUtil.GetAssetKey() ) );

	//============================================================================================================
	/// <summary>暗号化して保存</summary>
	public static void SetEncrypt( string key, string value )
	{
		// Null is stored as the encrypted form of an empty string, so the key then exists and
		// GetEncrypt no longer falls back to defaultValue for a missing key.
		PlayerPrefs.SetString( key, s_Cipher.EncryptRijndael( (value != null) ? value : string.Empty ) );
	}

	/// <summary>復号して取得。無い・復号できない時は defaultValue</summary>
	public static string GetEncrypt( string key, string defaultValue )
	{
		if( !PlayerPrefs.HasKey( key ) ) return defaultValue;
		string value = s_Cipher.DecryptRijndael( PlayerPrefs.GetString( key ) );
		return (value != null) ? value : defaultValue;
	}

	/// <summary>削除</summary>
	public static void DeleteKey( string key )
	{
		PlayerPrefs.DeleteKey( key );
	}

	/// <summary>保存</summary>
	public static void Save()
	{
		PlayerPrefs.Save();
	}
}
//============================================================================================================
//end.
