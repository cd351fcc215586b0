/*
 * Sends the host's battle results as a message whose length depends on the number of players and
 * areas. On receipt the results are passed to battleInfo.Result.
 */
using System;
using System.IO;
using appGameParam;

/// <summary>
/// Sends the host's battle results to the other players. The payload has a variable length:
/// lastAttacker and the player count, then per player id, dead, timer and the area count, then
/// per area clearTime, rank and score.
/// </summary>
public class appBattleEventData_Result : appBattleEventData.Request
{
	public BattleInfo.PlayerResult[] playerResults;

	/// <summary>
	/// -1 is the value kept when no last attacker is set.
	/// </summary>
	public int lastAttacker = -1;

	public override appBattleEventData.Type type
	{
		get
		{
			return appBattleEventData.Type.RESULT;
		}
	}

	public override int code
	{
		get
		{
			return 126;
		}
	}

	public override int count
	{
		get
		{
			// 8 bytes cover lastAttacker and the player count. Each player adds 16 bytes, and each
			// of its areas adds 12. For example, two players with 3 and 0 areas give 8 + 16 + 36 +
			// 16 = 76.
			int size = 8;
			if (this.playerResults != null)
			{
				for (int i = 0; i < this.playerResults.Length; i++)
				{
					BattleInfo.PlayerResult p = this.playerResults[i];
					// A null player still counts 16 bytes, because Serialize writes a default
					// PlayerResult in its place.
					size += 16 + ((p != null && p.areas != null) ? p.areas.Length * 12 : 0);
				}
			}
			return size;
		}
	}

	public override string ToString()
	{
		return "Result: lastAttacker=" + this.lastAttacker + ", players=" + ((this.playerResults != null) ? this.playerResults.Length : 0);
	}

	public override void OnEvent()
	{
		appCommon.instance.battleInfo.Result(this.lastAttacker, this.playerResults);
	}

	public static new appBattleEventData.Request Create()
	{
		return new appBattleEventData_Result();
	}

	public override appBattleEventData.Request Clone(int playerId)
	{
		// The copy shares the same playerResults array. Nothing is remapped per player.
		return new appBattleEventData_Result
		{
			playerResults = this.playerResults,
			lastAttacker = this.lastAttacker
		};
	}

	public override void Serialize(MemoryStream ms)
	{
		int num = (this.playerResults != null) ? this.playerResults.Length : 0;
		ms.Write(BitConverter.GetBytes(this.lastAttacker), 0, 4);
		ms.Write(BitConverter.GetBytes(num), 0, 4);
		for (int i = 0; i < num; i++)
		{
			// Null players and areas are written as default-constructed entries, so the bytes
			// written match count.
			BattleInfo.PlayerResult p = this.playerResults[i] ?? new BattleInfo.PlayerResult();
			int areaNum = (p.areas != null) ? p.areas.Length : 0;
			ms.Write(BitConverter.GetBytes(p.id), 0, 4);
			ms.Write(BitConverter.GetBytes(p.dead), 0, 4);
			ms.Write(BitConverter.GetBytes(p.timer), 0, 4);
			ms.Write(BitConverter.GetBytes(areaNum), 0, 4);
			for (int j = 0; j < areaNum; j++)
			{
				BattleInfo.PlayerResult.AreaResult a = p.areas[j] ?? new BattleInfo.PlayerResult.AreaResult();
				ms.Write(BitConverter.GetBytes(a.clearTime), 0, 4);
				ms.Write(BitConverter.GetBytes(a.rank), 0, 4);
				ms.Write(BitConverter.GetBytes(a.score), 0, 4);
			}
		}
	}

	public override int Deserialize(byte[] bytes, int n)
	{
		int start = n;
		this.lastAttacker = BitConverter.ToInt32(bytes, n);
		int num = BitConverter.ToInt32(bytes, n + 4);
		n += 8;
		// The array is sized from the received count, and every entry and its areas are rebuilt
		// from the bytes.
		this.playerResults = new BattleInfo.PlayerResult[num];
		for (int i = 0; i < num; i++)
		{
			BattleInfo.PlayerResult p = new BattleInfo.PlayerResult();
			p.id = BitConverter.ToInt32(bytes, n);
			p.dead = BitConverter.ToInt32(bytes, n + 4);
			p.timer = BitConverter.ToSingle(bytes, n + 8);
			int areaNum = BitConverter.ToInt32(bytes, n + 12);
			n += 16;
			p.areas = new BattleInfo.PlayerResult.AreaResult[areaNum];
			for (int j = 0; j < areaNum; j++)
			{
				BattleInfo.PlayerResult.AreaResult a = new BattleInfo.PlayerResult.AreaResult();
				a.clearTime = BitConverter.ToSingle(bytes, n);
				a.rank = BitConverter.ToInt32(bytes, n + 4);
				a.score = BitConverter.ToSingle(bytes, n + 8);
				n += 12;
				p.areas[j] = a;
			}
			this.playerResults[i] = p;
		}
		// Returns the bytes actually consumed, measured from the start offset. Unlike the
		// fixed-size events, this depends on the data that was read.
		return n - start;
	}
}
