/*
 * Helper types nested in appProjectile. ModelInfo places a model, either taken from the manager's
 * cache or passed in, and may swap it for an attribute variant; each frame it can spin a child
 * transform and grow the scale. EffectData wraps a sysEffect and keeps the effect's starting
 * rotation, so tweened rotations are added on top of it; it also offers several ways to release
 * the effect. Tweener turns elapsed time into a curve value, measuring time in fractions of the
 * duration and waiting out a start delay first. TweenFloat maps that value onto its from-to range.
 * The HitTargetSide enum chooses which creation call GeneratorController uses for a spawned
 * projectile.
 */
using System;
using UnityEngine;

public partial class appProjectile : sysMonoBehaviour
{
    /// <summary>
    /// モデル生成・破棄
    /// </summary>
    public partial class ModelInfo
    {
        public ModelInfo(int id, 
            appProjectileParam.Data.ResourceParam param,
            Transform parent,
            appCommonParam.AttrType attr,
            GameObject ownerModel = null)
        {
            // An attribute value from 1 to 5 selects attrModel[value - 1]. For example, attribute
            // 3 reads attrModel[2] and replaces the base name only if that entry is non-empty.
            // Attribute 0, or 6 and above, keeps param.resName.
            m_Id = id;
            // 属性に合わせたモデルの変更
            string resName = param.resName;
            if(param.attrModel != null && param.attrModel.Length > 0)
            {
                if(0 < (int)attr && (int)attr < 6)
                {
                    string attrResName = param.attrModel[(int)attr - 1];
                    if(!string.IsNullOrEmpty(attrResName))
                    {
                        resName = attrResName;
                    }
                }
            }
            // The chosen name is the cache key; it is used only when no ownerModel is supplied.
            m_CacheKey = resName;
            if (ownerModel == null)
            {
                _SetupImpl(appProjectileManager.instance.GetCacheAlloc(m_CacheKey), parent, param.isHaveAnm);
            }
            else
            {
                _SetupImpl(ownerModel, parent, param.isHaveAnm);
            }
            // Must come after _SetupImpl, because the rotate child is looked up under m_Gobj.
            SetModelRotate(param.rotateTarget, param.rotateSpeed, param.baseSpeed);

            // サイズをセット
            m_ScaleEnd = param.scale;
            m_Time = 0f;
            m_ScaleTime = param.scaleTime;
            // With a grow time, the scale starts at zero. Otherwise it is the configured scale
            // when its x is positive, and one in every other case.
            if (m_ScaleTime > 0f)
            {
                m_Scale = new Vector3(0f, 0f, 0f);
            }
            else if(m_ScaleEnd.x > 0f)
            {
                m_Scale = m_ScaleEnd;
            }
            else
            {
                m_Scale = Vector3.one;
            }
            m_Transform.localScale = new Vector3(m_Scale.x, m_Scale.y, m_Scale.z);
            // While growing with a rotate target, the root stays at one and the rotate target
            // carries the scale, which matches how Update applies the scale.
            if (m_ScaleTime > 0f && m_RotTarget != null)
            {
                m_Transform.localScale = Vector3.one;
                m_RotTarget.localScale = m_Scale;
            }
        }

        private bool isModelSetInGame
        {
            // An id of -1 decides that Release destroys the object. Any other id returns it to the
            // manager's cache.
            get { return m_Id == -1; }
        }
        public bool IsContainAct()
        {
            return m_Anm != null || m_RotTarget != null;
        }
        public bool IsScale()
        {
            return m_ScaleTime > 0f;
        }

        void _SetupImpl(GameObject obj, Transform parent, bool isSetupAnm)
        {
            m_Gobj = obj;
            m_Transform = m_Gobj.transform;
            m_Transform.parent = parent;
            m_Transform.localPosition = Vector3.zero;
            m_Transform.localRotation = Quaternion.identity;
            if (isSetupAnm)
            {
                // Automatic play is turned off and the animation is stopped, so it stays still
                // until it is played explicitly.
                Animation anim = m_Gobj.GetComponentInChildren<Animation>();
                if (anim != null)
                {
                    anim.playAutomatically = false;
                    m_Anm = new sysAnimation(anim);

                    // アニメ再生してない時は基本的には消しておく
                    m_Anm.Stop();
                }
            }
        }

        /// <summary>
        /// Clears the rotate target and animation first. The object is then either destroyed or
        /// handed back to the cache, depending on the id.
        /// </summary>
        public void Release()
        {
            m_RotTarget = null;
            m_Anm = null;
            if (m_Gobj != null)
            {
                if (isModelSetInGame)
                {
                    // GameObject
                    GameObject.Destroy(m_Gobj);
                    m_Gobj = null;
                    m_Transform = null;
                }
                else
                {
                    // Cache
                    appProjectileManager.instance.ReleaseCache(m_Gobj);
                    m_Gobj = null;
                    m_Transform = null;
                }
            }
        }

