using System;

/// <summary>
/// JSON の解析・取得エラー
/// </summary>
public class sysJsonException : Exception {
	//------------------------------------------------------------------------------------------------------------
	public sysJsonException( string message ) : base( message ) {
	}
}
//============================================================================================================
//end.
