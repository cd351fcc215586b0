/// <summary>
/// ボス用行動：状態攻撃ダメージ反応（ゴーレム用）.
/// </summary>
public class appBossActionGolem_ConditionDamage : appBossAction_ConditionDamage
{
    public appBossActionGolem_ConditionDamage(appChara owner)
        : base(owner)
    {}

    /// <summary>
    /// After the base dizzy start, a golem that is still alive is switched to weak point 0.
    /// _Dizzy_End reverses this with ResetWeakPoint, and the same life check in both keeps the pair
    /// matched.
    /// </summary>
    protected override void _Dizzy_Begin()
    {
        base._Dizzy_Begin();
        // ゴーレムが気絶専用のHIP攻撃を受けても生きてるなら弱点箇所を弱点値に合わせる
        if (m_Owner.GetLife() > 0f)
        {
            appCharaBossGolem golem = m_Owner as appCharaBossGolem;
            if (golem)
            {
                golem.ChangeWeakPoint(0);
            }
        }
    }

    /// <summary>
    /// Restores the weak point only for a golem that is still alive, undoing the change made in
    /// _Dizzy_Begin.
    /// </summary>
    protected override void _Dizzy_End()
    {
        base._Dizzy_End();
        // ゴーレムが気絶専用のHIP攻撃を受けても生きてるなら元の弱点箇所に戻す
        if (m_Owner.GetLife() > 0f)
        {
            appCharaBossGolem golem = m_Owner as appCharaBossGolem;
            if (golem)
            {
                golem.ResetWeakPoint();
            }
        }
    }
}
