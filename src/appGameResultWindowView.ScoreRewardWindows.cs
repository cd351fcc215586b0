/*
 * Builds and drives the parts of the result screen: the score crystals and their challenge
 * animation, a shine gauge with a percentage readout, the reward detail list, and one cell per
 * reward. Each constructor takes a root object and the result InitParams, finds its children by
 * name, and sets their first content and visibility. After that the owning view requests changes
 * and calls Update every frame. It then polls methods such as IsChallengeInEnd or IsIdle to learn
 * when an animation has finished. The detail window passes its gold label object and its AddGold
 * method to every reward cell, so coin rewards add to the gold total shown.
 */
using UnityEngine;

//----------------------------------
// リザルト画面の View 処理.
//----------------------------------
public partial class appGameResultWindowView : appUIWindowViewBase
{
	//=========================================================
	// スコア画面
	//=========================================================
	partial class UIScoreWindow
	{
		/// <summary>
		/// Looks up the Normal, NoContinue and Speed sections under root. For each section it
		/// finds, it wraps the Crystal child and gives it the rarity of the matching param entry
		/// when that entry is non-null. A section that is not found leaves its fields null, so the
		/// getters below can return null.
		/// </summary>
		public UIScoreWindow( GameObject root, UIGameResultWindow.InitParams param )
		{
			GameObject obj = GameObjectUtil.FindChildAll( root, "Normal", true );
			if( obj != null ) {
				m_CrystalNormal = new UICrystal( GameObjectUtil.FindChildAll( obj, "Crystal", true ) );
				if( m_CrystalNormal != null && param.normal != null ) {
					m_CrystalNormal.SetRarity( param.normal.rarity );
				}
				m_NormalRoot = obj;
			}
			obj = GameObjectUtil.FindChildAll( root, "NoContinue", true );
			if( obj != null ) {
				m_CrystalNoContinue = new UICrystal( GameObjectUtil.FindChildAll( obj, "Crystal", true ) );
				if( m_CrystalNoContinue != null && param.noContinue != null ) {
					m_CrystalNoContinue.SetRarity( param.noContinue.rarity );
				}
				m_NoContinueRoot = obj;
			}
			obj = GameObjectUtil.FindChildAll( root, "Speed", true );
			if( obj != null ) {
				m_CrystalSpeed = new UICrystal( GameObjectUtil.FindChildAll( obj, "Crystal", true ) );
				if( m_CrystalSpeed != null && param.speedClear != null ) {
					m_CrystalSpeed.SetRarity( param.speedClear.rarity );
				}
				m_SpeedClearRoot = obj;
			}

			// それぞれのOBJ切り替え.
			if( m_CrystalNoContinue != null ) {
				m_CrystalNoContinue.Root.SetActive( param.noContinue != null );
			}
			if( m_CrystalSpeed != null ) {
				m_CrystalSpeed.Root.SetActive( param.speedClear != null );
			}

			// チャレンジクリスタル画像.
			m_ChallengeRoot = GameObjectUtil.FindChildAll( root, "CrystalChallenge", true );
			// Without a CrystalChallenge child the tween list and button stay null. PlayTween then
			// does nothing and every IsChallenge...End check returns true at once, so a caller
			// polling them does not wait.
			if( m_ChallengeRoot != null ) {
				// チャレンジ演出用TWEEN、ボタン.
				m_ChallengeTween = new NGUITweenList();
				m_ChallengeTween.Initialize( m_ChallengeRoot, true );

				// チャレンジボタン.
				m_BtnChallenge = GameObjectUtil.FindChildComponentAll<UIButton>( m_ChallengeRoot, "Btn_StartShine", true );
			}
		}

		public UICrystal NormalCrystal { get { return m_CrystalNormal; } }
		public UICrystal NoContinueCrystal { get { return m_CrystalNoContinue; } }
		public UICrystal SpeedCrystal { get { return m_CrystalSpeed; } }
		public GameObject NormalRoot { get { return m_NormalRoot; } }
		public GameObject NoContinueRoot { get { return m_NoContinueRoot; } }
		public GameObject SpeedClearRoot { get { return m_SpeedClearRoot; } }


		//===========================================================

		/// <summary> クリスタルチャレンジのクリスタルを表示 </summary>
		public void InCrystalChallenge()
		{
			if( m_ChallengeRoot != null ) {
				m_ChallengeRoot.SetActive( true );
			}
			// In中
			PlayTween( TWEEN_CHALLENGE_IN );
		}
		/// <summary> クリスタルチャレンジスタートできる状態を表示 </summary>
		public void StartCrystalChallenge()
		{
			PlayTween( TWEEN_CHALLENGE_START );
		}

