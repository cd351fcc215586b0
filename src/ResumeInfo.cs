public partial class appStageSetting {
    // 中断復帰用ステージ情報
    public struct ResumeInfo {
        /// <summary>
        /// appStageSetting.Resume fills this from the dictionary that Suspend builds. On a version
        /// mismatch or a missing section, Resume returns a default-constructed value, whose map_id
        /// is null.
        /// </summary>
        public long quest_id;
        public int quest_resumeNum;
        public int battle_reviveNum;
        public int battle_continue;
        public float battle_timer;
        public int battle_coin;
        public int battle_crystalShard;
        public int battle_crystalShardMax;
        public int battle_crystal_dummy;
        public int battle_crystal;
        public int battle_crystalMax;
        public int battle_crystalFromShard;
        public appNetworkElement.DataItem[] battle_crystal_drop;
        public appNetworkElement.DataLuckBonus[] battle_luck_bonus;
        public appNetworkElement.DataDrop[] battle_drop_datas;
        public appNetworkElement.DataSendGetItem[] battle_get_items;
        public int battle_weather;
        public long[] battle_weather_tbl;

        public string map_id;
        public int map_area_num;
        /// <summary>
        /// Holds one dictionary per saved area. Each is keyed by the hash code of the suspended
        /// element's "0" string, and Resume keeps only the first element for each hash.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, System.Collections.IDictionary>[] map_area_infos;

        /// <summary>
        /// Set only when the saved player block has a "life" key. Suspend writes that key only when
        /// the player has members. The life, anger, energy bomb and weapon fields carry data only
        /// when this is true.
        /// </summary>
        public bool player_param;
        public System.Collections.IList player_desc;
        public int player_id;
        public float player_life;
        public float[] player_angers;
        public int player_energyBomb;
        public int player_weaponType;
        public int player_weaponLv;

        public appPlayerPrefs.UserDeckParam sortie_party;
        public System.Collections.IDictionary security_log;

        public bool isValid {
            get {
                // All three checks must pass. A default ResumeInfo always fails at least the
                // map_id check, because the string is null.
                if (!appNetworkUtil.IsValidServerId(this.quest_id)) {
                    return false;
                }

                if (string.IsNullOrEmpty(this.map_id)) {
                    return false;
                }

                if (this.player_desc == null) {
                    return false;
                }

                return true;
            }
        }
    }
}
