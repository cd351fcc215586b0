/*
 * Spawns child projectiles from a parent appProjectile according to one generator data entry. The
 * constructor copies the shot count, delay, fire type and an offset table from the data. Start
 * arms the generator, and the parent then calls Update with its elapsed seconds; Update decides
 * how many times to call Fire on that call. Fire works out a spawn point and destination, picks a
 * projectile id, creates the projectile through appProjectileManager and advances m_FiredNum. When
 * m_FiredNum reaches m_FireMax, Update sets the end flag, and the next Update call sets the delete
 * flag, so isDelete turns true one call after isEnd.
 */
using System;
using UnityEngine;

public class GeneratorController
{
    /// <summary>
    /// 再生中？
    /// </summary>
    private bool m_IsStart;
    /// <summary>
    /// 終了？
    /// </summary>
    private bool m_IsEnd;
    /// <summary>
    /// 削除？
    /// </summary>
    private bool m_IsDelete;
    /// <summary>
    /// 経過秒
    /// </summary>
    private float m_Elapse;
    /// <summary>
    /// 撃ち出した本数
    /// </summary>
    private int m_FiredNum;
    /// <summary>
    /// 生成位置のオフセット座標台
    /// </summary>
    private Vector3[] m_OffsetTbl;
    /// <summary>
    /// 発生器のデータ
    /// </summary>
    private appProjectileParam.Data.GeneratorParam m_Data;
    /// <summary>
    /// 撃ち出し間隔
    /// </summary>
    private float m_Delay;
    /// <summary>
    /// 最大撃ち出し数
    /// </summary>
    private int m_FireMax;
    /// <summary>
    /// 撃ち出し形状
    /// </summary>
    private appProjectileParam.Data.GeneratorParam.FireType m_FireType;
    /// <summary>
    /// 親プロジェクタイル
    /// </summary>
    private appProjectile m_Parent;
    /// <summary>
    /// データテーブルのIndex
    /// </summary>
    private int m_DataIdx = -1;

    /// <summary>
    /// If data is null or disabled, the constructor returns early and every field keeps its
    /// default: m_Data is null, m_DataIdx is -1 and m_Parent is null. Once started, Update then
    /// stops at the data check, so the generator never fires and never ends.
    /// </summary>
    public GeneratorController(int idx, appProjectileParam.Data.GeneratorParam data, appProjectile parent)
    {
        if(data == null || !data.IsEnable())
        {
            return;
        }
        m_Data = data;
        m_DataIdx = idx;
        m_FireMax = m_Data.fireNum;
        m_Delay = m_Data.fireDelay;
        m_Parent = parent;
        // The offset table is built once from the parent's facing at construction time. A later
        // change of facing does not rebuild it.
        m_OffsetTbl = m_Data.CreateOffsetTable(m_Parent.isLeftDirc);
        m_FireType = m_Data.fireType;
        m_IsDelete = false;
        Reset();
    }

    /// <summary>
    /// 再生中？
    /// </summary>
    public bool isStart
    {
        get { return m_IsStart; }
    }
    /// <summary>
    /// 終了しているかどうか
    /// </summary>
    public bool isEnd
    {
        get { return m_IsEnd; }
    }
    /// <summary>
    /// 削除？
    /// </summary>
    public bool isDelete
    {
        get { return m_IsDelete; }
    }
    /// <summary>
    /// 生成したプロジェクタイル数
    /// </summary>
    public int firedNum
    {
        get { return m_FiredNum; }
    }
    /// <summary>
    /// アクションデータの情報で、このクラスを始めとした
    /// プロジェクタイルリスナの削除フェイズに使う
    /// </summary>
    public int dataIdx
    {
        get { return m_DataIdx; }
    }
    /// <summary>
    /// 生成するプロジェクタイルの idオフセット
    /// </summary>
    public int ProjectileIDOffset { get; set; }

    /// <summary>
    /// 再生前の状態に戻す
    /// </summary>
    public void Reset()
    {
        m_IsStart = false;
        m_IsEnd = false;
        m_Elapse = 0f;
        m_FiredNum = 0;
        ProjectileIDOffset = 0;
    }

