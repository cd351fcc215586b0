/*
 * Owns one team's stage: the ordered areas, every placed gimmick, enemy and boss element, the far
 * background, the two side walls, and the sequencing of loads and transitions between areas.
 * Loading works through queues. LoadMap, LoadAreaMap, LoadAreaAsset and LoadAreaObject only record
 * work, and each Update moves at most one queue by one phase step, checking them in that order;
 * the direction and load tasks run only on calls where no queue was busy. Coroutine_Load carries a
 * wave change from clearing the old area to starting the next. Suspend and Resume turn battle
 * state into a versioned dictionary and back.
 */
using UnityEngine;
using System.Collections.Generic;

// ステージ設定
public partial class appStageSetting {
    /// <summary>
    /// Resume rejects any dictionary whose "version" string differs from this value, so changing it
    /// makes every existing suspend save unreadable.
    /// </summary>
    private const string VERSION = "1.0.0.0";       // バージョン番号

    /// <summary>
    /// The whole stage resource, set through SetResource. LoadSetupParam reads its "stage_maps",
    /// "stage_renders" and "stage_blocks" sections, and with no resource set it produces a
    /// SetupParam without map data.
    /// </summary>
    private System.Collections.IDictionary m_Resource;
    private appTeam m_Team = null;
    private appObjectLayer m_ObjectLayer = null;

    private string m_MapName = string.Empty;
    /// <summary>
    /// Held as an ObscuredString. SetupMap and SetMapId assign plain strings to it, and GetMapId
    /// casts it back to string.
    /// </summary>
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredString m_MapId = (CodeStage.AntiCheat.ObscuredTypes.ObscuredString)string.Empty;
    private bool m_Fog = false;
    private sysJson m_MapAccessory = null;
    /// <summary>
    /// The far background id used by InstantiateStageFar. SetupMap replaces it with the setting's
    /// "far" value only when the setting block is non-empty.
    /// </summary>
    private string m_MapFarId = "far_template";
    private string m_BGMKey = string.Empty;

    private appStageFar m_StageFar = null;

    private appStageEnvironment m_StageEnv = new appStageEnvironment();
    /// <summary>
    /// Indexed by area order. It is null until SetupMap runs and again after DestroyAll, which is
    /// why most getters check for null before indexing.
    /// </summary>
    private appStageSetting.AreaInfo[] m_AreaInfo = null;
    /// <summary>
    /// The area the team is playing in. Coroutine_Load moves it to the next index after the old
    /// area is cleared and before the next area's objects are loaded.
    /// </summary>
    private int m_CurrentAreaIndex = 0;
    /// <summary>
    /// The last area index passed to SetAreaReady. Initialize resets it to 0.
    /// </summary>
    private int m_CurrentReadyIndex = 0;

    /// <summary>
    /// One collision object carrying two wall lines, the left and right limits of the current area.
    /// UpdateWallPos moves them.
    /// </summary>
    private sysHitObjectGeoLine m_GeoObject = null;
    private sysHitObject.GeoLine m_LeftLine = null;
    private sysHitObject.GeoLine m_RightLine = null;

    /// <summary>
    /// Registry of every gimmick, enemy and boss element and every generator child, keyed by
    /// element index. Summoned creatures are never added. DestroyAll logs and clears anything still
    /// here after all areas have released their elements.
    /// </summary>
    private Dictionary<int, appObjectElement> m_Elements = new Dictionary<int, appObjectElement>();

    /// <summary>
    /// Boss elements across all areas, in creation order. GetBossElementFinalTarget searches this
    /// list, and RemoveElement keeps it in step.
    /// </summary>
    private List<appObjectElement> m_BossElements = new List<appObjectElement>();
    /// <summary>
    /// Boss of the area being entered. DirectionBoss sets it, Coroutine_DirectionBoss replaces it
    /// with the boss's element at the end, and Coroutine_DirectionMoveNextArea checks it to report
    /// a wave without a boss.
    /// </summary>
    private appCharaElement m_BossElementCurrent = null;

    // ロード
    private sysAssetLoader.RequestInfo m_LoadRequest;

    // マップロード
    private string m_LoadMap = string.Empty;
    /// <summary>
    /// Each queue has its own phase, so the map, area map, area asset and area object loaders can
    /// be at different steps. Only the head entry of each list is processed.
    /// </summary>
    private Phase m_LoadMapPhase = Phase.LOADED;

    /// <summary>
    /// Indices of areas to rebuild. Each entry is released, gets its asset loaded with a stage, and
    /// is removed only after the asset queue has emptied.
    /// </summary>
    private List<int> m_LoadAreaMap = new List<int>();
    private Phase m_LoadAreaMapPhase = Phase.LOADED;

    private List<int> m_LoadAreaAsset = new List<int>();
    private Phase m_LoadAreaAssetPhase = Phase.LOADED;
    /// <summary>
    /// A single flag for the whole asset queue. LoadAreaAsset overwrites it on every call and
    /// UpdateLoadAreaAsset clears it after finishing an entry, so it reflects the latest request
    /// rather than each entry's own.
    /// </summary>
    private bool m_LoadAreaAssetInst = false;

    private List<int> m_LoadArea = new List<int>();
    private Phase m_LoadAreaPhase = Phase.LOADED;

    /// <summary>
    /// m_LoadTask runs Coroutine_Load, and m_DirectionTask runs the move and boss directions.
    /// Update advances both only when no load queue is active.
    /// </summary>
    private sysTask m_LoadTask = new sysTask();
    private sysTask m_DirectionTask = new sysTask();

    // 移動できる範囲（スタート位置から）
    private static float BASEPOS_RANGE = 5.0f;

    /// <summary>
    /// Compares against the array length, so it needs m_AreaInfo to be set. With three areas it is
    /// true only while the current index is 2.
    /// </summary>
    public bool isLastArea {
        get {
            return this.m_CurrentAreaIndex == this.m_AreaInfo.Length - 1;
        }
    }

    public appStageSetting() {
    }

    /// <summary>
    /// Returns the local team's stage setting, or null when there is no local team. The other
    /// static helpers build on this.
    /// </summary>
    public static appStageSetting GetLocalStageSetting() {
        appTeam team = appTeamManager.localTeam;
        if (team != null) {
            return team.stageSetting;
        }
        return null;
    }

    public static appStageSetting.AreaInfo GetLocalCurrentArea() {
        appStageSetting stageSetting = GetLocalStageSetting();
        if (stageSetting != null) {
            return stageSetting.GetCurrentArea();
        }
        return null;
    }

    public static bool IsLocalLastArea() {
        appStageSetting stageSetting = GetLocalStageSetting();
        if (stageSetting != null) {
            return stageSetting.isLastArea;
        }
        return false;
    }