        public void SetModelRotate(string rotateTarget, float rotateSpeed, float baseSpeed)
        {
            // An empty name, or a child that is not found, leaves the previous rotation settings
            // unchanged.
            if (string.IsNullOrEmpty(rotateTarget)) return;
            GameObject ch = GameObjectUtil.FindChildAll(m_Gobj, rotateTarget);
            if (ch != null)
            {
                m_RotTarget = ch.transform;
                m_RotSpd = rotateSpeed;
                m_BaseSpd = baseSpeed;
            }
        }

        public void SetRotateSpeed(float rotSpd, float baseSpd)
        {
            // Has no effect when there is no rotate target.
            if(m_RotTarget != null)
            {
                m_RotSpd = rotSpd;
                m_BaseSpd = baseSpd;
            }
        }

        public void Update(bool isLeft, float velocity, float elapseRate, float deltaTime)
        {
            if(m_RotTarget != null)
            {
                // Facing left spins in the positive direction. Speed is scaled by |velocity /
                // baseSpd|, or by 1 when baseSpd is zero or less. For example, rotSpd 360, baseSpd
                // 5, velocity 10 and 0.02 s at rate 1, facing right, changes the angle by -14.4
                // degrees.
                float sign = isLeft ? 1f : -1f;
                float mag = m_BaseSpd <= 0f ? 1f : Mathf.Abs(velocity / m_BaseSpd);
                m_NowAngle += sign * m_RotSpd * mag * (deltaTime * elapseRate);
                // XY軸を修正する
                Vector3 rot = m_RotTarget.rotation.eulerAngles;
                // The accumulated angle drives Z, X is forced to zero and the current Y is kept.
                m_RotTarget.rotation = Quaternion.Euler(0f, rot.y, m_NowAngle);
            }

            if(m_ScaleTime > 0f)
            {
                m_Time += deltaTime * elapseRate;
                // Growth is linear. With a 0.5 s grow time, 0.25 s gives half the final scale. On
                // reaching 1, the grow time is set to zero, which stops the growth and makes
                // IsScale return false.
                float clampTime = m_Time / m_ScaleTime;
                if (clampTime >= 1f)
                {
                    clampTime = 1f;
                    m_ScaleTime = 0f; // end
                }
                m_Scale = new Vector3(m_ScaleEnd.x * clampTime, m_ScaleEnd.y * clampTime, m_ScaleEnd.z * clampTime);
                if(m_RotTarget)
                {
                    m_RotTarget.localScale = m_Scale;
                }
                else
                {
                    m_Transform.localScale = m_Scale;
                }
            }
            
            if(m_Anm != null)
            {
                m_Anm.Update();
            }
        }
    } // ModelInfo end

    private class EffectData
    {
        private sysEffect m_Effect; // インゲームクラス
        // 初期控えておいた回転値(もともとのエフェクトデータを考慮)
        Vector3 m_StartRot = Vector3.zero;

        public EffectData(sysEffect eff)
        {
            if (eff != null)
            {
                m_Effect = eff;
                m_StartRot = eff.GetRot();
            }
        }

        /// <summary>
        /// 保持エフェクトへのアクセス
        /// </summary>
        public sysEffect effect
        {
            get { return m_Effect; }
        }

        /// <summary>
        /// 有効無効フラグの設定
        /// </summary>
        public bool activate
        {
            set
            {
                if (effect != null)
                {
                    effect.gameObject.SetActive(value);
                }
            }
        }

        /// <summary>
        /// 破棄
        /// </summary>
        public void Release()
        {
            Release(false);
        }

        /// <summary>
        /// 破棄
        /// </summary>
        /// <param name="effRemoveFlag">消滅フラグを外すかどうかのフラグ</param>
        public void Release(bool effRemoveFlag)
        {
            Release(effRemoveFlag, false);
        }

        public void Release(bool effRemoveFlag, bool checkLoop)
        {
            if (m_Effect != null)
            {
                // With checkLoop, a non-looping effect is only let go and is not stopped, so it
                // plays to its end. In every branch the reference is cleared, so later calls do
                // nothing.
                if(checkLoop && !m_Effect.IsLoop())
                {
                    m_Effect = null;
                    return;
                }
                m_Effect.Stop(effRemoveFlag);
                m_Effect = null;
            }
        }

        public void DrawDisableStop(bool checkLoop)
        {
            if (m_Effect != null)
            {
                if (checkLoop && !m_Effect.IsLoop())
                {
                    m_Effect = null;
                    return;
                }
                // Drawing is disabled before the stop call.
                m_Effect.DrawDisable();
                m_Effect.Stop();
                m_Effect = null;
            }
        }

