// Stands in for the game's server: units (combine, evolve, mutate, exchange, sell), item exchange and gacha.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

static partial class Api
{
	static void RegisterUnit(Server s)
	{
		s.Route("/char/combine", Combine);
		s.Route("/char/evolve", c => Evolve(c, "evolutions"));
		s.Route("/char/mutate", c => Evolve(c, "mutations"));
		s.Route("/char/exchange", CharExchange);
		s.Route("/char/sell", Sell);
		s.Route("/item/exchange", ItemExchange);
		s.Route("/gacha/play", GachaPlay);
	}

	static JsonObject WithChars(Ctx c)
	{
		JsonObject r = WithUser(c);
		r["user_chars"] = J.Copy(c.User.Chars);
		return r;
	}

	static bool RemoveChars(Ctx c, List<long> ids)
	{
		if( !CanRemoveChars(c, ids) ) return false;
		foreach( long id in ids ) c.User.Chars.Remove(c.User.Char(id));
		return true;
	}

	/// <summary>Whether the units can be used up: each the user's, none the leader.</summary>
	static bool CanRemoveChars(Ctx c, List<long> ids)
	{
		return !ids.Contains(c.User.Get("leader_user_char_id")) && ids.All(id => c.User.Char(id) != null);
	}

	/// <summary>Set a unit's experience and the level that goes with it (capped at the table's top level).</summary>
	static void GiveExp(Ctx c, JsonObject ch, long exp)
	{
		long total = J.L(ch, "experience") + exp;
		int level = c.Data.LevelFor(J.L(ch, "char_id"), total, out int max);
		ch["experience"] = total;
		ch["level"] = Math.Min(level, max);
	}

	/// <summary>
	/// Materials give their comp_exp (x level), buildup items their base.exp; a material of the same chara adds 1 luck up to the
	/// rarity's luck_max. A great success is drawn at rules.json great_success_prob (of 1000). The coin is appUIUtil.GetCompCost's:
	/// with any material, (level - 1) x 100 + luck x 1000 of the unit, luck x 1000 + 100 a material unit, 100 an item (luck with
	/// bonus and extend, at most 100).
	/// </summary>
	static JsonObject Combine(Ctx c)
	{
		JsonObject ch = c.User.Char(c.L("user_char_id"));
		List<long> mats = c.Longs("material_user_char_ids");
		JsonArray items = J.A(c.Args, "buildup_items");
		if( ch == null || mats.Contains(J.L(ch, "id")) || !CanRemoveChars(c, mats) ) return c.Fail(Server.INVALID_PARAMETER);
		long charId = J.L(ch, "char_id"), exp = 0, luck = 0;
		long cost = mats.Count + items.Count > 0 ? (J.L(ch, "level") - 1) * 100 + CompLuck(ch) * 1000 + items.Sum(b => J.L(b, "cnt")) * 100 : 0;
		foreach( long id in mats )
		{
			JsonObject m = c.User.Char(id);
			if( m == null ) return c.Fail(Server.INVALID_PARAMETER);
			exp += J.L(c.Data.Chara(J.L(m, "char_id"))?["base"], "comp_exp", 100) * Math.Max(1, J.L(m, "level"));
			if( J.L(m, "char_id") == charId ) luck++;
			cost += CompLuck(m) * 1000 + 100;
		}
		if( c.User.Get("coin") < cost ) return c.Fail(Server.MONEY_INSUFFICIENT);
		if( items.GroupBy(b => J.L(b, "item_id")).Any(g => !(FindItem(c.User, 5, g.Key) is JsonObject i && J.L(i, "cnt") >= g.Sum(b => J.L(b, "cnt")))) )
			return c.Fail(Server.INVALID_PARAMETER);
		foreach( JsonNode b in items )
		{
			long itemId = J.L(b, "item_id"), cnt = J.L(b, "cnt");
			if( !TakeItem(c.User, 5, itemId, cnt) ) return c.Fail(Server.INVALID_PARAMETER);
			JsonObject item = J.Find(c.Data.Table("buildup_items"), "id", itemId);
			exp += J.L(item?["base"], "exp", 100) * cnt;
		}
		if( !RemoveChars(c, mats) ) return c.Fail(Server.INVALID_PARAMETER);
		TakeItem(c.User, 2, 0, cost);
		GiveExp(c, ch, exp);
		JsonObject rarity = c.Data.Table("rarity_tbl").OfType<JsonObject>().FirstOrDefault(r => J.I(r, "rare") == c.Data.Rare(charId));
		ch["luck"] = Math.Min(J.L(ch, "luck") + luck, J.L(rarity, "luck_max", 99));
		JsonObject res = WithChars(c);
		res["great_success"] = c.S.Random.Next(1000) < c.Data.Rule("great_success_prob", 0) ? 1 : 0;
		return res;
	}

