/*
 * Works only when the owner is an appCharaBoss; for any other owner the cast gives null and
 * Execute returns. By type, it calls SetDizzyValue0, AddDizzyValueHalf or SetDizzyValueFull on the
 * boss's bossElem.
 */
using UnityEngine;

public class appGambitCommand_Dizzy : appGambitCommand
{
	public override void Copy( appGambitCommand cmd )
	{
		base.Copy( cmd );
	}

	public override void Execute( appObjectElement element )
	{
		appCharaBoss	boss = element.GetOwner() as appCharaBoss;
		if( !boss )		return;

		switch( m_Type )
		{
			case appGambitCommand.Type.DIZZY_0:
				boss.bossElem.SetDizzyValue0();
				break;

			case appGambitCommand.Type.DIZZY_HALF:
				boss.bossElem.AddDizzyValueHalf();
				break;

			case appGambitCommand.Type.DIZZY_FULL:
				boss.bossElem.SetDizzyValueFull();
				break;
		}
	}
};
