/*
 * Extension methods that keep typed game values in the Photon custom-property hashtables of
 * players, joined rooms and room listings. Most getters look up one fixed string key, unbox the
 * stored object to the expected type, and return a default when the table or the key is missing.
 * Setters write into the object's current CustomProperties table and hand that table to
 * SetCustomProperties. A getter and its setter must agree on both the key string and the boxed
 * type, because C# unboxing throws InvalidCastException on any type mismatch. GetHost connects the
 * two sides by matching the room's "owner" entry against each player's "custom" entry. Composite
 * data such as troops and teams is stored as a JSON string.
 */
using UnityEngine;


public static class appPhotonUtil
{
	//================================================================================
	// Player
	//================================================================================
	/// <summary>
	/// カスタムIDを取得.
	/// </summary>
	/// <param name="player">取得対象プレイヤー情報</param>
	public static string GetCustomId( this ExitGames.Client.Photon.LoadBalancing.Player player )
	{
		// The "custom" entry is the id that GetHost compares with the room's "owner" entry. A
		// missing table or key returns an empty string, and GetHost never matches that value
		// because it stops early on an empty owner.
		ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( "custom" ) )
		{
			// A direct cast, so the entry must be a string or null; any other boxed type throws
			// InvalidCastException.
			return (string)customProperties["custom"];
		}
		return string.Empty;
	}
	/// <summary>
	/// カスタムIDを設定.
	/// </summary>
	/// <param name="player">設定対象プレイヤー情報</param>
	/// <param name="id">カスタムID</param>
	public static void SetCustomId( this ExitGames.Client.Photon.LoadBalancing.Player player, string id )
	{
		ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
		if ( customProperties != null )
		{
			// The new id is written under "custom" in the player's current table, and the whole
			// table is then handed to SetCustomProperties. If the table is null, nothing is
			// written and null is passed on.
			customProperties["custom"] = id;
		}
		player.SetCustomProperties( customProperties );
	}

	/// <summary>
	/// ユーザーIDを取得.
	/// </summary>
	/// <param name="player">プレイヤー情報</param>
	public static long GetUserId( this ExitGames.Client.Photon.LoadBalancing.Player player )
	{
		ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( "user_id" ) )
		{
			// Unboxing to long works only if the entry was stored as a long, as SetUserId stores
			// it. A boxed int under "user_id" would throw InvalidCastException here.
			return (long)customProperties["user_id"];
		}
		return 0;
	}
	/// <summary>
	/// ユーザーIDを設定.
	/// </summary>
	/// <param name="player">設定対象プレイヤー情報</param>
	/// <param name="id">ユーザーID</param>
	public static void SetUserId( this ExitGames.Client.Photon.LoadBalancing.Player player, long id )
	{
		ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
		if( customProperties != null )
		{
			// The player key is "user_id". The room getters read a separate "userId" entry, so
			// this value never reaches them.
			customProperties["user_id"] = id;
		}
		player.SetCustomProperties( customProperties );
	}
	/// <summary>
	/// ステートを取得.
	/// </summary>
	/// <param name="player">プレイヤー情報</param>
	public static appTeamPlayer.State GetState( this ExitGames.Client.Photon.LoadBalancing.Player player )
	{
		ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( "state" ) )
		{
			// SetState stores the enum as an int, and this line converts it back through int. An
			// int with no named member still converts without error, so callers may see values
			// outside the declared states.
			return (appTeamPlayer.State)(int)customProperties["state"];
		}
		return appTeamPlayer.State.NONE;
	}
	/// <summary>
	/// ステートを設定.
	/// </summary>
	/// <param name="player">設定対象プレイヤー情報</param>
	/// <param name="state">ステート</param>
	public static void SetState( this ExitGames.Client.Photon.LoadBalancing.Player player, appTeamPlayer.State state )
	{
		ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
		if ( customProperties != null )
		{
			// Stored as a plain int so that GetState's (int) unboxing reads back exactly what was
			// written.
			customProperties["state"] = (int)state;
		}
		player.SetCustomProperties( customProperties );
	}
	/// <summary>
	/// ランクを取得.
	/// </summary>
	/// <param name="player">プレイヤー情報</param>
	public static int GetRank( this ExitGames.Client.Photon.LoadBalancing.Player player )
	{
		ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( "rank" ) )
		{
			return (int)customProperties["rank"];
		}
		// The default is 1, not 0, so a player with no rank entry counts as rank one.
		return 1;
	}
	/// <summary>
	/// ランクを設定.
	/// </summary>
	/// <param name="player">設定対象プレイヤー情報</param>
	/// <param name="rank">ランク</param>
	public static void SetRank( this ExitGames.Client.Photon.LoadBalancing.Player player, int rank )
	{
		ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
		if ( customProperties != null )
		{
			customProperties["rank"] = rank;
		}
		player.SetCustomProperties( customProperties );
	}
	/// <summary>
	/// ライフ最大値を取得.
	/// </summary>
	/// <param name="player">プレイヤー情報</param>
	public static float GetLifeMax( this ExitGames.Client.Photon.LoadBalancing.Player player )
	{
		ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( "lifeMax" ) )
		{
			// The entry must be a boxed float, as SetLifeMax stores it. A double written by other
			// code would fail to unbox here.
			return (float)customProperties["lifeMax"];
		}
		return 0.0f;
	}
	/// <summary>
	/// ライフ最大値を設定.
	/// </summary>
	/// <param name="player">設定対象プレイヤー情報</param>
	/// <param name="life">ライフ最大値</param>
	public static void SetLifeMax( this ExitGames.Client.Photon.LoadBalancing.Player player, float life )
	{
		ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
		if ( customProperties != null )
		{
			customProperties["lifeMax"] = life;
		}
		player.SetCustomProperties( customProperties );
	}
	/// <summary>
	/// スピードを取得.
	/// </summary>
	/// <param name="player">プレイヤー情報</param>
	public static float GetSpeed( this ExitGames.Client.Photon.LoadBalancing.Player player )
	{
		ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( "speed" ) )
		{
			// Same float rule as GetLifeMax. A missing table or key returns 0, which callers
			// cannot tell apart from a stored zero speed.
			return (float)customProperties["speed"];
		}
		return 0.0f;
	}
	/// <summary>
	/// スピードを設定.
	/// </summary>
	/// <param name="player">設定対象プレイヤー情報</param>
	/// <param name="speed">スピード</param>
	public static void SetSpeed( this ExitGames.Client.Photon.LoadBalancing.Player player, float speed )
	{
		ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
		if ( customProperties != null )
		{
			customProperties["speed"] = speed;
		}
		player.SetCustomProperties( customProperties );
	}
	/// <summary>
	/// ライフを取得.
	/// </summary>
	/// <param name="player">プレイヤー情報</param>
	public static float GetLife( this ExitGames.Client.Photon.LoadBalancing.Player player )
	{
		ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( "life" ) )
		{
			// "life" is a separate entry from "lifeMax", and neither setter clamps one against the
			// other. Any bound must be enforced by the caller.
			return (float)customProperties["life"];
		}
		return 0.0f;
	}
	/// <summary>
	/// ライフを設定.
	/// </summary>
	/// <param name="player">設定対象プレイヤー情報</param>
	/// <param name="life">ライフ</param>
	public static void SetLife( this ExitGames.Client.Photon.LoadBalancing.Player player, float life )
	{
		ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
		if ( customProperties != null )
		{
			customProperties["life"] = life;
		}
		player.SetCustomProperties( customProperties );
	}
	/// <summary>
	/// 出撃部隊を設定.
	/// </summary>
	/// <param name="player">設定対象プレイヤー情報</param>
	/// <param name="customId">設定対象キャラクターのカスタムID</param>
	/// <param name="playerDesc">設定データ</param>
	public static void SetTroops( this ExitGames.Client.Photon.LoadBalancing.Player player, string customId, appTeamPlayer.Desc playerDesc )
	{
		ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
		if ( customProperties != null )
		{
			// The troop data is flattened to a list and printed as one JSON string, so the
			// hashtable holds a single string. If Encode returns null, the previous "troops" entry
			// stays, but the table is still sent through SetCustomProperties.
			System.Collections.IList list = playerDesc.Encode();
			if ( list != null )
			{
				customProperties["troops"] = MiniJSONUtil.Print( list, false );
			}
		}
		player.SetCustomProperties( customProperties );
	}
	/// <summary>
	/// 出撃部隊を取得.
	/// </summary>
	/// <returns>部隊データ</returns>
	/// <param name="player">プレイヤー情報</param>
	public static appTeamPlayer.Desc GetTroops( this ExitGames.Client.Photon.LoadBalancing.Player player )
	{
		ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( "troops" ) )
		{
			// The JSON string is parsed back into a list. A null or empty list returns null, just
			// like a missing key, so every caller must check for null before using the result. A
			// non-empty list fills a new Desc on each call.
			System.Collections.IList list = (System.Collections.IList)MiniJSONUtil.Decode( (string)customProperties["troops"] );
			if ( list != null && list.Count > 0 )
			{
				appTeamPlayer.Desc desc = new appTeamPlayer.Desc();
				desc.Decode( list );
				return desc;
			}
		}
		return null;
	}

	/// <summary>
	/// 自身の最大攻撃力を取得.
	/// </summary>
	/// <param name="player">プレイヤー情報</param>
	/// <param name="attrType">属性タイプ</param>
	public static float GetAtkMax( this ExitGames.Client.Photon.LoadBalancing.Player player, appCommonParam.AttrType attrType )
	{
		string key = string.Empty;
		// Maps the attribute to one of five keys; for example, FOREST reads "atkForest". Any other
		// attribute returns 0 without looking at the properties.
		switch ( attrType )
		{
		case appCommonParam.AttrType.FIRE:		key = "atkFire";		break;
		case appCommonParam.AttrType.WATER:		key = "atkWater";		break;
		case appCommonParam.AttrType.FOREST:	key = "atkForest";		break;
		case appCommonParam.AttrType.LIGHT:		key = "atkLight";		break;
		case appCommonParam.AttrType.DARK:		key = "atkDark";		break;
		default:								return 0.0f;
		}
		ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( key ) )
		{
			return (float)customProperties[key];
		}
		return 0.0f;
	}
	/// <summary>
	/// 自身の最大攻撃力を設定.
	/// </summary>
	/// <param name="player">プレイヤー情報</param>
	/// <param name="atk">攻撃力</param>
	/// <param name="attrType">属性タイプ</param>
	public static void SetAtkMax( this ExitGames.Client.Photon.LoadBalancing.Player player, float atk, appCommonParam.AttrType attrType )
	{
		string key = string.Empty;
		// Uses the same attribute-to-key mapping as GetAtkMax, so a value written for WATER is
		// read back from "atkWater". Note that the attack value comes before the attribute here,
		// which is the reverse of the getter's argument order.
		switch ( attrType )
		{
		case appCommonParam.AttrType.FIRE:		key = "atkFire";		break;
		case appCommonParam.AttrType.WATER:		key = "atkWater";		break;
		case appCommonParam.AttrType.FOREST:	key = "atkForest";		break;
		case appCommonParam.AttrType.LIGHT:		key = "atkLight";		break;
		case appCommonParam.AttrType.DARK:		key = "atkDark";		break;
		// An unmapped attribute returns before SetCustomProperties, so in that case nothing is
		// written or sent.
		default:								return;
		}
		ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
		if ( customProperties != null )
		{
			customProperties[key] = atk;
		}
		player.SetCustomProperties( customProperties );
	}

	/// <summary>
	/// 遠方マッチング判定を取得.
	/// </summary>
	/// <param name="player">プレイヤー情報</param>
	public static bool GetFarMatching( this ExitGames.Client.Photon.LoadBalancing.Player player )
	{
		ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( "isFar" ) )
		{
			// A missing entry is treated as not far-matched.
			return	(bool)customProperties["isFar"];
		}
		return false;
	}
	/// <summary>
	/// 遠方マッチング判定を設定.
	/// </summary>
	/// <param name="player">プレイヤー情報</param>
	/// <param name="isFar">遠方マッチング判定</param>
	public static void SetFarMatching( this ExitGames.Client.Photon.LoadBalancing.Player player, bool isFar )
	{
		ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
		if ( customProperties != null )
		{
			customProperties["isFar"] = isFar;
		}
		player.SetCustomProperties( customProperties );
	}
	/// <summary>
	/// 取得クラウンのカウントを取得.
	/// </summary>
	/// <param name="player">プレイヤー情報</param>
	public static int GetCrownCnt( this ExitGames.Client.Photon.LoadBalancing.Player player )
	{
		ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( "crownCnt" ) )
		{
			return (int)customProperties["crownCnt"];
		}
		return 0;
	}
	/// <summary>
	/// 取得クラウンのカウントを設定.
	/// </summary>
	/// <param name="player">プレイヤー情報</param>
	/// <param name="cnt">取得クラウンカウント</param>
	public static void SetCrownCnt( this ExitGames.Client.Photon.LoadBalancing.Player player, int cnt )
	{
		ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
		if ( customProperties != null )
		{
			// Overwrites the count rather than adding to it. Callers pass the new total, for
			// example GetCrownCnt() + 1.
			customProperties["crownCnt"] = cnt;
		}
		player.SetCustomProperties( customProperties );
	}

	//================================================================================
	// Room
	//================================================================================
	/// <summary>
	/// バージョン情報取得.
	/// </summary>
	/// <returns>バージョン情報</returns>
	/// <param name="room">取得対象ルーム</param>
	public static string GetVersion( this ExitGames.Client.Photon.LoadBalancing.Room room )
	{
		ExitGames.Client.Photon.Hashtable customProperties = room.CustomProperties;
		// A Room defaults to "0.0.0" when no version is stored, while the RoomInfo overload below
		// defaults to an empty string. Comparisons depend on which overload the static type
		// selects.
		if ( customProperties != null && customProperties.ContainsKey( "ver" ) )
		{
			return (string)customProperties["ver"];
		}
		return "0.0.0";
	}
	/// <summary>
	/// 部屋のパスコード取得.
	/// </summary>
	/// <returns>パスコード情報</returns>
	/// <param name="room">取得対象ルーム</param>s
	public static int GetPass( this ExitGames.Client.Photon.LoadBalancing.Room room )
	{
		ExitGames.Client.Photon.Hashtable customProperties = room.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( "pass" ) )
		{
			// Returns -1 rather than 0 when no passcode entry exists, so a stored 0 stays distinct
			// from having no passcode.
			return (int)customProperties["pass"];
		}
		return -1;
	}
	/// <summary>
	/// ルームホスト情報取得.
	/// </summary>
	/// <returns>ルームホスト状態情報</returns>
	/// <param name="room">取得対象ルーム</param>
	public static ExitGames.Client.Photon.LoadBalancing.Player GetHost( this ExitGames.Client.Photon.LoadBalancing.Room room )
	{
		// Reads the owner id through GetOwner and scans a fresh list from GetPlayerList, returning
		// the first player whose GetCustomId equals it. For example, with owner "b" and players
		// whose custom ids are "a" and "b", the second player is returned. The result is null when
		// the owner is empty or no present player matches.
		string owner = room.GetOwner();
		if ( !string.IsNullOrEmpty( owner ) )
		{
			System.Collections.Generic.List<ExitGames.Client.Photon.LoadBalancing.Player> pList = room.GetPlayerList();
			for ( int i = 0; i < pList.Count; ++i )
			{
				if ( owner == pList[i].GetCustomId() )
				{
					return pList[i];
				}
			}
		}
		return null;
	}
	/// <summary>
	/// ルーム乱数シード取得.
	/// </summary>
	/// <returns>ルーム乱数シード</returns>
	/// <param name="room">取得対象ルーム</param>
	public static int GetSeed( this ExitGames.Client.Photon.LoadBalancing.Room room )
	{
		ExitGames.Client.Photon.Hashtable customProperties = room.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( "seed" ) )
		{
			// Returns 0 when no seed is stored, so every reader of a room without a seed gets the
			// same value.
			return (int)customProperties["seed"];
		}
		return 0;
	}
	/// <summary>
	/// ルームオーナー取得.
	/// </summary>
	/// <returns>ルームオーナー名</returns>
	/// <param name="room">取得対象ルーム</param>
	public static string GetOwner( this ExitGames.Client.Photon.LoadBalancing.Room room )
	{
		ExitGames.Client.Photon.Hashtable customProperties = room.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( "owner" ) )
		{
			// The same "owner" entry is read by RoomInfo.GetOwnerGuid and matched by GetHost
			// against player custom ids.
			return (string)customProperties["owner"];
		}
		return string.Empty;
	}
	/// <summary>
	/// 復活回数
	/// </summary>
	/// <returns>復活回数</returns>
	/// <param name="room">取得対象ルーム</param>
	public static int GetReviveNum(this ExitGames.Client.Photon.LoadBalancing.Room room)
	{
		ExitGames.Client.Photon.Hashtable customProperties = room.CustomProperties;
		if (customProperties != null && customProperties.ContainsKey("revive"))
		{
			// The revive count lives on the room rather than on a player, so every reader of this
			// room gets one shared value.
			return (int)customProperties["revive"];
		}
		return 0;
	}
	/// <summary>
	/// 復活回数
	/// </summary>
	/// <returns>復活回数</returns>
	/// <param name="room">取得対象ルーム</param>
	public static void SetReviveNum(this ExitGames.Client.Photon.LoadBalancing.Room room, int num)
	{
		ExitGames.Client.Photon.Hashtable customProperties = room.CustomProperties;
		if (customProperties != null )
		{
			// Overwrites the stored count with num. Any decrement or increment is up to the
			// caller.
			customProperties["revive"] = num;
		}
		room.SetCustomProperties(customProperties);
	}
	/// <summary>
	/// マスターステート取得.
	/// </summary>
	/// <returns>ステート</returns>
	/// <param name="room">取得対象ルーム</param>
	public static appTeamManager.MasterState GetState( this ExitGames.Client.Photon.LoadBalancing.Room room )
	{
		ExitGames.Client.Photon.Hashtable customProperties = room.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( "state" ) )
		{
			// Rooms and players have separate property tables, so this "state" entry does not
			// collide with the player "state" key. It uses the same int round trip as the player
			// state.
			return (appTeamManager.MasterState)(int)customProperties["state"];
		}
		return appTeamManager.MasterState.NONE;
	}
	/// <summary>
	/// マスターステート設定.
	/// </summary>
	/// <param name="room">設定対象ルーム</param>
	/// <param name="state">設定ステート</param>
	public static void SetState( this ExitGames.Client.Photon.LoadBalancing.Room room, appTeamManager.MasterState state )
	{
		ExitGames.Client.Photon.Hashtable customProperties = room.CustomProperties;
		if ( customProperties != null )
		{
			customProperties["state"] = (int)state;
		}
		room.SetCustomProperties( customProperties );
	}
	/// <summary>
	/// マップ名を取得
	/// </summary>
	/// <param name="room">取得対象ルーム</param>
	/// <returns>マップ名</returns>
	public static string GetMapName( this ExitGames.Client.Photon.LoadBalancing.Room room )
	{
		ExitGames.Client.Photon.Hashtable customProperties = room.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( "map" ) )
		{
			// The map name has no setter here. It is only read, and an empty string is returned
			// when it is absent.
			return (string)customProperties["map"];
		}
		return string.Empty;
	}
	/// <summary>
	/// ルームのマスタークライアント情報を取得.
	/// </summary>
	/// <param name="room">取得対象ルーム</param>
	/// <returns>プレイヤー情報</returns>
	public static ExitGames.Client.Photon.LoadBalancing.Player GetMasterPlayer( this ExitGames.Client.Photon.LoadBalancing.Room room )
	{
		// Returns the first player flagged as master client, or null if no player in Players
		// carries the flag.
		foreach ( System.Collections.Generic.KeyValuePair<int, ExitGames.Client.Photon.LoadBalancing.Player> player in room.Players )
		{
			if ( player.Value.IsMasterClient )
			{
				return player.Value;
			}
		}
		return null;
	}
	/// <summary>
	/// ルーム情報から指定のプレイヤー情報を取得.
	/// </summary>
	/// <param name="room">取得対象ルーム</param>
	/// <param name="id">プレイヤーID</param>
	/// <returns>プレイヤー情報</returns>
	public static ExitGames.Client.Photon.LoadBalancing.Player GetPlayer( this ExitGames.Client.Photon.LoadBalancing.Room room, int id )
	{
		// A linear scan comparing each player's ID with id. The first match is returned, and null
		// is returned when none is found.
		foreach ( System.Collections.Generic.KeyValuePair<int, ExitGames.Client.Photon.LoadBalancing.Player> player in room.Players )
		{
			if ( player.Value.ID == id )
			{
				return player.Value;
			}
		}
		return null;
	}
	/// <summary>
	/// ルーム情報からプレイヤー情報リストを取得.
	/// </summary>
	/// <param name="room">取得対象ルーム</param>
	/// <returns>プレイヤー情報リスト</returns>
	public static System.Collections.Generic.List<ExitGames.Client.Photon.LoadBalancing.Player> GetPlayerList( this ExitGames.Client.Photon.LoadBalancing.Room room )
	{
		// A new list is built on every call, so callers can add to or remove from it without
		// touching room.Players. No sorting is applied; the order is whatever the Players
		// enumeration yields.
		System.Collections.Generic.List<ExitGames.Client.Photon.LoadBalancing.Player> sorter = new System.Collections.Generic.List<ExitGames.Client.Photon.LoadBalancing.Player>();
		foreach ( System.Collections.Generic.KeyValuePair<int, ExitGames.Client.Photon.LoadBalancing.Player> player in room.Players )
		{
			sorter.Add( player.Value );
		}
		return sorter;
	}
	/// <summary>
	/// 参加チーム情報を設定.
	/// </summary>
	/// <param name="room">設定対象ルーム情報</param>
	/// <param name="desc">チーム情報</param>
	public static void SetTeamDesc( this ExitGames.Client.Photon.LoadBalancing.Room room, appTeam.Desc desc )
	{
		ExitGames.Client.Photon.Hashtable customProperties = room.CustomProperties;
		if ( customProperties != null )
		{
			// The team description is encoded and printed to a JSON string. GetTeamDesc parses
			// that string back through sysJson.
			customProperties["team"] = desc.Encode().Print();
		}
		room.SetCustomProperties( customProperties );
	}
	/// <summary>
	/// 参加チーム情報を取得.
	/// </summary>
	/// <returns>チーム情報</returns>
	/// <param name="room">取得対象ルーム情報</param>
	public static appTeam.Desc GetTeamDesc( this ExitGames.Client.Photon.LoadBalancing.Room room )
	{
		ExitGames.Client.Photon.Hashtable customProperties = room.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( "team" ) )
		{
			// Each call builds a new Desc from the stored string. null is returned only when the
			// table or the "team" key is missing.
			return new appTeam.Desc( new sysJson( (string)customProperties["team"] ) );
		}
		return null;
	}
	/// <summary>
	/// ユーザーＩＤを取得.
	/// </summary>
	/// <returns>ユーザーＩＤ</returns>
	/// <param name="room">設定対象ルーム情報</param>
	public static long GetUserId( this ExitGames.Client.Photon.LoadBalancing.Room room )
	{
		ExitGames.Client.Photon.Hashtable customProperties = room.CustomProperties;
		if( customProperties != null && customProperties.ContainsKey( "userId" ) )
		{
			// Reads "userId", not the player key "user_id", and defaults to -1 where the player
			// getter defaults to 0.
			return (long)customProperties["userId"];
		}
		return -1;
	}
	/// <summary>
	/// クエストＩＤを設定.
	/// </summary>
	/// <param name="room">設定対象ルーム</param>
	/// <param name="questId">設定するクエストＩＤ</param>
	public static void SetQuestId( this ExitGames.Client.Photon.LoadBalancing.Room room, long questId )
	{
		ExitGames.Client.Photon.Hashtable customProperties = room.CustomProperties;
		// The quest id is written only when "quest_id" already exists in the table. Otherwise the
		// table is passed on unchanged, and the new id is not stored.
		if( customProperties != null && customProperties.ContainsKey( "quest_id" ) )
		{
			customProperties["quest_id"] = questId;
		}
		room.SetCustomProperties( customProperties );
	}
	/// <summary>
	/// クエストＩＤを取得.
	/// </summary>
	/// <param name="room">取得対象ルーム情報</param>
	public static long GetQuestId( this ExitGames.Client.Photon.LoadBalancing.Room room )
	{
		ExitGames.Client.Photon.Hashtable customProperties = room.CustomProperties;
		if( customProperties != null && customProperties.ContainsKey( "quest_id" ) )
		{
			// Unboxes as long, matching the long that SetQuestId writes.
			return (long)customProperties["quest_id"];
		}
		return 0;
	}
	//================================================================================
	// RoomInfo
	//================================================================================
	/// <summary>
	/// バージョン情報取得.
	/// </summary>
	/// <returns>バージョン情報</returns>
	/// <param name="roomInfo">取得対象ルーム</param>
	public static string GetVersion( this ExitGames.Client.Photon.LoadBalancing.RoomInfo roomInfo )
	{
		// The RoomInfo getters below only read properties and have no setters. A Room-typed value
		// still resolves to the more specific Room overloads above, such as GetVersion with its
		// "0.0.0" default.
		ExitGames.Client.Photon.Hashtable customProperties = roomInfo.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( "ver" ) )
		{
			return (string)customProperties["ver"];
		}
		return string.Empty;
	}
	/// <summary>
	/// 部屋のパスコード取得.
	/// </summary>
	/// <returns>パスコード情報</returns>
	/// <param name="room">取得対象ルーム</param>s
	public static int GetPass( this ExitGames.Client.Photon.LoadBalancing.RoomInfo roomInfo )
	{
		ExitGames.Client.Photon.Hashtable customProperties = roomInfo.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( "pass" ) )
		{
			// Same -1 default as the Room version, so the "no passcode" check reads the same on
			// both types.
			return (int)customProperties["pass"];
		}
		return -1;
	}
	/// <summary>
	/// ルームホスト名取得.
	/// </summary>
	/// <returns>ルームホスト名</returns>
	/// <param name="room">取得対象ルーム</param>
	public static string GetOwnerName( this ExitGames.Client.Photon.LoadBalancing.RoomInfo roomInfo )
	{
		ExitGames.Client.Photon.Hashtable customProperties = roomInfo.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( "name" ) )
		{
			// The owner's display name lives in "name", separate from the "owner" id read by
			// GetOwnerGuid.
			return (string)customProperties["name"];
		}
		return string.Empty;
	}
	/// <summary>
	/// ルームホストのカスタムＩＤ取得.
	/// </summary>
	/// <returns>ルームホストの並列クライアントカスタムＩＤ</returns>
	/// <param name="room">取得対象ルーム</param>
	public static string GetOwnerGuid( this ExitGames.Client.Photon.LoadBalancing.RoomInfo roomInfo )
	{
		ExitGames.Client.Photon.Hashtable customProperties = roomInfo.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( "owner" ) )
		{
			// Reads the same "owner" entry that Room.GetOwner reads, so a listing's host id can be
			// compared with player custom ids.
			return (string)customProperties["owner"];
		}
		return string.Empty;
	}
	/// <summary>
	/// クエスト名を取得.
	/// </summary>
	/// <returns>クエスト名</returns>
	/// <param name="room">取得対象ルーム情報</param>
	public static string GetQuestName( this ExitGames.Client.Photon.LoadBalancing.RoomInfo roomInfo )
	{
		ExitGames.Client.Photon.Hashtable customProperties = roomInfo.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( "quest" ) )
		{
			// A listing exposes the quest as a string under "quest", while a joined Room keeps a
			// numeric "quest_id". These are different entries.
			return (string)customProperties["quest"];
		}
		return string.Empty;
	}
	/// <summary>
	/// マップ名を取得
	/// </summary>
	/// <param name="room">取得対象ルーム</param>
	/// <returns>マップ名</returns>
	public static string GetMapName( this ExitGames.Client.Photon.LoadBalancing.RoomInfo roomInfo )
	{
		ExitGames.Client.Photon.Hashtable customProperties = roomInfo.CustomProperties;
		if ( customProperties != null && customProperties.ContainsKey( "map" ) )
		{
			// An empty string is returned when no map entry is present, matching the Room
			// overload.
			return (string)customProperties["map"];
		}
		return string.Empty;
	}
	/// <summary>
	/// ユーザーＩＤを取得.
	/// </summary>
	/// <returns>ユーザーＩＤ</returns>
	/// <param name="room">設定対象ルーム情報</param>
	public static long GetUserId( this ExitGames.Client.Photon.LoadBalancing.RoomInfo roomInfo )
	{
		ExitGames.Client.Photon.Hashtable customProperties = roomInfo.CustomProperties;
		if( customProperties != null && customProperties.ContainsKey( "userId" ) )
		{
			// Same "userId" key and -1 default as the Room overload. The value must be a boxed
			// long, or unboxing throws.
			return (long)customProperties["userId"];
		}
		return -1;
	}
}