		/// <summary> 指定TWEENを再生 </summary>
		private void PlayTween( int twGrp )
		{
			// A missing tween list or group makes the call do nothing.
			if( m_ChallengeTween == null ) {
				return;
			}
			NGUITweenList.Group grp = m_ChallengeTween.GetGroup( twGrp );
			if( grp != null ) {
				grp.Play( true );
			}
		}

		/// <summary> ボタンのenable指定 </summary>
		public void SetButtonEnable( bool isEnable )
		{
			if( m_BtnChallenge != null ) {
				m_BtnChallenge.isEnabled = isEnable;
			}
		}

		/// <summary> クリスタルチャレンジIn演出が終了しているか </summary>
		public bool IsChallengeInEnd() { return ( IsPlayTween( TWEEN_CHALLENGE_IN ) ); }
		/// <summary> クリスタルチャレンジスタートが終了しているか </summary>
		public bool IsChallengeStartEnd() { return ( IsPlayTween( TWEEN_CHALLENGE_START ) ); }
		/// <summary> クリスタルチャレンジ結果が終了しているか </summary>
		public bool IsChallengeResultEnd() { return ( IsPlayTween( TWEEN_CHALLENGE_RESULT ) ); }

		/// <summary>
		/// Returns true, read as finished, when there is no tween list, when the group id is
		/// absent, or when the group reports IsDisable. It returns false only while the group
		/// exists and is not disabled.
		/// </summary>
		private bool IsPlayTween( int twGrp )
		{
			if( m_ChallengeTween == null ) {
				return ( true );
			}
			NGUITweenList.Group grp = m_ChallengeTween.GetGroup( twGrp );

			// 指定が無かったらおわり.
			if( grp == null || grp.IsDisable() ) {
				return ( true );
			}
			// それ以外はまだ.
			return ( false );
		}
	}

	/// <summary>
	/// Fills a gauge toward a target rate and shows it as a three-digit percentage. A small state
	/// machine does the work, and it advances only while Update is called each frame; Start and
	/// Election just request states.
	/// </summary>
	class UIRewardShineWindow
	{
		/// <summary>
		/// Fill speed in gauge units per second of sysTimerManager.DeltaTime; at 0.5, going from 0
		/// to 1 takes two seconds.
		/// </summary>
		private const float GRAPH_DELTA = 0.5f;
		private const int TWEEN_SUCCESS = 40;
		private const int TWEEN_CHALLENGE = 41;

		private UISprite		m_Graph			= null;
		/// <summary>
		/// m_NowRate is the rate on display and grows each extend frame; m_TagRate is where it
		/// stops, and SetTargetRate keeps it within 0 to 1.
		/// </summary>
		private float			m_NowRate		= 0f;
		private float			m_TagRate		= 0f;
		/// <summary>
		/// Slot 0 holds the hundreds digit, slot 1 the tens and slot 2 the ones, matching the
		/// Contribution100/010/001 lookups in the constructor.
		/// </summary>
		private UISprite[]		m_Value			= new UISprite[3];
		private GameObject		m_Success		= null;
		private sysStateMachine	m_State			= null;
		private NGUITweenList	m_Tweens		= null;
		
		public UIRewardShineWindow( GameObject root )
		{
			m_Graph = GameObjectUtil.FindChildComponentAll<UISprite>( root, "Gauge", true );
			m_Success = GameObjectUtil.FindChildAll( root, "Success", true );
			// value runs 100, 10, 1, and ToString("000") turns these into "100", "010" and "001"
			// for the child names.
			int value = 100;
			for( int i = 0;i < m_Value.Length;i++ ) {
				m_Value[i] = GameObjectUtil.FindChildComponentAll<UISprite>( root, "Contribution" + value.ToString( "000" ), true );
				value /= 10;
			}
			if( m_Success != null ) {
				m_Success.SetActive( false );
			}
				
			// init and idle have no handlers. Reset starts in init, so nothing animates until
			// Start or Election requests a state.
			m_State = new sysStateMachine();
			m_State.AddState( "init" );
			m_State.AddState( "idle" );
			m_State.AddState( "extend", new sysStateMachine.StateMethod(StateExtend_Begin), new sysStateMachine.StateMethod(StateExtend_Main));
			m_State.AddState( "election", new sysStateMachine.StateMethod(StateElection_Begin), new sysStateMachine.StateMethod(StateElection_Main));
			m_State.Reset("init");
			
			m_Tweens = new NGUITweenList();
			m_Tweens.Initialize( root, true );
		}

		public void Update()
		{
			if( m_State != null ) {
				m_State.Update();
			}
		}

		private void StateExtend_Begin(sysStateMachine state)
		{
			if( m_Tweens != null ) {
				NGUITweenList.Group grp = m_Tweens.GetGroup( TWEEN_CHALLENGE );
				if( grp != null ) {
					grp.Play( true );
				}
			}
		}

