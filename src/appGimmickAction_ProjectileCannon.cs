/*
 * Cannon form of the projectile action. It shows a spark effect on the child object "cannon_eff01"
 * from OnBegin until the first animation event, the end of the action, or release.
 */
using UnityEngine;
using Star;

public class appGimmickAction_ProjectileCannon : appGimmickAction_Projectile {

   private sysEffect m_FuseEffect;
   
    public appGimmickAction_ProjectileCannon(appGimmick owner) :
        base(owner) {

    }

    public override bool Initialize(sysActionController controller)
    {
        if (!base.Initialize(controller)) {
            return false;
        }

        return true;
    }

    public override void Release()
    {
        base.Release();
        if(m_FuseEffect != null)
        {
            m_FuseEffect.Stop(true);
            m_FuseEffect = null;
        }
    }

    /// <summary>
    /// Any animation event stops the spark, whatever its type; the null check makes later calls do
    /// nothing.
    /// </summary>
    public override void OnAnimation(sysAnimationEvent.Action action) {
        if (m_FuseEffect != null) {
            m_FuseEffect.Stop(true);
            m_FuseEffect = null;
        }
    }

    public override void OnBegin()
    {
        base.OnBegin();

        // The spark is attached to the found child's transform, so it follows the cannon.
        GameObject fuse = GameObjectUtil.FindChildAll(m_Owner.gameObject, "cannon_eff01");
        m_FuseEffect = appEffectFactory.Create("Eff_cannonspark01", fuse.transform, true, true);
    }

    public override void OnEnd()
    {
        base.OnEnd();

        if (m_FuseEffect != null) {
            m_FuseEffect.Stop(true);
            m_FuseEffect = null;
        }
    }
}