    /// <summary>
    /// 撃ち出しの開始
    /// </summary>
    /// <param name="isImmediate">即時かどうか</param>
    public void Start(bool isImmediate)
    {
        m_IsStart = true;
        m_IsDelete = m_IsEnd = false;
        m_Elapse = 0f;
        if (isImmediate)
        {
            m_Elapse = m_Delay;
        }
    }

    /// <summary>
    /// 更新
    /// </summary>
    /// <param name="elapse">プロジェクタイルの経過秒</param>
    public void Update(float elapse)
    {
        // The order of these checks gives the one-call lag: a generator that ended on the previous
        // call is marked for deletion here and does nothing else.
        if (m_IsDelete) { return; }    // 破棄指示が出ています終了
        if (m_IsEnd)
        {
            m_IsDelete = true;
            return;
        }
        if (!m_IsStart || m_IsEnd) { return; }  // 停止中か終了している場合は、帰る
        if (m_Data == null || !m_Data.IsEnable()) { return; }   // データがない場合は帰る

        // 真ん丸タイプの場合、サイクルタイムの調整を行う
        if (m_FireType == appProjectileParam.Data.GeneratorParam.FireType.ARROUND_X)
        {
            m_Elapse += elapse;
            if (m_Elapse >= m_Delay)
            {
                if (m_FiredNum > 0)
                {
                    Fire();
                    // 周回する場合は、次弾も同時発射
                    if (m_FiredNum < m_FireMax)
                    {
                        Fire();
                    }
                }
                else
                {
                    // 初回発射の時は常に、一発撃ち込む
                    Fire();
                }
                m_Elapse = 0f;
            }
        }
        else
        {
            // 即時発射をデータで設定したい場合を考えて
            if (m_Delay <= 0f)
            {
                // A delay of zero or less fires the whole volley inside one Update call.
                for (int i = 0; i < m_FireMax; i++)
                {
                    Fire();
                }
            }
            else
            {
                // サイクルタイムを考慮して、発射する
                m_Elapse += elapse;
                // Only one shot per call, with overshoot discarded. With a 0.1 s delay and 0.15 s
                // steps, it fires once per step, not 1.5 times.
                if (m_Elapse >= m_Delay)
                {
                    Fire();
                    m_Elapse = 0f;
                }
            }
        }

        // Fire can also jump m_FiredNum to the cap, as the hit-record modes do when no element is
        // recorded. That case ends the generator here as well.
        if (m_FiredNum >= m_FireMax)
        {
            m_IsStart = false;
            m_IsEnd = true;
        }
    }

