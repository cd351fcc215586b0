/// <summary>
/// ギミック関連の共通処理（ドロップ抽選）
/// </summary>
public static class appGimmickUtil
{
	/// <summary>
	/// 要素のドロップ情報から、ドロップ種別に合う宝箱を抽選する
	/// </summary>
	public static appObjectData.DropBase.Box[] GetDropBoxes( appObjectElement element, appCommonParam.DropType dropType )
	{
		if( element == null || element.dropBase == null ) { return null; }
		sysRandom random = element.Random != null ? element.Random : new sysRandom();
		return element.dropBase.GetDrops( random, dropType );
	}

	public static appObjectData.DropBase.Box[] GetDropBoxes( appGimmickElement element, appCommonParam.DropType dropType )
	{
		return GetDropBoxes( (appObjectElement)element, dropType );
	}

	/// <summary>
	/// 宝箱の中身を抽選する
	/// </summary>
	public static appObjectData.DropBase.Item GetDropItem( appGimmickElement element, appObjectData.DropBase.Box box )
	{
		if( box == null ) { return null; }
		sysRandom random = ( element != null && element.Random != null ) ? element.Random : new sysRandom();
		return box.GetDrop( random );
	}
}
