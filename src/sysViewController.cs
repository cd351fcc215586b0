/*
 * Keeps a list of layers whose last entry not marked removing is the top. Push and ClosePush
 * disable the previous top's views, then add, attach, initialize and start the new ones in a fresh
 * layer. CloseLayer marks a layer removing and asks its views to close. If that layer was on top,
 * the one below is flagged to be reactivated on the next Update. Update runs state machines for
 * the top layer, removing layers and closing views, and gives every other view UpdateBackground.
 * It then drops removing layers once all their views are idle, calling Release on each view.
 */
using System.Collections.Generic;

/// <summary>
/// ビューのレイヤーを積んで管理する。一番上のレイヤーのビューだけがステートマシンを動かし、
/// 下のレイヤーは UpdateBackground を受ける。外すレイヤーは閉じ終わるまで動かしてから解放する。
/// </summary>
public class sysViewController {
	//------------------------------------------------------------------------------------------------------------
	private List<sysViewLayer> m_Layers = new List<sysViewLayer>();

	// タッチイベントの停止
	public bool eventPause = false;

	//============================================================================================================
	public sysViewController() {
	}

	public void Initialize() {
	}

	/// <summary>
	/// 全てのレイヤーを解放
	/// </summary>
	public void Release() {
		// The list is copied and cleared first, then the layers are released from the top down. No
		// close states are run.
		sysViewLayer[] layers = m_Layers.ToArray();
		m_Layers.Clear();
		for ( int i = layers.Length - 1; i >= 0; --i ) {
			ReleaseLayer( layers[i] );
		}
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// ビューを新しいレイヤーとして積む
	/// </summary>
	public void Push( string id, sysViewBase view ) {
		Push( id, new sysViewBase[] { view } );
	}

	/// <summary>
	/// 複数のビューを一つのレイヤーとして積む
	/// </summary>
	public void Push( string id, sysViewBase[] views ) {
		PushLayer( id, views, false );
	}

	/// <summary>
	/// 今のレイヤーの一番上のビューを閉じてから積む(画面の切り替え)
	/// </summary>
	public void ClosePush( string id, sysViewBase view ) {
		ClosePush( id, new sysViewBase[] { view } );
	}

	public void ClosePush( string id, sysViewBase[] views ) {
		// Checked before anything is closed, so pushing a view that is already on top leaves the
		// current view open.
		if ( IsStanding( views ) ) {
			return;
		}
		sysViewLayer top = GetCurrentLayer();
		if ( top != null ) {
			// Only the last view of the top layer is closed, with byCover true. Its layer is not
			// marked removing, so it reopens when the new layer is closed.
			sysViewBase last = top.GetLastView();
			if ( last != null ) {
				last.RequestClose( true );
			}
		}
		PushLayer( id, views, true );
	}

	// A view whose id stands in the top layer (a closing one until it is released) is not pushed
	// again, nor is anything closed for it; one under another layer may be pushed anew (a reload)
	private bool IsStanding( sysViewBase[] views ) {
		sysViewLayer last = m_Layers.Count > 0 ? m_Layers[m_Layers.Count - 1] : null;
		for ( int i = 0; last != null && views != null && i < views.Length; ++i ) {
			if ( views[i] != null && last.GetView( views[i].GetId() ) != null ) {
				return true;
			}
		}
		return false;
	}

	private void PushLayer( string id, sysViewBase[] views, bool main ) {
		// Checked here too because Push reaches this method directly.
		if ( IsStanding( views ) ) {
			return;
		}
		sysViewLayer prev = GetCurrentLayer();
		if ( prev != null ) {
			// Cancels a reactivation left by an earlier close, since this layer is about to be
			// covered again.
			prev.pendingActivate = false;
			for ( int i = 0; i < prev.views.Count; ++i ) {
				prev.views[i].OnActiveDisable();
				prev.views[i].OnInputDisable();
			}
		}

		sysViewLayer layer = new sysViewLayer( id, this );
		// The first layer is always treated as main, even when it was pushed with Push.
		layer.main = main || prev == null;
		m_Layers.Add( layer );
		if ( views != null ) {
			// Null entries are skipped. All views are attached before any Initialize or Start
			// runs, so each one already sees its layer and the others.
			for ( int i = 0; i < views.Length; ++i ) {
				if ( views[i] == null ) {
					continue;
				}
				layer.Add( views[i] );
				views[i].Attach( this, layer );
			}
			for ( int i = 0; i < layer.views.Count; ++i ) {
				layer.views[i].Initialize( this );
				layer.views[i].Start();
			}
		}
	}

	/// <summary>
	/// 一番上のレイヤーを閉じて外す
	/// </summary>
	public void Pop() {
		sysViewLayer top = GetCurrentLayer();
		if ( top != null ) {
			CloseLayer( top );
		}
	}

	/// <summary>
	/// 指定のレイヤーが一番上になるまで外す(レイヤーが無ければ何もせず false)
	/// </summary>
	public bool Rollback( string id ) {
		// Only non-removing layers are searched. Returns true and closes nothing if the target is
		// already on top.
		sysViewLayer target = GetLayer( id );
		if ( target == null ) {
			return false;
		}
		// Closes from the top down. With A, B, C and target A, C is closed and B flagged, then B
		// is closed and the flag moves to A.
		for ( int i = m_Layers.Count - 1; i >= 0; --i ) {
			sysViewLayer layer = m_Layers[i];
			if ( layer == target ) {
				break;
			}
			if ( !layer.removing ) {
				CloseLayer( layer );
			}
		}
		return true;
	}

	/// <summary>
	/// 指定のレイヤーを閉じて外す
	/// </summary>
	public void CloseLayer( sysViewLayer layer ) {
		if ( layer == null || layer.removing ) {
			return;
		}
		// Taken before setting removing, because GetCurrentLayer skips removing layers. Closing a
		// layer below the top reactivates nothing.
		bool wasTop = ( GetCurrentLayer() == layer );
		layer.removing = true;
		for ( int i = 0; i < layer.views.Count; ++i ) {
			// false means these views are never reopened by Reopen.
			layer.views[i].RequestClose( false );
		}
		if ( wasTop ) {
			sysViewLayer top = GetCurrentLayer();
			if ( top != null ) {
				top.pendingActivate = true;
			}
		}
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 一番上のレイヤー(外す途中のものは除く)
	/// </summary>
	public sysViewLayer GetCurrentLayer() {
		// Layers that are closing but not yet released are skipped, so the layer below becomes
		// current as soon as a close starts.
		for ( int i = m_Layers.Count - 1; i >= 0; --i ) {
			if ( !m_Layers[i].removing ) {
				return m_Layers[i];
			}
		}
		return null;
	}

	public sysViewLayer GetLayerTop() {
		return GetCurrentLayer();
	}

	public sysViewLayer GetLayer( string id ) {
		// Searching from the top means the upper layer wins when two layers share an id.
		for ( int i = m_Layers.Count - 1; i >= 0; --i ) {
			if ( !m_Layers[i].removing && m_Layers[i].GetId() == id ) {
				return m_Layers[i];
			}
		}
		return null;
	}

	/// <summary>
	/// 全レイヤーから ID でビューを探す(上から)
	/// </summary>
	public sysViewBase GetView( string id ) {
		for ( int i = m_Layers.Count - 1; i >= 0; --i ) {
			if ( m_Layers[i].removing ) {
				continue;
			}
			sysViewBase view = m_Layers[i].GetView( id );
			if ( view != null ) {
				return view;
			}
		}
		return null;
	}

	/// <summary>
	/// 全レイヤーから型でビューを探す(上から)
	/// </summary>
	public T GetView<T>() where T : class {
		for ( int i = m_Layers.Count - 1; i >= 0; --i ) {
			if ( m_Layers[i].removing ) {
				continue;
			}
			T view = m_Layers[i].GetView<T>();
			if ( view != null ) {
				return view;
			}
		}
		return null;
	}

	/// <summary>
	/// 一番上のレイヤーの最後のビュー
	/// </summary>
	public sysViewBase GetCurrentView() {
		sysViewLayer top = GetCurrentLayer();
		return ( top != null ) ? top.GetLastView() : null;
	}

	/// <summary>
	/// 一番上のレイヤーから型でビューを探す
	/// </summary>
	public T GetCurrentView<T>() where T : class {
		sysViewLayer top = GetCurrentLayer();
		return ( top != null ) ? top.GetView<T>() : null;
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// タッチイベントの処理(イベント停止中は何もしない)
	/// </summary>
	public void UpdateEvent() {
		if ( eventPause ) {
			return;
		}
		// Iterates over copies, so a handler that pushes or closes layers does not disturb this
		// pass. Each view still drops its events unless its layer takes input.
		sysViewLayer[] layers = m_Layers.ToArray();
		for ( int i = 0; i < layers.Length; ++i ) {
			if ( layers[i].removing ) {
				continue;
			}
			sysViewBase[] views = layers[i].views.ToArray();
			for ( int j = 0; j < views.Length; ++j ) {
				views[j].UpdateEvent();
			}
		}
	}

	/// <summary>
	/// ビューの更新。一番上のレイヤーと閉じる途中のビューはステートマシンを動かし、それ以外は UpdateBackground
	/// </summary>
	public void Update() {
		sysViewLayer top = GetCurrentLayer();
		// Reactivation happens before any update, so reopened views start their open state in this
		// same frame.
		if ( top != null && top.pendingActivate ) {
			top.pendingActivate = false;
			for ( int i = 0; i < top.views.Count; ++i ) {
				top.views[i].Reopen();
				top.views[i].OnActiveEnable();
				top.views[i].OnInputEnable();
			}
		}

		sysViewLayer[] layers = m_Layers.ToArray();
		for ( int i = 0; i < layers.Length; ++i ) {
			sysViewLayer layer = layers[i];
			sysViewBase[] views = layer.views.ToArray();
			for ( int j = 0; j < views.Length; ++j ) {
				// Views closed by ClosePush sit below the top but still have isClosing set, so
				// they run their close states to idle.
				if ( layer == top || layer.removing || views[j].isClosing ) {
					views[j].Update();
				} else {
					views[j].UpdateBackground();
				}
				views[j].UpdateClosing();
			}
		}

		// 閉じ終わったレイヤーを解放
		for ( int i = 0; i < layers.Length; ++i ) {
			sysViewLayer layer = layers[i];
			// Skips layers that are not closing, and any that are no longer in the list.
			if ( !layer.removing || !m_Layers.Contains( layer ) ) {
				continue;
			}
			// A removing layer with no views counts as closed and is released on the first pass.
			bool closed = true;
			for ( int j = 0; j < layer.views.Count; ++j ) {
				if ( !layer.views[j].isIdle ) {
					closed = false;
					break;
				}
			}
			if ( closed ) {
				// The layer is removed from the list before its views are released.
				m_Layers.Remove( layer );
				ReleaseLayer( layer );
			}
		}
	}

	private void ReleaseLayer( sysViewLayer layer ) {
		for ( int i = 0; i < layer.views.Count; ++i ) {
			layer.views[i].Release();
		}
	}
}
//============================================================================================================
//end.
