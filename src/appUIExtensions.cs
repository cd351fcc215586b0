/*
 * Holds three standalone UI helpers. appUILabelAutoPivot switches a label between two pivots
 * depending on whether its text contains chosen substrings, and rechecks only when the text
 * changes. appUIScrollLoopView caches a scroll panel's clip centre, view size and starting
 * position. It turns them into view corners offset by its own local position, so boxes can be
 * tested for visibility and the view can be reset to its start. WindowListButtonAttribute stores a
 * function name, label and arguments for a field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// UILabelの大きさに応じてPivotを自動設定.
/// </summary>
[RequireComponent(typeof(UILabel))]
public class appUILabelAutoPivot : MonoBehaviour
{
    /// <summary>
    /// When false, RefreshPivot always applies PivotFrom.
    /// </summary>
    public bool IsEnable = true;

    /// <summary>
    /// ここで設定した場合に切り替わり.|区切り
    /// </summary>
    public string TargetString = string.Empty;

    public bool IsEnterCheck;
    public UIWidget.Pivot PivotFrom = UIWidget.Pivot.Center;
    public UIWidget.Pivot PivotTo = UIWidget.Pivot.Center;

    protected UILabel m_LabelOwner;
    protected string m_OwnerPreText;
    
    private void Update()
    {
        // On the first frame m_OwnerPreText is still null, so any non-null label text triggers an
        // initial refresh.
        if (m_LabelOwner == null) { m_LabelOwner = gameObject.GetComponent<UILabel>(); }

        if (m_LabelOwner != null) 
        {
            if (m_LabelOwner.text != m_OwnerPreText)
            {
                RefreshPivot();
            }

            m_OwnerPreText = m_LabelOwner.text;
        }
    }

    public void RefreshPivot()
    {
        if (m_LabelOwner == null) { m_LabelOwner = gameObject.GetComponent<UILabel>(); }

        if (m_LabelOwner != null) 
        {
            // 折り返しチェック.
            bool isLabelTargetString = false;
            if (this.IsEnable)
            {
                // TargetString "A|B" yields tokens "A" and "B", and a newline is added as one more
                // token when IsEnterCheck is set.
                List<string> stringList = new List<string>();

                //|区切りであれば特定の文字に設定する.
                string[] checkArray = this.TargetString.Split('|');
                foreach (string check in checkArray) { stringList.Add(check); }
                
                //折り返しに含まれていたら基点変更.
                if (IsEnterCheck) { stringList.Add("\n"); }

                foreach (string str in stringList)
                {
                    // Empty tokens are skipped, so an empty TargetString with IsEnterCheck off
                    // always ends in PivotFrom.
                    if (string.IsNullOrEmpty(str))
                    {
                        continue;
                    }

                    // Matching stops at the first token found, and any single match is enough for
                    // PivotTo.
                    if (m_LabelOwner.text.Contains(str))
                    {
                        isLabelTargetString = true;
                        break;
                    }
                }
            }

            if (isLabelTargetString)
            {
                m_LabelOwner.pivot = this.PivotTo;
            }
            else
            {
                m_LabelOwner.pivot = this.PivotFrom;
            }
        }
    }
}

/// <summary>
/// Stores the scroll panel's clip centre, view size and start position when the scroll view is set,
/// then keeps the visible rectangle in this object's local space so IsVisible can test boxes without
/// asking the panel.
/// </summary>
public class appUIScrollLoopView : MonoBehaviour
{
    [SerializeField] private UIScrollView m_ScrollView;
    [SerializeField] private UIWidget m_BackWidget;

    private UIPanel m_ScrollPanel;
    private Transform m_Transform;
    private bool m_IsInitialize;

    private Vector3 m_ViewPos = Vector3.zero;
    private Vector3 m_ViewLeftTop = Vector3.zero;
    private Vector3 m_ViewRightBottom = Vector3.zero;
    private Vector3 m_ClipRegion = Vector3.zero;
    private Vector3 m_Center = Vector3.zero;
    private Vector3 m_ViewSize = Vector3.zero;

    private Vector3 m_ViewDefaultPos = Vector3.zero;
    private Vector2 m_PanelDefaultOffset = Vector2.zero;

    public UIScrollView ScrollView { get { return m_ScrollView; } }
    public UIWidget BackWidget { get { return m_BackWidget; } }

    private void Awake()
    {
        if (!m_IsInitialize)
        {
            Initialize();
        }

        // m_Transform is assigned after Initialize, so the rectangle computed during Awake treats
        // the position as zero until the next Update runs.
        m_Transform = gameObject.transform;
    }

    private void Initialize()
    {
        if (m_ScrollView != null)
        {
            m_ScrollPanel = m_ScrollView.panel;
            // Only the x and y of the clip region are used afterwards, as the view centre.
            m_ClipRegion = (Vector3)m_ScrollView.panel.baseClipRegion;
            m_Center = new Vector2(m_ClipRegion.x, m_ClipRegion.y);
            m_ViewSize = (Vector3)m_ScrollView.panel.GetViewSize();
            m_ViewDefaultPos = m_ScrollView.transform.localPosition;
            m_PanelDefaultOffset = m_ScrollPanel.clipOffset;

            this.Update();
        }

        m_IsInitialize = true;
    }

    public void Update()
    {
        m_ViewPos = m_Transform != null ? m_Transform.localPosition : Vector3.zero;
        // With centre (0,0), view size (400,300) and position (0,100), the left-top corner is
        // (-200,50) and the right-bottom corner is (200,-250), so moving this object shifts the
        // view window the opposite way.
        m_ViewLeftTop = new Vector2(m_Center.x - m_ViewSize.x * 0.5f, m_Center.y + m_ViewSize.y * 0.5f) - (Vector2)m_ViewPos;
        m_ViewRightBottom = new Vector2(m_Center.x + m_ViewSize.x * 0.5f, m_Center.y - m_ViewSize.y * 0.5f) - (Vector2)m_ViewPos;
    }

    /// <summary>
    /// ScrollView設定.
    /// </summary>
    public bool SetScrollView(UIScrollView view)
    {
        m_ScrollView = view;

        // After the first initialization, passing null leaves the cached clip values in place and
        // only the return value reports failure.
        if (!m_IsInitialize || m_ScrollView != null)
        {
            Initialize();
        }

        return m_ScrollView != null;
    }

    public bool SetScrollView(string name)
    {
        return SetScrollView(GameObjectUtil.FindChildComponentAll<UIScrollView>(this.gameObject, name, true));
    }

    /// <summary>
    /// 背景設定.
    /// </summary>
    public bool SetBackWidget(UIWidget widget)
    {
        m_BackWidget = widget;
        return m_BackWidget != null;
    }

    public bool SetBackWidget(string name)
    {
        return SetBackWidget(GameObjectUtil.FindChildComponentAll<UIWidget>(this.gameObject, name, true));
    }

    /// <summary>
    /// 背景を大きさ変更.
    /// </summary>
    /// <param name="begin">ローカル座標（起点）.</param>
    /// <param name="end">ローカル座標（終点）.</param>
    public bool ResizeBackWidget(Vector2 begin, Vector2 end)
    {
        Vector2 size = end - begin;
        return ResizeBackWidget(size);
    }

    /// <summary>
    /// 背景を大きさ変更.
    /// </summary>
    /// <param name="size">2Dサイズ.</param>
    public bool ResizeBackWidget(Vector2 size)
    {
        if (m_ScrollView == null || m_BackWidget == null) { return false; }

        // Rounding up comes before the absolute value, so a reversed span of (-10.5, 20.2) gives
        // width 10 and height 21.
        m_BackWidget.width = Mathf.Abs(Mathf.CeilToInt(size.x));
        m_BackWidget.height = Mathf.Abs(Mathf.CeilToInt(size.y));

        m_ScrollView.Press(true);
        return true;
    }

    /// <summary>
    /// 座標をリセット.
    /// </summary>
    public void ScrollReset()
    {
        if (m_ScrollView != null)
        {
            // Both the view position and the panel clip offset are restored, and the rectangle is
            // then recomputed from the current position.
            m_ScrollView.transform.localPosition = m_ViewDefaultPos;
        }

        if (m_ScrollPanel != null)
        {
            m_ScrollPanel.clipOffset = m_PanelDefaultOffset;
        }

        this.Update();
    }

    public bool IsVisible(UIWidget widget)
    {
        if (m_ScrollPanel != null)
        {
            return m_ScrollPanel.IsVisible(widget);
        }

        return false;
    }

    public bool IsVisible(Vector3 point, Vector3 size)
    {
        // This test never asks the panel; it only compares against the corners cached by the last
        // Update.
        if (m_ScrollView == null || m_ScrollPanel == null) { return false; }

        if (!m_IsInitialize)
        {
            Initialize();
        }

        Vector2 halfSize = new Vector2(size.x, size.y) * 0.5f;
        Vector2 lt = new Vector2(point.x - halfSize.x, point.y + halfSize.y);
        Vector2 rb = new Vector2(point.x + halfSize.x, point.y - halfSize.y);

        // These are overlap checks, so a box that only touches an edge still counts as visible; a
        // box at (0,0) of size (100,100) spans (-50,50) to (50,-50).
        if (lt.x > m_ViewRightBottom.x) { return false; }
        if (lt.y < m_ViewRightBottom.y) { return false; }
        if (rb.x < m_ViewLeftTop.x) { return false; }
        if (rb.y > m_ViewLeftTop.y) { return false; }

        return true;
    }

    /// <summary>
    /// 背景UIと一致しているかどうか
    /// </summary>
    /// <param name="size"></param>
    /// <returns></returns>
    public bool IsEqualSize(Vector2 size)
    {
        if (m_BackWidget == null) { return false; }

        // Rounding up matches ResizeBackWidget for positive sizes, so 100.2 compares as 101.
        int width = Mathf.CeilToInt(size.x);
        int height = Mathf.CeilToInt(size.y);

        if (m_BackWidget.width != width) { return false; }
        if (m_BackWidget.height != height) { return false; }

        return true;
    }
}

/// <summary>
/// Editor上でボタン表示.
/// </summary>
[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
public sealed class WindowListButtonAttribute : PropertyAttribute
{
    /// <summary>
    /// The values are stored as given, and when no extra arguments are passed Parameters is an
    /// empty array; AllowMultiple lets one field carry several of these attributes.
    /// </summary>
    public WindowListButtonAttribute(string function, string name, params object[] parameters)
    {
        Function = function;
        Name = name;
        Parameters = parameters;
    }

    public string Function { get; private set; }
    public string Name { get; private set; }
    public object[] Parameters { get; private set; }
}
