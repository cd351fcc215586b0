/*
 * Groups the views pushed together and carries the flags the controller uses for the layer's
 * lifecycle: removing, pendingActivate and main. Views are looked up by id or by type in the order
 * they were added. isOpened and isInput combine the states of all views.
 */
using System.Collections.Generic;

/// <summary>
/// ビューのレイヤー(一緒に積まれたビューの集まり)
/// </summary>
public class sysViewLayer {
	//------------------------------------------------------------------------------------------------------------
	private string				m_Id;
	/// <summary>
	/// Used by isInput to check eventPause and whether this layer is on top.
	/// </summary>
	private sysViewController	m_Controller;
	private List<sysViewBase>	m_Views = new List<sysViewBase>();

	// 外す途中(閉じ終わったら解放される)
	internal bool removing = false;
	// 上のレイヤーが外れて一番上に戻った(次の更新で開き直す)
	internal bool pendingActivate = false;
	// 画面の切り替え(ClosePush)で積まれた、または一番下のレイヤー
	internal bool main = false;

	//============================================================================================================
	public sysViewLayer( string id, sysViewController controller ) {
		m_Id = id;
		m_Controller = controller;
	}

	public string GetId() {
		return m_Id;
	}

	/// <summary>
	/// レイヤーのビュー
	/// </summary>
	public List<sysViewBase> views {
		get { return m_Views; }
	}

	/// <summary>
	/// 全てのビューが開き終わっているか
	/// </summary>
	public bool isOpened {
		get {
			// A removing layer never counts as opened; a layer with no views does.
			if ( removing ) {
				return false;
			}
			for ( int i = 0; i < m_Views.Count; ++i ) {
				if ( !m_Views[i].isOpened ) {
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// 入力を受け付けるか(一番上のレイヤーで、イベント停止中でなく、どのビューも読み込みや開閉の途中でない)
	/// </summary>
	public bool isInput {
		get {
			// A layer with no views takes input whenever it is on top and events are not paused.
			if ( removing || m_Controller == null || m_Controller.eventPause ) {
				return false;
			}
			if ( m_Controller.GetCurrentLayer() != this ) {
				return false;
			}
			for ( int i = 0; i < m_Views.Count; ++i ) {
				if ( !m_Views[i].isStable ) {
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// 画面の切り替えで積まれたレイヤーか(ダイアログなどの上乗せでない)
	/// </summary>
	public bool isMain {
		get { return main; }
	}

	//------------------------------------------------------------------------------------------------------------
	internal void Add( sysViewBase view ) {
		m_Views.Add( view );
	}

	public sysViewBase GetView( string id ) {
		for ( int i = 0; i < m_Views.Count; ++i ) {
			// Returns the first view with a matching id, in the order the views were added.
			if ( m_Views[i].GetId() == id ) {
				return m_Views[i];
			}
		}
		return null;
	}

	public T GetView<T>() where T : class {
		for ( int i = 0; i < m_Views.Count; ++i ) {
			// Uses an as cast, so T can be a base class or an interface of the view.
			T view = m_Views[i] as T;
			if ( view != null ) {
				return view;
			}
		}
		return null;
	}

	/// <summary>
	/// 最後に積まれたビュー
	/// </summary>
	public sysViewBase GetLastView() {
		return ( m_Views.Count > 0 ) ? m_Views[m_Views.Count - 1] : null;
	}
}
//============================================================================================================
//end.
