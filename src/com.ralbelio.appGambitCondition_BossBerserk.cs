//! ボスの狂暴化状態か？
public class appGambitCondition_BossBerserk : appGambitCondition
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// The boss comes from GetBoss: either the element's own boss or the last qualifying
			// boss in its area. With no boss the result is false.
			appCharaBoss boss = GetBoss();
			if( boss != null )
			{
				// The condition is true only while the boss's condition set contains BERSERK.
				if( boss.condition.HasType( appCondition.Type.BERSERK ) == true )
				{
					return true;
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
		return "ボスが狂暴化状態";
	}
	//-----------------------------------------------------------
}
