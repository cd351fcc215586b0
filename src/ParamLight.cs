/*
 * Holds light settings for one area. On top of the shared color, timing and blink fields, it keeps
 * an intensity and a rotation vector, each with a blink counterpart. The per-axis properties read
 * and write single components of those vectors. SetupMap loads two instances per area with the
 * prefixes "light00" and "light01". All ten values are written and read under the prefix followed
 * by a fixed key name.
 */
using UnityEngine;

public partial class appStageSetting {
    [System.Serializable]
    public class ParamLight : appStageSetting_AreaInfo_Param {
        /// <summary>
        /// The values are public fields as well as properties. Because the class is marked
        /// Serializable, Unity serializes these public fields along with the inherited ones.
        /// </summary>
        public float m_Intensity;

        public float m_BlinkIntensity;

        /// <summary>
        /// Both rotations start at zero, and both intensities start at 0 because they have no
        /// initializer.
        /// </summary>
        public Vector3 m_Rotate = Vector3.zero;

        public Vector3 m_BlinkRotate = Vector3.zero;
        public float Intensity {
            get {
                return this.m_Intensity;
            }
            set {
                this.m_Intensity = value;
            }
        }

        public Vector3 Rotate {
            get {
                return this.m_Rotate;
            }
            set {
                this.m_Rotate = value;
            }
        }

        /// <summary>
        /// m_Rotate is a field, so assigning m_Rotate.x changes the stored vector in place. Writing
        /// Rotate.x through the Vector3 property would not compile, because the property returns a
        /// struct copy.
        /// </summary>
        public float RotateX {
            get {
                return this.m_Rotate.x;
            }
            set {
                this.m_Rotate.x = value;
            }
        }

        public float RotateY {
            get {
                return this.m_Rotate.y;
            }
            set {
                this.m_Rotate.y = value;
            }
        }

        public float RotateZ {
            get {
                return this.m_Rotate.z;
            }
            set {
                this.m_Rotate.z = value;
            }
        }

        public float BlinkIntensity {
            get {
                return this.m_BlinkIntensity;
            }
            set {
                this.m_BlinkIntensity = value;
            }
        }

        public Vector3 BlinkRotate {
            get {
                return this.m_BlinkRotate;
            }
            set {
                this.m_BlinkRotate = value;
            }
        }

        /// <summary>
        /// The same in-place component edit, applied to the blink rotation vector instead of the
        /// main one.
        /// </summary>
        public float BlinkRotateX {
            get {
                return this.m_BlinkRotate.x;
            }
            set {
                this.m_BlinkRotate.x = value;
            }
        }

        public float BlinkRotateY {
            get {
                return this.m_BlinkRotate.y;
            }
            set {
                this.m_BlinkRotate.y = value;
            }
        }

        public float BlinkRotateZ {
            get {
                return this.m_BlinkRotate.z;
            }
            set {
                this.m_BlinkRotate.z = value;
            }
        }


        /// <summary>
        /// Writes the light parameters, including BlinkRotate.
        /// </summary>
        public override void Save(sysJson json, string prefix) {
            // Each key is the prefix followed by a fixed name, so with the prefix "light01" the
            // intensity is written under "light01Intensity" and the blink rotation under
            // "light01BlinkRotate".
            json.AddField(prefix + "Color", this.BaseColor);
            json.AddField(prefix + "Intensity", this.Intensity);
            json.AddField(prefix + "StartTime", this.StartTime);
            json.AddField(prefix + "AnimateTime", this.AnimateTime);
            json.AddField(prefix + "Rotate", this.Rotate);
            json.AddField(prefix + "Blink", this.Blink);
            json.AddField(prefix + "BlinkColor", this.BlinkColor);
            json.AddField(prefix + "BlinkIntensity", this.BlinkIntensity);
            json.AddField(prefix + "BlinkRotate", this.BlinkRotate);
            json.AddField(prefix + "BlinkInterval", this.BlinkInterval);
        }

        /// <summary>
        /// Reads the same ten keys Save writes, in the same order. Every field is assigned, so
        /// defaults set before Load are replaced by whatever the GetSafe helpers return for keys
        /// that are absent.
        /// </summary>
        public override void Load(System.Collections.IDictionary json, string prefix) {
            this.BaseColor = MiniJSONUtil.GetSafeColor(json, prefix + "Color");
            this.Intensity = MiniJSONUtil.GetSafeFloat(json, prefix + "Intensity");
            this.StartTime = MiniJSONUtil.GetSafeFloat(json, prefix + "StartTime");
            this.AnimateTime = MiniJSONUtil.GetSafeFloat(json, prefix + "AnimateTime");
            // The rotation comes back through GetSafeVector3, the same reader CreateElement uses
            // for the "start", "end" and "pos" vectors.
            this.Rotate = MiniJSONUtil.GetSafeVector3(json, prefix + "Rotate");
            this.Blink = MiniJSONUtil.GetSafeBool(json, prefix + "Blink");
            this.BlinkColor = MiniJSONUtil.GetSafeColor(json, prefix + "BlinkColor");
            this.BlinkIntensity = MiniJSONUtil.GetSafeFloat(json, prefix + "BlinkIntensity");
            // Reads the BlinkRotate key written by Save; older data brings back the GetSafe default.
            this.BlinkRotate = MiniJSONUtil.GetSafeVector3(json, prefix + "BlinkRotate");
            this.BlinkInterval = MiniJSONUtil.GetSafeFloat(json, prefix + "BlinkInterval");
        }
    }
}