	static long CompLuck(JsonObject ch) { return Math.Min(J.L(ch, "luck") + J.L(ch, "bonus_luck") + J.L(ch, "extend_luck"), 100); }

	/// <summary>Evolve (evolutions: coin + evolution items) or mutate (mutations: coin + material units + material_items) to next_char_id.</summary>
	static JsonObject Evolve(Ctx c, string list)
	{
		JsonObject ch = c.User.Char(c.L("user_char_id"));
		if( ch == null ) return c.Fail(Server.INVALID_PARAMETER);
		long next = c.L("next_char_id"), pattern = c.L("pattern_id");
		JsonObject e = J.A(c.Data.Chara(J.L(ch, "char_id")), list).OfType<JsonObject>()
			.FirstOrDefault(o => J.L(o, "char_id") == next && J.L(o, "pattern_id") == pattern);
		if( e == null || c.Data.Chara(next) == null ) return c.Fail(Server.INVALID_PARAMETER);
		if( c.User.Get("coin") < J.L(e, "coin") ) return c.Fail(Server.MONEY_INSUFFICIENT);
		JsonArray items = J.A(e, list == "evolutions" ? "materials" : "material_items");
		foreach( JsonNode m in items )
			if( !(FindItem(c.User, 6, J.L(m, "item_id")) is JsonObject i && J.L(i, "cnt") >= J.L(m, "cnt")) )
				return c.Fail(Server.INVALID_PARAMETER);
		if( list == "mutations" && !RemoveChars(c, c.Longs("material_user_char_ids")) ) return c.Fail(Server.INVALID_PARAMETER);
		foreach( JsonNode m in items ) TakeItem(c.User, 6, J.L(m, "item_id"), J.L(m, "cnt"));
		TakeItem(c.User, 2, 0, J.L(e, "coin"));
		ch["char_id"] = next;
		ch["level"] = 1;
		ch["experience"] = 0;
		if( J.Find(c.User.Collections, "char_id", next) == null ) c.User.Collections.Add(new JsonObject { ["user_id"] = c.User.Id, ["char_id"] = next, ["state"] = 1 });
		return WithChars(c);
	}

	/// <summary>
	/// rules.json char_exchanges (appHomeParams.ExchangeParams by pattern id): [{id, char_id, cnt, exc_limit, need_rarity,
	/// need_luck_one, need_luck_sum, items:[{item_type,item_id,cnt}]}]. The material units sent (rarity need_rarity or more,
	/// luck need_luck_one or more each, need_luck_sum in all) are used up for cnt units of char_id, at most exc_limit times.
	/// </summary>
	static JsonObject CharExchange(Ctx c)
	{
		long exId = c.L("char_exchange_id");
		JsonObject ex = J.Find(J.A(c.Data.Rules, "char_exchanges"), "id", exId);
		if( ex == null ) return c.Fail(Server.INVALID_PARAMETER);
		List<long> mats = c.Longs("material_user_char_ids");
		long luckSum = 0;
		foreach( long id in mats )
		{
			JsonObject m = c.User.Char(id);
			if( m == null ) return c.Fail(Server.INVALID_PARAMETER);
			long luck = J.L(m, "luck") + J.L(m, "bonus_luck") + J.L(m, "extend_luck");
			if( c.Data.Rare(J.L(m, "char_id")) < J.L(ex, "need_rarity") || luck < J.L(ex, "need_luck_one") ) return c.Fail(Server.INVALID_PARAMETER);
			luckSum += luck;
		}
		JsonArray counts = J.Arr(c.User.Data, "char_exchange_counts");
		JsonObject done = J.Find(counts, "char_exchange_id", exId);
		if( luckSum < J.L(ex, "need_luck_sum") || (J.L(ex, "exc_limit") > 0 && J.L(done, "count") >= J.L(ex, "exc_limit")) || !CanRemoveChars(c, mats) ) return c.Fail(Server.INVALID_PARAMETER);
		foreach( JsonNode i in J.A(ex, "items") )
			if( !TakeItem(c.User, J.L(i, "item_type"), J.L(i, "item_id"), J.L(i, "cnt")) ) return c.Fail(Server.INVALID_PARAMETER);
		if( !RemoveChars(c, mats) ) return c.Fail(Server.INVALID_PARAMETER);
		for( long n = 0; n < Math.Max(1, J.L(ex, "cnt", 1)); n++ ) AddChar(c, c.User, J.L(ex, "char_id"));
		if( done == null ) counts.Add(new JsonObject { ["char_exchange_id"] = exId, ["count"] = 1 });
		else done["count"] = J.L(done, "count") + 1;
		return WithChars(c);
	}

