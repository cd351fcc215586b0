/*
 * Carries fixed scores for one area as a 16-byte record: an area index and three floats. OnEvent
 * gives each entry of the team manager's player list the score at the same position. Positions
 * past the third get zero. Clone copies everything unchanged, since nothing here depends on the
 * player.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class appBattleEventData_MasterScore : appBattleEventData.Request
{
	public int areaIndex;

	/// <summary>
	/// Always three slots: Serialize and Deserialize touch indices 0 to 2 only. Each instance
	/// allocates its own array, so Clone writes into a fresh copy.
	/// </summary>
	public float[] scores = new float[3];

	public override appBattleEventData.Type type
	{
		get
		{
			return appBattleEventData.Type.MASTER_SCORE;
		}
	}

	public override int code
	{
		get
		{
			return 130;
		}
	}

	public override int count
	{
		get
		{
			return 16;
		}
	}

	public override string ToString()
	{
		return string.Concat(new object[]
		{
			"GameEvent: areaIndex=",
			this.areaIndex,
			", user1_score=",
			this.scores[0],
			", user2_score=",
			this.scores[1],
			", user3_score=",
			this.scores[2]
		});
	}

	public override void OnEvent()
	{
		List<appTeamPlayer> playerList = appTeamManager.instance.GetPlayerList();
		int num = this.scores.Length;
		// Scores align with list position, not with non-null players. A null entry is skipped but
		// still uses its slot. With four players and scores {10, 20, 30}, the fourth player gets
		// 0.
		for (int count = playerList.Count, i = 0; i < count; i++)
		{
			if (playerList[i] != null)
			{
				float setScore = 0f;
				if (i < num)
				{
					setScore = this.scores[i];
				}
				playerList[i].SetFixedScore(this.areaIndex, setScore);
			}
		}
	}

	public static new appBattleEventData.Request Create()
	{
		return new appBattleEventData_MasterScore();
	}

	public override appBattleEventData.Request Clone(int playerId)
	{
		appBattleEventData_MasterScore appBattleEventData_MasterScore = new appBattleEventData_MasterScore();
		appBattleEventData_MasterScore.areaIndex = this.areaIndex;
		// Element-by-element copy keeps the clone's array separate from this one.
		appBattleEventData_MasterScore.scores[0] = this.scores[0];
		appBattleEventData_MasterScore.scores[1] = this.scores[1];
		appBattleEventData_MasterScore.scores[2] = this.scores[2];
		return appBattleEventData_MasterScore;
	}

	public override void Serialize(MemoryStream ms)
	{
		ms.Write(BitConverter.GetBytes(this.areaIndex), 0, 4);
		ms.Write(BitConverter.GetBytes(this.scores[0]), 0, 4);
		ms.Write(BitConverter.GetBytes(this.scores[1]), 0, 4);
		ms.Write(BitConverter.GetBytes(this.scores[2]), 0, 4);
	}

	public override int Deserialize(byte[] bytes, int n)
	{
		// Offsets 0, 4, 8, 12 mirror Serialize.
		this.areaIndex = BitConverter.ToInt32(bytes, n);
		this.scores[0] = BitConverter.ToSingle(bytes, n + 4);
		this.scores[1] = BitConverter.ToSingle(bytes, n + 8);
		this.scores[2] = BitConverter.ToSingle(bytes, n + 12);
		return this.count;
	}
}
