/*
 * Shows two stacks of timed battle log entries, one under the top-left anchor for allies and one
 * under the top-right anchor for the boss, each built by cloning a hidden template that the
 * constructor finds. Each create method pushes the existing entries one grid cell down, halves
 * their display time and closes the older ones, then opens the new entry and returns its GUID,
 * which the delete methods take. Entries are not destroyed: an Item that has finished its close
 * tweens deactivates itself and is later reinitialized for a new message. Update must be called
 * each frame; it drives the Items' sliding, their timers and their release.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 経過ログ表示用クラス
///  - 味方側表示
///  - ボス側表示
/// </summary>
public class appUIPlayLog
{
    /// <summary>
    /// 味方用のアニメーション
    /// </summary>
    private const int TWEEN_PLAYLOG_ALLY_OPEN = 200;
    /// <summary>
    /// Item.InitializeObject sorts a clone's tweeners into its open and close lists by these
    /// tweenGroup values, accepting the ally and boss numbers alike, so Item never plays tweeners
    /// in any other group.
    /// </summary>
    private const int TWEEN_PLAYLOG_ALLY_CLOSE = 201;

    /// <summary>
    /// ボス用のアニメーション
    /// </summary>
    private const int TWEEN_PLAYLOG_BOSS_OPEN = 210;
    private const int TWEEN_PLAYLOG_BOSS_CLOSE = 211;

    /// <summary>
    /// 各データ
    /// </summary>
    private UIGrid m_PlayLogRootGridAlly = null;
    /// <summary>
    /// Hidden template for ally entries; each clone is placed under its parent with its local
    /// position and scale.
    /// </summary>
    private GameObject m_PlayLogItemOriginAlly = null;
    /// <summary>
    /// Holds every ally Item created so far; none is ever dropped, and released ones wait here
    /// until CreatePlayLogAlly reinitializes them.
    /// </summary>
    private List< Item > m_PlayLogItemAllyList = new List< Item >();

    /// <summary>
    /// Boss-side counterparts of the three ally fields, filled from the top-right anchor.
    /// </summary>
    private UIGrid m_PlayLogRootGridBoss = null;
    private GameObject m_PlayLogItemOriginBoss = null;
    private List< Item > m_PlayLogItemBossList = new List< Item >();



    /// <summary>
    /// コンストラクタ
    /// </summary>
    public appUIPlayLog( GameObject rootObject )
    {
        // クリア
        m_PlayLogItemAllyList.Clear();
        m_PlayLogItemBossList.Clear();

        // A null root, or a missing anchor, grid or template, leaves the matching fields null, and
        // the create method for that side then returns Guid.Empty.
        if ( rootObject != null ) {

            // 左上アンカー
            GameObject anchorTopLeft = GameObjectUtil.FindChildAll( rootObject, "Anchor_TopLeft", true );
            if ( anchorTopLeft != null ) {

                // 子要素を作成するグリッドオブジェクトを取得
                GameObject logItemRoot = GameObjectUtil.FindChildAll( anchorTopLeft, "LogItemRoot", true );
                if ( logItemRoot != null ) {
                    m_PlayLogRootGridAlly = logItemRoot.GetComponent< UIGrid >();
                }

                // 元となるオブジェクト
                m_PlayLogItemOriginAlly = GameObjectUtil.FindChildAll( anchorTopLeft, "LogItem", true );
                // The template is hidden so that it never shows itself; each clone is activated
                // right after Instantiate.
                if ( m_PlayLogItemOriginAlly != null ) {
                    m_PlayLogItemOriginAlly.SetActive( false );
                }
            }

            // 右上アンカー
            GameObject anchorTopRight = GameObjectUtil.FindChildAll( rootObject, "Anchor_TopRight", true );
            if ( anchorTopRight != null ) {

                // 子要素を作成するグリッドオブジェクトを取得
                GameObject logItemRoot = GameObjectUtil.FindChildAll( anchorTopRight, "LogItemRoot", true );
                if ( logItemRoot != null ) {
                    m_PlayLogRootGridBoss = logItemRoot.GetComponent< UIGrid >();
                }

                // 元となるオブジェクト
                m_PlayLogItemOriginBoss = GameObjectUtil.FindChildAll( anchorTopRight, "LogItem", true );
                if ( m_PlayLogItemOriginBoss != null ) {
                    m_PlayLogItemOriginBoss.SetActive( false );
                }
            }
        }
    }

    /// <summary>
    /// ローカルタイマーの時間で更新
    /// </summary>
    public void Update()
    {
        #region 更新
        // One shared delta time from sysTimerManager is passed to every Item updated this frame.
        float deltaTime = sysTimerManager.DeltaTime;
        int allyCount = m_PlayLogItemAllyList.Count;
        // Items are updated in list order until one reports that it is released; that Item is
        // moved to the end and the loop stops, so at most one Item moves per frame and the Items
        // after it skip this frame. The break is required because Remove and Add change the list
        // while it is walked by index.
        for ( int i = 0; i < allyCount; ++i ) {

            // 開放されていない全てののアイテムを更新
            Item item = m_PlayLogItemAllyList[ i ];
            if ( item.Update( deltaTime ) == true ) {
                //  リリースされた場合は一旦リストから外してから最後尾に追加する
                //  - リストに常に存在しているとメモリに読み込まるため、メモリフラグメンテーション
                //    が発生してしまう
                m_PlayLogItemAllyList.Remove( item );
                m_PlayLogItemAllyList.Add( item );
                break;
            }
        }

        // Boss entries follow the same rule as the ally loop: at most one released Item moves per
        // frame.
        int bossCount = m_PlayLogItemBossList.Count;
        for ( int i = 0; i < bossCount; ++i ) {

            // 開放されていない全てののアイテムを更新
            Item item = m_PlayLogItemBossList[ i ];
            if ( item.Update( deltaTime ) == true ) {
                //  リリースされた場合は一旦リストから外してから最後尾に追加する
                //  - リストに常に存在しているとメモリに読み込まるため、メモリフラグメンテーション
                //    が発生してしまう
                m_PlayLogItemBossList.Remove( item );
                m_PlayLogItemBossList.Add( item );
                break;
            }
        }
        #endregion
    }

    #region 味方側の処理
    /// <summary>
    /// 味方用のアイテムを作成
    /// </summary>
    public System.Guid CreatePlayLogAlly( int playerId,  int charaId, float closeTime, string message )
    {
        // Needs both the grid, which gives the cell height, and the template; if either is
        // missing, nothing is created.
        if ( m_PlayLogRootGridAlly != null && m_PlayLogItemOriginAlly != null ) {

            // オブジェクトを作成
            Item playLogItem = null;
            // Each new entry lowers the target local Y of the existing entries by one cell; with a
            // cellHeight of 40, an entry that has seen two newer logs aims at -80.
            float positionY = -m_PlayLogRootGridAlly.cellHeight;
            int itemCount = m_PlayLogItemAllyList.Count;
            int newItemIndex = 0;

            #region 既に存在しているリストから未開放のオブジェクトを取得
            // Only the first released Item in list order is taken, and its index bounds the
            // shifting loop below.
            for ( int i = 0; i < itemCount; ++i ) {
                if ( m_PlayLogItemAllyList[ i ].IsReleased == true ) {

                    // 開放済みアイテムの位置を取得
                    newItemIndex = i;

                    // リストから取得
                    playLogItem = m_PlayLogItemAllyList[ i ];
                    break;
                }
            }
            #endregion

            #region リストになかったので新規作成
            // Reuse path: a null root makes InitializeObject keep the Item's existing object and
            // components, while Initialize reactivates it, resets its local Y to 0 and sets the
            // new text and icon.
            if ( playLogItem != null ) {
                playLogItem.Initialize( null, playerId, charaId, closeTime, message );

                // Only entries in front of the reused index are shifted and shortened; entries
                // after it are left as they are. If the reused Item is at index 0, nothing moves.
                for ( int i = 0; i < itemCount; ++i ) {
                    if ( i == newItemIndex ) {
                        break;
                    }
                    m_PlayLogItemAllyList[ i ].AddPositionY( positionY );
                    m_PlayLogItemAllyList[ i ].HalfAutoCloseTime();

                    // Keeps the two entries just before the reused slot open and closes the
                    // earlier ones; with newItemIndex 5, indices 0 to 2 close while 3 and 4 stay
                    // open.
                    if ( i < newItemIndex - 2 ) {
                        m_PlayLogItemAllyList[ i ].Close();
                    }
                }
            }
            else {
                // インスタンスを作成
                GameObject clone = UnityEngine.Object.Instantiate( m_PlayLogItemOriginAlly ) as GameObject;
                clone.SetActive( true );

                // 親要素登録
                clone.transform.parent        = m_PlayLogItemOriginAlly.transform.parent;
                clone.transform.localPosition = m_PlayLogItemOriginAlly.transform.localPosition;
                clone.transform.localScale    = m_PlayLogItemOriginAlly.transform.localScale;

                // 要素を作成してリストに登録
                playLogItem = new Item( clone, playerId, charaId, closeTime, message );

                // Every existing entry is shifted down and has its display time halved.
                for ( int i = 0; i < itemCount; ++i ) {
                    m_PlayLogItemAllyList[ i ].AddPositionY( positionY );
                    m_PlayLogItemAllyList[ i ].HalfAutoCloseTime();

                    // Closes all but the last existing entry; with three entries, indices 0 and 1
                    // close and index 2 stays open beside the new one. Close returns at once for
                    // entries that are already closing or released.
                    if ( i <= itemCount - 2 ) {
                        m_PlayLogItemAllyList[ i ].Close();
                    }
                }
                // Appended last, so the newest created entry sits at the end of the list.
                m_PlayLogItemAllyList.Add( playLogItem );
            }
            #endregion

            // アイテムを開く
            playLogItem.Open();

            // The GUID is fixed when the Item is constructed, so a reused Item hands back the same
            // GUID it had before.
            return playLogItem.GUID;
        }
        // Items get their GUID from Guid.NewGuid, so Guid.Empty matches none of them and the
        // delete methods ignore it.
        return System.Guid.Empty;
    }

    /// <summary>
    /// 味方側のログを削除
    /// </summary>
    public void DeletePlayLogAlly( System.Guid guid )
    {
        // Starts the close tweens of the first Item with this GUID, and Update releases that Item
        // once the tweens finish. An unknown GUID does nothing, and an entry that is already
        // closing or released is left alone because Close returns early.
        int itemCount = m_PlayLogItemAllyList.Count;
        for ( int i = 0; i < itemCount; ++i ) {
            if ( m_PlayLogItemAllyList[ i ].GUID == guid ) {
                m_PlayLogItemAllyList[ i ].Close();
                break;
            }
        }
    }
    #endregion

    #region ボス側の処理
    /// <summary>
    /// ボス用のメッセージを作成
    /// </summary>
    public System.Guid CreatePlayLogBoss( float closeTime, string message )
    {
        // Boss version of CreatePlayLogAlly, applying the same reuse, shifting and closing rules
        // to the boss list and grid.
        if ( m_PlayLogRootGridBoss != null && m_PlayLogItemOriginBoss != null ) {

            // オブジェクトを作成
            Item playLogItem = null;
            float positionY = -m_PlayLogRootGridBoss.cellHeight;
            int itemCount = m_PlayLogItemBossList.Count;
            int newItemIndex = 0;

            #region 既に存在しているリストから未開放のオブジェクトを取得
            for ( int i = 0; i < itemCount; ++i ) {
                if ( m_PlayLogItemBossList[ i ].IsReleased == true ) {

                    // 開放済みアイテムの位置を取得
                    newItemIndex = i;

                    // リストから取得
                    playLogItem = m_PlayLogItemBossList[ i ];
                    break;
                }
            }
            #endregion

            #region リストになかったので新規作成
            if ( playLogItem != null ) {
                // Boss entries pass -1 as both ids, so Initialize skips the character icon.
                playLogItem.Initialize( null, -1, -1, closeTime, message );

                for ( int i = 0; i < itemCount; ++i ) {
                    if ( i == newItemIndex ) {
                        break;
                    }
                    m_PlayLogItemBossList[ i ].AddPositionY( positionY );
                    m_PlayLogItemBossList[ i ].HalfAutoCloseTime();

                    if ( i < newItemIndex - 2 ) {
                        m_PlayLogItemBossList[ i ].Close();
                    }
                }
            }
            else {
                // インスタンスを作成
                GameObject clone = UnityEngine.Object.Instantiate( m_PlayLogItemOriginBoss ) as GameObject;
                clone.SetActive( true );

                // 親要素登録
                clone.transform.parent        = m_PlayLogItemOriginBoss.transform.parent;
                clone.transform.localPosition = m_PlayLogItemOriginBoss.transform.localPosition;
                clone.transform.localScale    = m_PlayLogItemOriginBoss.transform.localScale;

                // 要素を作成してリストに登録
                playLogItem = new Item( clone, -1, -1, closeTime, message );

                for ( int i = 0; i < itemCount; ++i ) {
                    m_PlayLogItemBossList[ i ].AddPositionY( positionY );
                    m_PlayLogItemBossList[ i ].HalfAutoCloseTime();

                    if ( i <= itemCount - 2 ) {
                        m_PlayLogItemBossList[ i ].Close();
                    }
                }
                m_PlayLogItemBossList.Add( playLogItem );
            }
            #endregion

            // アイテムを開く
            playLogItem.Open();

            return playLogItem.GUID;
        }
        return System.Guid.Empty;
    }

    /// <summary>
    /// ボス側のログを削除
    /// </summary>
    public void DeletePlayLogBoss( System.Guid guid )
    {
        int itemCount = m_PlayLogItemBossList.Count;
        for ( int i = 0; i < itemCount; ++i ) {
            if ( m_PlayLogItemBossList[ i ].GUID == guid ) {
                m_PlayLogItemBossList[ i ].Close();
                break;
            }
        }
    }
    #endregion

    #region 経過ログで使用するアイテム
    /// <summary>
    /// One log entry: it owns a cloned UI object, its open and close tweens, a target Y, a slide
    /// target on X and a countdown to auto-close. Its life runs from Open, to Close by timer or by
    /// request, to Release once the close tweens finish; a released Item can then be initialized
    /// again with a null root and reused.
    /// </summary>
    protected class Item
    {
        /// <summary>
        /// リストに生成したオブジェクトのトランスフォームが登録される
        /// </summary>
        private GameObject m_ThisUIRoot = null;

        /// <summary>
        /// UI全体を管理しているレンダラー
        /// </summary>
        private UIWidget m_WidgetRoot = null;

        /// <summary>
        /// メッセージ
        /// </summary>
        private UILabel m_LabelMessage = null;

        /// <summary>
        /// キャラアイコン
        /// </summary>
        private appUICharaBattleIcon m_CharaIcon = null;

        /// <summary>
        /// アイコン
        /// </summary>
        private UISprite m_SpriteIcon = null;

        /// <summary>
        /// 出現時に参照するターゲット座標
        /// </summary>
        private GameObject m_TargetOpen = null;

        /// <summary>
        /// 消滅時に参照するターゲット座標
        /// </summary>
        private GameObject m_TargetClose = null;

        /// <summary>
        /// 出現してからの経過時間
        /// </summary>
        private float m_Time = 0.0f;

        /// <summary>
        /// 出現をリクエストしたかどうか
        /// </summary>
        private bool m_RequestOpen = false;

        /// <summary>
        /// 消滅をリクエストしたかどうか
        /// </summary>
        private bool m_RequestClose = false;

        /// <summary>
        /// 自動で消滅する時間
        /// </summary>
        private float m_AutoCloseTime = 0.0f;

        /// <summary>
        /// アニメーション再生の残り数
        /// </summary>
        private int m_PlayingCount = 0;

        /// <summary>
        /// ローカル座標Yの自然値
        /// </summary>
        private float m_LocalPositionY = 0.0f;

        /// <summary>
        /// Openのアニメーション
        /// </summary>
        private List< UITweener > m_TweenerOpen = new List< UITweener >();

        /// <summary>
        /// Closeのアニメーション
        /// </summary>
        private List< UITweener > m_TweenerClose = new List< UITweener >();

        /// <summary>
        /// キャラID.
        /// </summary>
        private int m_CharaId = -1;

        /// <summary>
        /// 開放されているかどうか.
        /// </summary>
        private bool m_IsReleased = false;

        /// <summary>
        /// 経過ログを判別するためのGUID.
        /// </summary>
        private System.Guid m_GUID = Guid.Empty;

        /// <summary>
        /// 経過ログを判別するためのGUIDを取得します.
        /// </summary>
        public System.Guid GUID {
            get { return m_GUID; }
        }

        /// <summary>
        /// 開放されているかどうか
        /// </summary>
        public bool IsReleased {
            get { return this.m_IsReleased; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Item( GameObject root, int playerId, int charaId, float closeTime, string message )
        {
            // Set before Clear, which leaves the GUID alone; Initialize does not change it either,
            // so it lasts for the Item's whole life.
            this.m_GUID = System.Guid.NewGuid();

            // 存在しているデータから
            this.Clear();
            this.Initialize( root, playerId, charaId, closeTime, message );
        }

        /// <summary>
        /// 開放を解除
        /// </summary>
        private void Clear()
        {
            // Resets every field except the GUID; only the constructor calls it.
            this.m_CharaId            = -1;
            this.m_ThisUIRoot         = null;
            this.m_WidgetRoot         = null;
            this.m_TweenerOpen        .Clear();
            this.m_TweenerClose       .Clear();
            this.m_LabelMessage       = null;
            this.m_CharaIcon          = null;
            this.m_SpriteIcon         = null;
            this.m_TargetOpen         = null;
            this.m_TargetClose        = null;
            this.m_Time               = 0.0f;
            this.m_AutoCloseTime      = 0.0f;
            this.m_PlayingCount       = 0;
            this.m_LocalPositionY     = 0.0f;
            this.m_RequestOpen        = false;
            this.m_RequestClose       = false;
            this.m_IsReleased         = false;
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialize( GameObject root, int playerId, int charaId, float closeTime, string message )
        {
            // Runs for new and recycled Items alike: the timer, target Y and flags are reset here,
            // while objects and tweens come from InitializeObject only on the first call that has
            // a root.
            this.m_CharaId           = charaId;
            this.m_Time              = 0.0f;
            this.m_AutoCloseTime     = closeTime;
            this.m_LocalPositionY    = 0.0f;
            this.m_RequestOpen       = false;
            this.m_RequestClose      = false;
            this.m_IsReleased        = false;

            // 初期化
            this.InitializeObject( root );

            // UIRootがアクティブ化されていなければ更新なので位置情報を初期化
            if ( this.m_ThisUIRoot != null ) {
                // Undoes the SetActive(false) that Release applied when the Item is being
                // recycled.
                this.m_ThisUIRoot.SetActive( true );

                // LocalPositonを基準に移動するのでそれを初期化する
                Vector3 localPosition = this.m_ThisUIRoot.transform.localPosition;
                // Local Y 0 is the top cell; AddPositionY later lowers the target and Update
                // slides toward it.
                localPosition.y = 0.0f;
                this.m_ThisUIRoot.transform.localPosition = localPosition;
            }

            // メッセージを設定
            this.SetMessage( message );

            // キャラアイコン
            if ( this.m_CharaId != -1 ) {
                // -1 means no character, which is what the boss side passes.
                SetCharaIcon( this.m_CharaId );
            }
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void InitializeObject( GameObject root )
        {
            // A null root keeps whatever objects were found before; on a fresh Item it leaves
            // every reference null, and the Item still counts time but shows nothing.
            if ( root == null ) {
                return;
            }

            // The lookups run once per Item; later calls with another root are ignored because
            // m_ThisUIRoot is already set.
            if ( this.m_ThisUIRoot == null ) {
                this.m_ThisUIRoot = root;
                this.m_WidgetRoot = this.m_ThisUIRoot.GetComponent< UIWidget >();
                if ( this.m_WidgetRoot != null ) {
                    this.m_WidgetRoot.alpha = 0.0f;
                }

                this.m_TweenerOpen  .Clear();
                this.m_TweenerClose .Clear();

                // Inactive children are included, so tweeners on hidden parts are collected as
                // well.
                UITweener[] tweeners = this.m_ThisUIRoot.GetComponentsInChildren< UITweener >( true );
                if ( tweeners != null ) {
                    int tweenerCount = tweeners.Length;
                    for ( int i = 0; i < tweenerCount; ++i ) {
                        if ( tweeners[ i ].tweenGroup == TWEEN_PLAYLOG_ALLY_OPEN || tweeners[ i ].tweenGroup == TWEEN_PLAYLOG_BOSS_OPEN ) {
                            this.m_TweenerOpen.Add( tweeners[ i ] );
                        }
                        if ( tweeners[ i ].tweenGroup == TWEEN_PLAYLOG_ALLY_CLOSE || tweeners[ i ].tweenGroup == TWEEN_PLAYLOG_BOSS_CLOSE ) {
                            this.m_TweenerClose.Add( tweeners[ i ] );
                        }
                    }
                }

                // メッセージ
                GameObject labelObj = GameObjectUtil.FindChildAll( this.m_ThisUIRoot, "MessageLabel", true );
                if ( labelObj != null ) {
                    this.m_LabelMessage = labelObj.GetComponent< UILabel >();
                }

                // キャラアイコン
                GameObject charaIcon = GameObjectUtil.FindChildAll( this.m_ThisUIRoot, "CharaIconRoot", true );
                if ( charaIcon != null ) {
                    this.m_CharaIcon = new appUICharaBattleIcon( charaIcon );
                    if ( this.m_CharaIcon != null ) {
                        this.m_CharaIcon.SetIconObjects( "Chara", "UnitIconBG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG", string.Empty );
                    }
                }

                GameObject spriteIcon = GameObjectUtil.FindChildAll( this.m_ThisUIRoot, "Icon" );
                if ( spriteIcon != null ) {
                    this.m_SpriteIcon = spriteIcon.GetComponent< UISprite >();
                }

                // 開始から終了までの移動ターゲット
                Transform rootTransform = this.m_ThisUIRoot.transform.parent;
                // TargetIn and TargetOut are looked up under the clone's grandparent, so the clone
                // must already be parented when this runs.
                if ( rootTransform != null ) {

                    Transform logItemRoot = rootTransform.parent;
                    if ( logItemRoot != null ) {

                        // 開始座標
                        Transform targetIn = logItemRoot.FindChild( "TargetIn" );
                        if ( targetIn != null ) {
                            this.m_TargetOpen = targetIn.gameObject;
                        }

                        // 終了座標
                        Transform targetOut = logItemRoot.FindChild( "TargetOut" );
                        if ( targetOut != null ) {
                            this.m_TargetClose = targetOut.gameObject;

                            // 1.終了座標を開始座標に設定してスタートする
                            if ( this.m_TargetClose != null ) {
                                // Only X and Z of this world position survive, because Initialize
                                // then resets local Y to 0.
                                this.m_ThisUIRoot.transform.position = this.m_TargetClose.transform.position;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 解放
        /// </summary>
        public void Release()
        {
            // A second call does nothing; the first hides the object and releases the character
            // icon, leaving the Item in its list for reuse.
            if ( this.m_IsReleased == true ) {
                return;
            }

            this.m_IsReleased = true;

            if ( this.m_CharaIcon != null ) {
                this.m_CharaIcon.Release();
            }

            if ( this.m_ThisUIRoot != null ) {
                this.m_ThisUIRoot.SetActive( false );
            }
        }

        /// <summary>
        /// 毎フレーム更新
        /// </summary>
        public bool Update( float deltaTime )
        {
            // Returns true only for a released Item, which is the signal for the owner's loop to
            // move it to the end.
            if ( this.m_IsReleased == true ) {
                return this.m_IsReleased;
            }

            // アイコンを回転させるために毎回更新処理が必要
            if ( this.m_CharaIcon != null ) {
                this.m_CharaIcon.Update();
            }

            // 「終了」の移動命令
            if ( this.m_ThisUIRoot != null ) {
                Vector3 localPos = this.m_ThisUIRoot.transform.localPosition;
                // Eases a fixed 40 percent of the remaining gap per call, independent of
                // deltaTime; moving from 0 toward -40, Y goes to -16, then -25.6, then -31.36.
                localPos.y = Mathf.Lerp( localPos.y, this.m_LocalPositionY, 0.4f );
                this.m_ThisUIRoot.transform.localPosition = localPos;

                Vector3 pos = this.m_ThisUIRoot.transform.position;
                float positionX = pos.x;
                // While closing, X slides toward TargetOut, and while opening, toward TargetIn,
                // covering 30 percent of the gap per call; without the target object, X stays
                // where it is.
                if ( this.m_RequestClose == true && this.m_TargetClose != null ) {
                    positionX = this.m_TargetClose.transform.position.x;
                }
                else if ( this.m_RequestOpen == true && this.m_TargetOpen != null ) {
                    positionX = this.m_TargetOpen.transform.position.x;
                }

                pos.x = Mathf.Lerp( pos.x, positionX, 0.3f );
                this.m_ThisUIRoot.transform.position = pos;
            }

            // 再生中は下の処理に行かない
            if ( this.m_PlayingCount > 0 ) {
                // While tweens run, the timer and the release both wait, so release happens only
                // after the close tweens report finished.
                return false;
            }

            // 終了処理を行っているのなら時間のカウントは行わない
            if ( this.m_RequestClose == true ) {

                // アニメーションが終了したタイミングで
                // 開放することで100％
                this.Release();
                // Reached on the first update after the close tweens have finished, or right after
                // Close when there are no close tweens.
                return this.m_IsReleased;
            }

            // 1.オートクローズまでの経過時間で更新
            this.m_Time += deltaTime;

            // 2.自動で消滅するまたは消滅のフラグがすでに建っているか
            if ( this.m_Time >= this.m_AutoCloseTime ) {
                // Once the timer is reached, closing starts and the release follows on a later
                // update. A halved auto-close time can already be below the elapsed time: for
                // example, 4 seconds halved to 2 with 2.5 elapsed closes on the next update.
                this.Close();
            }
            return this.m_IsReleased;
        }

        /// <summary>
        /// アイテムを開く
        /// </summary>
        public void Open()
        {
            // Ignored while already open; both Initialize and Close clear this flag.
            if ( this.m_RequestOpen == true ) {
                return;
            }

            // 1.Openフラグ建つ
            this.m_RequestOpen = true;
            this.m_RequestClose = false;
            this.m_PlayingCount = 0;


            // 2.Openアニメーション再生
            int tweenerCount = this.m_TweenerOpen.Count;
            for ( int i = 0; i < tweenerCount; ++i ) {
                this.m_TweenerOpen[ i ].ResetToBeginning();
                this.m_TweenerOpen[ i ].PlayForward();
                this.m_PlayingCount++;
                // Each finished tween lowers the count, and Update waits until it is back to zero.
                this.m_TweenerOpen[ i ].onFinished.Add( new EventDelegate( 
                    delegate {
                        this.m_PlayingCount--;
                    } 
                ) );
            }
        }

        /// <summary>
        /// アイテムを閉じる
        /// </summary>
        public void Close()
        {
            // Ignored while already closing, and also after Release, since the close flag stays
            // set until Initialize.
            if ( this.m_RequestClose == true ) {
                return;
            }

            // 1.Closeフラグ建つ
            this.m_RequestOpen = false;
            this.m_RequestClose = true;
            this.m_PlayingCount = 0;

            // 2.Closeアニメーション再生
            int tweenerCount = this.m_TweenerClose.Count;
            for ( int i = 0; i < tweenerCount; ++i ) {
                this.m_TweenerClose[ i ].ResetToBeginning();
                this.m_TweenerClose[ i ].PlayForward();
                this.m_PlayingCount++;
                this.m_TweenerClose[ i ].onFinished.Add( new EventDelegate(
                    delegate {
                        this.m_PlayingCount--;
                    }
                ) );
            }
        }

        #region メッセージ表示
        /// <summary>
        /// キャラアイコンを設定する
        /// </summary>
        public void SetCharaIcon( int charaId )
        {
            // Looks up the character data by ID and leaves the icon unchanged when there is no
            // data or no icon object.
            this.m_CharaId = charaId;
            if ( this.m_CharaIcon != null ) {

                // キャラアイコンを設定する
                appCharaParam.Data charaParam = appCharaParam.GetData( this.m_CharaId );
                if ( charaParam != null ) {
                    this.m_CharaIcon.SetCharaParamId( charaParam, true );
                }
            }
        }

        /// <summary>
        /// メッセージ欄の画像を変更
        /// </summary>
        public void SetIcon( string spriteName )
        {
            if ( this.m_SpriteIcon != null ) {
                this.m_SpriteIcon.spriteName = spriteName;
            }
        }

        /// <summary>
        /// メッセージ表示
        /// </summary>
        public void SetMessage( string message )
        {
            if ( this.m_LabelMessage != null ) {
                this.m_LabelMessage.text = message;
            }
        }
        #endregion

        /// <summary>
        /// ローカル座標Yを加算する
        /// </summary>
        public void AddPositionY( float addValue )
        {
            // Accumulates: each newer entry adds another negative cell height, and Update slides
            // toward the total.
            this.m_LocalPositionY += addValue;
        }

        /// <summary>
        /// 自動で消滅するまでの時間を半分にする
        /// </summary>
        public void HalfAutoCloseTime()
        {
            // The elapsed time is not reset, so halving can put the entry past its limit at once.
            this.m_AutoCloseTime *= 0.5f;
        }
    }
    #endregion
}
