/*
 * Plays a configured list of sound effects at set delays from a start point. Reset copies the
 * enabled entries of m_Params into m_List and zeroes the clock. SetEnable(true) then starts
 * playback: Update plays each entry through appSoundManager once its time has passed. The
 * component disables itself when the list is empty.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// SEプレイヤー
/// </summary>
public class appUiSEPlayer : MonoBehaviour
{
    //==============================================================
    // Variables
    //==============================================================
    /// <summary>SE設定パラメータ</summary>
    [System.Serializable]
    class SEParam
    {
        /// <summary>開始時間（秒）</summary>
        [SerializeField]
        public float time = 0f;

        /// <summary>キー文字列</summary>
        [SerializeField]
        public string key = string.Empty;

        /// <summary>再生時ボリューム</summary>
        [SerializeField]
        public float volume = 1f;

        /// <summary>有効／無効</summary>
        [SerializeField]
        public bool isEnable = true;
    }

    /// <summary>SE設定パラメータ</summary>
    [SerializeField]
    SEParam[] m_Params = new SEParam[0];

    /// <summary>実行中SEリスト</summary>
    List<SEParam> m_List = new List<SEParam>();

    /// <summary>経過時間（秒）</summary>
    float m_ElapsedTime = 0f;

    // 初期起動フラグ
    bool m_IsFirstAwake = true;

    //==============================================================
    // MonoBehaviour methods
    //==============================================================
    /// <summary>
    /// 起動時イベント
    /// </summary>
    void Awake()
    {
        // Only the first Awake disables the component, and only if SetEnable has not run yet. A
        // SetEnable(true) call made before Awake is therefore kept.
        if (m_IsFirstAwake)
        {
            // 起動時は無効化
            SetEnable(false);
        }
    }

    /// <summary>
    /// 更新処理
    /// </summary>
    void Update()
    {
        // 更新時間を加算
        m_ElapsedTime += sysTimerManager.DeltaTime;

        // 更新時間を超えていたら再生
        for (int i = 0; i < m_List.Count; i++)
        {
            if (m_ElapsedTime >= m_List[i].time)
            {
                // SE再生
                appSoundManager.instance.PlaySE(m_List[i].key, m_List[i].volume);

                // リストから削除
                m_List.RemoveAt(i);
                // Stepping back after RemoveAt checks the entry that moved into slot i, so several
                // entries due in the same frame all play.
                i--;
            }
        }

        // リストがなくなったら停止
        if (m_List.Count <= 0)
        {
            // The list is empty once every entry has played, or if Reset found no enabled entries.
            this.SetEnable(false);
        }
    }

    //==============================================================
    // Public methods
    //==============================================================
    /// <summary>
    /// 有効／無効の設定
    /// </summary>
    public void SetEnable(bool isEnable)
    {
        this.enabled = isEnable;

        // 初期起動終わり
        m_IsFirstAwake = false;
    }

    /// <summary>
    /// 再生情報をリセット
    /// </summary>
    public void Reset()
    {
        // クリア
        m_List.Clear();

        // 有効なパラメータを追加
        if (m_Params.Length > 0)
        {
            // The entries are shared with m_Params, so removing them from m_List leaves m_Params
            // unchanged.
            SEParam[] activeParams = System.Array.FindAll(m_Params, (SEParam o) =>
            {
                return o.isEnable;
            });

            m_List.AddRange(activeParams);
        }

        // 経過時間をリセット
        m_ElapsedTime = 0f;
    }

}
