//! ボスの狂暴値が最大状態か？
public class appGambitCondition_BossBerserkMax : appGambitCondition
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// The boss is found the same way as for the berserk-state check. It is false if there
			// is no boss or the boss has no bossElem.
			appCharaBoss boss = GetBoss();
			if( boss != null )
			{
				appBossElement bossElem = boss.bossElem;
				if( bossElem != null )
				{
					if( bossElem.IsBerserkMax() == true )
					{
						return true;
					}
				}
			}
			
			return false;
		}
	}
	//-----------------------------------------------------------
	
	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		return "ボスの狂暴値がMAX";
	}
	//-----------------------------------------------------------
}
