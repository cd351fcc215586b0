public partial class appStageSetting {
    /// <summary>
    /// Holds one drop entry as an id and a rate. ParamIngameDropHate and ParamIngameDropExcite each
    /// keep an array of these and write every entry as its own JSON object.
    /// </summary>
    public class DropItemInfo {
        public int id;
        public int rate;

        public void Save(sysJson json) {
            json.AddField("id", this.id);
            json.AddField("rate", this.rate);
        }

        public void Load(System.Collections.IDictionary json) {
            this.id = MiniJSONUtil.GetSafeInt(json, "id");
            this.rate = MiniJSONUtil.GetSafeInt(json, "rate");
        }
    }
}
