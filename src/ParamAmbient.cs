/*
 * Holds ambient-light settings for one area: a base color, start and animate times, and an
 * optional blink color and interval, all inherited from appStageSetting_AreaInfo_Param. Values are
 * stored in JSON under keys made of a caller-given prefix plus a fixed name. SetupMap loads each
 * area's instance with the prefix "ambient", so the base color is read from "ambientColor".
 */
using UnityEngine;

public partial class appStageSetting {
    [System.Serializable]
    public class ParamAmbient : appStageSetting_AreaInfo_Param {
        public ParamAmbient() {
            // Unity's Color-times-float multiplies all four channels, so the default is a
            // half-bright grey whose alpha is also 0.5.
            this.m_Color = Color.white * 0.5f;
        }

        public override void Save(sysJson json, string prefix) {
            json.AddField(prefix + "Color", this.BaseColor);
            json.AddField(prefix + "StartTime", this.StartTime);
            json.AddField(prefix + "AnimateTime", this.AnimateTime);
            json.AddField(prefix + "Blink", this.Blink);
            json.AddField(prefix + "BlinkColor", this.BlinkColor);
            json.AddField(prefix + "BlinkInterval", this.BlinkInterval);
        }

        public override void Load(System.Collections.IDictionary json, string prefix) {
            this.BaseColor = MiniJSONUtil.GetSafeColor(json, prefix + "Color");
            this.StartTime = MiniJSONUtil.GetSafeFloat(json, prefix + "StartTime");
            this.AnimateTime = MiniJSONUtil.GetSafeFloat(json, prefix + "AnimateTime");
            this.Blink = MiniJSONUtil.GetSafeBool(json, prefix + "Blink");
            this.BlinkColor = MiniJSONUtil.GetSafeColor(json, prefix + "BlinkColor");
            this.BlinkInterval = MiniJSONUtil.GetSafeFloat(json, prefix + "BlinkInterval");
        }
    }
}