		/// <summary>
		/// Each frame adds DeltaTime times GRAPH_DELTA. Once the sum passes the target it is set
		/// back to the target and the machine goes idle. Example: now 0.40, target 0.45, DeltaTime
		/// 0.2 gives 0.50, which is cut back to 0.45.
		/// </summary>
		private void StateExtend_Main(sysStateMachine state)
		{
			SetNowRate( m_NowRate + GRAPH_DELTA * sysTimerManager.DeltaTime );
			if( m_NowRate > m_TagRate ) {
				SetNowRate( m_TagRate );
				state.RequestState( "idle" );
			}
		}

		private void StateElection_Begin(sysStateMachine state)
		{
			if( m_Success != null ) {
				m_Success.SetActive( true );
			}
			if( m_Tweens != null ) {
				NGUITweenList.Group grp = m_Tweens.GetGroup( TWEEN_SUCCESS );
				if( grp != null ) {
					grp.Play( true );
				}
			}
		}

		/// <summary>
		/// Stays in election until the success tween group reports IsDisable, and only then
		/// requests idle.
		/// </summary>
		private void StateElection_Main(sysStateMachine state)
		{
			if( m_Tweens != null ) {
				NGUITweenList.Group grp = m_Tweens.GetGroup( TWEEN_SUCCESS );
				if( grp != null && grp.IsDisable() ) {
					state.RequestState( "idle" );
				}
			}
		}

		public void Start()
		{
			m_State.RequestState( "extend" );
		}
		public void Election()
		{
			m_State.RequestState( "election" );
		}
		
		//----------------

		public void SetNowRate( float rate )
		{
			// The rate reaches the gauge and the digits unclamped; only SetTargetRate clamps.
			float fillAmount = rate;

			if( m_Graph != null ) {
				m_Graph.fillAmount = fillAmount;
			}
			// 加算中のレート.
			m_NowRate = fillAmount;
			SetValue( m_NowRate );
		}

		public void SetTargetRate( float rate )
		{
			// 0%〜100%でクランプ.
			rate = Mathf.Clamp01( rate );
			m_TagRate = rate;
		}

		/// <summary>
		/// Sets only the internal rate, not the gauge or the digits. During extend, the next frame
		/// with a positive DeltaTime pushes m_NowRate past the target, which sets the display to
		/// the target and moves to idle.
		/// </summary>
		public void ForceEnd()
		{
			m_NowRate = m_TagRate;
		}

		//----------------

		public void SetValue( float value )
		{
			// Converts the rate to a truncated percent: 0.427 becomes 42 and the format "042", so
			// the three slots get the digits 0, 4 and 2.
			int val = (int)(value * 100);
			string format = val.ToString( "000" );
			for( int i = 0;i < format.Length;i++ ) {
				if( m_Value[i] != null ) {
					m_Value[i].spriteName = "Result_kagayaki_num_" + format[i];
				}
			}
			// Hides leading zeros. Example: displayFormat "42" has length 2, and slot i shows only
			// when 3 - i <= 2, so the hundreds slot is hidden. 0.05 shows only the ones slot, and
			// 1.0 shows all three.
			int displayVal = Mathf.Clamp( val, 0, 100 );
			string displayFormat = displayVal.ToString();
			for( int i = 0;i < format.Length;i++ ) {
				if( i < m_Value.Length && m_Value[i] != null ) {
					m_Value[i].gameObject.SetActive( m_Value.Length - i <= displayFormat.Length );
				}
			}
		}

		/// <summary>
		/// States are compared by name, so these strings must match the names registered in the
		/// constructor.
		/// </summary>
		public bool IsIdle() { return m_State.GetCurrentStateName() == "idle"; }
		public bool IsExtend() { return m_State.GetCurrentStateName() == "extend"; }
	}

	/// <summary>
	/// Holds the reward list of the result screen. It covers the mission, EXP and gold labels,
	/// crown bonus multipliers, one UIItem per reward, evolution material rows, and a scroll view
	/// that moves as crystals are opened.
	/// </summary>
	class UIRewardDetailWindow
	{
		/// <summary>Tween groups of the window itself, played when the state opens it (the first user group).</summary>
		public enum UIID { WINDOW_IN = 10 }

		private const int TWEEN_CRYSTAL_CHALLENGE = 50;
		private const int TWEEN_NEW_RECORD = 30;

		private UILabel		m_Mission		= null;
		private UILabel		m_Exp			= null;
		private UILabel		m_Gold			= null;
		private UIItem[]	m_Items			= null;
		
		private GameObject			m_EvolutionRoot = null;
		private UIScrollViewExt		m_ScrollView	= null;
		private UnityEngine.Collider2D				m_ScrollCollider;
		private SpringPanel			m_SpringPanel	= null;	// 移動終了検知用.
		private UIGrid				m_RewardsGrid	= null;	// クリスタルをめくった行を計算する用.
		
