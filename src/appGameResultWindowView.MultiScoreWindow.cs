/*
 * Builds and animates the multiplayer score part of the game result window. One UIPlayer per party
 * member rolls a contribution bar and a three-digit counter up to a target, then shows a rank
 * sprite and a row of bonus crystals. UIRanking, UINoDeath and UILastAttack each run an in tween
 * group 11 and an out tween group 12. The UIMultiScoreWindow methods pass calls on to every entry
 * of m_Players: points are added per player with StartAddExtend, FixRank ranks everyone by each
 * player's final target rather than the animated value, and DispRank and DispScoreText reveal the
 * result. Roll-ups move only while Update runs each frame, and IsExtendEnd reports when every
 * player is back in init or idle. SetupDetails fills the reward-details panel from wave,
 * contribution and battle results, and OpenDetails and CloseDetails toggle that panel through a
 * single open flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class appGameResultWindowView : appUIWindowViewBase
{
    private partial class UIMultiScoreWindow
    {
        /// <summary>
        /// One player's column: character icon, name, rank sprite, crystal grid, contribution bar
        /// and digit sprites. Its sysStateMachine runs the roll-up, so the bar moves only while
        /// Update is called every frame.
        /// </summary>
        public class UIPlayer
        {
            /// <summary>
            /// Full bar height in pixels. The height is this times value/max, so a value of 80 with
            /// a max of 200 gives (int)(160 * 0.4) = 64.
            /// </summary>
            private const int MAX_HEIGHT_IN_SPRITE = 160;
            /// <summary>
            /// Used only to derive the roll-up speed: delta = 160 / 3 ≈ 53.3 value units per
            /// second. At speed rate 1 a target of 80 takes 1.5 seconds whatever the max, and a max
            /// of 160 fills in exactly 3 seconds.
            /// </summary>
            private const float GRAPH_DURATION_IF_MAX = 3f;

            private GameObject m_Root;
            private appUICharaDataIcon m_Icon;
            private UILabel m_PlayerName;
            private UIGrid m_CrystalGrid;
            private UISprite m_Rank;
            /// <summary>
            /// 1-based rank last passed to SetRank; it stays 0 until then.
            /// </summary>
            private int m_RankValue;
            /// <summary>
            /// Crystal count that FixRank assigns along with the rank; FixRank returns it for the
            /// requested index.
            /// </summary>
            private int m_BonusValue;
            /// <summary>
            /// Holds the bar's displayed value, target, max and speed; Point reads its target.
            /// </summary>
            private UIPlayer.UIGraph m_Contribute;
            private UIGrid m_PointsGrid;
            /// <summary>
            /// Hundreds, tens and ones digit sprites, in that order, matching the characters of the
            /// "000" format in SetPoints.
            /// </summary>
            private UISprite[] m_Points = new UISprite[3];
            /// <summary>
            /// Has four states: init, idle, contributeExtend and addExtend; only the last two have
            /// handlers.
            /// </summary>
            private sysStateMachine m_State;
            private NGUITweenList m_Tweens;
            /// <summary>
            /// Stays -1 only until the constructor copies the player's id.
            /// </summary>
            private int m_PlayerId = -1;
            /// <summary>
            /// Multiplier applied to each frame's roll-up step, set for all players through
            /// SetSpeedRate; a value of 2 halves the roll-up time.
            /// </summary>
            private float m_DeltaSpeedRate = 1f;

            /// <summary>
            /// Finds every part by child name under root. A missing child leaves its field null,
            /// and the features that use it are skipped later. The rank sprite and crystal grid
            /// start hidden, the bar starts at height 0, and the counter starts at 0.
            /// </summary>
            public UIPlayer(GameObject root, appTeamPlayer player)
            {
                m_PlayerId = player.GetId();
                m_Root = root;
                m_Icon = new appUICharaDataIcon( GameObjectUtil.FindChildAll( root, "Chara", true ), appUICharaDataIcon.IconType.BATTLE);
                if(m_Icon != null)
                {
                    appUICharaIcon charaIcon = m_Icon.charaIcon;
                    if(charaIcon != null)
                    {
                        charaIcon.SetIconObjects( "Chara", "UnitIconBG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG", string.Empty );
                    }
                    
                    m_Icon.SetLevelLabel( "LvLabel" );
                    m_Icon.SetLvMaxObject( "Max" );
                    m_Icon.SetLvMaxWithTas( "MaxRainbow" );
                }
                
                m_PlayerName = GameObjectUtil.FindChildComponentAll<UILabel>( root, "NameLabel", true );
                if(m_PlayerName != null)
                {
                    m_PlayerName.text = player.GetName();
                }
                
                GameObject rank = GameObjectUtil.FindChildAll( root, "Rank", true );
                if(rank != null)
                {
                    m_Rank = GameObjectUtil.FindChildComponentAll<UISprite>( rank, "Sprite", true );
                    if(m_Rank != null)
                    {
                        m_Rank.gameObject.SetActive( false );
                    }
                }
                
                m_Contribute = new UIPlayer.UIGraph( GameObjectUtil.FindChildComponentAll<UISprite>( root, "Graph", true ) );
                m_PointsGrid = GameObjectUtil.FindChildComponentAll<UIGrid>( root, "Contribution", true );
                if(m_PointsGrid != null)
                {
                    m_Points[0] = GameObjectUtil.FindChildComponentAll<UISprite>( m_PointsGrid.gameObject, "Contribution100", true );
                    m_Points[1] = GameObjectUtil.FindChildComponentAll<UISprite>( m_PointsGrid.gameObject, "Contribution010", true );
                    m_Points[2] = GameObjectUtil.FindChildComponentAll<UISprite>( m_PointsGrid.gameObject, "Contribution001", true );
                }
                
                m_CrystalGrid = GameObjectUtil.FindChildComponentAll<UIGrid>( root, "Grid", true );
                if(m_CrystalGrid != null)
                {
                    m_CrystalGrid.gameObject.SetActive( false );
                }
                
                // With 0, the string "0" has length 1, so only the ones digit stays active,
                // showing the sprite for the character 0.
                SetPoints( 0 );
                
                // init and idle have no handlers, so they are the resting states that IsExtendEnd
                // counts as finished; Reset puts the machine in init.
                m_State = new sysStateMachine();
                m_State.AddState( "init", null, null, null );
                m_State.AddState( "idle", null, null, null );
                m_State.AddState( "contributeExtend", StateContributeExtend_Begin, StateContributeExtend_Main, null );
                m_State.AddState( "addExtend", null, StateAddExtend_Main, null );
                m_State.Reset( "init" );
                
                m_Tweens = new NGUITweenList();
                // Collects the tween groups under root; SetRank plays the crystal appear group
                // from it.
                m_Tweens.Initialize( root, true );
            }
            
            /// <summary>
            /// False when there is no root object.
            /// </summary>
            public bool IsActive
            {
                get
                {
                    return( m_Root != null ) ? m_Root.activeSelf : false;
                }
            }
            
            /// <summary>
            /// True while no roll-up runs: either there is no state machine or it sits in idle or
            /// init.
            /// </summary>
            public bool IsExtendEnd
            {
                get
                {
                    if( m_State == null )
                    {
                        return true;
                    }
                    
                    string currentState = m_State.GetCurrentStateName();
                    return( currentState == "idle" || currentState == "init" );
                }
            }
            
            // 当選手のポイント.
            public float Point
            {
                // Returns the graph's target, not its animated value, so ranks computed during a
                // roll-up already use the final score; the result is 0 without a graph.
                get
                {
                    float point = 0f;
                    if (m_Contribute != null)
                    {
                        point += m_Contribute.target;
                    }
                    return point;
                }
            }
            
            /// <summary>
            /// Written only by SetRank.
            /// </summary>
            public int Rank
            {
                get
                {
                    return m_RankValue;
                }
            }
            
            public int Bonus
            {
                get
                {
                    return m_BonusValue;
                }
                set
                {
                    m_BonusValue = value;
                }
            }
            
            public appUICharaDataIcon CharaDataIcon
            {
                get
                {
                    return m_Icon;
                }
            }
            
            public int PlayerId
            {
                get
                {
                    return m_PlayerId;
                }
            }
            
            public float DeltaSpeedRate
            {
                get
                {
                    return m_DeltaSpeedRate;
                }
                set
                {
                    m_DeltaSpeedRate = value;
                }
            }
            
            /// <summary>
            /// Ticks the icon, then the state machine; the roll-up handlers run inside
            /// m_State.Update.
            /// </summary>
            public void Update()
            {
                if(m_Icon != null)
                {
                    m_Icon.Update();
                }
                
                if(m_State != null)
                {
                    m_State.Update();
                }
            }
            
            /// <summary>
            /// Releases only the character icon; the state machine and tweens are left as they are.
            /// </summary>
            public void Release()
            {
                if(m_Icon != null)
                {
                    m_Icon.Release();
                }
            }
            
            /// 貢献度ロールアップ開始.
            private void StateContributeExtend_Begin(sysStateMachine state)
            {
                if(!m_Contribute.isEnable)
                {
                    state.RequestState( "idle" );
                    return;
                }
            }
            
            /// 貢献度ロールアップ処理中.
            private void StateContributeExtend_Main(sysStateMachine state)
            {
                UISprite contributeBar = m_Contribute.graph;
                if(contributeBar == null)
                {
                    state.RequestState( "idle" );
                    return;
                }
                
                float value = m_Contribute.value;
                float delta = m_Contribute.delta;
                float target = m_Contribute.target;
                float max = m_Contribute.max;
                
                // With no positive speed the value could never pass the target, so the state would
                // never end; moving to idle lets IsExtendEnd report completion.
                if(delta <= 0f)
                {
                    state.RequestState( "idle" );
                    return;
                }

                value += ( delta * sysTimerManager.DeltaTime * m_DeltaSpeedRate );
                
                float rate = value / max;
                contributeBar.height = (int)( MAX_HEIGHT_IN_SPRITE * rate );
                
                // The comparison is strict, so a value landing exactly on the target runs one more
                // frame; that frame passes the target and clamps.
                if(value > target)
                {
                    value = target;

                    rate = target / max;
                    contributeBar.height = (int)( MAX_HEIGHT_IN_SPRITE * rate );

                    state.RequestState( "idle" );
                }

                // Digits show the floor of the current value, so 74.9 shows 74 until the clamp
                // lifts it to the target.
                SetPoints( Mathf.FloorToInt(value) );
                
                // Written back last so the next frame continues from the advanced or clamped
                // value.
                m_Contribute.value = value;
            }
            
            /// Addの追加処理ロールアップ中.
            private void StateAddExtend_Main(sysStateMachine state)
            {
                UISprite contributeBar = m_Contribute.graph;
                if(contributeBar == null)
                {
                    state.RequestState( "idle" );
                    return;
                }
                
                float value = m_Contribute.value;
                float delta = m_Contribute.delta;
                float target = m_Contribute.target;
                float max = m_Contribute.max;
                
                if(delta <= 0f)
                {
                    state.RequestState( "idle" );
                    return;
                }

                value += ( delta * sysTimerManager.DeltaTime * m_DeltaSpeedRate );
                
                float rate = value / max;
                contributeBar.height = (int)( MAX_HEIGHT_IN_SPRITE * rate );
                
                if(value > target)
                {
                    value = target;
                    
                    rate = target / max;
                    contributeBar.height = (int)( MAX_HEIGHT_IN_SPRITE * rate );

                    state.RequestState( "idle" );
                }
                
                SetPoints( Mathf.FloorToInt(value) );
                m_Contribute.value = value;
            }
            
            public void SetActive(bool isActive)
            {
                if(m_Root != null)
                {
                    m_Root.SetActive( isActive );
                }
            }
            
            /// <summary>
            /// Adds to the existing target instead of replacing it, so calls stack: a target of 50
            /// plus 30 gives 80, and the roll-up continues from the current value. It replaces max
            /// and resets the speed to 160/3 per second.
            /// </summary>
            private void AddExtendGraph(float add, float max)
            {
                m_Contribute.target = m_Contribute.target + add;
                m_Contribute.max = max;
                m_Contribute.delta = ((float)MAX_HEIGHT_IN_SPRITE) / GRAPH_DURATION_IF_MAX;
                m_Contribute.isEnable = true;
            }
            
            /// <summary>
            /// value is a 1-based rank; the sprite changes only when value-1 is below
            /// RANK_SPRITE.Length, but the rank is stored either way. The crystal grid is shown and
            /// the Crystal template is copied bonusCrystalNum times, with the copies named
            /// Crystal01, Crystal02 and so on. The rank sprite stays hidden until DispRank.
            /// </summary>
            public void SetRank(int value, int bonusCrystalNum)
            {
                if(m_Rank != null && (value-1) < appGameResultWindowView.RANK_SPRITE.Length)
                {
                    m_Rank.spriteName = appGameResultWindowView.RANK_SPRITE[value-1];
                }
                
                if(m_CrystalGrid != null)
                {
                    m_CrystalGrid.gameObject.SetActive( true );
                    GameObject crystal = GameObjectUtil.FindChildAll( m_CrystalGrid.gameObject, "Crystal", true );
                    if(crystal != null)
                    {
                        GameObject[] duplicatedCrystals = appUIUtil.DuplicateObject( crystal, bonusCrystalNum );
                        for(int i=0; duplicatedCrystals != null && i<duplicatedCrystals.Length; i++)
                        {
                            duplicatedCrystals[i].name = "Crystal" + (i+1).ToString("00");
                            // Gives each copy a distinct x offset and unit scale and rotation
                            // before the grid lays them out.
                            duplicatedCrystals[i].transform.localPosition = Vector3.right * (float)i;
                            duplicatedCrystals[i].transform.localScale = Vector3.one;
                            duplicatedCrystals[i].transform.localRotation = Quaternion.identity;
                        }
                    
                        m_CrystalGrid.Reposition();
                    }

                    // The crystal appear tweens play whenever the grid exists, even if no Crystal
                    // child was found.
                    NGUITweenList.Group group = m_Tweens.GetGroup( TWEEN_CRYSTAL_APPEAR );
                    if(group != null)
                    {
                        group.Play( true, true );
                    }
                }
                
                m_RankValue = value;
            }
            
            /// <summary>
            /// Reveals the rank sprite hidden since construction; call it after SetRank so the
            /// sprite already shows the new rank.
            /// </summary>
            public void DispRank()
            {
                if(m_Rank != null)
                {
                    m_Rank.gameObject.SetActive( true );
                }
            }
            
            /// 貢献度ロールアップ開始.
            public void StartContribute()
            {
                m_State.RequestState( "contributeExtend" );
            }
            
            /// 初回討伐ロールアップ開始.
            public void StartFirstAttack()
            {
                m_State.RequestState( "firstAttackExtend" );
            }
            
            /// ボーナスポイントを追加.
            public void StartAddExtend(float add, float max)
            {
                // AddExtendGraph must run before the request so the state's first frame sees the
                // new target and speed.
                AddExtendGraph( add, max );
                m_State.RequestState( "addExtend" );
            }
            
            /// 強制終了.
            public void ForceEnd()
            {
            }
            
            /// <summary>
            /// Writes the value as three zero-padded digits and hides the leading zeros. Example:
            /// 42 has digitCount 2 and pads to "042", so the hundreds sprite is hidden and the tens
            /// and ones show 4 and 2.
            /// </summary>
            private void SetPoints(int value)
            {
                string contributeVal = value.ToString();
                int digitCount = contributeVal.Length;
                contributeVal = value.ToString("000");
                
                for(int i=0; i<m_Points.Length; i++)
                {
                    if(m_Points[i] != null)
                    {
                        // Digit i is shown when its place from the right (3 - i) fits in
                        // digitCount; for 7 only i = 2 passes.
                        m_Points[i].gameObject.SetActive( m_Points.Length-i <= digitCount );
                        // Each sprite is chosen by the digit character at its place, with the
                        // character appended to the sprite name.
                        m_Points[i].spriteName = "Result_kagayaki_num_" + contributeVal[i].ToString();
                    }
                }

                if(m_PointsGrid != null)
                {
                    // Lays the digits out again after their visibility changed.
                    m_PointsGrid.Reposition();
                }
            }
            
            /// <summary>
            /// Plain data shared by AddExtendGraph and the roll-up states: value is the amount
            /// shown, target the end point, max the amount for a full bar, delta the speed per
            /// second, and isEnable whether points were added. The constructor sets the bar height
            /// to 0.
            /// </summary>
            private class UIGraph
            {
                public UISprite graph;
                public float value;
                public float target;
                public float max;
                public float delta;
                public bool isEnable;
                
                public UIGraph(UISprite in_graph)
                {
                    graph = in_graph;
                    if(graph != null)
                    {
                        graph.height = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Three rank sprites, Player01Rank to Player03Rank, with tween groups 11 (in) and 12
        /// (out). The in group is parked at its start and disabled in the constructor so nothing
        /// plays before In.
        /// </summary>
        public class UIRanking
        {
            public bool isPlayedOpenSE { get; set; }

            private UILabel m_Title;
            private UISprite[] m_Ranks = new UISprite[3];
            /// <summary>
            /// Every UIGrid under root; SetRanking lays them all out again.
            /// </summary>
            private UIGrid[] m_Grids = new UIGrid[0];
            private NGUITweenList m_Tweens;

            public UIRanking(GameObject root)
            {
                // ランキング.
                for(int i=0; i<3; i++)
                {
                    m_Ranks[i] = GameObjectUtil.FindChildComponentAll<UISprite>( root, "Player" + (i + 1).ToString("00") + "Rank", true );
                }

                // The true argument includes inactive children, so grids hidden now are still
                // repositioned later.
                m_Grids = root.GetComponentsInChildren<UIGrid>( true );

                // アニメ.
                m_Tweens = new NGUITweenList();
                m_Tweens.Initialize( root, true );
          
                // 開始しないようにする.
                NGUITweenList.Group group_in = m_Tweens.GetGroup( 11 );
                if(group_in != null && group_in.tweens != null)
                {
                    foreach(UITweener tweener in group_in.tweens)
                    {
                        // Rewinds and samples at 0 so the objects hold their starting pose before
                        // the tweener is disabled.
                        tweener.ResetToBeginning();
                        tweener.Sample( 0, false );
                        // 再生しない.
                        tweener.enabled = false;
                    }
                }
            }

            public void SetTitleLabel( UILabel label )
            {
                m_Title = label;
            }

            public void SetTitle( string title )
            {
                if( m_Title != null )
                {
                    m_Title.text = title;
                }
            }

            /// <summary>
            /// ranks[i] is the 1-based rank of slot i. Slots past the array, or with a rank outside
            /// 1 to 3, are hidden. A valid rank only changes the sprite name and does not make the
            /// slot visible again. Example: {2, 1} gives slot 1 RANK_SPRITE[1] and slot 2
            /// RANK_SPRITE[0], and hides slot 3.
            /// </summary>
            public void SetRanking( int[] ranks )
            {
                if( ranks == null )
                {
                    return;
                }

                for( int i=0; m_Ranks != null && i<m_Ranks.Length; i++ )
                {
                    if( m_Ranks[i] == null )
                    {
                        continue;
                    }

                    // パーティの人数が確定するのでそれまでは表示させない.
                    if( ranks.Length <= i )
                    {
                        m_Ranks[i].gameObject.SetActive( false );
                        continue;
                    }

                    // 順位が無い場合は非表示.
                    if( ranks[i] < 1 || 3 < ranks[i] )
                    {
                        m_Ranks[i].gameObject.SetActive( false );
                    }
                    // あったら表示して.
                    else
                    {
                        m_Ranks[i].spriteName = RANK_SPRITE[ ranks[i]-1 ];
                    }
                }

                // 子が持ってたりするので.
                for( int i = 0; m_Grids != null && i < m_Grids.Length; i++ )
                {
                    m_Grids[i].Reposition();
                }
            }

            // 開始はしないでスタンバイ.
            public void InStandby()
            {
                if(m_Tweens == null)
                {
                    return;
                }
                
                NGUITweenList.Group group_in = m_Tweens.GetGroup( 11 );
                if(group_in != null)
                {
                    foreach(UITweener tweener in group_in.tweens)
                    {
                        tweener.ResetToBeginning();
                        tweener.Sample( 0, false );
                    }
                }
            }
            
            /// <summary>
            /// Plays group 11 forward; poll IsInEnd to see when it finishes.
            /// </summary>
            public void In()
            {
                if(m_Tweens == null)
                {
                    return;
                }
                
                NGUITweenList.Group group_in = m_Tweens.GetGroup( 11 );
                if(group_in != null)
                {
                    group_in.Play( true, true );
                }
            }
            
            /// <summary>
            /// Plays group 12; poll IsOutEnd to see when it finishes.
            /// </summary>
            public void Out()
            {
                if(m_Tweens == null)
                {
                    return;
                }
                
                NGUITweenList.Group group_out = m_Tweens.GetGroup( 12 );
                if(group_out != null)
                {
                    group_out.Play( true, true );
                }
            }
            
            /// <summary>
            /// True when there are no tweens, no group 11, or the group reports IsDisable, so a
            /// missing animation never blocks a caller waiting on it.
            /// </summary>
            public bool IsInEnd()
            {
                if(m_Tweens == null)
                {
                    return true;
                }
                
                NGUITweenList.Group group_in = m_Tweens.GetGroup( 11 );
                if(group_in == null || group_in.IsDisable())
                {
                    return true;
                }
                
                return false;
            }
            
            /// <summary>
            /// Same check as IsInEnd, against out group 12.
            /// </summary>
            public bool IsOutEnd()
            {
                if(m_Tweens == null)
                {
                    return true;
                }
                
                NGUITweenList.Group group_out = m_Tweens.GetGroup( 12 );
                if(group_out == null || group_out.IsDisable())
                {
                    return true;
                }
                
                return false;
            }
        }

        // 皆勤演出.
        public class UINoDeath
        {
            /// <summary>
            /// Tween groups 11 (in) and 12 (out) under the root, used the same way as in UIRanking,
            /// except that the in group is not disabled at construction.
            /// </summary>
            private NGUITweenList m_Tweens;

            public UINoDeath(GameObject root)
            {
                // アニメ.
                m_Tweens = new NGUITweenList();
                m_Tweens.Initialize( root, true );
            }

            // 開始はしないでスタンバイ.
            public void InStandby()
            {
                if(m_Tweens == null)
                {
                    return;
                }

                NGUITweenList.Group group_in = m_Tweens.GetGroup( 11 );
                if(group_in != null)
                {
                    foreach(UITweener tweener in group_in.tweens)
                    {
                        tweener.ResetToBeginning();
                        tweener.Sample( 0, false );
                    }
                }
            }

            public void In()
            {
                if(m_Tweens == null)
                {
                    return;
                }

                NGUITweenList.Group group_in = m_Tweens.GetGroup( 11 );
                if(group_in != null)
                {
                    group_in.Play( true, true );
                }
            }

            public void Out()
            {
                if(m_Tweens == null)
                {
                    return;
                }

                NGUITweenList.Group group_out = m_Tweens.GetGroup( 12 );
                if(group_out != null)
                {
                    group_out.Play( true, true );
                }
            }

            /// <summary>
            /// True when there are no tweens, no group 11, or the group reports IsDisable.
            /// </summary>
            public bool IsInEnd()
            {
                if(m_Tweens == null)
                {
                    return true;
                }

                NGUITweenList.Group group_in = m_Tweens.GetGroup( 11 );
                if(group_in == null || group_in.IsDisable())
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// True when there are no tweens, no group 12, or the group reports IsDisable.
            /// </summary>
            public bool IsOutEnd()
            {
                if(m_Tweens == null)
                {
                    return true;
                }

                NGUITweenList.Group group_out = m_Tweens.GetGroup( 12 );
                if(group_out == null || group_out.IsDisable())
                {
                    return true;
                }

                return false;
            }
        }

        // 最後に削り切った人が誰か.
        public class UILastAttack
        {
            private NGUITweenList m_Tweens;
            /// <summary>
            /// The Name1 to Name3 objects, one per party slot; after SetPlayer at most one is
            /// active.
            /// </summary>
            GameObject[] m_Players = new GameObject[3];

            /// <summary>
            /// Hides all three names so none shows until SetPlayer picks one.
            /// </summary>
            public UILastAttack(GameObject root)
            {
                if( m_Players != null)
                {
                    for( int i = 0; i < 3; i++ )
                    {
                        m_Players[i] = GameObjectUtil.FindChildAll( root, "Name" + (i + 1).ToString(), true );
                        if(m_Players[i] != null )
                        {
                            // 全員非表示に.
                            m_Players[i].SetActive( false );
                        }                        
                    }   
                }

                // アニメ.
                m_Tweens = new NGUITweenList();
                m_Tweens.Initialize( root, true );
            }

            /// <summary>
            /// number is a 0-based slot: 1 shows only Name2, and a number outside 0 to 2 leaves
            /// every name hidden.
            /// </summary>
            public void SetPlayer( int number )
            {
                for( int i = 0; i < m_Players.Length; i++ )
                {
                    if( m_Players[i] != null )
                    {
                        m_Players[i].SetActive( i == number );
                    }
                }
            }

            // 開始はしないでスタンバイ.
            public void InStandby()
            {
                if(m_Tweens == null)
                {
                    return;
                }
                
                NGUITweenList.Group group_in = m_Tweens.GetGroup( 11 );
                if(group_in != null)
                {
                    foreach(UITweener tweener in group_in.tweens)
                    {
                        tweener.ResetToBeginning();
                        tweener.Sample( 0, false );
                    }
                }
            }
            
            public void In()
            {
                if(m_Tweens == null)
                {
                    return;
                }
                
                NGUITweenList.Group group_in = m_Tweens.GetGroup( 11 );
                if(group_in != null)
                {
                    group_in.Play( true, true );
                }
            }
            
            public void Out()
            {
                if(m_Tweens == null)
                {
                    return;
                }
                
                NGUITweenList.Group group_out = m_Tweens.GetGroup( 12 );
                if(group_out != null)
                {
                    group_out.Play( true, true );
                }
            }
            
            /// <summary>
            /// True when there are no tweens, no group 11, or the group reports IsDisable.
            /// </summary>
            public bool IsInEnd()
            {
                if(m_Tweens == null)
                {
                    return true;
                }
                
                NGUITweenList.Group group_in = m_Tweens.GetGroup( 11 );
                if(group_in == null || group_in.IsDisable())
                {
                    return true;
                }
                
                return false;
            }
            
            /// <summary>
            /// True when there are no tweens, no group 12, or the group reports IsDisable.
            /// </summary>
            public bool IsOutEnd()
            {
                if(m_Tweens == null)
                {
                    return true;
                }
                
                NGUITweenList.Group group_out = m_Tweens.GetGroup( 12 );
                if(group_out == null || group_out.IsDisable())
                {
                    return true;
                }
                
                return false;
            }
        }

        /// <summary>
        /// Ranks every player by floored Point, highest first, assigns each a crystal bonus, and
        /// returns the rank and bonus of the player at index. Ties share the better rank because
        /// FindIndex returns the first match: points 120, 80, 80 give ranks 1, 2, 2. Bonuses count
        /// from last place: with validPlayerNum 3 the winner reads rankBonusData[2], and an index
        /// outside the array gives 0.
        /// </summary>
        public int FixRank(int index, int validPlayerNum, int[] rankBonusData, out int bonusNum)
        {
            bonusNum = 0;

            // With no players the result is rank 1 with no bonus.
            if(m_Players == null || m_Players.Length <= 0)
            {
                return 1;
            }
            
            List<int> pointList = new List<int>();
            for(int i=0; i<m_Players.Length; i++)
            {
                pointList.Add( Mathf.FloorToInt(m_Players[i].Point) );
            }
            // Sorts in descending order: the comparer returns (b - a) * 10, which is positive when
            // b is larger, so larger points move to the front.
            pointList.Sort( (a, b) => (int)((b - a) * 10) );
            
            for(int i=0; i<m_Players.Length; i++)
            {
                UIMultiScoreWindow.UIPlayer player = m_Players[i];
                int rank = pointList.FindIndex(o => o == Mathf.FloorToInt(player.Point));
                // Caps the 0-based rank at the last valid place, so any player ranked beyond
                // validPlayerNum shares that place.
                if(rank > (validPlayerNum-1))
                {
                    rank = (validPlayerNum-1);
                }
                // Counts from the bottom: with 3 valid players, rank 0 gives index 2 and the last
                // place gives index 0.
                int bonusCrystalIndex = validPlayerNum - rank - 1;
                int bonus = (bonusCrystalIndex >= 0 && bonusCrystalIndex < rankBonusData.Length) ? rankBonusData[ bonusCrystalIndex ] : 0;

                player.SetRank( rank + 1, bonus );
                player.Bonus = bonus;
            }
            
            // index must be a valid position in m_Players; every player has been ranked by this
            // point.
            bonusNum = m_Players[index].Bonus;
            return m_Players[index].Rank;
        }
        
        /// <summary>
        /// Reveals every player's rank sprite; run it after FixRank has set them.
        /// </summary>
        public void DispRank()
        {
            for(int i=0; m_Players != null && i<m_Players.Length; i++)
            {
                m_Players[i].DispRank();
            }
        }
        
        /// <summary>
        /// Fills the contribution message template by replacing its &lt;rank&gt; and &lt;num&gt;
        /// tokens; rank 2 with 5 crystals puts 2 and 5 in their places.
        /// </summary>
        public void DispScoreText(int rank, int crystalNum)
        {
            if(m_MsgLabel != null)
            {
                string msg = appMessageParam.GetString( appMessageParam.Category.UI, "GameResult", "MultiScore", "contributeMsg" );
                msg = msg.Replace( "<rank>", rank.ToString() );
                msg = msg.Replace( "<num>", crystalNum.ToString() );
                
                m_MsgLabel.text = msg;
            }
            
            // The score text group plays even when the message label is missing.
            NGUITweenList.Group group = m_Tweens.GetGroup( TWEEN_SCORE_TEXT_OPEN );
            if(group != null)
            {
                group.Play( true, true );
            }
        }
        
        /// 貢献度ロールアップ開始.
        public void StartContribute()
        {
            // A player moves straight to idle unless StartAddExtend gave it points earlier.
            for(int i=0; m_Players != null && i<m_Players.Length; i++)
            {
                m_Players[i].StartContribute();
            }
        }
        
        /// <summary>
        /// Plays the tween group that brings in the window's buttons.
        /// </summary>
        public void AppearButtons()
        {
            NGUITweenList.Group group = m_Tweens.GetGroup( TWEEN_MULTI_SCORE_BUTTONS_APPEAR );
            if(group != null)
            {
                group.Play( true, true );
            }
        }
        
        /// <summary>
        /// Fills the reward-details panel under RewardDetails with one wave label and one log row
        /// per entry of waveRanks, contribution ranks, a no-death bonus row and a last-attacker
        /// row. Slot i matches startingPlys[i] or validPlys[i], and a player counts only if
        /// battleInfo has a result for its id. Rows meant to read last are moved to the end of
        /// their parent, and all grids are then repositioned.
        /// </summary>
        public void SetupDetails(appTeamPlayer[] validPlys, appTeamPlayer[] startingPlys, WaveClearInfo[] waveRanks, int[] contributeRanks, int lastAttacker)
        {
            // Without a window root or a RewardDetails child nothing is set up.
            if(m_Root == null)
            {
                return;
            }
            
            GameObject detailsRoot = GameObjectUtil.FindChildAll( m_Root, "RewardDetails", true );
            if(detailsRoot == null)
            {
                return;
            }
            
            appGameParam.BattleInfo battleInfo = appCommon.instance.battleInfo;

            // waveRanks must not be null; its length sets how many wave labels and log rows are
            // made.
            int waveCount = waveRanks.Length;

            GameObject waveLabel = GameObjectUtil.FindChildAll( detailsRoot, "WAVELabel1", true );
            if(waveLabel != null)
            {
                // Copies the WAVELabel1 template waveCount times and renames the copies with two
                // digits: WAVELabel01, WAVELabel02 and so on.
                GameObject[] waveLabels = appUIUtil.DuplicateObject( waveLabel, waveCount );
                for(int i=0; waveLabels != null && i<waveLabels.Length; i++)
                {
                    waveLabels[i].name = "WAVELabel" + (i+1).ToString("00");
                    UILabel label = waveLabels[i].GetComponent<UILabel>();
                    if(label != null && i < waveRanks.Length)
                    {
                        // waveIndex is 0-based, so waveIndex 0 fills <n> with 1.
                        int waveNum = waveRanks[i].waveIndex + 1; 
                        string msg = appMessageParam.GetString( appMessageParam.Category.UI, "GameResult", "MultiScore", "waveCount" );
                        msg = msg.Replace( "<n>", waveNum.ToString() );

                        label.text = msg;
                    }
                }

                // NoDeathLabel and then BossFinishedLabel are moved to the end in that order; if
                // they share a parent, the boss label ends up last with the no-death label just
                // before it, after the wave labels.
                GameObject noDeathLabel = GameObjectUtil.FindChildAll( detailsRoot, "NoDeathLabel", true );
                if(noDeathLabel != null)
                {
                    Transform parent = noDeathLabel.transform.parent;
                    if(parent != null)
                    {
                        // 下にくるように調整.
                        noDeathLabel.transform.SetSiblingIndex( parent.childCount-1 );
                    }
                }

                GameObject bossFinishedLabel = GameObjectUtil.FindChildAll( detailsRoot, "BossFinishedLabel", true );
                if(bossFinishedLabel != null)
                {
                    Transform parent = bossFinishedLabel.transform.parent;
                    if(parent != null)
                    {
                        // 最後に見たいので表示順を一番下にくるように調整
                        bossFinishedLabel.transform.SetSiblingIndex( parent.childCount-1 );
                    }
                }
            }

            // Player1 to Player3 are shown only for a starting player whose id has a result in
            // battleInfo; slots past startingPlys, or with no battleInfo, stay hidden.
            GameObject gridPlayerLabel = GameObjectUtil.FindChildAll( detailsRoot, "GridPlayerLabel", true );
            if(gridPlayerLabel != null)
            {
                for(int i=0; i<3; i++)
                {
                    GameObject player = GameObjectUtil.FindChildAll( gridPlayerLabel, "Player" + ( i+1 ).ToString(), true );
                    if(player != null)
                    {
                        // パーティにキャラがいないので無効にする.
                        bool isActive = false;
                        if( i < startingPlys.Length && battleInfo != null )
                        {
                            int playerId = startingPlys[i].GetId();
                            appGameParam.BattleInfo.PlayerResult playerResult = battleInfo.GetPlayerResult( playerId );
                            isActive = ( playerResult != null );
                        }
                        player.SetActive( isActive );
                    }
                }
            }

            // Slots past validPlys are hidden. The others take contributeRanks in turn through
            // idx, each a 1-based rank, so the first shown slot with contributeRanks[0] = 1 gets
            // RANK_SPRITE[0].
            GameObject gridBossDamage = GameObjectUtil.FindChildAll( detailsRoot, "GridBossDamage", true );
            if(gridBossDamage != null)
            {
                int idx = 0;
                for( int i = 0; i < 3; i++ )
                {
                    GameObject playerRank = GameObjectUtil.FindChildAll( gridBossDamage, "Player" + ( i + 1 ).ToString("00") + "Rank", true );
                    if(playerRank != null)
                    {
                        if(i >= validPlys.Length)
                        {
                            playerRank.SetActive( false );
                        }
                        else
                        {
                            UISprite sprite = playerRank.GetComponent<UISprite>();
                            if(sprite != null)
                            {
                                // 貢献度ロールアップ後に参照するので、セットした順番に表示する.
                                if(idx < contributeRanks.Length)
                                {
                                    sprite.spriteName = RANK_SPRITE[contributeRanks[idx]-1];
                                    ++idx;
                                }
                            }
                        }

                    }
                }
            }

            GameObject resultLogWave = GameObjectUtil.FindChildAll( detailsRoot, "ResultLogWAVE1", true );
            if(resultLogWave != null)
            {
                // Makes one log row per wave, each placed under the template's parent with the
                // template's local transform so the grid sets its final position.
                GameObject[] resultLogWaves = appUIUtil.DuplicateObject( resultLogWave, waveRanks.Length );
                for( int i = 0; resultLogWaves != null && i < resultLogWaves.Length; i++ )
                {
                    resultLogWaves[i].name = "ResultLogWAVE" + ( i + 1 ).ToString("00");
                    resultLogWaves[i].transform.parent = resultLogWave.transform.parent;
                    resultLogWaves[i].transform.localPosition = resultLogWave.transform.localPosition;
                    resultLogWaves[i].transform.localScale = resultLogWave.transform.localScale;
                    resultLogWaves[i].transform.localRotation = resultLogWave.transform.localRotation;

                    // A wave without playerRanks uses an empty array, so its rank sprites keep the
                    // sprite they were copied with.
                    int[] nowWaves = ( i < waveRanks.Length && waveRanks[i].playerRanks != null) ? waveRanks[i].playerRanks : new int[0];

                    for (int j = 0; j < 3; j++)
                    {
                        GameObject playerRank = GameObjectUtil.FindChildAll(resultLogWaves[i], "Player" + (j+1).ToString("00") + "Rank", true);
                        if( playerRank == null)
                        {
                            continue;
                        }

                        if( j >= validPlys.Length )
                        {
                            playerRank.SetActive(false);
                        }
                        else
                        {
                            UISprite s = playerRank.GetComponent<UISprite>();
                            if( s != null && j<nowWaves.Length )
                            {
                                // playerRanks holds 1-based ranks; 0 or a value past RANK_SPRITE
                                // leaves the sprite unchanged.
                                int rankIndex = nowWaves[j] - 1;
                                if(rankIndex >= 0 && rankIndex < appGameResultWindowView.RANK_SPRITE.Length)
                                {
                                    s.spriteName = appGameResultWindowView.RANK_SPRITE[rankIndex];
                                }
                            }
                        }                        
                    }
                }
            }

            // Each PlayerNNNoDeath label shows the quest's no-death bonus when that player's dead
            // count is 0 or less, and 0 otherwise; players without a result are hidden. If no
            // starting player had a result, the row and its NoDeathLabel heading are hidden. The
            // row is then moved last, ahead of the boss row, which is moved after it.
            GameObject resultLogNoDeath = GameObjectUtil.FindChildAll( detailsRoot, "ResultLogNoDeath", true );
            if(resultLogNoDeath != null)
            {
                bool isValid = false;
                for(int i=0; i<3; i++)
                {
                    UILabel noDeathLabel = GameObjectUtil.FindChildComponentAll<UILabel>( resultLogNoDeath, "Player" + ( i+1 ).ToString("00") + "NoDeath", true );
                    if( noDeathLabel == null )
                    {
                        continue;
                    }
                    
                    if(i >= startingPlys.Length || startingPlys[i] == null)
                    {
                        noDeathLabel.gameObject.SetActive( false );    
                    }
                    else
                    {
                        int playerId = startingPlys[i].GetId();
                        appGameParam.BattleInfo.PlayerResult playerResult = ( battleInfo != null ) ? battleInfo.GetPlayerResult( playerId ) : null;
                        if(playerResult == null)
                        {
                            noDeathLabel.gameObject.SetActive( false );    
                        }
                        else
                        {
                            // battleInfo is non-null here because the result was found through it.
                            appStageParam.QuestData quest = battleInfo.questData;
                            int noDeathBonus = ( playerResult.dead <= 0 && quest != null ) ? quest.GetNoDeathBonus() : 0;
                            noDeathLabel.text = noDeathBonus.ToString();

                            isValid = true;
                        }
                    }
                }
                
                if( !isValid )
                {
                    resultLogNoDeath.SetActive( false );

                    GameObject noDeathLabel = GameObjectUtil.FindChildAll( detailsRoot, "NoDeathLabel", true );
                    if(noDeathLabel != null)
                    {
                        noDeathLabel.SetActive( false );
                    }
                }
                
                Transform parent = resultLogNoDeath.transform.parent;
                if(parent != null)
                {
                    // 下にくるように調整.
                    resultLogNoDeath.transform.SetSiblingIndex( parent.childCount-1 );
                }
            }
            
            // Shows only the NameN under detailsRoot whose starting player's id equals
            // lastAttacker. Draw is shown instead when no starting player with a result matches.
            // This row is moved last after the no-death row, so with a shared parent it ends up at
            // the very end.
            GameObject resultLogBossFinished = GameObjectUtil.FindChildAll( detailsRoot, "ResultLogBossFinished", true );
            if(resultLogBossFinished != null)
            {
                bool isValid = false;
                for(int i=0; i<3; i++)
                {
                    GameObject player = GameObjectUtil.FindChildAll( detailsRoot, "Name" + (i+1).ToString(), true );
                    if(player != null)
                    {
                        if(i >= startingPlys.Length || startingPlys[i] == null)
                        {
                            player.SetActive( false );
                        }
                        else
                        {
                            int playerId = startingPlys[i].GetId();
                            appGameParam.BattleInfo.PlayerResult playerResult = ( battleInfo != null ) ? battleInfo.GetPlayerResult( playerId ) : null;
                            if(playerResult == null)
                            {
                                player.SetActive( false );
                            }
                            else
                            {
                                if( playerId == lastAttacker )
                                {
                                    player.SetActive( true );
                                    isValid = true;
                                }
                                else
                                {
                                    player.SetActive( false );
                                }
                            }
                        }
                    }
                }

                GameObject draw = GameObjectUtil.FindChildAll( detailsRoot, "Draw", true );
                if(draw != null)
                {
                    draw.SetActive( !isValid );
                }

                Transform parent = resultLogBossFinished.transform.parent;
                if(parent != null)
                {
                    // 下にくるように調整.
                    resultLogBossFinished.transform.SetSiblingIndex( parent.childCount-1 );
                }
            }
            
            // Repositions every grid under the window root, inactive ones included, so the copied
            // rows and the new child order are laid out.
            UIGrid[] grids = m_Root.GetComponentsInChildren<UIGrid>( true );
            for(int i = 0; grids != null && i < grids.Length; i++)
            {
                grids[i].Reposition();
            }
        }

        /// <summary>
        /// List overload that copies each list to an array and forwards; none of the lists may be
        /// null.
        /// </summary>
        public void SetupDetails(List<appTeamPlayer> validPlys, List<appTeamPlayer> startingPlys, List<WaveClearInfo> waveRankList, int[] contributeRanks, int lastAttacker)
        {
            SetupDetails( validPlys.ToArray(), startingPlys.ToArray(), waveRankList.ToArray(), contributeRanks, lastAttacker );
        }
        
        /// <summary>
        /// Rewinds the open-details tweens to their first frame without playing them, so the panel
        /// waits at the start of its open animation until OpenDetails.
        /// </summary>
        public void StandbyDetails()
        {
            NGUITweenList.Group group = m_Tweens.GetGroup( TWEEN_OPEN_DETAILS );
            if(group != null)
            {
                foreach(UITweener tween in group.tweens)
                {
                    tween.ResetToBeginning();
                    tween.Sample( 0f, false );
                }
            }
        }
        
        /// <summary>
        /// Ignored when the panel is already open. Otherwise it plays the open group, samples it at
        /// 0 so the first frame applies at once, and marks the panel open.
        /// </summary>
        public void OpenDetails()
        {
            if(m_IsDetailsOpen)
            {
                return;
            }
            
            NGUITweenList.Group group = m_Tweens.GetGroup( TWEEN_OPEN_DETAILS );
            if(group != null)
            {
                group.Play( true, true );
                group.Sample( 0f );
            }
            
            m_IsDetailsOpen = true;
        }
        
        /// <summary>
        /// Mirror of OpenDetails: ignored unless the panel is open, then plays the close group from
        /// its first frame and clears the flag.
        /// </summary>
        public void CloseDetails()
        {
            if(!m_IsDetailsOpen)
            {
                return;
            }
            
            NGUITweenList.Group group = m_Tweens.GetGroup( TWEEN_CLOSE_DETAILS );
            if(group != null)
            {
                group.Play( true, true );
                group.Sample( 0f );
            }
            
            m_IsDetailsOpen = false;
        }
        
        /// <summary>
        /// Applies the same speed multiplier to every player's roll-up; a running roll-up uses it
        /// from its next frame.
        /// </summary>
        public void SetSpeedRate(float rate)
        {
            if(m_Players != null)
            {
                foreach(UIMultiScoreWindow.UIPlayer player in m_Players)
                {
                    player.DeltaSpeedRate = rate;
                }
            }
        }
        
        /// <summary>
        /// True only when every player is in init or idle; with no players it is true.
        /// </summary>
        public bool IsExtendEnd()
        {
            
            for(int i=0; m_Players != null && i<m_Players.Length; i++)
            {
                if(!m_Players[i].IsExtendEnd)
                {
                    return false;
                }
            }
            
            return true;
        }
    }

    private partial class UIScoreWindow
    {
        /// <summary>Tween groups of the window itself, played when the state opens it (the first user group).</summary>
        public enum UIID { WINDOW_IN = 10 }

        /// <summary>
        /// Tween group ids for the challenge part: in, start and result.
        /// </summary>
        private const int TWEEN_CHALLENGE_IN = 41;
        private const int TWEEN_CHALLENGE_START = 42;
        private const int TWEEN_CHALLENGE_RESULT = 43;

        private UICrystal m_CrystalNormal;
        private UICrystal m_CrystalNoContinue;
        private UICrystal m_CrystalSpeed;

        /// <summary>
        /// Root objects of the normal, no-continue, speed-clear and challenge parts of the score
        /// window.
        /// </summary>
        private GameObject m_NormalRoot;
        private GameObject m_NoContinueRoot;
        private GameObject m_SpeedClearRoot;
        private GameObject m_ChallengeRoot;

        /// <summary>
        /// Tween list and button for the challenge part.
        /// </summary>
        private NGUITweenList m_ChallengeTween;
        private UIButton m_BtnChallenge;
    }
}
