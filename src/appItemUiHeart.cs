/*
 * Drives a heart-shaped item icon that shows a countdown number while it is active. SetAttachObj
 * instantiates the prefab and looks up its parts: the main sprite with its tweens, a scale node
 * and a "Count" digit sprite. SetupItemType applies the effect data for the target item: sprite
 * name, blinking, scale and change time. The inherited state machine then runs In → Main → Delete.
 * In plays the open tween and waits for it to finish. Main plays the opened tween and redraws the
 * number every frame. Delete hides the number again.
 */
using UnityEngine;

/// <summary>
/// 見た目のみのUIオブジェクト
/// </summary>
[AddComponentMenu("Scripts/Item/appItemUi")]
public class appItemUiHeart : appItemUi
{
	// UI
	UISprite				m_CountSprite          = null;		// ライフ消滅までのカウント

	// 再生中の演出リスト.
	private NGUITweenList.Group		m_PlayingTween;
	private NGUITweenList			m_TweenList = new NGUITweenList();

	// 拡縮用UIパーツ
	private Transform		m_ScaleObjectTrans		= null;

	// 数値のスプライト名
	private string	m_CountName = string.Empty;

	/// <summary>
	/// Awake.
	/// </summary>
	protected override void Awake()
	{
		// 親クラスの通知.
		base.Awake();
	}

	//==============================================
	/*!
	 * @brief	prefabオブジェクトをアタッチ.
	 *
	 * 見た目だけのオブジェクトをアタッチする.
	 * 派生クラスで必要に応じてフック.
	 *
	 * @param	prefab		アタッチする見た目オブジェクトのprefab.
	 */
	protected override void SetAttachObj(GameObject prefab)
	{
		if( prefab == null )
		{
			appDebugMenu.LogWarning( "Item ui Attach >> prefab がnullです" );
			return;
		}
		
		// The copy is renamed "root" and parented under this item's transform. Every later child
		// lookup in this method searches from this root, so "ItemIcon", "tapSprite", "Sprite",
		// "SclObj" and "Count" must all live inside the prefab.
		m_RootObj = (GameObject)GameObject.Instantiate( prefab );
		m_RootObj.name = "root";

		Vector3 pos = m_RootObj.transform.position;
		m_RootObj.transform.parent = trans;
		m_RootObj.transform.position = pos;
		m_RootObj.transform.localPosition = pos;

		// The parameter is reused to hold the "ItemIcon" child. If that child is missing, the
		// container, main sprite, scale node and count sprite all stay unset, and every later use
		// of them is skipped by its null check.
		prefab = GameObjectUtil.FindChildAll( m_RootObj, "ItemIcon" );

		//tap用(オブジェクト外)
		m_TapSprite = GameObjectUtil.FindChildComponentAll<UISprite> ( m_RootObj, "tapSprite" );

		if( prefab != null )
		{
			m_ObjectContainer = new appItem.ObjectContainer();
			m_ObjectContainer.SetAttachObj( prefab, trans, false, true );
			if( m_ObjectContainer.m_MainObject != null )
			{
				// The main sprite's GameObject is where the tween list looks for the open and
				// opened groups that StateIn_Begin and StateMain_Begin play.
				m_MainSprite = GameObjectUtil.FindChildComponentAll<UISprite> (m_ObjectContainer.m_MainObject, "Sprite", true );
				if( m_MainSprite != null )
				{
					// トゥイーンのセットアップ.
					m_TweenList.Initialize( m_MainSprite.gameObject, true );
				}
				GameObject sclObj = GameObjectUtil.FindChildAll( m_ObjectContainer.m_MainObject, "SclObj" );
				if( sclObj != null )
				{
					m_ScaleObjectTrans = sclObj.transform;
				}

				// 数値
				m_CountSprite = GameObjectUtil.FindChildComponentAll<UISprite>( m_ObjectContainer.m_MainObject, "Count", true );
				if( m_CountSprite != null )
				{
					// The original sprite name is kept minus its last character and used as a
					// prefix. For example "num3" becomes "num", and StateMain_Main appends the
					// live count to it. An empty name is left empty.
					m_CountName = m_CountSprite.spriteName;

					if( 0 < m_CountName.Length )
					{
						// 数字部分をカットした名前を残しておく
						m_CountName = m_CountName.Substring( 0, (m_CountName.Length - 1) );
					}

					// The number stays hidden during the entry animation. StateMain_Begin turns it
					// on and StateDelete_Begin turns it off.
					m_CountSprite.enabled = false;
				}
			}
		}
	}

	// ------------------------------------------------
	// Desc : 初期化
	// ------------------------------------------------
	public override void Initialize()
	{
		// 何もしない
	}

	//==============================================
	/*!
	 * @brief	初期化.
	 *
	 * オブジェクトとアイテムタイプを指定して初期化する.
	 * prefab はnullでも構わない. その場合はオーバーライドしたファンクションなどで
	 * オブジェクトを作成する必要がある.
	 *
	 * @param	prefab			表示するオブジェクトのprefab.
	 * @param	itemType		アイテムタイプ.
	 * @param	pos				出現位置.
	 * @param	dstOffset		目的地のオフセット.
	 */
	public override void Initialize( GameObject prefab, string itemType, Vector3 pos, Vector3 dstOffset )
	{
		// 親クラスの通知.
		base.Initialize( prefab, itemType, pos, dstOffset );
	}