    protected virtual void Fire()
    {
        // No parent means no shot, and the count is not advanced.
        if (m_Parent == null) { return; }

        // The unmodified parent position is kept for the CROSS direction, which uses it after vpos
        // may have been moved by the offset table or a bone.
        Vector3 baseParentPos = m_Parent.GetPos();
        Vector3 vpos = baseParentPos;
        Vector3 vdst = Vector3.zero;
        appObjectElement attackTarget = null;
        bool attackTargetSync = false;

        // 射出位置・射出目標の決定のベース
        switch (m_FireType)
        {
            // The spawn stays at the parent position. vdst is still zero here and is set by the
            // direction step below.
            case appProjectileParam.Data.GeneratorParam.FireType.ENEMY_POS:
                // 親のフィールド座標から、方向データ(x, vars)に合わせて射出操作行うモード
                break;
            case appProjectileParam.Data.GeneratorParam.FireType.TARGET_ENEMY:
                // 親のターゲット座標から、方向データ(x, vars)に合わせて射出操作行うモード
                vdst = m_Parent.targetPos;
                // Random.Range with floats includes both ends. For example, with var1 -2 and var2
                // 2, a roll of 1.2 moves the destination 1.2 along x and lowers the spawn point by
                // 0.3. This mode skips the direction step, so vdst stays as computed here.
                float adjDash = UnityEngine.Random.Range(m_Data.var1, m_Data.var2);

                vdst.x += adjDash;
                vpos.y -= (adjDash * 0.25f);
                break;
            case appProjectileParam.Data.GeneratorParam.FireType.HIT_RECORD:
                // If no hit element is recorded, the count is forced to the cap, which ends the
                // generator. A dead element uses up one shot without spawning anything.
                appObjectElement elem = m_Parent.GetHitRecordElement();
                // 親がヒットした相手のIndex (対象の生存チェックをするため)
                if (elem == null)
                {
                    m_FiredNum = m_FireMax;
                    return;
                }
                if (!elem.isAlive)
                {
                    // 記録してあるエレメントが止まっている場合は、崩す
                    m_FiredNum++;
                    return;
                }
                Vector3 epos = appProjectile.GetElementTruePos(elem);
                vdst = epos;
                vpos = epos;   // 発生はエレメントからになる
                attackTarget = elem; // 持たせておく
                break;
            // Same as HIT_RECORD, except the flag handed to the new projectile is set so that it
            // follows the target.
            case appProjectileParam.Data.GeneratorParam.FireType.HIT_RECORD_SYNC:
                appObjectElement syncElem = m_Parent.GetHitRecordElement();
                // 親がヒットした相手のIndex (対象の生存チェックをするため)
                if (syncElem == null)
                {
                    m_FiredNum = m_FireMax;
                    return;
                }
                if (!syncElem.isAlive)
                {
                    // 記録してあるエレメントが止まっている場合は、崩す
                    m_FiredNum++;
                    return;
                }
                Vector3 sepos = appProjectile.GetElementTruePos(syncElem);
                vdst = sepos;
                vpos = sepos;   // 発生はエレメントからになる
                attackTarget = syncElem; // 持たせておく
                attackTargetSync = true;
                break;
            default: break;
        }
        // オフセット座標補正
        if (m_OffsetTbl != null)
        {
            // Offsets are indexed by shot order, so the table needs an entry for every shot. The
            // offset is added after the base point, including spawns placed on a hit element.
            vpos += m_OffsetTbl[m_FiredNum];
        }

        appObjectElement ownerElem = m_Parent.ownerElem;
        // ボーンターゲット指定
        if (ownerElem != null && !string.IsNullOrEmpty(m_Data.dstValue3))
        {
            // The bone name is dstValue3 followed by the shot index as two digits. With dstValue3
            // "bone_", the third shot looks for "bone_02". A bone that is found replaces the
            // position completely, so the offset is discarded.
            GameObject BoneObj = GameObjectUtil.FindChildAll(ownerElem.gameObject, m_Data.dstValue3 + m_FiredNum.ToString("00"));
            if (BoneObj != null)
            {
                vpos = BoneObj.transform.position;
            }
        }

        bool isFlipDirc = false;
        // TARGET_ENEMY keeps its own destination. Every other type derives one from the direction
        // data.
        if (m_FireType != appProjectileParam.Data.GeneratorParam.FireType.TARGET_ENEMY)
        { // TARGET_ENEMY（直下反映の処理）の場合は無視する
            // 基点になる位置、向きなどの方向ベクトル
            Vector3 vdir = Vector3.zero;
            // 向きの方向ベクトルを生成する
            switch (m_Data.dstDir)
            {
                case appProjectileParam.Data.GeneratorParam.DstDirection.UP:
                    vdir = Vector3.up;
                    break;
                case appProjectileParam.Data.GeneratorParam.DstDirection.DOWN:
                    vdir = -Vector3.up;
                    break;
                case appProjectileParam.Data.GeneratorParam.DstDirection.RIGHT:
                    vdir = Vector3.right;
                    break;
                case appProjectileParam.Data.GeneratorParam.DstDirection.LEFT:
                    vdir = -Vector3.right;
                    break;
                case appProjectileParam.Data.GeneratorParam.DstDirection.RIGHT_UP:
                    vdir = Vector3.right + Vector3.up;
                    break;
                case appProjectileParam.Data.GeneratorParam.DstDirection.LEFT_UP:
                    vdir = -Vector3.right + Vector3.up;
                    break;
                case appProjectileParam.Data.GeneratorParam.DstDirection.RIGHT_DOWN:
                    vdir = Vector3.right + (-Vector3.up);
                    break;
                case appProjectileParam.Data.GeneratorParam.DstDirection.LEFT_DOWN:
                    vdir = -Vector3.right + (-Vector3.up);
                    break;
                case appProjectileParam.Data.GeneratorParam.DstDirection.CROSS:
                    // 敵のフィールド座標HitPointから、一定の X dashで、射出位置から同じ高さで射出
                    vdir = Vector3.right * m_Data.dstValue1;
                    // The y term brings the destination back to the parent's height. With
                    // dstValue1 3, parent y 1 and spawn y 2.5, vdir is (3, -1.5) and vdst.y is 1.
                    vdir.y = baseParentPos.y - vpos.y;
                    break;
                case appProjectileParam.Data.GeneratorParam.DstDirection.SPREAD:
                    // The integer Random.Range excludes its upper bound, so rnd runs from 0 to
                    // 0.99. The angle therefore covers -dstValue1 up to 0.98 × dstValue1. The
                    // result is a unit vector.
                    float rnd = Mathf.Clamp01(UnityEngine.Random.Range(0, 100) * 0.01f);
                    float rad = Mathf.Lerp(-m_Data.dstValue1, m_Data.dstValue1, rnd) * Mathf.Deg2Rad;
                    vdir.x = Mathf.Cos(rad);
                    vdir.y = Mathf.Sin(rad);
                    break;
                case appProjectileParam.Data.GeneratorParam.DstDirection.SPREAD_CIRCLE:
                    // 生成した発生器の経過時間から、円状に拡散させる
                    float t = ((float)m_FiredNum / (float)m_FireMax);
                    // var1 を始点, var2を終点として、lerp leftから撃ち出す
                    float angleRad = Mathf.Lerp(m_Data.dstValue1, m_Data.dstValue2, t) * Mathf.Deg2Rad;
                    // t is below 1 for every shot, so the end angle is never reached. With 4 shots
                    // from 0 to 180 degrees, the angles are 0, 45, 90 and 135.
                    vdir.x = Mathf.Cos(angleRad);
                    vdir.y = Mathf.Sin(angleRad);
                    break;
                case appProjectileParam.Data.GeneratorParam.DstDirection.FOLLOW_PARENT:
                    // 親プロジェクタイルの向きに従う
                    vdir = m_Parent.direction;
                    break;
                case appProjectileParam.Data.GeneratorParam.DstDirection.FROM_PARENT:
                    // 親プロジェクタイルからの向きを基準に取る
                    vdir = (vpos - m_Parent.GetPos()).normalized;
                    isFlipDirc = true;
                    break;
            }

            // 左向きの場合は方向を反転させる(最終的な移動向きになる)
            if (m_Parent.isLeftDirc && !isFlipDirc)
            {
                // Mirrors x for a left-facing parent, so the direction tables are written for a
                // right-facing parent.
                vdir.x *= -1f;
            }

            // dstDir == 0 になる場合本来の場合の処理を維持する
            if (m_Data.dstDir == 0)
            {
                // 親から見た向きによって射出向きが決まる場所
                // X軸には向きのデータは無し。固定で、行間X,行間Yの間隔で開けておく
                Vector3 ptTgt = m_Parent.targetPos;
                // The parent's target is used only when it lies ahead of the spawn point in the
                // facing direction. Otherwise VARIANCE still aims at it, and other types aim along
                // vdir.
                if ((m_Parent.isLeftDirc && ptTgt.x < vpos.x)
                    || (m_Parent.isRightDirc && ptTgt.x > vpos.x))
                {
                    vdst = ptTgt;
                }
                else
                {
                    // ここで生成されるプロジェクタイルは、こちらの処理を選択させたい時に
                    // 発生器のデータの射出方向で、ゼロ(左右向き基準でターゲット)を指定させた、出現場所までの操作
                    if (m_FireType == appProjectileParam.Data.GeneratorParam.FireType.VARIANCE)
                    {
                        // この発生の発生位置は VARIANCE ( 親の座標から生成する。 dash opt1からの間隔でランダム)
                        vdst = ptTgt;
                    }
                    else
                    {
                        vdst = vpos + vdir;
                    }
                }
            }
            else
            {
                // 方向データを設定して、射出向きを方向データと(位置から)合わせる場所
                vdst = vpos + vdir;
            }
        }

        // 発生器のデータのプロジェクタイルデータファイルの ProjectileId を決める
        long usePjId = m_Data.projectileId;

        // ３つの生成乱数ID(マジック st x ed)を指定して、st - edの値は、stからポインタ加算し、次生成時にランダムで加算しない生成物を選択させる
        if (m_Data.projectileIdNum > 0)
        {
            // The integer range excludes its upper bound. For example, id 1000 with
            // projectileIdNum 3 picks 1000, 1001 or 1002.
            usePjId += UnityEngine.Random.Range(0, m_Data.projectileIdNum);
        }
        // 生成、親のプロジェクタイルオフセット考慮
        if (ProjectileIDOffset > 0)
        {
            usePjId += ProjectileIDOffset;
        }

        appProjectile newPrj = null;

        // 親のオーナーが持てない場合は、オーナー生存インスタンスを持たないプロジェクタイルを使って
        // アプリケーション的には死亡状態だが、イベントは発行できるので、マネージャに登録する等で、
        // 登場させるパターンになる
        if (ownerElem == null)
        {
            // With no owner element, creation uses the parent's ownerCondElem instead of an owner.
            newPrj = appProjectileManager.instance.CreateProjectileNoOwner(m_Parent.objectLayer, m_Parent.ownerCondElem, vpos, vdst, usePjId);
        }
        else
        {
            // ターゲット属性によって生成するプロジェクタイルの識別が異なるので
            // オーナー考慮の指定をして、生成を行わせる
            if (m_Parent.hitTargetSide == appProjectile.HitTargetSide.Default)
            {
                // 親プロジェクタイルと同じ攻撃の属性を持つ (自身が撃った物と誤認させない)
                newPrj = appProjectileManager.instance.CreateProjectile(m_Parent.objectLayer, ownerElem.GetOwner(), vpos, vdst, usePjId);
            }
            else if (m_Parent.hitTargetSide == appProjectile.HitTargetSide.Ally)
            {
                // 親プロジェクタイルの属性に関係なく、プレイヤーMOB側に属する
                newPrj = appProjectileManager.instance.CreateProjectileTargetAlly(m_Parent.objectLayer, ownerElem, vpos, vdst, usePjId);
            }
            else if (m_Parent.hitTargetSide == appProjectile.HitTargetSide.Enemy)
            {
                // 親プロジェクタイルの属性に関係なく、エネミー側に属する
                newPrj = appProjectileManager.instance.CreateProjectileTargetEnemy(m_Parent.objectLayer, ownerElem, vpos, vdst, usePjId);
            }
        }

        if (newPrj != null)
        {
            // The child copies state from the parent and is given the data's damage rate.
            newPrj.CopyForGenerate(m_Parent, m_Data.damageRate);
            // 特定のプロジェクタイル以外は firedNumをインデックスにする
            if(m_Parent.OwnIdentifier() != 38100200)
            {
                newPrj.SetGeneratedIndex(m_FiredNum);
            }
            newPrj.AttackTarget = attackTarget;
            newPrj.AttackTargetSync = attackTargetSync;

            // 親の位置に 生成物を追従させる
            if (m_Data.heritateParentAttach)
            {
                Transform parentAtt = m_Parent.srcTrans;
                
                if (parentAtt != null)
                {
                    // The offset is the spawn point measured against the parent's source transform
                    // at this moment, so the child keeps that relative position while following
                    // it.
                    newPrj.SetTransform(m_Parent.srcTrans, vpos - parentAtt.position);
                }
            }
        }

        // The count advances even when creation returned null, so a failed spawn still uses up a
        // shot.
        m_FiredNum++;
    }
}
