/*
 * Binds one character icon in the UI to a data source and keeps its overlay labels and badges in
 * step with it. The constructor picks a battle or list icon renderer; callers then hand over the
 * child labels and badge objects by name or by reference. One of the Set… methods then chooses the
 * source: own unit, friend, received request, buddy or a bare parameter id. Each passes the
 * character it finds to SetCharaParamId, which loads the parameter data, applies the level and
 * redraws through ChangeDispType. ChangeDispType shows the display for the chosen DispType and
 * fills HP, attack or speed text. m_ParamType is shared state that decides which cache
 * GetCharaData reads, so the unit, friend, request and buddy setters assign it both before and
 * after the inner SetCharaParamId call.
 */
using UnityEngine;

/// <summary>
/// UIキャラ情報クラス
/// </summary>
public class appUICharaDataIcon
{
    /// <summary>
    /// 表示タイプ
    /// </summary>
    public enum DispType
    {
        /// <summary>
        /// LEVEL is the first member and so the default of m_DispType. ChangeDispType uses it to
        /// choose between the level label and the two max-level badges.
        /// </summary>
        LEVEL,
        LUCK,
        HP,
        ATTACK,
        SPEED,
        NUMBER,
        RARITY,     // 図鑑: 数値ラベルは出さない（レアリティはアイコン側で見える）

        /// <summary>
        /// For RARITY and MAX, ChangeDispType hides the level, luck, HP, attack, speed and number
        /// displays, because each of them is shown only on an equality match with its own member.
        /// </summary>
        MAX
    }

    /// <summary>
    /// アイコンタイプ
    /// </summary>
    public enum IconType
    {
        /// <summary>
        /// Initialize creates an appUICharaBattleIcon for BATTLE and an appUICharaListIcon for
        /// LIST; both are stored as the shared appUICharaIcon type.
        /// </summary>
        BATTLE,
        LIST,
    }

    /// <summary>
    /// ターゲットタイプ
    /// </summary>
    public enum ParamType
    {
        /// <summary>
        /// NONE is the value before any source is set and after SetEmpty; isValid is false for it,
        /// and GetCharaData returns a freshly created record.
        /// </summary>
        NONE,
        UNIT,
        FRIEND,
        RECIEVE_FRIEND,
        BUDDY,
        /// <summary>
        /// PARAM is written only at the end of SetCharaParamId. The unit, friend, request and buddy
        /// setters overwrite it again afterwards, so it stays only after SetCharaParamId or
        /// SetCharaDataDummy is called directly.
        /// </summary>
        PARAM,
    }

    //表示ルート
    private GameObject m_Root;
    //キャラアイコン
    private appUICharaIcon m_Icon;
    //キャラのレベル表示用
    private UILabel m_Level;
    //LVMAXオブジェクト
    private GameObject m_LvMax;
    //LVMAXとリミットブレイクオブジェクト
    private GameObject m_LvMaxWithTas;
    //キャラのLv数値 ※この数値を表示に使わない場合があるので、判定には使わないようにしておき、LevelLabelの表示値とか参照する事！
    private int m_LevelValue;
    // キャラLUCK表示アイコン
    private appUILuckIcon m_LuckIcon;
    //キャラのHP表示用
    private UILabel m_HP;
    //キャラのAttack表示用
    private UILabel m_Attack;
    //キャラのSpeed表示用
    private UILabel m_Speed;
    //キャラの図鑑番号表示用
    private UILabel m_Number;
    //キャラの新規取得フラグ
    private GameObject m_New;
    //キャラのフレンドフラグ
    private GameObject m_Friend;
    //使用中のフラグ
    private GameObject m_Using;
    //お気に入りのフラグ
    private GameObject m_Lock;
    //選択中フラグ
    private GameObject m_Select;
    //表示タイプ
    private DispType m_DispType;
    //ターゲットタイプ
    private ParamType m_ParamType;
    //キャラのデータID
    private long m_CharaDataId;
    //フレンドのデータID
    private long m_FriendDataId;
    // フレンドのキャラのデータID
    private long m_FriendCharaDataId;
    //キャラのパラメータID
    private int m_CharaParamId = -1;
    // キャラの LUCK値
    private int m_Luck = 1;
    //キャラのパラメータ
    private appCharaParam.Data m_ParamData;
    //キャラのパラメータDummy
    private appNetworkElement.DataChara m_CharaDataDummy;


    /// <summary>
    /// コンストラクタ(アイコンタイプ指定)
    /// </summary>
    /// <param name="root">ルートオブジェクト</param>
    /// <param name="iconType">アイコンタイプ</param>
    public appUICharaDataIcon(GameObject root, IconType iconType)
    {
        // The renderer is created here, but no labels or badges are bound yet; they must be
        // attached with the Set…Label and Set… name methods after construction.
        Initialize(root, iconType);
    }

    //レベル接頭辞
    private static readonly string LEVEL_PREFIX = "Lv.";
    //図鑑No接頭辞
    private static readonly string NUMBER_PREFIX = "No.";

