/*
 * Charge attack that, when it ends, marks a necromancer boss as being after its revive; other
 * bosses get only the plain charge attack behaviour.
 */
using UnityEngine;


// CallUndead
public class appBossAction_CallUndead : appBossAction_ChargeAttack
{

	//----------------------------------------------------------------
	// コンストラクタ.
	//----------------------------------------------------------------
	public appBossAction_CallUndead(appChara owner)
		: base(owner)
	{
	}

	//----------------------------------------------------------------
	// 破棄.
	//----------------------------------------------------------------
	public override void Release()
	{
		base.Release();
	}



	// 開始.
	public override void OnBegin()
	{
		base.OnBegin();

	}

	public override void OnEnd()
	{
		base.OnEnd();

		appCharaBossNecromancer necro = boss as appCharaBossNecromancer;
		// Unity object truthiness: this is false when the cast fails or the object has been
		// destroyed.
		if(necro)
		{
			necro.IsAfterRevive = true;
		}
	}
}

// EOF