    /// <summary>
    /// True while any area has loading set. Coroutine_Load sets the flag once the player is back in
    /// GAMING state and clears it near the end, so this covers most of a wave transition.
    /// </summary>
    public static bool IsLocalAreaLoad() {
        appStageSetting stageSetting = GetLocalStageSetting();
        if (stageSetting != null) {
            appStageSetting.AreaInfo[] areaInfos = stageSetting.GetAreaInfos();
            if (areaInfos != null) {
                for (int i = 0; i < areaInfos.Length; i++) {
                    if (areaInfos[i] != null && areaInfos[i].loading == true) {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Always shows the stages of the areas just before, at and just after currentAreaIdx. With on
    /// false it also hides every other stage; with on true the others keep their current
    /// visibility. For currentAreaIdx 3, areas 2 to 4 are shown, and with on false areas 0, 1 and 5
    /// onward are hidden. Areas without a stage are skipped.
    /// </summary>
    public static void UpdateStageDisp(int currentAreaIdx, bool on) {
        appTeam team = appTeamManager.localTeam;
        if (team != null) {
            appStageSetting stageSetting = team.stageSetting;
            int currentArea = currentAreaIdx;
            appStageSetting.AreaInfo[] areaInfos = stageSetting.GetAreaInfos();
            if (areaInfos != null) {
                for (int i = 0; i < areaInfos.Length; i++) {
                    if (areaInfos[i].stage == null) {
                        continue;
                    }
                    if (i < currentArea - 1) {
                        if (on == false) {
                            areaInfos[i].stage.SetDisp(false);
                        }
                    } else if (i > currentArea + 1) {
                        if (on == false) {
                            areaInfos[i].stage.SetDisp(false);
                        }
                    } else {
                        areaInfos[i].stage.SetDisp(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Must run before any load or Update. It binds the team and object layer, resets the ready
    /// index, builds the wall collision object and initializes both tasks.
    /// </summary>
    public void Initialize(appTeam team) {
        this.m_Resource = null;
        this.m_Team = team;
        this.m_ObjectLayer = team.GetObjectLayer();
        this.m_CurrentReadyIndex = 0;

        this.m_GeoObject = new sysHitObjectGeoLine();
        // The walls are in the STAGE category and are masked against player bodies, enemy bodies,
        // gimmick bodies and projectiles.
        this.m_GeoObject.Initialize(this.m_ObjectLayer.hitController, "stage_wall");
        this.m_GeoObject.SetCategory(sysHitObject.Category.STAGE);
        this.m_GeoObject.AddMask(sysHitObject.Category.PLAYER_BODY);
        this.m_GeoObject.AddMask(sysHitObject.Category.ENEMY_BODY);
        this.m_GeoObject.AddMask(sysHitObject.Category.GIMMICK_BODY);
        this.m_GeoObject.AddMask(sysHitObject.Category.PROJECTILE);
        this.m_GeoObject.SetEnable(true);
        // While no areas exist, GetLeftPos and GetRightPos fall back to -100 and 100, so the walls
        // start there. UpdateWallPos moves them once areas are set up.
        float l = this.GetLeftPos();
        float r = this.GetRightPos();
        // The two wall lines run vertically from 50 to -50 and from -50 to 50, in opposite
        // directions.
        this.m_LeftLine = this.m_GeoObject.AddWall(new Vector2(l, 50), new Vector3(l, -50));
        this.m_RightLine = this.m_GeoObject.AddWall(new Vector2(r, -50), new Vector3(r, 50));

        this.m_LoadTask.Initialize();
        this.m_DirectionTask.Initialize();
    }

    /// <summary>
    /// Validates the setup, then requests every asset the map will need from the downloader. That
    /// covers fixed UI atlases; the quest, boss, last-boss and result BGMs; each player's character
    /// assets; the far background; and per area its map, gimmicks (plus the character a generator
    /// gimmick spawns), enemies and bosses; and finally two treasure chest gimmicks. It returns
    /// false only when the team, map data or map setting is missing. Lookups that find nothing are
    /// skipped.
    /// </summary>
    private bool CheckDownload(SetupParam setupParam) {
        if (this.m_Team == null) {
            appDebugMenu.LogError("チームが存在しません");
            return false;
        }

        if (setupParam.jsonMap == null) {
            appDebugMenu.LogError("マップデータが取得できません > " + setupParam.mapId);
            return false;
        }

        if (setupParam.jsonSetting == null) {
            appDebugMenu.LogError("マップ設定データが取得できません > " + setupParam.mapId);
            return false;
        }

        sysAssetDownloader downloader = appAsset.downloader;
        downloader.DownloadNessesary("atlas_word_ja");
        downloader.DownloadNessesary("atlas_shop");
        downloader.DownloadNessesary("atlas_ingame");
        downloader.DownloadNessesary("atlas_result");
        downloader.DownloadNessesary("atlas_charactericondivision");

        sysSoundSource.SourceInfo bgm = null;
        appStageParam.QuestData questData = appCommon.instance.battleInfo.questData;
        if (questData != null) {
            appStageParam.Data data = questData.GetData();
            if (data != null) {
                string key = data.GetBgmKey();
                if (!string.IsNullOrEmpty(key)) {
                    bgm = sysMonoSingleton<sysSoundManager>.instance.SearchBGM(key);
                    if (bgm != null) {
                        downloader.DownloadNessesary(bgm.name);
                    }
                }
                // The boss BGM falls back to "boss01" and the last-boss BGM to "bossLast01" when
                // the quest names none. Coroutine_DirectionBoss uses the same "boss01" fallback
                // when it plays the boss BGM.
                string def = "boss01";
                key = questData.GetBossBgm();
                if (!string.IsNullOrEmpty(key)) {
                    def = key;
                }
                bgm = sysMonoSingleton<sysSoundManager>.instance.SearchBGM(def);
                if (bgm != null) {
                    downloader.DownloadNessesary(bgm.name);
                }

                def = "bossLast01";
                key = questData.GetBossLastBgm();
                if (!string.IsNullOrEmpty(key)) {
                    def = key;
                }
                bgm = sysMonoSingleton<sysSoundManager>.instance.SearchBGM(def);
                if (bgm != null) {
                    downloader.DownloadNessesary(bgm.name);
                }
            }
        }

        // The result BGM is requested even when there is no quest data.
        bgm = sysMonoSingleton<sysSoundManager>.instance.SearchBGM("result");
        if (bgm != null) {
            downloader.DownloadNessesary(bgm.name);
        }

        appTeamPlayer[] players = this.m_Team.GetPlayers();
        if (players != null) {
            for (int i = 0; i < players.Length; i++) {
                appTeamPlayer player = players[i];
                if (player != null) {
                    // Every character in every player's description is requested, using its
                    // lower-cased asset file name.
                    appTeamPlayer.Desc.Param[] param = player.desc.ToArray();
                    for (int j = 0; j < param.Length; j++) {
                        // キャラパラメータ
                        appCharaParam.Data charaParam = appCharaParam.GetData(param[j].id);
                        if (charaParam != null) {
                            appObjectData.AssetBase asset = charaParam.GetAsset();
                            if (asset != null) {
                                downloader.DownloadNessesary(asset.GetFileName().ToLower());
                            }
                        }
                    }
                }
            }
        }

        // The far background id is read from the setting here as well; SetupMap stores it later.
        string mapFarId = MiniJSONUtil.GetSafeString(setupParam.jsonSetting, "far");
        downloader.DownloadNessesary(mapFarId);

        if (setupParam.areas != null) {
            for (int i = 0; i < setupParam.areas.Length; i++) {
                appStageSetting.AreaParam areaParam = setupParam.areas[i];
                // マップデータ
                downloader.DownloadNessesary(areaParam.mapId);
                // ギミック
                System.Collections.IList gimmick = areaParam.jsonGimmick;
                if (gimmick != null && gimmick.Count > 0) {
                    for (int j = 0; j < gimmick.Count; j++) {
                        System.Collections.IDictionary gimmickDesc = (System.Collections.IDictionary)gimmick[j];
                        if (gimmickDesc != null) {
                            // ギミックパラメータ
                            appGimmickParam.Data gimmickParam = appGimmickParam.GetData(MiniJSONUtil.GetSafeLong(gimmickDesc, "id"));
                            if (gimmickParam != null) {
                                appObjectData.AssetBase asset = gimmickParam.GetAsset();
                                if (asset != null) {
                                    downloader.DownloadNessesary(asset.GetFileName().ToLower());
                                }
                                // ジェネレーターワーク取得して、キャラ作り
                                if (gimmickParam.GetGimmickType() == appGimmick.GimmickType.GENERATOR) {
                                    // Generator gimmicks name the character they create in
                                    // work.gen.id, so that character's asset is requested too.
                                    System.Collections.IDictionary work = MiniJSONUtil.GetSafeDictionary(gimmickDesc, "work");
                                    if (work != null) {
                                        System.Collections.IDictionary gen = MiniJSONUtil.GetSafeDictionary(work, "gen");
                                        if (gen != null) {
                                            appCharaParam.Data charaParam = appCharaParam.GetData(MiniJSONUtil.GetSafeString(gen, "id"));
                                            if (charaParam != null) {
                                                asset = charaParam.GetAsset();
                                                if (asset != null) {
                                                    downloader.DownloadNessesary(asset.GetFileName().ToLower());
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // 敵
                System.Collections.IList enemy = areaParam.jsonEnemy;
                // Enemies and bosses both resolve their asset through the numeric "id" field,
                // looked up in their own parameter tables.
                if (enemy != null && enemy.Count > 0) {
                    for (int j = 0; j < enemy.Count; j++) {
                        System.Collections.IDictionary enemyDesc = (System.Collections.IDictionary)enemy[j];
                        if (enemyDesc != null) {
                            // キャラパラメータ
                            appCharaParam.Data charaParam = appCharaParam.GetData(MiniJSONUtil.GetSafeLong(enemyDesc, "id"));
                            if (charaParam != null) {
                                appObjectData.AssetBase asset = charaParam.GetAsset();
                                if (asset != null) {
                                    downloader.DownloadNessesary(asset.GetFileName().ToLower());
                                }
                            }
                        }
                    }
                }
                // ボス
                System.Collections.IList boss = areaParam.jsonBoss;
                if (boss != null && boss.Count > 0) {
                    for (int j = 0; j < boss.Count; j++) {
                        System.Collections.IDictionary bossDesc = (System.Collections.IDictionary)boss[j];
                        if (bossDesc != null) {
                            // ボスパラメータ
                            appBossParam.Data bossParam = appBossParam.GetData(MiniJSONUtil.GetSafeLong(bossDesc, "id"));
                            if (bossParam != null) {
                                appObjectData.AssetBase asset = bossParam.GetAsset();
                                if (asset != null) {
                                    downloader.DownloadNessesary(asset.GetFileName().ToLower());
                                }
                            }
                        }
                    }
                }
            }
        }

        // These two chest gimmicks are requested for every map.
        downloader.DownloadNessesary("gm_treasure_chest_00");
        downloader.DownloadNessesary("gm_treasure_chest_01");
        return true;
    }

    /// <summary>
    /// Applies the map-level data: the name, the fog switch, the far id, and one AreaInfo per
    /// AreaParam. Collision and placement data are added later in CreateElement. It then copies
    /// default fog from the current RenderSettings, loads per-area render parameters, and rebuilds
    /// the stage environment from the areas. It returns false when the map or setting JSON is
    /// missing, which leaves the map loader in LOAD_WAIT.
    /// </summary>
    private bool SetupMap(SetupParam setupParam) {
        if (setupParam.jsonMap == null) {
            appDebugMenu.LogError("マップデータが取得できません > " + setupParam.mapId);
            return false;
        }
        if (setupParam.jsonSetting == null) {
            appDebugMenu.LogError("マップ設定データが取得できません > " + setupParam.mapId);
            return false;
        }

        this.m_MapName = setupParam.mapId;
        this.m_MapId = setupParam.mapId;
        // The map id doubles as the display name unless the map JSON has a "name" key.
        if (setupParam.jsonMap.Contains("name") == true) {
            this.m_MapName = MiniJSONUtil.GetSafeString(setupParam.jsonMap, "name");
        }

        if (setupParam.jsonSetting != null && setupParam.jsonSetting.Count > 0) {
            this.m_Fog = MiniJSONUtil.GetSafeBool(setupParam.jsonSetting, "fog");
            // RenderSettings.fog is global, so this switches fog for the whole scene according to
            // the map being set up.
            RenderSettings.fog = this.m_Fog;
            this.m_MapFarId = MiniJSONUtil.GetSafeString(setupParam.jsonSetting, "far");
        }

        if (setupParam.areas != null && setupParam.areas.Length > 0) {
            this.m_AreaInfo = new AreaInfo[setupParam.areas.Length];
            for (int i = 0; i < setupParam.areas.Length; i++) {
                appStageSetting.AreaParam param = setupParam.areas[i];
                appStageSetting.AreaInfo info = new AreaInfo(this, i);
                info.areaParam = param;
                info.name = param.name;
                info.id = param.id;
                info.mapId = param.mapId;
                // 構造データは後ほど
                this.m_AreaInfo[i] = info;
            }
        }

        // Every area starts from the fog color and distances currently in RenderSettings.
        if (this.m_AreaInfo != null) {
            // フォグ
            foreach (appStageSetting.AreaInfo info in this.m_AreaInfo) {
                // デフォルト設定
                info.fog00.BaseColor = RenderSettings.fogColor;
                info.fog00.Near = RenderSettings.fogStartDistance;
                info.fog00.Far = RenderSettings.fogEndDistance;
                this.m_StageEnv.FogStartDist = RenderSettings.fogStartDistance;
                this.m_StageEnv.FogEndDist = RenderSettings.fogEndDistance;
            }

            // With fog off, near and far both become 10000, which pushes the fog range out. A
            // render block loaded just after can still replace these values.
            if (!this.m_Fog) {
                foreach (appStageSetting.AreaInfo info in this.m_AreaInfo) {
                    info.fog00.Near = 10000;
                    info.fog00.Far = 10000;
                }
            }

            // Render blocks come from stage_renders[mapId] when that entry exists, otherwise from
            // the map's own "area_param" list. Block i applies to area i, and areas beyond the
            // list's length keep the defaults set above.
            System.Collections.IList mapRenders = setupParam.jsonMapRender;
            if (setupParam.jsonMapRender == null) {
                mapRenders = MiniJSONUtil.GetSafeList(setupParam.jsonMap, "area_param");
            }
            if (mapRenders != null) {
                for (int i = 0; i < this.m_AreaInfo.Length; i++) {
                    AreaInfo info = this.m_AreaInfo[i];
                    if (i < mapRenders.Count) {
                        System.Collections.IDictionary json = (System.Collections.IDictionary)mapRenders[i];
                        if (json != null) {
                            // The prefixes select key sets inside one block: "fog", "ambient",
                            // "light00" and "light01".
                            info.fog00.Load(json, "fog");
                            info.ambient00.Load(json, "ambient");
                            info.light00.Load(json, "light00");
                            info.light01.Load(json, "light01");
                        }
                    }
                }
            }
        }

        // 環境パラメータを初期化
        this.m_StageEnv = new appStageEnvironment();
        // The environment is rebuilt for every map and set up from the complete area array, so it
        // must come after the render parameters above are loaded.
        this.m_StageEnv.Setup(this.m_AreaInfo);
        return true;
    }

    /// <summary>
    /// Drops the resource, force-unloads any pending asset request, destroys all areas, elements
    /// and the far background, and returns the map, area map and area object loaders to idle.
    /// </summary>
    public void Clear() {
        this.m_Resource = null;

        // A request is still pending here if Clear runs while an area asset load is under way.
        if (this.m_LoadRequest != null) {
            this.m_LoadRequest.Unload(true);
            this.m_LoadRequest = null;
        }

        this.DestroyAll();
        this.DestroyStageFar();

        this.m_LoadMap = string.Empty;
        this.m_LoadMapPhase = Phase.LOADED;

        this.m_LoadAreaMap.Clear();
        this.m_LoadAreaMapPhase = Phase.LOADED;

        this.m_LoadArea.Clear();
        this.m_LoadAreaPhase = Phase.LOADED;
    }

    public void Release() {
    }

    /// <summary>
    /// Returns true while a map load is pending, which makes Update stop here. LOADED destroys
    /// everything from the previous map. LOAD_MAPSETUP builds the SetupParam, requests downloads
    /// and sets up the areas. LOADING_MAP waits until appAsset is no longer busy and then clears
    /// m_LoadMap. Each call advances one step at most.
    /// </summary>
    private bool UpdateLoadMap() {
        if (!string.IsNullOrEmpty(this.m_LoadMap)) {
            switch (this.m_LoadMapPhase) {
            case Phase.LOADED:
                this.DestroyAll();
                this.m_LoadMapPhase = Phase.LOAD_MAPSETUP;
                break;

            case Phase.LOAD_MAPSETUP: {
                    SetupParam setupParam = this.LoadSetupParam(this.m_LoadMap);
                    if (!this.CheckDownload(setupParam)) {
                        // LOAD_WAIT has no case in this switch, so after a failed check or setup
                        // the loader stays here with m_LoadMap set. Update keeps returning early
                        // until Clear empties m_LoadMap and resets the phase.
                        m_LoadMapPhase = Phase.LOAD_WAIT;
                    } else if (!this.SetupMap(setupParam)) {
                        m_LoadMapPhase = Phase.LOAD_WAIT;
                    } else {
                        this.m_LoadMapPhase = Phase.LOADING_MAP;
                    }
                }
                break;

            // This is the only step that can span many calls; the two steps before it each take
            // one call.
            case Phase.LOADING_MAP:
                // データロード中
                if (appAsset.instance.IsBusy()) {
                    // 次のアセットのロードが終わるまで待機
                    return true;
                }

                // Clearing the name marks the map as loaded. IsLoaded and the wait loop in
                // Coroutine_Load both test this string.
                this.m_LoadMap = string.Empty;
                this.m_LoadMapPhase = Phase.LOADED;
                break;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Rebuilds the area at the head of m_LoadAreaMap. It releases the area's elements and stage,
    /// passes two steps that do no work, queues an asset load with stage instantiation, and then
    /// drives UpdateLoadAreaAsset itself on every call until the asset queue is empty, after which
    /// the head is dequeued. While this returns true, Update never reaches its own call to
    /// UpdateLoadAreaAsset.
    /// </summary>
    private bool UpdateLoadAreaMap() {
        if (this.m_LoadAreaMap.Count > 0) {
            int areaIndex = this.m_LoadAreaMap[0];
            appStageSetting.AreaInfo areaInfo = this.m_AreaInfo[areaIndex];
            switch (this.m_LoadAreaMapPhase) {
            case Phase.LOADED:
                areaInfo.Release();
                this.m_LoadAreaMapPhase = Phase.LOAD_AREAMAP;
                break;

            // This step and the next do no work; each only costs one Update call.
            case Phase.LOAD_AREAMAP:
                this.m_LoadAreaMapPhase = Phase.LOADING_AREAMAP;
                break;

            case Phase.LOADING_AREAMAP:
                this.m_LoadAreaMapPhase = Phase.LOAD_AREAASSET;
                break;

            case Phase.LOAD_AREAASSET:
                this.LoadAreaAsset(areaIndex, true);
                this.m_LoadAreaMapPhase = Phase.LOADING_AREAASSET;
                break;

            case Phase.LOADING_AREAASSET:
                // A false result means the whole asset queue is empty, including any entries other
                // callers added, not just this area's entry.
                if (this.UpdateLoadAreaAsset() == false) {
                    this.m_LoadAreaMap.RemoveAt(0);
                    this.m_LoadAreaMapPhase = Phase.LOADED;
                }
                break;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Loads the prefab bundle "prefabs/stage/&lt;mapId&gt;" for the head area and imports its
    /// collision lines. When the instantiate flag is set, it also creates the stage as a dummy. The
    /// request is unloaded once the stage manager reports valid. With the flag false, LOAD_STAGE is
    /// skipped and the area only receives its collision data.
    /// </summary>
    private bool UpdateLoadAreaAsset() {
        if (this.m_LoadAreaAsset.Count > 0) {
            int areaIndex = this.m_LoadAreaAsset[0];
            appStageSetting.AreaInfo areaInfo = this.m_AreaInfo[areaIndex];
            switch (this.m_LoadAreaAssetPhase) {
            case Phase.LOADED:
                // An existing stage is destroyed first only when a new one will be created from
                // this asset.
                if (this.m_LoadAreaAssetInst) {
                    this.DestroyStage(areaIndex);
                }
                this.m_LoadAreaAssetPhase = Phase.LOAD_AREAASSET;
                break;

            case Phase.LOAD_AREAASSET:
                // One request slot serves the whole queue; Clear force-unloads it if a load is
                // interrupted.
                this.m_LoadRequest = appAsset.loader.Load(true, "prefabs/stage/" + areaInfo.mapId);
                this.m_LoadAreaAssetPhase = Phase.LOADING_AREAASSET;
                break;

            case Phase.LOADING_AREAASSET:
                // 当たり判定の作成
                if (this.m_LoadRequest.isBusy == true) {
                    return true;
                }

                // The hit data is a text asset inside the same bundle. For mapId "stg_template" it
                // is read from "stg_template@Hit+GeoLine.txt".
                string hitAreaKey = areaInfo.mapId + "@Hit+GeoLine";
                System.Collections.IDictionary hitAreaJson = null;
                TextAsset hitAreaAsset = this.m_LoadRequest.LoadObject<TextAsset>(hitAreaKey + ".txt");
                if (hitAreaAsset != null) {
                    Debug.Log("loaded > " + hitAreaKey);
                    hitAreaJson = (System.Collections.IDictionary)MiniJSONUtil.Decode(hitAreaAsset.text);
                }
                if (hitAreaJson != null) {
                    System.Collections.IDictionary objs = MiniJSONUtil.GetSafeDictionary(hitAreaJson, "obj");
                    if (objs != null && objs.Count > 0) {
                        System.Collections.IDictionaryEnumerator each = objs.GetEnumerator();
                        while (each.MoveNext()) {
                            string objKey = (string)each.Key;
                            // Only the "sysHitObjectGeoLine" key is imported; any other key is
                            // logged and skipped.
                            if (objKey != "sysHitObjectGeoLine") {
                                appDebugMenu.LogError("ヒットタイプが違うので読み込めません > " + objKey);
                                continue;
                            }
                            System.Collections.IList objValue = (System.Collections.IList)each.Value;
                            if (objValue != null && objValue.Count > 0) {
                                // hitGeo is replaced only when the list has entries; otherwise the
                                // area keeps whatever lines it already had. Each list item is
                                // imported into its own line object.
                                areaInfo.hitGeo = new sysHitObjectGeoLine[objValue.Count];
                                for (int i = 0; i < objValue.Count; i++) {
                                    sysHitObjectGeoLine obj = new sysHitObjectGeoLine();
                                    if (obj != null) {
                                        obj.Import((System.Collections.IDictionary)objValue[i]);
                                        areaInfo.hitGeo[i] = obj;
                                    }
                                }
                            }
                        }
                    }
                }
                // Without instantiation the flow jumps straight to the final wait, so no stage is
                // created.
                if (this.m_LoadAreaAssetInst) {
                    this.m_LoadAreaAssetPhase = Phase.LOAD_STAGE;
                } else {
                    this.m_LoadAreaAssetPhase = Phase.LOADING_STAGE;
                }
                break;

            // The far background is created the first time any area needs a stage. The stage
            // itself is created as a dummy, because the second argument is true.
            case Phase.LOAD_STAGE:
                if (this.m_StageFar == null) {
                    this.InstantiateStageFar();
                }
                this.InstantiateStage(areaIndex, true);
                this.m_LoadAreaAssetPhase = Phase.LOADING_STAGE;
                break;

            case Phase.LOADING_STAGE:
                // Stays in this step until the stage manager reports valid; the asset request
                // stays loaded until then.
                if (!appStageManager.instance.isValid) {
                    return true;
                }

                // Unloaded without the force flag that Clear passes.
                this.m_LoadRequest.Unload();
                this.m_LoadRequest = null;

                this.m_LoadAreaAsset.RemoveAt(0);
                this.m_LoadAreaAssetPhase = Phase.LOADED;
                // Resetting the flag means that the next queued entry, unless LoadAreaAsset is
                // called again, loads only collision data.
                this.m_LoadAreaAssetInst = false;
                break;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Turns the head area of m_LoadArea into a playable area. It makes sure a real, non-dummy
    /// stage exists, waits for the stage manager, instantiates the area's elements, waits for the
    /// gimmick and character managers, and then enables control on every element of the area before
    /// dequeuing it. Coroutine_Load queues entries here and waits until this list is empty.
    /// </summary>
    private bool UpdateLoadAreaObject() {
        if (this.m_LoadArea.Count > 0) {
            int areaIndex = this.m_LoadArea[0];
            switch (this.m_LoadAreaPhase) {
            case Phase.LOADED:
                this.m_LoadAreaPhase = Phase.LOAD_STAGE;
                break;

            case Phase.LOAD_STAGE:
                if (this.m_StageFar == null) {
                    this.InstantiateStageFar();
                }
                // With dummy false, a dummy stage left by the asset loader is upgraded in place
                // rather than created again; see InstantiateStage.
                this.InstantiateStage(areaIndex, false);
                this.m_LoadAreaPhase = Phase.LOADING_STAGE;
                break;

            case Phase.LOADING_STAGE:
                // Unlike the asset loader, this breaks and still returns true, so the wait costs
                // one call per frame either way.
                if (!appStageManager.instance.isValid) {
                    break;
                }
                this.m_LoadAreaPhase = Phase.LOAD_STAGEOBJECT;
                break;

            case Phase.LOAD_STAGEOBJECT:
                this.InstantiateStageObject(areaIndex);
                this.m_LoadAreaPhase = Phase.LOADING_STAGEOBJECT;
                break;

            case Phase.LOADING_STAGEOBJECT:
                // ギミック、アクセサリのinvalidチェックはメインスレッド
                if (!appGimmickManager.instance.isValid) {
                    break;
                }
                if (!appCharaManager.instance.isValid) {
                    break;
                }

                // Control is switched on for every element of the area in a single pass, only
                // after all of them are instantiated.
                this.m_AreaInfo[areaIndex].CallElement((appObjectElement element) => {
                    element.SetCtrl(true);
                });

                this.m_LoadArea.RemoveAt(0);
                this.m_LoadAreaPhase = Phase.LOADED;
                break;
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Called every frame. The environment always updates. Then the map queue and, if areas exist,
    /// the area map, asset and object queues each get an exclusive turn in that order. The
    /// direction and load tasks update only on calls where no queue did work, so a Coroutine_Load
    /// that queues an area object load is paused until that load completes.
    /// </summary>
    public void Update() {
        if (this.m_StageEnv != null) {
            this.m_StageEnv.Update();
        }

        // While a map is loading, m_AreaInfo can be null or stale, so the area loaders are not
        // reached.
        if (this.UpdateLoadMap()) {
            return;
        }

        if (this.m_AreaInfo == null) {
            return;
        }

        if (this.UpdateLoadAreaMap()) {
            return;
        }
        if (this.UpdateLoadAreaAsset()) {
            return;
        }
        if (this.UpdateLoadAreaObject()) {
            return;
        }

        // Direction coroutines (player moves, the boss entrance) run before the load coroutine on
        // the same call.
        if (this.m_DirectionTask.isBusy) {
            this.m_DirectionTask.Update();
        }

        if (this.m_LoadTask.isBusy) {
            this.m_LoadTask.Update();
        }
    }

    /// <summary>
    /// Shifts fog by the z position of the given transform. With FogStartDist 100, FogEndDist 300
    /// and z 20, fog starts at 30 and ends at 280. Nothing changes when the map has fog off.
    /// </summary>
    public void FogUpdate(Transform transform) {
        if (this.m_Fog) {
            float speed = transform.position.z;
            RenderSettings.fogStartDistance = this.m_StageEnv.FogStartDist - speed - 50.0f;
            RenderSettings.fogEndDistance = this.m_StageEnv.FogEndDist - speed;
        }
    }

    /// <summary>
    /// Runs inside m_LoadTask, queued by LoadNextArea, and moves the team from areaInfo to the next
    /// area. The local team settles clear time and scores; connected or cloned teams wait for the
    /// host's values. Then the old area is emptied, the next area's objects are loaded, players and
    /// camera move, and play resumes. It ends early when the local player retires or goes home
    /// while waiting for GAMING state, leaving players frozen and the battle paused.
    /// </summary>
    public System.Collections.IEnumerator Coroutine_Load(appStageSetting.AreaInfo areaInfo) {
        // Null when areaInfo is the last area. LoadNextArea queues this coroutine only when a next
        // area exists, and later steps read nextAreaInfo.index.
        appStageSetting.AreaInfo nextAreaInfo = this.GetAreaInfo(areaInfo.index + 1);
        // 戦闘中無敵
        this.m_Team.CallPlayerObject((appObject obj) => {
            // Players are made invincible for the whole transition. The final step restores a
            // short 0.5 invincibility.
            obj.SetInvin(float.MaxValue);
        });

        // チュートリアル処理
        appGimmickTutorial tutorial = null;
        // Tutorial only: the element with this fixed id supplies the tutorial gimmick whose view
        // is pushed before the transition, if that view has not been shown yet.
        if (appCommon.instance.battleInfo.isTutorial) {
            appObjectElement teleport1 = areaInfo.FindElementFromID(22410126);
            if (teleport1 != null && teleport1.hasOwner) {
                tutorial = teleport1.GetOwner() as appGimmickTutorial;
            }
        }
        if (tutorial != null && !tutorial.IsExecultion()) {
            tutorial.PushTutorialView();
            yield return null;
        }

        // 移動メッセージを含むUIが出終わるまで待機
        while (!appTeamManager.localPlayer.IsState(appTeamPlayer.State.GAMING)) {
            // Waits for the local player to be in GAMING state again. A RETIRE or BACKHOME state
            // abandons the transition before loading is set.
            appTeamPlayer.State state = appTeamManager.localPlayer.GetState();
            if (state == appTeamPlayer.State.RETIRE || state == appTeamPlayer.State.BACKHOME) {
                yield break;
            }
            yield return null;
        }

        // From here IsLocalAreaLoad reports true, until loading is cleared near the end.
        areaInfo.loading = true;

        // Local team: pause the battle and settle timing. A leader records the clear time and
        // raises the wave-clear and master-score events; others wait for the leader's time.
        if (this.m_Team.isLocal) {
            appCommon.instance.battleInfo.isPause = true;

            // タイムアタック計測ストップ
            if (appTeamManager.localPlayer.IsLeader()) {
                float clearTime = appCommon.instance.GetBattleTime();
                areaInfo.SetClearTime(clearTime);

                appBattleEvent.instance.GameEventWaveClear(this.m_Team.GetIndex(), areaInfo.index, clearTime);
                appBattleEvent.instance.MasterScore_HostOnly(areaInfo.index);
            } else {
                // ホスト待機
                while (areaInfo.GetClearTime() == 0.0f) {
                    // A clear time of 0 means not yet known. The loop ends once SetClearTime or
                    // SetAreaTime stores a non-zero value for this area.
                    yield return null;
                }
            }

            // スコアが全プレイヤー反映されるまで待機
            List<appTeamPlayer> playerList = appTeamManager.instance.GetPlayerList();
            // The player count is taken once. The loop repeats each frame until every non-null
            // player reports a fixed score for this area.
            int listCount = playerList.Count;
            while(true){
                bool isBreak = true;
                for(int i=0; i<listCount; i++) {
                    if(playerList[i] == null) {
                        continue;
                    }
                    if(playerList[i].IsEnableFixedScore(areaInfo.index) == false) {
                        isBreak = false;
                        break;
                    }
                }
                if(isBreak == true) {
                    break;
                }
                yield return null;
            }

            // 終了
            sysMonoSingleton<sysSecurityLog>.instance.EndWave(this.GetAreaInfo(this.m_CurrentAreaIndex));
        } else if (this.m_Team.IsConnected() || this.m_Team.IsClone()) {
            // Remote players stop taking network updates during the transition. The end of this
            // coroutine turns them back on for teams that are not local.
            this.m_Team.CallPlayerObject<appCharaMultiPlayer>((appCharaMultiPlayer obj) => {
                obj.SetMultiReceive(false);
            });
            // ホスト待機
            while (areaInfo.GetClearTime() == 0.0f) {
                yield return null;
            }

            // スコアが全プレイヤー反映されるまで待機
            List<appTeamPlayer> playerList = appTeamManager.instance.GetPlayerList();
            int listCount = playerList.Count;
            while(true){
                bool isBreak = true;
                for(int i=0; i<listCount; i++) {
                    if(playerList[i] == null) {
                        continue;
                    }
                    if(playerList[i].IsEnableFixedScore(areaInfo.index) == false) {
                        isBreak = false;
                        break;
                    }
                }
                if(isBreak == true) {
                    break;
                }
                yield return null;
            }
        }

        // 気象終了
        this.OffWeather();
        // If the area's boss has the escape option, the local team waits until the boss object
        // reports isEscape or the element loses its owner.
        if (this.m_Team.isLocal) {
            appCharaElement boss = areaInfo.GetBossElement();
            if (boss != null && boss.IsOption(appObjectElement.OPTION_ESCAPE)) {
                while (boss.hasOwner) {
                    appCharaBoss bossObj = boss.GetOwner() as appCharaBoss;
                    if (bossObj != null && bossObj.isEscape) {
                        break;
                    }
                    yield return null;
                }
            }
        }

        // 敵がいたら倒す
        areaInfo.CallElement((appObjectElement element) => {
            // Every element still alive is killed, and its drops are disabled so clearing the area
            // gives no loot.
            if (element.isAlive) {
                element.SetLife(0, true);
                element.SetOption(appObjectElement.OPTION_DROPDISABLE);
            }
        });
        // Fully freezes the players: invincible, action-paused, ignoring walls, unable to take or
        // deal hits, debuffs cleared and condition timers paused. The end of this coroutine
        // reverses all of these.
        this.m_Team.CallPlayerObject((appObject obj) => {
            obj.SetInvin(float.MaxValue);
            obj.SetActionPause(true);
            obj.SetHitCheckWall(false);
            obj.SetDamageHitEnable(false);
            obj.SetAttackHitEnable(false);
            obj.condition.ClearDebuff();
            obj.condition.SetPause(true);
        });
        appTeamManager.localTeam.StartEnergyBombDirectionMode();

        // 移動誘導開始
        yield return null;

        // Waits for any tutorial view to close, then ends the fever cut-in and waits until it
        // reports finished.
        appGameScene scene = sysSceneManager.instance.current as appGameScene;
        if (scene != null) {
            // チュートリアルUIが完全に閉じるまで待機
            while(scene.viewController.GetCurrentView<appGameTutorialView>() != null) {
                yield return null;
            }

            // フィーバータイムを強制的に終了させる
            appGameMainView view = scene.viewController.GetView("gameMain") as appGameMainView;
            // The main game view may be absent; in that case no cut-in wait happens.
            if (view != null) {
                view.EndCutin();
                // 演出が終わるまで待機
                while(!view.IsEndCutin()) {
                    yield return null;
                }
            }
        }

        // The cheer banner starts here and is ended in Coroutine_DirectionMoveNextArea after the
        // move.
        if (appUICheerController.instance != null && this.m_Team.isLocal) {
            appUICheerController.instance.StartCheer();
        }

        // 移動確認
        if (this.m_Team.isLocal) {
            // Checkpoint records. An escaping boss records a multi-local escape when other players
            // are active and a solo escape otherwise. A non-escaping boss records one only when
            // others are active. Without a boss, the clear time for the next checkpoint is stored
            // and broadcast to the other players.
            appCharaElement boss = areaInfo.GetBossElement();
            if (boss != null) {
                if (boss.IsOption(appObjectElement.OPTION_ESCAPE)) {
                    // ローカルマルチタイムアップ状態
                    bool isActiveOther = appTeamManager.instance.IsActiveOtherPlayers();
                    if (isActiveOther) {
                        appTeamManager.localTeam.EnableCheckPointBossEscapeMultiLocal(areaInfo.index, boss.GetLifeMax());
                    } else {
                        appTeamManager.localTeam.EnableCheckPointBossEscapeSolo();
                    }
                } else {
                    // 他にプレイヤーが残っている場合
                    bool isActiveOther = appTeamManager.instance.IsActiveOtherPlayers();
                    if (isActiveOther) {
                        appTeamManager.localTeam.EnableCheckPointBossEscapeMultiLocal(areaInfo.index, boss.GetLifeMax());
                    }
                }
            } else {
                // CP遷移
                appTeamManager.localTeam.AddCheckPointClearTime(areaInfo.index + 1, (float)appCommon.instance.battleInfo.timer);
                appBattleEvent.instance.CheckPointFlag(appBattleEvent.ReceiverGroup.OTHERS, nextAreaInfo.index, appTeamManager.localTeam.GetIndex(), (float)appCommon.instance.battleInfo.timer);
            }
            // wave推移ロード画面
            NGUILoading.Create("loading");
        }
        // The current index moves before the next area is loaded, so the camera and wall getters
        // called later refer to the new area.
        this.m_CurrentAreaIndex = nextAreaInfo.index;

        // ウェーブ開始
        if (this.m_Team.isLocal) {
            sysMonoSingleton<sysSecurityLog>.instance.StartWave(this.GetAreaInfo(this.m_CurrentAreaIndex));
        }

        // エリア読み込み開始
        int procPhase = 100;
        // Drives a two-phase wait, 100 and then 110, ending when procPhase becomes -1.
        float timer = 0.0f;
        do {
            timer += sysTimerManager.DeltaTime;

            switch (procPhase) {
            // Queues the next area's object load. If no next area exists the loop ends at once
            // without loading anything.
            case 100:
                // 次の次があれば
                if (areaInfo.index + 1 < this.GetAreaNum()) {
                    this.LoadAreaObject(nextAreaInfo.index);
                    procPhase = 110;
                } else {
                    appDebugMenu.LogWarning("エリア数を超えてロードしようとしています");
                    procPhase = -1;
                }
                break;

            // Stays here until timer passes 2.0 and the map, area map, asset and object queues are
            // all empty.
            case 110:
                timer += sysTimerManager.DeltaTime;
                // 移動演出のため最低2秒は待つ。
                if (timer < 2.0f) {
                    break;
                }

                // ロード中なのか。
                if (!string.IsNullOrEmpty(this.m_LoadMap)) {
                    break;
                }
                if (this.m_LoadAreaMap.Count > 0) {
                    break;
                }
                if (this.m_LoadAreaAsset.Count > 0) {
                    break;
                }
                if (this.m_LoadArea.Count > 0) {
                    break;
                }
                procPhase = -1;
                break;
            }

            yield return null;
        } while (procPhase != -1);

        // Until GAMING state returns, the action pause is lifted every frame; it is applied again
        // once the wait ends.
        while (!appTeamManager.localPlayer.IsState(appTeamPlayer.State.GAMING)) {
            this.m_Team.CallPlayerObject((appObject obj) => {
                obj.SetActionPause(false);
            });
            yield return null;
        }

        this.m_Team.CallPlayerObject((appObject obj) => {
            obj.SetActionPause(true);
        });

        // クリア時の自分の順位を確定
        if (this.m_Team.isLocal) {
            // Polls the rank for up to 10 seconds of Time.deltaTime and stops early once
            // CalcAreaRankWaiting returns a positive rank. After a timeout the coroutine continues
            // regardless.
            timer = 0;
            int rank = 1;
            while(timer < 10.0f) {
                timer += Time.deltaTime;
                rank = this.m_Team.CalcAreaRankWaiting(areaInfo.index);
                if(rank > 0) {
                    break;
                }
                yield return null;
            }
            
            // ソートが終わったら閉じる演出
            NGUIWindowBase window = NGUILoading.instance.Disactivate();
            // The loading screen is destroyed only when its close animation raises EVENT_CLOSED.
            if (window != null) {
                window.AddEvent(NGUIWindowBase.EVENT_CLOSED, delegate(NGUIWindowBase.EventDesc e){
                    NGUILoading.Destroy();
                });
            }

            // Starts a blended environment change from the previous area to the next, and widens
            // the camera range to ±10000 before the move.
            this.UpdateAreaEnv(nextAreaInfo.index, false);
            this.ResetCameraRange();

            // With on true, only the stages around the new area are shown; the stages beyond them
            // stay as they were.
            UpdateStageDisp(nextAreaInfo.index, true);
        }

        // ブロック位置更新
        this.UpdateWallPos();

        // カメラ移動
        this.DirectionMoveNextArea(areaInfo, nextAreaInfo);

        // True only when the old area has no final-target boss and the next area has one. For
        // example, moving from a mob wave into the last boss area raises the boss alert
        // checkpoint.
        bool isBossNew = !IsBossFinalTargetInArea(areaInfo) && IsBossFinalTargetInArea(nextAreaInfo) == true;
        // DirectionBoss sets m_BossElementCurrent at once, so the move coroutine started just
        // before already sees the next area's boss when it finishes.
        this.DirectionBoss(nextAreaInfo.index, isBossNew);

        // 終わるまで待機
        while (this.IsDirection()) {
            yield return null;
        }

        // プレイヤー全員動いてから
        while (!appTeamManager.localPlayer.IsState(appTeamPlayer.State.GAMING)) {
            // A second GAMING wait after the directions. As before, RETIRE or BACKHOME abandons
            // the remaining steps.
            appTeamPlayer.State state = appTeamManager.localPlayer.GetState();
            if (state == appTeamPlayer.State.RETIRE || state == appTeamPlayer.State.BACKHOME) {
                yield break;
            }
            yield return null;
        }

        // Clears the flag so IsLocalAreaLoad drops back to false.
        areaInfo.loading = false;
        if (this.m_Team.isLocal) {
            // The local team backs up battle info and unpauses before recording the wave start.
            appCommon.instance.battleInfo.TakeBackup();
            appCommon.instance.battleInfo.isPause = false;
        
            // The wave number is one-based: entering index 2 of 5 areas records wave 3 of 5.
            appTeamManager.localTeam.AddCheckPointWaveStart(nextAreaInfo.index + 1, GetAreaNum());

            // Hides every stage except those next to the new current area.
            UpdateStageDisp(GetCurrentAreaIndex(), false);
            
            // The leader marks the area ready and broadcasts the wave start. Other players wait
            // for the ready flag, which SetAreaReady sets.
            if (appTeamManager.localPlayer.IsLeader()) {
                this.m_Team.SetAreaReady(nextAreaInfo.index);
                appBattleEvent.instance.GameEventWaveStart(this.m_Team.GetIndex(), nextAreaInfo.index);
            } else {
                // ホスト待機
                while (!nextAreaInfo.GetReady()) {
                    yield return null;
                }
            }
        } else if (this.m_Team.IsConnected() || this.m_Team.IsClone()) {
            // ホスト待機
            while (!nextAreaInfo.GetReady()) {
                yield return null;
            }
        }

        // 演出開始
        sysInputManager.Enable();
        // Weather is switched on for the new current area; it was switched off before the old area
        // was cleared.
        this.OnWeather();  // 気象開始

        // Camera positions are registered again after the move, for energy bombs and for
        // projectiles.
        appTeamManager.localTeam.RegistEnergyBombCameraPos();
        if (appProjectileManager.instance != null) {
            appProjectileManager.instance.RegistCameraPos();
        }

        // ポーズ解除
        nextAreaInfo.CallObject((appObject obj) => {
            // Lifts the action and gambit pauses on the next area's objects.
            obj.SetActionPause(false);
            obj.SetGambitPause(false);
        });
        this.m_Team.CallPlayerObject((appObject obj) => {
            // Reverses the freeze applied above, leaving 0.5 of invincibility.
            obj.SetInvin(0.5f);
            obj.SetActionPause(false);
            obj.SetHitCheckWall(true);
            obj.SetDamageHitEnable(true);
            obj.SetAttackHitEnable(true);
            obj.condition.SetPause(false);
        });
        // Remote players take network updates again; local players instead start their wave bonus.
        if (!this.m_Team.isLocal) {
            this.m_Team.CallPlayerObject<appCharaMultiPlayer>((appCharaMultiPlayer obj) => {
                obj.SetMultiReceive(true);
            });
        } else {
            this.m_Team.CallPlayer((appTeamPlayer player) => {
                player.StartWaveBonus();
            });
        }

        // ステージ起伏、コリジョン無効化
        if (areaInfo.stage != null) {
            // Collision of the old stage's terrain is turned off once players have left it.
            areaInfo.stage.SetGeoHitEnable(false);
        }
        yield break;
    }

    /// <summary>
    /// The object must be an IDictionary; the cast throws otherwise.
    /// </summary>
    public void SetResource(object res) {
        m_Resource = (System.Collections.IDictionary)res;
    }

    /// <summary>
    /// Collects everything the map needs into a SetupParam. It finds the map in "stage_maps" by id,
    /// takes its "setting" block, takes the render list from "stage_renders" keyed by map id, and
    /// then, for each id in the map's "area" list, looks up the block in "stage_blocks". Anything
    /// not found stays null, and CheckDownload and SetupMap check for that.
    /// </summary>
    private SetupParam LoadSetupParam(string mapId) {
        SetupParam setupParam = new SetupParam();

        setupParam.mapId = mapId;
        System.GC.Collect();
        if (this.m_Resource != null) {
            System.Collections.IList jsonStageDescs = MiniJSONUtil.GetSafeList(this.m_Resource, "stage_maps");
            if (jsonStageDescs != null) {
                // Finds the entry whose "id" equals mapId.
                setupParam.jsonMap = MiniJSONUtil.SearchDictionary(jsonStageDescs, "id", mapId);
            }
            if (setupParam.jsonMap != null) {
                setupParam.jsonSetting = MiniJSONUtil.GetSafeDictionary(setupParam.jsonMap, "setting");
            }
            // ステージ表示設定
            System.Collections.IDictionary jsonstageLayerDescs = MiniJSONUtil.GetSafeDictionary(this.m_Resource, "stage_renders");
            if (jsonstageLayerDescs != null) {
                // Render lists are keyed directly by map id, not searched by an id field.
                setupParam.jsonMapRender = MiniJSONUtil.GetSafeList(jsonstageLayerDescs, mapId);
            }
        }

        if (setupParam.jsonMap != null) {
            System.Collections.IList areaIds = MiniJSONUtil.GetSafeList(setupParam.jsonMap, "area");
            if (areaIds != null && areaIds.Count > 0) {
                setupParam.areas = new AreaParam[areaIds.Count];
                System.Collections.IDictionary stageMapDesc = null;
                for (int i = 0; i < areaIds.Count; i++) {
                    AreaParam areaParam = setupParam.areas[i] = new AreaParam();
                    // Area ids can be strings or numbers. Numbers are read as long and converted,
                    // so 1001 and "1001" produce the same id string.
                    System.Type type = areaIds[i].GetType();
                    if (type == sysUtil.TYPE_STRING) {
                        areaParam.id = MiniJSONUtil.GetString(areaIds, i);
                    } else {
                        areaParam.id = MiniJSONUtil.GetSafeLong(areaIds, i).ToString();
                    }

                    if (this.m_Resource != null) {
                        // Each area id is looked up in "stage_blocks" by its "id" field.
                        System.Collections.IList areaList = MiniJSONUtil.GetSafeList(this.m_Resource, "stage_blocks");
                        if (areaList != null) {
                            stageMapDesc = MiniJSONUtil.SearchDictionary(areaList, "id", areaParam.id);
                        }
                    }
                    if (stageMapDesc != null) {
                        // The area name falls back to the area id when the block has no "name".
                        areaParam.name = MiniJSONUtil.GetSafeString(stageMapDesc, "name", areaParam.id);
                        string mapasset = MiniJSONUtil.GetSafeString(stageMapDesc, "map");

                        // The template block and the seventeen numbered plane maps all load the
                        // shared "stg_template" prefab; every other map name is used as it stands.
                        if (mapasset == "template_block") { mapasset = "stg_template"; }
                        else if (mapasset == "STG_00001_plane") { mapasset = "stg_template"; }
                        else if (mapasset == "STG_00002_plane") { mapasset = "stg_template"; }
                        else if (mapasset == "STG_00003_plane") { mapasset = "stg_template"; }
                        else if (mapasset == "STG_00004_plane") { mapasset = "stg_template"; }
                        else if (mapasset == "STG_00005_plane") { mapasset = "stg_template"; }
                        else if (mapasset == "STG_00006_plane") { mapasset = "stg_template"; }
                        else if (mapasset == "STG_00007_plane") { mapasset = "stg_template"; }
                        else if (mapasset == "STG_00008_plane") { mapasset = "stg_template"; }
                        else if (mapasset == "STG_00009_plane") { mapasset = "stg_template"; }
                        else if (mapasset == "STG_00010_plane") { mapasset = "stg_template"; }
                        else if (mapasset == "STG_00011_plane") { mapasset = "stg_template"; }
                        else if (mapasset == "STG_00012_plane") { mapasset = "stg_template"; }
                        else if (mapasset == "STG_00013_plane") { mapasset = "stg_template"; }
                        else if (mapasset == "STG_00014_plane") { mapasset = "stg_template"; }
                        else if (mapasset == "STG_00015_plane") { mapasset = "stg_template"; }
                        else if (mapasset == "STG_00016_plane") { mapasset = "stg_template"; }
                        else if (mapasset == "STG_00017_plane") { mapasset = "stg_template"; }

                        // UpdateLoadAreaAsset builds "prefabs/stage/<mapId>" from this, and
                        // CheckDownload requests it by the same name.
                        areaParam.mapId = mapasset;

                        // マップデスク
                        areaParam.jsonDesc = MiniJSONUtil.GetSafeDictionary(stageMapDesc, "desc");

                        // ギミック
                        areaParam.jsonGimmick = MiniJSONUtil.GetSafeList(stageMapDesc, "gimmick");

                        // 敵
                        areaParam.jsonEnemy = MiniJSONUtil.GetSafeList(stageMapDesc, "enemy");

                        // ボス
                        areaParam.jsonBoss = MiniJSONUtil.GetSafeList(stageMapDesc, "boss");
                    }
                }
            }
        }

        return setupParam;
    }

    /// <summary>
    /// Only records the name; Update performs the load over the following calls. Setting an empty
    /// name means no map load is pending.
    /// </summary>
    public void LoadMap(string mapName) {
        this.m_LoadMap = mapName;
    }

    /// <summary>
    /// Queues every area for a full rebuild, in index order. m_AreaInfo must be set.
    /// </summary>
    public void LoadAreaMap() {
        for (int i = 0; i < this.m_AreaInfo.Length; i++) {
            this.m_LoadAreaMap.Add(i);
        }
    }

    /// <summary>
    /// Each call sets the shared instantiate flag, so it applies to whichever queued entry is
    /// processed next.
    /// </summary>
    public void LoadAreaAsset(int areaIndex, bool instantiate) {
        this.m_LoadAreaAssetInst = instantiate;
        this.m_LoadAreaAsset.Add(areaIndex);
    }

    public void LoadAreaObject(int areaIndex) {
        this.m_LoadArea.Add(areaIndex);
    }

    /// <summary>
    /// Queues Coroutine_Load only when nothing is loading and areaIndex is not the last area;
    /// otherwise it returns false and queues nothing.
    /// </summary>
    public bool LoadNextArea(int areaIndex) {
        if (this.IsLoaded()) {
            appStageSetting.AreaInfo areaInfo = this.GetAreaInfo(areaIndex);
            if (areaInfo.index + 1 < this.GetAreaNum()) {
                this.m_LoadTask.Add(this.Coroutine_Load(areaInfo));
                return true;
            }
        } else {
            // ロードしていないのにロードもdださない。
        }
        return false;
    }

    /// <summary>
    /// The inverse of IsLoaded.
    /// </summary>
    public bool IsLoad() {
        return !this.IsLoaded();
    }

    /// <summary>
    /// True only when there is no map name pending, the area map, asset and object queues are all
    /// empty, and the load task is idle.
    /// </summary>
    public bool IsLoaded() {
        if (!string.IsNullOrEmpty(this.m_LoadMap)) {
            return false;
        }

        if (this.m_LoadAreaMap.Count > 0) {
            return false;
        }

        if (this.m_LoadAreaAsset.Count > 0) {
            return false;
        }

        if (this.m_LoadArea.Count > 0) {
            return false;
        }

        if (this.m_LoadTask.isBusy) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks only the load coroutine, ignoring the queues.
    /// </summary>
    public bool IsTaskLoaded() {
        if (this.m_LoadTask.isBusy) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Runs one character to the next area's base position. It clears debuffs and attack info,
    /// stops player control, forces the character to the ground, dashes right until its x reaches
    /// the target, then idles. It only moves rightward, so a character already at or past the
    /// target skips the run.
    /// </summary>
    public System.Collections.IEnumerator Coroutine_DirectionMoveNextArea_Player(appChara obj, appStageSetting.AreaInfo areaInfo) {
        obj.condition.ClearDebuff();
        obj.ClearAttackInfo();
        obj.element.SetOperationType(appObject.OperationType.STOP);
        // A ground-mode character that is not yet standing on the floor gets a single frame, not a
        // loop, before being forced to the ground.
        if (obj.isGroundMode && !obj.IsFloorHitResult()) {
            yield return null;
        }
        obj.SetForceGround(true);
        // 移動リミットまできたら終わる
        float moveX = areaInfo.GetBasePos() + obj.GetObjectLayer().offset.x;
        // The target x is the area's base position plus the object layer offset, and GetGroupPos
        // offsets it for this member of the group.
        Vector3 movePos = obj.GetPlayer().GetGroupPos(obj.element, new Vector3(moveX, 0, 0));
        float dist = movePos.x - obj.GetPos().x;
        // Speed scales with distance and is clamped to 0.5 to 4. A distance of 10 gives 2.0, a
        // distance of 1 gives 0.5, and a distance of 30 gives 4.
        float speed = dist / 5.0f;
        if (speed < 0.5f) {
            speed = 0.5f;
        } else if (speed > 4.0f) {
            speed = 4.0f;
        }
        // Maps speed 0.5 to 4 onto an animation speed of 0.5 to 1.0. For speed 2.0 that is 0.5 +
        // 1.5 / 3.5 × 0.5 ≈ 0.71.
        float mtnSpeed = 0.5f + (speed - 0.5f) / 3.5f * 0.5f;
        obj.PlayAnim(appCharaAnim.DASH, mtnSpeed, true);
        // The random spread of 0.95 to 1.1 is applied after the animation speed is fixed, so
        // characters move at slightly different rates with the same animation.
        speed *= obj.Random.Range(0.95f, 1.1f);
        if (obj.GetAnim() == appCharaAnim.DASH) {
            obj.CreateEffect_Dash("eff_dashA", null, Vector3.left);
        }
        bool smokeEffect = false;
        while (obj.GetPos().x < movePos.x) {
            // 走りのアニメ付けを忘れるからここで対応
            if (obj.GetAnim() != appCharaAnim.DASH) {
                obj.PlayAnim(appCharaAnim.DASH, mtnSpeed, true);
            }
            obj.SetFowardSpeed(obj.GetMoveSpeed() * speed);
            obj.SetDispDircRight();
            obj.SetMoveDirc(obj.GetDispDirc());

            // 足の煙
            if (obj.isGroundMode) {
                // The foot smoke effect is spawned once per animation loop: the flag resets when
                // the loop ends.
                if (obj.GetAnim() == appCharaAnim.RUN || obj.GetAnim() == appCharaAnim.DASH) {
                    if (!smokeEffect) {
                        smokeEffect = true;
                        obj.CreateEffect_FootSmoke();
                    }
                    if (obj.IsAnimLoopEnd()) {
                        smokeEffect = false;
                    }
                }
            }
            yield return null;
        }
        // The group member in multiplayer also updates its move point to its base layer position.
        obj.PlayAnim(appCharaAnim.NUT, 1f, true);
        obj.SetForceGround(false);
        appCharaMultiPlayer multiObj = obj as appCharaMultiPlayer;
        if (multiObj != null) {
            multiObj.SetMovePoint(multiObj.GetBaseObjectLayerPos());
        }
    }

    /// <summary>
    /// The camera-side part of the move. For the local team it waits out one frame and any camera
    /// interpolation, records a ranking or wave-moving checkpoint, and heals the local player. Then
    /// every player runs Coroutine_DirectionMoveNextArea_Player; once all have finished, the camera
    /// range and zoom are updated and the cheer banner ends.
    /// </summary>
    public System.Collections.IEnumerator Coroutine_DirectionMoveNextArea(appStageSetting.AreaInfo currentArea, appStageSetting.AreaInfo nextArea) {
        if (this.m_Team.isLocal) {
            // フレーム待ち
            bool nut_wait = false;
            // nut_wait becomes true when any player's action type is not 1. Exactly one frame is
            // then waited; the code does not wait until the players reach that state.
            this.m_Team.CallPlayerObject((appObject obj) => {
                if (obj.GetActionType() != 1) {
                    nut_wait = true;
                }
            });
            if (nut_wait == true) {
                yield return null;
            }
            // Waits until the camera operator stops interpolating, logging a warning every frame
            // it waits.
            while (appCameraOperator.instance.isInterp == true) {
                appDebugMenu.LogWarning("wait interp");
                yield return null;
            }

            // CP遷移
            bool isActiveOther = appTeamManager.instance.IsActiveOtherPlayers();
            // The ranking checkpoint is used only when other players are active and the area had
            // no boss; every other case records wave moving.
            bool isBossWave = (currentArea.GetBossElement() != null) ? true : false;
            if(isActiveOther && isBossWave == false) {
                appTeamManager.localTeam.AddCheckPointRanking(currentArea.index);
            } else {
                appTeamManager.localTeam.AddCheckPointWaveMoving(currentArea.index);
            }

            float recoverRate = 0.5f;

            if (appCommon.instance.battleInfo.questData != null) {
                appStageParam.Data stageData = appCommon.instance.battleInfo.questData.GetData();
                if (stageData != null && stageData.GetCategory() == appCommonParam.StageCategory.HARD) {
                    // ハードクエストの時はHP回復量を30％にする
                    recoverRate = 0.3f;
                }
            }

            // HP回復
            appTeamPlayer localPlayer = appTeamManager.localPlayer;
            // Heals part of the missing life. With life 40, max 100 and rate 0.5 the result is 70;
            // on a hard quest, at 0.3, it is 58.
            float afterLife = localPlayer.GetLife() + (localPlayer.GetLifeMax() - localPlayer.GetLife()) * recoverRate;
            localPlayer.SetLife(afterLife);
            appSoundManager.instance.PlaySE("recoverLife");
        }

        // Each player gets its own move coroutine, so players run in parallel and finish at
        // different times.
        this.m_Team.CallPlayerObject((appObject obj) => {
            obj.AddDirection(this.Coroutine_DirectionMoveNextArea_Player(obj as appCharaPlayer, nextArea));
        });

        // Polls every frame until no player has a direction running.
        bool isEnd = true;
        while (true) {
            isEnd = true;
            this.m_Team.CallPlayerObject((appObject obj) => {
                if (obj.IsDirection()) {
                    isEnd = false;
                }
            });
            if (isEnd) {
                break;
            }
            yield return null;
        }
        // The current index already points at the next area, so the range and zoom are taken from
        // it.
        if (this.m_Team.isLocal) {
            this.UpdateCameraRange();
            this.UpdateCameraZoom(false);

            // 応援横断幕を再表示
            if (appUICheerController.instance != null) {
                appUICheerController.instance.EndCheer();
            }
        }

        // Reports a boss-free wave only on the local team. A boss found by DirectionBoss
        // suppresses this call.
        if (this.m_BossElementCurrent == null && this.m_Team.isLocal) {
            appGameScene.OnWaveMoveEnd_BossNone();
        }

        yield break;
    }

    /// <summary>
    /// The boss entrance, in three phases. Phase 0 raises the alert, plays the sound and BGM for a
    /// final-target boss on the local team. Phase 10 forces the boss to start acting once more than
    /// a second has passed. Phase 20 waits until the boss is hidden or in action type 1 and no boss
    /// alert remains. On the last area of the tutorial quest it then raises the energy bomb level
    /// to its maximum.
    /// </summary>
    public System.Collections.IEnumerator Coroutine_DirectionBoss(appStageSetting.AreaInfo areaInfo, bool isNew) {
        // m_BossElementCurrent must be set here; DirectionBoss queues this coroutine only after
        // assigning a non-null boss.
        appCharaBoss boss = this.m_BossElementCurrent.GetOwner() as appCharaBoss;
        int procPhase = 0;
        float timer = 0.0f;
        appGameCameraActView camActView = null;

        if (boss == null) {
            yield break;
        }
        // The boss's revive count is reset at the start of each entrance.
        boss.bossElem.reviveNum = 0;

        do {
            timer += sysTimerManager.DeltaTime;

            switch (procPhase) {
            case 0:
                // Only the local team raises alerts, sends the checkpoint and plays boss audio.
                // The alert checkpoint is added only when isNew is true.
                if (this.m_Team.isLocal) {
                    float timer2 = (float)appCommon.instance.battleInfo.timer;
                    appBossElement bossElm = boss.element as appBossElement;
                    if (bossElm != null && bossElm.IsFinalTargetBoss) {
                        if (isNew) {
                            m_Team.AddCheckPointBossAppearAlert();
                        }
                        appBattleEvent.instance.CheckPointBossAppear(appBattleEvent.ReceiverGroup.OTHERS, boss.elementBase, timer2);
                        appSoundManager.instance.PlaySE("bossAppear");

                        string bgmKey = "boss01";
                        appStageParam.QuestData questData = appCommon.instance.battleInfo.questData;
                        if (questData != null) {
                            string key = questData.GetBossBgm();
                            if (!string.IsNullOrEmpty(key)) {
                                bgmKey = key;
                            }
                        }
                        appSoundManager.instance.PlayBGM(bgmKey);
                    }
                    appGameScene.OnBossAppear(true);
                }
                timer = 0.0f;
                procPhase = 10;
                break;

            // The timer was reset to 0 when leaving phase 0, so this starts the boss a little over
            // one second later.
            case 10: // ちょっと待つ
                // 演出開始
                if (timer > 1.0f) {
                    if (camActView == null || camActView.IsEndCameraAct()) {
                        boss.RequestStartActionForce();
                        procPhase = 20;
                    }
                }
                break;

            // Finishes only when the boss is either not displayed or in action type 1, and the
            // boss alert is no longer showing.
            case 20: // ボスの動作中
                if (boss.isEnableDisp == false || boss.GetActionType() == 1) {
                    // ボス出現通知が終わるまで待つ
                    if(m_Team.IsBossApperAlert() == false) {
                        this.m_BossElementCurrent = boss.element;
                        procPhase = -1;
                    }
                }
                break;
            }

            yield return null;
        } while (procPhase != -1);

        // Applies only on the final area, only for the local team, and only when the quest id
        // equals the tutorial quest id.
        if (areaInfo.index == this.GetAreaNum() - 1 && this.m_Team.isLocal && appCommon.instance.battleInfo.questData != null) {
            long questId = appCommon.instance.battleInfo.questData.GetIdToLong();

            if (questId == appPlayerPrefs.tutorialQuestId) {
                m_Team.SetEnergyBombLevelMax();
            }
        }

        yield break;
    }

    /// <summary>
    /// Queues the move direction whenever nextArea has a valid index; returns false otherwise.
    /// </summary>
    public bool DirectionMoveNextArea(appStageSetting.AreaInfo currentArea, appStageSetting.AreaInfo nextArea) {
        if (nextArea.index < this.GetAreaNum()) {
            this.m_DirectionTask.Add(this.Coroutine_DirectionMoveNextArea(currentArea, nextArea));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sets m_BossElementCurrent from the area's boss, or to null when the area does not exist or
    /// has no boss. The entrance coroutine is queued only for a non-null boss.
    /// </summary>
    public bool DirectionBoss(int areaIndex, bool isNew) {
        appStageSetting.AreaInfo areaInfo = this.GetAreaInfo(areaIndex);
        if (areaInfo != null) {
            this.m_BossElementCurrent = areaInfo.GetBossElement();
            if (this.m_BossElementCurrent != null) {
                this.m_DirectionTask.Add(this.Coroutine_DirectionBoss(areaInfo, isNew));
                return true;
            }
        } else {
            this.m_BossElementCurrent = null;
        }
        return false;
    }

    /// <summary>
    /// True while any move or boss direction is still running.
    /// </summary>
    public bool IsDirection() {
        return this.m_DirectionTask.isBusy;
    }

    /// <summary>
    /// Builds one area from its JSON. It reads bounds and camera values from "desc", clamps them
    /// against each other and against the collision range, snaps start and end to the floor, and
    /// reconnects all areas. It then creates the gimmicks, enemies and bosses and wires up gambits
    /// and damage sharing. Without imported hit lines, the collision clamps and the floor snapping
    /// leave the values unchanged.
    /// </summary>
    public void CreateElement(int areaIndex) {
        if (areaIndex >= this.m_AreaInfo.Length) {
            return;
        }
        appStageSetting.AreaInfo areaInfo = this.m_AreaInfo[areaIndex];
        if (areaInfo == null) {
            return;
        }
        // ゴミ拾っておく
        System.GC.Collect();

        // エリア設定
        System.Collections.IDictionary jsonMapDesc = areaInfo.areaParam.jsonDesc;
        // With no "desc" block the area keeps its current bounds and drop settings, and only the
        // reconnect and element creation below run.
        if (jsonMapDesc != null) {
            areaInfo.start = MiniJSONUtil.GetSafeVector3(jsonMapDesc, "start");
            areaInfo.end = MiniJSONUtil.GetSafeVector3(jsonMapDesc, "end");
            areaInfo.left = MiniJSONUtil.GetSafeFloat(jsonMapDesc, "left");
            areaInfo.right = MiniJSONUtil.GetSafeFloat(jsonMapDesc, "right");
            areaInfo.camOffsetY = MiniJSONUtil.GetSafeFloat(jsonMapDesc, "cofsy");
            areaInfo.camLensShiftY = MiniJSONUtil.GetSafeFloat(jsonMapDesc, "clsv");
            areaInfo.camLeft = MiniJSONUtil.GetSafeFloat(jsonMapDesc, "cleft");
            areaInfo.camRight = MiniJSONUtil.GetSafeFloat(jsonMapDesc, "cright");
            areaInfo.camZoom = MiniJSONUtil.GetSafeFloat(jsonMapDesc, "czoom");
            areaInfo.basepos = MiniJSONUtil.GetSafeFloat(jsonMapDesc, "base");
            areaInfo.autoOffsetY = MiniJSONUtil.GetSafeBool(jsonMapDesc, "autoofs");
            areaInfo.ignoreWeather = MiniJSONUtil.GetSafeBool(jsonMapDesc, "igWeather");

            // BasePosの確認。範囲外なら調整。
            if (areaInfo.left + appStageSetting.BASEPOS_RANGE > areaInfo.basepos) {
                areaInfo.basepos = areaInfo.left + appStageSetting.BASEPOS_RANGE;
            }
            // Together with the check above, this keeps basepos at least BASEPOS_RANGE (5) inside
            // left and right. With left -10 and right 10, a base of -8 becomes -5 and a base of 7
            // becomes 5. When right minus left is under 10, this second clamp wins.
            if (areaInfo.right - appStageSetting.BASEPOS_RANGE < areaInfo.basepos) {
                areaInfo.basepos = areaInfo.right - appStageSetting.BASEPOS_RANGE;
            }

            // A missing "dropHate" or "dropExcite" block passes null, which keeps the class
            // defaults and resets the drop list to four blank entries.
            areaInfo.ingameDropHate.Load(MiniJSONUtil.GetSafeDictionary(jsonMapDesc, "dropHate"));
            areaInfo.ingameDropExcite.Load(MiniJSONUtil.GetSafeDictionary(jsonMapDesc, "dropExcite"));

            // 気象設定
            areaInfo.weatherType = appCommonParam.INVALID_WEATHER_ID;
            // Areas that ignore weather keep the invalid id. Otherwise the battle's current
            // weather is taken when the active weather list has more entries than this area's
            // index.
            if (!areaInfo.ignoreWeather) {
                long[] weatherList = appCommon.instance.battleInfo.weatherActiveList.ToArray();
                if (weatherList != null && weatherList.Length > areaIndex) {
                    for (int i = 0; i < weatherList.Length; i++) {
                        areaInfo.weatherType = appCommon.instance.battleInfo.GetWeather();
                    }
                }
            }

            // コリジョン範囲内に調整する
            var geoRangeMin = areaInfo.GetGeoRangeMin();
            // The connection start point is pulled into the collision range if it lies left of the
            // leftmost hit line; the end point gets the mirrored check just below.
            if (areaInfo.start.x < geoRangeMin.x) {
                appDebugMenu.LogWarning("ブロック接続開始点がコリジョン外にあるので補正します > " + areaInfo.id + ":" + areaInfo.start.x + "->" + geoRangeMin.x);
                areaInfo.start.x = geoRangeMin.x;
            }
            // GetGeoRangeMax returns float.MaxValue without hit lines, so this clamp never fires
            // in that case.
            var geoRangeMax = areaInfo.GetGeoRangeMax();
            if (areaInfo.end.x > geoRangeMax.x) {
                appDebugMenu.LogWarning("ブロック接続終了点がコリジョン外にあるので補正します > " + areaInfo.id + ":" + areaInfo.end.x + "->" + geoRangeMax.x);
                areaInfo.end.x = geoRangeMax.x;
            }

            // The movement bounds are then kept within start and end: left is never left of start,
            // and right is never right of end.
            if (areaInfo.left < areaInfo.start.x) {
                areaInfo.left = areaInfo.start.x;
            }
            if (areaInfo.right > areaInfo.end.x) {
                areaInfo.right = areaInfo.end.x;
            }

            // Both points are dropped onto the floor under them, after which the hit lines are
            // limited to the new x range.
            areaInfo.CalcStartPoint();
            areaInfo.CalcEndPoint();

            // Restricts every hit line of the area to the range from start.x to end.x.
            areaInfo.SetGeoRange();
        }

        // 連結のオフセットを決定
        this.UpdateConnectPoint();

        // エリアオブジェクト構築
        List<appObjectElement> baseElements = new List<appObjectElement>();
        // These are in stage space, start plus offset, computed after UpdateConnectPoint has
        // placed this area.
        Vector3 areaStart = areaInfo.GetStartPoint();
        Vector3 areaEnd = areaInfo.GetEndPoint();

        // ギミック
        System.Collections.IList gimmicks = areaInfo.areaParam.jsonGimmick;
        // Placement rules, repeated for enemies and bosses below: an entry without "id" is
        // skipped, x is clamped into the area, and y at or above 50 or at or below -100 adds a
        // null placeholder instead of an element.
        if (gimmicks != null && gimmicks.Count > 0) {
            for (int i = 0; i < gimmicks.Count; i++) {
                System.Collections.IDictionary element = (System.Collections.IDictionary)gimmicks[i];
                if (element != null) {
                    bool is_freeze = MiniJSONUtil.GetSafeBool(element, "freeze");
                    string guid = MiniJSONUtil.GetSafeString(element, "guid");
                    int lv = MiniJSONUtil.GetSafeInt(element, "lv");
                    // Positions in the JSON are area-local, so the area offset is added here; the
                    // Create methods add the object layer offset as well.
                    Vector3 pos = MiniJSONUtil.GetSafeVector3(element, "pos") + areaInfo.offset;
                    string id = string.Empty;
                    // Unlike an out-of-range y, a missing id adds no placeholder, so baseElements
                    // does not keep one slot per JSON entry.
                    if (!element.Contains("id")) {
                        appDebugMenu.LogWarning("IDフィールドが存在しません > area:" + areaInfo.id);
                        continue;
                    }
                    id = MiniJSONUtil.GetSafeLong(element, "id").ToString();
                    // 範囲外にオブジェクトが配置されていたら範囲に落としておく
                    if (areaStart.x > pos.x) {
                        appDebugMenu.LogWarning("エリア外にギミックが存在します");
                        pos.x = areaStart.x;
                    }
                    // With the check above, x is clamped into the range from areaStart.x to
                    // areaEnd.x. For example, a gimmick at x 120 in an area ending at 100 is
                    // placed at 100.
                    if (areaEnd.x < pos.x) {
                        appDebugMenu.LogWarning("エリア外にギミックが存在します");
                        pos.x = areaEnd.x;
                    }
                    // Height is not clamped. Entries at or above 50, or at or below -100, are left
                    // out of the area.
                    if (pos.y >= 50.0f || pos.y <= -100.0f) {
                        baseElements.Add(null);
                        continue;
                    }

                    // After creation, each element takes its freeze flag, its gambit resource and,
                    // when present, its drop boxes.
                    appGimmickElement instance = this.CreateElementGimmick(areaIndex, guid, lv, id, pos, MiniJSONUtil.GetSafeDictionary(element, "work"));
                    if (instance != null) {
                        instance.isEditFreeze = is_freeze;
                        instance.SetGambitRes(MiniJSONUtil.GetSafeDictionary(element, "gambit"));
                        System.Collections.IList jsonBoxItems = MiniJSONUtil.GetSafeList(element, "boxes");
                        if (jsonBoxItems != null && jsonBoxItems.Count > 0) {
                            instance.CreateDropBase(jsonBoxItems);
                        }
                    }
                    baseElements.Add(instance);
                }
            }
        }

        // 敵キャラ
        System.Collections.IList enemies = areaInfo.areaParam.jsonEnemy;
        // Enemies are created on the ENEMY side through CreateElementChara, otherwise under the
        // same rules as gimmicks.
        if (enemies != null && enemies.Count > 0) {
            for (int i = 0; i < enemies.Count; i++) {
                System.Collections.IDictionary element = (System.Collections.IDictionary)enemies[i];
                if (element != null) {
                    bool is_freeze = MiniJSONUtil.GetSafeBool(element, "freeze");
                    string guid = MiniJSONUtil.GetSafeString(element, "guid");
                    int lv = MiniJSONUtil.GetSafeInt(element, "lv");
                    Vector3 pos = MiniJSONUtil.GetSafeVector3(element, "pos") + areaInfo.offset;
                    string id = string.Empty;
                    if (!element.Contains("id")) {
                        appDebugMenu.LogWarning("IDフィールドが存在しません > area:" + areaInfo.id);
                        continue;
                    }
                    id = MiniJSONUtil.GetSafeLong(element, "id").ToString();
                    // 範囲外にオブジェクトが配置されていたら範囲に落としておく
                    if (areaStart.x > pos.x) {
                        appDebugMenu.LogWarning("エリア外に敵が存在します");
                        pos.x = areaStart.x;
                    }
                    if (areaEnd.x < pos.x) {
                        appDebugMenu.LogWarning("エリア外に敵が存在します");
                        pos.x = areaEnd.x;
                    }
                    if (pos.y >= 50.0f || pos.y <= -100.0f) {
                        baseElements.Add(null);
                        continue;
                    }

                    // The guid, level, id, position and work block from the JSON entry are passed
                    // on unchanged apart from the position clamps above.
                    appCharaElement instance = this.CreateElementChara(areaIndex, guid, appObject.Side.ENEMY, lv, id, pos, MiniJSONUtil.GetSafeDictionary(element, "work"));
                    if (instance != null) {
                        instance.isEditFreeze = is_freeze;
                        instance.SetGambitRes(MiniJSONUtil.GetSafeDictionary(element, "gambit"));
                        System.Collections.IList jsonBoxItems = MiniJSONUtil.GetSafeList(element, "boxes");
                        if (jsonBoxItems != null && jsonBoxItems.Count > 0) {
                            instance.CreateDropBase(jsonBoxItems);
                        }
                    }
                    baseElements.Add(instance);
                }
            }
        }

        // ボス
        System.Collections.IList bosses = areaInfo.areaParam.jsonBoss;
        // Bosses go through CreateElementBoss, which also adds them to the area's boss list and to
        // m_BossElements.
        if (bosses != null && bosses.Count > 0) {
            for (int i = 0; i < bosses.Count; i++) {
                System.Collections.IDictionary element = (System.Collections.IDictionary)bosses[i];
                if (element != null) {
                    bool is_freeze = MiniJSONUtil.GetSafeBool(element, "freeze");
                    string guid = MiniJSONUtil.GetSafeString(element, "guid");
                    int lv = MiniJSONUtil.GetSafeInt(element, "lv");
                    Vector3 pos = MiniJSONUtil.GetSafeVector3(element, "pos") + areaInfo.offset;
                    string id = string.Empty;
                    if (!element.Contains("id")) {
                        appDebugMenu.LogWarning("IDフィールドが存在しません > area:" + areaInfo.id);
                        continue;
                    }
                    id = MiniJSONUtil.GetSafeLong(element, "id").ToString();
                    // 範囲外にオブジェクトが配置されていたら範囲に落としておく
                    if (areaStart.x > pos.x) {
                        appDebugMenu.LogWarning("エリア外にボスが存在します");
                        pos.x = areaStart.x;
                    }
                    if (areaEnd.x < pos.x) {
                        appDebugMenu.LogWarning("エリア外にボスが存在します");
                        pos.x = areaEnd.x;
                    }
                    if (pos.y >= 50.0f || pos.y <= -100.0f) {
                        baseElements.Add(null);
                        continue;
                    }

                    // Boss entries follow the same skip, clamp and placeholder rules as gimmicks
                    // and enemies.
                    appCharaElement instance = this.CreateElementBoss(areaIndex, guid, appObject.Side.ENEMY, lv, id, pos, MiniJSONUtil.GetSafeDictionary(element, "work"));
                    if (instance != null) {
                        instance.isEditFreeze = is_freeze;
                        instance.SetGambitRes(MiniJSONUtil.GetSafeDictionary(element, "gambit"));
                        System.Collections.IList jsonBoxItems = MiniJSONUtil.GetSafeList(element, "boxes");
                        if (jsonBoxItems != null && jsonBoxItems.Count > 0) {
                            instance.CreateDropBase(jsonBoxItems);
                        }
                    }
                    baseElements.Add(instance);
                }
            }
        }

        // Clear targets and shared boss life are registered only for the local team.
        bool local = this.GetTeam().isLocal;
        // ギミック、キャラの生成終わってから、ギミック接続にいく。
        areaInfo.gambit = new appGambitController(areaInfo);
        // Runs in two passes: every element sets up its gambit and damage sharing first, and only
        // then are the links made, so a link never points at an element that is not yet set up.
        foreach (appObjectElement element in areaInfo.elements) {
            element.SetupGambit();
            element.SetupDamageShare();
            if (local) {
                // Elements with the stage-clear option become clear targets of the battle.
                if (element.IsOption(appObjectElement.OPTION_STAGECLEAR)) {
                    appCommon.instance.battleInfo.AddClearTarget(element);
                }
                if (element.IsOption(appObjectElement.OPTION_MULTILIFE)) {
                    // Multi-life elements register a shared life of their max life times a rate
                    // based on the team count.
                    float lifeRate = appCommon.GetBossLifeRate(appTeamManager.instance.GetTeamNum());
                    appCommon.instance.battleInfo.AddMultiLife(element.GetAreaIndex(), element.GetGuid(), element.GetLifeMax() * lifeRate);
                }
            }
        }

        // The second pass links gambits now that all of the area's elements exist.
        foreach (appObjectElement element in areaInfo.elements) {
            element.SetupGambitLink();
        }
    }

    /// <summary>
    /// Removes the element from the area's element and boss lists, the registry and the global boss
    /// list without destroying it. Removing an element that is not in a collection is ignored.
    /// </summary>
    public void RemoveElement(appObjectElement element) {
        appStageSetting.AreaInfo areaInfo = element.GetAreaInfo();
        if(areaInfo != null) {
            areaInfo.bossElements.Remove(element);
            areaInfo.elements.Remove(element);
        }
        this.m_Elements.Remove(element.GetIndex());
        this.m_BossElements.Remove(element);
    }

    /// <summary>
    /// Unregisters the element before destroying it, so lookups no longer find it while it is torn
    /// down.
    /// </summary>
    public void DestroyElement(appObjectElement element) {
        this.RemoveElement(element);
        element.Destroy();
    }

    // ギミック生成
    public appGimmickElement CreateElementGimmick(int areaIndex, string guid, int lv, string id, Vector3 pos, System.Collections.IDictionary work) {
        // m_AreaInfo must hold areaIndex; there is no bounds check. The AreaInfo wrappers pass
        // their own index.
        appStageSetting.AreaInfo areaInfo = this.m_AreaInfo[areaIndex];
        // pos is in stage space; the object layer offset is added to give the manager a layer
        // position.
        appGimmickElement instance = appGimmickManager.instance.CreateElement(guid, this.m_ObjectLayer, lv, id, pos + this.m_ObjectLayer.offset);
        if (instance != null) {
            instance.WorkDecode(work);
            instance.Setup(areaInfo);
            areaInfo.elements.Add(instance);
            this.m_Elements.Add(instance.GetIndex(), instance);
            // Characters produced by a generator gimmick are registered in the area and the
            // registry as well. Dictionary.Add throws if an element index is already registered.
            if (instance.hasGenElement) {
                List<appCharaElement> elements = instance.genElement;
                for (int i = 0; i < elements.Count; i++) {
                    areaInfo.elements.Add(elements[i]);
                    this.m_Elements.Add(elements[i].GetIndex(), elements[i]);
                }
            }
        }
        return instance;
    }

    // 敵キャラ生成
    public appCharaElement CreateElementChara(int areaIndex, string guid, appObject.Side side, int lv, string id, Vector3 pos, System.Collections.IDictionary work) {
        appStageSetting.AreaInfo areaInfo = this.m_AreaInfo[areaIndex];
        // Same registration as gimmicks, with the side passed through to the character manager.
        appCharaElement instance = appCharaManager.instance.CreateElement(guid, this.m_ObjectLayer, side, lv, id, pos + this.m_ObjectLayer.offset);
        if (instance != null) {
            instance.WorkDecode(work);
            instance.Setup(areaInfo);
            areaInfo.elements.Add(instance);
            this.m_Elements.Add(instance.GetIndex(), instance);
        }
        return instance;
    }

    // ボス生成
    public appCharaElement CreateElementBoss(int areaIndex, string guid, appObject.Side side, int lv, string id, Vector3 pos, System.Collections.IDictionary work) {
        appStageSetting.AreaInfo areaInfo = this.m_AreaInfo[areaIndex];
        // Bosses go into four collections: the area's boss list, the area's element list, the
        // registry and the global boss list.
        appCharaElement instance = appCharaManager.instance.CreateBossElement(guid, this.m_ObjectLayer, side, lv, id, pos + this.m_ObjectLayer.offset);
        if (instance != null) {
            instance.WorkDecode(work);
            instance.Setup(areaInfo);
            areaInfo.bossElements.Add(instance);
            areaInfo.elements.Add(instance);
            this.m_Elements.Add(instance.GetIndex(), instance);
            this.m_BossElements.Add(instance);
        }
        return instance;
    }

    // ボスが呼んだ召喚用クリーチャー生成
    public appCharaElement CreateElementSummon(int areaIndex, string guid, appObject.Side side, int lv, string id, Vector3 pos, System.Collections.IDictionary work) {
        appStageSetting.AreaInfo areaInfo = this.m_AreaInfo[areaIndex];
        // Summoned creatures are not added to any list, so DestroyAll, Release, the Find methods
        // and the Call helpers never see them.
        appCharaElement instance = appCharaManager.instance.CreateSummonElement(guid, this.m_ObjectLayer, side, lv, id, pos + this.m_ObjectLayer.offset);
        if (instance != null) {
            instance.WorkDecode(work);
            instance.Setup(areaInfo);
            // リストに入れないでね。
        }
        return instance;
    }

    /// <summary>
    /// Releases every area, which destroys its elements and stage, drops the area array and
    /// destroys the far background. Anything still registered after that is logged and the
    /// registries are cleared.
    /// </summary>
    public void DestroyAll() {
        if (this.m_AreaInfo != null) {
            for (int i = 0; i < this.m_AreaInfo.Length; i++) {
                this.m_AreaInfo[i].Release();
            }
            this.m_AreaInfo = null;
        }

        this.DestroyStageFar();

        // Leftovers here mean an element was not in any area's list, for example a generator child
        // removed from its area but not from the registry.
        if (this.m_Elements.Count > 0) {
            appDebugMenu.LogError("何かオブジェクトが残ってる！");
            foreach (KeyValuePair<int, appObjectElement> pair in this.m_Elements) {
                if (pair.Value == null) {
                    appDebugMenu.LogError("null オブジェクト");
                } else {
                    appDebugMenu.LogError(pair.Value.GetId());
                }
            }
            this.m_Elements.Clear();
        }
        if (this.m_BossElements.Count > 0) {
            appDebugMenu.LogError("何かボスオブジェクトが残ってる！");
            foreach (appObjectElement element in this.m_BossElements) {
                if (element == null) {
                    appDebugMenu.LogError("null オブジェクト");
                } else {
                    appDebugMenu.LogError(element.GetId());
                }
            }
            this.m_BossElements.Clear();
        }
    }

    // 遠景体作成
    public void InstantiateStageFar() {
        // Multiplayer teams never create a far background.
        if (this.m_Team.isMulti) {
            return;
        }

        System.GC.Collect();
        if (this.m_StageFar != null) {
            this.DestroyStageFar();
        }
        this.m_StageFar = appStageManager.instance.CreateFar(this.m_MapFarId, 0.0f, 0.0f);
    }

    // 遠景体削除
    public void DestroyStageFar() {
        if (this.m_StageFar != null) {
            appStageManager.instance.Destroy(this.m_StageFar);
            this.m_StageFar = null;
        }
    }

    // ステージ作成
    public void InstantiateStage(int areaIndex, bool dummy) {
        // Creates the stage for an area, or upgrades an existing dummy stage to a real one when
        // dummy is false. An existing stage is otherwise left alone, and a call with dummy true
        // never turns a real stage back into a dummy.
        appStageSetting.AreaInfo areaInfo = this.m_AreaInfo[areaIndex];
        if (areaInfo.stage != null) {
            // Upgrading creates the stage's hit data and re-applies the area link and position.
            if (dummy == false && areaInfo.stage.isDummy) {
                areaInfo.stage.SetDummy(dummy);
                areaInfo.stage.CreateHit();
                areaInfo.stage.SetAreaInfo(areaInfo);
                areaInfo.stage.SetPos(areaInfo.offset);
            }
            return;
        }
        System.GC.Collect();
        // Teams that are not displayed get no stage object, and areaInfo.stage stays null.
        if(this.m_Team.isDisp == false) {
            // サブチームは内容を作らない
            return;
        }

        // The stage is created from the area's mapId, the same name used for the asset request.
        areaInfo.stage = this.m_ObjectLayer.CreateStage(-1, areaInfo.mapId);
        areaInfo.stage.SetDummy(dummy);
        areaInfo.stage.SetAreaInfo(areaInfo);
        areaInfo.stage.SetPos(areaInfo.offset);
    }

    // ステージ削除
    public void DestroyStage() {
        // Destroys the stage object of every area but leaves the elements in place.
        for (int i = 0; i < this.m_AreaInfo.Length; i++) {
            appStageSetting.AreaInfo areaInfo = this.m_AreaInfo[i];
            if (areaInfo.stage != null) {
                this.m_ObjectLayer.DestroyStage(areaInfo.stage);
                areaInfo.stage = null;
            }
        }
    }

    // ステージ削除
    public void DestroyStage(int areaIndex) {
        appStageSetting.AreaInfo areaInfo = this.m_AreaInfo[areaIndex];
        if (areaInfo.stage != null) {
            this.m_ObjectLayer.DestroyStage(areaInfo.stage);
            areaInfo.stage = null;
        }
    }

    /// <summary>
    /// Re-creates the area's element objects from scratch. Elements flagged as generated are
    /// skipped here.
    /// </summary>
    public void InstantiateStageObject(int areaIndex) {
        this.DestroyStageObject(areaIndex);
        System.GC.Collect();
        if(this.m_Team.isDisp == false) {
            // サブチームは内容を作らない
            return;
        }

        appStageSetting.AreaInfo areaInfo = this.m_AreaInfo[areaIndex];
        for (int i = 0; i < areaInfo.elements.Count; i++) {
            appObjectElement element = areaInfo.elements[i];
            // Only elements that are not generated are instantiated.
            if (!element.isGenObject) {
                areaInfo.elements[i].Instantiate(false);
            }
        }
    }

    public void DestroyStageObject(int areaIndex) {
        // Out-of-range or negative indices and a missing area array are ignored.
        if (this.m_AreaInfo == null || areaIndex < 0 || areaIndex >= this.m_AreaInfo.Length) {
            return;
        }

        appStageSetting.AreaInfo areaInfo = this.m_AreaInfo[areaIndex];
        for (int i = 0; i < areaInfo.elements.Count; i++) {
            areaInfo.elements[i].Destroy();
        }
    }

    // エリアを追加
    public AreaInfo AddArea() {
        // Appends a template area 20 units wide, from -10 to 10, with base -5. It reconnects the
        // areas so the new one is placed after the last, and moves the walls.
        int newIndex = this.m_AreaInfo.Length;
        System.Array.Resize(ref this.m_AreaInfo, newIndex + 1);
        appStageSetting.AreaInfo newInfo = new AreaInfo(this, newIndex);
        newInfo.name = "template/blocks/block";
        newInfo.id = "template/blocks/block";
        newInfo.mapId = "stg_template";
        newInfo.start = new Vector3(-10, 0, 0);
        newInfo.end = new Vector3(10, 0, 0);
        newInfo.left = -10;
        newInfo.right = 10;
        newInfo.basepos = -5;
        newInfo.gambit = new appGambitController(newInfo);
        this.m_AreaInfo[newIndex] = newInfo;
        // Reconnecting gives the new area an offset so its start meets the previous area's end.
        this.UpdateConnectPoint();
        this.UpdateWallPos();
        return newInfo;
    }

    // エリアを削除
    public void RemoveArea(int areaIndex) {
        // Releases the area, shifts the later areas down one slot while renumbering their index,
        // shrinks the array, reconnects the areas and moves the walls.
        if (areaIndex >= this.m_AreaInfo.Length) {
            return;
        }

        appStageSetting.AreaInfo areaInfo = this.m_AreaInfo[areaIndex];
        areaInfo.Release();

        // index must follow the array slot, because AreaInfo methods pass this.index back to
        // appStageSetting.
        for (int i = areaIndex; i < this.m_AreaInfo.Length - 1; i++) {
            this.m_AreaInfo[i] = this.m_AreaInfo[i + 1];
            this.m_AreaInfo[i].index = i;
        }
        System.Array.Resize(ref this.m_AreaInfo, this.m_AreaInfo.Length - 1);
        this.UpdateConnectPoint();
        this.UpdateWallPos();
    }

    // エリア環境を設定
    public void UpdateAreaEnv(int areaIndex, bool immidiate) {
        // The first area, or a call with immidiate set, applies the area's parameters directly.
        // Any other area blends from the previous area's parameters. Indices past the end are
        // ignored.
        if (areaIndex < this.m_AreaInfo.Length) {
            if (areaIndex == 0 || immidiate) {
                this.m_StageEnv.UpdateParam(this.m_AreaInfo[areaIndex]);
                return;
            }
            this.m_StageEnv.AreaSetup(areaIndex - 1, areaIndex);
        }
    }

    // エリアクリア時間
    public void SetAreaTime(int areaIndex, float time) {
        // Stores the host's clear time; Coroutine_Load polls GetClearTime for a non-zero value.
        appStageSetting.AreaInfo areaInfo = this.GetAreaInfo(areaIndex);
        if (areaInfo == null) {
            return;
        }
        areaInfo.SetClearTime(time);
    }

    /// <summary>
    /// Marks the area ready and remembers it as the ready index. Coroutine_Load waits on GetReady
    /// for non-leader players.
    /// </summary>
    public void SetAreaReady(int areaIndex) {
        appStageSetting.AreaInfo areaInfo = this.GetAreaInfo(areaIndex);
        if (areaInfo == null) {
            return;
        }
        this.m_CurrentReadyIndex = areaIndex;
        areaInfo.SetReady(true);
    }

    public int GetCurrentReadyIndex() {
        return this.m_CurrentReadyIndex;
    }

    /// <summary>
    /// Casts a vertical probe through pos and returns the first floor hit in hitGeo order.
    /// intersection is set to pos when there is no hit, and the result is false when the area or
    /// its hit lines are missing.
    /// </summary>
    public bool CheckHitFloor(int areaIndex, ref Vector3 intersection, Vector3 pos) {
        intersection = pos;
        appStageSetting.AreaInfo areaInfo = this.GetAreaInfo(areaIndex);
        if (areaInfo == null || areaInfo.hitGeo == null) {
            return false;
        }
        // The probe runs from 100000 above pos down to 100000 below it, so any floor line under or
        // over the point is found.
        Vector3 floor = pos;
        pos.y += 100000.0f;
        floor.y -= 100000.0f;
        for (int i = 0; i < areaInfo.hitGeo.Length; i++) {
            sysHitObjectGeoLine hitObj = areaInfo.hitGeo[i];
            // Static lines are temporarily made non-static so Refresh and Update place them at the
            // area offset plus the layer offset; the original flag is restored afterwards.
            bool save = hitObj.isStatic;
            hitObj.isStatic = false;
            hitObj.Refresh();
            hitObj.Update(areaInfo.offset + this.m_ObjectLayer.offset);
            hitObj.isStatic = save;
            if (hitObj.GeoHitCheckFloor(pos, floor)) {
                intersection = hitObj.result.intersection;
                return true;
            }
        }
        return false;
    }

    // 連結位置を決める
    public void UpdateConnectPoint() {
        // Chains the areas so each start meets the previous area's end. offset = -start, plus the
        // previous offset and end. With start -10 and end 10 in both areas: area 0 gets offset 10,
        // and area 1 gets 10 + 10 + 10 = 30, so its start lands at -10 + 30 = 20, the same as area
        // 0's end of 10 + 10.
        for (int currentIndex = 0; currentIndex < this.m_AreaInfo.Length; currentIndex++) {
            appStageSetting.AreaInfo currentArea = this.m_AreaInfo[currentIndex];
            if (currentArea != null) {
                Vector3 save = currentArea.offset;
                // z is dropped afterwards, so areas only chain along x and y.
                currentArea.offset = currentArea.start * -1;
                if (currentIndex > 0) {
                    currentArea.offset += this.m_AreaInfo[currentIndex - 1].offset + this.m_AreaInfo[currentIndex - 1].end;
                }
                currentArea.offset.z = 0;
                // When an area moves and it has a stage, the stage and every element are shifted
                // by the same delta. Elements of an area without a stage are not shifted.
                if (save != currentArea.offset) {
                    Vector3 div = currentArea.offset - save;
                    // オフセットはステージの位置なので、ステージの位置を移動させる
                    if (currentArea.stage != null) {
                        currentArea.stage.SetPos(currentArea.offset);

                        // エリアが移動したので、ギミック、敵の移動。
                        currentArea.CallElement((appObjectElement element) => {
                            element.SetPos(element.GetPos() + div);
                        });
                    }
                }
            }
        }
    }

    // 連結終端
    public Vector3 GetEndPoint() {
        // Returns the current area's end in stage space, or (100, 0, 0) when there are no areas or
        // the index is negative.
        if (this.m_AreaInfo == null) {
            return new Vector3(100, 0, 0);
        }

        int currentArea = this.GetCurrentAreaIndex();
        if (currentArea < 0) {
            return new Vector3(100, 0, 0);
        }

        // end is area-local; adding offset gives the connection end in stage space.
        return (this.m_AreaInfo[currentArea].end + this.m_AreaInfo[currentArea].offset);
    }

    // カメラの高さオフセットを取得
    public float GetOffsetY(int areaIndex) {
        // Returns 0 when there are no areas or the index is negative.
        float offset = 0.0f;
        if (this.m_AreaInfo == null) {
            return offset;
        }

        if (areaIndex < 0) {
            return offset;
        }

        offset = this.m_AreaInfo[areaIndex].GetCameraOffsetY();
        return offset;
    }

    // カメラの高さオフセットを取得
    public float GetOffsetY() {
        return this.GetOffsetY(GetCurrentAreaIndex());
    }

    public float GetLensShiftY(int areaIndex) {
        float offset = 0.0f;
        if (this.m_AreaInfo == null) {
            return offset;
        }

        if (areaIndex < 0) {
            return offset;
        }

        offset = this.m_AreaInfo[areaIndex].GetLensShiftY();
        return offset;
    }
    // カメラの高さオフセットを取得
    public float GetLensShiftY() {
        return this.GetLensShiftY(this.GetCurrentAreaIndex());
    }

    // カメラのズームを取得
    public float GetZoom(int areaIndex) {
        // The shared CAMERA_ZOOM value is the fallback.
        float zoom = appCommon.instance.valueList.GetFieldFloat("CAMERA_ZOOM");
        if (this.m_AreaInfo == null) {
            return zoom;
        }

        if (areaIndex < 0) {
            return zoom;
        }

        float zoom2 = this.m_AreaInfo[areaIndex].camZoom;
        // Zoom values above -100 count as unset and take the shared value. A camZoom of 0
        // therefore uses CAMERA_ZOOM, while -150 is used as it stands.
        if (zoom2 > -100) {
            zoom2 = zoom;
        }

        return zoom2;
    }

    // カメラのズームを取得
    public float GetZoom() {
        return this.GetZoom(GetCurrentAreaIndex());
    }

    // 最左位置を取得（表示範囲では無い）
    public float GetMostLeftPos() {
        // Returns the first area's left bound in stage space, whatever the current area is.
        if (this.m_AreaInfo == null) {
            return -100;
        }

        int currentArea = this.GetCurrentAreaIndex();
        if (currentArea < 0) {
            return 100;
        }
        // Area 0 is read directly, so this needs at least one area.
        return (this.m_AreaInfo[0].left + this.m_AreaInfo[0].offset.x);
    }

    // 終端左位置を取得
    public float GetLeftPos() {
        if (this.m_AreaInfo == null) {
            return -100;
        }

        int currentArea = this.GetCurrentAreaIndex();
        if (currentArea < 0) {
            return -100;
        }

        float l = this.m_AreaInfo[currentArea].left + this.m_AreaInfo[currentArea].offset.x;
        return l;
    }

    // 最右位置を取得（表示範囲では無い）
    public float GetMostRightPos() {
        if (this.m_AreaInfo == null) {
            return 100;
        }

        // Uses the last area, not the current one.
        int currentArea = this.GetAreaNum() - 1;
        return (this.m_AreaInfo[currentArea].right + this.m_AreaInfo[currentArea].offset.x);
    }

    // 終端右位置を取得
    public float GetRightPos() {
        if (this.m_AreaInfo == null) {
            return 100;
        }

        int currentArea = this.GetCurrentAreaIndex();
        if (currentArea < 0) {
            return 100;
        }

        float r = this.m_AreaInfo[currentArea].right + this.m_AreaInfo[currentArea].offset.x;
        return r;
    }

    public void UpdateLeftPos() {
        if (this.m_LeftLine != null) {
            // Both ends get the same x, keeping the wall vertical, and the line is recomputed at
            // the object layer offset.
            this.m_LeftLine.local_start.x = this.m_LeftLine.local_end.x = this.GetLeftPos();
            this.m_LeftLine.Calc(this.m_ObjectLayer.offset, Quaternion.identity);
        }
    }

    public void UpdateRightPos() {
        if (this.m_RightLine != null) {
            this.m_RightLine.local_start.x = this.m_RightLine.local_end.x = this.GetRightPos();
            this.m_RightLine.Calc(this.m_ObjectLayer.offset, Quaternion.identity);
        }
    }

    public void UpdateWallPos() {
        this.UpdateLeftPos();
        this.UpdateRightPos();
    }

    // 天気OFF
    public void OffWeather() {
        // Resets the team's weather controller; the weather for the next area is started again by
        // OnWeather.
        if (this.m_Team.weatherCtrl != null) {
            this.m_Team.weatherCtrl.Initialize();
        }
    }

    public void OnWeather() {
        if (this.m_Team.weatherCtrl != null) {
            // Weather is active when forced, or when the current area's numeric id is in the
            // active weather list, and the area does not ignore weather.
            appStageSetting.AreaInfo area = this.m_AreaInfo[this.m_CurrentAreaIndex];
            bool weatherActive = appCommon.instance.battleInfo.weatherActiveForce;
            if (weatherActive == false) {
                List<long> weatherTotal = appCommon.instance.battleInfo.weatherActiveList;
                if (weatherTotal.Contains(area.idNum)) {
                    weatherActive = true;
                }
            }
            // The type and damage come from the battle's current weather, not from a per-area
            // value.
            if (weatherActive && !area.ignoreWeather) {
                this.m_Team.weatherCtrl.SetWeather(appCommon.instance.battleInfo.GetWeather(), appCommon.instance.battleInfo.GetWeatherDamage());
            }
        }
    }

    public float GetFogEndDistance() {
        // Adds the main camera's z to the current fog end distance.
        return RenderSettings.fogEndDistance + Camera.main.transform.position.z; ;
    }

    // カメラの左範囲位置を取得
    public float GetCameraLeftPos(int areaIndex) {
        // Returns -100 when there are no areas but 100 for a negative index.
        if (this.m_AreaInfo == null) {
            return -100;
        }
        if (areaIndex < 0) {
            return 100;
        }
        float l = this.m_AreaInfo[areaIndex].GetCameraLeftPos();
        return l;
    }

    // カメラの左範囲位置を取得
    public float GetCameraLeftPos() {
        return this.GetCameraLeftPos(this.GetCurrentAreaIndex());
    }

    // カメラの右範囲位置を取得
    public float GetCameraRightPos(int areaIndex) {
        if (this.m_AreaInfo == null) {
            return 100;
        }
        if (areaIndex < 0) {
            return 100;
        }
        float r = this.m_AreaInfo[areaIndex].GetCameraRightPos();
        return r;
    }

    // カメラの右範囲位置を取得
    public float GetCameraRightPos() {
        return this.GetCameraRightPos(this.GetCurrentAreaIndex());
    }


    // カメラの初期位置設定（即座に）
    public void InitCamera(bool immidiate, int areaIndex) {
        // Applies the area's offset, zoom, auto offset and lens shift to the camera, immediately
        // or smoothly. For a follow camera it also moves the follow target to the floor under the
        // area's base position.
        sysCameraBase cam = appCameraOperator.instance.GetCamera();
        if (cam != null) {
            cam.SetOffsetY(this.GetOffsetY(areaIndex));
            cam.SetZoom(appUIUtil.CalcMainCameraZoomAdjust(this.GetZoom(areaIndex)));
            // ステージ構成上 Follow 限定になっているのでキャストが可能
            appGameCameraFollow followCam = cam as appGameCameraFollow;
            if (followCam != null) {
                appStageSetting.AreaInfo area = this.GetAreaInfo(areaIndex);
                if (immidiate) {
                    followCam.SetAutoOffsetYImmidiate(area.GetCameraAutoOffsetY());
                    followCam.SetLensShiftImmidiate(0.0f, this.GetLensShiftY(areaIndex));
                } else {
                    followCam.SetAutoOffsetY(area.GetCameraAutoOffsetY());
                    followCam.SetLensShift(0.0f, this.GetLensShiftY(areaIndex));
                }
                // The target is taken at the base x, at height 0, and snapped to the floor; with
                // no floor hit, the target is left unchanged.
                Vector3 start = new Vector3(this.GetBasePos(area.index), 0, 0);
                Vector3 floor = start;
                if (this.CheckHitFloor(area.index, ref floor, start)) {
                    followCam.ChangeFollowTarget(floor, false);
                }
            }
        }
    }

    // カメラの演出開始
    public void DirectionCamera(int areaIndex) {
        sysCameraBase cam = appCameraOperator.instance.GetCamera();
        if (cam != null) {
            // ステージ構成上 Follow 限定になっているのでキャストが可能
            appGameCameraFollow followCam = cam as appGameCameraFollow;
            if (followCam != null) {
                // Points the follow camera at the floor under the right edge of the camera range,
                // with the second argument true.
                Vector3 end = new Vector3(this.GetCameraRightPos(areaIndex), 0, 0);
                Vector3 floor = end;
                if (this.CheckHitFloor(areaIndex, ref floor, end)) {
                    followCam.ChangeFollowTarget(floor, true);
                }
            }
        }
    }

    // カメラの範囲をステージ信位置に更新
    public void ResetCameraRange() {
        // Opens the camera range to ±10000 so it is unconstrained during the move between areas.
        sysCameraBase cam = appCameraOperator.instance.GetCamera();
        if (cam != null) {
            cam.SetRangeMinX(-10000f);
            cam.SetRangeMaxX(10000f);
        }
    }

    // カメラの範囲をステージ信位置に更新
    public void UpdateCameraRange(int areaIndex) {
        sysCameraBase cam = appCameraOperator.instance.GetCamera();
        if (cam != null) {
            // The camera range is the area's camera bounds in stage space plus the object layer x
            // offset.
            cam.SetRangeMinX(this.GetCameraLeftPos(areaIndex) + this.m_ObjectLayer.offset.x);
            cam.SetRangeMaxX(this.GetCameraRightPos(areaIndex) + this.m_ObjectLayer.offset.x);
        }
    }

    // カメラの範囲をステージ信位置に更新（現在エリアで）
    public void UpdateCameraRange() {
        this.UpdateCameraRange(this.GetCurrentAreaIndex());
    }

    // カメラのズームを切り替える
    public void UpdateCameraZoom(int areaIndex, bool immidiate) {
        // The same camera settings as InitCamera, without moving the follow target.
        sysCameraBase cam = appCameraOperator.instance.GetCamera();
        if (cam != null) {
            cam.SetOffsetY(this.GetOffsetY(areaIndex));
            cam.SetZoom(appUIUtil.CalcMainCameraZoomAdjust(this.GetZoom(areaIndex)));
            // ステージ構成上 Follow 限定になっているのでキャストが可能
            appGameCameraFollow followCam = cam as appGameCameraFollow;
            if (followCam != null) {
                appStageSetting.AreaInfo area = this.GetAreaInfo(areaIndex);
                if (immidiate) {
                    followCam.SetAutoOffsetYImmidiate(area.GetCameraAutoOffsetY());
                    followCam.SetLensShiftImmidiate(0.0f, this.GetLensShiftY(areaIndex));
                } else {
                    followCam.SetAutoOffsetY(area.GetCameraAutoOffsetY());
                    followCam.SetLensShift(0.0f, this.GetLensShiftY(areaIndex));
                }
            }
        }
    }

    // カメラのズームを切り替える（現在エリアで）
    public void UpdateCameraZoom(bool immidiate) {
        this.UpdateCameraZoom(this.GetCurrentAreaIndex(), immidiate);
    }


    // オブジェクトレイヤーを取得
    public appObjectLayer GetObjectLayer() {
        return this.m_ObjectLayer;
    }

    // マップ名を取得
    public string GetMapName() {
        return this.m_MapName;
    }
    public void SetMapName(string mapName) {
        this.m_MapName = mapName;
    }
    public string GetMapId() {
        return (string)this.m_MapId;
    }
    public void SetMapId(string mapId) {
        this.m_MapId = mapId;
    }
    public string GetMapFarId() {
        return this.m_MapFarId;
    }
    public void SetMapFarId(string farName) {
        this.m_MapFarId = farName;
    }
    public void SetMapAccessory(sysJson json) {
        this.m_MapAccessory = json;
    }
    public sysJson GetMapAccessory() {
        return this.m_MapAccessory;
    }
    public void SetMapBGM(string bgmKey) {
        this.m_BGMKey = bgmKey;
    }
    public string GetMapBGM() {
        return this.m_BGMKey;
    }

    // 該当チームを取得
    public appTeam GetTeam() {
        return this.m_Team;
    }

    // エリアの数を取得
    public int GetAreaNum() {
        if (this.m_AreaInfo == null) {
            return 0;
        }
        return this.m_AreaInfo.Length;
    }

    // エリア情報一覧を取得
    public appStageSetting.AreaInfo[] GetAreaInfos() {
        return this.m_AreaInfo;
    }

    // エリア設定を取得
    public appStageSetting.AreaInfo GetAreaInfo(int areaIndex) {
        // Returns null for a missing array or an index at or past the end.
        if (this.m_AreaInfo == null || areaIndex >= this.m_AreaInfo.Length) {
            return null;
        }
        return this.m_AreaInfo[areaIndex];
    }

    // エリア情報を取得
    public appStageSetting.AreaInfo GetLastAreaInfo() {
        if (this.m_AreaInfo == null) {
            return null;
        }
        // Returns the last area, or null when the array is missing.
        return this.m_AreaInfo[this.m_AreaInfo.Length - 1];
    }

    // 現在のエリアを取得
    public appStageSetting.AreaInfo GetCurrentArea() {
        int areaIndex = this.GetCurrentAreaIndex();
        // Returns null instead of throwing when the current index is out of range.
        if (areaIndex >= 0 && this.m_AreaInfo != null && areaIndex < this.m_AreaInfo.Length) {
            return this.m_AreaInfo[areaIndex];
        }
        return null;
    }

    // 現在のエリア番号
    public void SetCurrentAreaIndex(int index) {
        // Sets the index directly without reconnecting areas or moving walls.
        this.m_CurrentAreaIndex = index;
    }
    public int GetCurrentAreaIndex() {
        return this.m_CurrentAreaIndex;
    }

    public void UpdateBasePos(int areaIndex) {
        appStageSetting.AreaInfo areaInfo = this.GetAreaInfo(areaIndex);
        if (areaInfo == null) {
            return;
        }

        // Places every local player character on the ally list at the area's base x. Each further
        // character stands 1 unit further left: with base 5 and offset.x 30, the first character
        // is placed at 35, the next at 34.
        float x = areaInfo.basepos;
        appObjectUtil.Call(
            appObjectLayer.defaultLayer.GetCharaList(appObject.Side.ALLY),
            (appObject p) =>
            {
                appCharaPlayer player = p as appCharaPlayer;
                if (player != null && player.GetPlayer().isLocal) {
                    Vector3 pos = areaInfo.offset;
                    pos.x += x;
                    p.SetPos(pos);
                    // x is captured by the lambda, so the decrement carries over to the next
                    // character.
                    x -= 1.0f;
                }
            }
        );
    }
    // ベース位置を取得
    public float GetBasePos() {
        if (this.m_AreaInfo == null) {
            return 0;
        }

        int currentArea = this.GetCurrentAreaIndex();
        // A negative current index is treated as area 0.
        if (currentArea < 0) {
            currentArea = 0;
        }
        float b = (this.m_AreaInfo[currentArea].offset.x + this.m_AreaInfo[currentArea].basepos);
        return b;
    }

    // ベース位置を取得（エリア指定）
    public float GetBasePos(int areaIndex) {
        if (this.m_AreaInfo == null) {
            return 0;
        }
        if (areaIndex < 0) {
            areaIndex = 0;
        }
        float b = (this.m_AreaInfo[areaIndex].offset.x + this.m_AreaInfo[areaIndex].basepos);
        return b;
    }

    // ベース位置を取得
    public float GetStartBasePos() {
        if (this.m_AreaInfo == null) {
            return 0;
        }

        // Reads area 0 directly and ignores the current index.
        float b = (this.m_AreaInfo[0].offset.x + this.m_AreaInfo[0].basepos);
        return b;
    }


    // ギミックエレメントのみ取得
    public List<appObjectElement> GetGimmickElements() {
        // Builds a new list on each call by filtering the registry; generator children are
        // included because they are registered too.
        List<appObjectElement> elems = new List<appObjectElement>();
        Dictionary<int, appObjectElement>.Enumerator it = this.m_Elements.GetEnumerator();
        while (it.MoveNext()) {
            if (it.Current.Value.isGimmick) {
                elems.Add(it.Current.Value);
            }
        }
        return elems;
    }

    // キャラクターエレメントのみ取得
    public List<appObjectElement> GetCharakElements() {
        List<appObjectElement> elems = new List<appObjectElement>();
        Dictionary<int, appObjectElement>.Enumerator it = this.m_Elements.GetEnumerator();
        while (it.MoveNext()) {
            if (it.Current.Value.isChara) {
                elems.Add(it.Current.Value);
            }
        }
        return elems;
    }

    // ボスエレメントだけ取得
    public List<appObjectElement> GetBossElements() {
        // Returns the live list, not a copy; changes made by callers affect the registry.
        return this.m_BossElements;
    }

    public appCharaElement GetBossElementCurrent() {
        return this.m_BossElementCurrent;
    }

    // HPを表示する最終ターゲットボスを取得
    public appBossElement GetBossElementFinalTarget(bool isAlive) {
        // Returns the first boss, in creation order, that is a final target and not filtered by
        // the NOT_BOSS and HIDE option check. With isAlive true, dead ones are skipped. Returns
        // null when none qualifies.
        for (int i=0; i<m_BossElements.Count; i++) {
            appBossElement element = m_BossElements[i] as appBossElement;
            if (element == null) {
                continue;
            }
            if (element.IsOption(appObjectElement.OPTION_NOT_BOSS | appObjectElement.OPTION_HIDE)) {
                continue;
            }
            if (element.IsFinalTargetBoss) {
                if (isAlive && element.isDead) {
                    continue;
                }
                return element;
            }
        }
        return null;
    }

    public void SetFogArea(float near, float far) {
        // Sets the fog distances that FogUpdate subtracts the transform position from.
        this.m_StageEnv.FogStartDist = near;
        this.m_StageEnv.FogEndDist = far;
    }

    public appObjectElement FindElement(string guid) {
        // Matches on the hash code of the guid, so the result depends on each element's stored
        // guid hash.
        int hash = guid.GetHashCode();
        foreach (KeyValuePair<int, appObjectElement> it in this.m_Elements) {
            if (it.Value.GetGuidHash() == hash) {
                return it.Value;
            }
        }
        return null;
    }

    public appObjectElement FindElement(int index) {
        appObjectElement item = null;
        // Returns the element registered under this index, or null when there is none.
        if (this.m_Elements.TryGetValue(index, out item)) {
            return item;
        }
        return null;
    }

    public appObjectElement FindElement(int areaIndex, string guid) {
        appStageSetting.AreaInfo areaInfo = this.GetAreaInfo(areaIndex);
        if (areaInfo != null) {
            return areaInfo.FindElement(guid);
        }
        return null;
    }

    public appObjectElement FindElement(int areaIndex, int index) {
        appStageSetting.AreaInfo areaInfo = this.GetAreaInfo(areaIndex);
        if (areaInfo != null) {
            return areaInfo.FindElement(index);
        }
        return null;
    }

    // 最終目標のボスが現在のエリア内にいるかどうか
    private bool IsBossFinalTargetInArea(appStageSetting.AreaInfo areaInfo) {
        if (areaInfo == null) {
            return false;
        }

        // Returns true when any boss element of the area is a final-target boss; an area with no
        // boss list or an empty one gives false.
        if (areaInfo.bossElements == null || areaInfo.bossElements.Count <= 0) {
            return false;
        }

        // Non-boss element types in the boss list never match.
        System.Predicate<appObjectElement> match = (appObjectElement o) => {
            appBossElement bossElement = o as appBossElement;
            if (bossElement == null) {
                return false;
            }
            return bossElement.IsFinalTargetBoss;
        };

        appObjectElement bossElement_1 = areaInfo.bossElements.Find(match);
        if (bossElement_1 != null) {
            return true;
        }

        return false;
    }

    public void CallElement(System.Action<appObjectElement> func) {
        // func must not add or remove registry entries, so it must not destroy or create elements:
        // changing a Dictionary during foreach throws.
        foreach (KeyValuePair<int, appObjectElement> pair in this.m_Elements) {
            func.Invoke(pair.Value);
        }
    }

    public void CallObject(System.Action<appObject> func) {
        foreach (KeyValuePair<int, appObjectElement> pair in this.m_Elements) {
            // Only elements that currently have an owner object are passed on.
            if (pair.Value.hasOwner) {
                func.Invoke(pair.Value.GetOwner());
            }
        }
    }

    // 中断保存用ステージデータ
    public static System.Collections.IDictionary Suspend(appStageSetting stageSetting) {
        // Builds the suspend dictionary. At the top level it writes the version, auto mode, quest
        // id and resume count, then the "battle", "map", "player" and "areas" sections, the
        // optional "sortie_party" and "buddy", and "security_log". Resume reads the same key
        // names, so a key renamed on only one side is silently lost.
        appTeam localTeam = stageSetting.GetTeam();
        appTeamPlayer localPlayer = appTeamManager.localPlayer;
        System.Collections.IDictionary data_stageSetting = MiniJSONUtil.CreateDictionary();
        data_stageSetting.Add("version", VERSION);
        data_stageSetting.Add("auto", appCommon.instance.IsAutoMode());
        data_stageSetting.Add("quest_id", appCommon.instance.battleInfo.userQuestId);
        data_stageSetting.Add("quest_resume", appCommon.instance.battleInfo.resumeNum);

        // バトル記録
        System.Collections.IDictionary dataBattleInfo = MiniJSONUtil.CreateDictionary();
        dataBattleInfo.Add("revive_num", appTeamManager.instance.GetReviveNum());
        dataBattleInfo.Add("continue", appCommon.instance.battleInfo.continueNum);
        dataBattleInfo.Add("timer", appCommon.instance.battleInfo.timer);
        dataBattleInfo.Add("coin", appCommon.instance.battleInfo.coinReg);
        dataBattleInfo.Add("crystal_shard", appCommon.instance.battleInfo.crystalShardReg);
        dataBattleInfo.Add("crystal_shardMax", appCommon.instance.battleInfo.crystalShardMax);
        dataBattleInfo.Add("crystal_dummy", appCommon.instance.battleInfo.crystalDummyReg);
        dataBattleInfo.Add("crystal", appCommon.instance.battleInfo.crystalReg);
        dataBattleInfo.Add("crystalMax", appCommon.instance.battleInfo.crystalMax);
        dataBattleInfo.Add("crystal_from_shard", appCommon.instance.battleInfo.crystalFromShardCntReg);
        // Each list is written even when empty, so Resume always finds a list under these keys.
        System.Collections.IList cryDropArray = MiniJSONUtil.CreateList();
        appNetworkElement.DataItem[] cryDropTbl = appCommon.instance.battleInfo.crystalDropTbl;
        if (cryDropTbl != null && cryDropTbl.Length > 0) {
            for (int i=0, imax=cryDropTbl.Length; i<imax; i++) {
                cryDropArray.Add(cryDropTbl[i].Encode());
            }
        }
        dataBattleInfo.Add("crystal_drops", cryDropArray);
        System.Collections.IList luckBonusArray = MiniJSONUtil.CreateList();
        appNetworkElement.DataLuckBonus[] luckBonusItems = appCommon.instance.battleInfo.luckBonusItems;
        if (luckBonusItems != null && luckBonusItems.Length > 0) {
            for (int i=0, imax=luckBonusItems.Length; i<imax; i++) {
                luckBonusArray.Add(luckBonusItems[i].Encode());
            }
        }
        dataBattleInfo.Add("luck_bonus", luckBonusArray);
        System.Collections.IList dataDropArray = MiniJSONUtil.CreateList();
        if (appCommon.instance.battleInfo.dropDatas != null && appCommon.instance.battleInfo.dropDatas.Length > 0) {
            for (int i=0, imax=appCommon.instance.battleInfo.dropDatas.Length; i<imax; i++) {
                dataDropArray.Add(appCommon.instance.battleInfo.dropDatas[i].Encode());
            }
        }
        dataBattleInfo.Add("drop_data", dataDropArray);
        System.Collections.IList getArray = MiniJSONUtil.CreateList();
        if (appCommon.instance.battleInfo.getItems != null && appCommon.instance.battleInfo.getItems.Length > 0) {
            for (int i=0, imax=appCommon.instance.battleInfo.getItems.Length; i<imax; i++) {
                getArray.Add(appCommon.instance.battleInfo.getItems[i].Encode());
            }
        }
        dataBattleInfo.Add("get_items", getArray);
        System.Collections.IList weatherTableArray = MiniJSONUtil.CreateList();
        // The active weather ids are copied into a list next to the current weather type.
        long[] weatherTotal = appCommon.instance.battleInfo.weatherActiveList.ToArray();
        if (weatherTotal != null && weatherTotal.Length > 0) {
            for (int i = 0; i < weatherTotal.Length; i++) {
                weatherTableArray.Add(weatherTotal[i]);
            }
        }
        dataBattleInfo.Add("weatherType", appCommon.instance.battleInfo.GetWeather());
        dataBattleInfo.Add("weatherTbl", weatherTableArray);
        dataBattleInfo.Add("buff_carryover", appCommon.instance.battleInfo.buffCarryover.Encode());

        data_stageSetting.Add("battle", dataBattleInfo);

        // ステージ情報
        System.Collections.IDictionary dataStageSetting = MiniJSONUtil.CreateDictionary();
        dataStageSetting.Add("map_id", appCommon.instance.battleInfo.mapId);
        // Saves the current area index, which Resume returns as map_area_num.
        dataStageSetting.Add("area_num", stageSetting.GetCurrentAreaIndex());

        data_stageSetting.Add("map", dataStageSetting);

        // プレイヤー情報
        System.Collections.IDictionary dataPlayer = MiniJSONUtil.CreateDictionary();
        dataPlayer.Add("desc", localPlayer.desc.Encode());
        dataPlayer.Add("id", localPlayer.GetId());
        // The life, anger, energy bomb and weapon keys are written only when the player has
        // members. Resume uses the presence of "life" to set player_param.
        if (localPlayer.GetMemberCount() > 0) {
            dataPlayer.Add("life", localPlayer.GetLife());
            System.Collections.IList angerPerMember = MiniJSONUtil.CreateList();
            for (int i = 0; i < localPlayer.GetMemberCount(); i++) {
                appTeamPlayer.Member member = localPlayer.GetMember(i);
                if (member != null) {
                    // Null members are skipped, so the anger list can be shorter than the member
                    // count.
                    angerPerMember.Add(member.GetElement().GetAnger());
                }
            }
            dataPlayer.Add("anger", angerPerMember);
            dataPlayer.Add("energyBomb", localTeam.GetEnergyBombChargeCount());
            dataPlayer.Add("weaponType", (int)appTeamManager.localPlayer.operation.GetWeaponType());
            dataPlayer.Add("weaponLv", appTeamManager.localPlayer.operation.GetWeaponLv());
        }

        data_stageSetting.Add("player", dataPlayer);

        // モブエリア
        System.Collections.IList areasArrayList = MiniJSONUtil.CreateList();
        // One list per area, each holding the non-null OnSuspend results of that area's elements.
        // Resume keys them back by each element's "0" field.
        for (int areaIndex = 0; areaIndex < stageSetting.GetAreaNum(); areaIndex++) {
            appStageSetting.AreaInfo areaInfo = stageSetting.GetAreaInfo(areaIndex);
            System.Collections.IList areasList = MiniJSONUtil.CreateList();
            for (int i = 0; i < areaInfo.elements.Count; i++) {
                System.Collections.IDictionary data = areaInfo.elements[i].OnSuspend();
                if (data != null) {
                    areasList.Add(data);
                }
            }
            areasArrayList.Add(areasList);
        }
        data_stageSetting.Add("areas", areasArrayList);

        // 出撃パーティ
        appPlayerPrefs.UserDeckParam sortieParty = appPlayerPrefs.sortieParty;
        if (sortieParty != null) {
            data_stageSetting.Add("sortie_party", sortieParty.Encode_MiniJson());
        }

        // コネクトフレンド
        appNetworkElement.DataFriend mcDataFriend = new appNetworkElement.DataFriend();
        // Looks for the first friend slot in the player's description and takes its buddy data.
        appTeamPlayer.Desc mcDesc = localPlayer.desc;
        if (mcDesc != null) {
            int membersMax = mcDesc.GetValidMemberCount();
            for (int i = 0; i < membersMax; i++) {
                appTeamPlayer.Desc.Param param = mcDesc.GetParam(i);
                if (param == null) {
                    continue;
                }
                if (param.isFriend) {
                    appPlayerPrefs.TryGetBuddyData(param.friend, out mcDataFriend);
                    break;
                }
            }
            // The buddy block is written only when the resulting friend user id passes
            // IsValidServerId.
            if (appNetworkUtil.IsValidServerId(mcDataFriend.friend_user.id)) {
                data_stageSetting.Add("buddy", mcDataFriend.Encode_MiniJson());
            }
        }

        // 即死攻撃を受けた時に中断終了した場合に直るように。
        data_stageSetting.Add("security_log", sysMonoSingleton<sysSecurityLog>.instance.m_SecurityLogData.getJsonData());
        // The security log is stored so Resume can hand it back in ResumeInfo.security_log.
        return data_stageSetting;
    }

    /// <summary>
    /// Reverses Suspend into a ResumeInfo. A version mismatch, or an empty "battle", "map" or
    /// "player" section, returns a default value whose null map_id fails isValid. Some global state
    /// changes along the way: auto mode, the material counters and the buff carry-over can already
    /// be updated when a later missing section makes it return a default value.
    /// </summary>
    public static appStageSetting.ResumeInfo Resume(System.Collections.IDictionary json) {
        string version = MiniJSONUtil.GetSafeString(json, "version");
        // An exact string match is required; a missing "version" key fails as well.
        if (version != VERSION) {
            return new ResumeInfo();
        }
        // Auto mode is applied before any section is checked, so it holds even when the rest of
        // the data is rejected.
        ResumeInfo result = new ResumeInfo();
        // オートモード
        if (MiniJSONUtil.GetSafeBool(json, "auto")) {
            appCommon.instance.OnAutoMode();
        } else {
            appCommon.instance.OffAutoMode();
        }
        // クエスト情報
        result.quest_id = MiniJSONUtil.GetSafeLong(json, "quest_id");
        result.quest_resumeNum = MiniJSONUtil.GetSafeInt(json, "quest_resume");
        // バトル記録
        System.Collections.IDictionary battleData = MiniJSONUtil.GetSafeDictionary(json, "battle");
        // The battle block is required, and the drop, luck bonus, item and weather arrays are
        // rebuilt from it.
        if (battleData == null || battleData.Count == 0) {
            return new ResumeInfo();
        }
        result.battle_reviveNum = MiniJSONUtil.GetSafeInt(battleData, "revive_num");
        result.battle_continue = MiniJSONUtil.GetSafeInt(battleData, "continue");
        result.battle_timer = MiniJSONUtil.GetSafeFloat(battleData, "timer");
        result.battle_coin = MiniJSONUtil.GetSafeInt(battleData, "coin");
        result.battle_crystalShard = MiniJSONUtil.GetSafeInt(battleData, "crystal_shard");
        result.battle_crystalShardMax = MiniJSONUtil.GetSafeInt(battleData, "crystal_shardMax");
        result.battle_crystal_dummy = MiniJSONUtil.GetSafeInt(battleData, "crystal_dummy");
        result.battle_crystal = MiniJSONUtil.GetSafeInt(battleData, "crystal");
        result.battle_crystalMax = MiniJSONUtil.GetSafeInt(battleData, "crystalMax");
        result.battle_crystalFromShard = MiniJSONUtil.GetSafeInt(battleData, "crystal_from_shard");
        System.Collections.IList crystalDropList = MiniJSONUtil.GetSafeList(battleData, "crystal_drops");
        if (crystalDropList != null && crystalDropList.Count > 0) {
            result.battle_crystal_drop = new appNetworkElement.DataItem[crystalDropList.Count];
            for (int i=0; i<crystalDropList.Count; i++) {
                appNetworkElement.DataItem dataItem = new appNetworkElement.DataItem();
                dataItem.Decode(MiniJSONUtil.GetSafeDictionary(crystalDropList, i));
                result.battle_crystal_drop[i] = dataItem;
            }
        }
        System.Collections.IList luckBonusList = MiniJSONUtil.GetSafeList(battleData, "luck_bonus");
        if (luckBonusList != null && luckBonusList.Count > 0) {
            result.battle_luck_bonus = new appNetworkElement.DataLuckBonus[luckBonusList.Count];
            for (int i=0; i<luckBonusList.Count; i++) {
                appNetworkElement.DataLuckBonus dataLuckBonus = new appNetworkElement.DataLuckBonus();
                dataLuckBonus.Decode(MiniJSONUtil.GetSafeDictionary(luckBonusList, i));
                result.battle_luck_bonus[i] = dataLuckBonus;
            }
        }
        System.Collections.IList dropDatasList = MiniJSONUtil.GetSafeList(battleData, "drop_data");
        if (dropDatasList != null && dropDatasList.Count > 0) {
            result.battle_drop_datas = new appNetworkElement.DataDrop[dropDatasList.Count];
            for (int i=0, imax=dropDatasList.Count; i<imax; i++) {
                appNetworkElement.DataDrop dataDrop = new appNetworkElement.DataDrop();
                dataDrop.Decode(MiniJSONUtil.GetSafeDictionary(dropDatasList, i));
                result.battle_drop_datas[i] = dataDrop;
            }
        }
        System.Collections.IList getList = MiniJSONUtil.GetSafeList(battleData, "get_items");
        if (getList != null && getList.Count > 0) {
            result.battle_get_items = new appNetworkElement.DataSendGetItem[getList.Count];
            for (int i=0, imax=getList.Count; i<imax; i++) {
                appNetworkElement.DataSendGetItem dataGetItem = new appNetworkElement.DataSendGetItem();
                dataGetItem.Decode(MiniJSONUtil.GetSafeDictionary(getList, i));
                result.battle_get_items[i] = dataGetItem;
                // Every saved item of material type adds 1 to both the displayed and the
                // registered material counts.
                if (dataGetItem.item_type == (int)appNetworkDefine.ITEM_TYPE.MATERIAL) {
                    appCommon.instance.battleInfo.AddMaterialDisp(1);
                    appCommon.instance.battleInfo.AddMaterialReg(1);
                }
            }
        }
        result.battle_weather = MiniJSONUtil.GetSafeInt(battleData, "weatherType");
        System.Collections.IList weatherTableList = MiniJSONUtil.GetSafeList(battleData, "weatherTbl");
        if (weatherTableList != null && weatherTableList.Count > 0) {
            result.battle_weather_tbl = new long[weatherTableList.Count];
            for (int i = 0; i < weatherTableList.Count; i++) {
                result.battle_weather_tbl[i] = MiniJSONUtil.GetSafeLong(weatherTableList, i);
            }
        }
        // The buff carry-over is decoded straight into battle info rather than into the result.
        appCommon.instance.battleInfo.buffCarryover.Decode(MiniJSONUtil.GetSafeDictionary(battleData, "buff_carryover"));

        // ステージ情報
        System.Collections.IDictionary mapDesc = MiniJSONUtil.GetSafeDictionary(json, "map");
        // The map block is required. The areas list, however, is read from the top level of the
        // dictionary, not from "map".
        if (mapDesc == null || mapDesc.Count == 0) {
            return new ResumeInfo();
        }
        result.map_id = MiniJSONUtil.GetSafeString(mapDesc, "map_id");
        result.map_area_num = MiniJSONUtil.GetSafeInt(mapDesc, "area_num");
        // One dictionary per saved area, created even when that area's list is missing.
        System.Collections.IList areaListArray = MiniJSONUtil.GetSafeList(json, "areas");
        if (areaListArray != null) {
            result.map_area_infos = new System.Collections.Generic.Dictionary<int, System.Collections.IDictionary>[areaListArray.Count];
            for (int areaIndex = 0; areaIndex < areaListArray.Count; areaIndex++) {
                result.map_area_infos[areaIndex] = new System.Collections.Generic.Dictionary<int, System.Collections.IDictionary>();
                System.Collections.IList areaList = MiniJSONUtil.GetSafeList(areaListArray, areaIndex);
                if (areaList != null) {
                    for (int elementIndex = 0; elementIndex < areaList.Count; elementIndex++) {
                        System.Collections.IDictionary element = MiniJSONUtil.GetSafeDictionary(areaList, elementIndex);
                        if (element != null) {
                            // Elements are keyed by the hash of their "0" string, with an empty
                            // string when the key is missing. When two elements share a hash, the
                            // first is kept.
                            int hash = MiniJSONUtil.GetSafeString(element, "0", string.Empty).GetHashCode();
                            if (!result.map_area_infos[areaIndex].ContainsKey(hash)) {
                                result.map_area_infos[areaIndex].Add(hash, element);
                            }
                        }
                    }
                }
            }
        }

        result.security_log = MiniJSONUtil.GetSafeDictionary(json, "security_log");

        // プレイヤー情報
        System.Collections.IDictionary playerDesc = MiniJSONUtil.GetSafeDictionary(json, "player");
        // The player block is required; without it the whole result is discarded.
        if (playerDesc == null || playerDesc.Count == 0) {
            return new ResumeInfo();
        }

        result.player_desc = MiniJSONUtil.GetSafeList(playerDesc, "desc");
        result.player_id = MiniJSONUtil.GetSafeInt(playerDesc, "id");
        // The player's values are only filled when "life" was saved, matching the member check in
        // Suspend.
        if (playerDesc.Contains("life")) {
            result.player_param = true;
            result.player_life = MiniJSONUtil.GetSafeFloat(playerDesc, "life");
            System.Collections.IList angerList = MiniJSONUtil.GetSafeList(playerDesc, "anger");
            if (angerList != null && angerList.Count > 0) {
                result.player_angers = new float[angerList.Count];
                for (int i = 0; i < angerList.Count; i++) {
                    result.player_angers[i] = MiniJSONUtil.GetSafeFloat(angerList, i);
                }
            }
            result.player_energyBomb = MiniJSONUtil.GetSafeInt(playerDesc, "energyBomb");
            result.player_weaponType = MiniJSONUtil.GetSafeInt(playerDesc, "weaponType");
            result.player_weaponLv = MiniJSONUtil.GetSafeInt(playerDesc, "weaponLv");
        }

        // The sortie party is decoded into a new deck object from whatever list "sortie_party"
        // holds.
        appPlayerPrefs.UserDeckParam param_sortie_party = new appPlayerPrefs.UserDeckParam();
        param_sortie_party.Decode_MiniJson(MiniJSONUtil.GetSafeList(json, "sortie_party"));
        result.sortie_party = param_sortie_party;

        System.Collections.IDictionary mcDataFriend = MiniJSONUtil.GetSafeDictionary(json, "buddy");
        // A saved buddy replaces the other-buddy list with this one friend and sets callBuddyApi.
        if (mcDataFriend != null) {
            appNetworkElement.DataFriend newMcDataFriend = new appNetworkElement.DataFriend();
            newMcDataFriend.Parse(mcDataFriend);
            appPlayerPrefs.SetBuddyOther(new appNetworkElement.DataFriend[]{ newMcDataFriend });
            appPlayerPrefs.callBuddyApi = true;
        }
        return result;
    }

}
