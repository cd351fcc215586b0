/*
 * Static geometry and rounding helpers over Unity vectors and floats.
 */
using System;
using UnityEngine;

/// <summary>
/// 計算ユーティリティ
/// </summary>
public class sysMath {
	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 球と球の当たり判定。当たっていれば中心を結ぶ線上の接点を返す
	/// </summary>
	public static bool SphereHit( out Vector3 intersection, ref Vector3 pos1, float radius1, ref Vector3 pos2, float radius2 ) {
		Vector3 diff = pos2 - pos1;
		float dist = diff.magnitude;
		if ( dist > radius1 + radius2 ) {
			intersection = Vector3.zero;
			return false;
		}
		if ( dist <= 0.0f ) {
			intersection = pos1;
			return true;
		}
		// Splits the centre distance in proportion to the radii. For example, pos1 (0,0,0), pos2
		// (3,0,0) and radii 1 and 2 give (1,0,0).
		intersection = pos1 + diff * ( radius1 / ( radius1 + radius2 ) );
		return true;
	}

	/// <summary>
	/// 指定桁数で切り捨てる(1 なら小数第1位まで残す)
	/// </summary>
	public static double RoundDown( float value, int digits ) {
		double scale = Math.Pow( 10.0, digits );
		// Floor works toward negative infinity, so digits 1 turns 1.25 into 1.2 but -1.25 into
		// -1.3.
		return Math.Floor( (double)(decimal)value * scale ) / scale;
	}

	/// <summary>
	/// XY 平面上のベクトルの角度(度, X軸正方向が 0, 反時計回り)
	/// </summary>
	public static float GetRotEuler( Vector3 v ) {
		// Atan2 returns -180 to 180, so (0,-1) gives -90, not 270.
		return Mathf.Atan2( v.y, v.x ) * Mathf.Rad2Deg;
	}
}
//============================================================================================================
//end.
