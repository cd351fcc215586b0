// Rules of battle and quest results: attribute and guard rates of the damage calculation, the auto-lap
// (RoundPlay) tallies, the security log sent with /quest/finish, the stage-clear event of appMAT, a boss
// action's additional processes; and UI parts the screens rest on (the tap marker's pool, the battle chara
// icon, the one-way drag object, the scroll loop view), run on engine objects made here.
using System.Collections;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	[Collection("RulesTests")]
	public class BattleRulesTests
	{
		public BattleRulesTests() { RulesEnv.Init(); }

		// attribute advantage: fire > forest > water > fire, light <-> dark; arguments are (defender, attacker)
		[Theory]
		[InlineData(appCommonParam.AttrType.FOREST, appCommonParam.AttrType.FIRE, 1.3f)]
		[InlineData(appCommonParam.AttrType.FIRE, appCommonParam.AttrType.FOREST, 0.7f)]
		[InlineData(appCommonParam.AttrType.FIRE, appCommonParam.AttrType.WATER, 1.3f)]
		[InlineData(appCommonParam.AttrType.LIGHT, appCommonParam.AttrType.DARK, 1.3f)]
		[InlineData(appCommonParam.AttrType.DARK, appCommonParam.AttrType.NONE, 1.0f)]
		public void AttributeRate(appCommonParam.AttrType defender, appCommonParam.AttrType attacker, float rate)
		{
			Assert.Equal(rate, appCommonParam.CalcAttrType(defender, attacker));
		}

		// guard abilities (from abilities.json): the attribute guard applies to its attribute, the lower of
		// attribute and condition guard wins, an anti-damage ability voids the kind
		[Theory]
		[InlineData(new[] { 150 }, 1, 0, 0.7f)]            // GUARD_FIRE 70, fire hit
		[InlineData(new[] { 150 }, 2, 0, 1.0f)]            // GUARD_FIRE 70, water hit
		[InlineData(new[] { 150, 204 }, 1, 1, 0.5f)]       // + GUARD_POISON 50, fire poison hit
		[InlineData(new[] { 150, 231 }, 1, 1, 0.0f)]       // + ANTI_DAMAGE_POISON
		public void GuardRate(int[] abilities, int attr, int kind, float rate)
		{
			Assert.Null(appAbilityParam.Decode(MiniJSONUtil.CreateList(
				"[{\"id\":150,\"value\":[70]},{\"id\":204,\"value\":[50]},{\"id\":231,\"value\":[]}]")));
			var ability = new appAbility();
			foreach( int id in abilities ) ability.Add((appAbility.Type)id);
			var dmg = new appAttackParam.Damage(MiniJSONUtil.CreateDictionary("{\"attr\":" + attr + ",\"kind\":" + (kind == 1 ? (int)appAttackParam.DamageKind.POISON : 0) + "}"));
			Assert.Equal(rate, appAbility.CalcGuard(ability, new appObject.DamageMessage.Param(null, 100f, dmg)), 3);
		}

		// auto-laps: clears, no-continue clears and rewards add up over the rounds; coins go to the coin total
		[Fact]
		public void RoundPlayTalliesRounds()
		{
			var rp = new appGameParam.RoundPlay();
			rp.Clear();
			rp.SetRepeatNum(3);
			string[] rounds = {
				"{\"normal\":{\"item_id\":100,\"item_type\":5,\"cnt\":2},\"drop\":[{\"item_id\":1,\"item_type\":2,\"cnt\":300}]}",
				"{\"normal\":{\"item_id\":100,\"item_type\":5,\"cnt\":3}}",
			};
			for( int i = 0; i < rounds.Length; i++ )
			{
				var bonus = new appNetworkElement.DataGotBonus();
				bonus.Parse(MiniJSONUtil.CreateDictionary(rounds[i]));
				rp.SetContinueNum(i);
				rp.AddClearNum();
				rp.AddItem(ref bonus, 10 * (i + 1));
			}
			Assert.Equal(2, rp.GetClearNum());
			Assert.Equal(1, rp.GetNoContinueNum());
			Assert.Equal(0.5f, rp.GetNoContinueRate());
			Assert.Equal(1, rp.GetRestRepeatNum());
			Assert.Equal(300, rp.GetCoin());
			Assert.Equal(30, rp.GetExp());
			var item = Assert.Single(rp.GetItems());
			Assert.Equal((5, 100, 5), (item.item_type, item.item_id, item.cnt));
		}

		// crystal shards turn into crystals at the need for the n-th crystal (scores: 10, then 12), the rest is kept
		[Theory]
		[InlineData(9, 0, 9)]
		[InlineData(25, 2, 3)]
		public void ShardsMakeCrystals(int shards, int crystals, int rest)
		{
			appScoreParam.Decode(MiniJSONUtil.CreateDictionary("{\"SINGLE\":[{\"rate\":1,\"sub\":10},{\"rate\":1,\"sub\":12}]}"));
			var info = new appGameParam.BattleInfo();
			info.Initialize();
			info.SetupCrystalShardParam(appScoreParam.PlayType.SINGLE, 1);
			sysMonoSingleton<sysSecurityLog>.instance.SetKarma(sysSecurityLog.KARMA_LEVEL.NONE);	// its wave log needs a battle team
			try
			{
				Assert.Equal(crystals, info.AddCrystalShardReg(shards));
				Assert.Equal(rest, info.crystalShardReg);
			}
			finally { sysMonoSingleton<sysSecurityLog>.instance.SetKarma(sysSecurityLog.KARMA_LEVEL.NORMAL); }
		}

		// drops picked up in battle are sent with /quest/finish, except in-game items, shards and crystals
		[Theory]
		[InlineData(appCommonParam.ItemType.CHARA, true)]
		[InlineData(appCommonParam.ItemType.COIN, true)]
		[InlineData(appCommonParam.ItemType.INGAME, false)]
		[InlineData(appCommonParam.ItemType.CRYSTAL_SHARD, false)]
		[InlineData(appCommonParam.ItemType.CRYSTAL, false)]
		public void DropsSentWithFinish(appCommonParam.ItemType type, bool sent)
		{
			var info = new appGameParam.BattleInfo();
			info.Initialize();
			info.AddDropItemData(new appNetworkElement.DataItem { item_id = 11102101, item_type = (int)type, cnt = 1 });
			Assert.Equal(sent ? 1 : 0, info.getItems.Length);
		}

		// the /quest/finish payload carries the security log unless karma is NONE
		[Theory]
		[InlineData(sysSecurityLog.KARMA_LEVEL.NORMAL, true)]
		[InlineData(sysSecurityLog.KARMA_LEVEL.NONE, false)]
		public void FinishParamCarriesSecurityLog(sysSecurityLog.KARMA_LEVEL karma, bool logged)
		{
			var log = sysMonoSingleton<sysSecurityLog>.instance;
			log.SetKarma(karma);
			log.StartQuest("61000100", false);
			sysJson json = new appNetElm_QuestFinish.Request { user_quest_id = 3 }.ToJson();
			Assert.Equal(logged, json.HasField("security_log"));
			if( logged )
			{
				Assert.Equal(61000100L, json.GetField("security_log").GetFieldLong("map_id"));
				Assert.Equal((int)karma, json.GetField("security_log").GetFieldInt("karma"));
			}
			log.SetKarma(sysSecurityLog.KARMA_LEVEL.NORMAL);
		}

		// a tap's marker closes itself after 0.5 s and goes back to the battle's UI pool, so the next tap takes it again
		[Fact]
		public void TapMarkerBackToPool()
		{
			var root = new GameObject("UI Root");
			appUITouchPos first = null, second = null;
			try
			{
				root.AddComponent<UIRoot>();
				var container = root.AddComponent<appUIRootContainer>();
				IEnumerator load = container.CacheLoad();
				while( load.MoveNext() ) { }
				first = appUITouchPos.Create(Vector2.zero);
				for( int i = 0; i < 30; i++ ) EngineHost.Step(1f / 30f);
				second = appUITouchPos.Create(Vector2.zero);
				Assert.Same(first, second);
			}
			finally
			{
				if( first != null ) Object.DestroyImmediate(first.gameObject);
				if( second != null && second != first ) Object.DestroyImmediate(second.gameObject);
				Object.DestroyImmediate(root);
			}
		}

		// the MAT stage-clear event: only the listed chapter-stage (5-1) read from the quest comment, only in the standalone app
		[Theory]
		[InlineData("com.beldarix.bksdash", "5-1-2 toll gate", true)]
		[InlineData("com.beldarix.bksdash", "5-1 toll gate", true)]
		[InlineData("com.beldarix.bksdash", "5-2-1 toll gate", false)]
		[InlineData("com.beldarix.bksdash", "15-1 toll gate", false)]
		[InlineData("com.beldarix.bksdash", "5-1", false)]
		[InlineData("jp.other.app", "5-1-2 toll gate", false)]
		public void StageClearEventTarget(string bundle, string comment, bool target)
		{
			string keep = Application.bundleIdentifier;
			Application.bundleIdentifier = bundle;
			var go = new GameObject("mat");
			try
			{
				var mat = go.AddComponent<appMAT>();
				var quest = new appStageParam.QuestData(null, 0, "q") { comment = comment };
				Assert.Equal(target, mat.CheckEventStageClear(quest));
			}
			finally
			{
				Application.bundleIdentifier = keep;
				Object.DestroyImmediate(go);
			}
		}

		// a boss action's additional process left at its default type (none) does nothing, in the update and at the end
		[Fact]
		public void BossActionSkipsUnsetAdditionalProcess()
		{
			Assert.Null(appCharaParam.DecodeParam(MiniJSONUtil.CreateList("[{\"id\":31102101,\"category\":3,\"base\":{},\"levels\":[{\"lv\":1}]}]")));
			var go = new GameObject("chara");
			try
			{
				var chara = go.AddComponent<appChara>();
				chara.Initialize(new appCharaElement(appCharaParam.GetData(31102101)));
				var param = appBossActionWorkInfoParam.CreateBossActionWorkParam(appBossAction.Type.ATTACK01);
				param.Import(MiniJSONUtil.CreateDictionary("{\"additionalProcessParam\":{\"list\":[{\"Condition\":-1}]}}"));
				var action = new appBossAction("attack", appBossAction.Type.ATTACK01, chara);
				action.SetWork(new appBossActionWorkInfo { actParam = param });
				action.OnBegin();
				action.Update();
				action.OnEnd();
			}
			finally
			{
				Object.DestroyImmediate(go);
			}
		}

		// a battle chara icon opens and closes after its setup
		[Fact]
		public void CharaIconOpensAndClosesAfterSetup()
		{
			var go = new GameObject("CharaButton01");
			try
			{
				var icon = go.AddComponent<appUIIngameCharaIcon>();
				icon.Setup();
				icon.Open();
				icon.Close();
			}
			finally { Object.DestroyImmediate(go); }
		}

		// a one-way drag object set to a drag rate reads that rate back (Up goes toward -y, as its drag clamp)
		[Fact]
		public void DragRateSetIsReadBack()
		{
			var go = new GameObject("Curtain");
			go.SetActive(false);
			try
			{
				go.AddComponent<UIDragObjectExt>();
				var drag = go.AddComponent<appUIDragObject>();
				var flags = BindingFlags.NonPublic | BindingFlags.Instance;
				typeof(appUIDragObject).GetField("m_Direction", flags).SetValue(drag, appUIDragObject.DraggableDirection.Up);
				object end = typeof(appUIDragObject).GetField("m_DragEnd", flags).GetValue(drag);
				end.GetType().GetField("isEnable").SetValue(end, true);
				end.GetType().GetField("value").SetValue(end, 200f);
				go.SetActive(true);
				drag.SetDragRate(0.5f);
				Assert.Equal(0.5f, drag.GetDragRate());
			}
			finally { Object.DestroyImmediate(go); }
		}

		// a scroll loop view given its scroll view after Awake sees what lies in the view
		[Fact]
		public void ScrollLoopSetAfterAwakeSeesItsView()
		{
			var go = new GameObject("ScrollView");
			try
			{
				var panel = go.AddComponent<UIPanel>();
				panel.clipping = UIDrawCall.Clipping.SoftClip;
				panel.baseClipRegion = new Vector4(0, 0, 400, 300);
				var view = go.AddComponent<UIScrollView>();
				var loop = go.AddComponent<appUIScrollLoopView>();
				Assert.True(loop.SetScrollView(view));
				Assert.True(loop.IsVisible(Vector3.zero, new Vector3(10, 10, 0)));
			}
			finally { Object.DestroyImmediate(go); }
		}
	}
}
