// Rules of the master-data decoders: the JSON the server stand-in serves under /master, read by the
// game's *Param classes, and the level, experience and luck values the home and battle jobs take from them.
using System.Collections;
using System.Text;
using Xunit;

namespace Game.Tests
{
	[Collection("RulesTests")]
	public class ParamRulesTests
	{
		// rare 1 listed out of order: the decoder sorts by level
		const string ExpTable = "[{\"rare\":1,\"levels\":[{\"level\":3,\"exp\":200},{\"level\":1,\"exp\":0},{\"level\":2,\"exp\":50}]},"
			+ "{\"rare\":2,\"levels\":[{\"level\":1,\"exp\":0},{\"level\":2,\"exp\":80}]}]";

		public ParamRulesTests()
		{
			RulesEnv.Init();
			Assert.Null(appExpParam.Decode(MiniJSONUtil.CreateList(ExpTable)));
		}

		// experience to level: the highest level whose threshold is reached; an unknown rarity gives 1
		[Theory]
		[InlineData(1, 0, 1)]
		[InlineData(1, 49, 1)]
		[InlineData(1, 50, 2)]
		[InlineData(1, 199, 2)]
		[InlineData(1, 100000, 3)]
		[InlineData(2, 80, 2)]
		[InlineData(9, 100000, 1)]
		public void ExpTableGivesLevel(int rare, long exp, int level)
		{
			Assert.Equal(level, appExpParam.GetLv(rare, exp));
			Assert.Equal(rare == 1 ? 3 : rare == 2 ? 2 : 1, appExpParam.GetMaxLevel(rare));
		}

		// the binary form of a table (ArrayUtil writer and reader) decodes to the same table
		[Fact]
		public void ExpTableBinaryRoundTrip()
		{
			byte[] bin = appExpParam.BinaryEncode(Encoding.UTF8.GetBytes(ExpTable));
			Assert.NotNull(bin);
			appExpParam.Initialize();
			Assert.Equal(1, appExpParam.GetMaxLevel(1));
			Assert.Null(appExpParam.BinaryDecode(bin));
			Assert.Equal(3, appExpParam.GetMaxLevel(1));
			Assert.Equal(2, appExpParam.GetLv(1, 120));
			Assert.Equal(200, appExpParam.GetExp(1, 3).GetExp());
		}

		// a damage's binary form keeps the receiver's hit stop at its default -1 (take the attacker's), not 255
		[Fact]
		public void DamageBinaryRoundTripKeepsReceiverHitStop()
		{
			ArrayUtil.Writer writer = new ArrayUtil.Writer();
			writer.Begin("damage", 64);
			new appAttackParam.Damage(null).BinaryEncode(writer);
			ArrayUtil.Reader reader = new ArrayUtil.Reader();
			Assert.True(reader.Begin("damage", writer.End()));
			appAttackParam.Damage damage = new appAttackParam.Damage(null);
			damage.BinaryDecode(reader);
			Assert.Equal(-1, damage.hitStopEn);
			Assert.Equal(4, damage.hitStop);
		}

		// a unit's stats between two listed levels are interpolated and floored; outside they are clamped
		[Theory]
		[InlineData(0, 100, 1000)]
		[InlineData(1, 100, 1000)]
		[InlineData(5, 122, 1222)]
		[InlineData(10, 150, 1500)]
		[InlineData(99, 150, 1500)]
		public void CharaStatsByLevel(int level, float atk, float life)
		{
			const string charas = "[{\"id\":11102101,\"category\":1,\"base\":{\"rare\":1,\"attr\":1},"
				+ "\"levels\":[{\"lv\":10,\"life\":1500,\"atk\":150},{\"lv\":1,\"life\":1000,\"atk\":100}]}]";
			Assert.Null(appCharaParam.DecodeParam(MiniJSONUtil.CreateList(charas)));
			var param = appCharaParam.GetData(11102101).GetParam(level);
			Assert.Equal(atk, param.GetAtk());
			Assert.Equal(life, param.GetLife());
			Assert.Equal(atk, param.GetAtkGimmick());
		}

		// the beginner multi party: each member at its max level, with that level's stats
		[Fact]
		public void BeginnerMultiPartyStatsAtMaxLevel()
		{
			string charas = "[";
			foreach( int id in new[] { 11100101, 11100102, 11100103, 11111803 } )
				charas += "{\"id\":" + id + ",\"category\":1,\"base\":{\"rare\":1,\"attr\":1},\"levels\":[{\"lv\":1,\"life\":1000,\"atk\":100},{\"lv\":3,\"life\":1500,\"atk\":150}]},";
			Assert.Null(appCharaParam.DecodeParam(MiniJSONUtil.CreateList(charas.TrimEnd(',') + "]")));
			Assert.Null(appRarityParam.Decode(MiniJSONUtil.CreateList("[{\"id\":1,\"rare\":1,\"luck_max\":10}]")));
			foreach( var chara in appBeginnerMultiCharaData.GetCharas() )
			{
				Assert.Equal(3, (int)chara.level);
				Assert.Equal(150f, chara.param.GetAtk());
			}
		}

		// a gimmick level above its last launcher's level (within the gimmick's levels) takes that last launcher
		[Fact]
		public void GimmickLauncherAboveItsLastLevel()
		{
			Assert.Null(appGimmickParam.DecodeParam(MiniJSONUtil.CreateList("[{\"id\":42000102,\"base\":{\"gm_type\":2},"
				+ "\"levels\":[{\"lv\":1},{\"lv\":10}],\"launch\":{\"1\":{\"atk\":\"a\"},\"5\":{\"atk\":\"b\"}}}]")));
			Assert.Equal("b", appGimmickParam.GetData(42000102).GetLauncher(7).GetAtkId());
		}

		// rows are keyed by "rare"; the total luck limit is base + bonus + extension, 0 for an unknown rarity
		[Theory]
		[InlineData(3, 30, 45)]
		[InlineData(7, 0, 0)]
		public void RarityLuckLimits(int rare, int luckMax, int totalMax)
		{
			Assert.Null(appRarityParam.Decode(MiniJSONUtil.CreateList(
				"[{\"id\":7,\"rare\":3,\"luck_max\":30,\"bonus_luck\":5,\"extend_luck_max\":10},{\"id\":1,\"rare\":1,\"luck_max\":10}]")));
			Assert.Equal(luckMax, appRarityParam.GetLuckMax(rare));
			Assert.Equal(totalMax, appRarityParam.GetTotalLuckMax(rare));
		}

		// the crown popup's unit reward: the reward whose required crown count is met, also when met exactly
		[Fact]
		public void CrownRewardOfUnitAtItsRequirement()
		{
			const string unit = "{\"item_type\":6,\"item_id\":11102101,\"cnt\":1}";
			Assert.Null(appCrownParam.Decode(MiniJSONUtil.CreateDictionary("{\"crown_achievements\":[{\"id\":1}],"
				+ "\"crown_rewards\":[{\"id\":1,\"require_crown_cnt\":0,\"items\":[" + unit + "]},{\"id\":2,\"require_crown_cnt\":100,\"items\":[" + unit + "]}],"
				+ "\"crown_abilities\":[{\"id\":1,\"ability_type\":1}]}")));
			var item = new appNetworkElement.DataItem { item_type = 6, item_id = 11102101, cnt = 1 };
			Assert.Equal(0, appUIUtil.GetCrownRewardFromItem(item, 99).GetRequireCrownCnt());
			Assert.Equal(100, appUIUtil.GetCrownRewardFromItem(item, 100).GetRequireCrownCnt());
		}
	}
}
