/*
 * Extension methods that search a Unity object's transform hierarchy by name. FindChild checks
 * only direct children. FindChildAll walks all descendants through GetComponentsInChildren and
 * skips the starting object itself. FindChildComponentAll builds on FindChildAll to fetch a
 * component from the match. GetChilds flattens the whole subtree depth-first. Each name lookup
 * returns the first exact match, or null when none is found.
 */
using UnityEngine;

using System.Collections.Generic;


public static class GameObjectUtil {
	/// <summary>指定した名前の直下の子ゲームオブジェクトを検索し、子ゲームオブジェクトを返す</summary>
	/// <param name="parent">探索するスタート位置</param>
	/// <param name="targetName">探索する名前</param>
	public static GameObject FindChild( this GameObject parent, string targetName ) {
		var parentTransform = parent.transform;

		// Only immediate children are checked, in sibling order, so a matching grandchild is never
		// returned.
		for( var i = 0; i < parentTransform.childCount; i ++ ) {
			var child = parentTransform.GetChild( i );

			if( child.name == targetName ) {
				return child.gameObject;
			}
		}

		return null;
	}

	/// <summary>指定した名前の子ゲームオブジェクトを検索し、子ゲームオブジェクトを返す</summary>
	/// <param name="parent">探索するスタート位置</param>
	/// <param name="targetName">探索する名前</param>
	public static GameObject FindChildAll( this GameObject parent, string targetName ) {
		// Defaults to skipping inactive descendants.
		return FindChildAll( parent, targetName, false );
	}

	/// <summary>指定した名前の子ゲームオブジェクトを検索し、子ゲームオブジェクトを返す</summary>
	/// <param name="parent">探索するスタート位置</param>
	/// <param name="targetName">探索する名前</param>
	/// <param name="includeInactive">無効なオブジェクトを含むかどうか</param>
	public static GameObject FindChildAll( this GameObject parent, string targetName, bool includeInactive ) {
		// The returned array includes the parent's own Transform, and with includeInactive false,
		// inactive objects are left out.
		var parentTransforms = parent.GetComponentsInChildren<Transform>( includeInactive );

		foreach( var parentTransform in parentTransforms ) {
			// Excluding the parent means a parent that shares targetName is not returned; the
			// first matching descendant in array order wins.
			if( parentTransform.name == targetName && (parent != parentTransform.gameObject) ) {
				return parentTransform.gameObject;
			}
		}

		return null;
	}

	/// <summary>指定した名前の子ゲームオブジェクトを検索し、子ゲームオブジェクトを返す</summary>
	/// <param name="parent">探索するスタート位置</param>
	/// <param name="targetName">探索する名前</param>
	public static GameObject FindChildAll( this Component parent, string targetName ) {
		return FindChildAll( parent, targetName, false );
	}

	/// <summary>指定した名前の子ゲームオブジェクトを検索し、子ゲームオブジェクトを返す</summary>
	/// <param name="parent">探索するスタート位置</param>
	/// <param name="targetName">探索する名前</param>
	public static GameObject FindChildAll( this Component parent, string targetName, bool includeInactive ) {
		var parentTransforms = parent.GetComponentsInChildren<Transform>( includeInactive );

		foreach( var parentTransform in parentTransforms ) {
			// Same rule as the GameObject overload, but the check compares Transforms to exclude
			// the component's own object.
			if( parentTransform.name == targetName && (parent.transform != parentTransform) ) {
				return parentTransform.gameObject;
			}
		}

		return null;
	}

	/// <summary>指定した登録された子オブジェクトのコンポネントを返す</summary>
	/// <param name="parent">探索するスタート位置</param>
	/// <param name="targetName">探索するオブジェクトの名前</param>
	public static T FindChildComponentAll<T>( this GameObject parent, string targetName ) where T : UnityEngine.Component {
		return FindChildComponentAll<T>( parent, targetName, false );
	}

	/// <summary>指定した登録された子オブジェクトのコンポネントを返す</summary>
	/// <param name="parent">探索するスタート位置</param>
	/// <param name="targetName">探索するオブジェクトの名前</param>
	/// <param name="includeInactive">無効なオブジェクトを含むかどうか</param>
	public static T FindChildComponentAll<T>( this GameObject parent, string targetName, bool includeInactive ) where T : UnityEngine.Component {
		var child = FindChildAll( parent, targetName, includeInactive );

		// Returns null both when no child matches and when the first match lacks a T component; a
		// later same-named descendant is not tried.
		if( child != null ) {
			return child.GetComponent( typeof(T) ) as T;
		}

		return (null as T);
	}

	/// <summary>指定した登録された子オブジェクトのコンポネントを返す</summary>
	/// <param name="parent">探索するスタート位置</param>
	/// <param name="targetName">探索するオブジェクトの名前</param>
	public static T FindChildComponentAll<T>( this Component parent, string targetName ) where T : UnityEngine.Component {
		return FindChildComponentAll<T>( parent, targetName, false );
	}

	/// <summary>指定した登録された子オブジェクトのコンポネントを返す</summary>
	/// <param name="parent">探索するスタート位置</param>
	/// <param name="targetName">探索するオブジェクトの名前</param>
	/// <param name="includeInactive">無効なオブジェクトを含むかどうか</param>
	public static T FindChildComponentAll<T>( this Component parent, string targetName, bool includeInactive ) where T : UnityEngine.Component {
		// Delegates to the Component overload, so the component's own object is never the match.
		var child = FindChildAll( parent, targetName, includeInactive );

		if( child != null ) {
			return child.GetComponent( typeof(T) ) as T;
		}

		return (null as T);
	}

	/// <summary>対象の子オブジェクトすべてを返す</summary>
	/// <param name="parent">探索するスタート位置</param>
	public static GameObject[] GetChilds( this GameObject parent ) {
		var childCount = parent.transform.childCount;

		// A leaf returns null rather than an empty array, which is why the recursive result below
		// is null-checked.
		if( childCount > 0 ) {
			var children = new List<GameObject>();

			for( var i = 0; i < childCount; i ++ ) {
				var child = parent.transform.GetChild( i ).gameObject;
				children.Add( child );

				// Each child is added before its own descendants, giving a pre-order list. For
				// example, a parent with children B (which holds C) and D yields B, C, D.
				var childList = GetChilds( child );
				if( childList != null ) {
					children.AddRange( childList );
				}
			}

			return children.ToArray();
		}

		return null;
	}
}
