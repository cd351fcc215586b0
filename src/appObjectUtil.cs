/*
 * Packs an object's category, layer, side, type and list index into one int handle, and decodes
 * that handle to find the layer, team element or object it names. The other static helpers scan
 * appObject lists and skip null entries. They return the first match, the nearest object, the
 * objects within a horizontal range, or the living object with the most or least life. Creation
 * helpers attach an appObject component to a new GameObject, initialize it and name it. Extension
 * methods on sysHitObject and sysHitController.Result resolve a hit to its owning appObject, then
 * forward alive, dead and weak queries and damage to it, each with its own default when the hit or
 * owner is missing.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

//=============================================================================

public static partial class appObjectUtil
{
	/// <summary>
	/// Category value callers can pass as categoryIdx to ConvIndex.
	/// </summary>
	public const int   CATEGORY_ENERGY_BOMB   =                1;

	/// <summary>
	/// Handle layout: category in bits 28-31, layer 24-27, side 20-23, type 16-19, each limited to
	/// 4 bits by this mask of 15, and index in bits 0-15.
	/// </summary>
	private const int  CATEGORY_BIT           = 15;

	/// <summary>
	/// A category of 8 or more sets bit 31, which makes the handle negative; GetIndex never decodes
	/// the category.
	/// </summary>
	private const int  CATEGORY_SHIFT         = 28;

	private const int  LAYER_BIT              = CATEGORY_BIT;

	private const int  LAYER_SHIFT            = 24;

	private const int  SIDE_BIT               = 15;

	private const int  SIDE_SHIFT             = 20;

	private const int  TYPE_BIT               = 15;

	private const int  TYPE_SHIFT             = 16;

	private const int  INDEX_BIT              = 65535;
	
	public static int ConvIndex(int layerIdx, appObject.Side side, appObject.Type type, int index)
	{
		// Handles built by this overload carry category 0.
		return ConvIndex(0, layerIdx, side, type, index);
	}
	
	public static int ConvIndex(int categoryIdx, int layerIdx, appObject.Side side, appObject.Type type, int index)
	{
		// Category 1, layer 2, side 1, type 3 and index 5 give 0x12130005. Out-of-range parts are
		// masked silently, so index 70000 is stored as 4464.
		int bitIndex = ((categoryIdx & CATEGORY_BIT) << CATEGORY_SHIFT)	// カテゴリ
					 | ((layerIdx & LAYER_BIT)       << LAYER_SHIFT)	// レイヤー
					 | (((int)side& SIDE_BIT)        << SIDE_SHIFT)		// サイド
					 | (((int)type& TYPE_BIT)        << TYPE_SHIFT)		// タイプ
					 | (index & INDEX_BIT);								// インデックス
		return bitIndex;
	}

	public static void GetIndex(int index, out appObjectLayer layer, out appObject.Side side, out appObject.Type type, out int num)
	{
		// The layer is decoded first, and the rest of the lookup depends on it.
		layer = appObjectLayer.GetLayer((index >> LAYER_SHIFT) & LAYER_BIT);
		side  = (appObject.Side)((index >> SIDE_SHIFT) & SIDE_BIT);
		type  = (appObject.Type)((index >> TYPE_SHIFT) & TYPE_BIT);
		num   = (index & INDEX_BIT);
	}

	public static int GetIndexNum(int index)
	{
		return (index & INDEX_BIT);
	}

	public static appObjectLayer GetObjectLayer(int index)
	{
		return appObjectLayer.GetLayer((index >> LAYER_SHIFT) & LAYER_BIT);
	}

	public static appObjectElement FindElement(int index)
	{
		// Returns null when either the layer or its team cannot be resolved; otherwise the team
		// does the match on the full handle.
		appObjectLayer layer = appObjectLayer.GetLayer((index >> LAYER_SHIFT) & LAYER_BIT);
		if (layer == null)
		{
			return null;
		}

		appTeam     team = appTeamManager.instance.GetTeam(layer);
		if (team == null)
		{
			return null;
		}

		return team.FindElement(index);
	}

	public static appObject FindMulti(int index)
	{
		appObjectLayer     layer = appObjectLayer.GetLayer((index >> LAYER_SHIFT) & LAYER_BIT);
		appObject.Side     side  = (appObject.Side)((index >> SIDE_SHIFT) & SIDE_BIT);
		appObject.Type     type  = (appObject.Type)((index >> TYPE_SHIFT) & TYPE_BIT);
		List<appObject>    list  = null;

		// Only GIMMICK and CHARA have per-side lists; any other type leaves list null, and the
		// method returns null.
		switch (type)
		{
			case appObject.Type.GIMMICK:	list = layer.GetGimmickList(side);	break;
			case appObject.Type.CHARA:		list = layer.GetCharaList(side);	break;
		}
		if (list != null)
		{
			return Find(list, p => p.elementBase.IsEqual(index));
		}
		return null;
	}

	public static appObject FindMultiAlive(int index)
	{
		appObjectLayer     layer = appObjectLayer.GetLayer((index >> LAYER_SHIFT) & LAYER_BIT);
		appObject.Side     side  = (appObject.Side)((index >> SIDE_SHIFT) & SIDE_BIT);
		appObject.Type     type  = (appObject.Type)((index >> TYPE_SHIFT) & TYPE_BIT);
		List<appObject>    list  = null;
		
		switch (type)
		{
			case appObject.Type.GIMMICK:	list = layer.GetGimmickList(side);	break;
			case appObject.Type.CHARA:		list = layer.GetCharaList(side);	break;
		}
		if (list != null)
		{
			// Same lookup as FindMulti, but objects whose IsAlive is false are passed over.
			return FindAlive(list, p => p.elementBase.IsEqual(index));
		}
		return null;
	}
	
	public static appObject.Type GetType(string typeName)
	{
		// Only enum values 0 through 5 are checked by name; anything else, including an unmatched
		// name, yields NONE.
		for (int i = 0; i < 6; i++)
		{
			appObject.Type type = ((appObject.Type)i);
			if (type.ToString() == typeName)
			{
				return type;
			}
		}
		return appObject.Type.NONE;
	}
	
	public static appObject Create(Transform parent, appObjectElement element)
	{
		GameObject gameObject = new GameObject();
		if (gameObject != null)
		{
			// The component class comes from the element; if it is not an appObject, the error is
			// logged and null is returned.
			appObject obj = gameObject.AddComponent(element.GetClassType()) as appObject;
			if (obj == null)
			{
				sysDebugMenu.LogError("appObject.Create Error > " + element.GetClassType() + "(" + element.dataBase.GetClassName() + ")");
				return null;
			}
			// Initialization happens before parenting, and the GameObject is named from the
			// initialized object's ToString.
			obj.Initialize(element);

			if (parent != null)
			{
				gameObject.transform.parent = parent;
			}

			gameObject.name = obj.ToString();
			return obj;
		}
		else
		{
			return null;
		}
	}

	public static appObject Create(Type objectType, Transform parent, string id, Vector3 pos)
	{
		GameObject gameObject = new GameObject();
		if (gameObject != null)
		{
			appObject obj = gameObject.AddComponent(objectType) as appObject;
			if (obj != null)
			{
				// Position is applied only after Initialize, so Initialize cannot overwrite it.
				obj.Initialize(id);
				obj.SetPos(pos);
			}

			if (parent != null)
			{
				gameObject.transform.parent = parent;
			}

			gameObject.name = obj.ToString();
			return obj;
		}
		else
		{
			return null;
		}
	}

	public static T Create<T>(Transform parent, string id, Vector3 pos) where T : appObject
	{
		GameObject gameObject = new GameObject();
		if (gameObject != null)
		{
			T obj = gameObject.AddComponent<T>();
			if (obj != null)
			{
				obj.Initialize(id);
				obj.SetPos(pos);
			}

			// The parent is assigned even when null, which in Unity leaves the object at the scene
			// root.
			gameObject.transform.parent = parent;
			gameObject.name = obj.ToString();
			return obj;
		}
		else
		{
			return null;
		}
	}

	public static void DestroyImmediate(appObject obj)
	{
		if (obj != null)
		{
			// Release runs before the immediate destroy, while the object and its GameObject still
			// exist.
			obj.Release();
			GameObject.DestroyImmediate(obj.gameObject);
		}
	}
	
	/// <summary>
	/// Returns the first match in list order, or null when nothing matches or the list is empty.
	/// </summary>
	public static appObject Find(List<appObject> list, Func<appObject, bool> action)
	{
		int num = list.Count;
		for (int i = 0; i < num; i++)
		{
			appObject obj = list[i];
			if (obj == null)
			{
				continue;
			}
			if (action(obj) == true)
			{
				return obj;
			}
		}
		return null;
	}
	
	public static appObject FindAlive(List<appObject> list, Func<appObject, bool> action)
	{
		int num = list.Count;
		for (int i = 0; i < num; i++)
		{
			appObject obj = list[i];
			if (obj == null)
			{
				continue;
			}
			if (obj.IsAlive() == false)
			{
				continue;
			}
			if (action(obj) == true)
			{
				return obj;
			}
		}
		return null;
	}
	
	public static void Call(List<appObject> list, System.Action<appObject> action, Func<appObject, bool> comparison = null)
	{
		int num = list.Count;
		for (int i = 0; i < num; i++)
		{
			appObject obj = list[i];
			if (obj == null)
			{
				continue;
			}

			// A null comparison applies the action to every non-null entry.
			if ((comparison == null) || (comparison(obj) == true))
			{
				action(obj);
			}
		}
	}

	public static appObject GetObjectNear(List<appObject> list, Vector3 pos, Func<appObject, bool> comparison)
	{
		appObject result = null;
		float     resultDist = float.MaxValue;

		int  num = list.Count;
		for (int i = 0; i < num; i++)
		{
			appObject obj = list[i];
			if (obj == null)
			{
				continue;
			}

			if ((comparison == null) || (comparison(obj) == true))
			{
				Vector3 p = (pos - obj.GetPos());
				// The 0.01 factor keeps the ordering, and the strict < keeps the earlier object on
				// ties; objects 3 and 4 units away score 0.09 and 0.16.
				float   dist = p.sqrMagnitude * 0.01f;
				if (dist < resultDist)
				{
					result = obj;
					resultDist = dist;
				}
			}
		}
		return result;
	}

	public static appObject[] GetObjectRangeX(List<appObject> list, Vector3 pos, float range, Func<appObject, bool> comparison)
	{
		List<appObject> result = new List<appObject>();
		
		int num = list.Count;
		for (int i = 0; i < num; i++)
		{
			appObject obj = list[i];
			if (obj == null)
			{
				continue;
			}

			if ((comparison == null) || (comparison(obj) == true))
			{
				// Only the x distance counts and the bound is exclusive: with pos.x 0 and range 2,
				// x = 1.5 is included and x = 2 is not.
				float dist = Mathf.Abs(pos.x - obj.GetPos().x);
				if (dist < range)
				{
					result.Add(obj);
				}
			}
		}
		return result.ToArray();	
	}
	
	public static bool IsObjectRangeX(List<appObject> list, Vector3 pos, float range, Func<appObject, bool> comparison)
	{
		// Same test as GetObjectRangeX, but it stops at the first object in range.
		int num = list.Count;
		for (int i = 0; i < num; i++)
		{
			appObject obj = list[i];
			if (obj == null)
			{
				continue;
			}

			if ((comparison == null) || (comparison(obj) == true))
			{
				float dist = Mathf.Abs(pos.x - obj.GetPos().x);
				if (dist < range)
				{
					return true;
				}
			}
		}
		return false;
	}

	public static appObject[] GetObjectRangeDircX(List<appObject> list, Vector3 pos, float range, bool isRight, Func<appObject, bool> comparison)
	{
		List<appObject> result = new List<appObject>();
		
		int num = list.Count;
		for (int i = 0; i < num; i++)
		{
			appObject obj = list[i];
			if (obj == null)
			{
				continue;
			}
			Vector3   objPos = obj.GetPos();
			
			if ((comparison == null) || (comparison(obj) == true))
			{
				float dist = Mathf.Abs(pos.x - objPos.x);
				if (dist < range)
				{
					// An object at exactly pos.x passes in both directions, since both branches
					// include equality.
					if (isRight)
					{
						if (pos.x <= objPos.x)
						{
							result.Add(obj);
						}
					}
					else
					{
						if (pos.x >= objPos.x)
						{
							result.Add(obj);
						}
					}
				}
			}
		}
		return result.ToArray();
	}

	/// <summary>
	/// Direction-aware version of IsObjectRangeX that returns at the first qualifying object.
	/// </summary>
	public static bool IsObjectRangeDircX(List<appObject> list, Vector3 pos, float range, bool isRight, Func<appObject, bool> comparison)
	{
		int num = list.Count;
		for (int i = 0; i < num; i++)
		{
			appObject obj = list[i];
			if (obj == null)
			{
				continue;
			}
			Vector3   objPos = obj.GetPos();
			
			if ((comparison == null) || (comparison(obj) == true))
			{
				float dist = Mathf.Abs(pos.x - objPos.x);
				if (dist < range)
				{
					if (isRight)
					{
						if (pos.x <= objPos.x)
						{
							return true;
						}
					}
					else
					{
						if (pos.x >= objPos.x)
						{
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	public static appObject GetObjectLifeMax(List<appObject> list)
	{
		appObject result = null;
		
		for (int i = 0; i < list.Count; i++)
		{
			appObject obj = list[i];
			if (obj == null)
			{
				continue;
			}

			// Dead objects are skipped, and the strict > keeps the first object among equal life
			// values.
			if (obj.IsDead() == true)
			{
				continue;
			}
			
			if (result == null)
			{
				result = obj;
			}
			else if (obj.GetLife() > result.GetLife())
			{
				result = obj;
			}
		}
		return result;
	}
	
	public static appObject GetObjectLifeMin(List<appObject> list)
	{
		appObject result = null;

		int num = list.Count;
		for (int i = 0; i < num; i++)
		{
			appObject obj = list[i];
			if (obj == null)
			{
				continue;
			}
			
			// Mirrors GetObjectLifeMax with a strict <, so the first of several equally low
			// objects wins.
			if (obj.IsDead() == true)
			{
				continue;
			}
			
			if (result == null)
			{
				result = obj;
			}
			else if (obj.GetLife() < result.GetLife())
			{
				result = obj;
			}
		}
		return result;
	}
}

//-----------------------------------------------------------------------------
// sysHitObject
//-----------------------------------------------------------------------------
public static partial class appObjectUtil
{
	public static appObjectElement GetObject(this sysHitObject hitObject)
	{
		// Reads the element attached to the hit object; the owner and state helpers below all
		// start here.
		return hitObject.GetElement<appObjectElement>();
	}

	public static appObject GetOwner(this sysHitObject hitObject)
	{
		appObjectElement obj = GetObject(hitObject);
		if (obj != null)
		{
			return obj.GetOwner();
		}
		return null;
	}

	public static bool IsAlive(this sysHitObject hitObject)
	{
		appObjectElement obj = GetObject(hitObject);
		if (obj != null)
		{
			return obj.isAlive;
		}
		// Without an element, this reports true for both IsAlive and IsDead.
		return true;
	}

	public static bool IsDead(this sysHitObject hitObject)
	{
		appObjectElement obj = GetObject(hitObject);
		if (obj != null)
		{
			return obj.isDead;
		}
		return true;
	}
}

//-----------------------------------------------------------------------------
// sysHitController.Result
//-----------------------------------------------------------------------------
public static partial class appObjectUtil
{
	public static appObject GetObject(this sysHitController.Result hitResult)
	{
		// Goes through the hit object's element to reach the appObject that owns it.
		if (hitResult.obj != null)
		{
			return GetOwner(hitResult.obj);
		}
		return null;
	}
	
	public static bool IsAlive(this sysHitController.Result hitResult)
	{
		if (hitResult.obj != null)
		{
			appObject owner = GetOwner(hitResult.obj);
			if (owner != null)
			{
				return owner.IsAlive();
			}			
		}
		// A missing hit object or owner reads as not alive here, while IsDead below reads it as
		// dead.
		return false;
	}
	
	public static bool IsDead(this sysHitController.Result hitResult)
	{
		if (hitResult.obj != null)
		{
			appObject owner = GetOwner(hitResult.obj);
			if (owner != null)
			{
				return owner.IsDead();
			}
		}
		return true;
	}

	public static appUIWeakLabel GetWeak(this sysHitController.Result hitResult)
	{
		if (hitResult.obj != null)
		{
			// The weak label comes from the HitWork user object stored on the hit object, not from
			// the owner.
			appObject.HitWork work = hitResult.obj.GetUserObject<appObject.HitWork>();
			if (work != null)
			{
				return work.weakLabel;
			}
		}
		return null;
	}
	
	public static bool IsWeak(this sysHitController.Result hitResult)
	{
		if (hitResult.obj != null)
		{
			appObject owner = GetOwner(hitResult.obj);
			if (owner != null)
			{
				return owner.IsWeak(hitResult.obj);
			}
		}
		// When no hit object or owner can be found, the hit is treated as weak.
		return true;
	}

	public static appObject.DamageMessage SendDamage(this sysHitController.Result hitResult, appObject sender, appAttackParam.Damage dmg, appConditionProcessor.Result condition, appObject.DamageType damageType)
	{
		// This overload requires a non-null sender and always passes a power of 0; the overload
		// below skips the sender check.
		if ((sender != null) && (hitResult.obj != null))
		{
			appObject owner = GetOwner(hitResult.obj);
			if (owner != null)
			{
				// Only the horizontal offset is kept: a hit object at x 5 struck at x 3 gives (2,
				// 0, 0).
				Vector3 vec = new Vector3(hitResult.obj.GetPos().x - hitResult.result.intersection.x, 0f, 0f);
				
				appObject.DamageMessage msg = owner.SendDamage(sender, 0f, dmg, hitResult.result.intersection, vec, condition, damageType);
				if (msg != null)
				{
					// The message is set up with the hit result before it is returned; a null
					// message from the owner yields null.
					msg.Setup(hitResult);
					return msg;
				}
			}
		}
		return null;
	}
	
	public static appObject.DamageMessage SendDamage(this sysHitController.Result hitResult, appObject sender, float pow, appAttackParam.Damage dmg, appConditionProcessor.Result condition, appObject.DamageType damageType)
	{
		if (hitResult.obj != null)
		{
			appObject owner = GetOwner(hitResult.obj);
			if (owner != null)
			{
				Vector3 vec = new Vector3(hitResult.obj.GetPos().x - hitResult.result.intersection.x, 0f, 0f);
				
				appObject.DamageMessage msg = owner.SendDamage(sender, pow, dmg, hitResult.result.intersection, vec, condition, damageType);
				if (msg != null)
				{
					msg.Setup(hitResult);
					return msg;
				}
			}
		}
		return null;
	}
}

public static partial class appObjectUtil
{
	public static bool IsAttack(this appObject.OperationType self)
	{
		// Only the three numbered attacks count; CHARGE is reported separately by IsChargeAttack.
		return ((self == appObject.OperationType.ATTACK_1) || (self == appObject.OperationType.ATTACK_2) || (self == appObject.OperationType.ATTACK_3));
	}

	public static bool IsChargeAttack(this appObject.OperationType self)
	{
		return (self == appObject.OperationType.CHARGE);
	}

	public static bool IsBackStep(this appObject.OperationType self)
	{
		return (self == appObject.OperationType.BACKSTEP);
	}
}
