/*
 * Scales the NGUI root's manual height up when the screen is proportionally narrower than the base
 * size. Awake finds the UIRoot and stores the base width and height in a static vector. Start runs
 * Initialize only while the static flag is unset, which leaves the ratio and cut in static fields,
 * and then applies that ratio. Initialize sets the flag only when a UIRoot was found.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Ui/NGUIExt/UIScreenSizeAdjust")]
public class UIScreenSizeAdjust : MonoBehaviour
{
	private UIRoot m_Root;

	public int m_BaseWidth		= 960;
	public int m_BaseHeight		= 640;

	private float m_ImplWidth	= 960.0f;
	private float m_ImplHeight	= 640.0f;

	private static float m_SclRatio			= 1.0f;
	private static Vector2 m_BaseScrSize	= Vector2.zero;

	private static float m_CutVertical = 0.0f;

	public static float sclRatio
	{
		get{ return m_SclRatio; }
	}

	public static Vector2 baseScreenSize
	{
		get{ return m_BaseScrSize; }
	}

	public static float cutVertical
	{
		get{ return m_CutVertical; }
	}

	public static float cutVerticalHalf
	{
		get{ return m_CutVertical * 0.5f; }
	}

	private static bool m_IsInitialize = false;

	void Awake()
	{
		m_Root = gameObject.GetComponent<UIRoot>();

		m_BaseScrSize.x	= m_BaseWidth;
		m_BaseScrSize.y	= m_BaseHeight;
	}

	// Use this for initialization
	void Start ()
	{
		if(!m_IsInitialize)
		{
			Initialize();
		}
		SetupScreenSize();
	}
	
	// Update is called once per frame
	void Update () {}

	private void Initialize()
	{
		if(m_Root == null)
		{
			return;
		}

		m_ImplWidth		= m_BaseWidth;
		m_ImplHeight	= m_BaseHeight;

		float len = m_ImplWidth / m_ImplHeight;
		// The longer screen side counts as width and the shorter as height, so portrait and
		// landscape give the same ratio.
		int srcWidth	= Screen.width >= Screen.height ? Screen.width : Screen.height;
		int srcHeight	= Screen.width >= Screen.height ? Screen.height : Screen.width;

		float src = (float)srcWidth / (float)srcHeight;

		m_CutVertical = 0.0f;
		// Example: base 960x640 gives 1.5; a 1024x768 screen gives 1.333, so the ratio is 1.125
		// and the cut is 768 - 1024/1.5, about 85.3 pixels. A 1136x640 screen (1.775) is wider
		// than the base and keeps ratio 1.
		if(len > src)
		{
			m_SclRatio = len / src;

			m_CutVertical = (float)srcHeight - ((float)srcWidth / len);
		}

		m_IsInitialize = true;
	}

	private void SetupScreenSize()
	{
		if(m_Root == null)
		{
			return;
		}

		// Example: with ratio 1.125, a manual height of 640 becomes 720.
		m_Root.manualHeight = (int)((float)m_Root.manualHeight * sclRatio);
	}
}
