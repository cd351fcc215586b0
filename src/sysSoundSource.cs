/*
 * Keeps three lists of sound entries (BGM, SE, voice) set on the component and builds a name-keyed
 * dictionary for each, so callers can look entries up by name. A CreateTable call must run before
 * the matching Search, because the dictionaries start empty and later edits to the arrays are not
 * seen until the table is rebuilt. Clips loaded at runtime can be added to the SE or voice
 * dictionaries only, and rebuilding a table drops those additions and keeps just the array
 * entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 音源の一覧 (BGM / SE / ボイス)。サウンド管理のオブジェクトに付け、名前から音源を引く表を作る。
/// 一覧はプレハブで設定するか、読み込んだバンドルのクリップから追加する。
/// </summary>
public class sysSoundSource : MonoBehaviour
{
	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 音源1つ
	/// </summary>
	[Serializable]
	public class SourceInfo
	{
		/// <summary>
		/// The name is the lookup key; an entry with a null or empty name is left out when its
		/// table is built.
		/// </summary>
		public string		name = string.Empty;	// 名前(BGM はダウンロードファイル名でもある)
		public AudioClip	clip = null;
		public float		volume = 1.0f;
		public bool			loop = false;
	}

	//------------------------------------------------------------------------------------------------------------
	public SourceInfo[]		bgm = new SourceInfo[0];
	public SourceInfo[]		se = new SourceInfo[0];
	public SourceInfo[]		voice = new SourceInfo[0];

	/// <summary>
	/// The tables hold the same SourceInfo objects as the arrays, so changing volume or loop on a
	/// found entry changes the array entry too.
	/// </summary>
	private Dictionary<string, SourceInfo> m_TableBGM = new Dictionary<string, SourceInfo>();
	private Dictionary<string, SourceInfo> m_TableSE = new Dictionary<string, SourceInfo>();
	private Dictionary<string, SourceInfo> m_TableVOICE = new Dictionary<string, SourceInfo>();

	//============================================================================================================
	public void CreateTableBGM() { CreateTable( m_TableBGM, bgm ); }
	public void CreateTableSE() { CreateTable( m_TableSE, se ); }
	public void CreateTableVOICE() { CreateTable( m_TableVOICE, voice ); }

	private static void CreateTable( Dictionary<string, SourceInfo> table, SourceInfo[] list )
	{
		// Clearing first is what lets ClearSE and ClearVOICE discard clips added through AddSE and
		// AddVOICE.
		table.Clear();
		if( list == null ) return;
		for( int i = 0; i < list.Length; i ++ )
		{
			// With duplicate names the later entry wins; for example, two entries named "jump" at
			// index 1 and 4 leave index 4 in the table.
			if( list[i] != null && !string.IsNullOrEmpty( list[i].name ) ) table[list[i].name] = list[i];
		}
	}

	//------------------------------------------------------------------------------------------------------------
	public SourceInfo SearchBGM( string name ) { return Search( m_TableBGM, name ); }
	public SourceInfo SearchSE( string name ) { return Search( m_TableSE, name ); }
	public SourceInfo SearchVOICE( string name ) { return Search( m_TableVOICE, name ); }

	private static SourceInfo Search( Dictionary<string, SourceInfo> table, string name )
	{
		SourceInfo info = null;
		// A null name returns null instead of reaching TryGetValue, which throws on a null key; an
		// unknown name also returns null.
		if( name != null ) table.TryGetValue( name, out info );
		return info;
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>読み込んだクリップを SE に加える</summary>
	public void AddSE( AudioClip clip ) { Add( m_TableSE, clip ); }

	/// <summary>読み込んだクリップをボイスに加える</summary>
	public void AddVOICE( AudioClip clip ) { Add( m_TableVOICE, clip ); }

	/// <summary>SE の表をプレハブの一覧だけに戻す</summary>
	public void ClearSE() { CreateTableSE(); }

	/// <summary>ボイスの表をプレハブの一覧だけに戻す</summary>
	public void ClearVOICE() { CreateTableVOICE(); }

	private static void Add( Dictionary<string, SourceInfo> table, AudioClip clip )
	{
		// Added entries keep the default volume 1 and loop false, and a clip whose name already
		// exists replaces that table entry without touching the arrays.
		if( clip == null || string.IsNullOrEmpty( clip.name ) ) return;
		SourceInfo info = new SourceInfo();
		info.name = clip.name;
		info.clip = clip;
		table[info.name] = info;
	}
}
//============================================================================================================
//end.
