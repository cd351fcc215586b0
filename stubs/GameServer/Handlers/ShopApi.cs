// Stands in for the game's server: spending orbs (/money/use), the monthly spending limit by age, and billing, which never completes (the state stays unpaid).
using System;
using System.Linq;
using System.Text.Json.Nodes;

static partial class Api
{
	const long STAMINA_SHOP_ITEM_ID = 95000100;

	static void RegisterShop(Server s)
	{
		s.Route("/money/use", MoneyUse);
		s.Route("/money/remaining_amount", MoneyRemainingAmount);
		s.Route("/money/purchase", c => new JsonObject { ["state"] = 0, ["interval"] = 3000, ["confirmation_id"] = c.Store.NextId("confirmation", 1) });
		s.Route("/money/check", c => WithUser(c, new JsonObject { ["state"] = 1, ["interval"] = 3000, ["product_id"] = 0 }));
	}

	/// <summary>
	/// The monthly spending limit of the age sent (rules.json money_limits: age -> limit; an age without one is not limited)
	/// less what the user bought this month (UTC): the user's purchases [{price, at}], which a completed purchase adds
	/// (billing here never completes, so only a state file that holds them has any).
	/// </summary>
	static JsonObject MoneyRemainingAmount(Ctx c)
	{
		JsonNode limit = c.Data.Rules["money_limits"]?[c.I("age").ToString()];
		if( limit == null ) return new JsonObject { ["limited"] = false, ["remaining"] = 0 };
		DateTime now = DateTimeOffset.FromUnixTimeSeconds(c.Now).UtcDateTime;
		long month = new DateTimeOffset(now.Year, now.Month, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds();
		long spent = J.A(c.User.R, "purchases").Where(p => J.L(p, "at") >= month).Sum(p => J.L(p, "price"));
		return new JsonObject { ["limited"] = true, ["remaining"] = Math.Max(0, J.ToL(limit) - spent) };
	}

	/// <summary>
	/// information.json shop_items: DataShopItem {id, desc_id, cost, enabled, start_at, end_at} plus what it gives: "stamina": true refills
	/// stamina (95000100 always does), "char_slot": N adds unit slots, "items": [{item_type, item_id, cnt}].
	/// </summary>
	static JsonObject MoneyUse(Ctx c)
	{
		long id = c.L("shop_item_id");
		JsonObject item = J.Find(J.A(c.Data.Information, "shop_items"), "id", id);
		if( item == null ) return c.Fail(Server.INVALID_PARAMETER, WithUser(c));
		if( !TakeItem(c.User, 1, 0, J.L(item, "cost")) ) return c.Fail(Server.MONEY_INSUFFICIENT, WithUser(c));
		if( id == STAMINA_SHOP_ITEM_ID || J.B(item, "stamina") ) c.User.Set("stamina_recover_at", c.Now);
		c.User.Add("max_char_slot", J.L(item, "char_slot"));
		foreach( JsonNode it in J.A(item, "items") ) GiveItem(c, c.User, J.L(it, "item_type"), J.L(it, "item_id"), J.L(it, "cnt"));
		return WithUser(c);
	}
}