	// ------------------------------------------------
	// Desc : 終了
	// ------------------------------------------------
	public override void Release()
	{
		// The tween reference and the list are released before base.Release, so no group from this
		// item is kept after it ends.
		m_PlayingTween = null;
		m_TweenList.Release();
		
		// カウント用スプライト情報の破棄.
		m_CountSprite	= null;
		
		// 親クラスの通知.
		base.Release();
	}

	// アイテムタイプを設定
	protected override void SetupItemType( appItemParam.QuestData.EffectInfo effectInfo )
	{
		// With no effect info, or no change target, the item asks to end at once, and
		// m_ChangeCount is not incremented.
		if( effectInfo == null ){
			// 設定がないので終了
			RequestEnd();
			return;
		}
		
		string dst = effectInfo.changeDst;
		if( string.IsNullOrEmpty(dst) ){
			// 変更先がないので終了
			RequestEnd();
			return;
		}

		m_IsEnableChange = true;
		
		appItemParam.QuestEffectData sheetData = appItemParam.GetQuestEffectData( dst );
		if( null != sheetData )
		{
			// スプライト表示をするオブジェクト
			m_HitOffset = sheetData.GetOffset();

			string itemName = sheetData.GetEffectName();

			// 点滅要素
			m_BlinkOn = effectInfo.isBlink;
			if( m_BlinkOn ){
				m_BlinkElapse = 0.0f;
			}else if( itemName.Contains( "flash" ) ){
				m_BlinkOn = true;
				m_BlinkElapse = 0.0f;

				// 後ろの "_flash" を省く
				itemName = itemName.Replace("_flash", string.Empty);
			}
			
			if( m_MainSprite != null )
			{
				m_MainSprite.spriteName = itemName;
				// 表示しているので、コマンド更新が必要
				m_MainSprite.MarkAsChanged ();
			}

			// スケール
			CalcScale( sheetData );
			
			// 変身で使う時間
			m_ChangeTime = effectInfo.changeTime;
		}

		// The count rises for every call that passes the two early exits, even when
		// GetQuestEffectData finds nothing for dst.
		++m_ChangeCount;
	}

	// スケール用
	protected override void UpdateScaleTrans()
	{
		if( null != m_ScaleObjectTrans ){

			Vector3 scale = m_ScaleObjectTrans.localScale;
			// Only x and y take m_Scale. z keeps its current value.
			scale.x = m_Scale;
			scale.y = m_Scale;
		
			m_ScaleObjectTrans.localScale = scale;
		}
	}

	/// <summary>
	/// 入場処理.
	/// </summary>
	protected override void StateIn_Begin( sysStateMachine state )
	{
		m_PlayingTween = m_TweenList.GetGroup( appUiOpenCloseController.OPEN_TWEEN_GROUP_ID );
		if( m_PlayingTween != null )
		{
			// トゥイーン、アニメの再生.
			m_PlayingTween.Play( true );
		}
	}

	protected override void StateIn_Main( sysStateMachine state )
	{
		// The item stays in the entry state until the open group stops playing. If no group was
		// found, it moves on the very first frame.
		if( m_PlayingTween != null && m_PlayingTween.IsEnable() == true ){
			// アニメがまだ再生中.
			return;
		}

		// 一応クリア.
		m_PlayingTween = null;

		// メインへ.
		m_State.RequestState( "main" );
	}

	protected override void StateIn_End( sysStateMachine state )
	{
	
	}

	protected override void StateMain_Begin( sysStateMachine state )
	{
		// 親クラスの通知.
		base.StateMain_Begin( state );

		m_PlayingTween = m_TweenList.GetGroup( appUiOpenCloseController.OPENED_TWEEN_GROUP_ID );
		if( m_PlayingTween != null )
		{
			// トゥイーン、アニメの再生.
			m_PlayingTween.Play( true );
		}

		// 数値表示OK
		if( null != m_CountSprite ){
			m_CountSprite.enabled = true;
		}
	}

	protected override void StateMain_Main( sysStateMachine state )
	{
		// 親クラスの通知.
		base.StateMain_Main( state );

		if( null != m_CountSprite ){

			// 表示
			int count = Mathf.CeilToInt( m_ChangeTime - m_Elapse );
			if( count < 0 ){
				count = 0;
			}
			m_CountSprite.spriteName = m_CountName + count;

			// スプライトを NGUI で表示しても、ビルボードに対応するため、テクセルの調整が必要
			NGUIUtil.Snap( m_CountSprite );
		}
	}

	protected override void StateDelete_Begin( sysStateMachine state )
	{
		// 親クラスの通知.
		base.StateDelete_Begin( state );

		if( null != m_CountSprite ){
			m_CountSprite.enabled = false;
		}
	}
}
