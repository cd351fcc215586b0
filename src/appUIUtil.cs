/*
 * Gathers static helpers that the UI screens call. They build NGUI objects from loaded assets or
 * by cloning a template, and map weapon, attribute, rank and crown values to sprite and effect
 * names. They also format dates, durations, colours and comma-grouped numbers through
 * message-table entries, and compute enhancement previews (experience, resulting level, luck, cost
 * and extra stats) from the player's cached character and item data. Many of these come as
 * overload families: the ID-array forms resolve each ID through appPlayerPrefs.TryGetCharaData,
 * drop unknown IDs, then call the DataChara-array form, so all forms share one formula. Apart from
 * the GameObjects passed in and the NGUILoading indicator toggled by the icon helpers, the methods
 * read appPlayerPrefs caches and parameter tables without assigning to them.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;

/// <summary>
/// UI関連でよく使われるようなメソッド群.
/// </summary>
public static class appUIUtil
{
	/// <summary>
	/// Keys for next, back and view-transition actions; being const, their values are compiled into
	/// every caller, so changing one needs callers rebuilt.
	/// </summary>
	public const string SE_NEXT = "btnNext";
	public const string SE_BACK = "btnBack";
	public const string SE_TRANS = "viewTrans";

	/// <summary>
	/// Parents the new view under appUIRootContainer.Anchor2D; the three-argument form holds the
	/// null checks and failure results.
	/// </summary>
	public static appUIButtonContainer SetupButtonContainer(sysAssetLoader.RequestInfo reqInfo, string viewId)
	{
		return SetupButtonContainer(reqInfo, viewId, appUIRootContainer.Anchor2D);
	}

	/// <summary>
	/// Builds a fresh one-element array on each call, so a caller may change the result without
	/// affecting later calls.
	/// </summary>
	public static long[] GetCharaId()
	{
		var list = new List<long> { 11100315 };
		return list.ToArray();
	}

	/// <summary>
	/// Instantiates the loaded object, wraps it in a new appUIButtonContainer initialised with
	/// viewId, then reparents it under parent. It returns null in three cases, logging a warning in
	/// the first two: reqInfo is null, no object was loaded, or the loaded object is not a
	/// GameObject (the as-cast yields null). Callers must null-check the result.
	/// </summary>
	public static appUIButtonContainer SetupButtonContainer(sysAssetLoader.RequestInfo reqInfo, string viewId, Transform parent)
	{
		if (null == reqInfo)
		{
			Debug.LogWarning("ロードリクエスト情報がありません >> " + viewId);
			return null;
		}

		if (null == reqInfo.unityObject)
		{
			Debug.LogWarning("ロードファイルがありません >> " + viewId);
			return null;
		}

		GameObject go = UnityEngine.Object.Instantiate(reqInfo.unityObject) as GameObject;
		if (null != go)
		{
			appUIButtonContainer container = new appUIButtonContainer();
			container.Initialize(viewId, go);
			// Reparenting goes through NGUIUtil.ChangeParentNGUI, the same helper this class uses
			// for every object it parents.
			NGUIUtil.ChangeParentNGUI(go.transform, parent);

			return container;
		}

		return null;
	}

	/// <summary>
	/// ゲームオブジェクトを複製し、所定のparentの下に指定数だけ生成する
	/// </summary>
	public static GameObject[] DuplicateObject(this GameObject self, Transform parent, int num)
	{
		if (null == self || null == parent)
		{
			return null;
		}

		// A non-positive count hides the template and returns null rather than an empty array, so
		// callers passing 0 must handle null.
		if (0 >= num)
		{
			self.SetActive(false);
			return null;
		}

		var objects = new GameObject[num];
		// The template fills slot 0 and only num - 1 clones are made; num 3 gives [self, clone,
		// clone]. Only the clones are moved under parent; self keeps its current parent.
		objects[0] = self;

		for (int i = 1; i < num; i++)
		{
			// Each clone copies self as it is at call time, including its active state and
			// children.
			GameObject go = UnityEngine.Object.Instantiate(self) as GameObject;
			NGUIUtil.ChangeParentNGUI(go.transform, parent);
			objects[i] = go;
		}

		return objects;
	}

	/// <summary>
	/// 複製せずgameobjectをnum分だけもつ
	/// </summary>
	public static GameObject[] CreateNewObjects(this GameObject self, Transform parent, int num)
	{
		if (null == self || null == parent)
		{
			return null;
		}

		if (0 >= num)
		{
			self.SetActive(false);
			return null;
		}

		var objects = new GameObject[num];
		// The template is never part of the result: it is hidden and num new empty GameObjects are
		// created under parent, so num 2 gives two fresh objects and an inactive self.
		self.SetActive(false);

		for (int i = 0; i < num; i++)
		{
			GameObject go = new GameObject();
			NGUIUtil.ChangeParentNGUI(go.transform, parent);
			objects[i] = go;
		}

		return objects;
	}

	/// <summary>
	/// ゲームオブジェクトを複製し、同じparentの下に指定数だけ生成する
	/// </summary>
	public static GameObject[] DuplicateObject(this GameObject self, int num)
	{
		// self must be non-null, since self.transform is read before the callee's null check. If
		// self sits at the scene root, parent is null and the callee returns null without creating
		// anything or hiding self.
		return DuplicateObject(self, self.transform.parent, num);
	}

	/// <summary>
	/// ゲームオブジェクトの初期化
	/// </summary>
	public static void GameObjectInitialize(this GameObject self, GameObject parent, string name)
	{
		// A null parent GameObject becomes a null Transform, which moves self to the scene root
		// before the name and local transform are reset.
		GameObjectInitialize(self, null != parent ? parent.transform : null, name, Vector3.zero);
	}

	/// <summary>
	/// ゲームオブジェクトの初期化
	/// </summary>
	public static void GameObjectInitialize(this GameObject self, Transform parent, string name)
	{
		GameObjectInitialize(self, parent, name, Vector3.zero);
	}

	/// <summary>
	/// ゲームオブジェクトの初期化
	/// </summary>
	public static void GameObjectInitialize(this GameObject self, Transform parent, string name, Vector3 pos)
	{
		Transform tr = self.transform;
		// Assigning tr.parent keeps the world pose, but the next call overwrites local position,
		// rotation and scale, so the final pose is relative to the new parent.
		tr.parent = parent;
		GameObjectInitialize(self, name, pos);
	}

	/// <summary>
	/// ゲームオブジェクトの初期化
	/// </summary>
	public static void GameObjectInitialize( this GameObject self, string name, Vector3 pos)
	{
		self.name = name;					// ゲームオブジェクトの名前を変更

		Transform tr = self.transform;

		tr.localPosition = pos;				// 全てのゲームオブジェクトの位置を初期化する
		tr.localRotation = Quaternion.identity;	// 全てのゲームオブジェクトの回転を初期化
		tr.localScale = Vector3.one;			// スケール初期化
	}

	/// <summary>
	/// ゲームオブジェクトを、新規に所定のparentの下に指定数だけ生成する
	/// </summary>
	public static GameObject[] CreateNewObjects(this GameObject self, int num)
	{
		// Same rules as the DuplicateObject single-argument form: self must be non-null, and a
		// root-level self yields null with nothing created.
		return CreateNewObjects(self, self.transform.parent, num);
	}

	/// <summary>
	/// 所持武器アイコン名ゲッター
	/// </summary>
	public static string GetWeaponIconName(appCommonParam.WeaponType type)
	{
		// Unlisted types, THROW among them, fall to the default and get the largesword icon; a new
		// type needs its own case to get a distinct sprite.
		string res = "chara_icon_weapon_";

		switch (type)
		{
			case appCommonParam.WeaponType.SWORD: { res += "largesword"; break; }
			case appCommonParam.WeaponType.SPEAR: { res += "spear"; break; }
			case appCommonParam.WeaponType.AX: { res += "ax"; break; }
			case appCommonParam.WeaponType.MAGIC: { res += "sorcery"; break; }
			case appCommonParam.WeaponType.BOW: { res += "archery"; break; }
			case appCommonParam.WeaponType.CANNON: { res += "gunnery"; break; }
			default: { res += "largesword"; break; }
		}

		return res;
	}

	/// <summary>
	/// Returns names without the chara_icon_ prefix. Unlike GetWeaponIconName it has a THROW case
	/// and maps CANNON to weapon_cannon instead of gunnery. Unknown types give an empty string
	/// rather than a fallback sprite.
	/// </summary>
	public static string GetWeaponIconNameWithoutAttribute(appCommonParam.WeaponType type)
	{
		switch (type)
		{
			case appCommonParam.WeaponType.SWORD: { return "weapon_largesword"; }
			case appCommonParam.WeaponType.AX: { return "weapon_ax"; }
			case appCommonParam.WeaponType.SPEAR: { return "weapon_spear"; }
			case appCommonParam.WeaponType.THROW: { return "weapon_throw"; }
			case appCommonParam.WeaponType.MAGIC: { return "weapon_sorcery"; }
			case appCommonParam.WeaponType.BOW: { return "weapon_archery"; }
			case appCommonParam.WeaponType.CANNON: { return "weapon_cannon"; }
			default: { return string.Empty; }
		}
	}

	/// <summary>
	/// 属性アイコン名ゲッター
	/// </summary>
	public static string GetAttributeIconName(appCommonParam.AttrType type)
	{
		// There is no default case, so any type other than the five listed returns just the prefix
		// chara_icon_attribute_.
		string res = "chara_icon_attribute_";

		switch (type)
		{
			case appCommonParam.AttrType.FIRE: { res += "fire"; break; }
			case appCommonParam.AttrType.WATER: { res += "water"; break; }
			case appCommonParam.AttrType.FOREST: { res += "tree"; break; }
			case appCommonParam.AttrType.LIGHT: { res += "light"; break; }
			case appCommonParam.AttrType.DARK: { res += "dark"; break; }
		}

		return res;
	}

	/// <summary>
	/// 属性フレームアイコン名ゲッター
	/// </summary>
	public static string GetAttributeFrameName(appCommonParam.AttrType type)
	{
		// Unknown attributes share FIRE's red frame, so every input yields a sprite name.
		switch (type)
		{
			case appCommonParam.AttrType.FIRE: { return "chara_icon_frameRed"; }
			case appCommonParam.AttrType.WATER: { return "chara_icon_frameBlue"; }
			case appCommonParam.AttrType.FOREST: { return "chara_icon_frameGreen"; }
			case appCommonParam.AttrType.LIGHT: { return "chara_icon_frameYellow"; }
			case appCommonParam.AttrType.DARK: { return "chara_icon_framePurple"; }
			default: { return "chara_icon_frameRed"; }
		}
	}

	/// <summary>
	/// 背景エフェクト3Dのゲッター
	/// </summary>
	public static string GetAttributeBackEffect3D(appCommonParam.AttrType type)
	{
		// The 3D and 2D effect getters differ only in the UI_Gacha_ versus UI_unit_ prefix; both
		// return an empty string for values outside the five attributes.
		switch (type)
		{
			case appCommonParam.AttrType.FIRE: { return "UI_Gacha_charafire_fire"; }
			case appCommonParam.AttrType.WATER: { return "UI_Gacha_charafire_water"; }
			case appCommonParam.AttrType.FOREST: { return "UI_Gacha_charafire_forest"; }
			case appCommonParam.AttrType.LIGHT: { return "UI_Gacha_charafire_light"; }
			case appCommonParam.AttrType.DARK: { return "UI_Gacha_charafire_dark"; }
			default: { return string.Empty; }
		}
	}

	/// <summary>
	/// 背景エフェクト2Dのゲッター
	/// </summary>
	public static string GetAttributeBackEffect2D(appCommonParam.AttrType type)
	{
		switch (type)
		{
			case appCommonParam.AttrType.FIRE: { return "UI_unit_charafire_fire"; }
			case appCommonParam.AttrType.WATER: { return "UI_unit_charafire_water"; }
			case appCommonParam.AttrType.FOREST: { return "UI_unit_charafire_forest"; }
			case appCommonParam.AttrType.LIGHT: { return "UI_unit_charafire_light"; }
			case appCommonParam.AttrType.DARK: { return "UI_unit_charafire_dark"; }
			default: { return string.Empty; }
		}
	}

	public static string GetSpeedClearRankSpriteNameInResult(appCommonParam.SpeedClearRank rank)
	{
		// Uses the enum member's identifier, so renaming a SpeedClearRank member changes the
		// sprite requested; S gives timeRank_S and NONE gives timeRank_NONE.
		return "timeRank_" + rank.ToString();
	}

	public static string GetSpeedClearRankSpriteNameInHome(appCommonParam.SpeedClearRank rank)
	{
		// Appends _Home to the result-screen name, so A gives timeRank_A_Home.
		return GetSpeedClearRankSpriteNameInResult(rank) + "_Home";
	}

	/// <summary>
	/// メインカメラのズームアジャストを計算する。９：１６→GetComponent<Camera>().orthographicSize（依存メインカメラNearPlane＝１）
	/// </summary>
	public static float CalcMainCameraZoomAdjust(float nowZoom)
	{
		// Scales zoom so the 1280x720 landscape reference keeps nowZoom. Example: a 2340x1080
		// screen gives (1280 * 1080) / (720 * 2340) ≈ 0.82, times nowZoom.
		float newZoom = (1280.0f * Screen.height) / (720.0f * Screen.width);
		return newZoom * nowZoom;
	}

	/// <summary>
	/// Unix時間を任意のフォーマットに文字変換する
	/// </summary>
	public static string ConvDateStringMonth(long unixTime)
	{
		// The month entry of the Common Date message set is used as a DateTime custom format for
		// the converted time; without that entry the result is an empty string. The four other
		// long-based Conv helpers follow the same steps with the keys time, monthTime,
		// monthTimeSla and yearMonthTime, so output layout changes through the message data
		// without code changes.
		string date = string.Empty;
		var msg = appMessageParam.GetMessage(appMessageParam.Category.UI, "Common", "Date", "month");
		if (null != msg)
		{
			date = sysTimerManager.GetTimeFromUnixSec(unixTime).ToString(msg.GetString());
		}

		return date;
	}

	public static string ConvDateStringTime(long unixTime)
	{
		string date = string.Empty;
		var msg = appMessageParam.GetMessage(appMessageParam.Category.UI, "Common", "Date", "time");
		if (null != msg)
		{
			date = sysTimerManager.GetTimeFromUnixSec(unixTime).ToString(msg.GetString());
		}

		return date;
	}

	public static string ConvDateStringTime(float srcTime)
	{
		// Floors to hundredths rather than rounding, pads to three integer digits and two
		// decimals, then turns the point into a colon. For example, 75.678 becomes 7567 * 0.01,
		// formatted as 075.67, shown as 075:67.
		string res = (Mathf.FloorToInt(srcTime * 100.0f) * 0.01f).ToString("000.00");

		return res.Replace(".", ":");
	}

	public static string ConvDateStringMonthTime(long unixTime)
	{
		string date = string.Empty;
		var msg = appMessageParam.GetMessage(appMessageParam.Category.UI, "Common", "Date", "monthTime");
		if (null != msg)
		{
			date = sysTimerManager.GetTimeFromUnixSec(unixTime).ToString(msg.GetString());
		}

		return date;
	}
	public static string ConvDateStringMonthTimeSla(long unixTime)
	{
		string date = string.Empty;
		var msg = appMessageParam.GetMessage(appMessageParam.Category.UI, "Common", "Date", "monthTimeSla");
		if (null != msg)
		{
			date = sysTimerManager.GetTimeFromUnixSec(unixTime).ToString(msg.GetString());
		}

		return date;
	}
	public static string ConvDateStringYearMonthTime(long unixTime)
	{
		string date = string.Empty;
		var msg = appMessageParam.GetMessage(appMessageParam.Category.UI, "Common", "Date", "yearMonthTime");
		if (null != msg)
		{
			date = sysTimerManager.GetTimeFromUnixSec(unixTime).ToString(msg.GetString());
		}

		return date;
	}

	/// <summary>
	/// 経過時間表示文字応答
	/// </summary>
	public static string ConvTimeAgoToString(long difTime, bool isIncludeSeconds)
	{
		// The sign is dropped, so past and future differences format alike, and anything up to and
		// including 30 returns the now text alone. Math.Abs throws OverflowException for
		// long.MinValue.
		difTime = Math.Abs(difTime);

		// 30秒以内だったら '現在' 応答
		if (difTime <= 30)
		{
			return appMessageParam.GetString(appMessageParam.Category.UI, "Common", "Time", "now");
		}

		// For 90 this yields 1 with the minute text, then the ago text appended after it.
		string time = ConvTimeToString(difTime, isIncludeSeconds);

		string ago = appMessageParam.GetString(appMessageParam.Category.UI, "Common", "Time", "ago");

		return time + ago;
	}

	/// <summary>
	/// 残り時間表示文字列応答
	/// </summary>
	public static string ConvTimeRemainingToString(long elapsedTime, bool isIncludeSeconds)
	{
		// No sign removal and no now threshold here, and the remaining text goes before the time
		// instead of after. A negative input is below 60 and so takes the seconds-or-1-minute
		// branch of ConvTimeToString.
		string time = ConvTimeToString(elapsedTime, isIncludeSeconds);
		string remaining = appMessageParam.GetString(appMessageParam.Category.UI, "Common", "Time", "remaining");
		return remaining + time;
	}

	/// <summary>
	/// 時間変換
	/// </summary>
	public static string ConvTimeToString(long elapsedTime, bool isIncludeSeconds)
	{
		// Each step divides by the next unit with integer truncation and returns the first unit
		// whose count is under its limit. For example, 100000 seconds becomes 1666 minutes, then
		// 27 hours, then 1 day, which is under 365, giving 1 and the day text. A missing Time
		// message set leaves just the number.
		var timeset = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Common", "Time");

		long srcTime = elapsedTime;

		// 60秒以下なら"秒"応答   例）３０秒、１秒
		if (srcTime < 60)
		{
			if (isIncludeSeconds) { return srcTime.ToString() + (timeset != null ? timeset.GetString("second") : string.Empty); }
			else { return ("1" + (null != timeset ? timeset.GetString("minute") : string.Empty)); }
		}

		srcTime /= 60;

		// 60分以下なら"分"応答   例）５５秒、２分
		if (srcTime < 60)
		{
			return srcTime.ToString() + (timeset != null ? timeset.GetString("minute") : string.Empty);
		}

		srcTime /= 60;

		// 24時間以下なら"時間"応答   例）１５分、２３時間
		if (srcTime < 24)
		{
			return srcTime.ToString() + (timeset != null ? timeset.GetString("hour") : string.Empty);
		}

		srcTime /= 24;

		// 365日以下なら"日"応答		例）１２時間、３６４日
		if (srcTime < 365)
		{
			return srcTime.ToString() + (timeset != null ? timeset.GetString("day") : string.Empty);
		}

		// Years use a flat 365 days, so 730 days show as 2 years and 729 as 1.
		srcTime /= 365;

		// 365日以階なら"年"応答		例）１年、５年
		return srcTime.ToString() + (timeset != null ? timeset.GetString("year") : string.Empty);
	}

	/// <summary>
	/// キャラBOXが超過しているかどうか
	/// </summary>
	public static bool IsBoxOver()
	{
		// A null cache counts as not over. Otherwise the box is over only when the count is
		// strictly greater than max_char_slot, so a box exactly at capacity is not over.
		appNetworkElement.DataChara[] datas = appPlayerPrefs.charaDatas;

		if (null == datas)
		{
			return false;
		}

		return ((datas.Length) > appPlayerPrefs.playerData.max_char_slot);
	}

	/// <summary>
	/// アイテムのレアリティ取得
	/// </summary>
	public static int GetRarity(appNetworkElement.DataItem item)
	{
		// The raw item_type is cast to ItemType. Types other than the three handled, and IDs
		// missing from their tables, all give rarity 1.
		switch ((appCommonParam.ItemType)item.item_type)
		{
			case appCommonParam.ItemType.CHARA:
				{
					appCharaParam.Data data = appCharaParam.GetData(item.item_id);
					return (null != data) ? data.GetRarity() : 1;
				}
			case appCommonParam.ItemType.BUILDUP:
				{
					appItemParam.BuildupData data = appItemParam.GetBuildupData(item.item_id);
					return (null != data) ? data.GetRarity() : 1;
				}
			case appCommonParam.ItemType.EVOLUTION:
				{
					appItemParam.EvolutionData data = appItemParam.GetEvolutionData(item.item_id);
					return (null != data) ? data.GetRarity() : 1;
				}
		}

		return 1;
	}

	/// <summary>
	/// IDからデータに変換し、レアリティ超えるかを判定
	/// </summary>
	public static appNetworkElement.DataChara[] CheckRarityOver(long[] charas, int rarity)
	{
		// IDs with no cached character are dropped before filtering, and a null array gives an
		// empty result, so the output can be shorter than the input even when every found
		// character passes.
		var list = new List<appNetworkElement.DataChara>();
		for (int i = 0; charas != null && i < charas.Length; i++)
		{
			appNetworkElement.DataChara dc;
			if (appPlayerPrefs.TryGetCharaData(charas[i], out dc))
			{
				list.Add(dc);
			}
		}
		return CheckRarityOver(list.ToArray(), rarity);
	}

	/// <summary>
	/// アイテムからレアリティ超えるかを判定
	/// </summary>
	public static appNetworkElement.DataChara[] CheckRarityOver(appNetworkElement.DataChara[] charas, int rarity)
	{
		// Keeps characters whose rarity is at least rarity and drops lower ones, as well as any
		// whose char_id has no parameter data; rarity 4 keeps a 5 and a 4 and drops a 3. A null
		// array gives an empty result.
		var list = new List<appNetworkElement.DataChara>();

		for (int i = 0; charas != null && i < charas.Length; i++)
		{
			appCharaParam.Data data = appCharaParam.GetData(charas[i].char_id);

			// ベースキャラより、素材キャラレアリティの方が高いケースを除いてリストに登録する
			if (null != data && rarity <= data.GetRarity())
			{
				list.Add(charas[i]);
			}
		}

		return list.ToArray();
	}

	/// <summary>
	/// アイテムからレアリティ超えるかを判定
	/// </summary>
	public static appNetworkElement.DataSendBuildupItem[] CheckRarityOver(appNetworkElement.DataSendBuildupItem[] items, int rarity)
	{
		// Applies the same at-least-rarity test to build-up items by item_id, dropping items
		// missing from the build-up table; kept entries go into the result as they are, cnt
		// included.
		var list = new List<appNetworkElement.DataSendBuildupItem>();

		for (int i = 0; items != null && i < items.Length; i++)
		{
			appItemParam.BuildupData data = appItemParam.GetBuildupData(items[i].item_id);

			// ベースアイテムより、素材アイテムレアリティの方が高いケースを除いてリストに登録する
			if (null != data && rarity <= data.GetRarity())
			{
				list.Add(items[i]);
			}
		}

		return list.ToArray();
	}

	public static long GetCompExp(appCommonParam.AttrType baseAttr, appCharaParam.Data[] datas)
	{
		// A material with the base's attribute gives 1.5 times its experience, truncated per
		// material; others give it unchanged. For example, a FIRE base with a FIRE material worth
		// 101 and a WATER one worth 50 gives (long)151.5 = 151 plus 50 = 201. The entries are used
		// directly, while the DataChara overload looks each one up and skips missing ones.
		if (datas == null || datas.Length <= 0)
		{
			return 0;
		}

		long exp = 0;
		foreach (appCharaParam.Data data in datas)
		{
			if (data.GetAttrType() == baseAttr)
			{
				exp += (long)(data.GetCompExp() * 1.50f);
			}
			else
			{
				exp += data.GetCompExp();
			}
		}

		return exp;
	}

	/// <summary>
	/// キャラ進化で変化する獲得経験値計算
	/// </summary>
	public static long GetCompExp(appCommonParam.AttrType baseAttr, appNetworkElement.DataChara[] datas)
	{
		// A null array gives 0 through the loop condition; characters whose char_id has no
		// parameter data add nothing.
		long exp = 0;
		for (int i = 0; datas != null && i < datas.Length; i++)
		{
			var data = appCharaParam.GetData(datas[i].char_id);
			if (null != data)
			{
				if (data.GetAttrType() == baseAttr)
				{
					exp += (long)(data.GetCompExp() * 1.50f);
				}
				else
				{
					exp += data.GetCompExp();
				}
			}
		}

		return exp;
	}

	/// <summary>
	/// Each ID is resolved in the player's cache, and its parameter is taken from param.root
	/// instead of a char_id lookup. IDs not cached, and characters whose root is not an
	/// appCharaParam.Data, are skipped.
	/// </summary>
	public static long GetCompExp(appCommonParam.AttrType baseAttr, long[] dataIds)
	{
		if (dataIds == null || dataIds.Length <= 0)
		{
			return 0;
		}

		long exp = 0;
		foreach (long id in dataIds)
		{
			appNetworkElement.DataChara chara_data;
			if (!appPlayerPrefs.TryGetCharaData(id, out chara_data))
			{
				continue;
			}

			appCharaParam.Data data = chara_data.param.root as appCharaParam.Data;
			if (data == null)
			{
				continue;
			}

			if (data.GetAttrType() == baseAttr)
			{
				exp += (long)(data.GetCompExp() * 1.50f);
			}
			else
			{
				exp += data.GetCompExp();
			}
		}

		return exp;
	}

	/// <summary>
	/// The gain is added to the character's current experience before asking for the level, so exp
	/// must be only the new amount, such as a GetCompExp result. An unknown char_id gives level 1.
	/// </summary>
	public static int GetCompLevel(appNetworkElement.DataChara chara, long exp)
	{
		var data = appCharaParam.GetData(chara.char_id);
		if (null == data)
		{
			return 1;
		}

		long totalExp = chara.experience + exp;
		return data.GetLv(totalExp);
	}

	/// <summary>
	/// Unknown IDs also give 1, so the return value alone cannot tell a missing character from a
	/// level-1 result.
	/// </summary>
	public static int GetCompLevel(long dataId, long exp)
	{
		appNetworkElement.DataChara chara;
		if (appPlayerPrefs.TryGetCharaData(dataId, out chara))
		{
			return GetCompLevel(chara, exp);
		}
		return 1;
	}

	/// <summary>
	/// A base ID not in the cache costs 0. matsId must be non-null, since its Length is read
	/// directly. Material IDs missing from the cache are dropped, so they add neither luck cost nor
	/// the per-material 100.
	/// </summary>
	public static int GetCompCost(long baseId, long[] matsId)
	{
		appNetworkElement.DataChara src;
		if ( ! appPlayerPrefs.TryGetCharaData(baseId, out src))
		{
			return 0;
		}

		var list = new List<appNetworkElement.DataChara>();
		for (int i = 0; i < matsId.Length; ++i)
		{
			appNetworkElement.DataChara dc;
			if (appPlayerPrefs.TryGetCharaData(matsId[i], out dc))
			{
				list.Add(dc);
			}
		}

		return GetCompCost(src, list.ToArray());
	}

	/// <summary>
	/// キャラ強化コストを計算する
	/// </summary>
	/// <param name="baseChar">強化するキャラ(ベース)</param>
	/// <param name="matChars">強化させる素材に使ったキャラ</param>
	/// <returns>合算コスト</returns>
	public static int GetCompCost(appNetworkElement.DataChara baseChar, appNetworkElement.DataChara[] matChars)
	{
		// The cost has three parts. The base adds (level - 1) * 100 plus its total luck, capped at
		// 100, times 1000. Each material adds its total luck, capped at 100, times 1000 plus a
		// flat 100. For example, a level 10 base with luck 5 and materials with luck 2 and 0 costs
		// 900 + 5000 + 2000 + 200 = 8100. An empty or null material list costs 0 even though the
		// base part alone would not.
		if (matChars == null || matChars.Length <= 0)
		{
			return 0;
		}

		int totalCost = 0;

		// ベースのレベル * 100 + 運の値 * 1000
		totalCost += ((int)baseChar.level - 1) * 100 + Mathf.Min(baseChar.luck + baseChar.bonus_luck + baseChar.extend_luck, 100) * 1000;

		int matsCost = 0;
		foreach (appNetworkElement.DataChara mats in matChars)
		{
			matsCost += Mathf.Min(mats.luck + mats.bonus_luck + mats.extend_luck, 100); // 素材の運の値(素材自身の運) の合算 * 1000
		}

		totalCost += matsCost * 1000 + matChars.Length * 100; // 素材の数 * 100

		return totalCost;
	}
	
	public static int GetCompLuck(appNetworkElement.DataChara chara, appNetworkElement.DataChara[] datas, ref int add)
	{
		// src is the base's total luck with bonus and extend parts. With no parameter data or no
		// materials it is returned unchanged, and add keeps whatever value the caller passed.
		int src = chara.luck + chara.bonus_luck + chara.extend_luck;
		int res = src;

		var chara_param = appCharaParam.GetData(chara.char_id);
		if (chara_param == null)
		{
			return src;
		}

		if (datas == null || datas.Length <= 0)
		{
			return src;
		}

		// The rarity bonus is granted at most once: a base whose bonus_luck is already above 0
		// never gets it again here.
		bool isHaveBonusLuck = (chara.bonus_luck > 0);
		long groupId = chara_param.GetGroupId();

		for (int i = 0; i < datas.Length; ++i)
		{
			appCharaParam.Data data = appCharaParam.GetData(datas[i].char_id);
			if (data == null)
			{
				continue;
			}

			// Only materials in the base's group contribute, and they add their luck and
			// extend_luck but not their own bonus_luck.
			if (groupId != data.GetGroupId())
			{
				continue;
			}

			res += datas[i].luck;
			res += datas[i].extend_luck;
		}

		if (!isHaveBonusLuck)
		{
			var rarity = appRarityParam.GetRarityParam(chara_param.GetRarity());
			if (rarity != null)
			{
				int max = rarity.GetLuckMax();
				// The rarity bonus is added once when the summed luck reaches the rarity's
				// maximum. For example, with a maximum of 100, a base of 90 and a same-group
				// material of 15 give 105, then 105 plus the bonus.
				if (res >= max)
				{
					res += rarity.GetBonusLuck();
				}
			}
		}

		// add is the whole gain over src, bonus included. The result is not clamped here;
		// GetCompLuckClamp does that.
		add = (res - src);
		return res;
	}

	public static int GetCompLuckClamp(appNetworkElement.DataChara chara, appNetworkElement.DataChara[] datas)
	{
		// The gain is discarded and only the clamped luck is returned.
		int add = 0;

		return GetCompLuckClamp(chara, datas, out add);
	}

	public static int GetCompLuckClamp(appNetworkElement.DataChara chara, appNetworkElement.DataChara[] datas, out int add)
	{
		add = 0;
		// add stays the unclamped gain from GetCompLuck, so it can exceed the difference between
		// the clamped result and the starting luck.
		int res = GetCompLuck(chara, datas, ref add);

		// The clamp reads the parameter from chara.param.root, while GetCompLuck looked up
		// char_id. If root is not an appCharaParam.Data, the unclamped value is returned.
		// Otherwise the result is held between 1 and the rarity's total luck maximum, so a
		// zero-luck base still shows 1.
		appCharaParam.Data chara_param = chara.param.root as appCharaParam.Data;
		if (chara_param == null)
		{
			return res;
		}

		return Mathf.Clamp(res, 1, appRarityParam.GetTotalLuckMax(chara_param.GetRarity()));
	}

	/// <summary>
	/// 獲得経験値
	/// </summary>
	public static long GetCompExp(appCommonParam.AttrType baseAttr, appNetworkElement.DataSendBuildupItem[] items)
	{
		// Each entry gives the item's exp times its count, with the 1.5 multiplier for a matching
		// attribute applied to that product before truncation; exp 100 with cnt 3 and the same
		// attribute gives 450. Items missing from the build-up table are skipped.
		if (items == null || items.Length <= 0)
		{
			return 0;
		}

		long exp = 0;
		foreach (appNetworkElement.DataSendBuildupItem data in items)
		{
			appItemParam.BuildupData dataparam = appItemParam.GetBuildupData(data.item_id);
			if (dataparam == null)
			{
				continue;
			}

			if (baseAttr == dataparam.GetAttriType())
			{
				exp += (long)((dataparam.GetExp() * data.cnt) * 1.50f);
			}
			else
			{
				exp += (dataparam.GetExp() * data.cnt);
			}
		}

		return exp;
	}

	/// <summary>
	/// A character ID not in the cache costs 0.
	/// </summary>
	public static int GetCompCost(long charaDataId, appNetworkElement.DataSendBuildupItem[] items)
	{
		appNetworkElement.DataChara chara;
		if (appPlayerPrefs.TryGetCharaData(charaDataId, out chara))
		{
			return GetCompCost(chara, items);
		}
		return 0;
	}

	public static int GetCompCost(appNetworkElement.DataChara chara, appNetworkElement.DataSendBuildupItem[] items)
	{
		// Item cost uses the same base term as character materials, but each entry adds only cnt *
		// 100 with no luck part. For example, a level 1 base with luck 0 and items of cnt 2 and 3
		// costs 0 + 0 + 500 = 500.
		if (items == null || items.Length <= 0)
		{
			return 0;
		}

		int cost = 0;

		// ベースのレベル * 100 + 運の値 * 1000
		cost += ((int)chara.level - 1) * 100 + Mathf.Min(chara.luck + chara.bonus_luck + chara.extend_luck, 100) * 1000;

		for (int i = 0; i < items.Length; ++i)
		{
			cost += items[i].cnt * 100; // 素材の数 * 100
		}

		return cost;
	}

	public static bool GetCompExtParams(appNetworkElement.DataChara baseChara, appNetworkElement.DataChara[] mats, out float extHp, out float extAtk, out float extSpd)
	{
		// Outputs are zeroed first, so they read 0 when false is returned because the base's root
		// is not an appCharaParam.Data.
		extHp = 0.0f;
		extAtk = 0.0f;
		extSpd = 0.0f;

		appCharaParam.Data baseParam = baseChara.param.root as appCharaParam.Data;
		if (null == baseParam)
		{
			return false;
		}

		long groupId = baseParam.GetGroupId();

		for (int i = 0; mats != null && i < mats.Length; i++)
		{
			appCharaParam.Data matParam = mats[i].param.root as appCharaParam.Data;
			if (null == matParam)
			{ continue; }

			// Same-group materials add their realExt values unchanged; other materials, and those
			// without character data, add nothing. The method returns true even when nothing was
			// added.
			if (groupId != matParam.GetGroupId())
			{ continue; }

			extHp += mats[i].realExtHp;
			extAtk += mats[i].realExtAtk;
			extSpd += mats[i].realExtSpd;
		}

		return true;
	}

	public static bool GetCompExtParams(appNetworkElement.DataChara baseChara, long[] mats, out float extHp, out float extAtk, out float extSpd)
	{
		// IDs not in the cache are dropped before the group filter. A null mats array gives
		// all-zero outputs and true, provided the base's parameter is valid.
		var list = new List<appNetworkElement.DataChara>();
		for (int i = 0; mats != null && i < mats.Length; ++i)
		{
			appNetworkElement.DataChara dc;
			if (appPlayerPrefs.TryGetCharaData(mats[i], out dc))
			{
				list.Add(dc);
			}
		}

		return GetCompExtParams(baseChara, list.ToArray(), out extHp, out extAtk, out extSpd);
	}

	public static bool GetCompExtParams(appNetworkElement.DataChara baseChara, appNetworkElement.DataSendBuildupItem[] items, out float extHp, out float extAtk, out float extSpd)
	{
		extHp = 0.0f;
		extAtk = 0.0f;
		extSpd = 0.0f;

		appCharaParam.Data baseParam = baseChara.param.root as appCharaParam.Data;
		if (null == baseParam)
		{
			return false;
		}

		// Item stats are not group-filtered: each item's life, pow and speed times its count is
		// scaled by 0.001, so GetLife 200 with cnt 5 adds 1.0. The base's parameter is checked
		// only to choose the return value.
		for (int i = 0; items != null && i < items.Length; i++)
		{
			appItemParam.BuildupData itemParam = appItemParam.GetBuildupData(items[i].item_id);
			if (null == itemParam)
			{ continue; }

			extHp += (itemParam.GetLife() * items[i].cnt) * 0.001f;
			extAtk += (itemParam.GetPow() * items[i].cnt) * 0.001f;
			extSpd += (itemParam.GetSpeed() * items[i].cnt) * 0.001f;
		}

		return true;
	}

	/// <summary>
	/// 文字列に値があるかどうか
	/// 半角全角スペース、タブのみの場合はfalse返却
	/// </summary>
	public static bool CheckValidStringBlank(this string self)
	{
		// Trim with no arguments strips every char.IsWhiteSpace character, full-width space
		// included. A null string returns false without calling Trim.
		if (!string.IsNullOrEmpty(self) && !string.IsNullOrEmpty(self.Trim()))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// キャラの所得クリスタルのスプライト名を取得
	/// </summary>
	public static string GetCrystalSpriteName(int rarity)
	{
		// Thresholds are inclusive: 5 and above gives rainbow, 4 gives gold, and anything lower, 0
		// and negatives included, gives the gauge crystal.
		if (rarity >= 5)
		{
			return "75crystal_l_rainbow";
		}
		else if (rarity >= 4)
		{
			return "75crystal_l_gold";
		}

		return "ingame_gauge_crystal";
	}

	/// <summary>
	/// ネットワーク通信中のコネクティングアイコンを表示し始める
	/// </summary>
	public static void StartConnectingIcon()
	{
		// Both start helpers do nothing while any NGUILoading instance exists, so starting loading
		// while the connecting icon shows keeps the connecting icon.
		if (!NGUILoading.HasInstance())
		{
			NGUILoading.Create("connecting", true);
		}
	}

	/// <summary>
	/// ネットワーク通信中のコネクティングアイコンを消す
	/// </summary>
	public static void CloseConnectingIcon()
	{
		// Both close helpers destroy whatever instance exists, so CloseConnectingIcon also removes
		// a loading icon, and the reverse.
		if (NGUILoading.HasInstance())
		{
			NGUILoading.Destroy();
		}
	}

	/// <summary>
	/// ネットワーク通信中のローディングアイコンを表示し始める
	/// </summary>
	public static void StartLoadingIcon()
	{
		if (!NGUILoading.HasInstance())
		{
			NGUILoading.Create("loading", false);
		}
	}

	/// <summary>
	/// ネットワーク通信中のローディングアイコンを消す
	/// </summary>
	public static void CloseLoadingIcon()
	{
		if (NGUILoading.HasInstance())
		{
			NGUILoading.Destroy();
		}
	}

	/// <summary>
	/// jsonに入る可能性のある文字を差し替える
	/// </summary>
	public static string CheckJsonString(string src, bool isMax)
	{
		string ret = src;
		if (string.IsNullOrEmpty(src))
		{
			return ret;
		}

		// Newlines and double quotes are removed and each backslash becomes ■ before
		// sysUtilPlugin.CheckInputText runs with isMax; a"b\c becomes ab■c before that step. Null
		// and empty input return as given, without the plugin call.
		ret = ret.Replace("\n", string.Empty);
		ret = ret.Replace("\r", string.Empty);
		ret = ret.Replace("\"", string.Empty);
		ret = ret.Replace("\\", "■");
		ret = sysUtilPlugin.CheckInputText(ret, isMax);
		return ret;
	}

	/// <summary>
	/// floatの値を16進数見たいなintへ
	/// </summary>
	public static int FloatTo256HexInt(float fValue)
	{
		int ret = 0;
		// Scales 0..1 to 0..255 with truncation, so 0.5 gives 127 and 1.0 gives 255; inputs
		// outside 0..1 are not clamped.
		ret = (int)(255 * fValue);
		return ret;
	}

	/// <summary>
	/// 色情報を表す文字列：RGB
	/// </summary>
	public static string ColorToHexStringRGB(Color color)
	{
		string colorValue = string.Empty;

		// Each channel is written in uppercase hex padded to two digits, so Color(1, 0.5, 0) gives
		// FF7F00; a channel above 1 or below 0 gives more than two digits.
		colorValue += FloatTo256HexInt(color.r).ToString("X").PadLeft(2, '0');
		colorValue += FloatTo256HexInt(color.g).ToString("X").PadLeft(2, '0');
		colorValue += FloatTo256HexInt(color.b).ToString("X").PadLeft(2, '0');

		return colorValue;
	}

    /// <summary>
    /// 色情報を表す文字列：RGBA
    /// </summary>
	public static string ColorToHexStringRGBA(Color color)
	{
		string colorValue = ColorToHexStringRGB(color);
		// Alpha is appended after RGB, giving RRGGBBAA, so opaque white is FFFFFFFF.
		colorValue += FloatTo256HexInt(color.a).ToString("X").PadLeft(2, '0');
		return colorValue;
	}

	/// <summary>
	/// URLをクライアントの独自形式から本来の形式に変換する
	/// </summary>
	public static string ChangeURL(string url)
	{
		if (string.IsNullOrEmpty(url))
		{
			return url;
		}

		// クライアント独自形式の文字列
		string org = "invitation_id";
		string org2 = "<" + org + ">";

		if (url.Contains(org2))
		{
			url = url.Replace(org2, org + "=" + appPlayerPrefs.playerData.friend_code);
		}

		return url;
	}

	public static appParamData GetItemParam(appNetworkElement.DataItem item)
	{
		// An item_id that fails appNetworkUtil.IsValidServerId returns null before the type
		// switch, and types outside the four handled also return null, so the result must be
		// null-checked.
		if (!appNetworkUtil.IsValidServerId(item.item_id))
		{ return null; }

		switch ((appCommonParam.ItemType)item.item_type)
		{
			case appCommonParam.ItemType.CHARA: { return appCharaParam.GetData(item.item_id); }
			case appCommonParam.ItemType.BUILDUP: { return appItemParam.GetBuildupData(item.item_id); }
			case appCommonParam.ItemType.EVOLUTION: { return appItemParam.GetEvolutionData(item.item_id); }
			case appCommonParam.ItemType.QUEST_TICKET: { return appItemParam.GetTicketData(item.item_id); }
		}

		return null;
	}

	/// <summary>
	/// Sums cnt across entries rather than counting entries, so counts 3 and 2 give 5.
	/// </summary>
	public static int GetItemCnt(appNetworkElement.DataItem[] items)
	{
		if (items == null || items.Length <= 0)
		{
			return 0;
		}

		int res = 0;

		for (int i = 0; i < items.Length; ++i)
		{
			res += items[i].cnt;
		}

		return res;
	}

	/// <summary>
	/// スピードクリアランクを取得する
	/// </summary>
	public static appCommonParam.SpeedClearRank GetSpeedClearRank(appStageParam.QuestData quest, float clearTime)
	{
		// Ranks are checked from fastest. At or under the S time gives S, and at or under the A
		// time gives A. Otherwise the result is B, unless RecordTimes.IsNotClear reports the time
		// as not cleared, which gives NONE. The B test does not read quest. For example, S 60 and
		// A 90 with a clear time of 75 gives A.
		if (quest == null)
		{
			return appCommonParam.SpeedClearRank.NONE;
		}

		if (clearTime <= quest.GetSpeedClearTimeS())
		{
			return appCommonParam.SpeedClearRank.S;
		}
		else if (clearTime <= quest.GetSpeedClearTimeA())
		{
			return appCommonParam.SpeedClearRank.A;
		}
		else if (appEventParam.ClearInfo.RecordTimes.IsNotClear(clearTime) == false)
		{
			return appCommonParam.SpeedClearRank.B;
		}

		return appCommonParam.SpeedClearRank.NONE;
	}

	/// <summary>
	/// スピードクリアかどうか
	/// </summary>
	public static bool IsSpeedClear(long questId, bool isMulti)
	{
		// The quest is looked up by the decimal string of questId, and an unknown quest is not a
		// speed clear. Otherwise the time appEventParam.GetClearTime returns for the stage, quest
		// and isMulti must be at or under the S threshold.
		appStageParam.QuestData questData = appStageParam.GetQuestData(questId.ToString());
		if (questData == null)
		{
			return false;
		}
		long stageId = questData.GetStageId();
		float clearTime = appEventParam.GetClearTime(stageId, questId, isMulti);
		float s_rank_second = questData.GetSpeedClearTimeS();
		return (clearTime <= s_rank_second);
	}

	/// <summary>
	/// TASが開催中かどうか
	/// </summary>
	public static bool IsTasQuestOpen()
	{
		Dictionary<long, appEventParam.EventInfo> eventDatas = appEventParam.eventDatas;
		if (eventDatas == null || eventDatas.Count <= 0)
		{
			return false;
		}

		// An event counts when its key resolves to a stage of type TAS and one of its open windows
		// strictly contains the current time; a time equal to startAt or endAt is outside. The
		// method returns at the first match.
		long current = appNetworkElement.GetCurrentTime();
		foreach (KeyValuePair<long, appEventParam.EventInfo> pair in eventDatas)
		{
			appStageParam.Data stage = appStageParam.GetData(pair.Key);
			if (stage == null)
			{
				continue;
			}
			if (stage.GetType() != appCommonParam.StageType.TAS)
			{
				continue;
			}

			appEventParam.Data[] openEvents = pair.Value.openEvents;
			for (int i = 0; openEvents != null && i < openEvents.Length; i++)
			{
				long startAt = openEvents[i].GetStartAt();
				long endAt = openEvents[i].GetEndAt();
				if (startAt < current && current < endAt)
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// ゲームフローで使用しているチーム情報を取得する
	/// </summary>
	public static bool GetTeamInfos(appPlayerPrefs.UserDeckParam deck, appPlayerPrefs.BuddyInfo buddy, out appNetworkElement.DataTeamLuck teamLuck, out float sumLife, out float avgSpeed)
	{
		// Outputs are set before the null check, so a null deck returns false with a default team
		// luck and zero life and speed.
		teamLuck = new appNetworkElement.DataTeamLuck();
		sumLife = 0.0f;
		avgSpeed = 0.0f;

		if (deck == null)
		{
			return false;
		}

		int maxLuck = 0;
		float sumSpeed = 0.0f;
		// memberCount is the valid-slot count, not the number actually summed. summedCount counts
		// the members whose speed is summed and divides the speed.
		int memberCount = deck.GetValidMemberCount();
		int summedCount = 0;
		for (int i = 0; i < memberCount; ++i)
		{
			// With a buddy, only the first three slot positions are read and the buddy completes
			// the team; an invalid slot among those three still uses up one of them.
			if ((buddy != null) && (i >= 3))
			{
				break;	// 先頭３人でやるのでここまで
			}

			appPlayerPrefs.UserDeckParam.MemberParam member = deck.GetParam(i);
			if (member == null || !member.isValid)
			{
				continue;
			}

			appNetworkElement.DataChara data = new appNetworkElement.DataChara();
			if (!appPlayerPrefs.TryGetCharaData(member.id, out data))
			{
				continue;
			}

			// Team luck copies the three luck parts of the member with the highest totalLuck. The
			// strict comparison keeps the earlier member on ties, and a member with totalLuck 0
			// never sets it. The buddy is not considered for luck.
			if (maxLuck < data.totalLuck)
			{
				teamLuck.luck = data.luck;
				teamLuck.bonus_luck = data.bonus_luck;
				teamLuck.extend_luck = data.extend_luck;

				maxLuck = data.totalLuck;
			}

			if (data.param != null)
			{
				// Life and speed include each member's realExt values. A member whose param is
				// null is left out of these sums but may already have set team luck.
				sumLife += (data.param.GetLife() + data.realExtHp);
				sumSpeed += (data.param.GetMoveSpeed() + data.realExtSpd);
				++summedCount;
			}
		}

		if (buddy != null)
		{
			// The buddy's leader character adds life and speed and counts toward the speed
			// divisor, but never affects team luck.
			appNetworkElement.DataChara data = buddy.data.friend_user.leader_user_char;
			if (data.param != null)
			{
				sumLife += (data.param.GetLife() + data.realExtHp);
				sumSpeed += (data.param.GetMoveSpeed() + data.realExtSpd);
				++summedCount;
			}
		}

		// Three members with speeds 100, 120 and 140 plus a buddy at 110 give 470 / 4 = 117.5;
		// with nothing summed, avgSpeed stays 0.
		if ((summedCount > 0) && (sumSpeed > 0.0f))
		{
			avgSpeed = sumSpeed / (float)summedCount;
		}

		return true;
	}

	public static bool GetTeamInfos(appTeamPlayer.Desc desc, out float sumLife, out float avgSpeed, out appNetworkElement.DataTeamLuck teamLuck)
	{
		sumLife = 0.0f;
		avgSpeed = 0.0f;
		teamLuck = new appNetworkElement.DataTeamLuck();

		if (null == desc)
		{
			return false;
		}

		// desc.list must be non-null. A friend slot resolves to that buddy's leader character
		// through TryGetBuddyData, and other slots use dataId in the character cache; a failed
		// lookup skips the slot.
		appTeamPlayer.Desc.Param[] members = desc.list;
		int num = 0;
		int maxLuck = 0;
		for (int i = 0; i < members.Length; ++i )
		{
			if (null == members[i] || !members[i].isValid)
			{
				continue;
			}

			appNetworkElement.DataChara data = new appNetworkElement.DataChara();
			if (members[i].isFriend)
			{
				appPlayerPrefs.BuddyInfo info = null;
				if (!appPlayerPrefs.TryGetBuddyData(members[i].friend, out info))
				{
					continue;		// もしフレンドデータがなかったら無視
				}

				data = info.data.friend_user.leader_user_char;
			}
			else if (!appPlayerPrefs.TryGetCharaData(members[i].dataId, out data))
			{
				continue;
			}

			if (data.param == null)
			{
				continue;
			}

			sumLife += (data.param.GetLife() + data.realExtHp);
			// avgSpeed holds the running speed sum until the division after the loop.
			avgSpeed += (data.param.GetMoveSpeed() + data.realExtSpd);

			// Friend members add life and speed but never set team luck; the strict comparison
			// keeps the first of equal-luck members.
			if (!members[i].isFriend && maxLuck < data.totalLuck)
			{
				teamLuck.luck = data.luck;
				teamLuck.bonus_luck = data.bonus_luck;
				teamLuck.extend_luck = data.extend_luck;

				maxLuck = data.totalLuck;
			}

			++num;
		}

		// This overload divides by members actually counted, like the deck overload.
		if ((num > 0) && (avgSpeed > 0.0f))
		{
			avgSpeed /= num;
		}

		return true;
	}

	public static string[] GetAbilityNames(appCharaParam.Data data)
	{
		// The fallback is a one-element array with the NONE ability name. It is returned for null
		// data, for no abilities, or when none pass both the open check and the parameter lookup,
		// so the result is never empty.
		string[] ret = new string[] { appMessageParam.GetString(appMessageParam.Category.ABILITY, appAbility.Type.NONE.ToString(), "base", "name") };
		if (null == data)
		{
			return ret;
		}

		appAbility.Type[] abilities = data.GetAbilities();
		if (abilities == null || abilities.Length <= 0)
		{
			return ret;
		}

		var abilityTypes = new List<string>();
		for (int i = 0; i < abilities.Length; ++i)
		{
			// Abilities that appAbility.IsOpenAbility rejects are left out; the rest keep their
			// order.
			if (!appAbility.IsOpenAbility(abilities[i]))
			{
				continue;
			}

			var param = appAbilityParam.GetData(abilities[i]);
			if (null == param)
			{
				continue;
			}

			abilityTypes.Add(param.GetName());
		}

		if (abilityTypes.Count <= 0)
		{
			return ret;
		}

		return abilityTypes.ToArray();
	}

	public static string[] GetLeaderAbilityNames(appCharaParam.Data data, int luck)
	{
		// Lists leader abilities from the base list first, then the luck abilities
		// GetAcquisitionLuckAbilities returns for luck, each named with the same luck. The NONE
		// fallback is returned when both parts are empty.
		string[] ret = new string[] { appMessageParam.GetString(appMessageParam.Category.ABILITY, appAbility.Type.NONE.ToString(), "base", "name") };
		if (null == data)
		{
			return ret;
		}

		var abilityTypes = new List<string>();

		appAbility.Type[] abilities = data.GetAbilities();
		if (abilities != null)
		{
			for (int i = 0; i < abilities.Length; ++i)
			{
				if (!appAbility.IsLeaderAbility(abilities[i]))
				{
					continue;
				}

				var param = appAbilityParam.GetData(abilities[i]);
				if (null == param)
				{
					continue;
				}

				abilityTypes.Add(param.GetName());
			}
		}

		appAbility.LuckAbility[] luckAbilities = data.GetAcquisitionLuckAbilities(luck);
		if (luckAbilities != null)
		{
			for (int i = 0; i < luckAbilities.Length; ++i)
			{
				abilityTypes.Add(luckAbilities[i].GetName(luck));
			}
		}

		if (abilityTypes.Count <= 0)
		{
			return ret;
		}

		return abilityTypes.ToArray();
	}

	public static appCondition.Type GetBraveBallCondition(appCommonParam.AttrType attribute)
	{
		// Each of the five attributes maps to one condition, and any other value gives NONE, whose
		// Condition message set GetBraveBallNames then looks up like any other.
		switch (attribute)
		{
			case appCommonParam.AttrType.FIRE: { return appCondition.Type.BURN; }
			case appCommonParam.AttrType.WATER: { return appCondition.Type.FREEZE; }
			case appCommonParam.AttrType.FOREST: { return appCondition.Type.WITHER; }
			case appCommonParam.AttrType.LIGHT: { return appCondition.Type.PUNISHMENT; }
			case appCommonParam.AttrType.DARK: { return appCondition.Type.POISON; }
		}

		return appCondition.Type.NONE;
	}

	public static string[] GetBraveBallNames(appCharaParam.Data data)
	{
		// The NONE fallback is used only for null data or a null bomb parameter. When bomb data
		// exists but neither message set is found, an empty array is returned.
		string none = appMessageParam.GetString(appMessageParam.Category.ABILITY, appAbility.Type.NONE.ToString(), "base", "name");
		string[] none_ret = new string[] { none };
		if (null == data)
		{
			return none_ret;
		}

		appCharaParam.Data.BombParam bomb = data.GetBombParam();
		if (null == bomb)
		{
			return none_ret;
		}

		var abilityTypes = new List<string>();

		int bufferId = bomb.GetBufId();
		// The first entry is the title from the Braveball message set keyed by the bomb's buffer
		// ID, added only when non-empty.
		appMessageParam.MessageSet bufferMessage = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Braveball", bufferId.ToString());
		if (null != bufferMessage)
		{
			string bufferName = bufferMessage.GetString("title");
			if (!string.IsNullOrEmpty(bufferName))
			{
				abilityTypes.Add(bufferName);
			}
		}

		// The second entry is the name of the condition for the character's attribute, a space,
		// and the adding_effect text; a FIRE character uses the BURN entry of the Condition
		// message set.
		appCondition.Type condition = GetBraveBallCondition(data.GetAttrType());
		bufferMessage = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Condition", condition.ToString());
		if (null != bufferMessage)
		{
			string koushin = appMessageParam.GetString(appMessageParam.Category.UI, "Braveball", "DeckSelect", "adding_effect");
			string conditionName = bufferMessage.GetString("name") + " " + koushin;
			if (!string.IsNullOrEmpty(conditionName))
			{
				abilityTypes.Add(conditionName);
			}
		}

		return abilityTypes.ToArray();
	}

	public static string GetLuckString(int luck)
	{
		// The ultimate threshold is checked first, so a luck value meeting both thresholds shows
		// the ultimate text.
		int ultimate = appCommonParam.GetConstInt(appCommonParam.Category.SYSTEM, "luck_ultimate");
		if (luck >= ultimate)
		{
			return appMessageParam.GetString(appMessageParam.Category.UI, "Common", "Luck", "ultimate");
		}

		int max = appCommonParam.GetConstInt(appCommonParam.Category.SYSTEM, "luck_max");
		if (luck >= max)
		{
			string str = appMessageParam.GetString(appMessageParam.Category.UI, "Common", "Luck", "max");

			// The surplus is measured against the sum of the two maxima appRarityParam returns for
			// 6, and is appended as +N only when positive. For example, maxima of 100 and 20 with
			// luck 125 give the max text plus +5.
			int maxLuck = appRarityParam.GetLuckMax(6);
			int maxBonusLuck = appRarityParam.GetBonusLuckMax(6);

			int surplus = luck - (maxLuck + maxBonusLuck);
			if (surplus > 0)
			{
				str = str + "+" + surplus.ToString();
			}

			return str;
		}

		return luck.ToString();
	}

	/// <summary>
	/// Returns true with LEADER_ACTION_TUTORIAL_ID at the first leader ability found. That ability
	/// is either in the base list or a luck ability whose required luck is at most luck; a luck
	/// ability needing 50 counts at 50 but not at 49. tutorialId is 0 when false is returned.
	/// </summary>
	public static bool IsLeaderActionTutorial(appCharaParam.Data data, int luck, out long tutorialId)
	{
		tutorialId = 0;

		if (null == data)
		{
			return false;
		}

		appAbility.Type[] abilities = data.GetAbilities();
		for (int i = 0; abilities != null && i < abilities.Length; ++i)
		{
			if (!appAbility.IsLeaderAbility(abilities[i]))
			{
				continue;
			}

			tutorialId = appUIUtil.LEADER_ACTION_TUTORIAL_ID;
			return true;
		}

		appAbility.LuckAbility[] luckAbilities = data.GetLuckAbilities();
		for (int i = 0; luckAbilities != null && i < luckAbilities.Length; ++i)
		{
			if (!appAbility.IsLeaderAbility(luckAbilities[i].type))
			{
				continue;
			}

			if (luckAbilities[i].luck > luck)
			{
				continue;
			}

			tutorialId = appUIUtil.LEADER_ACTION_TUTORIAL_ID;
			return true;
		}

		return false;
	}

	/// <summary>
	/// キャラのクラウンから、クラウンランクを求める
	/// </summary>
	public static int GetCrownRank(int crownNum)
	{
		// Ranks step every 100 crowns and stop at 3: 99 gives 0, 100 gives 1, 250 gives 2, and 300
		// or more gives 3. Negative counts give 0.
		if (crownNum < 100)
		{
			return 0;
		}
		else if (crownNum < 200)
		{
			return 1;
		}
		else if (crownNum < 300)
		{
			return 2;
		}

		return 3;
	}

	/// <summary>
	/// クラウンランクからスプライト名を引く
	/// </summary>
	public static string GetCrownSpriteName(int rank)
	{
		// ↑と組み合わせて使うとき用にランクから取ることも出来るようにする
		return "icon_crown1" + (rank + 1).ToString();
	}

	/// <summary>
	/// クラウン数からスプライト名を引く
	/// </summary>
	public static string GetCrownSpriteNameFromCrownNum(int crownNum)
	{
		// The rank is written after icon_crown1 as rank + 1, so 150 crowns gives rank 1 and the
		// sprite icon_crown12.
		return GetCrownSpriteName(GetCrownRank(crownNum));
	}

	public static appCrownParam.RewardData GetCrownRewardFromAbility(appCrownParam.AbilityType type, int crownNum)
	{
		appCrownParam.RewardData[] all = appCrownParam.GetRewardDatas();
		if (all == null || all.Length <= 0)
		{
			return null;
		}

		var list = new List<appCrownParam.RewardData>();
		for (int i = 0; i < all.Length; ++i)
		{
			appCrownParam.AbilityType[] types = all[i].GetAbilityTypes();
			if (types == null || types.Length <= 0)
			{
				// A reward with no ability types is treated as holding the enum's default value,
				// so it matches when type is the member whose value is 0.
				types = new appCrownParam.AbilityType[1];
			}

			int index = Array.FindIndex(types, delegate(appCrownParam.AbilityType o)
			{
				return o == type;
			});

			if (index < 0)
			{
				continue;
			}

			list.Add(all[i]);
		}

		if (list.Count <= 0)
		{
			return null;
		}

		// A single match is returned without checking crownNum against its requirement.
		if (list.Count <= 1)
		{
			return list[0];
		}

		// Candidates are sorted by required crowns, ascending, and the first is returned even when
		// crownNum is below its requirement. The walk stops at the first reward that needs more
		// than crownNum, so requirements 0, 100 and 200 with crownNum 150 give the 100 reward.
		// List.Sort is not stable, so equal requirements may come in either order.
		list.Sort(delegate(appCrownParam.RewardData a, appCrownParam.RewardData b)
		{
			return a.GetRequireCrownCnt().CompareTo(b.GetRequireCrownCnt());
		});

		appCrownParam.RewardData ret = list[0];
		for (int i = 1; i < list.Count; ++i)
		{
			if (crownNum < list[i].GetRequireCrownCnt())
			{
				return ret;
			}

			ret = list[i];
		}

		return ret;
	}

	public static appCrownParam.RewardData GetCrownRewardFromItem(appNetworkElement.DataItem item, int crownNum)
	{
		appCrownParam.RewardData[] all = appCrownParam.GetRewardDatas();
		if (all == null || all.Length <= 0)
		{
			return null;
		}

		var list = new List<appCrownParam.RewardData>();
		for (int i = 0; i < all.Length; ++i)
		{
			appNetworkElement.DataItem[] items = all[i].GetItems();
			if (items == null || items.Length <= 0)
			{
				continue;
			}

			// A reward matches when its item list holds an entry equal to item by DataItem.Equals;
			// rewards without items are skipped. Selection then uses the same ascending walk as
			// the ability form, without the single-match shortcut.
			int index = Array.FindIndex(items, delegate(appNetworkElement.DataItem o)
			{
				return item.Equals(o);
			});

			if (index < 0)
			{
				continue;
			}

			list.Add(all[i]);
		}

		if (list.Count <= 0)
		{
			return null;
		}

		list.Sort(delegate(appCrownParam.RewardData a, appCrownParam.RewardData b)
		{
			return a.GetRequireCrownCnt().CompareTo(b.GetRequireCrownCnt());
		});

		appCrownParam.RewardData ret = list[0];
		for (int i = 1; i < list.Count; ++i)
		{
			// Uses < like the ability variant, so a reward is reached once crownNum meets its
			// requirement. Example: requirements 0 and 100 with crownNum 100 give the
			// second reward.
			if (crownNum < list[i].GetRequireCrownCnt())
			{
				return ret;
			}

			ret = list[i];
		}

		return ret;
	}

	/// <summary>
	/// labelにtext格納
	/// </summary>
	public static bool SetLabelText(UILabel label, string text)
	{
		// A null label changes nothing and returns false, so callers can pass optional labels
		// without checking them first.
		if (null != label)
		{
			label.text = text;
			return true;
		}

		return false;
	}

	/// <summary>
	/// labelにtext格納
	/// </summary>
	public static bool SetLabelText(UILabel label, string text, Color color)
	{
		// Text and color are set together, and only when the label exists.
		if (null != label)
		{
			label.text = text;
			label.color = color;
			return true;
		}

		return false;
	}

	/// <summary>
	/// labelにtext格納
	/// </summary>
	public static bool SetLabelText(UILabelExt label, string text)
	{
		// UILabelExt text goes through UILabelExtUtil.SetTagText instead of a direct text
		// assignment.
		if (null != label)
		{
			UILabelExtUtil.SetTagText(label, text);
			return true;
		}

		return false;
	}

	public static Vector2 GetBackWidgetSize(int num, UIGrid grid)
	{
		if (null == grid)
		{
			return Vector2.zero;
		}
		
		// Cell sizes are rounded up to whole units. A horizontal grid is maxPerLine cells wide and
		// ceil(num / maxPerLine) rows tall, even when num is smaller than maxPerLine; a vertical
		// grid swaps the roles. For example, horizontal with maxPerLine 4, 10 items and cells of
		// 100 by 50 gives 400 by 150. maxPerLine 0 puts everything on one line, and any other
		// arrangement leaves both counts 0, giving zero size.
		int cellX = Mathf.CeilToInt(grid.cellWidth);
		int cellY = Mathf.CeilToInt(grid.cellHeight);

		int maxLineNum = 0;
		int sum = 0;

		switch (grid.arrangement)
		{
			case UIGrid.Arrangement.Horizontal:
				{
					if (grid.maxPerLine > 0)
					{
						maxLineNum = grid.maxPerLine;
						sum = Mathf.CeilToInt((float)num / (float)maxLineNum);
					}
					else
					{
						maxLineNum = num;
						sum = 1;
					}
				}
				break;

			case UIGrid.Arrangement.Vertical:
				{
					if (grid.maxPerLine > 0)
					{
						sum = grid.maxPerLine;
						maxLineNum = Mathf.CeilToInt((float)num / (float)sum);
					}
					else
					{
						sum = num;
						maxLineNum = 1;
					}
				}
				break;
		}

		int sizeX = maxLineNum * cellX;
		int sizeY = sum * cellY;

		return new Vector2((float)sizeX, (float)sizeY);
	}

	// カウントからgridにおける場所を取る
	public static Vector3 GetPosInGrid(int index, UIGrid grid, int offset = 0)
	{
		if (null == grid)
		{
			return Vector3.zero;
		}

		// x grows right and y grows down as negative values. Horizontal grids take the column as
		// index mod maxPerLine and the row as index / maxPerLine, and offset shifts down; vertical
		// grids swap the roles and offset shifts right. For example, horizontal with maxPerLine 3,
		// index 4, cells of 100 by 50 and offset 10 gives (100, -60, 0). Other arrangements return
		// zero.
		int cellX = Mathf.CeilToInt(grid.cellWidth);
		int cellY = Mathf.CeilToInt(grid.cellHeight);

		int xSum = 0;
		int ySum = 0;
		Vector3 offVec = Vector3.zero;
		switch (grid.arrangement)
		{
		case UIGrid.Arrangement.Horizontal:
			int horiLine = grid.maxPerLine;
			if (horiLine > 0)
			{
				xSum = index % horiLine;
				ySum = Mathf.FloorToInt((float)index / (float)horiLine);
			}				
			else
			{
				xSum = index;
				ySum = 0;
			}
            offVec.y = -offset;
			break;

		case UIGrid.Arrangement.Vertical:
			int verLine = grid.maxPerLine;
			if (verLine > 0)
			{
				ySum = index % verLine;
				xSum = Mathf.FloorToInt((float)index / (float)verLine);
			}	
			else
			{
				ySum = index;
				xSum = 0;
			}
            offVec.x = offset;
			break;
		}

		Vector3 posVec = Vector3.zero;
		posVec.x = xSum * cellX;
		posVec.y = ySum * -cellY;

		return posVec + offVec;
	}

	public static Vector3 GetLocalPositionFromTarget(this Transform self, string target)
	{
		// Walks up the hierarchy, scaling the running position by each parent's local scale and
		// adding that parent's local position, ignoring rotation. It stops after applying the
		// parent named target, or at the root when no ancestor has that name. A child at (10, 0)
		// under a parent scaled 2 at (5, 0) gives (25, 0).
		Vector3 localPosition = self.localPosition;

		for (Transform parent = self.parent; parent != null; parent = parent.parent)
		{
			Vector3 local_scale = parent.localScale;
			localPosition.x *= local_scale.x;
			localPosition.y *= local_scale.y;
			localPosition.z *= local_scale.z;
			localPosition = parent.localPosition + localPosition;

			if (parent.name == target)
			{
				break;
			}
		}

		return localPosition;
	}

	public static Vector3 LinerInterPolationFromHermitian(Vector3 p1, Vector3 v1, Vector3 p2, Vector3 v2, float rate)
	{
		// Cubic Hermite curve with t = rate; each coordinate is (2p1 + v1 - 2p2 + v2)t³ + (-3p1 -
		// 2v1 + 3p2 - v2)t² + v1·t + p1. rate 0 gives p1, rate 1 gives p2, and v1 and v2 are the
		// end tangents. Only x and y are computed, so the result's z is 0.
		float[] wL = { rate * rate * rate, rate * rate, rate };

		float x = (2.0f * p1.x + v1.x - 2.0f * p2.x + v2.x) * wL[0] + (-3.0f * p1.x - 2.0f * v1.x + 3.0f * p2.x - v2.x) * wL[1] + (v1.x * wL[2] + p1.x);
		float y = (2.0f * p1.y + v1.y - 2.0f * p2.y + v2.y) * wL[0] + (-3.0f * p1.y - 2.0f * v1.y + 3.0f * p2.y - v2.y) * wL[1] + (v1.y * wL[2] + p1.y);

		return new Vector3(x, y);
	}

	public static string ConvertStringsToString(string[] res, string separate)
	{
		if (null == res || 0 >= res.Length)
		{ return string.Empty; }

		// separate goes between entries only; null or empty input gives an empty string, and null
		// entries add nothing.
		string ret = string.Empty;

		for (int i = 0; i < res.Length; ++i)
		{
			ret += res[i];

			if (i < res.Length - 1)
			{ ret += separate; }
		}

		return ret;
	}

	public static string GetCommaValueString(long value)
	{
		// The #,0 pattern groups thousands with the current culture's separator and shows at least
		// one digit, so 1234567 gives 1,234,567 where the separator is a comma.
		return string.Format("{0:#,0}", value);
	}

	public static string GetCommaValueString(string src)
	{
		long val = 0;

		// Strings that do not parse as a long, such as decimals or text already grouped, come back
		// unchanged.
		if (long.TryParse(src, out val))
		{
			return GetCommaValueString(val);
		}

		return src;
	}

	/// <summary>
	/// 属性の色
	/// </summary>
	public static readonly Color[] ATTRIBUTE_COLOR_TABLE = new Color[]
	{
		Color.white,
		new Color(255.0f / 255.0f, 0 / 255.0f, 0 / 255.0f),
		new Color(0 / 255.0f, 213 / 255.0f, 255 / 255.0f),
		new Color(0 / 255.0f, 255 / 255.0f, 106 / 255.0f),
		new Color(255 / 255.0f, 170 / 255.0f, 0 / 255.0f),
		new Color(229 / 255.0f, 0 / 255.0f, 255 / 255.0f),
	};

	/// <summary>
	/// Returned through IsLeaderActionTutorial's tutorialId whenever a qualifying leader ability is
	/// found.
	/// </summary>
	public const long LEADER_ACTION_TUTORIAL_ID = 22410946L;
}
