public partial class appStageSetting {
    /// <summary>
    /// Per-area hate settings loaded from the "dropHate" block of the area description in
    /// CreateElement. Compared with the excite settings, it adds a high-damage threshold with its
    /// own rise range, a low-life value with a larger rise range, and five per-weapon power-up
    /// values. It keeps the same heart, power-level and DropItemInfo drop data. Its defaults weight
    /// hearts (100) and leave the three power weights at 0, the reverse of the excite class.
    /// </summary>
    [System.Serializable]
    public class ParamIngameDropHate {
        /// <summary>
        /// Default rise ranges come as Min/Max pairs measured against a hateMax of 1000: ordinary
        /// damage 5 to 20, high damage 200 to 500, low life 700 to 1200.
        /// </summary>
        public int hateMax = 1000;
        public int highDamage = 2000;
        public int hateUpDamageHighMin = 200;
        public int hateUpDamageHighMax = 500;
        public int hateUpOnDamageMin = 5;
        public int hateUpOnDamageMax = 20;
        public int lifeLowRate = 30;
        public int hateUpLifeLowMin = 700;
        public int hateUpLifeLowMax = 1200;
        /// <summary>
        /// Drop weights: only the heart has a default weight here. pow1 to pow3 start at 0 until a
        /// "dropHate" block sets them.
        /// </summary>
        public int heartDropWeight = 100;
        public int pow1DropWeight;
        public int pow2DropWeight;
        public int pow3DropWeight;
        /// <summary>
        /// Per-weapon power-up values. Sword, Lance and Bow default to 10; Magic and Shot default
        /// to 0.
        /// </summary>
        public int powerupSword = 10;
        public int powerupLance = 10;
        public int powerupMagic;
        public int powerupBow = 10;
        public int powerupShot;
        /// <summary>
        /// Null until Load runs. Load either builds four blank entries for a missing block or
        /// rebuilds the array from a non-empty list.
        /// </summary>
        public appStageSetting.DropItemInfo[] dropItemInfo;

        public int HateMax {
            get {
                return this.hateMax;
            }
            set {
                this.hateMax = value;
            }
        }

        public int HighDamage {
            get {
                return this.highDamage;
            }
            set {
                this.highDamage = value;
            }
        }

        public int HateUpDamageHighMin {
            get {
                return this.hateUpDamageHighMin;
            }
            set {
                this.hateUpDamageHighMin = value;
            }
        }

        public int HateUpDamageHighMax {
            get {
                return this.hateUpDamageHighMax;
            }
            set {
                this.hateUpDamageHighMax = value;
            }
        }

        public int HateUpOnDamageMin {
            get {
                return this.hateUpOnDamageMin;
            }
            set {
                this.hateUpOnDamageMin = value;
            }
        }

        public int HateUpOnDamageMax {
            get {
                return this.hateUpOnDamageMax;
            }
            set {
                this.hateUpOnDamageMax = value;
            }
        }

        public int LifeLowRate {
            get {
                return this.lifeLowRate;
            }
            set {
                this.lifeLowRate = value;
            }
        }

        public int HateUpLifeLowMin {
            get {
                return this.hateUpLifeLowMin;
            }
            set {
                this.hateUpLifeLowMin = value;
            }
        }