		private GameObject			m_NewRecord		= null;
		private GameObject			m_CoinsRoot		= null;
		private GameObject			m_CoinGather	= null;

		private int					m_GoldValue		= 0;

		private NGUITweenList		m_Tweens		= null;

		/// <summary>
		/// rewards must be non-null here, because its Length sizes m_Items even when there are no
		/// rewards.
		/// </summary>
		public UIRewardDetailWindow( GameObject root, UIGameResultWindow.InitParams initParams )
		{
			var rewards		= initParams.rewards;
			var evolutions	= initParams.evolutions;
			
			m_Mission = GameObjectUtil.FindChildComponentAll<UILabel>( root, "MissionLabel", true );
			m_Exp = GameObjectUtil.FindChildComponentAll<UILabel>( root, "EXPNumberLabel", true );
			m_Gold = GameObjectUtil.FindChildComponentAll<UILabel>( root, "GoldNumberLabel", true );
			m_NewRecord = GameObjectUtil.FindChildAll( root, "NewTimeRecod", true );
			m_CoinsRoot = GameObjectUtil.FindChildAll( root, "Coins", true );
			// The gold label's object is handed to every UIItem together with AddGold as its
			// finish callback.
			m_CoinGather = m_Gold != null ? m_Gold.gameObject : null;

			SetupClearTime
			(
				GameObjectUtil.FindChildComponentAll<UILabel>( root, "ClearTimeValueLabel", true ),
				initParams.clearTime
			);

			SetupExpBonus
			(
				GameObjectUtil.FindChildAll( root, "EXPBonus", true ),
				initParams.isMulti,
				initParams.isHost
			);
			SetupGoldBonus( GameObjectUtil.FindChildAll( root, "GoldBonus", true ) );

			GameObject rewardTitle = GameObjectUtil.FindChildAll( root, "RewardTitle", true );
			if( rewardTitle != null ) {
				// Walks the children Item01, Item02, and so on under RewardTitle until one is
				// missing. With no evolutions every slot is hidden. Otherwise every slot is shown,
				// and slot idx is filled from evolutions[idx - 1] when that index exists; slots
				// past the end keep their scene content.
				int idx = 1;
				GameObject ev = GameObjectUtil.FindChildAll( rewardTitle, "Item" + idx.ToString( "00" ), true );
				while( ev != null ) {
					if( evolutions == null || evolutions.Length <= 0 ) {
						ev.SetActive( false );
					} else {
						ev.SetActive( true );

						if( idx - 1 < evolutions.Length ) {
							appItemParam.EvolutionData	data = appItemParam.GetEvolutionData( evolutions[idx - 1].id ) as appItemParam.EvolutionData;
							if( data != null ) {
								UISprite sprite = GameObjectUtil.FindChildComponentAll<UISprite>( ev, "Sprite", true );
								if( sprite != null ) {
									sprite.spriteName = data.GetUiThumbnail();
								}
							}

							UILabel numText = GameObjectUtil.FindChildComponentAll<UILabel>( ev, "ItemName", true );
							if( numText != null ) {
								numText.text = appMessageParam.GetString( appMessageParam.Category.ITEM, evolutions[idx - 1].id.ToString(), "base", "name" );
							}

							numText = GameObjectUtil.FindChildComponentAll<UILabel>( ev, "Label", true );
							if( numText != null ) {
								numText.text = evolutions[idx - 1].ToString();
							}	
						}
					}

					idx++;
					ev = GameObjectUtil.FindChildAll( rewardTitle, "Item" + idx.ToString( "00" ), true );
				}
			}

			//------------------------------------------------------------

			GameObject		item	= null;
			GameObject[]	objs	= null;
			// One UIItem per reward: the Items template is duplicated rewards.Length times, and
			// the copies are renamed Items01, Items02, and so on, in reward order.
			m_Items					= new UIItem[rewards.Length];

			item = GameObjectUtil.FindChildAll( root, "Items", true );
			if( item != null ) {
				objs = appUIUtil.DuplicateObject( item, rewards.Length );
				for( int i = 0;objs != null && i < objs.Length;i++ ) {
					objs[i].name = "Items" + (i + 1).ToString( "00" );
					// Each item gets the coins root, the gold label object and AddGold, so any
					// amount passed to that callback is added to this window's gold total.
					UIItem tmp	= new UIItem( objs[i], rewards[i], m_CoinsRoot, m_CoinGather, AddGold );
					m_Items[i]	= tmp;
				}
			}

			// 時間ランク.
			UISprite timeRank = GameObjectUtil.FindChildComponentAll<UISprite>( root, "TimeRankSprite", true );
			if( timeRank != null ) {
				// 表示はスピードクリアだけ.
				// マルチ, ボーナスバトル, コンティニューしていたら表示しない.
				bool isEnable = !initParams.isMulti && !initParams.isBonus && !initParams.isContinue;
				timeRank.gameObject.SetActive( isEnable );
				// The rank sprite is set even when the rank is hidden.
				timeRank.spriteName = appUIUtil.GetSpeedClearRankSpriteNameInResult( initParams.speedClearRank );
			}

			// 臨戦進化リストのスクロール関連.
			m_EvolutionRoot	= GameObjectUtil.FindChildAll				( root, "EvolutionRoot", true );
			m_ScrollView	= GameObjectUtil.FindChildComponentAll<UIScrollViewExt>	( root, "ScrollView", true );
			m_ScrollCollider = GameObjectUtil.FindChildComponentAll<UnityEngine.Collider2D>	( root, "ScrollCollider", true );
			if( m_ScrollView != null ) {
				m_RewardsGrid = GameObjectUtil.FindChildComponentAll<UIGrid>( m_ScrollView, "GridReards", true );
			}
			// コライダは外す.
			if( m_ScrollCollider != null ) {
				// The collider stays off until EndDirection, which turns it back on only when the
				// scroll view can move vertically.
				m_ScrollCollider.enabled = false;
			}

			SetupEvolutionItems	( evolutions );

			// replace when anchor changes.
			UIGrid[] arrGrids = root.GetComponentsInChildren<UIGrid>();
			if( arrGrids != null ) {
				foreach( var grid in arrGrids ) {
					grid.Reposition();
				}
			}

			// record tween.
			m_Tweens = new NGUITweenList();
			m_Tweens.Initialize( root, true );
		}

