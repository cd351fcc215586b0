/*
 * Sorts a list in place so that elements the comparison calls equal keep their original relative
 * order.
 */
using System;

using System.Collections.Generic;

public static class CollectionUtil {
	public static void StableSort<T>(List<T> list, Comparison<T> comparison) {
		var indexedList = new List<KeyValuePair<int,T>>( list.Count );

		for( var i = 0; i < list.Count; ++i ) {
			indexedList.Add( new KeyValuePair<int,T>( i, list[i] ) );
		}

		indexedList.Sort( (x,y) => {
			var ret = comparison( x.Value, y.Value );
			if( ret == 0 ) {
				// Ties fall back to the original index, so the unstable order of List.Sort never
				// shows.
				ret = x.Key.CompareTo( y.Key );
			}
			return ret;
		} );

		for( var i = 0; i < list.Count; ++i ) {
			list[i] = indexedList[i].Value;
		}
	}
}
