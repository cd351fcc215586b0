/*
 * Defines the base message for battle event sync. Each subclass supplies its Type, a numeric code
 * and a payload size. Serialize writes the subclass fields into a MemoryStream, and Deserialize
 * reads them back from a byte array at offset n and returns the number of bytes it consumed.
 * OnEvent applies a received message to the local game. Clone makes a copy for another player,
 * moving object indexes into that player's object layer through GetCloneIndex.
 */
using System;
using System.IO;

/// <summary>
/// バトルイベント（マルチ同期用のメッセージ）の定義
///   Request を継承して各イベントを作り、code で appBattleEvent.EventCode と対応させます。
///   Serialize / Deserialize は固定長のバイト列（count バイト）です
/// </summary>
public class appBattleEventData
{
	/// <summary>
	/// イベント種別
	/// </summary>
	public enum Type
	{
		NONE = 0,
		OBJECT_MOVE,
		OBJECT_DAMAGE,
		OBJECT_DEAD,
		OBJECT_REVIVE,
		OBJECT_ACTION,
		OBJECT_ACTION_POSDIRC,
		OBJECT_ACTION_EVENT,
		OBJECT_CONDITION,
		OBJECT_MULTILIFE,
		ENERGYBOMB,
		CHECKPOINT,
		PLAYER_DEAD,
		PLAYER_REVIVE,
		PLAYER_TIMER,
		CONTINUE,
		RESULT,
		BOSS_ACTION,
		GAMEEVENT,
		MASTER_SCORE,
		BOSS_CONDITION,
	}

	/// <summary>
	/// Bits 24 to 27 of an object index hold its layer. LAYER_BIT is the 4-bit mask, applied after
	/// shifting by LAYER_SHIFT.
	/// </summary>
	private const int LAYER_BIT   = 15;
	private const int LAYER_SHIFT = 24;

	/// <summary>
	/// イベントの基底
	/// </summary>
	public class Request
	{
		public virtual Type type { get { return Type.NONE; } }

		/// <summary>
		/// イベントコード（appBattleEvent.EventCode の値）
		/// </summary>
		public virtual int code { get { return 0; } }

		/// <summary>
		/// シリアライズ後のバイト数
		/// </summary>
		public virtual int count { get { return 0; } }

		public static Request Create()
		{
			return new Request();
		}

		public virtual void OnEvent()
		{
		}

		/// <summary>
		/// クローンプレイヤー向けの複製（オブジェクトのインデックスをそのプレイヤーのレイヤーへ移す）
		/// </summary>
		public virtual Request Clone(int playerId)
		{
			// The base class has no fields, so returning the same instance is enough for its
			// clone.
			return this;
		}

		public virtual void Serialize(MemoryStream ms)
		{
		}

		public virtual int Deserialize(byte[] bytes, int n)
		{
			return count;
		}

		/// <summary>
		/// オブジェクトインデックスのレイヤー部分を、指定プレイヤーのチームのレイヤーに置き換える
		/// </summary>
		public int GetCloneIndex(int playerId, int index)
		{
			// An invalid index, or a player without a layer, leaves the index unchanged.
			if (index == appObject.INDEX_INVALID) { return index; }
			appObjectLayer layer = GetPlayerLayer(playerId);
			if (layer == null) { return index; }
			// Clears the layer field and writes the low four bits of the player's layer index into
			// it. For example, index 0x01000005 with layer index 3 becomes 0x03000005.
			return (index & ~(LAYER_BIT << LAYER_SHIFT)) | ((layer.index & LAYER_BIT) << LAYER_SHIFT);
		}

		/// <summary>
		/// チーム番号を、指定プレイヤーのチーム番号に置き換える
		/// </summary>
		public int GetCloneTeam(int playerId, int teamIndex)
		{
			// With no team manager, an unknown player or a player without a team, the team number
			// is returned unchanged.
			if (appTeamManager.instance == null) { return teamIndex; }
			appTeamPlayer player = appTeamManager.instance.GetPlayer(playerId);
			if (player == null || player.GetTeam() == null) { return teamIndex; }
			return player.GetTeam().GetIndex();
		}

		private static appObjectLayer GetPlayerLayer(int playerId)
		{
			if (appTeamManager.instance == null) { return null; }
			appTeamPlayer player = appTeamManager.instance.GetPlayer(playerId);
			return player != null ? player.GetObjectLayer() : null;
		}
	}
}
