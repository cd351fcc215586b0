/*
 * Builds, on first use, a fixed four-member party of character records for beginner multiplayer
 * play and fills each member from the character, rarity and experience tables. While building, it
 * copies the luck fields of the member with the highest total luck into a shared team luck value.
 * GetTeamLuck and GetLeaderBraveBallDesc give only defaults or an empty string until GetCharas has
 * run. SetMemberToQuestDesc builds the party itself if needed, then copies every member into the
 * common player description.
 */
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

#region Beginner Multi Charas
/*==========================================================================*/
/*!
@brief	初心者マルチ用キャラデータ.
*/
static public class appBeginnerMultiCharaData
{
	/*========================================================================*/
	private static appNetworkElement.DataTeamLuck m_TeamLuck;
	static public appNetworkElement.DataTeamLuck GetTeamLuck(){ return m_TeamLuck; }

	/// <summary>
	/// Nothing in this class assigns it, so the leader is always the first member, the same slot
	/// flagged by i==0 in SetMemberToQuestDesc.
	/// </summary>
	private static int m_LeaderIndex = 0;
	/*========================================================================*/
	static private appNetworkElement.DataChara[] m_Charas = null;
	static public appNetworkElement.DataChara[] GetCharas()
	{
		// The party is built only on the first call, and later calls return the same array
		// instance, so writes made through it by callers persist.
		if (m_Charas == null) {
			// ゴーレム.
			appNetworkElement.DataChara c0;
			c0 = new appNetworkElement.DataChara();
			// コボルド.
			appNetworkElement.DataChara c1;
			c1 = new appNetworkElement.DataChara();
			// チャーリー.
			appNetworkElement.DataChara c2;
			c2 = new appNetworkElement.DataChara();
			// アン.
			appNetworkElement.DataChara c3;
			c3 = new appNetworkElement.DataChara();

			c0.char_id = 11100101;
			c0.luck = 45;
			c0.bonus_luck = 9;
			// パラメータロード.
			appCharaParam.Data CharaData = null;
			appExpParam.Exp exp = null;

			CharaData = appCharaParam.GetData(c0.char_id);
			if (CharaData != null)
			{
				// Every member is set to its character's max level, and its param and experience
				// are read for that level.
				c0.level = CharaData.GetLvMax();
				c0.param = CharaData.GetParam((int)c0.level);
				// For this member only, the rarity table replaces the luck values set above; the
				// other three keep luck 1 and bonus 0 whatever their rarity.
				appRarityParam.Rarity rarity = appRarityParam.GetRarityParam(CharaData.GetRarity());
				if (rarity != null) 
				{
					c0.luck = rarity.GetLuckMax();
					c0.bonus_luck = rarity.GetBonusLuck();
				}
				exp = appExpParam.GetExp(CharaData.GetRarity(), (int)c0.level);
				c0.experience = exp.GetExp();
			}

			c1.char_id = 11100102;
			c1.luck = 1;
			c1.bonus_luck = 0;

			CharaData = appCharaParam.GetData(c1.char_id);
			if (CharaData != null) 
			{
				c1.level = CharaData.GetLvMax();
				c1.param = CharaData.GetParam((int)c1.level);
				exp = appExpParam.GetExp(CharaData.GetRarity(), (int)c1.level);
				c1.experience = exp.GetExp();
			}
				

			c2.char_id = 11100103;
			c2.luck = 1;
			c2.bonus_luck = 0;

			CharaData = appCharaParam.GetData(c2.char_id);
			if (CharaData != null)
			{
				c2.level = CharaData.GetLvMax();
				c2.param = CharaData.GetParam((int)c2.level);
				exp = appExpParam.GetExp(CharaData.GetRarity(), (int)c2.level);
				c2.experience = exp.GetExp();
			}

			c3.char_id = 11111803;
			c3.luck = 1;
			c3.bonus_luck = 0;
			CharaData = appCharaParam.GetData(c3.char_id);
			if (CharaData != null)
			{
				c3.level = CharaData.GetLvMax();
				c3.param = CharaData.GetParam((int)c3.level);
				exp = appExpParam.GetExp(CharaData.GetRarity(), (int)c3.level);
				c3.experience = exp.GetExp();
			}

			m_Charas = new appNetworkElement.DataChara[4]{ c0, c1, c2, c3 };

			// 幸運が最大のキャラを調べる.
			int wkMinLuckIdx = 0;
			int wkMinLuck = 0;
			// Despite the names, this tracks the highest total luck: strict < keeps the earliest
			// member on ties, and index 0 is used if every total is zero or less. Totals of 54, 1,
			// 1, 1 pick index 0.
			for (int i = 0, iNum = m_Charas.Length; i < iNum; ++i) {
				int charaLuck = m_Charas[i].luck + m_Charas[i].bonus_luck + m_Charas[i].extend_luck;
				if (wkMinLuck < charaLuck) {
					wkMinLuck      = charaLuck;
					wkMinLuckIdx = i;
				}
			}
			// パラメータ調整.
			m_TeamLuck.luck			= m_Charas[wkMinLuckIdx].luck;
			m_TeamLuck.bonus_luck	= m_Charas[wkMinLuckIdx].bonus_luck;
			m_TeamLuck.extend_luck	= m_Charas[wkMinLuckIdx].extend_luck;
		}
		return m_Charas;
	}

	static public int GetLeaderIndex(){ return m_LeaderIndex; }
	/*========================================================================*/
	static public string GetLeaderBraveBallDesc()
	{
		if (m_Charas == null || m_Charas.Length <= m_LeaderIndex) return string.Empty;
		appNetworkElement.DataChara wkChara = m_Charas[ m_LeaderIndex ];
		appCharaParam.Data wkParam = appCharaParam.GetData( wkChara.char_id );
		appCharaParam.Data.BombParam wkBomb = wkParam != null ? wkParam.GetBombParam() : null;
		if (wkBomb != null) {
			// The buf id is passed as a string along with the Braveball and message_s arguments; a
			// missing character or bomb param gives an empty string instead.
			int bufId = wkBomb.GetBufId();
			return appMessageParam.GetString(
					appMessageParam.Category.UI
				,	"Braveball"
				,	bufId.ToString()
				,	"message_s"
			);
		}
		return string.Empty;
	}
	/*========================================================================*/
	static public void SetMemberToQuestDesc()
	{
		if (m_Charas == null) {
			GetCharas();
		}
		appCommon.instance.playerDesc.Clear();
		for (int i = 0, iNum = m_Charas.Length; i < iNum; ++i) {
			appCommon.instance.playerDesc.Add(i, i==0, ref m_Charas[i]);
		}
	}
}
#endregion // Beginner Multi Charas
