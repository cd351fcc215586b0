public partial class appStageSetting {
    [System.Serializable]
    public class ParamFog : appStageSetting_AreaInfo_Param {
        private float m_Near;

        private float m_BlinkNear;

        private float m_BlinkFar;

        /// <summary>
        /// Far starts at 1000 while the other distances start at 0. SetupMap overwrites Near and
        /// Far from RenderSettings before any JSON render block is loaded.
        /// </summary>
        private float m_Far = 1000;
        public float Near {
            get {
                return this.m_Near;
            }
            set {
                this.m_Near = value;
            }
        }

        public float Far {
            get {
                return this.m_Far;
            }
            set {
                this.m_Far = value;
            }
        }

        public float BlinkNear {
            get {
                return this.m_BlinkNear;
            }
            set {
                this.m_BlinkNear = value;
            }
        }

        public float BlinkFar {
            get {
                return this.m_BlinkFar;
            }
            set {
                this.m_BlinkFar = value;
            }
        }

        /// <summary>
        /// Fog uses its own key names: BaseColor is stored as "MainColor" and BlinkColor as
        /// "SubColor", each paired with a near and far distance. The shared timing and blink keys
        /// follow. With the "fog" prefix that SetupMap passes, the keys become "fogMainColor",
        /// "fogSubNear" and so on.
        /// </summary>
        public override void Save(sysJson json, string prefix) {
            json.AddField(prefix + "MainColor", this.BaseColor);
            json.AddField(prefix + "MainNear", this.Near);
            json.AddField(prefix + "MainFar", this.Far);
            json.AddField(prefix + "SubColor", this.BlinkColor);
            json.AddField(prefix + "SubNear", this.BlinkNear);
            json.AddField(prefix + "SubFar", this.BlinkFar);
            json.AddField(prefix + "StartTime", this.StartTime);
            json.AddField(prefix + "AnimateTime", this.AnimateTime);
            json.AddField(prefix + "Blink", this.Blink);
            json.AddField(prefix + "BlinkInterval", this.BlinkInterval);
        }

        /// <summary>
        /// Reads exactly the keys Save writes, so a saved block round-trips. Every field is
        /// assigned here, so whatever GetSafeColor or GetSafeFloat yields for an absent key
        /// replaces the RenderSettings defaults that SetupMap set first.
        /// </summary>
        public override void Load(System.Collections.IDictionary json, string prefix) {
            this.BaseColor = MiniJSONUtil.GetSafeColor(json, prefix + "MainColor");
            this.Near = MiniJSONUtil.GetSafeFloat(json, prefix + "MainNear");
            this.Far = MiniJSONUtil.GetSafeFloat(json, prefix + "MainFar");
            this.BlinkColor = MiniJSONUtil.GetSafeColor(json, prefix + "SubColor");
            this.BlinkNear = MiniJSONUtil.GetSafeFloat(json, prefix + "SubNear");
            this.BlinkFar = MiniJSONUtil.GetSafeFloat(json, prefix + "SubFar");
            this.StartTime = MiniJSONUtil.GetSafeFloat(json, prefix + "StartTime");
            this.AnimateTime = MiniJSONUtil.GetSafeFloat(json, prefix + "AnimateTime");
            this.Blink = MiniJSONUtil.GetSafeBool(json, prefix + "Blink");
            this.BlinkInterval = MiniJSONUtil.GetSafeFloat(json, prefix + "BlinkInterval");
        }
    }
}
