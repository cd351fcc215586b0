// Stand-in for the game's native plugin (appNativeUtil): request data hooks, headers, maintenance counter; no keys are had here, so none is given.
using System;
using UnityEngine;

/// <summary>
/// ネイティブプラグインの窓口。通信の送信データを受け取り、ヘッダー(X-Session)を作り、
/// メンテナンスカウンタを PlayerPrefs に保持する。暗号鍵・Zipパスワードは持たないので返さない。
/// </summary>
public class appNativeUtil
{
	//------------------------------------------------------------------------------------------------------------
	// メンテナンスカウンタの保存キー
	private const string NETWORK_COUNT_KEY = "network_maintenance_count";

	//============================================================================================================
	/// <summary>Zip復号キー(無し)</summary>
	public static string GetZipKey()
	{
		return null;
	}

	/// <summary>暗号化されたZipパスワード(無し)</summary>
	public static string GetZipPass()
	{
		return null;
	}

	/// <summary>アセット暗号化キー(無し)</summary>
	public static string GetAssetKey()
	{
		return null;
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>通信方式 (0:GET 1:POST)</summary>
	public static void SetNetworkConnectType( int type )
	{
	}

	/// <summary>GETのクエリ</summary>
	public static void SetNetworkQueryParam( string query )
	{
	}

	/// <summary>POSTの本文</summary>
	public static void SetNetworkPostData( string data )
	{
	}

	/// <summary>送信データの破棄</summary>
	public static void FreeNetworkData()
	{
	}

	/// <summary>
	/// 通信ヘッダー "名前:値,名前:値"。セッションがあれば X-Session を付ける(署名は無し)
	/// </summary>
	public static string GetNetworkHeader( int type, string apiName )
	{
		string header = "Content-Type:application/json";
		appNetwork network = appNetwork.instance;
		if( network.haveSID )
		{
			header += ",X-Session:" + network.SID;
		}
		return header;
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// メンテナンスカウンタの確認。保存値と違えば true (超過)。未保存なら超過しない
	/// </summary>
	public static bool CheckNetworkCount( int count )
	{
		if( !PlayerPrefs.HasKey( NETWORK_COUNT_KEY ) ) return false;
		return PlayerPrefs.GetInt( NETWORK_COUNT_KEY ) != count;
	}

	/// <summary>メンテナンスカウンタの更新</summary>
	public static void UpdateNetworkCount( int count )
	{
		PlayerPrefs.SetInt( NETWORK_COUNT_KEY, count );
		PlayerPrefs.Save();
	}
}
//============================================================================================================
//end.
