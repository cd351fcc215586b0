/*
 * Shows a player number badge in the 3D UI layer that follows an appObjectElement. Awake moves the
 * badge under the 3D anchor, parks it far below until the first Update, and finds the Number
 * sprite and the Balloon. Each Update places the badge above the element, keeps it inside the
 * follow camera's view and turns the balloon toward the side the badge was pushed from.
 * SetCharaElement must run before Update, because Update reads the element without checking it.
 */
using UnityEngine;


public class appUIPlayerCount : appUI3D
{
    private UISprite m_Count;

    private Transform m_BalloonTrans;
    private appObjectElement m_Element;

    // 開放フラグ
    private bool m_IsRelease = false;

    /// <summary>
    /// World units above the element; this value replaces the layer offset's Y instead of being
    /// added to it.
    /// </summary>
    private readonly float HEIGHT_OFFSET = 2;
    /// <summary>
    /// Badge size in base screen pixels, which ClampPos uses to keep the whole sprite on screen.
    /// </summary>
    private readonly Vector2 SPRITE_SIZE = new Vector2(100, 100);

    override public bool isRelease
    {
        get { return m_IsRelease; }
    }

    /// <summary>
    /// 再初期化
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        NGUIUtil.ChangeParentNGUI(trans, appUIRootContainer.Anchor3D);
        // Parked far off-screen until Update positions it.
        SetPos3D(Vector3.down * 10000);

        // NGUIParameterNameを取得
        {
            m_Count = GameObjectUtil.FindChildComponentAll<UISprite>(gameObject, "Number", true);

            var go = GameObjectUtil.FindChildAll(gameObject, "Balloon", true);
            if (go != null)
            {
                m_BalloonTrans = go.transform;
            }
        }
    }

    private void Update()
    {
        Vector3 pos = m_Element.GetPos();
        Vector3 offset = m_Element.GetObjectLayerOffset();
        offset.y = HEIGHT_OFFSET;
        pos += offset;

        Vector3 oldPos = pos;
        pos = ClampPos(pos);

        SetPos3D(pos);

        if (m_BalloonTrans != null)
        {
            Quaternion quaternion = m_BalloonTrans.localRotation;
            Quaternion target = Quaternion.identity;
            // Non-zero only when ClampPos moved the badge; LookRotation aligns the balloon's up
            // axis with that correction, and the Lerp eases halfway per frame, back toward
            // identity once the badge is inside the view again.
            var diff = pos - oldPos;
            if (diff != Vector3.zero)
            {
                target = Quaternion.LookRotation(Vector3.forward, diff);
            }
            m_BalloonTrans.localRotation = Quaternion.Lerp(quaternion, target, 0.5f);
        }
    }


    public void SetCharaElement(appObjectElement element, int index)
    {
        m_Element = element;

        if (m_Count != null)
        {
            // Index 0 gives the sprite name Result_1P.
            m_Count.spriteName = "Result_" + (index + 1).ToString() + "P";
        }

    }
    #region 汎用
    
    public static appUIPlayerCount CreateNew()
    {
        // Returns null when the container cannot create the object for this key or the object
        // lacks this component.
        GameObject go = appUIRootContainer.instance.CreateNew(key);
        if (null == go)
        {
            return null;
        }

        var ret = go.GetComponent<appUIPlayerCount>();
        if (null == ret)
        {
            return null;
        }

        return ret;
    }


    /// <summary>
    /// UIPlayerCountページキー
    /// </summary>
    public static string key
    {
        get { return "UIPlayerCount"; }
    }

    public static string loadPath
    {
        get { return "Prefabs/UI/GamePlay/" + key; }
    }


    #region 開放フラグ
    public override void Release()
    {
        base.Release();

        // Read through isRelease.
        m_IsRelease = true;
    }
    #endregion 開放フラグ

    #endregion 汎用

    #region Private

    private Vector3 ClampPos(Vector3 pos)
    {
        // Without a follow camera, the position is returned unclamped.
        var cam = appCameraOperator.instance.GetCameraInStack<appGameCameraFollow>();
        if (cam == null)
        {
            return pos;
        }

        Vector3 leftBottom = cam.GetLeftBottomWorldPoint(pos.z);
        Vector3 rightTop = cam.GetRightTopWorldPoint(pos.z);
        float worldWidth = rightTop.x - leftBottom.x;
        float worldHeight = rightTop.y - leftBottom.y;

        Vector2 baseSize = UIScreenSizeAdjust.baseScreenSize;
        // World units per base-screen pixel: with a view 20 units wide and a base width of 1280,
        // 100 pixels become 1.5625 units, so each side is inset by about 0.78.
        float perWidth = worldWidth / baseSize.x;
        float perHeight = worldHeight / baseSize.y;
        float spriteWidth = SPRITE_SIZE.x * perWidth;
        float spriteHeight = SPRITE_SIZE.y * perHeight;

        leftBottom.x += spriteWidth * 0.5f;
        leftBottom.y += spriteHeight * 0.5f;
        rightTop.x -= spriteWidth * 0.5f;
        rightTop.y -= spriteHeight * 0.5f;

        pos.x = Mathf.Clamp(pos.x, leftBottom.x, rightTop.x);
        pos.y = Mathf.Clamp(pos.y, leftBottom.y, rightTop.y);

        return pos;
    }
    #endregion Private
}