		/// <summary> Tweenグループ取得用 </summary>
		public NGUITweenList TweenList
		{
			get { return ( m_Tweens ); }
		}

		private void SetupClearTime( UILabel label, float time )
		{
			// Truncates to hundredths, formats with three integer digits, then swaps the point for
			// a colon: 83.456 gives 8345, then 83.45, then "083.45", then "083:45".
			string times = (Mathf.FloorToInt( time * 100 ) * 0.01f).ToString( "000.00" );
			times = times.Replace( ".", ":" );

			appUIUtil.SetLabelText( label, times );
		}

		private void SetupExpBonus( GameObject root, bool isMulti, bool isHost )
		{
			if( root == null ) {
				return;
			}

			bool	isValid	= false;
			// The crown EXP_BONUS value is a percentage. 10 gives 1.10, which is shown; 0 gives
			// 1.00, which is below the 1.01 threshold and hides the bonus.
			var baseBonus	= (1f + appPlayerPrefs.GetCrownAbilityValue( appCrownParam.AbilityType.EXP_BONUS ) * 0.01f);
			isValid 		= ( 1.01f <= baseBonus );

			// Multiplayer guests scale by MULTI_GUEST_EXP as a percentage: 150 with a base of 1.10
			// gives 1.65, shown as "x1.65". In this branch any positive result is shown, even one
			// below 1.01.
			if( isMulti && !isHost ) {
				var multiplier = ( appPlayerPrefs.GetCrownAbilityValue( appCrownParam.AbilityType.MULTI_GUEST_EXP ) * 0.01f );
				baseBonus  = ( baseBonus <= 0f ) ? ( multiplier ) : ( baseBonus * multiplier );
				isValid	   = ( 0f < baseBonus );
			}

			if( isValid == false ) {
				root.SetActive( false );
				return;
			}

			UILabel	label 	= GameObjectUtil.FindChildComponentAll<UILabel>( root, "EXPBonusNumberLabel", true );
			string	number	= "x" + baseBonus.ToString( "0.00" );

			appUIUtil.SetLabelText( label, number );
		}

		private void SetupGoldBonus( GameObject root )
		{
			if( root == null ) {
				return;
			}

			int		crownValue	= appPlayerPrefs.GetCrownAbilityValue( appCrownParam.AbilityType.GOLD_BONUS );
			// Shown only for a positive crown GOLD_BONUS value; a value of 20 is displayed as
			// "x1.20".
			bool	isValid		= ( 0 < crownValue );

			if( isValid == false ) {
				root.SetActive( false );
				return;
			}

			UILabel	label 	= GameObjectUtil.FindChildComponentAll<UILabel>( root, "GoldBonusNumberLabel", true );
			string	number	= "x" + ( 1f + crownValue * 0.01f ).ToString( "0.00" );

			appUIUtil.SetLabelText( label, number );
		}

		public void Release()
		{
			if( m_Items != null ) {
				foreach( var item in m_Items ) {
					item.Release();
				}
			}
		}
		public void Update( bool isAnimHighSpeed )
		{
			// Passes the per-frame tick to every item, which advances its chara icon and its coin
			// controller; isAnimHighSpeed is passed on unchanged.
			if( m_Items != null ) {
				foreach( var item in m_Items ) {
					item.Update( isAnimHighSpeed );
				}
			}
		}

