namespace Unit
{
	/// <summary>
	/// アイテム情報 (リザルトで別名 ItemData として参照される)
	/// </summary>
	public class ItemData
	{
		public long id;		// アイテムID
		public int count;	// 個数

		public ItemData()
		{
		}

		public ItemData(long id, int count)
		{
			this.id = id;
			this.count = count;
		}
	}
}
