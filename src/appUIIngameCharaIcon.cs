/*
 * Shows one party member's battle icon. Setup finds the child widgets, and SetID binds the icon to
 * a member of the local player's team and to that member's character element. Update then
 * refreshes the marker each frame, fills the anger gauge, ticks the buff icons for each category
 * and pulses a tinted overlay for the filter added last. Each buff category owns one sprite, which
 * moves to its next entry every second and drops entries whose time has run out. Open and Close
 * use the controller that Setup creates, so Setup has to run first.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// INGAME下段に表示されるアクティブキャラアイコン
/// </summary>
[AddComponentMenu("Scripts/Ui/appUIIngameCharaIcon")]
public class appUIIngameCharaIcon : sysMonoBehaviour
{
    /// <summary>
    /// Each value indexes m_Buffs and, through its name, selects the child sprite "Buff_" plus that
    /// name in Setup; MAX only sizes the array and the loop.
    /// </summary>
    public enum BuffType
    {
        POSITIVE = 0, // ポジティブ
        NEGATIVE, // ネガティブ
        WEATHER, // 天候
        ABILITY, // アビリティ
        MAX,
    }

    private enum STATUS
    {
        ATTACK,
        MOVE,
        STOP,
        MAX,
    }

    /// <summary>
    /// One entry in a buff category; key identifies it for updates and removal, and time holds the
    /// remaining seconds that Buff.Update counts down.
    /// </summary>
    private class BuffParam
    {
        public string key = string.Empty;
        public float time;
        public string spriteName = string.Empty;
        public appCondition.Type conditionType;
    }

    /// <summary>
    /// Icon for one category: a single sprite shows the entry at m_CurrentIndex and moves to the
    /// next one after ICON_CHANGE_INTERVAL seconds of display, blinking when the shown entry is
    /// about to expire.
    /// </summary>
    private class Buff
    {
        private const float ICON_CHANGE_INTERVAL = 1.0f; // アイコン切り替え間隔
        private const float ICON_BLINK_ENABLE = 1.0f; // 点滅を許可する最小の残り時間
        private const float ICON_BLINK_SPEED = 8.0f; // 点滅の速さ

        private UISprite m_Sprite;
        private float m_DispElapsed = 0.0f;
        private List<BuffParam> m_ParamList = new List<BuffParam>();
        private float m_AlphaCount = 0.0f;
        private int m_CurrentIndex = 0;

        /// <summary>
        /// Refresh activates the sprite for a non-empty name and deactivates it for an empty one,
        /// and the icon's Update ticks only active buffs, so the entries of a hidden category do
        /// not count down.
        /// </summary>
        public bool IsActive { get { return m_Sprite != null ? m_Sprite.gameObject.activeSelf : false; } }
        public float DispElapsed { get { return m_DispElapsed; } }

        public Buff(UISprite sprite)
        {
            m_Sprite = sprite;
        }

        /// <summary>
        /// When the key is already present, only its time is reset; the sprite name and condition
        /// type stay as they were first added.
        /// </summary>
        public void Add(string key, appCondition.Type conditionType, float time, string spriteName)
        {
            // keyが存在すれば時間を更新する
            BuffParam param = m_ParamList.Find((o) => { return o.key == key; });
            if (param != null)
            {
                param.time = time;
                return;
            }

            param = new BuffParam();
            param.key = key;
            param.time = time;
            param.spriteName = spriteName;
            param.conditionType = conditionType;
            m_ParamList.Add(param);
            // A count of one means the list was empty before this call, so Refresh shows this
            // sprite at once; that makes IsActive true and lets Update start ticking. Later
            // entries wait for the rotation.
            if (m_ParamList.Count <= 1)
            {
                Refresh(param.spriteName);
            }
        }

        public void Remove(string key)
        {
            // Only the first entry with the key is removed. For example, with entries A, B and C
            // showing C at index 2, removing C resets the index to 0 and shows A.
            for (int i = 0, max = m_ParamList.Count; i < max; ++i)
            {
                if (m_ParamList[i].key == key)
                {
                    m_ParamList.RemoveAt(i);
                    // 削除位置がcurrentIndexなら0にしておく（0で無くても動くけど）
                    if (m_CurrentIndex == i)
                    {
                        m_CurrentIndex = 0;
                    }
                    /// currentIndex が count になっている可能性があるので補正入れておく
                    if (m_CurrentIndex >= m_ParamList.Count)
                    {
                        m_CurrentIndex = 0; 
                    }

                    // With no entries left, Refresh gets an empty name and hides the sprite;
                    // otherwise it shows the corrected entry and restarts its display time.
                    string spriteName = m_ParamList.Count > 0 ? m_ParamList[m_CurrentIndex].spriteName : string.Empty;
                    Refresh(spriteName);
                    break;
                }
            }
        }

        /// <summary>
        /// Unlike the overload that takes a key, this neither refreshes the sprite nor corrects
        /// m_CurrentIndex.
        /// </summary>
        public void Remove(BuffParam param)
        {
            if (m_ParamList.Contains(param))
            {
                m_ParamList.Remove(param);
            }
        }

        public void Next()
        {
            // Wraps to 0 after the last entry; with an empty list, nextIndex is 0 and the sprite
            // name is empty.
            int nextIndex = (m_CurrentIndex + 1) >= m_ParamList.Count ? 0 : (m_CurrentIndex + 1);
            string spriteName = nextIndex < m_ParamList.Count ? m_ParamList[nextIndex].spriteName : string.Empty;
            // A single entry keeps its sprite without a Refresh. An empty list is refreshed with
            // an empty name, which hides the sprite after Update has pruned the last entry.
            if ((nextIndex != m_CurrentIndex) || (m_ParamList.Count <= 0))
            {
                Refresh(spriteName);
            }
            m_CurrentIndex = nextIndex;
        }

        /// <summary>
        /// An empty name deactivates the sprite; in every case alpha returns to opaque and both the
        /// display timer and the blink timer restart.
        /// </summary>
        public void Refresh(string spriteName)
        {
            if (m_Sprite != null)
            {
                m_Sprite.gameObject.SetActive(!string.IsNullOrEmpty(spriteName));
                m_Sprite.alpha = 1.0f;
                m_Sprite.spriteName = spriteName;
            }
            m_DispElapsed = 0.0f;
            m_AlphaCount = 0.0f;
        }
        
        /// <summary>
        /// Order on each tick: rotate first, then blink the shown entry, then count down and prune
        /// every entry.
        /// </summary>
        public void Update(float delta)
        {
            m_DispElapsed += delta;
            if (m_DispElapsed >= ICON_CHANGE_INTERVAL)
            {
                Next();
            }

            if ((m_Sprite != null) && (m_CurrentIndex < m_ParamList.Count))
            {
                BuffParam param = m_ParamList[m_CurrentIndex];
                // Entries with condition type WEATHER_RAIN never blink.
                if ((param != null) && (param.conditionType != appCondition.Type.WEATHER_RAIN))
                {
                    // The remaining time is clamped to at least 0.1 before the comparison, and
                    // blinking starts once it is 1 second or less.
                    float remainTime = Mathf.Max(m_ParamList[m_CurrentIndex].time, 0.1f);
                    if (remainTime <= ICON_BLINK_ENABLE)
                    {
                        m_AlphaCount += delta * ICON_BLINK_SPEED;
                        // Alpha swings between 0.3 and 1.0. At 8 radians per second, one cycle of
                        // the absolute cosine lasts about 0.39 seconds, and an m_AlphaCount of π/2
                        // gives 0.3.
                        float alpha = Mathf.Abs(Mathf.Cos(m_AlphaCount)) * 0.7f + 0.3f;
                        m_Sprite.alpha = alpha;
                    }
                }
            }

            // 時間を減らす&残り時間が切れていたら消す
            for (int i = 0; i < m_ParamList.Count; ++i)
            {
                BuffParam param = m_ParamList[i];
                param.time -= delta;
                if (param.time <= 0)
                {
                    // Stepping i back keeps the entry that shifts into slot i from being skipped.
                    // This pruning leaves m_CurrentIndex unchanged, which is why the blink step
                    // checks it against Count.
                    m_ParamList.RemoveAt(i--);
                }
            }
        }
    }

    /// <summary>
    /// One request to tint the overlay. ProcTime advances only while this is the newest request,
    /// and setting IsUpdateAlpha to false holds the overlay at a steady alpha instead of pulsing.
    /// </summary>
    public class BuffFilterParam
    {
        public float ProcTime = 0.0f;
        public string Key = string.Empty;
        public Color FilterColor = Color.clear;
        public bool IsUpdateAlpha = true;
    }

    // 自分のID
    private int m_Id = -1;

    /// <summary>
    /// ID
    /// </summary>
    public int ID { get { return m_Id; } }

    private appCharaElement m_CharaElement = null;

    private appUiOpenCloseController m_OpenCloseCtrl = null;

    private appUICharaIcon m_CharaIcon = null;
    private string m_CharaId = string.Empty;
    /// <summary>
    /// Setting the id also sends the matching character data to the marker once Setup has created
    /// it, so the value must then parse as an integer or int.Parse throws.
    /// </summary>
    protected string CharaId
    {
        get { return m_CharaId; }
        set
        {
            m_CharaId = value;
            if (m_CharaIcon != null) 
            {
                int charaId = int.Parse(m_CharaId);
                m_CharaIcon.SetCharaParamId(appCharaParam.GetData(charaId), true);
            }
        }
    }

    private UISprite m_AngerGauge = null;
    private UIWidget m_AngerMax = null;

    // バフアイコン
    private UIGrid m_BuffGrid = null;
    /// <summary>
    /// One slot per BuffType. A slot stays null when Setup finds no matching sprite, and SetBuff,
    /// RemoveBuff and Update skip null slots.
    /// </summary>
    private Buff[] m_Buffs = new Buff[(int)BuffType.MAX];
    private int m_BuffEnableNum = 0;

    private UISprite m_BuffFilterColor = null;
    /// <summary>
    /// The pulse factor runs from 0 to 1, so Update sets the overlay alpha from this minimum up to
    /// the sum of both constants, about 0.078 to 0.47.
    /// </summary>
    private const float BUFF_FILTER_COLOR_ALPHA_MIN = 0.078431375f;
    private const float BUFF_FILTER_COLOR_ALPHA_MAX = 0.39215687f;
    private const float BUFF_FILTER_BLINK_RATE = 0.5f;
    /// <summary>
    /// Two parallel lists kept at the same index: the key at i belongs to the param at i, and the
    /// last param is the one the overlay shows.
    /// </summary>
    private List<string> m_ListBuffFilterParamsKey = new List<string>();
    private List<BuffFilterParam> m_ListBuffFilterParams = new List<BuffFilterParam>();

    /// <summary>
    /// 初期化
    /// </summary>
    protected void Awake()
    {
    }

    // セットアップ
    public void Setup()
    {
        Transform self = gameObject.transform;

        m_OpenCloseCtrl = new appUiOpenCloseController();
        m_OpenCloseCtrl.Initialize(this.gameObject);

        // マーカーを制御するクラスのセットアップ
        m_CharaIcon = new appUICharaBattleIcon(this.gameObject);
        if (m_CharaIcon != null)
        {
            // Names of the child objects the marker drives; the last one is passed empty.
            m_CharaIcon.SetIconObjects("Chara", "UnitIconBG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG", string.Empty);
        }

        GameObject gaugeRoot = GameObjectUtil.FindChildAll(self, "Gauge_bar_chara");
        if(gaugeRoot != null)
        {
            m_AngerGauge = gaugeRoot.GetComponent<UISprite>();
        }

        m_AngerMax = GameObjectUtil.FindChildComponentAll<UIWidget>(self, "AngerMax", true);

        GameObject buffIconRoot = GameObjectUtil.FindChildAll(this.gameObject, "BuffIcons", true);
        if (buffIconRoot != null)
        {
            m_BuffGrid = buffIconRoot.GetComponent<UIGrid>();
            for (int i = 0; i < (int)BuffType.MAX; ++i)
            {
                // Looks up the children named "Buff_POSITIVE", "Buff_NEGATIVE" and so on, built
                // from the enum names.
                UISprite sprite = GameObjectUtil.FindChildComponentAll<UISprite>(buffIconRoot, "Buff_" + (BuffType)i, true);
                if (sprite != null)
                {
                    m_Buffs[i] = new Buff(sprite);
                }
            }
        }
        m_BuffFilterColor = GameObjectUtil.FindChildComponentAll<UISprite>(self, "BuffFilterColor", true);
        if (m_BuffFilterColor != null)
        {
            // The overlay starts invisible until a filter is added.
            m_BuffFilterColor.alpha = 0.0f;
        }

        m_PunishmentChainsRoot = GameObjectUtil.FindChildAll(self, "PunishMentChains");
        if (m_PunishmentChainsRoot != null)
        {
            // Passing true also collects tweens on inactive children; tweens in any other group
            // are ignored.
            UITweener[] tweens = m_PunishmentChainsRoot.GetComponentsInChildren<UITweener>(true);
            for (int i = 0, max = tweens.Length; i < max; ++i)
            {
                if (tweens[i].tweenGroup == PUNISHMENTCHAIN_START_GROUP)
                {
                    m_PunishmentChainStartList.Add(tweens[i]);
                }
                else if (tweens[i].tweenGroup == PUNISHMENTCHAIN_END_GROUP)
                {
                    m_PunishmentChainEndList.Add(tweens[i]);
                }
            }
        }
    }

    private void Start()
    {
    }

    /// <summary>
    /// 更新
    /// </summary>
    protected void Update()
    {
        if(m_CharaIcon != null)
        {
            m_CharaIcon.Update();
        }

        if(m_AngerGauge != null && m_CharaElement != null && m_CharaElement.isAlive)
        {
            // The fill from the previous frame is kept, so the sound plays only while that fill
            // was below 1 and the character is at max. Once the fill reaches 1, the sound stops
            // repeating.
            float befAmount = m_AngerGauge.fillAmount;
            bool isAngerMax = m_CharaElement.IsAngerMax();
            m_AngerGauge.fillAmount = m_CharaElement.GetAngerRate();
            if(m_AngerMax != null)
            {
                m_AngerMax.alpha = isAngerMax ? 1.0f : 0.0f;
            }

            // ゲージ満タン時にSE再生
            if( m_CharaElement.IsLocalPlayer() && 
                befAmount < 1 &&
                m_CharaElement.IsAngerMax())
            {
                appSoundManager.instance.PlaySE("gameStart");
            }
        }

        int buffCount = 0;
        // Only active categories tick, and their count decides below whether the grid is
        // repositioned.
        for (int i = 0; i < m_Buffs.Length; ++i)
        {
            Buff buffData = m_Buffs[i];
            if (buffData == null)
            {
                continue;
            }

            if (buffData.IsActive)
            {
                buffData.Update(sysTimerManager.DeltaTime);
                ++buffCount;
            }
        }

        if (m_BuffFilterColor != null)
        {
            bool isFiltered = false;
            // The newest filter is the last one added; this range check passes only for a
            // non-empty list.
            int max = m_ListBuffFilterParams.Count - 1;
            if ((max >= 0) && (max < m_ListBuffFilterParams.Count))
            {
                BuffFilterParam filterParams = m_ListBuffFilterParams[max];
                filterParams.ProcTime += sysTimerManager.DeltaTime;
                float rate = filterParams.ProcTime / BUFF_FILTER_BLINK_RATE;
                // The pulse is the absolute value of sin(π·ProcTime/0.5), one cycle every 0.5
                // seconds. At a ProcTime of 0.25 it is 1, which gives an overlay alpha of about
                // 0.47.
                float alpha = Mathf.Sin(Mathf.PI * rate);
                if (alpha < 0.0f)
                {
                    alpha = -alpha;
                }
                if (filterParams.IsUpdateAlpha)
                {
                    m_BuffFilterColor.alpha = alpha * BUFF_FILTER_COLOR_ALPHA_MAX + BUFF_FILTER_COLOR_ALPHA_MIN;
                }
                else
                {
                    m_BuffFilterColor.alpha = BUFF_FILTER_COLOR_ALPHA_MAX;
                }
                // The color is applied after the alpha so that SetBuffFilterColor can copy the
                // alpha just computed into it.
                SetBuffFilterColor(filterParams.FilterColor);
                isFiltered = true;
            }
            // SetActive is called only on a change; with no filters the overlay is hidden.
            if(m_BuffFilterColor.gameObject.activeSelf != isFiltered)
            {
                m_BuffFilterColor.gameObject.SetActive(isFiltered);
            }
        }

        // The grid is laid out again whenever this frame's active count differs from
        // m_BuffEnableNum.
        if ((m_BuffEnableNum != buffCount) && (m_BuffGrid != null))
        {
            m_BuffGrid.Reposition();
        }
    }

    #region Open\Close
    public void Open()
    {
        m_OpenCloseCtrl.Open();
    }

    public void Close()
    {
        m_OpenCloseCtrl.Close();
    }
    #endregion

    // ID設定
    public void SetID(int id)
    {
        // A negative id is logged and ignored, and the previous binding is kept.
        if (id < 0)
        {
            Debug.LogWarning("無効なIDが設定されます > " + id + " @" + gameObject.name);
            return;
        }

        m_Id = id;
        // Binding happens only for a member that has been created. The member is given this icon,
        // and its element feeds the anger gauge in Update.
        appTeamPlayer.Member member = appTeamManager.localPlayer.GetMember(m_Id);
        if (member != null && member.IsCreate())
        {
            member.SetButton(this);

            m_CharaElement = member.GetElement();
            if(m_CharaElement != null)
            {
                CharaId = m_CharaElement.GetId();
            }
        }
    }

    /// <summary>
    /// バフの追加
    /// </summary>
    public void SetBuff(string key, appCondition.Type conditionType, BuffType type, float time, string spriteName)
    {
        // The type is used as an array index, so BuffType.MAX or any other out-of-range value
        // throws.
        Buff buffData = m_Buffs[(int)type];
        if (buffData != null)
        {
            buffData.Add(key, conditionType, time, spriteName);
        }
    }

    /// <summary>
    /// バフの削除
    /// </summary>
    public void RemoveBuff(string key, BuffType type)
    {
        Buff buffData = m_Buffs[(int)type];
        if (buffData != null)
        {
            buffData.Remove(key);
        }
    }

    /// <summary>
    /// バフによるフィルター処理の追加
    /// </summary>
    public void AddBuffFilterParam(string key, Color color)
    {
        // Starts a new filter with ProcTime 0 under the given key, with IsUpdateAlpha at its
        // default of true.
        BuffFilterParam param = new BuffFilterParam();
        param.Key = key;
        param.ProcTime = 0.0f;
        param.FilterColor = color;
        AddBuffFilterParam(key, param);
    }

    /// <summary>
    /// バフによるフィルター処理の追加
    /// </summary>
    public void AddBuffFilterParam(BuffFilterParam param)
    {
        // Any filter with the same key is removed first, so adding it again moves it to the end
        // and makes it the one shown.
        int index = m_ListBuffFilterParamsKey.IndexOf(param.Key);
        RemoveBuffFilterParam(index);
        m_ListBuffFilterParamsKey.Add(param.Key);
        m_ListBuffFilterParams.Add(param);
    }

    /// <summary>
    /// バフによるフィルター処理の追加
    /// </summary>
    public void AddBuffFilterParam(string key, BuffFilterParam param)
    {
        // The stored key is the argument, not param.Key, and that key is what
        // RemoveBuffFilterParam(string) matches.
        int index = m_ListBuffFilterParamsKey.IndexOf(key);
        RemoveBuffFilterParam(index);
        m_ListBuffFilterParamsKey.Add(key);
        m_ListBuffFilterParams.Add(param);
    }

    /// <summary>
    /// バフによるフィルター処理の削除
    /// </summary>
    public void RemoveBuffFilterParam(string key)
    {
        int index = m_ListBuffFilterParamsKey.IndexOf(key);
        RemoveBuffFilterParam(index);
    }

    /// <summary>
    /// バフによるフィルター処理の削除
    /// </summary>
    private void RemoveBuffFilterParam(int index)
    {
        // IndexOf returns -1 for a missing key, and this guard turns that into a no-op.
        if (index < 0 || index >= m_ListBuffFilterParamsKey.Count)
        {
            return;
        }
        m_ListBuffFilterParamsKey.RemoveAt(index);
        m_ListBuffFilterParams.RemoveAt(index);
    }

    /// <summary>
    /// バフフィルター用色の設定
    /// </summary>
    private void SetBuffFilterColor(Color color)
    {
        if (m_BuffFilterColor != null)
        {
            // The sprite's current alpha replaces the color's own alpha, so the pulse set in
            // Update is kept.
            color.a = m_BuffFilterColor.alpha;
            m_BuffFilterColor.color = color;
        }
    }

    #region 罰鎖エフェクトアニメ
    /// <summary>
    /// Compared with the UITweener.tweenGroup of each chain child during Setup.
    /// </summary>
    private const int PUNISHMENTCHAIN_START_GROUP = 280;
    private const int PUNISHMENTCHAIN_END_GROUP = 281;
    private GameObject m_PunishmentChainsRoot = null;
    private List<UITweener> m_PunishmentChainStartList = new List<UITweener>();
    private List<UITweener> m_PunishmentChainEndList = new List<UITweener>();
    
    public void PunishmentChainAnimStart()
    {
        for (int i = 0, max = m_PunishmentChainStartList.Count; i < max; ++i)
        {
            // Resetting before PlayForward restarts each tween from its start, even if it is in
            // the middle of playing.
            m_PunishmentChainStartList[i].ResetToBeginning();
            m_PunishmentChainStartList[i].PlayForward();
        }
    }

    public void PunishmentChainAnimEnd()
    {
        for (int i = 0, max = m_PunishmentChainEndList.Count; i < max; ++i)
        {
            m_PunishmentChainEndList[i].ResetToBeginning();
            m_PunishmentChainEndList[i].PlayForward();
        }
    }
    #endregion

    public void RequestDamageBlink()
    {
    }
}
