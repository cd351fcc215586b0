public partial class appStageSetting {
    /// <summary>
    /// Per-area excite settings loaded from the "dropExcite" block of the area description in
    /// CreateElement. It holds a maximum, a min/max rise on damage, drop weights for a heart and
    /// three power levels, and a list of DropItemInfo entries. The field initializers are the
    /// values kept when Load receives a null dictionary; by default only pow1 has weight.
    /// </summary>
    [System.Serializable]
    public class ParamIngameDropExcite {
        public int exciteMax = 1000;
        public int exciteUpOnDamageMin = 5;
        public int exciteUpOnDamageMax = 20;
        public int heartDropWeight;
        public int pow1DropWeight = 100;
        public int pow2DropWeight;
        public int pow3DropWeight;
        /// <summary>
        /// Stays null until Load runs. Load with a null dictionary fills it with four blank
        /// entries, and a non-empty "DropItemInfo" list replaces it with one entry per list item.
        /// </summary>
        public appStageSetting.DropItemInfo[] dropItemInfo;

        public int ExciteMax {
            get {
                return this.exciteMax;
            }
            set {
                this.exciteMax = value;
            }
        }

        public int ExciteUpOnDamageMin {
            get {
                return this.exciteUpOnDamageMin;
            }
            set {
                this.exciteUpOnDamageMin = value;
            }
        }

        public int ExciteUpOnDamageMax {
            get {
                return this.exciteUpOnDamageMax;
            }
            set {
                this.exciteUpOnDamageMax = value;
            }
        }

        public int HeartDropWeight {
            get {
                return this.heartDropWeight;
            }
            set {
                this.heartDropWeight = value;
            }
        }

        public int Pow1DropWeight {
            get {
                return this.pow1DropWeight;
            }
            set {
                this.pow1DropWeight = value;
            }
        }

        public int Pow2DropWeight {
            get {
                return this.pow2DropWeight;
            }
            set {
                this.pow2DropWeight = value;
            }
        }

        public int Pow3DropWeight {
            get {
                return this.pow3DropWeight;
            }
            set {
                this.pow3DropWeight = value;
            }
        }


        /// <summary>
        /// Writes the seven integers under keys equal to the property names, then the drop entries
        /// as a JSON array under "DropItemInfo". With a null json nothing is written. The key names
        /// must match the ones Load reads.
        /// </summary>
        public void Save(sysJson json) {
            if (json == null) {
                return;
            }
            json.AddField("ExciteMax", this.ExciteMax);
            json.AddField("ExciteUpOnDamageMin", this.ExciteUpOnDamageMin);
            json.AddField("ExciteUpOnDamageMax", this.ExciteUpOnDamageMax);
            json.AddField("HeartDropWeight", this.HeartDropWeight);
            json.AddField("Pow1DropWeight", this.Pow1DropWeight);
            json.AddField("Pow2DropWeight", this.Pow2DropWeight);
            json.AddField("Pow3DropWeight", this.Pow3DropWeight);
            sysJson each = new sysJson(sysJson.Type.ARRAY);
            // The loop reads dropItemInfo.Length, so Load must have set the array first. Null
            // slots are skipped, so the written array can be shorter than the one in memory, and
            // Load then rebuilds it at that shorter length.
            for (int i = 0; i < this.dropItemInfo.Length; i++) {
                if (this.dropItemInfo[i] != null) {
                    sysJson obj = new sysJson(sysJson.Type.OBJECT);
                    this.dropItemInfo[i].Save(obj);
                    each.Add(obj);
                }
            }
            json.AddField("DropItemInfo", each);
        }

        public void Load(System.Collections.IDictionary json) {
            // With no "dropExcite" block the integer fields keep their initializers, for example
            // exciteMax 1000 and pow1DropWeight 100. Only the drop list is reset, to four blank
            // entries.
            if (json == null) {
                this.dropItemInfo = new appStageSetting.DropItemInfo[4] {
                    new appStageSetting.DropItemInfo(),
                    new appStageSetting.DropItemInfo(),
                    new appStageSetting.DropItemInfo(),
                    new appStageSetting.DropItemInfo(),
                };
                return;
            }

            // Each integer is overwritten from the dictionary. A block that lacks one of these
            // keys gets GetSafeInt's result for that key rather than the initializer.
            this.ExciteMax = MiniJSONUtil.GetSafeInt(json, "ExciteMax");
            this.ExciteUpOnDamageMin = MiniJSONUtil.GetSafeInt(json, "ExciteUpOnDamageMin");
            this.ExciteUpOnDamageMax = MiniJSONUtil.GetSafeInt(json, "ExciteUpOnDamageMax");
            this.HeartDropWeight = MiniJSONUtil.GetSafeInt(json, "HeartDropWeight");
            this.Pow1DropWeight = MiniJSONUtil.GetSafeInt(json, "Pow1DropWeight");
            this.Pow2DropWeight = MiniJSONUtil.GetSafeInt(json, "Pow2DropWeight");
            this.Pow3DropWeight = MiniJSONUtil.GetSafeInt(json, "Pow3DropWeight");
            System.Collections.IList each = MiniJSONUtil.GetSafeList(json, "DropItemInfo");
            // An absent or empty "DropItemInfo" list leaves the current array untouched, so
            // entries from an earlier Load remain. Each list item is cast to a dictionary and
            // loaded into a new DropItemInfo. An item that is not a dictionary makes the cast
            // throw.
            if (each != null && each.Count > 0) {
                this.dropItemInfo = new appStageSetting.DropItemInfo[each.Count];
                for (int i = 0; i < each.Count; i++) {
                    appStageSetting.DropItemInfo item = new appStageSetting.DropItemInfo();
                    item.Load((System.Collections.IDictionary)each[i]);
                    this.dropItemInfo[i] = item;
                }
            }
        }
    }
}