        public void UpdateDisp()
        {
            if (m_Effect != null)
            {
                // Runs the effect's own update before its draw update.
                m_Effect.UpdateImpl();
                m_Effect.UpdateDraw();
            }
        }

        /// <summary>
        /// 回転、拡縮をセットする
        /// </summary>
        /// <param name="twnScl">拡縮</param>
        /// <param name="twnRot">回転</param>
        /// <param name="twnColor">カラー</param>
        public void ApplyTween(Vector3 twnScl, Vector3 twnRot, Color twnColor)
        {
            if (m_Effect != null)
            {
                m_Effect.SetScl(twnScl);
                m_Effect.SetShaderScl(true);
                // The rotation is the tween value plus the starting rotation, not an absolute
                // value.
                m_Effect.SetRot(twnRot + m_StartRot);
                m_Effect.SetColor(twnColor);
            }
        }

        /// <summary>
        /// 引数の相手にアタッチし、追従させる
        /// </summary>
        /// <param name="src">追従先</param>
        /// <param name="offset">ローカルオフセット座標</param>
        /// <param name="isSyncPos">座標追従フラグ</param>
        /// <param name="isSyncRot">回転追従フラグ</param>
        public void Attach(Transform src, Vector3 offset, bool isSyncPos, bool isSyncRot)
        {
            // Does nothing unless both the effect and the source transform exist.
            if (m_Effect != null && src != null)
            {
                m_Effect.Attach(src, isSyncPos, isSyncRot);
                m_Effect.SetOffset(offset);
            }
        }
    }

    /// <summary>
    /// 再生アルゴリズム
    /// </summary>
    private class Tweener
    {
        /// <summary>
        /// 時間の状態
        /// </summary>
        private enum TimeState : int
        {
            StartDelay,
            Normal,
        };

        TimeState m_TimeState;
        appProjectileParam.Data.ActionParamData.TweenPlayStyle m_Style;
        AnimationCurve m_Curve;
        float m_Duration;
        float m_StartDelay;
        bool m_IgnoreTimeScale;
        bool m_End;
        float m_Time;
        float m_TimeDirection;
        float m_Param;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Tweener()
        {
        }

        /// <summary>
        /// 各種データをセットする(破棄されないように)
        /// </summary>
        /// <param name="style">再生スタイル</param>
        /// <param name="curve">AnimationCurve</param>
        /// <param name="duration">全体の時間</param>
        /// <param name="startDelay">開始する時間</param>
        /// <param name="ignoreTimeScale">TimeScaleの影響を受けないかどうか</param>
        public void Initialize(appProjectileParam.Data.ActionParamData.TweenPlayStyle style,
            AnimationCurve curve,
            float duration,
            float startDelay,
            bool ignoreTimeScale)
        {
            m_Style = style;
            // The wrap mode is written onto the curve object passed in, so any other user of that
            // same curve sees it. Once holds the last key after time 1, while Loop and PingPong
            // repeat. Because evaluation uses normalized time, curve keys spanning 0 to 1 cover
            // exactly one duration.
            m_Curve = curve;
            m_Duration = duration;
            m_StartDelay = startDelay;
            m_IgnoreTimeScale = ignoreTimeScale;
            m_TimeDirection = 1f;
            m_Time = 0f;
            m_Param = m_Curve.Evaluate(m_Time);
            switch (m_Style)
            {
                case appProjectileParam.Data.ActionParamData.TweenPlayStyle.Once:
                    m_Curve.postWrapMode = WrapMode.Once;
                    break;
                case appProjectileParam.Data.ActionParamData.TweenPlayStyle.Loop:
                    m_Curve.postWrapMode = WrapMode.Loop;
                    break;
                case appProjectileParam.Data.ActionParamData.TweenPlayStyle.Pingpong:
                    m_Curve.postWrapMode = WrapMode.PingPong;
                    break;
                default: break;
            }
        }

        /// <summary>
        /// アニメーションカーブの時間を取得する
        /// </summary>
        /// <returns>アニメーションカーブの補間値</returns>
        public float GetAnimationTime()
        {
            // During the start delay, the curve is evaluated at time 0.
            if (m_TimeState == TimeState.StartDelay)
            {
                return 0f;
            }
            else if (m_TimeState == TimeState.Normal)
            {
                // ここは通常
                return m_Time;
            }
            return 0f; 
        }

        /// <summary>
        /// 通常時の更新処理
        /// </summary>
        public void UpdateTimeNormal()
        {
        }