    #region property
    /// <summary>
    /// 有効フラグ
    /// </summary>
    public bool isValid
    {
        get
        {
            // Each mode validates a different id. UNIT checks the own character id, the three
            // friend kinds check the friend id, and PARAM only needs loaded parameter data; NONE
            // is never valid.
            switch (m_ParamType)
            {
                case appUICharaDataIcon.ParamType.UNIT:
                    return appNetworkUtil.IsValidServerId(m_CharaDataId);
                case appUICharaDataIcon.ParamType.FRIEND:
                case appUICharaDataIcon.ParamType.RECIEVE_FRIEND:
                case appUICharaDataIcon.ParamType.BUDDY:
                    return appNetworkUtil.IsValidServerId(m_FriendDataId);
                case appUICharaDataIcon.ParamType.PARAM:
                    return (m_ParamData == null) ? false : true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// フレンド判定
    /// </summary>
    public bool isFriend
    {
        get
        {
            // Friend, received request and buddy count as friend entries, while UNIT, PARAM and
            // NONE do not.
            return m_ParamType == appUICharaDataIcon.ParamType.FRIEND || m_ParamType == appUICharaDataIcon.ParamType.RECIEVE_FRIEND || m_ParamType == appUICharaDataIcon.ParamType.BUDDY;
        }
    }

    /// <summary>
    /// 有効状態
    /// </summary>
    public bool isActive
    {
        // Reports only the root's own active flag, not whether its parents are active; without a
        // root it is false.
        get { return (m_Root != null) ? m_Root.activeSelf : false; }
    }
    /// <summary>
    /// キャラアイコン
    /// </summary>
    public appUICharaIcon charaIcon
    {
        get { return m_Icon; }
    }
    /// <summary>
    /// キャラのパラメータデータ
    /// </summary>
    public appCharaParam.Data paramData
    {
        get { return m_ParamData; }
    }
    /// <summary>
    /// 現在のレベルのパラメータ取得
    /// </summary>
    public appCharaParam.Data.Param levelParam
    {
        get
        {
            // Looks up the parameter block for the stored level value rather than for the text
            // shown in the level label.
            return (m_ParamData != null) ? m_ParamData.GetParam(m_LevelValue) : null;
        }
    }
    /// <summary>
    /// ターゲットタイプ取得
    /// </summary>
    public ParamType paramType { get { return m_ParamType; } }
    /// <summary>
    /// 表示中タイプ取得
    /// </summary>
    public DispType Disp { get { return m_DispType; } }
    /// <summary>
    /// パラメータ上でLvMAXかどうか
    /// </summary>
    public bool isLevelMax
    {
        get
        {
            // Example: level 80 with a GetLvMax of 80 gives true, and 79 gives false; without
            // parameter data it is always false.
            return (paramData != null) ? (level >= paramData.GetLvMax()) : false;
        }
    }
    /// <summary>
    /// お気に入りかどうか
    /// </summary>
    public bool isLock
    {
        get
        {
            // Reads the favourite flag by the own character id, so in the friend modes, where that
            // id is 0, the lookup uses 0.
            return appPlayerPrefs.IsLockUnit(m_CharaDataId);
        }
    }
    /// <summary>
    /// 新規取得アイコン表示中かフラグ取得
    /// </summary>
    /// <returns>新規取得アイコン表示中:true / 新規取得アイコン非表示中:false</returns>
    public bool isNew
    {
        get
        {
            return (m_New != null) ? m_New.activeSelf : false;
        }
    }
    /// <summary>
    /// 空のアイコンかどうか
    /// </summary>
    public bool isEmpty
    {
        // After Release the icon is gone, so the icon counts as empty and the loading and setup
        // flags read false.
        get { return (m_Icon != null) ? m_Icon.IsEmpty : true; }
    }
    /// <summary>
    /// アイコンテクスチャロード中
    /// </summary>
    public bool isIconLoading
    {
        get { return (m_Icon != null) ? m_Icon.isLoading : false; }
    }
    /// <summary>
    /// アイコン表示完了
    /// </summary>
    public bool isIconLoaded
    {
        get { return (m_Icon != null) ? m_Icon.isLoaded : false; }
    }
    /// <summary>
    /// アイコン初期化状態
    /// </summary>
    public bool isIconSetuped
    {
        get { return (m_Icon != null) ? m_Icon.isSetuped : false; }
    }
    /// <summary>
    /// 設定されているキャラデータIDを取得
    /// </summary>
    public long dataId
    {
        get { return m_CharaDataId; }
    }
    /// <summary>
    /// 設定されているキャラIDを取得
    /// </summary>
    public int paramId
    {
        get { return m_CharaParamId; }
    }
    /// <summary>
    /// 設定されているフレンドIDを取得
    /// </summary>
    public long friendId
    {
        get { return m_FriendDataId; }
    }
    /// <summary>
    /// フレンドキャラのデータIDを取得
    /// </summary>
    public long friendCharaId
    {
        get { return m_FriendCharaDataId; }
    }
    /// <summary>
    /// 設定されているLv取得
    /// </summary>
    public int level
    {
        get { return m_LevelValue; }
    }
    /// <summary>
    /// 設定されているLUCK取得
    /// </summary>
    public int luck
    {
        get { return m_Luck; }
    }

    /// <summary>
    /// Exposes the root handed to Initialize; the name-based setters search below this object.
    /// </summary>
    public GameObject rootObject
    {
        get { return m_Root; }
    }
    #endregion

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="root">ルートオブジェクト</param>
    /// <param name="iconType">アイコンタイプ</param>
    public void Initialize(GameObject root, IconType iconType = IconType.BATTLE)
    {
        // The root must be stored before any name-based setter runs, because all of them search
        // its children.
        m_Root = root;
        // Any other IconType value leaves m_Icon unchanged.
        switch (iconType)
        {
            case IconType.BATTLE:
                m_Icon = new appUICharaBattleIcon(root);
                break;
            case IconType.LIST:
                m_Icon = new appUICharaListIcon(root);
                break;
        }
        // At construction the label fields are still null, so this mainly restarts the icon's
        // tween groups and keeps m_DispType at its current value.
        ChangeDispType(m_DispType);
    }
    /// <summary>
    /// 削除
    /// </summary>
    public void Release()
    {
        // Once the icon is released, SetCharaParamId no longer stores an id or parameter data, and
        // Update and GetRangeType fall back to doing nothing or returning NONE.
        if (m_Icon != null)
        {
            m_Icon.Release();
            m_Icon = null;
        }
    }
    /// <summary>
    /// 更新
    /// </summary>
    public void Update()
    {
        // Forwards the per-frame update to the icon renderer, which needs it to advance its own
        // state.
        if (charaIcon != null)
        {
            charaIcon.Update();
        }
    }
    /// <summary>
    /// 有効化
    /// </summary>
    public void Activate()
    {
        SetActive(true);
    }
    /// <summary>
    /// 無効化
    /// </summary>
    public void Deactivate()
    {
        SetActive(false);
    }
    /// <summary>
    /// 有効状態設定
    /// </summary>
    /// <param name="isActive">有効/無効</param>
    public void SetActive(bool isActive)
    {
        // The root and the icon renderer are switched together so that the renderer's own active
        // state matches the visible root.
        if (m_Root != null)
        {
            m_Root.SetActive(isActive);
        }
        if (m_Icon != null)
        {
            m_Icon.SetActive(isActive);
        }
    }
    /// <summary>
    /// キャラデータIDを設定
    /// </summary>
    /// <param name="id">キャラデータID</param>
    public void SetCharaDataId(long id)
    {
        // Switching to an own unit clears the friend id, so isValid and GetCharaData read only the
        // own-character cache.
        m_CharaDataId = id;
        m_FriendDataId = 0;
        // The new-badge state comes from the stored per-character flag; the friend badge is always
        // hidden for own units.
        var isNew = appPlayerPrefs.IsCharaFlagNew(id);
        SetNewDisp(isNew);
        SetFriendDisp(false);

        appNetworkElement.DataChara chara;
        // UNIT is set before the lookup so that SetLevel and ChangeDispType, called inside
        // SetCharaParamId, read limit-break values from the own-character cache.
        m_ParamType = ParamType.UNIT;
        // If the id is not cached, luck, parameter data and level keep whatever a previous call
        // left.
        if (appPlayerPrefs.TryGetCharaData(m_CharaDataId, out chara))
        {
            // Luck is applied before the parameter id so that the luck icon already holds the new
            // values when ChangeDispType decides whether it is visible.
            SetLuck(chara.luck, chara.bonus_luck, chara.extend_luck);
            SetCharaParamId(chara.char_id, (int)chara.level);
        }

        // Tween group 2 is replayed only when the icon reports rainbow display as enabled.
        if (charaIcon != null && charaIcon.Tweens != null && charaIcon.IsEnableRainbow)
        {
            var group = charaIcon.Tweens.GetGroup(2);
            if (group != null)
            {
                group.Play(true, true);
            }
        }

        // The mode is assigned again last. SetCharaParamId above overwrites m_ParamType with PARAM,
        // so the UNIT assigned earlier would be lost.
        m_ParamType = ParamType.UNIT;
    }

    /// <summary>
    /// キャラDummyデータを設定
    /// （キャラデータ未取得時）
    /// </summary>
    /// <param name="dummy">キャラDummyデータ</param>
    public void SetCharaDataDummy(appNetworkElement.DataChara dummy, bool isLoad)
    {
        // The dummy is kept so that ChangeDispType in PARAM mode can take HP, attack and speed
        // from it while its char_id is a valid server id.
        m_CharaDataDummy = dummy;
        // The mode ends as PARAM, because nothing here reassigns it after SetCharaParamId.
        SetCharaParamId(dummy.char_id, (int)dummy.level, isLoad);
    }

    /// <summary>
    /// キャラIDを設定
    /// </summary>
    /// <param name="id">キャラID</param>
    public void SetCharaParamId(int id, bool isLoad = true)
    {
        // Without a level argument the level is set to 1.
        SetCharaParamId(id, 1, isLoad);
    }
    /// <summary>
    /// キャラIDを設定
    /// </summary>
    /// <param name="id">キャラID</param>
    /// <param name="level">Lv</param>
    /// <param name="isLoad">ロードの有無</param>
    public void SetCharaParamId(int id, int level, bool isLoad = true)
    {
        // Without an icon renderer, nothing is loaded or stored here; only the mode is switched to
        // PARAM at the end.
        if (m_Icon != null)
        {
            m_CharaParamId = id;
            // An unknown id leaves m_ParamData null, so SetLevel is skipped and the previous level
            // value and label text remain.
            m_ParamData = appCharaParam.GetData(id);
            if (m_ParamData != null)
            {
                m_Icon.SetCharaParamId(m_ParamData, isLoad);

                // The level is set after the renderer receives the data, because SetLevel reads
                // paramData to decide between the level label and the max-level badges.
                SetLevel(level);
            }
            // Redraws with the current display type so that stat text and visibility match the new
            // character.
            ChangeDispType(m_DispType);
        }

        if (charaIcon != null && charaIcon.IsEnableRainbow)
        {
            var group = charaIcon.Tweens.GetGroup(2);
            if (group != null)
            {
                group.Play(true, true);
            }
        }

        // Runs last, so callers that need another mode must assign it again after this call
        // returns.
        m_ParamType = ParamType.PARAM;
    }

    /// <summary>
    /// フレンドIDを設定
    /// </summary>
    /// <param name="id">フレンドID</param>
    public void SetFriendParamId(long id)
    {
        // Friend mode clears the own character id, so isLock and isValid in UNIT terms no longer
        // refer to an own unit.
        m_CharaDataId = 0;
        m_FriendDataId = id;
        var isNew = false;
        SetNewDisp(isNew);
        SetFriendDisp(true);

        appNetworkElement.DataFriend friend_data;
        // FRIEND is set before the inner call so that SetLevel and ChangeDispType look up
        // limit-break data in the friend cache; since no stat branch exists for FRIEND, the HP,
        // attack and speed texts are not rewritten.
        m_ParamType = ParamType.FRIEND;
        if (appPlayerPrefs.TryGetFriendData(id, out friend_data))
        {
            var charaData = friend_data.friend_user.leader_user_char;
            m_FriendCharaDataId = charaData.id;
            // The friend's leader character is the one displayed, and its record id is kept for
            // friendCharaId.
            SetCharaParamId(charaData.char_id, (int)charaData.level);
        }
        // Restores FRIEND after SetCharaParamId has switched the mode to PARAM; this also holds
        // when the lookup fails.
        m_ParamType = ParamType.FRIEND;
    }

    /// <summary>
    /// フレンドを設定
    /// </summary>
    /// <param name="friend">フレンド</param>
    public void SetFriendParam(appNetworkElement.DataFriend friend)
    {
        // Same as SetFriendParamId, but it takes the friend object directly instead of looking it
        // up by id.
        m_CharaDataId = 0;
        m_FriendDataId = friend.friend_user.id;
        var isNew = false;
        SetNewDisp(isNew);
        SetFriendDisp(true);

        // The friend id comes from friend_user.id. GetCharaData later looks up the friend cache by
        // that id to read limit-break values.
        var charaData = friend.friend_user.leader_user_char;
        m_FriendCharaDataId = charaData.id;
        m_ParamType = ParamType.FRIEND;
        SetCharaParamId(charaData.char_id, (int)charaData.level);

        m_ParamType = ParamType.FRIEND;
    }

    /// <summary>
    /// フレンド申請IDを設定
    /// </summary>
    /// <param name="id">フレンドのデータID</param>
    public void SetFriendRecieveParamId(long id)
    {
        m_CharaDataId = 0;
        m_FriendDataId = id;
        var isNew = false;
        SetNewDisp(isNew);
        SetFriendDisp(true);

        appNetworkElement.DataFriend friend_data;
        // RECIEVE_FRIEND makes GetCharaData read from the received-request cache rather than the
        // friend list.
        m_ParamType = ParamType.RECIEVE_FRIEND;
        if (appPlayerPrefs.TryGetReceivedFriendData(id, out friend_data))
        {
            var charaData = friend_data.friend_user.leader_user_char;
            m_FriendCharaDataId = charaData.id;
            SetCharaParamId(charaData.char_id, (int)charaData.level);
        }
        m_ParamType = ParamType.RECIEVE_FRIEND;
    }

    /// <summary>
    /// フレンド申請を設定
    /// </summary>
    /// <param name="friend">フレンド</param>
    public void SetFriendRecieveParam(appNetworkElement.DataFriend friend)
    {
        // Same as SetFriendRecieveParamId, but it uses the supplied request object without a cache
        // lookup.
        m_CharaDataId = 0;
        m_FriendDataId = friend.friend_user.id;
        var isNew = false;
        SetNewDisp(isNew);
        SetFriendDisp(true);

        var charaData = friend.friend_user.leader_user_char;
        m_FriendCharaDataId = charaData.id;
        m_ParamType = ParamType.RECIEVE_FRIEND;
        SetCharaParamId(charaData.char_id, (int)charaData.level);

        m_ParamType = ParamType.RECIEVE_FRIEND;
    }

    /// <summary>
    /// バディIDを設定
    /// </summary>
    /// <param name="id">バディID</param>
    public void SetBuddyParamId(long id)
    {
        // Buddies reuse the friend id field; isValid and GetCharaData tell them apart only through
        // m_ParamType being BUDDY.
        m_CharaDataId = 0;
        m_FriendDataId = id;
        var isNew = false;
        SetNewDisp(isNew);
        SetFriendDisp(true);

        appNetworkElement.DataFriend buddy_data;
        m_ParamType = ParamType.BUDDY;
        if (appPlayerPrefs.TryGetBuddyData(id, out buddy_data))
        {
            var charaData = buddy_data.friend_user.leader_user_char;
            m_FriendCharaDataId = charaData.id;
            SetCharaParamId(charaData.char_id, (int)charaData.level);
        }
        m_ParamType = ParamType.BUDDY;
    }

    /// <summary>
    /// バディを設定
    /// </summary>
    /// <param name="buddy">バディ</param>
    public void SetBuddyParam(appPlayerPrefs.BuddyInfo buddy)
    {
        // Takes the friend data wrapped in the buddy info, so the displayed character is the
        // buddy's leader character.
        m_CharaDataId = 0;
        m_FriendDataId = buddy.data.friend_user.id;
        var isNew = false;
        SetNewDisp(isNew);
        SetFriendDisp(true);

        var charaData = buddy.data.friend_user.leader_user_char;
        m_FriendCharaDataId = charaData.id;
        m_ParamType = ParamType.BUDDY;
        SetCharaParamId(charaData.char_id, (int)charaData.level);

        m_ParamType = ParamType.BUDDY;
    }

    /// <summary>
    /// 表示切り替え
    /// </summary>
    /// <param name="type">表示タイプ</param>
    public void ChangeDispType(DispType type)
    {
        // Without parameter data no maximum level is known, so only the plain level label is
        // toggled further below.
        if (paramData != null)
        {
            if (type == DispType.LEVEL)
            {
				// 限界突破してるか調べる
				bool isTas = true;
				// GetCharaData picks the cache from m_ParamType, so the mode must already be set
				// when this runs.
				appNetworkElement.DataChara charaData = GetCharaData();
				// The limit-break badge is possible only when a record with a valid user id was
				// found; otherwise isTas stays false.
				if (appNetworkUtil.IsValidServerId(charaData.user_id) == true)
				{
					float extHpMax = paramData.GetExtLifeMax();
					float extAtkMax = paramData.GetExtAtkMax();
					float extSpdMax = paramData.GetExtSpdMax();
		
					isTas = true;
					// All three extended stats must reach their maximum, and each maximum must be
					// at least 1. For example, maximums of 50, 50 and 50 with extend values of 50,
					// 50 and 49 give false.
					isTas &= ((int)charaData.extend_hp >= extHpMax && extHpMax >= 1);
					isTas &= ((int)charaData.extend_attack >= extAtkMax && extAtkMax >= 1);
					isTas &= ((int)charaData.extend_speed >= extSpdMax && extSpdMax >= 1);
				}
				else
				{
					isTas = false;
				}
				int lvMax = paramData.GetLvMax();
                if (m_Level != null)
                {
                    // Exactly one of the level label, the max badge and the max-with-limit-break
                    // badge is shown. At level 79 of 80 the label shows; at 80 one of the two
                    // badges shows, depending on isTas.
                    m_Level.gameObject.SetActive(level < lvMax);
                }
                if (m_LvMax != null)
                {
					m_LvMax.SetActive((level >= lvMax) && (isTas == false));
                }
                if (m_LvMaxWithTas != null)
                {
					m_LvMaxWithTas.SetActive((level >= lvMax) && (isTas == true));
                }
            }
            else
            {
                if (m_Level != null)
                {
                    m_Level.gameObject.SetActive(false);
                }
                if (m_LvMax != null)
                {
                    m_LvMax.SetActive(false);
                }
                if (m_LvMaxWithTas != null)
                {
                    m_LvMaxWithTas.SetActive(false);
                }
            }
        }
        else
        {
            // With no parameter data, LEVEL still shows the level label, while both max badges
            // stay hidden.
            if (m_Level != null)
            {
                m_Level.gameObject.SetActive(type == DispType.LEVEL);
            }
            if (m_LvMax != null)
            {
                m_LvMax.SetActive(false);
            }
            if (m_LvMaxWithTas != null)
            {
                m_LvMaxWithTas.SetActive(false);
            }
        }

        // Each remaining display is shown only when its own type is selected, so switching types
        // hides the previous one.
        if (m_LuckIcon != null)
        {
            m_LuckIcon.Root.SetActive(type == DispType.LUCK);
        }
        if (m_HP != null)
        {
            m_HP.gameObject.SetActive(type == DispType.HP);
        }
        if (m_Attack != null)
        {
            m_Attack.gameObject.SetActive(type == DispType.ATTACK);
        }
        if (m_Speed != null)
        {
            m_Speed.gameObject.SetActive(type == DispType.SPEED);
        }
        if (m_Number != null)
        {
            m_Number.gameObject.SetActive(type == DispType.NUMBER);
        }

        // Tween groups 3 and 10 are restarted on every display change, when the icon has tweens.
        if (m_Icon != null && m_Icon.Tweens != null)
        {
            var group = m_Icon.Tweens.GetGroup(3);
            if (group != null)
            {
                group.Play(true, true);
            }
            group = m_Icon.Tweens.GetGroup(10);
            if (group != null)
            {
                group.Play(true, true);
            }
        }

        // HP,Attack,Speedの表示設定
        switch (m_ParamType)
        {
            // Only UNIT and PARAM fill stat text here. For the friend kinds and NONE, the HP,
            // attack and speed labels keep their previous text.
            case ParamType.UNIT:
                {
                    appNetworkElement.DataChara charaData;
                    if (appPlayerPrefs.TryGetCharaData(m_CharaDataId, out charaData))
                    {
                        SetupCharaParams(charaData, type);
                    }
                }
                break;
            case ParamType.PARAM:
                {
                    // A dummy with a valid char_id supplies its own values. Otherwise a temporary
                    // record is built from the parameter block for the current level, with no
                    // extended bonus of its own.
                    if (appNetworkUtil.IsValidServerId(m_CharaDataDummy.char_id))
                    {
                        SetupCharaParams(m_CharaDataDummy, type);
                    }
                    else
                    {
                        var charaData = new appNetworkElement.DataChara()
                        {
                            id = 0, // id は 0 に設定
                            char_id = m_CharaParamId,
                            param = (m_ParamData != null) ? m_ParamData.GetParam(m_LevelValue) : null, // param は GetParam して作る
                        };
                        SetupCharaParams(charaData, type);
                    }
                }
                break;
        }

        // 図鑑Noの表示
        if (type == DispType.NUMBER)
        {
            // The number comes from the collection table by paramId. A missing entry or a number
            // of 0 or less leaves it empty, and the label is then hidden even though NUMBER is
            // selected; for example, 12 shows as "No.12".
            var number = string.Empty;
            var coll_data = appCollectionParam.GetData(paramId);
            if (coll_data != null)
            {
                var numberValue = coll_data.GetNo();
                if (numberValue > 0)
                {
                    number = numberValue.ToString();
                }
            }
            if (m_Number != null)
            {
                m_Number.text = NUMBER_PREFIX + number;
                m_Number.gameObject.SetActive(!string.IsNullOrEmpty(number));
            }
        }

        // The type is stored only at the end, so SetLevel and CheckAndActivateLvMaxWithTas see the
        // new type only after this call completes.
        m_DispType = type;
    }

    /// <summary>
    /// レベル設定
    /// </summary>
    /// <param name="lv">レベル</param>
    public void SetLevel(int lv)
    {
        var isTas = true;

        if (m_Level != null)
        {
            // The label text is updated whatever the display type is, so it is already correct
            // when LEVEL is selected later.
            m_Level.text = LEVEL_PREFIX + lv.ToString();
        }
        m_LevelValue = lv;

        // Badge visibility is recomputed only while LEVEL is displayed and parameter data exists;
        // otherwise ChangeDispType sets it on the next switch.
        if (m_DispType == DispType.LEVEL && paramData != null)
        {
            // 限界突破してるか調べる
            appNetworkElement.DataChara charaData = GetCharaData();
            // Uses the same three-way limit-break test as ChangeDispType, reading the cached
            // record chosen by m_ParamType.
            if (appNetworkUtil.IsValidServerId(charaData.user_id) == true)
            {
                float extHpMax = paramData.GetExtLifeMax();
                float extAtkMax = paramData.GetExtAtkMax();
                float extSpdMax = paramData.GetExtSpdMax();

                isTas = true;
                isTas &= ((int)charaData.extend_hp >= extHpMax && extHpMax >= 1);
                isTas &= ((int)charaData.extend_attack >= extAtkMax && extAtkMax >= 1);
                isTas &= ((int)charaData.extend_speed >= extSpdMax && extSpdMax >= 1);
            }
            else
            {
                isTas = false;
            }
			// パラメータのMAXレベル確認
			int lvMax = paramData.GetLvMax();
			if(m_Level != null)
			{
				m_Level.gameObject.SetActive(lv < lvMax);
			}
			if(m_LvMax != null)
			{
				m_LvMax.SetActive((lv >= lvMax) && (isTas == false));
			}
			if(m_LvMaxWithTas != null)
			{
				m_LvMaxWithTas.SetActive((lv >= lvMax) && (isTas == true));
			}
        }
    }
    /// <summary>
    /// LUCK値の表示設定
    /// </summary>
    /// <param name="luck"> 基本値 </param>
    /// <param name="ext"> 拡張値 </param>
    public void SetLuck(int luck, int bonus, int ext)
    {
        // The luck icon receives the three parts separately, while luck reports their sum; for
        // example, 10, 2 and 3 give 15.
        if (m_LuckIcon != null)
        {
            m_LuckIcon.SetLuckValue(luck, bonus, ext);
        }
        m_Luck = luck + bonus + ext;
    }

    /// <summary>
    /// 空を設定
    /// </summary>
    public void SetEmpty()
    {
        // Resetting the mode to NONE makes isValid false and stops ChangeDispType from writing
        // stat text; paramId and paramData keep their previous values.
        m_ParamType = ParamType.NONE;
        m_CharaDataId = 0;
        m_FriendDataId = 0;
        m_LevelValue = 0;
        m_Luck = 0;

        if (m_Level != null)
        {
            m_Level.gameObject.SetActive(false);
        }
        if (m_LvMax != null)
        {
            m_LvMax.SetActive(false);
        }
        if (m_LvMaxWithTas != null)
        {
            m_LvMaxWithTas.SetActive(false);
        }
        if (m_LuckIcon != null)
        {
            m_LuckIcon.Root.SetActive(false);
        }
        if (m_HP != null)
        {
            m_HP.gameObject.SetActive(false);
        }
        if (m_Attack != null)
        {
            m_Attack.gameObject.SetActive(false);
        }
        if (m_Speed != null)
        {
            m_Speed.gameObject.SetActive(false);
        }
        // The number label and the using, lock and select badges are not touched here.
        if (m_Icon != null)
        {
            m_Icon.SetEmpty();
        }

		SetNewDisp(false);
        SetFriendDisp(false);

    }

    /// <summary>
    /// レベルラベル設定
    /// </summary>
    /// <param name="name">ルートオブジェクトから見た厳密名</param>
    public void SetLevelLabel(string name)
    {
        // A lookup that returns null leaves the current level label in place.
        GameObject target = GameObjectUtil.FindChildAll(m_Root, name, true);
        if (target != null)
        {
            SetLevelLabel(target.GetComponent<UILabel>());
        }
    }
    /// <summary>
    /// レベルラベル設定
    /// </summary>
    /// <param name="label">ラベル</param>
    public void SetLevelLabel(UILabel label)
    {
        // Only stores the reference; the label's text and visibility change on the next SetLevel
        // or ChangeDispType.
        m_Level = label;
    }
    /// <summary>
    /// LvMaxオブジェクト名設定
    /// </summary>
    /// <param name="name">ルートオブジェクトから見た厳密名</param>
    public void SetLvMaxObject(string name)
    {
        // Whatever the search returns is stored as is, including null.
        SetLvMaxObject(GameObjectUtil.FindChildAll(m_Root, name, true));
    }
    /// <summary>
    /// LvMaxオブジェクトを設定
    /// </summary>
    /// <param name="obj">LvMaxオブジェクト</param>
    public void SetLvMaxObject(GameObject obj)
    {
        m_LvMax = obj;
    }
    /// <summary>
    /// LvMaxWithLimitBreakオブジェクト名設定
    /// </summary>
    /// <param name="name">ルートオブジェクトから見た厳密名</param>
    public void SetLvMaxWithTas(string name)
    {
        SetLvMaxWithTas(GameObjectUtil.FindChildAll(m_Root, name, true));
    }
    /// <summary>
    /// LvMaxWithLimitBreakオブジェクトを設定
    /// </summary>
    /// <param name="obj">LvMaxWithLimitBreakオブジェクト</param>
    public void SetLvMaxWithTas(GameObject obj)
    {
        m_LvMaxWithTas = obj;
    }
    /// <summary>
    /// LUCK表示オブジェクト名を設定
    /// </summary>
    /// <param name="root"> ルートオブジェクトから見た厳密名 </param>
    /// <param name="label"> ラベルオブジェクトから見た厳密名 </param>
    /// <param name="max"> 基本値スプライト </param>
    /// <param name="ext"> 拡張値スプライト </param>
    /// <param name="ultimate"> 最大値スプライト </param>
    public void SetLuckObjects(string root, string label, string max, string ext, string ultimate)
    {
        // Passes an empty bonus sprite name for layouts that have no separate limit-break bonus
        // sprite.
        SetLuckObjects(root, label, max, string.Empty, ext, ultimate);
    }

    /// <summary>
    /// LUCK表示オブジェクト名を設定
    /// </summary>
    /// <param name="root"> ルートオブジェクトから見た厳密名 </param>
    /// <param name="label"> ラベルオブジェクトから見た厳密名 </param>
    /// <param name="max"> 基本値スプライト </param>
    /// <param name="bonus"> 限界突破上昇値スプライト </param>
    /// <param name="ext"> 拡張値スプライト </param>
    /// <param name="ultimate"> 最大値スプライト </param>
    public void SetLuckObjects(string root, string label, string max, string bonus, string ext, string ultimate)
    {
        // The luck icon is created on the first call only; later calls reuse it, and their root
        // name is not searched again.
        if (m_LuckIcon == null)
        {
            m_LuckIcon = new appUILuckIcon(GameObjectUtil.FindChildAll(m_Root, root, true), false);
        }

        if (m_LuckIcon != null)
        {
            m_LuckIcon.SetLuckObjects(label, max, bonus, ext, ultimate);
        }
    }
    /// <summary>
    /// HPラベル設定
    /// </summary>
    /// <param name="name">ルートオブジェクトから見た厳密名</param>
    public void SetHPLabel(string name)
    {
        // Searches below the root for a UILabel with this name and stores it as the HP label.
        SetHPLabel(GameObjectUtil.FindChildComponentAll<UILabel>(m_Root, name, true));
    }
    /// <summary>
    /// HPラベル設定
    /// </summary>
    /// <param name="label">ラベル</param>
    public void SetHPLabel(UILabel label)
    {
        m_HP = label;
    }
    /// <summary>
    /// Attackラベル設定
    /// </summary>
    /// <param name="name">ルートオブジェクトから見た厳密名</param>
    public void SetAttackLabel(string name)
    {
        SetAttackLabel(GameObjectUtil.FindChildComponentAll<UILabel>(m_Root, name, true));
    }
    /// <summary>
    /// Attackラベル設定
    /// </summary>
    /// <param name="label">ラベル</param>
    public void SetAttackLabel(UILabel label)
    {
        m_Attack = label;
    }
    /// <summary>
    /// Speedラベル設定
    /// </summary>
    /// <param name="name">ルートオブジェクトから見た厳密名</param>
    public void SetSpeedLabel(string name)
    {
        SetSpeedLabel(GameObjectUtil.FindChildComponentAll<UILabel>(m_Root, name, true));
    }
    /// <summary>
    /// Speedラベル設定
    /// </summary>
    /// <param name="label">ラベル</param>
    public void SetSpeedLabel(UILabel label)
    {
        m_Speed = label;
    }
    /// <summary>
    /// 図鑑Noラベル設定
    /// </summary>
    /// <param name="name">ルートオブジェクトから見た厳密名</param>
    public void SetNumberLabel(string name)
    {
        SetNumberLabel(GameObjectUtil.FindChildComponentAll<UILabel>(m_Root, name, true));
    }
    /// <summary>
    /// 図鑑Noラベル設定
    /// </summary>
    /// <param name="label">ラベル</param>
    public void SetNumberLabel(UILabel label)
    {
        m_Number = label;
    }
    /// <summary>
    /// 新規取得アイコン名を設定
    /// </summary>
    /// <param name="name">ルートオブジェクトから見た厳密名</param>
    public void SetNew(string name)
    {
        SetNew(GameObjectUtil.FindChildAll(m_Root, name, true));
    }
    /// <summary>
    /// 新規取得アイコンを設定
    /// </summary>
    /// <param name="obj">新規取得アイコン</param>
    public void SetNew(GameObject obj)
    {
        m_New = obj;
    }
    /// <summary>
    /// 新規取得アイコンを表示状態設定
    /// </summary>
    public void SetNewDisp(bool isDisp)
    {
        // Controls only the badge object; nothing is written to the stored new-character flag.
        if (m_New != null)
        {
            m_New.SetActive(isDisp);
        }
    }
    /// <summary>
    /// フレンドアイコン名を設定
    /// </summary>
    /// <param name="name">ルートオブジェクトから見た厳密名</param>
    public void SetFriend(string name)
    {
        SetFriend(GameObjectUtil.FindChildAll(m_Root, name, true));
    }
    /// <summary>
    /// フレンドアイコンを設定
    /// </summary>
    /// <param name="obj">フレンドアイコン</param>
    public void SetFriend(GameObject obj)
    {
        m_Friend = obj;
    }
    /// <summary>
    /// フレンドアイコンを表示状態設定
    /// </summary>
    /// <param name="isDisp">表示状態</param>
    public void SetFriendDisp(bool isDisp)
    {
        if (m_Friend != null)
        {
            m_Friend.SetActive(isDisp);
        }
    }
    /// <summary>
    /// 使用中アイコン名を設定
    /// </summary>
    /// <param name="name">ルートオブジェクトから見た厳密名</param>
    public void SetUsing(string name)
    {
        SetUsing(GameObjectUtil.FindChildAll(m_Root, name, true));
    }
    /// <summary>
    /// 使用中アイコンを設定
    /// </summary>
    /// <param name="obj">使用中アイコン</param>
    public void SetUsing(GameObject obj)
    {
        m_Using = obj;
    }
    /// <summary>
    /// 使用中アイコンを表示状態設定
    /// </summary>
    /// <param name="isDisp">表示状態</param>
    public void SetUsingDisp(bool isDisp)
    {
        // SetActive is skipped when the state already matches, and showing the using badge hides
        // the select badge.
        if (m_Using != null && m_Using.activeSelf != isDisp)
        {
            m_Using.SetActive(isDisp);
        }
        // The nested SetSelectDisp call passes false, so it does not call back into this method
        // again.
        if (isDisp)
        {
            SetSelectDisp(false);
        }
    }
    /// <summary>
    /// お気に入りアイコン名を設定
    /// </summary>
    /// <param name="name">ルートオブジェクトから見た厳密名</param>
    public void SetLock(string name)
    {
        SetLock(GameObjectUtil.FindChildAll(m_Root, name, true));
    }
    /// <summary>
    /// お気に入りアイコンを設定
    /// </summary>
    /// <param name="obj">お気に入りアイコン</param>
    public void SetLock(GameObject obj)
    {
        m_Lock = obj;
    }
    /// <summary>
    /// お気に入りアイコンを表示状態設定
    /// </summary>
    /// <param name="isDisp">表示状態</param>
    public void SetLockDisp(bool isDisp)
    {
        if (m_Lock != null && m_Lock.activeSelf != isDisp)
        {
            m_Lock.SetActive(isDisp);
        }
    }
    /// <summary>
    /// 選択中アイコン名を設定
    /// </summary>
    /// <param name="name">ルートオブジェクトから見た厳密名</param>
    public void SetSelect(string name)
    {
        SetSelect(GameObjectUtil.FindChildAll(m_Root, name, true));
    }
    /// <summary>
    /// 選択中アイコンを設定
    /// </summary>
    /// <param name="obj">選択中アイコン</param>
    public void SetSelect(GameObject obj)
    {
        m_Select = obj;
    }
    /// <summary>
    /// 選択中アイコンを表示状態設定
    /// </summary>
    /// <param name="isDisp">表示状態</param>
    public void SetSelectDisp(bool isDisp)
    {
        if (m_Select != null && m_Select.activeSelf != isDisp)
        {
            m_Select.SetActive(isDisp);
        }
        // Select and using are mutually exclusive. Showing one hides the other, and hiding either
        // leaves the other as it is.
        if (isDisp)
        {
            SetUsingDisp(false);
        }
    }
    /// <summary>
    /// LvMaxWithLimitBreakをアクティベートする
    /// </summary>
    public bool CheckAndActivateLvMaxWithTas(float extHp, float extAtk, float extSpd)
    {
        // Returns true only when LEVEL is displayed, the level has reached the maximum, and all
        // three supplied extended values reach maximums of at least 1.
        if (m_ParamData == null) return false;

        if (m_DispType != DispType.LEVEL) return false;

        // Uses the caller's extended values instead of cached records. For example, at level 80 of
        // 80 with maximums of 30, 30 and 30 and inputs of 30, 30 and 30, the badge switches to the
        // limit-break version.
        int lvMax = m_ParamData.GetLvMax();
        if (m_LevelValue < lvMax) return false;
        float extHpMax = paramData.GetExtLifeMax();
        float extAtkMax = paramData.GetExtAtkMax();
        float extSpdMax = paramData.GetExtSpdMax();

        var isTas = true;
        isTas &= (extHp >= extHpMax && extHpMax >= 1);
        isTas &= (extAtk >= extAtkMax && extAtkMax >= 1);
        isTas &= (extSpd >= extSpdMax && extSpdMax >= 1);

        // On false, no badge is changed, so the previous max badge state stays visible.
        if (!isTas) return false;

        if (m_LvMax != null)
        {
            m_LvMax.SetActive(false);
        }
        if (m_LvMaxWithTas != null)
        {
            m_LvMaxWithTas.SetActive(true);
        }

        return true;
    }
    /// <summary>
    /// キャラクターのレアリティ取得
    /// </summary>
    /// <returns></returns>
    public appCommonParam.RangeType GetRangeType()
    {
        // Delegates to the icon renderer; with no icon, NONE is returned.
        if (m_Icon != null)
        {
            return m_Icon.GetRangeType();
        }
        return appCommonParam.RangeType.NONE;
    }
    /// <summary>
    /// キャラデータ取得補助関数
    /// </summary>
    /// <returns>キャラデータ</returns>
    private appNetworkElement.DataChara GetCharaData()
    {
        // Starts from a new record, which is returned unchanged for NONE and PARAM and whenever a
        // friend-side lookup fails; callers then check its user_id with IsValidServerId.
        appNetworkElement.DataChara charaData = new appNetworkElement.DataChara();
        switch (m_ParamType)
        {
            case ParamType.UNIT:
                // In UNIT mode the lookup's output replaces the starting record whether or not the
                // lookup succeeds.
                appPlayerPrefs.TryGetCharaData(m_CharaDataId, out charaData);
                break;
            case ParamType.FRIEND:
                appNetworkElement.DataFriend friend;
                if (appPlayerPrefs.TryGetFriendData(m_FriendDataId, out friend))
                {
                    charaData = friend.friend_user.leader_user_char;
                }
                break;
            case ParamType.RECIEVE_FRIEND:
                appNetworkElement.DataFriend receiveFriend;
                if (appPlayerPrefs.TryGetReceivedFriendData(m_FriendDataId, out receiveFriend))
                {
                    charaData = receiveFriend.friend_user.leader_user_char;
                }
                break;
            case ParamType.BUDDY:
                // Buddy entries are looked up as BuddyInfo and unwrapped through its data field to
                // reach the leader character.
                appPlayerPrefs.BuddyInfo buddy = null;
                if (appPlayerPrefs.TryGetBuddyData(m_FriendDataId, out buddy))
                {
                    charaData = buddy.data.friend_user.leader_user_char;
                }
                break;
        }
        return charaData;
    }
    /// <summary>
    /// パラメータ設定補助関数
    /// </summary>
    /// <param name="chara">キャラデータ</param>
    /// <param name="type">設定タイプ</param>
    private void SetupCharaParams(appNetworkElement.DataChara chara, DispType type)
    {
        // Only HP, ATTACK and SPEED write text; any other type leaves all three labels unchanged.
        switch (type)
        {
            case DispType.HP:
                if (m_HP != null)
                {
                    // The base value comes from the level's parameter block, or is 0 when the
                    // record has none.
                    float value = (chara.param != null) ? chara.param.GetLife() : 0;

                    // The extended bonus is added to the base value; for example, a base life of
                    // 1200 with realExtHp of 300 shows "1500".
                    value += chara.realExtHp;

                    m_HP.text = value.ToString();
                }
                break;
            case DispType.ATTACK:
                if (m_Attack != null)
                {
                    float value = (chara.param != null) ? chara.param.GetAtk() : 0;

                    value += chara.realExtAtk;

                    m_Attack.text = value.ToString();
                }
                break;
            case DispType.SPEED:
                if (m_Speed != null)
                {
                    float value = (chara.param != null) ? chara.param.GetMoveSpeed() : 0;

                    value += chara.realExtSpd;

                    m_Speed.text = value.ToString();
                }
                break;
        }
    }
}
