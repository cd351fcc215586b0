/// <summary>
/// ギミック関連の共通処理（ドロップ）
/// </summary>
public static class appGimmickUtil
{
	/// <summary>
	/// 要素の宝箱：サーバがクエスト開始時に抽選したドロップ（battleInfo のドロップデータ、エリアと guid で引く）から、ドロップ種別に合うものを出す
	/// </summary>
	public static appObjectData.DropBase.Box[] GetDropBoxes( appObjectElement element, appCommonParam.DropType dropType )
	{
		// A null element returns null before appCommon is touched. Otherwise the drops come from
		// the battle info, which requires appCommon.instance.
		if( element == null ) { return null; }
		return appCommon.instance.battleInfo.GetDrops( element, dropType );
	}

	public static appObjectData.DropBase.Box[] GetDropBoxes( appGimmickElement element, appCommonParam.DropType dropType )
	{
		// The cast sends the call to the appObjectElement overload instead of back to this one.
		return GetDropBoxes( (appObjectElement)element, dropType );
	}

	/// <summary>
	/// 宝箱の中身を抽選する
	/// </summary>
	public static appObjectData.DropBase.Item GetDropItem( appGimmickElement element, appObjectData.DropBase.Box box )
	{
		if( box == null ) { return null; }
		// A missing element, or an element without its own random, falls back to a new sysRandom.
		sysRandom random = ( element != null && element.Random != null ) ? element.Random : new sysRandom();
		return box.GetDrop( random );
	}
}
