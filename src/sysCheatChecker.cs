/*
 * Detects values in records that changed without a matching CalcSum. A CheckSum subclass hashes
 * its own primitive, enum, string and array fields through reflection, and caches the field list
 * per type. Records given to Add are scanned by the singleton's Update once per second, up to 32
 * per pass and continuing where the last pass stopped. A mismatch logs a warning and calls the
 * callback from StartDetection. Scanning runs only while that callback is non-null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// メモリ改竄の検出。CheckSum を継承した記録はフィールドの値からチェックサムを持ち、
/// 値が CalcSum なしに変わると StartDetection で渡された処理を呼ぶ。
/// Add した記録は一定間隔で自動で調べる。
/// </summary>
public class sysCheatChecker : sysMonoSingleton<sysCheatChecker>
{
	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// チェックサムを持つ記録の基底。数値・列挙・文字列・数値配列のフィールドが対象
	/// </summary>
	public class CheckSum
	{
		// 型ごとの対象フィールド
		private static Dictionary<System.Type, FieldInfo[]> s_Fields = new Dictionary<System.Type, FieldInfo[]>();

		private long	m_Sum = 0;
		/// <summary>
		/// Until the first CalcSum, IsSumValid treats any value as valid, so a record that never
		/// calls CalcSum is never reported.
		/// </summary>
		private bool	m_Calculated = false;

		/// <summary>チェックサムを計算し直す(値を正しく変えた後に呼ぶ)</summary>
		public void CalcSum()
		{
			m_Sum = Calc();
			m_Calculated = true;
		}

		/// <summary>チェックサム</summary>
		public long GetSum()
		{
			return m_Sum;
		}

		/// <summary>値が CalcSum の時から変わっていないか</summary>
		private bool IsSumValid()
		{
			return !m_Calculated || Calc() == m_Sum;
		}

		/// <summary>調べて、変わっていれば検出を通知する</summary>
		public void CheatScan()
		{
			if( IsSumValid() ) return;
			// The sum is recomputed before the callback runs, so one change is reported once
			// instead of on every later scan.
			CalcSum();
			Detected( this );
		}

		private long Calc()
		{
			unchecked {
				// Fields are folded as sum * 31 + hash. Example: two fields holding 1 and 2 give
				// (17 * 31 + 1) * 31 + 2 = 16370. Field order comes from the cached array, so
				// every instance of a type hashes in the same order.
				long sum = 17;
				FieldInfo[] fields = GetFields( GetType() );
				for( int i = 0; i < fields.Length; i ++ )
				{
					// m_Sum and m_Calculated are declared in CheckSum itself, and GetFields stops
					// before that class, so the checksum never hashes its own bookkeeping.
					sum = sum * 31 + ValueHash( fields[i].GetValue( this ) );
				}
				return sum;
			}
		}

		private static long ValueHash( object value )
		{
			unchecked {
				if( value == null ) return 0;
				Array array = value as Array;
				if( array != null )
				{
					// Starting from the length means appending an element changes the sum even
					// when it hashes to zero. Elements are hashed recursively with the same rules.
					long sum = array.Length;
					foreach( object v in array ) sum = sum * 31 + ValueHash( v );
					return sum;
				}
				// Floats are hashed by their bit pattern, so 0 and -0 give different sums and no
				// rounding hides a change.
				if( value is float ) return BitConverter.SingleToInt32Bits( (float)value );
				if( value is double ) return BitConverter.DoubleToInt64Bits( (double)value );
				// Strings get their own hash that XORs in each UTF-16 character and then
				// multiplies. The result depends only on the characters, unlike
				// string.GetHashCode, which is not guaranteed stable between runs.
				if( value is string ) return StableHash( (string)value );
				if( value is Enum || value.GetType().IsPrimitive ) return Convert.ToInt64( value );
				return 0;
			}
		}

		private static long StableHash( string text )
		{
			unchecked {
				long hash = 1469598103934665603L;
				for( int i = 0; i < text.Length; i ++ ) hash = (hash ^ text[i]) * 1099511628211L;
				return hash;
			}
		}

		private static FieldInfo[] GetFields( System.Type type )
		{
			// The lock guards the static cache, which all CheckSum types share.
			lock( s_Fields )
			{
				FieldInfo[] result = null;
				if( s_Fields.TryGetValue( type, out result ) ) return result;

				List<FieldInfo> list = new List<FieldInfo>();
				// Walks from the concrete type up to, but not including, CheckSum. DeclaredOnly
				// lists each level's own fields once, including private fields of intermediate
				// base classes.
				for( System.Type t = type; t != null && t != typeof(CheckSum); t = t.BaseType )
				{
					FieldInfo[] fields = t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly );
					for( int i = 0; i < fields.Length; i ++ )
					{
						if( IsTarget( fields[i].FieldType ) ) list.Add( fields[i] );
					}
				}
				result = list.ToArray();
				s_Fields[type] = result;
				return result;
			}
		}

		private static bool IsTarget( System.Type type )
		{
			// Only one array level is looked through, so arrays of arrays and collection types are
			// not hashed.
			if( type.IsArray ) type = type.GetElementType();
			return type.IsPrimitive || type.IsEnum || type == typeof(string);
		}
	}

	//------------------------------------------------------------------------------------------------------------
	// 自動で調べる間隔(秒)
	private const float SCAN_INTERVAL = 1.0f;

	// 自動で調べる記録
	private static List<CheckSum> s_Records = new List<CheckSum>();

	private Action	m_OnDetect = null;
	private float	m_ScanTime = 0.0f;
	private int		m_ScanIndex = 0;

	//============================================================================================================
	/// <summary>自動で調べる記録を加える</summary>
	public static void Add( CheckSum record )
	{
		// Null and duplicate records are ignored. The static list outlives any instance, and
		// nothing shown removes records from it.
		if( record == null || s_Records.Contains( record ) ) return;
		s_Records.Add( record );
	}

	/// <summary>検出を始める。検出したら onDetect を呼ぶ</summary>
	public void StartDetection( Action onDetect )
	{
		m_OnDetect = onDetect;
	}

	// 検出の通知
	private static void Detected( CheckSum record )
	{
		appDebugMenu.LogWarning( "sysCheatChecker > detected " + record.GetType() );
		// Detected is static so CheatScan can reach it from any record. The callback runs only if
		// the singleton instance exists.
		if( HasInstance() && m_Instance.m_OnDetect != null ) m_Instance.m_OnDetect();
	}

	/// <summary>毎フレーム: 一定間隔で記録を少しずつ調べる</summary>
	protected override void Update()
	{
		base.Update();
		if( m_OnDetect == null || s_Records.Count == 0 ) return;

		m_ScanTime += Time.deltaTime;
		if( m_ScanTime < SCAN_INTERVAL ) return;
		// Resetting to zero rather than subtracting the interval drops any leftover time, so a
		// long frame triggers at most one pass.
		m_ScanTime = 0.0f;

		// m_ScanIndex carries over between passes. Example with 80 records: pass one scans 0–31,
		// pass two 32–63, pass three 64–79 and then wraps to 0–15. With fewer than 32 records,
		// each one is scanned once per pass.
		int count = Mathf.Min( s_Records.Count, 32 );
		for( int i = 0; i < count; i ++ )
		{
			if( m_ScanIndex >= s_Records.Count ) m_ScanIndex = 0;
			s_Records[m_ScanIndex].CheatScan();
			m_ScanIndex ++;
		}
	}
}
//============================================================================================================
//end.
