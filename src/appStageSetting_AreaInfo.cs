/*
 * Holds the state of one stage area: its JSON source, placed elements, collision lines, camera and
 * movement bounds, render parameters and drop settings. Positions are kept area-local, and offset,
 * set by the owner's UpdateConnectPoint whenever a start or end point changes, turns them into
 * stage space. The setters clamp their input against the other bounds and then ask the owning
 * appStageSetting to refresh walls, camera range or player positions, so an edit takes effect
 * immediately. The Find and Call helpers walk the elements list, which the owner's Create and
 * Remove methods keep in step with its registry.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class appStageSetting {
    public class AreaInfo {
        public appStageSetting setting;
        public appStageSetting.AreaParam areaParam;
        /// <summary>
        /// Set by Coroutine_Load for most of the transition out of this area. IsLocalAreaLoad
        /// reports true while any area has it set.
        /// </summary>
        public bool loading;
        public int index;
        public bool ready;
        /// <summary>
        /// 0 means not yet known. Non-leader players and remote teams wait in Coroutine_Load until
        /// SetClearTime stores a non-zero value.
        /// </summary>
        private float clearTime;
        /// <summary>
        /// Collision lines imported from the area asset's hit file by UpdateLoadAreaAsset. While
        /// this is null, GetGeoRangeMin and GetGeoRangeMax return unbounded values and
        /// CheckHitFloor finds nothing.
        /// </summary>
        public sysHitObjectGeoLine[] hitGeo;
        /// <summary>
        /// Created in CreateElement, and in AddArea for template areas, once the area's elements
        /// exist.
        /// </summary>
        public appGambitController gambit;
        public float camOffsetY;
        public float camLensShiftY;
        public float camLeft;
        public float camRight;
        /// <summary>
        /// Values above -100 count as unset and fall back to the shared CAMERA_ZOOM value; see
        /// GetCameraZoom and SetCameraZoom.
        /// </summary>
        public float camZoom;
        /// <summary>
        /// The area-local x where players line up; it is kept at least BASEPOS_RANGE inside left
        /// and right.
        /// </summary>
        public float basepos;
        public bool autoOffsetY;
        public bool ignoreWeather;
        /// <summary>
        /// Null until InstantiateStage runs, and it stays null for teams that are not displayed.
        /// </summary>
        public appStage stage;

        public string name = string.Empty;
        public string id = string.Empty;
        public string mapId = string.Empty;
        public System.Collections.Generic.List<appObjectElement> elements = new System.Collections.Generic.List<appObjectElement>();
        public System.Collections.Generic.List<appObjectElement> bossElements = new System.Collections.Generic.List<appObjectElement>();
        public Vector3 start = Vector3.zero;
        public Vector3 end = Vector3.zero;
        /// <summary>
        /// left and right are the movement bounds, used for the walls. They default to ±100 and are
        /// later kept within start and end.
        /// </summary>
        public float left = -100;
        public float right = 100;
        /// <summary>
        /// Stays invalid unless CreateElement finds active weather for this area.
        /// </summary>
        public int weatherType = appCommonParam.INVALID_WEATHER_ID;

        /// <summary>
        /// Fog defaults are overwritten in SetupMap from RenderSettings and then from the area's
        /// render block.
        /// </summary>
        public appStageSetting.ParamFog fog00 = new appStageSetting.ParamFog();
        public appStageSetting.ParamAmbient ambient00 = new appStageSetting.ParamAmbient();
        public appStageSetting.ParamLight light00 = new appStageSetting.ParamLight();
        public appStageSetting.ParamLight light01 = new appStageSetting.ParamLight();
        /// <summary>
        /// The area-local to stage-space translation, recomputed by UpdateConnectPoint; its z is
        /// always 0 after that call.
        /// </summary>
        public Vector3 offset = Vector3.zero;
        /// <summary>
        /// Filled from the area description in CreateElement; the class defaults apply until then.
        /// </summary>
        public appStageSetting.ParamIngameDropHate ingameDropHate = new appStageSetting.ParamIngameDropHate();
        public appStageSetting.ParamIngameDropExcite ingameDropExcite = new appStageSetting.ParamIngameDropExcite();

        /// <summary>
        /// index must match this area's slot in the owner's array. RemoveArea renumbers the areas
        /// when one is removed.
        /// </summary>
        public AreaInfo(appStageSetting _setting, int _index) {
            this.setting = _setting;
            this.index = _index;
        }

        public appObjectLayer objectLayer {
            get {
                return this.setting.GetObjectLayer();
            }
        }

        /// <summary>
        /// long.TryParse leaves 0 when id is not numeric, as with the "template/blocks/block" id
        /// that AddArea assigns.
        /// </summary>
        public long idNum {
            get {
                long n = 0;
                long.TryParse(this.id, out n);
                return n;
            }
        }

        /// <summary>
        /// Iterates over a copy, because DestroyElement removes each element from this.elements.
        /// The stage object is destroyed afterwards.
        /// </summary>
        public void Release() {
            appObjectElement[] array = this.elements.ToArray();
            for (int i = 0; i < array.Length; i++) {
                this.setting.DestroyElement(array[i]);
            }
            this.setting.DestroyStage(this.index);
        }

        public void Remove() {
            this.setting.RemoveArea(this.index);
        }

        // オブジェクトインスタンス情報のみ破棄
        public void RemoveElement(appObjectElement element) {
            this.setting.RemoveElement(element);
        }

        public appGimmickElement CreateElementGimmick(string guid, int lv, string id, Vector3 pos, System.Collections.IDictionary work) {
            return this.setting.CreateElementGimmick(this.index, guid, lv, id, pos, work);
        }
        public appCharaElement CreateElementChara(string guid, appObject.Side side, int lv, string id, Vector3 pos, System.Collections.IDictionary work) {
            return this.setting.CreateElementChara(this.index, guid, side, lv, id, pos, work);
        }
        public appCharaElement CreateElementBoss(string guid, appObject.Side side, int lv, string id, Vector3 pos, System.Collections.IDictionary work) {
            return this.setting.CreateElementBoss(this.index, guid, side, lv, id, pos, work);
        }
        public appCharaElement CreateElementSummon(string guid, appObject.Side side, int lv, string id, Vector3 pos, System.Collections.IDictionary work) {
            return this.setting.CreateElementSummon(this.index, guid, side, lv, id, pos, work);
        }

        public void InstantiateStage() {
            this.setting.InstantiateStage(this.index, true);
        }

        public void LoadAreaAsset(bool instantiate) {
            this.setting.LoadAreaAsset(this.index, instantiate);
        }

        public void LoadObject() {
            this.setting.LoadAreaObject(this.index);
        }

        public bool IsLoaded() {
            return this.setting.IsLoaded();
        }

        // コリジョン範囲取得
        public Vector3 GetGeoRangeMin() {
            // Only x is reduced across the lines, so y and z stay at float.MaxValue. With no hit
            // lines it returns float.MinValue, which disables the start clamp in CreateElement.
            if (this.hitGeo != null) {
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                for (int i = 0; i < this.hitGeo.Length; i++) {
                    Vector3 value = this.hitGeo[i].CalcLocalMin();
                    if (min.x > value.x) {
                        min.x = value.x;
                    }
                }
                return min;
            }
            return new Vector3(float.MinValue, float.MinValue, float.MinValue);
        }
        // コリジョン範囲取得
        public Vector3 GetGeoRangeMax() {
            // The mirror of GetGeoRangeMin: only x is raised, and with no lines float.MaxValue
            // disables the end clamp.
            if (this.hitGeo != null) {
                Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                for (int i = 0; i < this.hitGeo.Length; i++) {
                    Vector3 value = this.hitGeo[i].CalcLocalMax();
                    if (max.x < value.x) {
                        max.x = value.x;
                    }
                }
                return max;
            }
            return new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        }

        public bool CheckHitFloor(ref Vector3 intersection, Vector3 pos) {
            return this.setting.CheckHitFloor(this.index, ref intersection, pos);
        }

        /// <summary>
        /// Drops the start point onto the floor below it. It converts the point to layer space,
        /// probes with CheckHitFloor, and subtracts both offsets again so start stays area-local.
        /// Returns false and leaves start unchanged when nothing is hit.
        /// </summary>
        public bool CalcStartPoint() {
            Vector3 start = this.GetStartPoint() + this.objectLayer.offset;
            Vector3 floor = start;
            if (this.CheckHitFloor(ref floor, start)) {
                this.SetStartPoint(floor - this.offset - this.objectLayer.offset);
                return true;
            }
            return false;
        }
        public bool CalcEndPoint() {
            Vector3 end = this.GetEndPoint() + this.objectLayer.offset;
            Vector3 floor = end;
            if (this.CheckHitFloor(ref floor, end)) {
                this.SetEndPoint(floor - this.offset - this.objectLayer.offset);
                return true;
            }
            return false;
        }

        public Vector3 GetStartPoint() {
            return this.start + this.offset;
        }
        public void SetStartPoint(Vector3 _start) {
            // Keeps start at least 10 units left of end: with end.x at 10, a requested start.x of
            // 5 becomes 0.
            if (this.end.x - 10.0f < _start.x) {
                _start.x = this.end.x - 10.0f;
            }
            // Only a real change pulls left inward and reconnects the areas. SetGeoRange runs in
            // every case so the hit lines follow the current start and end.
            if (this.start != _start) {
                this.start = _start;
                if (this.left < this.start.x) {
                    this.left = this.start.x;
                    this.setting.UpdateLeftPos();
                }
                this.setting.UpdateConnectPoint();
            }
            this.SetGeoRange();
        }

        public Vector3 GetEndPoint() {
            return this.end + this.offset;
        }
        public void SetEndPoint(Vector3 _end) {
            // Keeps end at least 10 units right of start: with start.x at -10, a requested end.x
            // of -5 becomes 0.
            if (this.start.x + 10.0f > _end.x) {
                _end.x = this.start.x + 10.0f;
            }
            // As with start, a change pulls right inward, moves the right wall and reconnects the
            // areas.
            if (this.end != _end) {
                this.end = _end;
                if (this.right > this.end.x) {
                    this.right = this.end.x;
                    this.setting.UpdateRightPos();
                }
                this.setting.UpdateConnectPoint();
            }
            this.SetGeoRange();
        }

        public float GetLeftPos() {
            return this.left + this.offset.x;
        }
        public void SetLeftPos(float l) {
            // Clamps to the range from start.x to right - 10. With start.x -10 and right 10, a
            // request of -15 becomes -10 and a request of 5 becomes 0.
            if (this.start.x > l) {
                l = this.start.x;
            }
            if (this.right - 10 < l) {
                l = this.right - 10;
            }
            if (this.left != l) {
                this.left = l;
                this.setting.UpdateLeftPos();
                this.setting.UpdateRightPos();
            }
        }

        public float GetRightPos() {
            return this.right + this.offset.x;
        }
        public void SetRightPos(float r) {
            // Clamps to the range from left + 10 to end.x; both walls are refreshed when the value
            // changes.
            if (this.end.x < r) {
                r = this.end.x;
            }
            if (this.left + 10 > r) {
                r = this.left + 10;
            }
            if (this.right != r) {
                this.right = r;
                this.setting.UpdateLeftPos();
                this.setting.UpdateRightPos();
            }
        }

        public float GetCameraOffsetY() {
            return this.camOffsetY;
        }
        public void SetCameraOffsetY(float offset) {
            this.camOffsetY = offset;
        }

        public float GetLensShiftY() {
            // Adds a fixed base to the stored shift: 0.9 with automatic Y offset and 0.216
            // without. A stored 0.1 therefore gives 1.0 or 0.316.
            return this.camLensShiftY + (this.autoOffsetY ? 0.9f : 0.216f);// 初期値
        }
        public void SetLensShiftY(float offset) {
            this.camLensShiftY = offset;
        }

        public float GetCameraLeftPos() {
            // Equal camLeft and camRight, including both at their default 0, mean no camera bounds
            // were set, and the movement bounds are used instead.
            if (this.camLeft == this.camRight) {
                return this.GetLeftPos();
            }
            return this.camLeft + this.offset.x;
        }
        public void SetCameraLeftPos(float l) {
            // Clamps to the range from start.x to camRight - 1, keeping at least 1 unit of camera
            // range.
            if (this.start.x > l) {
                l = this.start.x;
            }
            if (this.camRight - 1 < l) {
                l = this.camRight - 1;
            }
            if (this.camLeft != l) {
                this.camLeft = l;
                this.setting.UpdateCameraRange();
            }
        }

        public float GetCameraRightPos() {
            if (this.camLeft == this.camRight) {
                return this.GetRightPos();
            }
            return this.camRight + this.offset.x;
        }
        public void SetCameraRightPos(float r) {
            if (this.end.x < r) {
                r = this.end.x;
            }
            if (this.camLeft + 1 > r) {
                r = this.camLeft + 1;
            }
            if (this.camRight != r) {
                this.camRight = r;
                this.setting.UpdateCameraRange();
            }
        }

        public float GetCameraZoom() {
            // The same rule as appStageSetting.GetZoom: any value above -100 gives the shared
            // CAMERA_ZOOM value.
            if (this.camZoom > -100) {
                return appCommon.instance.valueList.GetFieldFloat("CAMERA_ZOOM");
            }
            return this.camZoom;
        }
        public void SetCameraZoom(float z) {
            // Clamps to -100 at most, so a stored zoom of exactly -100 is kept while a value above
            // it is treated as unset. The camera is updated on change.
            if (z > -100) {
                z = -100;
            }
            if (this.camZoom != z) {
                this.camZoom = z;
                this.setting.UpdateCameraZoom(false);
            }
        }

        public bool GetCameraAutoOffsetY() {
            return this.autoOffsetY;
        }
        public void SetCameraAutoOffsetY(bool sw) {
            this.autoOffsetY = sw;
        }

        public bool GetIgnoreWeather() {
            return this.ignoreWeather;
        }
        public void SetIgnoreWeather(bool sw) {
            this.ignoreWeather = sw;
        }

        public float GetBasePos() {
            return this.basepos + this.offset.x;
        }
        public void SetBasePos(float p) {
            // With left -10, right 10 and BASEPOS_RANGE 5, a request of -8 becomes -5 and a
            // request of 7 becomes 5. On a change, the local players are moved to the new base.
            if (this.left + appStageSetting.BASEPOS_RANGE > p) {
                p = this.left + appStageSetting.BASEPOS_RANGE;
            }
            if (this.right - appStageSetting.BASEPOS_RANGE < p) {
                p = this.right - appStageSetting.BASEPOS_RANGE;
            }
            if (this.basepos != p) {
                this.basepos = p;
                this.setting.UpdateBasePos(this.index);
            }
        }

        public appStageSetting GetStageSetting() {
            return this.setting;
        }

        public appTeam GetTeam() {
            return this.setting.GetTeam();
        }

        public appCharaElement GetBossElement() {
            // Returns the first boss element, in creation order, that passes the NOT_BOSS and HIDE
            // option check, cast to appCharaElement.
            foreach (appObjectElement element in this.bossElements) {
                if (!element.IsOption(appObjectElement.OPTION_NOT_BOSS | appObjectElement.OPTION_HIDE)) {
                    return element as appCharaElement;
                }
            }
            return null;
        }

        public int GetLastAttacker() {
            appCharaElement boss = this.GetBossElement();
            // Only multi-life bosses have a shared life entry to ask. The result is -1 when there
            // is no boss, no multi-life option or no entry.
            if (boss != null && boss != null && boss.IsOption(appObjectElement.OPTION_MULTILIFE)) {
                appGameParam.MultiLife.Param param = appCommon.instance.battleInfo.GetMultiLife(boss.GetAreaIndex(), boss.GetGuid());
                if (param != null) {
                    return (int)param.lastAttacker;
                }
            }
            return -1;
        }

        // エリアの参照範囲を設定
        public void SetGeoRange() {
            // Restricts each hit line to the range from start.x to end.x; without hit lines
            // nothing happens.
            if (this.hitGeo != null) {
                for (int i = 0; i < this.hitGeo.Length; i++) {
                    this.hitGeo[i].SetRangeX(this.start.x, this.end.x);
                }
            }
        }

        public float GetClearTime() {
            return this.clearTime;
        }

        public void SetClearTime(float time) {
            this.clearTime = time;
        }

        /// <summary>
        /// Returns -1 when the owner has no team.
        /// </summary>
        public int GetRank() {
            appTeam team = this.setting.GetTeam();
            if (team != null) {
                return team.GetAreaRank(this.index);
            }
            return -1;
        }

        public void SetReady(bool sw) {
            this.ready = sw;
        }

        public bool GetReady() {
            return this.ready;
        }

        public void CallElement(System.Action<appObjectElement> func) {
            for (int i = 0; i < this.elements.Count; i++) {
                // Null entries are skipped. FindElement and the other Find methods below do not
                // skip them.
                if (this.elements[i] != null) {
                    func.Invoke(this.elements[i]);
                }
            }
        }

        public void CallObject(System.Action<appObject> func) {
            for (int i = 0; i < this.elements.Count; i++) {
                if (this.elements[i] != null && this.elements[i].hasOwner) {
                    func.Invoke(this.elements[i].GetOwner());
                }
            }
        }

        public appObjectElement FindElementFromHash(int guidHash) {
            for (int i = 0; i < this.elements.Count; i++) {
                if (this.elements[i].GetGuidHash() == guidHash) {
                    return this.elements[i];
                }
            }
            return null;
        }

        public appObjectElement FindElement(string guid) {
            // Matches on the hash of guid, the same comparison FindElementFromHash makes with a
            // precomputed hash.
            int hash = guid.GetHashCode();
            for (int i = 0; i < this.elements.Count; i++) {
                if (this.elements[i].GetGuidHash() == hash) {
                    return this.elements[i];
                }
            }
            return null;
        }

        public appObjectElement FindElement(int index) {
            for (int i = 0; i < this.elements.Count; i++) {
                if (this.elements[i].GetIndex() == index) {
                    return this.elements[i];
                }
            }
            return null;
        }

        public appObjectElement FindElementFromID(int id) {

            for (int i = 0; i < this.elements.Count; i++) {
                // Compares string forms: 22410126 matches an element whose id is "22410126" but
                // not one stored with a different spelling of the number.
                if (this.elements[i].GetId() == id.ToString()) {
                    return this.elements[i];
                }
            }
            return null;
        }

        public appObjectElement FindElement(System.Func<appObjectElement, bool> action) {
            // A null predicate returns null. The FindElements variants also return null in that
            // case, not an empty list.
            if (action == null) {
                return null;
            }
            for (int i = 0; i < this.elements.Count; i++) {
                if (action.Invoke(this.elements[i])) {
                    return this.elements[i];
                }
            }
            return null;
        }

        public List<appObjectElement> FindElements(System.Func<appObjectElement, bool> action) {
            if (action == null) {
                return null;
            }
            List<appObjectElement> elems = new List<appObjectElement>();
            for (int i = 0; i < this.elements.Count; i++) {
                if (action.Invoke(this.elements[i])) {
                    elems.Add(this.elements[i]);
                }
            }
            return elems;
        }
        public List<appObjectElement> FindElements(System.Func<appObjectElement, Vector3, float, bool> action, Vector3 pos, float dist) {
            if (action == null) {
                return null;
            }
            List<appObjectElement> elems = new List<appObjectElement>();
            for (int i = 0; i < this.elements.Count; i++) {
                if (action.Invoke(this.elements[i], pos, dist)) {
                    elems.Add(this.elements[i]);
                }
            }
            return elems;
        }

        public List<appObjectElement> FindElements(System.Func<appObjectElement, Vector3, Vector4, bool> action, Vector3 pos, Vector4 dist) {
            if (action == null) {
                return null;
            }
            List<appObjectElement> elems = new List<appObjectElement>();
            for (int i = 0; i < this.elements.Count; i++) {
                if (action.Invoke(this.elements[i], pos, dist)) {
                    elems.Add(this.elements[i]);
                }
            }
            return elems;
        }
    }
}
