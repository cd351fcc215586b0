public partial class appStageSetting {
    /// <summary>
    /// Built by LoadSetupParam from the stage resource and then passed to CheckDownload and
    /// SetupMap. areas holds one AreaParam for each id in the map's "area" list, in the same order.
    /// </summary>
    public class SetupParam {
        public string mapId;
        public System.Collections.IDictionary jsonMap;
        public System.Collections.IList jsonMapRender;
        public System.Collections.IDictionary jsonSetting;
        public AreaParam[] areas;
    }

    /// <summary>
    /// Holds one area's data looked up in "stage_blocks". mapId is the prefab name after the
    /// template redirection, and the gimmick, enemy and boss lists are read by both CheckDownload
    /// and CreateElement.
    /// </summary>
    public class AreaParam {
        public string name;
        public string id;
        public string mapId;
        public System.Collections.IDictionary jsonDesc;
        public System.Collections.IList jsonGimmick;
        public System.Collections.IList jsonEnemy;
        public System.Collections.IList jsonBoss;
    }
}
