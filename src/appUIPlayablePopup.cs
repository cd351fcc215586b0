/*
 * Drives one text popup on an existing object. Initialize finds a Root widget and makes it
 * transparent, gathers tweeners by their open and close group numbers, and writes the message into
 * LabelText. Open replays the open tweens, resets the timer and stores a minimum display time;
 * Update, which the owner calls each frame, counts time only while the popup is open and calls
 * Close once that time is exceeded. Open without an argument stores -1, so the popup stays up
 * until Close is called.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// プレイアブルポップアップ用クラス
///  - 一度登録したらそれでポップアップするので途中では書き換え不可
/// </summary>
public class appUIPlayablePopup
{
    /// <summary>
    /// ポップアップ用のアニメーション
    /// </summary>
    private const int TWEEN_PLAYABLE_POPUP_OPEN  = 250;
    /// <summary>
    /// Only tweeners in these two tweenGroup values are collected; other tweeners under the root
    /// are not played here.
    /// </summary>
    private const int TWEEN_PLAYABLE_POPUP_CLOSE = 251;

    /// <summary>
    /// 各データ
    /// </summary>
    private GameObject m_ThisUIRoot = null;
    private UIWidget m_WidgetRoot = null;
    private UILabel m_LabelMessage = null;
    private float m_Time = 0.0f;
    private bool m_IsOpen = false;

    /// <summary>
    /// Openのアニメーション
    /// </summary>
    private List<UITweener> m_TweenerOpen = new List<UITweener>();

    /// <summary>
    /// Closeのアニメーション
    /// </summary>
    private List<UITweener> m_TweenerClose = new List<UITweener>();

    /// <summary>
    /// 最低でも出したい時間.
    /// </summary>
    private float m_NeedTimeMin = -1;


    /// <summary>
    /// コンストラクタ
    /// </summary>
    public appUIPlayablePopup(GameObject root, string message)
    {
        this.Initialize(root, message);
    }

    /// <summary>
    /// 情報の解放
    /// </summary>
    public void Clear()
    {
        this.m_ThisUIRoot = null;
        this.m_WidgetRoot = null;
        this.m_TweenerOpen.Clear();
        this.m_TweenerClose.Clear();
        this.m_LabelMessage = null;
        this.m_Time = 0.0f;
        this.m_NeedTimeMin = -1;
        this.m_IsOpen = false;
    }


    /// <summary>
    /// 初期化処理
    /// </summary>
    public void Initialize(GameObject root, string message)
    {
        // A null root returns before Clear runs, so earlier references are kept.
        if (root == null)
        {
            return;
        }

        this.Clear();
  
        this.m_ThisUIRoot = root;

        // トップレベルのUIを取得
        GameObject rootGO = GameObjectUtil.FindChildAll(root, "Root", true);

        // 描画レンダラー
        if (rootGO != null)
        {
            this.m_WidgetRoot = rootGO.GetComponent<UIWidget>();
            if (this.m_WidgetRoot != null)
            {
                this.m_WidgetRoot.alpha = 0.0f;
            }
        }

        this.m_TweenerOpen.Clear();
        this.m_TweenerClose.Clear();

        // アニメーション取得
        UITweener[] tweeners = this.m_ThisUIRoot.GetComponentsInChildren<UITweener>(true);
        // Inactive children are included, so tweeners on hidden parts are collected as well.
        if (tweeners != null)
        {
            int tweenerCount = tweeners.Length;
            for (int i = 0; i < tweenerCount; ++i)
            {
                if (tweeners[i].tweenGroup == TWEEN_PLAYABLE_POPUP_OPEN)
                {
                    this.m_TweenerOpen.Add(tweeners[i]);
                }
                if (tweeners[i].tweenGroup == TWEEN_PLAYABLE_POPUP_CLOSE)
                {
                    this.m_TweenerClose.Add(tweeners[i]);
                }
            }
        }

        // メッセージ
        {
            GameObject labelObj = GameObjectUtil.FindChildAll(this.m_ThisUIRoot, "LabelText", true);
            if (labelObj != null)
            {
                this.m_LabelMessage = labelObj.GetComponent<UILabel>();
                if (this.m_LabelMessage != null)
                {
                    this.m_LabelMessage.text = message;
                }
            }
        }
    }

    /// <summary>
    /// 毎フレーム更新
    /// </summary>
    public void Update()
    {
        if (this.m_IsOpen == false)
        {
            return;
        }

        this.m_Time += sysTimerManager.DeltaTime;

        // A value of 0 or below means no timed close; after Open(2), the popup closes on the first
        // update where the timer exceeds 2 seconds.
        if (this.m_NeedTimeMin > 0 && this.m_Time > this.m_NeedTimeMin)
        {
            this.Close();
        }
    }
    
	/// <summary>
	/// アイテムを開く
	/// </summary>
	public void Open()
    {
        // -1 turns off the timed close in Update.
        this.Open(-1);
    }
    
	/// <summary>
	/// アイテムを開く
	/// </summary>
	public void Open(float needTime)
    {
        // 1.Openアニメーション再生
        int tweenerCount = this.m_TweenerOpen.Count;
        // Open does not check m_IsOpen, so calling it again restarts the tweens and the timer.
        for (int i = 0; i < tweenerCount; ++i)
        {
            this.m_TweenerOpen[i].ResetToBeginning();
            this.m_TweenerOpen[i].PlayForward();
        }

        this.m_Time = 0.0f;
        this.m_NeedTimeMin = needTime;
        this.m_IsOpen = true;
    }

    /// <summary>
    /// アイテムを閉じる
    /// </summary>
    public void Close()
    {
        if(this.m_IsOpen == false)
        {
            return;
        }

        // Cleared before the tweens start, so Update stops counting and a second Close does
        // nothing.
        this.m_IsOpen = false;

        // 2.Closeアニメーション再生
        int tweenerCount = this.m_TweenerClose.Count;
        for (int i = 0; i < tweenerCount; ++i)
        {
            this.m_TweenerClose[i].ResetToBeginning();
            this.m_TweenerClose[i].PlayForward();
        }
    }

    /// <summary>
    /// メッセージを変更する   使うな
    /// </summary>
    public void SetMessage(string message)
    {
        if (this.m_LabelMessage != null)
        {
            this.m_LabelMessage.text = message;
        }
    }
}