        /// <summary>
        /// 時間を更新する
        /// </summary>
        /// <param name="deltaTime">経過秒</param>
        public void UpdateTime(float deltaTime)
        {
            // A duration of zero freezes time, so the value stays at the curve's value at 0.
            if(m_Duration == 0f)
            {
                return;
            }
            m_Time += deltaTime / m_Duration * m_TimeDirection;

            if (m_TimeState == TimeState.StartDelay)
            {
                // The start delay is compared against normalized time. With duration 2 and
                // startDelay 0.5, the delay lasts 1 second.
                if (m_Time < m_StartDelay)
                {
                    return;
                }
                m_TimeState = TimeState.Normal;
                // Overshoot past the delay is kept. For example, m_Time 0.53 with delay 0.5
                // continues from 0.03.
                m_Time -= m_StartDelay;

                // ここで次のルーチンに移る
                UpdateTimeNormal();
                // 移行待ち
                return;
            }

            if (m_TimeState == TimeState.Normal)
            {
                UpdateTimeNormal();
            }
        }

        /// <summary>
        /// アニメカーブ制御の更新
        /// </summary>
        /// <param name="deltaTime">プロジェクタイルの経過秒</param>
        /// <param name="timeScale">プロジェクタイルのタイムスケール</param>
        /// <returns>補間値を帰す</returns>
        public float Update(float deltaTime, float timeScale)
        {
            // Once ended, the last evaluated value is returned unchanged.
            if (m_End)
            {
                return m_Param;
            }

            // When ignoreTimeScale is set, the projectile's time scale is not applied.
            UpdateTime(m_IgnoreTimeScale ? deltaTime : deltaTime * timeScale);
            m_Param = m_Curve.Evaluate(GetAnimationTime());
            return m_Param;
        }
    }

    public enum HitTargetSide
    {
        /// <summary>
        /// 他者へヒットを行うが、親と同じサイドにはヒットしない
        /// </summary>
        Default = 0,
        /// <summary>
        /// 自身と同陣営にヒットを行う
        /// </summary>
        Ally,
        /// <summary>
        /// 自身と敵対している陣営にヒットを行う
        /// </summary>
        Enemy,
    }

    /// <summary>
    /// Action データへのアクセスをカットする場合に使用する
    /// </summary>
    private delegate void EventDelegate(appProjectileParam.Data.ActionParamData.EventParam eventParam);
    private delegate void TweenUpdateDelegate(float deltaTime, float timeScale);
    /// <summary>
    /// リソースのトランスフォームの更新制御方法
    /// </summary>
    private delegate void UpdateResourceTransformDelegate(bool isForce);
    /// <summary>
    /// データテーブル用 UI 種別
    /// </summary>
    public enum UITypes : int
    {
        NONE = 0,
        TAP = 1,
        REPEAT = 2,
        CHARGE = 3,
        SWIPE_L = 4,
        SWIPE_U = 5,
        SWIPE_R = 6,
        SWIPE_D = 7,
    }

    /// <summary>
    /// Tweenデータクラス
    /// </summary>
    public class TweenFloat : appProjectile.Tween
    {
        float m_From;
        float m_To;
        float m_Param;
        appProjectile.Tweener m_Tweener = new appProjectile.Tweener();

        //======================================
        // パブリック関数
        //======================================

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TweenFloat()
        {
        }

        public float GetParam()
        {
            return m_Param;
        }

        public void Initialize(appProjectileParam.Data.ActionParamData.TweenDataType dataType,
                               float from,
                               float to,
                               appProjectileParam.Data.ActionParamData.TweenPlayStyle style,
                               float duration,
                               float startDelay,
                               bool ignoreTimeScale,
                               AnimationCurve curve)
        {
            // m_DataType is inherited from Tween and exposed through its DataType property.
            m_DataType = dataType;
            m_From = from;
            m_To = to;
            m_Tweener.Initialize(style, curve, duration, startDelay, ignoreTimeScale);
        }

        /// <summary>
        /// アニメーションの更新
        /// </summary>
        /// <param name="deltaTime">プロジェクタイルの経過秒</param>
        /// <param name="timeScale">プロジェクタイルのタイムスケール</param>
        public void Update(float deltaTime, float timeScale)
        {
            if (m_Tweener == null) return;
            // The interpolation is not clamped, so curve values outside 0 to 1 overshoot the
            // range. For example, from 2 to 6 with a curve value of 0.25 gives 3.
            m_Param = m_From + (m_To - m_From) * m_Tweener.Update(deltaTime, timeScale);
        }
    }

    /// <summary>
    /// Tweenベースクラス
    /// </summary>
    public class Tween
    {
        //======================================
        // メンバ変数
        //======================================

        protected appProjectileParam.Data.ActionParamData.TweenDataType m_DataType;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Tween()
        {
        }

        //======================================
        // プロパティ
        //======================================

        public appProjectileParam.Data.ActionParamData.TweenDataType DataType
        {
            get { return m_DataType; }
        }

    }
}