		//---------------------------------------------------------

		public void SetMission( string value )
		{
			if( m_Mission != null ) {
				m_Mission.text = value;
			}
		}
		public void SetExp( int value )
		{
			if( m_Exp != null ) {
				m_Exp.text = value.ToString();
			}
		}
		public void SetGold( int value )
		{
			m_GoldValue = value;
			if( m_Gold != null ) {
				m_Gold.text = appUIUtil.GetCommaValueString( value );
			}
		}
		public void AddGold( int value )
		{
			// Adds to the value last given to SetGold, not to the label text: after SetGold(100),
			// AddGold(50) stores 150 and shows "150".
			value += m_GoldValue;
			SetGold( value );
		}

		public void SetupEvolutionItems( UIGameResultWindow.InitParams.EvolutionItem[] evols )
		{
			if( m_EvolutionRoot == null ) {
				return;
			}
			// Walks every known evolution data entry, not the evols passed in. An entry whose
			// thumbnail name matches a child of m_EvolutionRoot is shown only if evols contains
			// its id, and num counts the rows shown.
			var dic	= appItemParam.evolutionDatas;
			if( dic == null ) {
				return;
			}
			var num = 0;
			foreach( var pair in dic ) {
				if( pair.Value == null ) {
					continue;
				}

				var resname = pair.Value.GetUiThumbnail();
				var results	= GameObjectUtil.FindChildAll( m_EvolutionRoot, resname, true ) as GameObject;
				if( results == null ) {
					continue;
				}

				if( evols == null || evols.Length <= 0 ) {
					results.SetActive( false );
					continue;
				}
				results.SetActive( true );

				var evoItem = System.Array.Find( evols, o => o.id == pair.Value.GetIdToInt() );
				if( evoItem == null ) {
					results.SetActive( false );
					continue;
				}

				UILabel	label 		= GameObjectUtil.FindChildComponentAll<UILabel>( results, "ItemName", true );
				UILabel	countLabel 	= GameObjectUtil.FindChildComponentAll<UILabel>( results, resname + "_cnt", true );

				if( label != null ) {
					label.text = pair.Value.GetName();
				}
				if( countLabel != null ) {
					countLabel.text = "x " + evoItem.num;
				}

				++num;
			}

			var grid	= GameObjectUtil.FindChildComponentAll<UIGrid>( m_EvolutionRoot, "GridItems", true );
			var widget	= m_EvolutionRoot.GetComponent<UIWidget>();
			if( grid != null && widget != null ) {
				// With no rows the area is 40 high. Otherwise the row count is num / maxPerLine +
				// 1, each row cellHeight tall: with maxPerLine 4, num 3 gives 1 row and num 5
				// gives 2.
				if( num <= 0 ) {
					widget.height = 40;
				} else {
					var offset = num / grid.maxPerLine + 1;
					widget.height = (int)grid.cellHeight * offset;
				}
			}
		}
		/// <summary>
		/// クリスタルをめくった時.
		/// </summary>
		/// <param name="num">Number.</param>
		/// <param name="max">Max.</param>
		public void OpenCristal( int num, int max )
		{
			if( m_RewardsGrid == null ) {
				return;
			}
			int lenMax = m_RewardsGrid.maxPerLine;
			// Activeの数が列に詰まるまではスクロールをしないと思ってなさそう.
			if( num < lenMax ) {
				return;
			}

			// Scrolls by a fixed -5.5 each time num lands on a multiple of maxPerLine. With
			// maxPerLine 5, opening the 5th, 10th and 15th crystals scrolls, and the others do
			// not.
			int offset = num % lenMax; // 列になっているか.
			
			if( offset == 0 ) {
				SetScroll( -5.5f ); 
			}
		}

		public void SetScroll( float delta )
		{
			if( m_ScrollView != null ) {
				m_ScrollView.Scroll( delta );
			}

		}

		/// <summary> クリスタルスクロール移動開始 </summary>
		public void BeginDirection()
		{
			// BeginDirection and EndDirection bracket an automatic scroll. The first drops the
			// spring and disables the collider; the second restores MomentumAndSpring and enables
			// the collider only when the content can move vertically.
			if( m_ScrollView != null ) {
				m_ScrollView.dragEffect = UIScrollView.DragEffect.Momentum;
			}
			if( m_ScrollCollider != null ) {
				m_ScrollCollider.enabled = false;
			}
		}
		/// <summary> クリスタルスクロール移動終了 </summary>
		public void EndDirection()
		{
			if( m_ScrollView != null ) {
				m_ScrollView.dragEffect = UIScrollView.DragEffect.MomentumAndSpring;
			}
			if( m_ScrollCollider != null ) {
				m_ScrollCollider.enabled = m_ScrollView.shouldMoveVertically;
			}
		}