        public int HateUpLifeLowMax {
            get {
                return this.hateUpLifeLowMax;
            }
            set {
                this.hateUpLifeLowMax = value;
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

        public int PowerupSword {
            get {
                return this.powerupSword;
            }
            set {
                this.powerupSword = value;
            }
        }

        public int PowerupLance {
            get {
                return this.powerupLance;
            }
            set {
                this.powerupLance = value;
            }
        }

        public int PowerupMagic {
            get {
                return this.powerupMagic;
            }
            set {
                this.powerupMagic = value;
            }
        }

        public int PowerupBow {
            get {
                return this.powerupBow;
            }
            set {
                this.powerupBow = value;
            }
        }

        public int PowerupShot {
            get {
                return this.powerupShot;
            }
            set {
                this.powerupShot = value;
            }
        }


        /// <summary>
        /// Writes all eighteen integers under keys equal to the property names, then the non-null
        /// drop entries as an array under "DropItemInfo". With a null json nothing is written.
        /// Renaming a key here without also renaming it in Load loses that value when the data is
        /// read back.
        /// </summary>
        public void Save(sysJson json) {
            if (json == null) {
                return;
            }
            json.AddField("HateMax", this.HateMax);
            json.AddField("HighDamage", this.HighDamage);
            json.AddField("HateUpDamageHighMin", this.HateUpDamageHighMin);
            json.AddField("HateUpDamageHighMax", this.HateUpDamageHighMax);
            json.AddField("HateUpOnDamageMin", this.HateUpOnDamageMin);
            json.AddField("HateUpOnDamageMax", this.HateUpOnDamageMax);
            json.AddField("LifeLowRate", this.LifeLowRate);
            json.AddField("HateUpLifeLowMin", this.HateUpLifeLowMin);
            json.AddField("HateUpLifeLowMax", this.HateUpLifeLowMax);
            json.AddField("HeartDropWeight", this.HeartDropWeight);
            json.AddField("Pow1DropWeight", this.Pow1DropWeight);
            json.AddField("Pow2DropWeight", this.Pow2DropWeight);
            json.AddField("Pow3DropWeight", this.Pow3DropWeight);
            json.AddField("PowerupSword", this.PowerupSword);
            json.AddField("PowerupLance", this.PowerupLance);
            json.AddField("PowerupMagic", this.PowerupMagic);
            json.AddField("PowerupBow", this.PowerupBow);
            json.AddField("PowerupShot", this.PowerupShot);
            sysJson each = new sysJson(sysJson.Type.ARRAY);
            // As in the excite class, dropItemInfo must already have been set by Load. Null slots
            // are skipped, so the saved array can be shorter than the one in memory.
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
            // With no "dropHate" block, every integer keeps its initializer (hateMax 1000,
            // heartDropWeight 100, the weapon values 10 or 0). The drop list becomes four blank
            // entries.
            if (json == null) {
                this.dropItemInfo = new appStageSetting.DropItemInfo[4] {
                    new appStageSetting.DropItemInfo(),
                    new appStageSetting.DropItemInfo(),
                    new appStageSetting.DropItemInfo(),
                    new appStageSetting.DropItemInfo()
                };
                return;
            }

            // Each integer is overwritten from the dictionary, in the same order Save writes them.
            // A block missing a key gets GetSafeInt's result for it rather than the default above.
            this.HateMax = MiniJSONUtil.GetSafeInt(json, "HateMax");
            this.HighDamage = MiniJSONUtil.GetSafeInt(json, "HighDamage");
            this.HateUpDamageHighMin = MiniJSONUtil.GetSafeInt(json, "HateUpDamageHighMin");
            this.HateUpDamageHighMax = MiniJSONUtil.GetSafeInt(json, "HateUpDamageHighMax");
            this.HateUpOnDamageMin = MiniJSONUtil.GetSafeInt(json, "HateUpOnDamageMin");
            this.HateUpOnDamageMax = MiniJSONUtil.GetSafeInt(json, "HateUpOnDamageMax");
            this.LifeLowRate = MiniJSONUtil.GetSafeInt(json, "LifeLowRate");
            this.HateUpLifeLowMin = MiniJSONUtil.GetSafeInt(json, "HateUpLifeLowMin");
            this.HateUpLifeLowMax = MiniJSONUtil.GetSafeInt(json, "HateUpLifeLowMax");
            this.HeartDropWeight = MiniJSONUtil.GetSafeInt(json, "HeartDropWeight");
            this.Pow1DropWeight = MiniJSONUtil.GetSafeInt(json, "Pow1DropWeight");
            this.Pow2DropWeight = MiniJSONUtil.GetSafeInt(json, "Pow2DropWeight");
            this.Pow3DropWeight = MiniJSONUtil.GetSafeInt(json, "Pow3DropWeight");
            this.PowerupSword = MiniJSONUtil.GetSafeInt(json, "PowerupSword");
            this.PowerupLance = MiniJSONUtil.GetSafeInt(json, "PowerupLance");
            this.PowerupMagic = MiniJSONUtil.GetSafeInt(json, "PowerupMagic");
            this.PowerupBow = MiniJSONUtil.GetSafeInt(json, "PowerupBow");
            this.PowerupShot = MiniJSONUtil.GetSafeInt(json, "PowerupShot");
            // Only a non-empty list replaces the drop array, one new DropItemInfo per item. An
            // empty or absent list keeps whatever array was there before.
            System.Collections.IList each = MiniJSONUtil.GetSafeList(json, "DropItemInfo");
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
