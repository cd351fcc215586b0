/*
 * Serves as a base for a positioned NGUI element. Awake wires an open/close controller over its
 * own GameObject and picks a child widget for tinting. Positions are kept as base values plus
 * separate 2D and 3D offsets, and a 3D position is projected into NGUI local space before the 2D
 * offset is added. When auto-release is on, finishing Close sets the release flag, which
 * appUIRootContainer polls each frame to deactivate the element and return it to its pool.
 */
using UnityEngine;

//!@brief 演出用3DUIステート信号イベントクラス
//       非追従演出用ではなくて座標を持つ汎用UI用
[AddComponentMenu("Scripts/Ui/appUI3D")]
public class appUI3D : sysMonoBehaviour
{
	//-------------------------------------------
	// メンバ変数
	//-------------------------------------------
	private Transform m_Trans;
	private appAutoReleaseUI m_AutoRelease;
	private UIWidget m_ChangeColorWidget;
	private appUiOpenCloseController m_OpenCloseCtrl;

	private Vector3 m_Pos3D = Vector3.zero;
	private Vector3 m_Pos2D = Vector3.zero;
	private Vector3 m_Offset3D = Vector3.zero;
	private Vector3 m_Offset2D = Vector3.zero;
	private Transform m_DefaultParent;

	protected Transform trans
	{
		get { return m_Trans; }
	}

	protected UIWidget ChangeColorWidget
	{
		get { return m_ChangeColorWidget; }
		set
		{
			if (m_ChangeColorWidget != null)
			{
				// Carries the previous widget's tint over to the new one, so swapping the target
				// keeps the color.
				value.color = m_ChangeColorWidget.color;
			}
			m_ChangeColorWidget = value;
		}
	}

	public appUiOpenCloseController OpenCloseCtrl { get { return m_OpenCloseCtrl; } }

	//------------------------------------------
	// 初期化
	//------------------------------------------
	protected virtual void Awake()
	{
		m_Trans = this.transform;
		// Remembered so Attach2D can put the element back under this original parent.
		m_DefaultParent = trans.parent;

		m_OpenCloseCtrl = new appUiOpenCloseController();
		m_OpenCloseCtrl.Initialize(this.gameObject);

		this.ChangeColorWidget = this.GetComponentInChildren<UIWidget>();

		this.OnClosed();
	}

	public override void Initialize()
	{
		base.Initialize();
		// Pooled elements are re-initialized on every hand-out, so auto-release is off again until
		// SetAutoRelease is called.
		m_AutoRelease = null;
	}

	public override void Release()
	{
		base.Release();
	}

	public virtual void Open()
	{
		m_OpenCloseCtrl.Open();
	}

	public virtual void Close()
	{
		// The callback is set before Close starts, as Close finishes at once when there is no close
		// tween.
		m_OpenCloseCtrl.ClosedEvent = OnClosed;
		m_OpenCloseCtrl.Close();
	}

	protected virtual void OnClosed()
	{
		if (m_AutoRelease != null)
		{
			m_AutoRelease.SetReleaseFlag();
		}
	}

	public virtual bool isRelease
	{
		get
		{
			if (m_AutoRelease != null)
			{
				return m_AutoRelease.IsReleaseOk;
			}

			return false;
		}
	}

	//------------------------------------------
	// 2D化
	//------------------------------------------
	public void Attach2D()
	{
		NGUIUtil.ChangeParentNGUI(trans, m_DefaultParent);
	}

	public void SetPos2D(Vector3 pos)
	{
		m_Pos2D = pos;
		m_Trans.localPosition = pos + m_Offset2D;
	}

	public Vector3 GetPos2D()
	{
		return m_Pos2D;
	}

	public void SetScrPos(Vector2 scrPos)
	{
		NGUIUtil.SetScrPosToNGUI(m_Trans, scrPos);
		// The converted local position becomes the 2D base and the 2D offset is added on top: a
		// screen point mapping to (100,50,0) with offset (0,10,0) ends at (100,60,0).
		SetPos2D(m_Trans.localPosition);
	}
	
	public void SetPos3D(Vector3 pos)
	{
		m_Pos3D = pos;
		NGUIUtil.Set3DPosToNGUI(m_Trans, pos + m_Offset3D);
		// The projected position is stored as the 2D base, so both offsets apply: the 3D one
		// before projection and the 2D one after it.
		SetPos2D(m_Trans.localPosition);
	}

	public Vector3 GetPos3D()
	{
		return m_Pos3D;
	}

	public void SetOffset2D(Vector3 offset)
	{
		m_Offset2D = offset;
		SetPos2D(m_Pos2D);
	}

	public Vector3 GetOffset2D()
	{
		return m_Offset2D;
	}

	public void SetOffset3D(Vector3 offset)
	{
		m_Offset3D = offset;
		SetPos3D(m_Pos3D);
	}

	public Vector3 GetOffset3D()
	{
		return m_Offset3D;
	}

	public void SetScale(float scale)
	{
		// Keeps the current z scale; only x and y change.
		SetScale(new Vector3(scale, scale, m_Trans.localScale.z));
	}

	public void SetScale(float x, float y)
	{
		SetScale(new Vector3(x, y, m_Trans.localScale.z));
	}

	public void SetScale(Vector3 scale)
	{
		m_Trans.localScale = scale;
	}

	public virtual void SetColor(Color color)
	{
		if (this.m_ChangeColorWidget != null)
		{
			this.m_ChangeColorWidget.color = color;
		}
	}

	//------------------------------------------
	// 死刑フラグ
	//------------------------------------------
	public void SetAutoRelease()
	{
		if (m_AutoRelease == null)
		{
			m_AutoRelease = new appAutoReleaseUI();
		}
	}

	public void ImmediateRelease()
	{
		if (m_AutoRelease == null)
		{
			SetAutoRelease();
		}

		// Sets the flag without running a close tween, so the next container update deactivates
		// and pools the element.
		m_AutoRelease.SetReleaseFlag();
	}
}
