/*
 * Manages one player's party and in-battle state: a four-slot party description (Desc) built from
 * cached character data, encoded to JSON and converted for the server; the Members created from
 * it; and per-player life, scores, guard level and luck bonuses. CreateElement sorts and compacts
 * the Desc into Members. SetupGroup then files them into SHORT, MIDDLE and LONG range groups
 * linked by parent references, which lay members out along x. Operation turns input into operation
 * types and pushes them to each character object through CallObject. State, life and max life are
 * mirrored through Photon player properties, which remote players read back in Update and
 * GetState.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Ionic.Zlib;

//======================================================
// キャラ情報管理.
//======================================================
public class appTeamPlayer
{
    //======================================================
    // 定義.
    //======================================================
    // プレイヤー状態.
    public enum State
    {
        /// <summary>
        /// Values are stored in m_State and, for networked players, in Photon player properties via
        /// SetState and GetState; NONE is what a new player starts with.
        /// </summary>
        NONE         = 0,
        DISCONNECT,          // 通信エラー.
        ENTRY,               // 入室.
        TOGAME,              // ゲーム遷移中.
        CALL_PREPARE_API,    // prepare中.
        CALL_START_API,      // start中.
        LOADED,              // API通信でロードされたので待機.
        SETUP,               // 準備に入った.
        GAMING,              // ゲームに入っている.
        BACKHOME,            // ホームへ戻った.
        GAMECLEAR,           // ゲームクリア.
        CALL_FINISH_API,     // finish中.
        RETIRE,              // リタイア.
        GAMEOVER,            // ゲームオーバー.
        CONTINUE,            // コンティニュー.
        REVIVE,              // つなぐ泉で復活.
        DEAD,                // しんでる.
    }

    // プレイヤー情報.
    [System.Serializable]
    public class Desc
    {
        /// <summary>
        /// One party slot holding level, character id, server data id, friend id, and luck and stat
        /// extensions. Every constructor except the copy constructor chains to Param(lv, id, sid).
        /// That constructor fills luck and extensions from locally cached character data when the
        /// data id is found there. Later constructors overwrite those fields from buddy data or
        /// from the passed DataChara.
        /// </summary>
        [System.Serializable]
        public class Param
        {
            public bool                         valid;              // 有効フラグ.
            public bool                         leader;             // リーダー設定.
            public int                          lv;                 // LEVEL.
            public long                         friend;             // フレンドid
            /// <summary>
            /// _id may carry a prefix before a slash; the id property strips it, so lookups and
            /// Encode use the part after the first slash.
            /// </summary>
            public string                       _id = string.Empty; // id.
            public long                         _dataId;            // ユーザーキャラid

            /// <summary>
            /// Resolved from id by the base constructor and by Decode; when null, name returns
            /// empty and priority returns int.MaxValue.
            /// </summary>
            private appCharaParam.Data          _data;              // 魔法石情報.
            private int                         _luck = 1;          // じんわり運.
            /// <summary>
            /// ObscuredInt from the anti-cheat library keeps these values masked in memory; the int
            /// properties below convert them back when read.
            /// </summary>
            public ObscuredInt                  _extendLuck = 0;    // 加算運.
            public ObscuredInt                  _extendHp = 0;      // 加算体力.
            public ObscuredInt                  _extendAtk = 0;     // 加算力.
            public ObscuredInt                  _extendSpd = 0;     // 加算素早.

            /// <summary>
            /// Only the DataChara constructor sets these two; _luck then holds their sum, and the
            /// other constructors leave them at 1 and 0.
            /// </summary>
            public int                          _base_luck = 1;    // 基礎運.
            public int                          _bonus_luck = 0;    // 欠片増加による運増加値

            //------------------------------.
            public Param() {}

            /// <summary>
            /// Marks the slot valid, then looks up the character by dataId in player prefs; when it
            /// is not found, luck stays 1 and every extension stays 0. _data is resolved last, from
            /// the stripped id.
            /// </summary>
            public Param(int _lv, string _lid, long _sid)
            {
                valid  = true;
                lv     = _lv;
                _id      = _lid;
                _dataId  = _sid;
                appNetworkElement.DataChara charaData;
                if (appPlayerPrefs.TryGetCharaData(dataId, out charaData))
                {
                    _luck        = charaData.luck + charaData.bonus_luck;
                    _extendLuck  = charaData.extend_luck;
                    _extendHp    = charaData.extend_hp;
                    _extendAtk   = charaData.extend_attack;
                    _extendSpd   = charaData.extend_speed;
                }
                _data = appCharaParam.GetData(id);
            }

            public Param(int _lv, string _lid, long _sid, bool isLeader) : this(_lv, _lid, _sid)
            {
                leader   = isLeader;
            }

            public Param(int _lv, string _lid, long _sid, long frid) : this(_lv, _lid, _sid)
            {
                friend   = frid;
            }

            /// <summary>
            /// Runs the base lookup by data id first; then, if the friend id has buddy data, it
            /// replaces luck and extensions with the values of that friend's leader character.
            /// </summary>
            public Param(int _lv, string _lid, long _sid, bool isLeader, long frid) : this(_lv, _lid, _sid)
            {
                leader   = isLeader;
                friend   = frid;
                appPlayerPrefs.BuddyInfo data;
                if (appPlayerPrefs.TryGetBuddyData(friend, out data))
                {
                    appNetworkElement.DataChara charaData = data.data.friend_user.leader_user_char;
                    _luck        = charaData.luck + charaData.bonus_luck;
                    _extendLuck  = charaData.extend_luck;
                    _extendHp    = charaData.extend_hp;
                    _extendAtk   = charaData.extend_attack;
                    _extendSpd   = charaData.extend_speed;
                }
            }

            /// <summary>
            /// Chains to the base constructor, which may fill values from player prefs, then
            /// overwrites luck, the extensions and the base and bonus split from charaData itself,
            /// so the passed data wins. friend is set to -1 so the slot counts as the player's own
            /// character.
            /// </summary>
            public Param(bool isLeader, ref appNetworkElement.DataChara charaData) : this((int)charaData.level, charaData.char_id.ToString(), charaData.id)
            {
                leader       = isLeader;
                friend       = -1L;
                _luck        = charaData.luck + charaData.bonus_luck;
                _extendLuck  = charaData.extend_luck;
                _extendHp    = charaData.extend_hp;
                _extendAtk   = charaData.extend_attack;
                _extendSpd   = charaData.extend_speed;
                _base_luck = charaData.luck;
                _bonus_luck = charaData.bonus_luck;
            }

            /// <summary>
            /// Copies only valid, lv, _id, _dataId and leader. friend, luck and the extension
            /// fields keep their defaults, and _data stays null, so the copy's name is empty and
            /// its priority is int.MaxValue.
            /// </summary>
            public Param(Param src)
            {
                valid  = src.valid;
                lv     = src.lv;
                _id      = src._id;
                _dataId  = src._dataId;
                leader = src.leader;
            }

            //------------------------------.
            // 有効なパラメータか.
            public bool isValid
            {
                get
                {
                    // A slot is valid only if its flag is set, its level is positive and the
                    // stripped id is non-empty; Desc filters on this before encoding, sending to
                    // the server or creating members.
                    return valid && lv > 0 && !string.IsNullOrEmpty(id);   // 魔法石.
                }
            }

            // フレンド情報か.
            public bool isFriend
            {
                get
                {
                    // friend is -1 for the player's own characters; whether a value counts as a
                    // server id is decided by appNetworkUtil.
                    return appNetworkUtil.IsValidServerId(friend);
                }
            }

            // ユーザーキャラのIDを返す.
            public long dataId
            {
                get
                {
                    return _dataId;
                }
            }

            // 魔法石.
            public string id
            {
                get
                {
                    // Example: "abc/123" gives "123"; an id without a slash is returned unchanged.
                    int index = _id.IndexOf("/");
                    if (index != -1)
                    {
                        return _id.Substring(index + 1, _id.Length - (index + 1));
                    }
                    return _id;
                }
            }

            // つなぐ魔石の体力.
            public int life
            {
                get
                {
                    // _extendHp is scaled by 1/1000 and truncated; for example, 2500 gives 2 and
                    // 999 gives 0.
                    return (int)((int)_extendHp * 0.001f);
                }
            }

            // 運.
            public int luck
            {
                get
                {
                    return _luck;
                }
            }

            // じんわり運.
            public int extendLuck
            {
                get
                {
                    return _extendLuck;
                }
            }
            
            // 加算HPパーセント.
            public int extendHp
            {
                get
                {
                    return _extendHp;
                }
            }

            // 加算攻撃.
            public int extendAtk
            {
                get
                {
                    return _extendAtk;
                }
            }

            // 加算素早さ.
            public int extendSpd
            {
                get
                {
                    return _extendSpd;
                }
            }

            // 名前.
            public string name
            {
                get
                {
                    if (_data != null)    // 魔法石.
                    {
                        return _data.GetName();
                    }
                    return string.Empty;
                }
            }

            // ソート用優先度.
            public int priority
            {
                get
                {
                    if (_data != null)    // 魔法石.
                    {
                        // Lower values sort earlier in Desc.Sort; the value depends on the weapon
                        // type of the resolved data.
                        return appCommonParam.GetWeaponPriority(_data.GetWeaponType());
                    }
                    return int.MaxValue;
                }
            }

            //---.
            public System.Collections.IDictionary Encode()
            {
                // Writes the stripped id rather than the raw _id, so a slash prefix does not
                // survive an Encode and Decode round trip. The keys match those read by both
                // Decode overloads.
                System.Collections.IDictionary jsonParam = MiniJSONUtil.CreateDictionary();
                jsonParam.Add("leader", leader);
                jsonParam.Add("lv", lv);
                jsonParam.Add("id", id);
                jsonParam.Add("dataid", dataId);
                jsonParam.Add("friend", friend);
                jsonParam.Add("luck", _luck);
                jsonParam.Add("extLuck", _extendLuck);
                jsonParam.Add("extHp", _extendHp);
                jsonParam.Add("extAtk", _extendAtk);
                jsonParam.Add("extSpd", _extendSpd);
                return jsonParam;
            }

            //---.
            public sysJson EncodeOld()
            {
                // Uses the same keys as Encode, written through sysJson; here the obscured values
                // are cast to int explicitly.
                sysJson jsonParam = new sysJson(sysJson.Type.OBJECT);
                jsonParam.AddField("leader", leader);
                jsonParam.AddField("lv", lv);
                jsonParam.AddField("id", id);
                jsonParam.AddField("dataid", dataId);
                jsonParam.AddField("friend", friend);
                jsonParam.AddField("luck", _luck);
                jsonParam.AddField("extLuck", (int)_extendLuck);
                jsonParam.AddField("extHp", (int)_extendHp);
                jsonParam.AddField("extAtk", (int)_extendAtk);
                jsonParam.AddField("extSpd", (int)_extendSpd);
                return jsonParam;
            }

            //---.
            public void Decode(System.Collections.IDictionary jsonParam)
            {
                // valid is set to true whatever the input holds, so isValid then depends on the
                // decoded lv and id. Absent keys yield whatever the GetSafe helpers return. _data
                // is re-resolved from the new id.
                valid   = true;
                leader  = MiniJSONUtil.GetSafeBool(jsonParam, "leader");
                lv      = MiniJSONUtil.GetSafeInt(jsonParam, "lv");
                _id     = MiniJSONUtil.GetSafeString(jsonParam, "id");
                _dataId = MiniJSONUtil.GetSafeLong(jsonParam, "dataid");
                friend  = MiniJSONUtil.GetSafeLong(jsonParam, "friend");
                _luck   = MiniJSONUtil.GetSafeInt(jsonParam, "luck");
                _extendLuck = MiniJSONUtil.GetSafeInt(jsonParam, "extLuck");
                _extendHp   = MiniJSONUtil.GetSafeInt(jsonParam, "extHp");
                _extendAtk  = MiniJSONUtil.GetSafeInt(jsonParam, "extAtk");
                _extendSpd  = MiniJSONUtil.GetSafeInt(jsonParam, "extSpd");
                _data = appCharaParam.GetData(id);
            }

            //---.
            public void Decode(sysJson jsonParam)
            {
                // Mirrors the dictionary Decode for sysJson input, with the same keys and the same
                // re-resolution of _data.
                valid   = true;
                leader  = jsonParam.GetFieldBool("leader");
                lv      = jsonParam.GetFieldInt("lv");
                _id     = jsonParam.GetFieldString("id");
                _dataId = jsonParam.GetFieldLong("dataid");
                friend  = jsonParam.GetFieldLong("friend");
                _luck   = jsonParam.GetFieldInt("luck");
                _extendLuck = jsonParam.GetFieldInt("extLuck");
                _extendHp   = jsonParam.GetFieldInt("extHp");
                _extendAtk  = jsonParam.GetFieldInt("extAtk");
                _extendSpd  = jsonParam.GetFieldInt("extSpd");
                _data = appCharaParam.GetData(id);
            }
        }

        //------------------------------.
        public Desc()
        {
        }

        //---.
        public Desc(System.Collections.IList json)
        {
            // A null list leaves all four slots empty.
            if(json != null) Decode(json);
        }

        //------------------------------.
        // プレイヤー情報取得.
        public Param this[int index]
        {
            get
            {
                // Unlike GetParam, there is no range check here; an index outside the array throws
                // IndexOutOfRangeException.
                return list[index];
            }
        }

        // 作成数.
        public int count
        {
            get
            {
                return list.Length;
            }
        }

        // リセット.
        public void Clear()
        {
            // Empties each slot but keeps the array, so count is unchanged.
            for(int i=0; i<list.Length; i++)
            {
                list[i] = null;
            }
        }

        //---.
        public void Sort()
        {
            // Orders slots by ascending priority. Empty slots use int.MaxValue, so they move after
            // any slot with a lower priority. CreateElement calls this before building members, so
            // member order follows priority.
            ArrayUtil.StableSort<Param>(list, (Param x, Param y) =>
            {
                int a = int.MaxValue;
                int b = int.MaxValue;
                if (x != null) a = x.priority;
                if (y != null) b = y.priority;
                return a.CompareTo(b);
            });
        }

        //---.
        public void Add(int index, int lv, string id, long sid)
        {
            // Each Add overload rejects an index outside the array with an error log and leaves
            // the slot unchanged; a valid index overwrites whatever the slot held.
            if (index < 0 || index >= list.Length)
            {
                Debug.LogError("インデックスがリストサイズを超えています > index=" + index);
                return;
            }
            list[index] = new Param(lv, id, sid);
        }

        //---.
        public void Add(int index, int lv, string id, long sid, bool isleader)
        {
            if (index < 0 || index >= list.Length)
            {
                Debug.LogError("インデックスがリストサイズを超えています > index=" + index);
                return;
            }
            list[index] = new Param(lv, id, sid, isleader);
        }

        //---.
        public void Add(int index, Param param)
        {
            if (index < 0 || index >= list.Length)
            {
                Debug.LogError("インデックスがリストサイズを超えています > index=" + index);
                return;
            }
            // Stores a new Param built by the copy constructor, so the slot does not share the
            // caller's object, but it also starts without the source's luck and extension values.
            list[index] = new Param(param);
        }

        //---.
        public void Add(int index, appNetworkElement.DataChara charaData, bool isLeader)
        {
            if (index < 0 || index >= list.Length)
            {
                Debug.LogError("インデックスがリストサイズを超えています > index=" + index);
                return;
            }
            // Calls the constructor that takes a leader flag, so luck and extensions come from
            // player prefs looked up by id, not from charaData.
            list[index] = new Param((int)charaData.level, charaData.char_id.ToString(), charaData.id, isLeader);
        }

        //---.
        public void AddArrange(int index, int lv, string id, long sid)
        {
            // Inserts a non-friend slot, using -1 as the friend id.
            AddArrange(index, lv, id, sid, -1L);
        }

        //---.
        public void Add(int index, int lv, string id, long sid, long frid)
        {
            if(index < 0 || index >= list.Length)
            {
                Debug.LogError("インデックスがリストサイズを超えています > index=" + index);
                return;
            }
            list[index] = new Param(lv, id, sid, frid);
        }

        //---.
        public void Add(int index, int lv, string id, long sid, bool isleader, long frid)
        {
            if (index < 0 || index >= list.Length)
            {
                Debug.LogError("インデックスがリストサイズを超えています > index=" + index);
                return;
            }
            list[index] = new Param(lv, id, sid, isleader, frid);
        }

        //---.
        public void Add(int index, bool isleader, ref appNetworkElement.DataChara charaData)
        {
            if (index < 0 || index >= list.Length)
            {
                Debug.LogError("インデックスがリストサイズを超えています > index=" + index);
                return;
            }
            list[index] = new Param(isleader, ref charaData);
        }

        // ソートをかけながら追加.
        public void AddArrange(int index, int lv, string id, long sid, long frid)
        {
            if(index < 0 || index >= list.Length)
            {
                Debug.LogError("インデックスがリストサイズを超えています > index=" + index);
                return;
            }
            // Shifts the slots from index onward one place right and drops the last slot. Example:
            // [A,B,C,D] with index 1 becomes [A,new,B,C], and D is lost.
            for(int i=list.Length-2; i>=index; i--)
            {
                list[i+1] = list[i];
            }
            list[index] = new Param(lv, id, sid, frid);
        }

        //---.
        public void Remove(int index)
        {
            if(index < 0 || index >= list.Length)
            {
                Debug.LogError("インデックスがリストサイズを超えています > index=" + index);
                return;
            }
            list[index] = null;
        }

        //---.
        public void RemoveArrange(int index)
        {
            if (index < 0 || index >= list.Length)
            {
                Debug.LogError("インデックスがリストサイズを超えています > index=" + index);
                return;
            }
            list[index] = null;
            // Closes the gap by moving later slots left and clearing each vacated slot. Example:
            // [A,B,C,D] with index 1 becomes [A,C,D,null].
            for (int i = index; i < list.Length - 1; i++)
            {
                list[i] = list[i + 1];
                list[i + 1] = null;
            }
        }

        // メンバーの設定状態を更新.
        public void ClearLeader()
        {
            for(int i=0; i<list.Length; i++)
            {
                if(list[i] != null) list[i].leader = false;
            }
        }

        // 指定メンバーをリーダーに設定.
        public void SetLeader(int index)
        {
            if (index < 0 || index >= list.Length)
            {
                Debug.LogError("インデックスがリストサイズを超えています > index=" + index);
                return;
            }
            // The target must be an existing valid slot; otherwise the current leader flags stay
            // as they are.
            if (list[index] == null || !list[index].isValid) 
            {
                Debug.LogWarning("無効なメンバーをリーダーにはできません");
                return;
            }
            for(int i=0; i<list.Length; i++)
            {
                if (list[i] != null) list[i].leader = false;
            }
            list[index].leader = true;
        }

        // リーダーのパラメータを取得.
        public Param GetLeader()
        {
            // Returns null when no valid slot has the leader flag.
            Param param = null;
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i] != null && list[i].isValid && list[i].leader)
                {
                    param = list[i];
                    break;
                }
            }
            return param;
        }

        // リーダーのインデックスを取得.
        public int GetLeaderIndex()
        {
            // Returns the first valid slot flagged as leader; when there is none the result is 0,
            // the same as a leader in the first slot.
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i] != null && list[i].isValid && list[i].leader)
                {
                    return i;
                }
            }
            return 0;
        }

        // パラメータを取得.
        public Param GetParam(int index)
        {
            if(index < 0 || index >= list.Length)
            {
                Debug.LogError("インデックスがリストサイズを超えています > index=" + index);
                return null;
            }
            return list[index];
        }

        // 有効人数を取得 (完了計測用).
        public int GetValidMemberCount()
        {
            int valid = 0;
            // Counts non-null slots that pass isValid.
            for(int i=0; i<count; i++)
            {
                if(list[i] != null && list[i].isValid) valid++;
            }
            return valid;
        }

        public Desc Copy()
        {
            // Builds a fresh four-slot Desc. Each non-empty slot goes through Add, which copies it
            // with the copy constructor, so luck and extensions are not carried over.
            Desc team = new Desc();
            for(int i=0; i<count; i++)
            {
                Param param = GetParam(i);
                if(param != null)
                {
                    team.Add(i, param);
                }
            }
            return team;
        }

        //---.
        public Param[] ToArray()
        {
            // Returns only valid slots, compacted, so array positions can differ from slot
            // indices. Example: [A, null, B, C] gives [A, B, C].
            List<Param> list = new List<Param>();
            for (int i = 0; i < this.list.Length; i++)
            {
                if (this.list[i] != null && this.list[i].isValid)
                {
                    list.Add(this.list[i]);
                }
            }
            return list.ToArray();
        }

        //---.
        public appNetworkElement.DataSendPartyChara[] ConvertServerData()
        {
            List<appNetworkElement.DataSendPartyChara> listData = new List<appNetworkElement.DataSendPartyChara>();
            // Position of the leader in the compacted list being built, not its slot index; -1
            // means none was found.
            int leaderIndex = -1;
            for (int i = 0; i < list.Length; i++)
            {
                Param param = list[i];
                if (param != null)
                {
                    if (param.isValid)
                    {
                        // A friend slot is sent under the friend's id, with its data id as friend
                        // data; an own slot is sent under the local user id.
                        if (param.isFriend)
                        {
                            appNetworkElement.DataSendPartyChara s_member = new appNetworkElement.DataSendPartyChara(param.friend);
                            s_member.SetFriendData(param.dataId);
                            listData.Add(s_member);
                        }
                        else
                        {
                            appNetworkElement.DataSendPartyChara s_member = new appNetworkElement.DataSendPartyChara(appPlayerPrefs.GetUserId());
                            s_member.SetCharaData(param.dataId);
                            listData.Add(s_member);
                        }
                    }
                    // Only a valid leader is taken, at its position in the compacted list.
                    if (param.isValid && param.leader)
                    {
                        leaderIndex = listData.Count - 1;
                    }
                }
            }
            // リーダーキャラを先頭に.
            if (leaderIndex > 0)
            {
                appNetworkElement.DataSendPartyChara data = listData[0];
                listData[0] = listData[leaderIndex];
                listData[leaderIndex] = data;
            }
            return listData.ToArray();
        }

        // 運をチェック
        public int GetTeamLuck()
        {
            // Highest luck plus extendLuck among valid non-friend slots, or 0 when there is none.
            // Example: slots with 5+2 and 8+0 give 8.
            int teamLuck = 0;
            for(int i = 0; i < list.Length; i++)
            {
                if (list[i] != null && list[i].isValid && !list[i].isFriend && teamLuck < (list[i].luck + list[i].extendLuck))
                {
                    teamLuck = list[i].luck + list[i].extendLuck;
                }
            }
            return teamLuck;
        }

        // 最も適切な運をチェック
        public bool GetTeamLuck(out int luck,out int bonus,out int ext)
        {
            // Defaults returned when the chosen slot's data is not found in player prefs.
            luck = 1;
            bonus = 0;
            ext = 0;

            // Returns false only when no slot is valid; all outputs then keep their defaults.
            if(list == null || GetValidMemberCount() <= 0)
            {
                return false;
            }

            // Slot 0 is the starting candidate as it stands, without the validity and friend
            // checks the loop applies from slot 1 on. A later slot replaces it only with a
            // strictly higher luck plus extendLuck.
            Param leadersParam = list[0];

            for (int i = 1; i < list.Length; i++)
            {
                if (list[i] != null && list[i].isValid && !list[i].isFriend)
                {
                    if (leadersParam == null ||  ((leadersParam.luck + leadersParam.extendLuck) < (list[i].luck + list[i].extendLuck)))
                    {
                        leadersParam = list[i];
                    }
                }
            }

            appNetworkElement.DataChara charaData;
            // The outputs come from the cached character data for the chosen slot, not from the
            // slot's own fields. The method still returns true when that lookup fails.
            if(leadersParam != null && appPlayerPrefs.TryGetCharaData(leadersParam.dataId, out charaData))
            {
                luck = charaData.luck;
                bonus = charaData.bonus_luck;
                ext = charaData.extend_luck;
            }
            return true;
        }

        //---.
        public System.Collections.IList Encode()
        {
            // Empty and invalid slots are skipped, so the encoded list is compacted, and Decode
            // refills slots from 0 in that order.
            System.Collections.IList jsonList = MiniJSONUtil.CreateList();
            for(int i=0; i<list.Length; i++)
            {
                if(list[i] != null && list[i].isValid)
                {
                    jsonList.Add(list[i].Encode());
                }
            }
            return jsonList;
        }

        //---.
        public void Decode(System.Collections.IList json)
        {
            // Fills slot i from element i; an element for which GetSafeDictionary returns null
            // leaves its slot as it was. A list with more than four elements throws when it
            // reaches index 4.
            if (json != null && json.Count > 0)
            {
                for (int i = 0; i < json.Count; i++)
                {
                    System.Collections.IDictionary data = MiniJSONUtil.GetSafeDictionary(json, i);
                    if (data != null)
                    {
                        Param param = new Param();
                        param.Decode(data);
                        list[i] = param;
                    }
                }
            }
        }

        //------------------------------.
        // プレイヤーのチーム情報.
        public Param[] list = new Param[4];
    }

    //======================================================
    // メンバー.
    //======================================================
    // チーム運
    public class TeamLuckAbility
    {
        /// <summary>
        /// The luck value the ability was taken at; SetupGameBonus keeps the highest per ability
        /// type, and GetName and the value lookups use it.
        /// </summary>
        public int luck;
        public appObjectElement element;
        public appAbility.LuckAbility ability;

        public string GetName()
        {
            return ability.GetName(luck);
        }
    }

    //======================================================
    // グループ.
    //======================================================
    public class Group
    {
        /// <summary>
        /// Parent links form the chain SHORT &lt;- MIDDLE &lt;- LONG built by SetupGroup; position
        /// queries climb this chain so each group lines up behind its parent.
        /// </summary>
        private appTeamPlayer.Group           m_Parent;
        private float                         m_MoveSpeed;

        /// <summary>
        /// m_Members keeps insertion order and supplies layout indices; m_DepthList holds the same
        /// elements sorted by render depth.
        /// </summary>
        private List<appTeamPlayer.Member>    m_Members = new List<appTeamPlayer.Member>();
        private List<appObjectElement>        m_DepthList = new List<appObjectElement>();

        //---.
        public Group()
        {
        }

        /// <summary>
        /// Spacing in x between members of one group, and the extra gap between the end of one
        /// group and the start of the next.
        /// </summary>
        private static float GROUP_CHARADIST = 0.8f;
        private static float GROUP_DIST = 0.8f;

        // 初期化.
        public void Initialize()
        {
        }

        // 親グループを設定.
        public void SetParent(appTeamPlayer.Group parent)
        {
            m_Parent = parent;
        }
        // 親グループを取得.
        public appTeamPlayer.Group GetParent()
        {
            return m_Parent;
        }

        // グループ内人数.
        public int GetCount()
        {
            return m_Members.Count;
        }

        // 追加.
        public void Add(appTeamPlayer.Member member)
        {
            // The member's stored group index is its position at the time it was added.
            member.SetGroup(this, m_Members.Count);
            m_Members.Add(member);
            m_DepthList.Add(member.GetElement());
            SortDepthList();
        }

        // 削除.
        public void Remove(appTeamPlayer.Member member)
        {
            // Removal does not renumber the group indices stored in the remaining members; layout
            // uses GetIndex, which searches the current list instead.
            member.SetGroup(null, 0);
            m_Members.Remove(member);
            m_DepthList.Remove(member.GetElement());
            SortDepthList();
        }

        // 指定キャラがいるか.
        public bool HasIndex(appCharaElement element)
        {
            for (int i = 0; i < m_Members.Count; i++)
            {
                if (m_Members[i].GetElement() == element)
                {
                    return true;
                }
            }
            return false;
        }

        // グループ内Index取得.
        public int GetIndex(appCharaElement element)
        {
            // Returns 0 when the element is absent, the same as for the first member; HasIndex
            // tells the two cases apart.
            for (int i = 0; i < m_Members.Count; i++)
            {
                if (m_Members[i].GetElement() == element)
                {
                    return i ;
                }
            }
            return 0;
        }

        // デプス用ソート.
        public void SortDepthList()
        {
            m_DepthList.Sort(delegate (appObjectElement p1, appObjectElement p2)
            {
                // Render depths are truncated to int before comparing, so depths such as 1.2 and
                // 1.7 compare equal.
                float depth1 = (int)p1.dataBase.GetRenderDepth();
                float depth2 = (int)p2.dataBase.GetRenderDepth();
                return depth1.CompareTo(depth2);
            });
        }

        // デプス用リスト位置取得.
        public int GetDepthListIndex(appCharaElement element)
        {
            for (int i = 0; i < m_DepthList.Count; i++)
            {
                if (m_DepthList[i] == element)
                {
                    return i;
                }
            }
            return 0;
        }

        //グループ内最後尾を取得.
        public Member GetTopMember(bool isRightDirc, bool fromParent)
        {
            // With fromParent set, the query climbs to the root group first. The result is the
            // first member of the group nearest the root that has members, falling back to this
            // group's first member.
            Member member = null;
            if(fromParent && m_Parent != null)
            {
                member = m_Parent.GetTopMember(isRightDirc, fromParent);
            }
            if (member == null && m_Members.Count > 0)
            {
                // 単独.
                member = m_Members[0];
            }
            return member;
        }

        //グループ内最後尾座標を取得.
        public Vector3 GetTopPos(bool isRightDirc, bool fromParent)
        {
            // Vector3.zero stands for no position. A parent that returns zero, or an anchor
            // exactly at the origin, falls back to this group's first member.
            Vector3 pos = Vector3.zero;
            if(m_Parent != null)
            {
                // fromParent follows the chain up to the root's first member; otherwise the start
                // is where the parent group ends.
                if(fromParent)
                {
                    pos = m_Parent.GetTopPos(isRightDirc, fromParent);
                }
                else
                {
                    pos = m_Parent.GetEndPos(isRightDirc);
                }
            }
            if (pos == Vector3.zero && m_Members.Count > 0)
            {
                // 単独.
                pos = m_Members[0].GetElement().GetPos();
            }
            return pos;
        }

        //グループ内先頭を取得.
        public Member GetEndMember(bool isRightDirc)
        {
            Member member = null;
            // Returns the parent chain's end member whenever it has one; this group's last member
            // is used only when it does not.
            if (m_Parent != null)
            {
                member = m_Parent.GetEndMember(isRightDirc);
            }
            if (member == null && m_Members.Count > 0)
            {
                // 単独.
                member = m_Members[m_Members.Count - 1];
            }
            return member;
        }

        //グループ内先頭座標を取得.
        public Vector3 GetEndPos(bool isRightDirc)
        {
            Vector3 pos = Vector3.zero;
            if (m_Parent != null)
            {
                pos = m_Parent.GetEndPos(isRightDirc);
            }
            if (pos == Vector3.zero && m_Members.Count > 0)
            {
                // 単独.
                pos = m_Members[0].GetElement().GetPos();
            }

            // Steps back past this group's width plus the group gap, against the facing direction.
            // Example: facing right with three members and a start at x=10, the result is 10 -
            // (2*0.8 + 0.8) = 7.6, where the next group in the chain begins.
            if(m_Members.Count > 0)
            {
                if (isRightDirc)
                {
                    pos.x -= GetRange() + GROUP_DIST;
                }
                else
                {
                    pos.x += GetRange() + GROUP_DIST;
                }
            }
            return pos;
        }

        // グループ内での幅を取得.
        public float GetRange()
        {
            // Width covered by the members, (count - 1) * 0.8: 0 for one member, 2.4 for four, and
            // -0.8 for an empty group.
            return (m_Members.Count - 1) * GROUP_CHARADIST;
        }

        // キャラ座標.
        public Vector3 GetPos(appCharaElement element)
        {
            // Allies line up to the left of the start point, others to the right.
            bool isRightDirc = element.isAlly ? true : false;
            // The start is the parent group's end position, or this group's first member when
            // there is no parent.
            Vector3 pos = GetTopPos(isRightDirc, false);
            int index = GetIndex(element);
            if (isRightDirc)
            {
                // Example: a start at x=7.6 and group index 2 give 7.6 - 1.6 = 6.0 for an ally.
                pos.x -= index * GROUP_CHARADIST;
            }
            else
            {
                pos.x += index * GROUP_CHARADIST;
            }
            return pos;
        }

        // 移動速度.
        public void SetMoveSpeed(float speed)
        {
            m_MoveSpeed = speed;
        }
        public float GetMoveSpeed()
        {
            return m_MoveSpeed;
        }
    }

    public class Member
    {
        private appTeamPlayer           m_Player;
        /// <summary>
        /// The party slot this member was built from; the leader flag, luck and extension values
        /// are read from it.
        /// </summary>
        private appTeamPlayer.Desc.Param m_PlayerDesc;          // クライアント独自.
        /// <summary>
        /// Index of the member in the compacted, sorted array from CreateElement, not the original
        /// Desc slot.
        /// </summary>
        private int                     m_Index;                // メンバー配置.
        private appCharaElement         m_Element;              // 自分が操作するキャラ.
        private appUIIngameCharaIcon    m_Button;               // キャラボタン.
        private appTeamPlayer.Group     m_Group;                // グループ内に配置.
        private int                     m_GroupIndex;           // グループ内配置位置.

        //---.
        public Member(appTeamPlayer player, int index, appTeamPlayer.Desc.Param playerDesc, appCharaElement element)
        {
            m_Player        = player;
            m_PlayerDesc    = playerDesc;
            m_Index         = index;
            m_Element       = element;
        }

        //---.
        public bool IsCreate()
        {
            // True once the element has an owning object, which Instantiate creates.
            return m_Element.hasOwner;
        }
        
        //---.
        public bool IsDead()
        {
            return m_Element.isDead;
        }

        //---.
        public bool IsLeader()
        {
            // Taken from the slot's leader flag, so it reflects the Desc as it was when the member
            // was created.
            return m_PlayerDesc.leader;
        }

        //---.
        public bool HasKobun()
        {
            return false;
        }

        //---.
        public appCharaElement[] GetKobuns()
        {
            return null;
        }

        // ユーザーデータID.
        public long GetId()
        {
            // Server data id of the character, not the network player id.
            return m_PlayerDesc.dataId;
        }

        // 運.
        public int GetLuck()
        {
            return m_PlayerDesc.luck;
        }
        
        // じんわり運
        public int GetExtendLuck()
        {
            return m_PlayerDesc.extendLuck;
        }

        // つなぐ魔石の体力.
        public int GetExtendLife()
        {
            return m_PlayerDesc.extendHp;
        }

        // 加算攻撃.
        public int GetExtendAtk()
        {
            return m_PlayerDesc.extendAtk;
        }

        // 加算素早さ.
        public int GetExtendSpd()
        {
            return m_PlayerDesc.extendSpd;
        }

        // つなぐ魔石の体力(乗算).
        public float GetRealExtendLife()
        {
            // Extensions are stored scaled by 1000; for example, 1500 gives 1.5.
            return GetExtendLife() * 0.001f;
        }

        // 加算攻撃(乗算).
        public float GetRealExtendAtk()
        {
            return GetExtendAtk() * 0.001f;
        }

        // 加算素早さ(乗算).
        public float GetRealExtendSpd()
        {
            return GetExtendSpd() * 0.001f;
        }

        //---.
        public void Initialize()
        {
        }

        //---.
        public void Instantiate(bool ctrl)
        {
            // A member without an element is skipped. For a multiplayer character, the move target
            // is set to its own base layer position after creation.
            if(m_Element == null) return;
            appChara chara = m_Element.Instantiate(ctrl) as appChara;
            appCharaMultiPlayer multiCharacter = chara as appCharaMultiPlayer;
            if (multiCharacter != null)
            {
                multiCharacter.SetMovePoint(multiCharacter.GetBaseObjectLayerPos());
            }
        }

        //---.
        public int GetIndex()
        {
            return m_Index;
        }

        //---.
        public appTeamPlayer GetPlayer()
        {
            return m_Player;
        }

        //---.
        public appCharaElement GetElement()
        {
            return m_Element;
        }

        //---.
        public appObject GetObject()
        {
            // The element's owning object; RemoveGroup checks this for null before it uses the
            // member.
            return m_Element.GetOwner();
        }

        //---.
        public Vector3 GetPos()
        {
            return m_Element.GetPos();
        }

        // キャラボタン管理.
        public void SetButton(appUIIngameCharaIcon button)
        {
            m_Button = button;
        }
        public appUIIngameCharaIcon GetButton()
        {
            return m_Button;
        }

        // グループ.
        public void SetGroup(appTeamPlayer.Group group, int groupIndex)
        {
            m_Group = group;
            m_GroupIndex = groupIndex;
        }
        public appTeamPlayer.Group GetGroup()
        {
            return m_Group;
        }
        public int GetGroupIndex()
        {
            return m_GroupIndex;
        }
    }

    //======================================================
    // オペレーション.
    //======================================================
    public class Operation
    {
        private appTeamPlayer                   m_Player;
        /// <summary>
        /// Current operation, reset to STOP by Initialize; m_Elapse counts time since the last
        /// applied change and drives the timeouts in Update.
        /// </summary>
        private appObject.OperationType         m_OperationType = appObject.OperationType.STOP;
        /// <summary>
        /// Set by each applied operation and cleared once the elapsed time exceeds
        /// sysTimerManager.Fps; IsOperationUpdate reports it.
        /// </summary>
        private bool                            m_OperationUpdate;
        private appCommonParam.WeaponType       m_WeaponType;
        /// <summary>
        /// Level of the single tracked weapon type; queries for any other type report 1.
        /// </summary>
        private int                             m_WeaponLv = 1;
        private float                           m_Elapse;

        private float                           m_GuardTime;

        //---.
        public Operation(appTeamPlayer player)
        {
            m_Player = player;
        }

        //------------------------------.
        public static int WEAPON_LV_MAX     = 4;
        /// <summary>
        /// Levels set by ResetWeaponLv and AddWeaponLv are capped at WEAPON_LV_MAX.
        /// </summary>
        public static int WEAPON_LV_SPECIAL = 5;

        // 初期化.
        public void Initialize()
        {
            // Must run before Update so the guard duration is loaded; until then m_GuardTime is 0
            // and a guard ends as soon as any time has elapsed.
            m_OperationType     = appObject.OperationType.STOP;
            m_OperationUpdate   = false;
            m_Elapse            = 0.0f;
            UpdateConst();
        }

        // 親からのコンスタント再設定.
        private void UpdateConst()
        {
            // Guard duration read from the game constants table.
            m_GuardTime = appCommonParam.GetConstFloat(appCommonParam.Category.GAME, appCommonParam.GUARD_TIME);
        }

        // 更新.
        public void Update()
        {
            float deltaTime = sysTimerManager.DeltaTime;
            // Elapsed time accumulates each frame and is reset by each applied operation and by
            // ContinueGuard.
            m_Elapse += deltaTime;
            switch (m_OperationType)
            {
                case appObject.OperationType.MOVE_LEFT:      { break; }
                case appObject.OperationType.DASH_LEFT:      { break; }
                case appObject.OperationType.MOVE_RIGHT:     { break; }
                case appObject.OperationType.DASH_RIGHT:     { break; }
                case appObject.OperationType.JUMP:           { break; }
                case appObject.OperationType.GUARD:
                    {
                        // A guard ends on its own after m_GuardTime unless ContinueGuard keeps
                        // resetting the timer.
                        if (m_Elapse > m_GuardTime)
                        {
                            OnChangeOperationType(true, appObject.OperationType.STOP);
                        }
                        break;
                    }
                case appObject.OperationType.BACKSTEP:
                    {
                        // A backstep turns into ATTACK_1 once the elapsed time passes
                        // sysTimerManager.Fps.
                        if (m_Elapse > sysTimerManager.Fps)
                        {
                            OnChangeOperationType(true, appObject.OperationType.ATTACK_1);
                        }
                        break;
                    }
                case appObject.OperationType.ATTACK_1:       { break; }
                case appObject.OperationType.CHARGE:         { break; }
            }
            
            // Each appChara object of the player advances its own operation timer by the same
            // delta.
            m_Player.CallObject<appChara>(delegate(appChara obj)
            {
                obj.UpdateOperationTime(deltaTime);
            });

            if (m_Elapse > sysTimerManager.Fps)
            {
                m_OperationUpdate = false;
            }
        }

        // 操作取得.
        public appObject.OperationType GetOperationType()
        {
            return m_OperationType;
        }

        // 操作情報設定時の処理.
        public void ContinueGuard()
        {
            // Restarting the timer during a guard extends it by another m_GuardTime; in other
            // states the call does nothing.
            if (m_OperationType == appObject.OperationType.GUARD)
            {
                m_Elapse = 0f;
            }
        }

        //---.
        public void SetOperationType(bool same, appObject.OperationType opeType)
        {
            // With same set, an unchanged operation is applied again: the timer restarts and each
            // object receives the type anew. Without it, repeating the current type is ignored.
            if (same || m_OperationType != opeType)
            {
                if (m_OperationType != opeType)
                {
                    m_OperationType = opeType;
                }

                m_OperationUpdate = true;
                m_Elapse = 0.0f;

                m_Player.CallObject<appChara>(delegate(appChara obj)
                {
                    obj.SetOperationType(opeType);
                });
            }
        }

        //---.
        public void ResetWeaponLv(appCommonParam.WeaponType type, int lv)
        {
            m_WeaponType = type;
            m_WeaponLv = lv;

            // Only the upper bound is enforced here; a level below 1 is stored as given.
            if (m_WeaponLv > WEAPON_LV_MAX)
            {
                m_WeaponLv = WEAPON_LV_MAX;
            }
        }

        //---.
        public bool AddWeaponLv(appCommonParam.WeaponType type, int value)
        {
            bool result = false;
            // The same type adds to the level; a different type switches the tracked type and
            // starts from 1 + value. Returns true only when the result had to be capped. Example:
            // level 3 plus 2 gives 5, capped to 4, so the result is true.
            if (m_WeaponType == type)
            {
                m_WeaponLv += value;
                if (m_WeaponLv > WEAPON_LV_MAX)
                {
                    m_WeaponLv = WEAPON_LV_MAX;
                    result = true;
                }
            }
            else
            {
                m_WeaponType = type;
                m_WeaponLv = 1 + value;
                if (m_WeaponLv > WEAPON_LV_MAX)
                {
                    m_WeaponLv = WEAPON_LV_MAX;
                    result = true;
                }
            }
            return result;
        }

        //---.
        public void SubWeaponLv(appCommonParam.WeaponType type, int value)
        {
            if (m_WeaponType == type)
            {
                // Never drops below 1; a different type switches the tracked type and resets the
                // level to 1.
                m_WeaponLv = Mathf.Max(m_WeaponLv - value, 1);
            }
            else
            {
                m_WeaponType = type;
                m_WeaponLv = 1;
            }
        }

        //---.
        public appCommonParam.WeaponType GetWeaponType()
        {
            return m_WeaponType;
        }

        //---.
        public int GetWeaponLv(appCommonParam.WeaponType type)
        {
            if (type == m_WeaponType) return m_WeaponLv;
            return 1;
        }

        //---.
        public int GetWeaponLv()
        {
            return m_WeaponLv;
        }

        //---.
        public bool IsOperationUpdate()
        {
            return m_OperationUpdate;
        }

        //---.
        public void OnChangeOperationType(bool same, appObject.OperationType opeType)
        {
            // Applies the type, then notifies each appChara object so it reacts to the change.
            SetOperationType(same, opeType);
            m_Player.CallObject<appChara>(delegate(appChara obj)
            {
                obj.OnOperationUpdate();
            });
        }
        public void OnLeft()
        {
            // Each input handler does nothing while input is disabled.
            if (!sysInputManager.isEnable)
            {
                return;
            }

            // Left issues a backstep without same, so repeated left input during a backstep does
            // not restart it; Update then turns it into an attack.
            OnChangeOperationType(false, appObject.OperationType.BACKSTEP);
        }
        public void OnRight()
        {
            if (!sysInputManager.isEnable)
            {
                return;
            }

            // Right, up and down pass same, so each repeat restarts the timer of the current move,
            // jump or guard.
            OnChangeOperationType(true, appObject.OperationType.MOVE_RIGHT);
        }
        public void OnUp()
        {
            if (!sysInputManager.isEnable)
            {
                return;
            }

            OnChangeOperationType(true, appObject.OperationType.JUMP);
        }
        public void OnDown()
        {
            if (!sysInputManager.isEnable)
            {
                return;
            }
            OnChangeOperationType(true, appObject.OperationType.GUARD);
        }

        public void OnClick()
        {
            if (!sysInputManager.isEnable)
            {
                return;
            }

            bool attackable = true;
            // A click within the first second of moving right is ignored; after that, and in any
            // other state, it starts ATTACK_1.
            if (GetOperationType() == appObject.OperationType.MOVE_RIGHT && m_Elapse < 1f)
            {
                return;
            }

            if (attackable)
            {
                OnChangeOperationType(true, appObject.OperationType.ATTACK_1);
            }
        }

        public void OnHold()
        {
            if (!sysInputManager.isEnable)
            {
                return;
            }

            // Enters CHARGE without restarting an ongoing charge, then tells each object that the
            // input is held, on every call.
            OnChangeOperationType(false, appObject.OperationType.CHARGE);
            m_Player.CallObject<appChara>(delegate(appChara obj)
            {
                obj.OnOperationHold();
            });
        }

        public void OnReleaseTouch()
        {
            if (!sysInputManager.isEnable)
            {
                return;
            }

            // Releasing while moving right, stopped or charging fires ATTACK_1; in other states
            // the release does nothing.
            if (m_OperationType == appObject.OperationType.MOVE_RIGHT
                || m_OperationType == appObject.OperationType.STOP
                || m_OperationType == appObject.OperationType.CHARGE)
            {
                OnChangeOperationType(true, appObject.OperationType.ATTACK_1);
            }
        }
    }

    //======================================================
    // メンバー関数.
    //======================================================
    //---.
    public appTeamPlayer(appTeam team, string name, int id, long userId, Desc playerDesc)
    {
        // Creates the Operation with a back reference so it can reach this player's character
        // objects; members are added later by CreateElement.
        m_State = State.NONE;
        m_Team = team;
        m_Id = id;
        m_Name = name;
        m_UserId = userId;
        m_PlayerDesc = playerDesc;
        m_Operation = new appTeamPlayer.Operation(this);
    }

    //---.
    public Desc desc
    {
        get
        {
            return m_PlayerDesc;
        }
        set
        {
            m_PlayerDesc = value;
        }
    }

    //---.
    public appTeamPlayer.Operation operation
    {
        get
        {
            return m_Operation;
        }
    }

    //---.
    public bool isLocal
    {
        get
        {
            // Reference comparison with the manager's local player.
            return appTeamManager.localPlayer == this ? true : false;
        }
    }

    //---.
    public bool isMulti
    {
        get
        {
            // A player counts as remote multiplayer when it is none of the local player, a
            // computer player or a clone; such players read state and life from the network.
            return !this.isLocal && !this.isCom && !this.isClone;
        }
    }

    //---.
    public bool isClone
    {
        get;
        set;
    }

    //---.
    public bool isCom
    {
        get;
        set;
    }

    //---.
    public bool isMasterClient
    {
        get
        {
            // When connected, the Photon player with this id decides, and a missing network player
            // counts as not master. Offline, the local player is master.
            if (appPhotonManager.IsConnected())
            {
                ExitGames.Client.Photon.LoadBalancing.Player player = appPhotonManager.instance.GetPlayer(m_Id);
                if (player != null)
                {
                    return player.IsMasterClient;
                }
                return false;
            }
            return isLocal;
        }
    }

    // 初期化.
    public void Initialize()
    {
        if (m_Operation != null)
        {
            m_Operation.Initialize();
        }

        // Clears any pending guard request and starts at guard level 1.
        m_GuardBuffReq = 0;
        m_GuardLv = 1;
    }
    //---.
    public void Release()
    {
    }
    //---.
    public void Update()
    {
        // m_ObjectMostRight becomes the element with the greatest x this frame; with no elements
        // it keeps its previous value.
        float farthest = float.MinValue;
        for (int i = 0; i < m_Members.Count; i++)
        {
            appObjectElement element = m_Members[i].GetElement();

            if (element == null)
            {
                continue;
            }

            if (element.GetPos().x > farthest)
            {
                farthest = element.GetPos().x;
                m_ObjectMostRight = element;
            }
        }

        // A pending guard request is applied once per Update. A request of 2 recomputes the level
        // as a level-up with effects, and 1 recomputes it without one. The buff is then reapplied
        // and the request cleared.
        if (m_GuardBuffReq > 0)
        {
            m_GuardLv = AddGuardLevel(m_GuardLv, m_GuardBuffReq == 2, true);
            UpdateGuardBuff();
            m_GuardBuffReq = 0;
        }
        // Remote players take life and max life from their Photon properties, which their owners
        // publish through SendLife and SendLifeMax.
        if (this.isMulti)
        {
            ExitGames.Client.Photon.LoadBalancing.Player player = GetNetworkPlayer();
            if (player != null)
            {
                m_Life   = appPhotonUtil.GetLife(player);
                m_LifeMax = appPhotonUtil.GetLifeMax(player);
            }
        }
    }

    //---.
    public void CreateElement(appObjectLayer layer, Vector3 pos, int areaNum)
    {
        if (m_PlayerDesc == null)
        {
            return;
        }

        // Sorts the player's Desc in place, so its slot order changes for later readers; ToArray
        // then drops invalid slots.
        m_PlayerDesc.Sort();
        appTeamPlayer.Desc.Param[] memberParams = m_PlayerDesc.ToArray();
        for (int i = 0; i < memberParams.Length; i++)
        {
            // Each member is created at the same position; SetupGroup spreads them out later.
            appCharaElement element = appCharaManager.instance.CreateElement(null, layer, appObject.Side.ALLY, memberParams[i].lv, memberParams[i].id, pos);

            if (element != null)
            {
                // Member index i refers to the compacted, sorted array; an element the manager
                // fails to create is skipped without shifting i.
                element.SetMember(new appTeamPlayer.Member(this, i, memberParams[i], element));
                element.Setup(null);
                m_Members.Add(element.GetMember());
            }
        }

        // ボスを考慮しない最大値を設定.
        m_LifeMax = 0;
        // Max life is the sum over members of base life plus scaled life extension; for example,
        // 1000 + 1.5 and 800 + 0 give 1801.5. Life then starts full.
        for (int i = 0; i < m_Members.Count; i++)
        {
            appCharaElement element = m_Members[i].GetElement();
            if (element != null)
            {
                m_LifeMax += element.param.GetLife() + m_Members[i].GetRealExtendLife();
            }
        }

        m_Life = m_LifeMax;

        // One score slot per area. Fixed scores start at -1, meaning not yet fixed, which
        // SetFixedScore and IsEnableFixedScore rely on.
        m_Scores = new float[areaNum];
        m_FixedScores = new float[areaNum];
        for (int i = 0; i < areaNum; i++)
        {
            m_FixedScores[i] = -1f;
        }
    }

    //---.
    public void Instantiate()
    {
        for (int i = 0; i < m_Members.Count; i++)
        {
            m_Members[i].Instantiate(false);
        }
    }

    //---.
    public appObjectLayer GetObjectLayer()
    {
        return m_Team.GetObjectLayer();
    }

    //---.
    public State GetState()
    {
        // A connected player reads its state from Photon properties. A remote player without a
        // network player mirrors the local player's state. Otherwise the stored field is used.
        ExitGames.Client.Photon.LoadBalancing.Player player = GetNetworkPlayer();
        if (player != null)
        {
            return appPhotonUtil.GetState(player);
        }

        if (this.isMulti)
        {
            return appTeamManager.localPlayer.GetState();
        }

        return m_State;
    }

    //---.
    public void SetState(State state)
    {
        // Only the local player publishes its state over the network; the field is updated in
        // every case.
        if(isLocal)
        {
            ExitGames.Client.Photon.LoadBalancing.Player player = GetNetworkPlayer();
            if (player != null)
            {
                appPhotonUtil.SetState(player, state);
            }
        }
        m_State = state;
    }

    //---.
    public appTeam GetTeam()
    {
        return m_Team;
    }

    //---.
    public List<appObject> GetObjectList()
    {
        List<appObject> list = new List<appObject>();
        // Only members whose element already owns an object contribute.
        if (m_Members == null || m_Members.Count == 0)
        {
            return list;
        }

        for (int i = 0; i < m_Members.Count; i++)
        {
            appTeamPlayer.Member member = m_Members[i];
            if (member != null)
            {
                appCharaElement element = member.GetElement();
                if (element.hasOwner)
                {
                    list.Add(element.GetOwner());
                }
            }
        }
        return list;
    }

    //---.
    public int GetId()
    {
        return m_Id;
    }

    //---.
    public long GetUserId()
    {
        return m_UserId;
    }

    //---.
    public string GetName()
    {
        return m_Name;
    }

    //---.
    public float GetScore(int areaIndex)
    {
        // An area index outside the array, or a call before CreateElement, reads as 0.
        if (m_Scores != null && areaIndex >= 0 && areaIndex < m_Scores.Length)
        {
            return m_Scores[areaIndex];
        }

        return 0f;
    }

    //---.
    public float GetScoreSum()
    {
        if (m_Scores != null)
        {
            float total = 0f;
            foreach (float score in m_Scores)
            {
                total += score;
            }
            return total;
        }

        return 0f;
    }

    //---.
    public void SetScore(int areaIndex, float score)
    {
        // Writes outside the range are ignored.
        if (m_Scores != null && areaIndex >= 0 && areaIndex < m_Scores.Length)
        {
            m_Scores[areaIndex] = score;
        }
    }

    //---.
    public void AddScore(int areaIndex, float score)
    {
        if (m_Scores != null && areaIndex >= 0 && areaIndex < m_Scores.Length)
        {
            m_Scores[areaIndex] += score;
        }
    }

    public void AddScoreInCurrentArea(float score)
    {
        if (m_Team != null)
        {
            // Adds to the area the team's stage setting reports as current; without a team or a
            // stage setting nothing happens.
            appStageSetting stageSetting = m_Team.GetStageSetting();
            if (stageSetting != null)
            {
                AddScore(stageSetting.GetCurrentAreaIndex(), score);
            }
        }
    }

    //---.
    public float GetFixedScore(int areaIndex)
    {
        if (m_FixedScores != null && areaIndex >= 0 && areaIndex < m_FixedScores.Length)
        {
            return m_FixedScores[areaIndex];
        }

        return 0f;
    }

    //---.
    public float GetFixedScoreSum()
    {
        if (m_FixedScores != null)
        {
            // Unfixed areas still hold -1 and are included in the sum; for example, [100, -1]
            // gives 99.
            float total = 0f;
            foreach (float score in m_FixedScores)
            {
                total += score;
            }
            return total;
        }

        return 0f;
    }

    //---.
    public void SetFixedScore(int areaIndex, float score)
    {
        // A negative score becomes 0, so the slot still counts as fixed.
        if(score < 0f)
        {
            score = 0f;
        }

        if (m_FixedScores != null && areaIndex >= 0 && areaIndex < m_FixedScores.Length)
        {
            // Only the first value per area is kept. Example: 120 then 150 leaves 120.
            if (m_FixedScores[areaIndex] < 0f)
            {
                m_FixedScores[areaIndex] = score;
            }
        }
    }

    //---.
    public bool IsEnableFixedScore(int areaIndex)
    {
        if (m_FixedScores != null && areaIndex >= 0 && areaIndex < m_FixedScores.Length)
        {
            // True once SetFixedScore has written the area, since unset slots hold -1.
            return m_FixedScores[areaIndex] >= 0f;
        }

        return false;
    }

    //---.
    public int GetContributeRank(appStageParam.QuestData quest)
    {
        int highest = 0;
        // Overload that discards the highest contribution.
        return GetContributeRank(quest,ref highest);
    }

    //---.
    public int GetContributeRank(appStageParam.QuestData quest, ref int heighest)
    {
        List<appTeamPlayer> allPlayers = appTeamManager.instance.GetPlayerList();
        List<int> contributeSum = new List<int>();

        // With no player list or a single player, the rank is 1 and heighest is left as passed.
        if (allPlayers == null || allPlayers.Count <= 1)
        {
            return 1;
        }

        for (int i = 0; i < allPlayers.Count; i++)
        {
            contributeSum.Add(allPlayers[i].GetContribute(quest));
        }

        // Contributions are collected in player-list order, so this index locates this player's
        // own value before sorting.
        int ownIndex = allPlayers.FindIndex((appTeamPlayer o) => { return o.GetId() == m_Id; });

        int ownCont = contributeSum[ownIndex];

        // Sorts descending, and heighest receives the top value. The rank is the first position
        // holding this player's value plus one, so tied players share the better rank. Example:
        // [50, 80, 50] with this player at 50 sorts to [80, 50, 50] and gives rank 2.
        contributeSum.Sort(delegate (int a, int b)
        {
            return b.CompareTo(a);
        });

        heighest = contributeSum[0];

        return contributeSum.FindIndex((int o) => { return o == ownCont; }) + 1;
    }

    //---.
    public int GetContribute(appStageParam.QuestData quest)
    {
        // Contribution is 0 without battle info or without a result for this player.
        appGameParam.BattleInfo battleInfo = appCommon.instance.battleInfo;
        if (battleInfo == null)
        {
            return 0;
        }

        appGameParam.BattleInfo.PlayerResult playerResult = battleInfo.GetPlayerResult(m_Id);
        if (playerResult == null)
        {
            return 0;
        }

        int contribute = 0;
        long bossScore = 0;

        appGameParam.BattleInfo.PlayerResult.AreaResult[] areaResults = playerResult.areas;
        // Area infos come from the local team and are matched to this player's area results by
        // index.
        appStageSetting.AreaInfo[] areaInfos = appTeamManager.localTeam.GetAreaInfos();

        for (int i = 0; areaResults != null && i < areaResults.Length; i++)
        {
            if (areaInfos[i] == null)
            {
                continue;
            }

            // A boss area adds its score to bossScore and earns no rank points. Any other area
            // earns the constant for rank 1, 2 or 3, and nothing for other ranks.
            if (areaInfos[i].GetBossElement() != null)
            {
                bossScore += (long)areaResults[i].score;
                continue;
            }

            appCommonParam.Category category = appCommonParam.Category.GAME;
            switch (areaResults[i].rank)
            {
                case 1:
                    contribute += appCommonParam.GetConstInt(category, "wave_first");
                    break;
                case 2:
                    contribute += appCommonParam.GetConstInt(category, "wave_second");
                    break;
                case 3:
                    contribute += appCommonParam.GetConstInt(category, "wave_third");
                    break;
            }
        }

        // Total score of all players over all their areas, used as the base for the boss share.
        long allScore = 0;
        List<appTeamPlayer> allPlayers = appTeamManager.instance.GetPlayerList();
        
        for (int i = 0; allPlayers != null && i < allPlayers.Count; i++)
        {
            appGameParam.BattleInfo.PlayerResult allPlayerResult = battleInfo.GetPlayerResult(allPlayers[i].GetId());
            if (allPlayerResult == null)
            {
                continue;
            }

            areaResults = allPlayerResult.areas;
            for(int j = 0; areaResults != null && j < areaResults.Length; j++)
            {
                allScore += (long)areaResults[j].score;
            }
        }

        // When the boss score is above 10, adds it as a whole percentage of the total. Example:
        // 300 out of 1200 adds 25.
        if (bossScore > 10)
        {
            contribute += Mathf.FloorToInt((float)bossScore / (float)allScore * 100);
        }

        // A no-death bonus from the quest, and a last-attack constant when this player dealt the
        // last attack, are added on top.
        if (playerResult.dead <= 0 && quest != null)
        {
            contribute += quest.GetNoDeathBonus();
        }

        if(m_Id == battleInfo.GetLastAttacker())
        {
            contribute += appCommonParam.GetConstInt(appCommonParam.Category.GAME, "last_attack");
        }
        return contribute;
    }

    //---.
    public void SetLife(float life)
    {
        // Clamped to 0..m_LifeMax, so max life must be set first when both change.
        m_Life = life;
        if (m_Life < 0f)
        {
            m_Life = 0f;
        }
        else if (m_Life > m_LifeMax)
        {
            m_Life = m_LifeMax;
        }
    }

    //---.
    public float GetLife()
    {
        return m_Life;
    }

    //---.
    public float GetLifeMax()
    {
        return m_LifeMax;
    }

    public float GetAverageMoveSpeed()
    {
        // Average over members of base move speed plus scaled speed extension. A member without an
        // element adds nothing but still counts in the divisor.
        float averageSpeed = 0f;
        for (int i = 0; i < m_Members.Count; i++)
        {
            appTeamPlayer.Member member = m_Members[i];
            if (member != null)
            {
                appCharaElement element = member.GetElement();
                if (element != null)
                {
                    averageSpeed += element.paramBase.GetMoveSpeed() + member.GetRealExtendSpd();
                }
            }
        }
        averageSpeed /= m_Members.Count;
        return averageSpeed;
    }

    //---.
    public appObjectElement GetObjectMostRight()
    {
        return m_ObjectMostRight;
    }

    //---.
    public void SetBalloon(GameObject balloon)
    {
        m_Balloon = balloon;
    }

    //---.
    public GameObject GetBalloon()
    {
        return m_Balloon;
    }

    //---.
    public ExitGames.Client.Photon.LoadBalancing.Player GetNetworkPlayer()
    {
        // Null when not connected to Photon, or when no network player has this id.
        if (appPhotonManager.IsConnected())
        {
            return appPhotonManager.instance.GetPlayer(m_Id);
        }
        return null;
    }

    //---.
    public void SendLife()
    {
        ExitGames.Client.Photon.LoadBalancing.Player player = GetNetworkPlayer();
        if (player != null)
        {
            // Publishes the current life for other clients to read in their Update.
            appPhotonUtil.SetLife(player, GetLife());
        }
    }

    //---.
    public void SendLifeMax()
    {
        ExitGames.Client.Photon.LoadBalancing.Player player = GetNetworkPlayer();
        if (player != null)
        {
            // Publishes max life as both life and max life, which reads as full life on other
            // clients.
            appPhotonUtil.SetLife(player, GetLifeMax());
            appPhotonUtil.SetLifeMax(player, GetLifeMax());
        }
    }

    //=====================================
    // 操作関連.
    //=====================================
    // キャラを取得.
    public appObjectElement FindElement(string guid)
    {
        // Compares hash codes, not the strings themselves; returns the first member element whose
        // guid hash equals this one, skipping members without an element.
        int hash = guid.GetHashCode();
        if (m_Members == null || m_Members.Count == 0)
        {
            return null;
        }

        for (int i = 0; i < m_Members.Count; i++)
        {
            appTeamPlayer.Member member = m_Members[i];
            if (member != null)
            {
                appCharaElement element = member.GetElement();
                if (element != null && element.GetGuidHash() == hash)
                {
                    return element;
                }
            }
        }
        return null;
    }

    // キャラを取得.
    public appObjectElement FindElement(int index)
    {
        // Matches the element's own index, not the member's position in the list.
        if (m_Members == null || m_Members.Count == 0)
        {
            return null;
        }

        for (int i = 0; i < m_Members.Count; i++)
        {
            appTeamPlayer.Member member = m_Members[i];
            if (member != null)
            {
                appCharaElement element = member.GetElement();
                if (element != null && element.GetIndex() == index)
                {
                    return element;
                }
            }
        }
        return null;
    }

    //---.
    public bool IsState(State state)
    {
        return GetState() == state;
    }

    //---.
    public bool IsConnected()
    {
        if (appPhotonManager.IsConnected() && appPhotonManager.instance.GetPlayer(m_Id) != null)
        {
            return true;
        }

        return false;
    }

    //---.
    public bool IsLeader()
    {
        List<appTeamPlayer> players = m_Team.GetPlayerList();

        // A lone player is leader. Otherwise the first connected player in the team list is
        // leader, and if nobody is connected each player reports true.
        if (players.Count == 1)
        {
            return true;
        }

        appTeamPlayer smallId = null;

        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].IsConnected())
            {
                smallId = players[i];
                break;
            }
        }

        if (smallId == null || smallId.GetId() == m_Id)
        {
            return true;
        }
        return false;
    }

    //---.
    public void RequestGuardBuff()
    {
        // A normal guard request does not override a pending just-guard request.
        if (m_GuardBuffReq == 0)
        {
            m_GuardBuffReq = 1;
        }
    }

    //---.
    public int RequestJustGuardBuff()
    {
        // Marks a just-guard request for the next Update and returns the level that will be
        // computed, without playing effects.
        m_GuardBuffReq = 2;
        return AddGuardLevel(m_GuardLv, true, false);
    }

    //---.
    public int AddGuardLevel(int lv, bool lvup, bool effect)
    {
        bool hasType = false;
        // Runs over alive objects only. It checks whether any of them already has a GUARD_ACTION
        // condition and, when effect and lvup are both set, plays the sound and the just-guard
        // effect for each.
        CallObject(delegate(appObject obj)
        {
            hasType |= obj.condition.HasType(appCondition.Type.GUARD_ACTION);
            if (effect)
            {
                if (lvup)
                {
                    appSoundManager.instance.PlaySE("cExAction");
                    if (!obj.HasEffect(appObject.Effect.JUSTGUARD))
                    {
                        obj.CreateEffect_JustGuard("Eff_action_justguard", null, obj.GetDispDirc());
                    }
                }
            }
        }, delegate(appObject obj)
        {
            return obj.IsAlive();
        });

        // With an existing guard condition, a level-up adds one. Without one, the level restarts
        // at 2 for a level-up and at 1 otherwise.
        if (hasType)
        {
            if (lvup)
            {
                lv++;
            }
        }
        else
        {
            if (lvup)
            {
                lv = 2;
            }
            else
            {
                lv = 1;
            }
        }

        // The result is then capped at 1. Example: level 1 with a level-up and no current
        // condition gives 2, which is capped to 1.
        if (lv > 1)
        {
            lv = 1;
        }
        return lv;
    }

    //---.
    public int GetGuardLv()
    {
        return m_GuardLv;
    }


    //---.
    public void UpdateGuardBuff()
    {
        appCondition.ParamInfo param = new appCondition.ParamInfo();
        // MULTIPLE mode with no tick interval; the duration and value follow the guard level.
        param.mode      = appCondition.AddMode.MULTIPLE;
        param.type      = appCondition.Type.GUARD_ACTION;
        param.interval  = 0f;
        // Levels other than 1, 2 and 3 leave time and value at the ParamInfo defaults.
        if (m_GuardLv == 1)
        {
            param.time  = appCommonParam.GUARD_LV1_TIME;
            param.value = 1f;
        }
        else if (m_GuardLv == 2)
        {
            param.time  = appCommonParam.GUARD_LV2_TIME;
            param.value = 2f;
        }
        else if (m_GuardLv == 3)
        {
            param.time  = appCommonParam.GUARD_LV3_TIME;
            param.value = 3f;
        }

        CallObject(delegate(appObject obj)
        {
            appCondition.Param searchCondition = obj.condition.GetParam(appCondition.Type.GUARD_ACTION);
            // An existing guard condition with a different value is removed, with a level-up
            // effect when the new value is higher; the new condition is then added whether or not
            // one was removed.
            if (searchCondition != null && searchCondition.value != param.value)
            {
                obj.condition.Remove(appCondition.Type.GUARD_ACTION);
                if (searchCondition.value < param.value && !obj.HasEffect(appObject.Effect.GUARD_LVUP))
                {
                    obj.CreateEffect_GuardLvUp(null, obj.GetDispDirc());
                }
            }
            obj.condition.Add(appCondition.SENDER_GUARDACTION, param);
        }, delegate(appObject obj)
        {
            return obj.IsAlive();
        });
    }

    //---.
    public int GetMemberCount()
    {
        return m_Members.Count;
    }

    //---.
    public Member GetMember(int index)
    {
        if (index >= 0 && index < m_Members.Count)
        {
            return m_Members[index];
        }
        return null;
    }

    //---.
    public Member GetLeaderMember()
    {
        // First member whose slot carries the leader flag, or null when none does.
        for (int i = 0; i < m_Members.Count; i++)
        {
            if (m_Members[i].IsLeader())
            {
                return m_Members[i];
            }
        }
        return null;
    }

    //---.
    public appCharaElement GetLeaderElement()
    {
        for (int i = 0; i < m_Members.Count; i++)
        {
            if (m_Members[i].IsLeader())
            {
                return m_Members[i].GetElement();
            }
        }
        return null;
    }

    #region Group.
    //---.
    public void SetupGroup()
    {
        // Uses the team's current area; the group dictionary is rebuilt on each call.
        appStageSetting.AreaInfo area = m_Team.stageSetting.GetCurrentArea();

        m_Groups = new Dictionary<appCommonParam.RangeType, Group>
        {
            { appCommonParam.RangeType.SHORT, new Group() },     // Nomal.
            { appCommonParam.RangeType.MIDDLE, new Group() },    // Middle.
            { appCommonParam.RangeType.LONG, new Group() },      // Long.
        };

        // 親の設定を行う.
        m_Groups[appCommonParam.RangeType.SHORT].SetParent(null);
        // LONG hangs off MIDDLE and MIDDLE off SHORT, so the first member of the nearest non-empty
        // group from SHORT anchors the whole formation.
        m_Groups[appCommonParam.RangeType.MIDDLE].SetParent(m_Groups[appCommonParam.RangeType.SHORT]);
        m_Groups[appCommonParam.RangeType.LONG].SetParent(m_Groups[appCommonParam.RangeType.MIDDLE]);

        Vector3 objLayerOffset = m_Team.GetObjectLayerOffset();

        // The first pass puts each member at the area's base x plus the layer offset and files it
        // into the group for its range type, so the anchor has a position before offsets are
        // computed.
        for (int i = 0; i < m_Members.Count; i++)
        {
            Member member = m_Members[i];
            if (member != null)
            {
                appCharaElement element = member.GetElement();
                if (element != null)
                {
                    element.SetPos(new Vector3(area.GetBasePos(), 0f, 0f) + objLayerOffset);
                    AddGroup(member);
                }
            }
        }

        // The second pass moves each member to its group position, adjusted by the area's floor
        // check.
        for (int i = 0; i < m_Members.Count; i++)
        {
            Member member = m_Members[i];
            if (member != null)
            {
                appCharaElement element = member.GetElement();
                Vector3 pos = GetGroupPos(element);
                Vector3 set = pos;
                area.CheckHitFloor(ref set, pos);
                element.SetPos(set);
            }
        }

        // Each group moves at the average speed of all members.
        float speed = GetAverageMoveSpeed();
        foreach(KeyValuePair<appCommonParam.RangeType, Group> pair in m_Groups)
        {
            pair.Value.SetMoveSpeed(speed);
        }
    }

    //---.
    public appTeamPlayer.Group GetGroup(appCommonParam.RangeType rangeType)
    {
        if (m_Groups != null && m_Groups.ContainsKey(rangeType))
        {
            return m_Groups[rangeType];
        }
        return null;
    }

    //---.
    public void AddGroup(appTeamPlayer.Member member)
    {
        if (m_Groups != null)
        {
            // A member whose range type has no group is not added.
            appCommonParam.RangeType rangeType = member.GetElement().GetRangeType();
            if (m_Groups.ContainsKey(rangeType))
            {
                m_Groups[rangeType].Add(member);
            }
        }
    }

    //---.
    public void RemoveGroup(appTeamPlayer.Member member)
    {
        // Skipped when the member has no object yet.
        if (m_Groups != null && member.GetObject() != null)
        {
            appCommonParam.RangeType rangeType = member.GetElement().GetRangeType();
            if (m_Groups.ContainsKey(rangeType))
            {
                m_Groups[rangeType].Remove(member);
            }
        }
    }

    //---.
    public int GetDepthIndex(appCharaElement element)
    {
        // Returns 0 when any piece is missing: no groups, no member, or no group for the member.
        if(m_Groups == null) return 0;

        appTeamPlayer.Member member = element.GetMember();
        if(member == null) return 0;

        appTeamPlayer.Group group = member.GetGroup();
        if(group == null) return 0;

        int result = 0;
        // Walks the groups in the dictionary's enumeration order, adding the member counts of the
        // groups before the element's own group, then adds its position in that group's depth
        // list.
        foreach (KeyValuePair<appCommonParam.RangeType, Group> pair in m_Groups)
        {
            if (group == pair.Value)
            {
                result += group.GetDepthListIndex(element);
                break;
            }
            result += pair.Value.GetCount();
        }
        return result;
    }

    //---.
    public int GetGroupPosIndex(appCharaElement element)
    {
        if (m_Groups == null) return 0;

        int result = 0;
        // Same summing as GetDepthIndex, but using the layout index from the group's member list.
        foreach (KeyValuePair<appCommonParam.RangeType, Group> pair in m_Groups)
        {
            if (pair.Value.HasIndex(element))
            {
                result += pair.Value.GetIndex(element);
                break;
            }
            result += pair.Value.GetCount();
        }
        return result;
    }

    // 指定座標に移動した場合に指定キャラが所属するグループ座標を返す.
    public Vector3 GetGroupPos(appCharaElement element, Vector3 pos)
    {
        if (m_Groups == null)
        {
            return pos;
        }

        appCommonParam.RangeType rangeType = element.GetRangeType();
        if (!m_Groups.ContainsKey(rangeType))
        {
            return pos;
        }

        // Temporarily moves the formation anchor to pos, reads the element's group position, then
        // restores the anchor, so the result describes the formation as if it stood at pos.
        Member topMember = GetGroupTopMember();
        if (topMember == null)
        {
            return pos;
        }

        Vector3 backup = topMember.GetElement().GetPos();
        topMember.GetElement().SetPos(pos);
        Vector3 p = m_Groups[rangeType].GetPos(element);
        topMember.GetElement().SetPos(backup);

        return p;
    }

    //---.
    public Vector3 GetGroupPos(appCharaElement element)
    {
        if (m_Groups == null)
        {
            return element.GetPos();
        }

        appCommonParam.RangeType rangeType = element.GetRangeType();
        if (!m_Groups.ContainsKey(rangeType))
        {
            return element.GetPos();
        }
        return m_Groups[rangeType].GetPos(element);
    }

    //---.
    public float GetGroupPosX(appCharaElement element)
    {
        return GetGroupPos(element).x;
    }

    //---.
    public appObject GetGroupTopObject()
    {
        if (m_Groups == null)
        {
            return null;
        }

        Group group = null;
        Member retMember = null;
        // Starts at LONG with fromParent set, so the search climbs to the root and returns the
        // formation's anchor member.
        if (m_Groups.TryGetValue(appCommonParam.RangeType.LONG, out group))
        {
            retMember = group.GetTopMember(true, true);
        }

        if (retMember != null)
        {
            return retMember.GetObject();
        }

        return null;
    }

    //---.
    public Member GetGroupTopMember()
    {
        if (m_Groups == null)
        {
            return null;
        }

        Group group = null;
        Member retMember = null;
        if (m_Groups.TryGetValue(appCommonParam.RangeType.LONG, out group))
        {
            retMember = group.GetTopMember(true, true);
        }

        return retMember;
    }

    //---.
    public Vector3 GetGroupTopPos(bool withParent)
    {
        if (m_Groups == null)
        {
            return Vector3.zero;
        }

        Group group = null;
        Vector3 retPos = Vector3.zero;
        if (m_Groups.TryGetValue(appCommonParam.RangeType.LONG, out group))
        {
            // With withParent true this is the anchor's position; with false it is where the
            // MIDDLE group ends.
            retPos = group.GetTopPos(true, withParent);
        }
        return retPos;
    }
    #endregion

    // ギルドストーン等ゲーム開始時にかかるボーナス.
    public void SetupGameBonus()
    {
        // Reads luck abilities from the leader only, at the leader's luck plus extendLuck.
        appCharaElement leader = GetLeaderElement();
        if (leader != null)
        {
            appTeamPlayer.Member leaderMember = leader.GetMember();
            if (leaderMember != null)
            {
                int luck = leaderMember.GetLuck() + leaderMember.GetExtendLuck();

                appAbility.LuckAbility[] luckAbilities = leader.data.GetAcquisitionLuckAbilities(luck);
                if (luckAbilities != null)
                {
                    for (int i = 0; i < luckAbilities.Length; i++)
                    {
                        appAbility.LuckAbility luckAbility = luckAbilities[i];
                        // Drop abilities go to a list that StartDropBonus checks. Stage and wave
                        // abilities wait for StartStageBonus and StartWaveBonus. The rest take
                        // effect below.
                        if (appAbility.IsLuckDropAbility(luckAbility.type))
                        {
                            TeamLuckAbility teamLuckAbility = new TeamLuckAbility();
                            teamLuckAbility.luck = luck;
                            teamLuckAbility.element = leader;
                            teamLuckAbility.ability = luckAbility;
                            m_TeamDropLuckAbirity.Add(teamLuckAbility);
                        }
                        else
                        {
                            Dictionary<appAbility.Type, TeamLuckAbility> teamLuckAbilityDictionary = m_TeamLuckAbirity;
                            if (appAbility.IsLuckStageAbility(luckAbility.type))
                            {
                                teamLuckAbilityDictionary = m_TeamStageLuckAbirity;
                            }
                            else if (appAbility.IsLuckWaveAbility(luckAbility.type))
                            {
                                teamLuckAbilityDictionary = m_TeamWaveLuckAbirity;
                            }
                            TeamLuckAbility teamLuckAbility = null;

                            // One entry per ability type; an existing entry is replaced only by a
                            // strictly higher luck.
                            if (teamLuckAbilityDictionary.TryGetValue(luckAbility.type, out teamLuckAbility))
                            {
                                if (luck > teamLuckAbility.luck)
                                {
                                    teamLuckAbility.luck = luck;
                                    teamLuckAbility.element = leader;
                                    teamLuckAbility.ability = luckAbility;
                                }
                            }
                            else
                            {
                                teamLuckAbility = new TeamLuckAbility();
                                teamLuckAbility.luck = luck;
                                teamLuckAbility.element = leader;
                                teamLuckAbility.ability = luckAbility;
                                teamLuckAbilityDictionary.Add(luckAbility.type, teamLuckAbility);
                            }
                        }
                    }
                }
            }
        }

        // Immediate abilities are added to each character object at their luck, and each is
        // announced once in the game log.
        if (m_TeamLuckAbirity.Count > 0)
        {
            TeamLuckAbility[] teamLuckAbilities = m_TeamLuckAbirity.Values.ToArray();
            CallObject(delegate (appObject obj)
            {
                for (int i = 0; i < teamLuckAbilities.Length; i++)
                {
                    obj.ability.Add(teamLuckAbilities[i].ability.type, teamLuckAbilities[i].luck);
                }
            });

            appGameMainView gameMainView = sysSceneManager.instance.current.viewController.GetView("gameMain") as appGameMainView;
            if (gameMainView != null && leader != null && leader.data != null)
            {
                int characterId = leader.data.GetIdToInt();
                for (int i = 0; i < teamLuckAbilities.Length; i++)
                {
                    gameMainView.CreatePlayLogAlly(-1, characterId, 2, teamLuckAbilities[i].GetName() + "が発動！");
                }
            }
        }
    }

    public void StartStageBonus()
    {
        if (m_TeamStageLuckAbirity.Count > 0)
        {
            TeamLuckAbility[] teamLuckAbilities = m_TeamStageLuckAbirity.Values.ToArray();
            for (int i = 0; i < teamLuckAbilities.Length; i++)
            {
                switch (teamLuckAbilities[i].ability.type)
                {
                    case appAbility.Type.LUCK_RECOVER_ANGER:
                        {
                            // Each stage ability's value is read at its stored luck, and the same
                            // value drives the flash shown to the player.
                            int value = (int)teamLuckAbilities[i].ability.GetData().GetValue(teamLuckAbilities[i].luck);
                            appUIPowerUpFlashController.AddStrikeSaberLuckAbilityFlash(value, 0.3f);
                            break;
                        }
                    case appAbility.Type.LUCK_RECOVER_BRAVEBALL:
                        {
                            int value = (int)teamLuckAbilities[i].ability.GetData().GetValue(teamLuckAbilities[i].luck);
                            m_Team.AddEnergyBombPoint(value);
                            break;
                        }
                    case appAbility.Type.LUCK_WEAPONLV_SWORD:
                        {
                            int value = (int)teamLuckAbilities[i].ability.GetData().GetValue(teamLuckAbilities[i].luck);
                            // Weapon abilities set the tracked weapon to value + 1, capped at 4;
                            // for example, value 2 gives level 3. Because Operation tracks one
                            // weapon type, a later weapon ability in the array replaces an earlier
                            // one.
                            m_Operation.ResetWeaponLv(appCommonParam.WeaponType.SWORD, value + 1);
                            appUIPowerUpFlashController.AddWeaponLuckAbilityFlash(appCommonParam.WeaponType.SWORD, value, 0.3f);
                            break;
                        }
                    case appAbility.Type.LUCK_WEAPONLV_AX:
                        {
                            int value = (int)teamLuckAbilities[i].ability.GetData().GetValue(teamLuckAbilities[i].luck);
                            m_Operation.ResetWeaponLv(appCommonParam.WeaponType.AX, value + 1);
                            appUIPowerUpFlashController.AddWeaponLuckAbilityFlash(appCommonParam.WeaponType.AX, value, 0.3f);
                            break;
                        }
                    case appAbility.Type.LUCK_WEAPONLV_SPEAR:
                        {
                            int value = (int)teamLuckAbilities[i].ability.GetData().GetValue(teamLuckAbilities[i].luck);
                            m_Operation.ResetWeaponLv(appCommonParam.WeaponType.SPEAR, value + 1);
                            appUIPowerUpFlashController.AddWeaponLuckAbilityFlash(appCommonParam.WeaponType.SPEAR, value, 0.3f);
                            break;
                        }
                    case appAbility.Type.LUCK_WEAPONLV_THROW:
                        {
                            int value = (int)teamLuckAbilities[i].ability.GetData().GetValue(teamLuckAbilities[i].luck);
                            m_Operation.ResetWeaponLv(appCommonParam.WeaponType.THROW, value + 1);
                            appUIPowerUpFlashController.AddWeaponLuckAbilityFlash(appCommonParam.WeaponType.THROW, value, 0.3f);
                            break;
                        }
                    case appAbility.Type.LUCK_WEAPONLV_MAGIC:
                        {
                            int value = (int)teamLuckAbilities[i].ability.GetData().GetValue(teamLuckAbilities[i].luck);
                            m_Operation.ResetWeaponLv(appCommonParam.WeaponType.MAGIC, value + 1);
                            appUIPowerUpFlashController.AddWeaponLuckAbilityFlash(appCommonParam.WeaponType.MAGIC, value, 0.3f);
                            break;
                        }
                    case appAbility.Type.LUCK_WEAPONLV_BOW:
                        {
                            int value = (int)teamLuckAbilities[i].ability.GetData().GetValue(teamLuckAbilities[i].luck);
                            m_Operation.ResetWeaponLv(appCommonParam.WeaponType.BOW, value + 1);
                            appUIPowerUpFlashController.AddWeaponLuckAbilityFlash(appCommonParam.WeaponType.BOW, value, 0.3f);
                            break;
                        }
                    case appAbility.Type.LUCK_WEAPONLV_CANNON:
                        {
                            int value = (int)teamLuckAbilities[i].ability.GetData().GetValue(teamLuckAbilities[i].luck);
                            m_Operation.ResetWeaponLv(appCommonParam.WeaponType.CANNON, value + 1);
                            appUIPowerUpFlashController.AddWeaponLuckAbilityFlash(appCommonParam.WeaponType.CANNON, value, 0.3f);
                            break;
                        }
                }
            }

            // Each stage ability is logged, whatever its type.
            appGameMainView gameMainView = sysSceneManager.instance.current.viewController.GetView("gameMain") as appGameMainView;
            if (gameMainView != null)
            {
                appCharaElement leader = GetLeaderElement();
                if (leader != null && leader.data != null)
                {
                    int characterId = leader.data.GetIdToInt();
                    for (int i = 0; i < teamLuckAbilities.Length; i++)
                    {
                        gameMainView.CreatePlayLogAlly(-1, characterId, 2, teamLuckAbilities[i].GetName() + "が発動！");
                    }
                }
            }
        }
    }
    
    public void StartWaveBonus()
    {
        if (m_TeamWaveLuckAbirity.Count > 0)
        {
            TeamLuckAbility[] teamLuckAbilities = m_TeamWaveLuckAbirity.Values.ToArray();
            for (int i = 0; i < teamLuckAbilities.Length; i++)
            {
                switch (teamLuckAbilities[i].ability.type)
                {
                    case appAbility.Type.LUCK_WAVESTART_ATK:
                        {
                            // value is a percent chance: a roll in 0..100 at or below it succeeds.
                            // Example: value 30 succeeds when the roll is 30 or less.
                            float value = teamLuckAbilities[i].ability.GetData().GetValue(teamLuckAbilities[i].luck);
                            if (Random.Range(0f, 100f) <= value)
                            {
                                appCondition.ParamInfo param = new appCondition.ParamInfo();
                                param.mode = appCondition.AddMode.MULTIPLE;
                                param.type = appCondition.Type.ATK;
                                param.interval = 0f;
                                // On success, each object gets a 15 second condition of value
                                // 0.25, and the ability is logged.
                                param.time = 15f;
                                param.value = 0.25f;
                                CallObject(delegate (appObject obj)
                                {
                                    obj.condition.Add(appCondition.SENDER_LUCKABILITY, param);
                                });
                                
                                AddBonusLog(teamLuckAbilities[i]);
                            }
                            break;
                        }
                    case appAbility.Type.LUCK_WAVESTART_DAMAGE_CUT:
                        {
                            float value = teamLuckAbilities[i].ability.GetData().GetValue(teamLuckAbilities[i].luck);
                            if (Random.Range(0f, 100f) <= value)
                            {
                                appCondition.ParamInfo param = new appCondition.ParamInfo();
                                param.mode = appCondition.AddMode.MULTIPLE;
                                param.type = appCondition.Type.DAMAGE_CUT;
                                param.interval = 0f;
                                param.time = 15f;
                                param.value = 0.25f;
                                CallObject(delegate (appObject obj)
                                {
                                    obj.condition.Add(appCondition.SENDER_LUCKABILITY, param);
                                });

                                AddBonusLog(teamLuckAbilities[i]);
                            }
                            break;
                        }
                    case appAbility.Type.LUCK_WAVESTART_MOVE:
                        {
                            float value = teamLuckAbilities[i].ability.GetData().GetValue(teamLuckAbilities[i].luck);
                            if (Random.Range(0f, 100f) <= value)
                            {
                                appCondition.ParamInfo param = new appCondition.ParamInfo();
                                param.mode = appCondition.AddMode.MULTIPLE;
                                param.type = appCondition.Type.MOVE;
                                param.interval = 0f;
                                param.time = 15f;
                                param.value = 0.25f;
                                CallObject(delegate (appObject obj)
                                {
                                    obj.condition.Add(appCondition.SENDER_LUCKABILITY, param);
                                });
                                
                                AddBonusLog(teamLuckAbilities[i]);
                            }
                            break;
                        }
                    case appAbility.Type.LUCK_WAVESTART_RECOVER_LIFE:
                        {
                            float value = teamLuckAbilities[i].ability.GetData().GetValue(teamLuckAbilities[i].luck);
                            if (Random.Range(0f, 100f) <= value)
                            {
                                appCondition.ParamInfo param = new appCondition.ParamInfo();
                                // Recovery uses RATE mode at 0.01 per 1 second interval over 4
                                // seconds.
                                param.mode = appCondition.AddMode.RATE;
                                param.type = appCondition.Type.RECOVER_LIFE;
                                param.interval = 1f;
                                param.time = 4f;
                                param.value = 0.01f;
                                CallObject(delegate (appObject obj)
                                {
                                    obj.condition.Add(appCondition.SENDER_LUCKABILITY, param);
                                });

                                AddBonusLog(teamLuckAbilities[i]);
                            }
                            break;
                        }
                    case appAbility.Type.LUCK_WAVESTART_RECOVER_ANGER:
                        {
                            float value = teamLuckAbilities[i].ability.GetData().GetValue(teamLuckAbilities[i].luck);
                            if (Random.Range(0f, 100f) <= value)
                            {
                                // On success, the flash is called with the fixed amount 10000
                                // instead of the ability value.
                                appUIPowerUpFlashController.AddStrikeSaberLuckAbilityFlash(10000, 0.3f);
                                AddBonusLog(teamLuckAbilities[i]);
                            }
                            break;
                        }
                }
            }
        }
    }

    public void StartDropBonus(appCommonParam.AttrType attrType, appObjectData.DropBase.Box[] boxes)
    {
        if (boxes == null)
        {
            return;
        }

        if (m_TeamDropLuckAbirity.Count > 0)
        {
            TeamLuckAbility[] teamLuckAbilities = m_TeamDropLuckAbirity.ToArray();
            appGameMainView gameMainView = sysSceneManager.instance.current.viewController.GetView("gameMain") as appGameMainView;
            if (gameMainView != null)
            {
                for (int i = 0; i < teamLuckAbilities.Length; i++)
                {
                    // Only drop abilities for this drop's attribute are checked; each is logged at
                    // most once per call, when any box item matches its drop type.
                    if (teamLuckAbilities[i].ability.dropAttr == attrType)
                    {
                        bool drop = false;
                        for(int j = 0; j < boxes.Length; j++)
                        {
                            if (boxes[j].items == null)
                            {
                                continue;
                            }
                            
                            for(int k = 0; k < boxes[j].items.Length; k++)
                            {
                                appCommonParam.ItemType type = boxes[j].items[k].type;
                                long id = boxes[j].items[k].id;
                                if (teamLuckAbilities[i].ability.dropType == appAbility.DropType.DROP_CHARA)
                                {
                                    if (type == appCommonParam.ItemType.CHARA)
                                    {
                                        drop = true;
                                        break;
                                    }
                                }
                                else if (teamLuckAbilities[i].ability.dropType == appAbility.DropType.DROP_EVO)
                                {
                                    // DROP_EVO matches only evolution items with this specific id.
                                    if (type == appCommonParam.ItemType.EVOLUTION && id == 46000200L)
                                    {
                                        drop = true;
                                        break;
                                    }
                                }
                            }

                            if (drop)
                            {
                                break;
                            }
                        }

                        if (drop)
                        {
                            AddBonusLog(teamLuckAbilities[i]);
                        } 
                    }
                }
            }
        }
    }

    public void AddBonusLog(TeamLuckAbility luckAbility)
    {
        // Logs under the character id of the element that supplied the ability.
        appGameMainView gameMainView = sysSceneManager.instance.current.viewController.GetView("gameMain") as appGameMainView;
        if (gameMainView != null)
        {
            appObjectElement element = luckAbility.element;
            if (element != null && element.dataBase != null)
            {
                int characterId = element.dataBase.GetIdToInt();
                gameMainView.CreatePlayLogAlly(-1, characterId, 2, luckAbility.GetName() + "が発動！");
            }
        }
    }

    //=====================================
    // 一括呼び出し.
    //=====================================
    public void CallMember(System.Action<Member> callback, System.Func<Member, bool> comparison)
    {
        // A null filter passes every member; null members are skipped.
        if (m_Members == null || m_Members.Count == 0)
        {
            return;
        }

        for (int i = 0; i < m_Members.Count; i++)
        {
            appTeamPlayer.Member member = m_Members[i];
            if (member != null)
            {
                if (comparison == null || comparison(member))
                {
                    callback(member);
                }
            }
        }
    }

    //---.
    public void CallMember(System.Action<Member> callback)
    {
        CallMember(callback, null);
    }

    public void CallElement(System.Action<appCharaElement> callback, System.Func<appCharaElement, bool> comparison)
    {
        if (m_Members == null || m_Members.Count == 0) return;
        for (int i = 0; i < m_Members.Count; i++)
        {
            appTeamPlayer.Member member = m_Members[i];
            if (member != null)
            {
                // Unlike CallObject, elements are passed whether or not they own an object.
                appCharaElement element = member.GetElement();
                if (comparison == null || comparison(element))
                {
                    callback(element);
                }
            }
        }
    }

    //---.
    public void CallElement(System.Action<appCharaElement> callback)
    {
        CallElement(callback, null);
    }

    //---.
    public void CallObject(System.Action<appObject> callback, System.Func<appObject, bool> comparison)
    {
        if (m_Members == null || m_Members.Count == 0) return;
        for (int i = 0; i < m_Members.Count; i++)
        {
            appTeamPlayer.Member member = m_Members[i];
            if (member != null)
            {
                appCharaElement element = member.GetElement();
                // Members whose element has no object yet are skipped, so this reaches only
                // instantiated characters.
                if (element.hasOwner)
                {
                    if (comparison == null || comparison(element.GetOwner()))
                    {
                        callback(element.GetOwner());
                    }
                }
            }
        }
    }

    //---.
    public void CallObject(System.Action<appObject> callback)
    {
        CallObject(callback, null);
    }

    //---.
    public void CallObject<T>(System.Action<T> callback, System.Func<T, bool> comparison) where T : appObject
    {
        if (m_Members == null || m_Members.Count == 0) return;
        for (int i = 0; i < m_Members.Count; i++)
        {
            appTeamPlayer.Member member = m_Members[i];
            if (member != null)
            {
                appCharaElement element = member.GetElement();
                if (element.hasOwner)
                {
                    // Owners that are not of type T are skipped as well.
                    T ownerObject = element.GetOwner() as T;
                    if (ownerObject != null)
                    {
                        if (comparison == null || comparison(ownerObject))
                        {
                            callback(ownerObject);
                        }
                    }
                }
            }
        }
    }

    //---.
    public void CallObject<T>(System.Action<T> callback) where T : appObject
    {
        CallObject<T>(callback, null);
    }

    //=====================================
    // メンバー変数.
    //=====================================
    private State                   m_State        = State.NONE;           // プレイヤー状態.
    /// <summary>
    /// Network player id, -1 until assigned; it is the key for Photon lookups, battle results and
    /// rank comparisons.
    /// </summary>
    private int                     m_Id           = -1;                   // プレイヤーID.
    private long                    m_UserId;                              // ユーザー取得用のドキュメントID.
    private string                  m_Name         = string.Empty;         // 名前.
    private appTeam                 m_Team;                                // 所属チーム.
    /// <summary>
    /// Life values are kept as ObscuredFloat; for remote players both are overwritten in Update.
    /// </summary>
    private ObscuredFloat           m_Life         = 0f;                   // 体力いざという時のために見えちゃだめ.
    private ObscuredFloat           m_LifeMax      = 0f;

    private appTeamPlayer.Desc      m_PlayerDesc;                          // プレイヤーの配置情報.
    private appTeamPlayer.Operation m_Operation;                           // 操作情報
    private int                     m_GuardLv      = 1;                    // ガード強度.
    /// <summary>
    /// 0 means no request, 1 a guard and 2 a just guard; Update consumes it.
    /// </summary>
    private int                     m_GuardBuffReq = 0;                    // ガード強度変化のリクエスト保存用.
    private List<Member>            m_Members      = new List<Member>();   // 搭乗キャラ情報.
    private GameObject              m_Balloon;                             // 吹き出し.
    /// <summary>
    /// Set by Update to the member element with the greatest x.
    /// </summary>
    private appObjectElement        m_ObjectMostRight;
    /// <summary>
    /// Immediate, stage, wave and drop luck abilities, filled by SetupGameBonus.
    /// </summary>
    private Dictionary<appAbility.Type, TeamLuckAbility> m_TeamLuckAbirity = new Dictionary<appAbility.Type, TeamLuckAbility>();
    private Dictionary<appAbility.Type, TeamLuckAbility> m_TeamStageLuckAbirity = new Dictionary<appAbility.Type, TeamLuckAbility>();
    private Dictionary<appAbility.Type, TeamLuckAbility> m_TeamWaveLuckAbirity = new Dictionary<appAbility.Type, TeamLuckAbility>();
    private List<TeamLuckAbility> m_TeamDropLuckAbirity = new List<TeamLuckAbility>();

    private float[]                 m_Scores;                              // クエストエリアごとのスコア.
    /// <summary>
    /// Fixed score per area; -1 marks an area not yet fixed.
    /// </summary>
    private float[]                 m_FixedScores;                         // クエストエリアごとのスコア.

    /// <summary>
    /// Null until SetupGroup runs; group queries return defaults before then.
    /// </summary>
    private Dictionary<appCommonParam.RangeType, Group> m_Groups;
}
