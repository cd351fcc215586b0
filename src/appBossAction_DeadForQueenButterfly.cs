/*
 * Extends the Harpy death action for the queen butterfly. At start it pins a queen butterfly owner
 * in place. After each base update it hides an escaping owner once an entry-or-later animation has
 * finished.
 */
using UnityEngine;

/**
 * 女王蝶死亡行動
 */
public class appBossAction_DeadForQueenButterfly : appBossAction_Dead_Harpy
{
	public appBossAction_DeadForQueenButterfly( appChara owner ) : base( owner ) {
		
	}

	public override void Update ()
	{
		base.Update ();

		//テレポ中の場合は登場アニメ終了で非表示にする
		if(
			m_IsEscape &&
			m_Phase >= PROC_ID.START_ENTRY_ANM &&
			m_Owner.IsAnimEnd()
		){
			m_Owner.SetDisp(false);
		}
	}



	public override void OnBegin ()
	{
		//女王蝶だった場合は固定
		appCharaBossQueenButterfly fly = m_Owner as appCharaBossQueenButterfly;

		if(fly != null)
		{
			fly.FlagStatic = true;
		}

		base.OnBegin ();
	}
}
