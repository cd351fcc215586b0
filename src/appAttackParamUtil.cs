public static class appAttackParamUtil
{
    /*
     *  @brief 属性付きのエフェクト種別に変換
     *  @param [in] self インスタンス
     *  @param [in] attr 属性
     */
    public static appAttackParam.EffectType GetHitEffectAttr(this appAttackParam.EffectType self, appCommonParam.AttrType attr)
    {
        // Offsets from the base by the attribute's value. MAGIC_DEF (9) with an attribute of value
        // 1 gives MAGIC_FIRE (10). The sum is not range-checked.
        return (appAttackParam.EffectType)((int)self + (int)attr);
    }
    /*
     *  @brief エフェクト種別が属性なしの状態か判定
     *  @param [in] self インスタンス
     */
    public static bool IsHitEffectDefType(this appAttackParam.EffectType self)
    {
        return self == appAttackParam.EffectType.MAGIC_DEF;
    }
    /*
     *  @brief 属性付きのSE種別に変換
     *  @param [in] self インスタンス
     *  @param [in] attr 属性
     */
    public static appAttackParam.SeType GetDmgSetAttr(this appAttackParam.SeType self, appCommonParam.AttrType attr)
    {
        // Same offset rule: from HIT_MGS_DEF (39), an attribute of value 1 gives HIT_MGS_FIRE
        // (40).
        return (appAttackParam.SeType)((int)self + (int)attr);
    }
    /*
     *  @brief SE種別が属性なしの状態か判定
     *  @param [in] self インスタンス
     */
    public static bool IsDmgSeDefType(this appAttackParam.SeType self)
    {
        return self == appAttackParam.SeType.HIT_MGS_DEF;
    }
}
