/*
 * Shared constants: Type objects to compare against a value's GetType() when walking decoded JSON
 * or numbers, and named render queue values for materials.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 汎用ユーティリティ
/// </summary>
public class sysUtil {
	//------------------------------------------------------------------------------------------------------------
	// MiniJSON のデコード結果の実行時型
	public static readonly Type TYPE_DICTIONARY	= typeof( Dictionary<string, object> );
	public static readonly Type TYPE_LIST		= typeof( List<object> );
	public static readonly Type TYPE_LONG		= typeof( long );
	public static readonly Type TYPE_DOUBLE		= typeof( double );
	public static readonly Type TYPE_BOOL		= typeof( bool );
	public static readonly Type TYPE_STRING		= typeof( string );
	// 数値型(エンコード側で使われる)
	public static readonly Type TYPE_INT		= typeof( int );
	public static readonly Type TYPE_FLOAT		= typeof( float );

	/// <summary>
	/// 描画順(Unity のレンダーキュー値)
	/// </summary>
	public enum RenderQueue {
		BACKGROUND	= 1000,
		GEOMETRY	= 2000,
		ALPHATEST	= 2450,
		TRANSPARENT	= 3000,
		/// <summary>
		/// Unity draws lower queue values first, so FRONT at 3500 draws after TRANSPARENT (3000)
		/// and before OVERLAY (4000).
		/// </summary>
		FRONT		= 3500,
		OVERLAY		= 4000,
	}
}
//============================================================================================================
//end.