		public void SetupNewRecord( bool isActive )
		{
			if( m_NewRecord == null ) {
				return;
			}

			// The new-record tween plays only when the object is shown; hiding just deactivates
			// the object.
			m_NewRecord.SetActive( isActive );
			if( isActive == true ) {
				NGUITweenList.Group grp = m_Tweens.GetGroup( TWEEN_NEW_RECORD );
				if( grp != null ) {
					grp.Play( true );
				}
			}
		}

		public UIItem[] GetItems()
		{
			return m_Items;
		}

		public SpringPanel GetSpringPanel()
		{
			// The panel is cached on the first lookup that finds one. A null result is not cached,
			// so later calls look again.
			if( m_SpringPanel != null ) {
				return m_SpringPanel;
			}
			m_SpringPanel = ( m_ScrollView != null ) ? m_ScrollView.GetComponent<SpringPanel>() : null;
			return m_SpringPanel;
		}
	}

	partial class UIItem
	{
		/// <summary>
		/// root is the cell's own object; the constructor finds the other parts of the cell by name
		/// beneath it.
		/// </summary>
		private GameObject root;
		private UICrystal crystal;
		private appUICharaDataIcon dataIcon;
		private appUIItemIcon itemIcon;
		private GameObject windowRoot;
		private GameObject ribbon;
		/// <summary>
		/// phase holds the value passed to the last SetPhase call.
		/// </summary>
		private Phase phase;
		private NGUITweenList tweens;
		private UIDropCoinController			coinController;
		private GameObject						coinsRoot;
		private GameObject						coinGather;
		private System.Action<int>				onCoinGatherOnFinished;
		private bool							isCrystalTweenStarted;

		/// <summary>
		/// Builds the cell in the CRYSTAL phase, so only the crystal, with the reward's rarity,
		/// shows until SetPhase changes it. The reward type then decides whether the chara icon or
		/// the item icon is filled.
		/// </summary>
		public UIItem( GameObject in_root, UIGameResultWindow.InitParams.Reward reward, GameObject in_coinsRoot, GameObject in_coinGather, System.Action<int> in_onCoinGatherFinished )
		{
			root					= in_root;
			coinsRoot				= in_coinsRoot;
			coinGather				= in_coinGather;
			onCoinGatherOnFinished	= in_onCoinGatherFinished;
			crystal					= new UICrystal( GameObjectUtil.FindChildAll( root, "Crystal", true ), reward.rarity );

			dataIcon = new appUICharaDataIcon( GameObjectUtil.FindChildAll( root, "Chara", true ), appUICharaDataIcon.IconType.BATTLE );
			itemIcon = new appUIItemIcon( GameObjectUtil.FindChildAll( root, "Item", true ) );

			appUICharaIcon	charaIcon = dataIcon.charaIcon;
			if( charaIcon != null ) {
				charaIcon.SetIconObjects
				(
					"Chara",
					"UnitIconBG",
					"Attribute",
					"Weapon",
					"LightBG",
					"Frame",
					"RainbowBG",
					string.Empty
				);
			}
			dataIcon.SetLevelLabel	( "LvLabel" );
			dataIcon.SetLvMaxWithTas( "MaxRainbow" );
			dataIcon.SetLvMaxObject	( "Max" );

			itemIcon.SetMainSprite	( "Sprite" );
			itemIcon.SetNumLabel	( "NumLabel" );
			itemIcon.SetNumPrefix	( "x " );

			windowRoot	= GameObjectUtil.FindChildAll( root, "Window", true );
			ribbon	= GameObjectUtil.FindChildAll( root, "Ribbon", true );

			tweens = new NGUITweenList();
			if( tweens != null ) {
				tweens.Initialize( root, true );
			}

			SetPhase( Phase.CRYSTAL );

			// CHARA sets the chara id and also the item icon's count. COIN additionally creates
			// the coin controller and shows the count with comma grouping.
			switch (reward.rewardType) {
			case UIGameResultWindow.RewardType.CHARA:
				SetCharaId( reward.id );
				itemIcon.SetNum( reward.cnt );
				break;
			case UIGameResultWindow.RewardType.ITEM:
				SetItemData( reward );
				itemIcon.SetNum( reward.cnt );
				break;
			case UIGameResultWindow.RewardType.COIN:
				SetItemData( reward );
				CreateCoinController( reward );
				itemIcon.SetNumString( appUIUtil.GetCommaValueString( reward.cnt ), true );
				break;
			default:
				break;
			}

			var type  = reward.dropType;
			var value = reward.value;
			SetWindow( type, value );
			SetRibbon( type );

			// The Coin child starts hidden.
			GameObject coin = GameObjectUtil.FindChildAll( root, "Coin", true );
			if( coin != null ) {
				coin.SetActive( false );
			}
		}

