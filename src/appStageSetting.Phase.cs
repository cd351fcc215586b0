public partial class appStageSetting {
    /// <summary>
    /// Step states shared by the four loaders in appStageSetting; each loader uses its own subset.
    /// LOADED is the first member, so it is also the default value, and it marks an idle loader.
    /// </summary>
    private enum Phase {
        LOADED,
        LOAD_WAIT,
        LOAD_MAPSETUP,
        LOADING_MAP,
        LOAD_AREAMAP,
        LOADING_AREAMAP,
        LOAD_AREAASSET,
        LOADING_AREAASSET,
        LOAD_STAGE,
        LOADING_STAGE,
        LOAD_STAGEOBJECT,
        LOADING_STAGEOBJECT,
    }
}