	/// <summary>Each unit sold gives its base.price in coin.</summary>
	static JsonObject Sell(Ctx c)
	{
		List<long> ids = c.Longs("user_char_ids");
		long coin = ids.Sum(id => J.L(c.Data.Chara(J.L(c.User.Char(id), "char_id"))?["base"], "price", 100));
		if( !RemoveChars(c, ids) ) return c.Fail(Server.INVALID_PARAMETER);
		c.User.Add("coin", coin);
		return WithChars(c);
	}

	/// <summary>evolution_items row's exchange {exchange_id, require_cnt}: require_cnt of item evolution_item_id (type 6) become one exchange_id.</summary>
	static JsonObject ItemExchange(Ctx c)
	{
		long id = c.L("evolution_item_id");
		JsonObject row = J.Find(c.Data.Table("evolution_items"), "id", id);
		JsonNode b = row?["exchange"];
		if( b == null || J.L(b, "exchange_id") == 0 || !TakeItem(c.User, 6, id, J.L(b, "require_cnt", 1)) ) return c.Fail(Server.INVALID_PARAMETER);
		GiveItem(c, c.User, 6, J.L(b, "exchange_id"), 1);
		return WithUser(c);
	}

	/// <summary>
	/// data/server/gacha.json lineups: DataGachaLineup plus "pool": [{char_id, weight}]. A product costs consume_item_cnt of
	/// consume_item_type/id per play and draws quantity units; play_limit per lineup (2000 when over).
	/// </summary>
	static JsonObject GachaPlay(Ctx c)
	{
		long productId = c.L("gacha_product_id"), count = Math.Max(1, c.L("count", 1));
		JsonObject lineup = null, product = null;
		foreach( JsonNode l in c.Data.Gacha )
		{
			product = J.Find(J.A(l, "gacha_products"), "id", productId);
			if( product != null ) { lineup = (JsonObject)l; break; }
		}
		JsonObject r = new JsonObject { ["get_user_char_ids"] = new JsonArray(), ["get_user_items"] = new JsonArray(), ["bonus_rewards"] = new JsonArray() };
		if( product == null ) { c.Result = Server.INVALID_PARAMETER; return WithChars(c); }

		long lineupId = J.L(lineup, "id");
		JsonArray counts = J.Arr(c.User.Data, "gacha_play_counts");
		JsonObject played = J.Find(counts, "gacha_lineup_id", lineupId);
		if( played == null ) { played = new JsonObject { ["gacha_lineup_id"] = lineupId, ["count"] = 0 }; counts.Add(played); }
		long limit = J.L(lineup, "play_limit");
		if( limit > 0 && J.L(played, "count") + count > limit ) { c.Result = Server.GACHA_OVER_LIMIT; r = WithChars(c); r["get_user_char_ids"] = new JsonArray(); return r; }
		if( !TakeItem(c.User, J.L(product, "consume_item_type"), J.L(product, "consume_item_id"), J.L(product, "consume_item_cnt") * count) )
			return c.Fail(Server.MONEY_INSUFFICIENT, WithChars(c));
		played["count"] = J.L(played, "count") + count;

		JsonArray pool = J.A(lineup, "pool");
		long total = pool.Sum(p => Math.Max(0, J.L(p, "weight", 1)));
		JsonArray got = new JsonArray();
		for( long n = 0; n < count * Math.Max(1, J.L(product, "quantity", 1)) && total > 0; n++ )
		{
			long pick = (long)(c.S.Random.NextDouble() * total);
			foreach( JsonNode p in pool )
			{
				pick -= Math.Max(0, J.L(p, "weight", 1));
				if( pick >= 0 ) continue;
				got.Add(J.L(AddChar(c, c.User, J.L(p, "char_id")), "id"));
				break;
			}
		}
		r = WithChars(c);
		r["get_user_char_ids"] = got;
		r["get_user_items"] = new JsonArray();
		r["bonus_rewards"] = new JsonArray();
		return r;
	}
}