		/// <summary>
		/// Tween group ids in this cell's tween list; SetPhaseForce uses TWEEN_CRYSTAL_CRUSH.
		/// </summary>
		public static int TWEEN_CRYSTAL_CRUSH = 7;
		public static int TWEEN_DROP = 8;

		public bool IsActive
		{
			get
			{
				// Uses activeSelf, so a cell can report active while a parent is hidden.
				return root != null ? root.activeSelf : false;
			}
		}

		/// <summary>ルートGameObject</summary>
		public GameObject Root	{ get { return root; } }

		/// <summary>ルートGameObjectのTransform</summary>
		public Transform Trans	{ get { return root != null ? root.transform : null; } }

		public bool IsCrystalTweenStarted
		{
			get { return isCrystalTweenStarted; }
			set { isCrystalTweenStarted = value; }
		}
		
		public bool IsChara		{ get { return dataIcon != null ? dataIcon.isValid : false; } }		/**< Is chara parameter? */
		public bool IsItem		{ get { return itemIcon != null ? itemIcon.isValid : false; } }		/**< Is item? */
		/// <summary>
		/// True when coinController is non-null; SetPhase(ITEM) also enables that controller.
		/// </summary>
		public bool IsCoin		{ get { return ( coinController != null ); } }

		/**
		 * Get chara parameter.
		 * @return	>0: Chara parameter id.
		 * @return	==0: Not chara.
		 */
		public int CharaParamId	{ get { return ( dataIcon != null ) ? dataIcon.paramId : 0; } }
		/**
		 * Get item.
		 * @return	>0: Item id.
		 * @return	==0: Not item.
		 */
		public int ItemId		{ get { return ( itemIcon != null ) ? itemIcon.GetId() : 0; } }

		public void Release()
		{
			if( dataIcon != null ) {
				dataIcon.Release();
			}
		}

		public void Update( bool isAnimHighSpeed )
		{
			if( dataIcon != null ) {
				dataIcon.Update();
			}
			if( coinController != null ) {
				coinController.Update( isAnimHighSpeed );
			}
		}

		public void Activate()
		{
			if( root != null ) {
				root.SetActive( true );
			}
		}
		public void Deactivate()
		{
			if( root != null ) {
				root.SetActive( false );
			}
		}

		public	void SetPhase( Phase value )
		{
			// For each of the three known phases, exactly one of the crystal, chara icon and item
			// icon is left active. Any other value changes nothing but is still stored in phase.
			switch (value) {
			case Phase.CRYSTAL:
				crystal.Activate();
				dataIcon.Deactivate();
				itemIcon.Deactivate();
				break;
			case Phase.CHARA:
				crystal.Deactivate();
				dataIcon.Activate();
				itemIcon.Deactivate();
				break;
			case Phase.ITEM:
				crystal.Deactivate();
				dataIcon.Deactivate();
				itemIcon.Activate();
    
				if (coinController != null) {
					coinController.isEnable = true;
				}
				break;
			default:
				break;
			}
			phase = value;
		}


		public void SetPhaseForce( Phase phase )
		{
			SetPhase( phase );
			// For CHARA and ITEM, also jumps every crush tween to its end sample and disables it,
			// so the cell shows the opened state without the crush animation playing.
			if( phase == Phase.CHARA || phase == Phase.ITEM ) {
				NGUITweenList.Group grp = (tweens != null) ? tweens.GetGroup( TWEEN_CRYSTAL_CRUSH ) : null;
				if( grp != null && grp.tweens != null ) {
					foreach( UITweener tw in grp.tweens ) {
						tw.Sample( 1f, false );	// 0f, 1fだと、ループorPlayingの状態で動かない
						tw.enabled = false;
					}
				}
			}
		}


		/**
		 * Set chara parameter.
		 *
		 * @param id	Chara parameter id. 0... Chara addition canceled.
		 */
		public void SetCharaId( int id )
		{
			if( dataIcon != null ) {
				dataIcon.SetCharaParamId( id, true );
			}
		}
		/**
		 * Set item information.
		 *
		 * @param reward	Reward.
		 */
		public void SetItemData( UIGameResultWindow.InitParams.Reward reward )
		{
			if( itemIcon != null ) {
				switch (reward.rewardType) {
				case UIGameResultWindow.RewardType.CHARA:
				case UIGameResultWindow.RewardType.ITEM:
					itemIcon.SetId( reward.id );
					break;
				case UIGameResultWindow.RewardType.COIN:
					// A coin has no prepared item data, so one is built from the reward's id and
					// count and given to the item icon.
					appNetworkElement.DataItem	item;
					item = new appNetworkElement.DataItem();
					item.item_id	= reward.id;
					item.item_type	= 2;
					item.cnt		= reward.cnt;
					itemIcon.SetItemData( item );
					break;
				default:
					break;
				}
			}
		}
	}
}
