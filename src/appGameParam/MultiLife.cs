/*
 * Keeps a life record for each object in a multiplayer battle, keyed by a string built from an
 * area index and a guid. AddParam creates a Param once per key, and GetParam looks it up so
 * callers can change its fields directly. Param.Dead zeroes the life, marks the object dead and
 * records who caused it. For the host in multi-play, Dead also sends the result to the other
 * players.
 */
namespace appGameParam
{
	/// <summary>
	/// マルチライフ
	/// </summary>
	public class MultiLife
	{
		/// <summary>
		/// Keys have the form areaIndex@guid, so area 2 with guid "abc" is stored under "2@abc";
		/// the same guid in two areas gives two separate entries.
		/// </summary>
		private System.Collections.Generic.Dictionary<string,Param> m_Lifes = new System.Collections.Generic.Dictionary<string, Param>();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public MultiLife()
		{
		}

		/// <summary>
		/// 辞書取得
		/// </summary>
		public System.Collections.Generic.Dictionary<string,Param> dict { get{ return m_Lifes; } }

		/// <summary>
		/// 個数取得
		/// </summary>
		public int count { get{ return m_Lifes.Count; } }

		/// <summary>
		/// クリア
		/// </summary>
		public void Clear()
		{
			m_Lifes.Clear();
		}

		/// <summary>
		/// パラメータ取得
		/// </summary>
		/// <returns>パラメータ</returns>
		public Param GetParam( int areaIndex , string guid )
		{
			Param param = null;
			string key = areaIndex + "@" + guid;
			// A missing key returns null, so callers must check the result before using it.
			if( m_Lifes.TryGetValue( key , out param ) )
			{
				return param;
			}
			return null;
		}

		/// <summary>
		/// パラメータ追加
		/// </summary>
		public void AddParam( int areaIndex , string guid , float life )
		{
			string key = areaIndex + "@" + guid;
			// An existing key is left as it is, so a second AddParam for the same object keeps the
			// first values instead of resetting life.
			if( m_Lifes.ContainsKey( key ) == false )
			{
				m_Lifes.Add( key , new Param( areaIndex , guid , life ) );
			}
		}

		public class Param
		{
			public int							areaIndex;
			public string						guid;
			public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool			dead;
			private CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat		_life;
			public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat			lifeMax;
			public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt			lastAttacker;	// 最後に死因となった人

			public Param( int _areaIndex , string _guid , float _life )
			{
				this.areaIndex = _areaIndex;
				this.guid = _guid;
				this.dead = false;
				// The starting life also becomes the maximum, and lastAttacker holds -1 until Dead
				// stores a player id.
				this.lifeMax = this.life = _life;
				this.lastAttacker = -1;
			}

			public float life
			{
				get{ return this._life;  }
				set{ this._life = value; }
			}

			public void Dead( int playerId , appObjectElement elementMy )
			{
				this.dead = true;
				this.life = 0.0f;
				this.lastAttacker = playerId;
				
				// Only the host of a multi-play battle sends the update, addressed to the other
				// players, carrying the life that was just set to 0.
				if( appCommon.instance.battleInfo.isMultiPlay && appCommon.instance.battleInfo.isHostPlayer )
				{
					appBattleEvent.instance.ObjectMultiLife( appBattleEvent.ReceiverGroup.OTHERS , this.lastAttacker , elementMy , this.life );
				}
			}
		}
	}
}
