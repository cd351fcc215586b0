/*
 * Drives the unit enhancement screen. A chosen base unit is combined with unit, EXP-item or
 * TAS-item materials, the result is previewed, a combine request is sent and the result is
 * animated. The outer view runs a state machine: load, open, then for each combine closeUI →
 * direction → openUI → gaugePlus, which loops through levelUp once per level gained and ends in
 * gaugePlusFinish → main, with changeSelect resetting the screen for another round. Material
 * choices live in the shared appHomeParams.Instance; this view clears them on tab switches, return
 * and release, and reads them back in OnActiveEnable to recompute cost, level, luck and extension
 * previews. A confirmation chain (OnComposite → rarity check → OnCombineCheckParams → OnCombine)
 * gates the network request. OnCombineSuccess stores the server data before picking the animation
 * path, and nested helper classes wrap the prefab's widgets.
 */
using System.Collections.Generic;
using UnityEngine;

public class appHomeUnitCompositeView : sysViewBase
{
	#region Private Constants

    // 素材に使いう星制限
    private const int CHECK_RARITY = 3;

    // 可能素材数
    private const int MATERIAL_MAX = 10;

    //
    // Groups
    //

    //!< ユニット変更
    private const int TWEEN_CHANGE_SELECT = 30;

    //!< レベル表示変更
    private const int TWEEN_CHANGE_LEVEL = 50;

    //!< 運気表示変更
    private const int TWEEN_CHANGE_LUCK = 51;

    //!< 常時再生(素材選択ボタン)
    private const int TWEEN_AUTO_PLAY = 3;

	#endregion // Private Constants

	#region Variables

    //!< ボタン管理コンテナ
    private appUIButtonContainer m_BtnContainer = null;

    //!< 開閉制御
    private appUiOpenCloseController m_OpenClose = null;

    //!< 選択中ユニットのID
    private long m_SelectedId;

    //!< 合成が成功したかどうか
    private bool m_IsGreatSuccess = false;

    //!< 運気が最大か
    private bool m_IsBeLuckMax = false;

    //!< 運気が究極か
    private bool m_IsBeLuckUltimate = false;

    //!< 合成前のレベル
    private int m_BeforeLevel = 0;

    //!< 合成前の運気
    private int m_BeforeLuck = 0;

    //!< 合成で得られるEXP
    private long m_Exp = 0;

    //!< UI要素
    private UICompositeView m_UI = null;

    //!< 合成ボタン
    private UIButton m_BtnCombine = null;

    //!< 演出ビュー
    private appHomeCompositeDirectionView m_DirectionView = null;

    /// <summary>
    /// Builtin prefab path queued in StateLoad_Begin under the request key "unitComposite".
    /// StateLoad_Main reads the result back by that same key, so the key string in both methods
    /// must stay identical.
    /// </summary>
    private readonly string PREFAB_NAME = "Prefabs/UI/Unit/Panel_UnitStrengthenCompose.prefab";

    /// <summary>
    /// Tutorial flag key. IsTutorial reads it and can set it for high-rank players, and
    /// StateTutorial_End sets and saves it. The tutorial window is only pushed while this flag is
    /// unset.
    /// </summary>
    private readonly string TUTORIAL_KEY = "compositeTutorial";

    //!< 合成種別
    private CompositeType m_Type = CompositeType.EXP;

    //!< 演出用の素材情報
    private appHomeCompositeDirectionView.MaterialParam[] m_MaterialsForDir = new appHomeCompositeDirectionView.MaterialParam[0];

	#endregion // Variables

	#region Constructor

	/// <summary>
	/// charId becomes the initial base unit. OnActiveEnable later replaces m_SelectedId with
	/// appHomeParams.Instance.Selected each time the view becomes active again, so this value only
	/// lasts until the first reactivation.
	/// </summary>
	public appHomeUnitCompositeView( string viewId, long charId ) : base( viewId )
	{
		m_SelectedId = charId;
	}

	#endregion // Constructor

	#region sysViewBase functions

	/// <summary>
	/// 初期化
	/// </summary>
	public override void Initialize( sysViewController controller )
	{
		base.Initialize( controller );

		// イベント登録
		touchEvent.Initialize( (int)TouchEvent.MAX );
		// Every handler is registered under the same group index, (int)TouchEvent.RETURN, and is
		// told apart by its TouchEvent value. touchEvent is sized by TouchEvent.MAX, so any new
		// event must be declared before MAX in the enum.
		touchEvent.SetProcess( (int)TouchEvent.RETURN, TouchEvent.RETURN, OnTouchReturn );
		touchEvent.SetProcess( (int)TouchEvent.RETURN, TouchEvent.SELECT_MATERIAL, OnSelectMaterial );
		touchEvent.SetProcess( (int)TouchEvent.RETURN, TouchEvent.COMPOSITE, OnComposite );
		touchEvent.SetProcess( (int)TouchEvent.RETURN, TouchEvent.CHANGE_BASE, OnChangeBase );
		touchEvent.SetProcess( (int)TouchEvent.RETURN, TouchEvent.UNIT_MATERIAL, OnUnitMaterialCheck );
		touchEvent.SetProcess( (int)TouchEvent.RETURN, TouchEvent.EXP_MATERIAL, OnExpMaterialCheck );
		touchEvent.SetProcess( (int)TouchEvent.RETURN, TouchEvent.TAS_MATERIAL, OnTasMaterialCheck );
		touchEvent.SetProcess( (int)TouchEvent.RETURN, TouchEvent.PROD_END, OnProdEnd );
        touchEvent.SetProcess((int)TouchEvent.RETURN, TouchEvent.SHOW_STATUS, OnShowStatus);

		// ステート登録
		m_State.AddState( "closeUI", StateCloseUI_Begin, StateCloseUI_Main, null );
		// The states requested but not registered here (main, idle) come from the base class.
		// changeSelect is entered from OnProdEnd after a finished combine, and tutorial is entered
		// from StateOpen_Main.
		m_State.AddState( "direction", StateDirection_Begin, StateDirection_Main, null );
		m_State.AddState( "openUI", StateOpenUI_Begin, StateOpenUI_Main, StateOpenUI_End );
		m_State.AddState( "gaugePlus", StateGaugePlus_Begin, StateGaugePlus_Main, null );
		m_State.AddState( "levelUp", StateLevelUp_Begin, StateLevelUp_Main, StateLevelUp_End );
		m_State.AddState( "gaugePlusFinish", StateGaugePlusFinish_Begin, StateGaugePlusFinish_Main, null );
		m_State.AddState( "changeSelect", StateChangeSelect_Begin, StateChangeSelect_Main, StateChangeSelect_End );
		m_State.AddState( "tutorial", StateTutorial_Begin, StateTutorial_Main, StateTutorial_End );
	}

	/// <summary>
	/// m_UI.Update ticks the base icon, the info panel and every material slot icon.
	/// StateLoad_Main's last step depends on that ticking to finish icon setup.
	/// </summary>
	public override void Update()
	{
		base.Update();

		if ( m_UI != null )
		{
			m_UI.Update();
		}
	}

	/// <summary>
	/// Helpers are released first. Then the shared material list, composite items and selection in
	/// appHomeParams.Instance are emptied, so a later screen starts without this screen's choices.
	/// </summary>
	public override void Release()
	{
		if ( m_BtnContainer != null )
		{
			m_BtnContainer.Release();
			m_BtnContainer = null;
		}
		if ( m_UI != null )
		{
			m_UI.Release();
			m_UI = null;
		}

		appHomeParams.Instance.Materials.Clear();
        appHomeParams.Instance.SetCompositeItems(new appNetworkElement.DataSendBuildupItem[0]);
		appHomeParams.Instance.ResetSelected();

		base.Release();
	}

	protected override void StateLoad_Begin( sysStateMachine state )
	{
		// Only queues the load. StateLoad_Main polls m_Requests until it is no longer busy before
		// touching the asset.
		m_Requests.Add( "unitComposite", appAsset.loader.LoadBuiltin( true, PREFAB_NAME, null ) );
	}

	protected override void StateLoad_Main( sysStateMachine state )
	{
		// Three-step load. Proc 0 waits for the asset request. Proc 10 builds the button
		// container, the open/close controller and the UI wrapper. Proc 20 ticks the UI each frame
		// and hands over to the base load step only when every character icon reports it is set
		// up, so opening never shows half-built portraits.
		switch( state.proc )
		{
		case 0:
			if ( m_Requests.IsBusy() ) return;
			state.proc = 10;
		break;

		case 10:
			{
				sysAssetLoader.RequestInfo info = m_Requests.Get( "unitComposite" );
				if ( info != null )
				{
					m_BtnContainer = appUIUtil.SetupButtonContainer( info, "unitComposite" );

					m_OpenClose = new appUiOpenCloseController();
					m_OpenClose.Initialize( m_BtnContainer.RootObject );

					// 真っ黒にならないように強制シーン遷移で１F分有効にしておく
					m_BtnContainer.RootObject.SetActive( false );
				}

				// SelectMaterial shows the material area and hides the result banner. SetupButton
				// must run before SetupObject, because CompornentSetup (called from SetupButton)
				// looks up m_BtnCombine, which SetupObject then disables.
				m_UI = new UICompositeView();
				m_UI.Initialize( m_BtnContainer.RootObject );
				m_UI.SelectMaterial();

				SetupButton();
				SetupObject();

				state.proc = 20;
			}
		break;

		case 20:
			m_UI.Update();

			if ( m_UI.IsIconSetuped() ) { base.StateLoad_Main( state ); }
		break;
		}
	}

	protected override void StateLoad_End( sysStateMachine state )
	{
	}

	protected override void StateOpen_Begin( sysStateMachine state )
	{
		// The root was deactivated at the end of loading. It is reactivated here, before Open, so
		// the open animation has visible objects to play on.
		m_BtnContainer.RootObject.SetActive(true);

		m_OpenClose.Open();

		// Tween group 100 and TWEEN_AUTO_PLAY (group 3) start together with the opening. A group
		// missing from the prefab is simply skipped.
		NGUITweenList.Group grp = m_OpenClose.TweenList.GetGroup( 100 );
		if ( grp != null ) { grp.Play( true, true ); }

		grp = m_OpenClose.TweenList.GetGroup( TWEEN_AUTO_PLAY );
		if ( grp != null ) { grp.Play( true, true ); }
	}

	protected override void StateOpen_Main( sysStateMachine state )
	{
		if ( m_OpenClose.IsOpened )
		{
			// The tutorial state is chosen only when IsTutorial returns true; otherwise the view
			// goes straight to main once the open animation has finished.
			string stateName = IsTutorial() ? "tutorial" : "main";
			state.RequestState( stateName );
		}
	}

	protected override void StateOpen_End( sysStateMachine state )
	{
		// 開き終わり
		m_OpenEnd = true;
	}

	protected override void StateClose_Begin( sysStateMachine state )
	{
		m_OpenClose.Close();
	}

	protected override void StateClose_Main( sysStateMachine state )
	{
		if ( m_OpenClose.IsClosed ) { state.RequestState( "idle" ); }
	}

	protected override void StateClose_End( sysStateMachine state )
	{
		// 閉じ終わり
		m_CloseEnd = true;

		m_BtnContainer.RootObject.SetActive(false);
	}

	private void StateCloseUI_Begin( sysStateMachine state )
	{
		// Input is disabled before the UI closes. It stays off for the whole direction and is
		// turned back on in StateOpenUI_End.
		OnInputDisable();
		m_OpenClose.Close();
	}

	private void StateCloseUI_Main( sysStateMachine state )
	{
		if ( m_OpenClose.IsClosed ) { state.RequestState( "direction" ); }
	}

	private void StateDirection_Begin( sysStateMachine state )
	{
		// The material slots are hidden during the direction. With cut directions on, a direction
		// view is built only for a luck event: LUCK_ULTIMATE wins when both flags are set, then
		// LUCK_MAX. Without cut directions, the full direction gets the great-success flag and
		// both luck flags. When no view is built, m_DirectionView becomes null and
		// StateDirection_Main continues at once.
		m_UI.SetSelectActivate( false );

		// 演出ビューを準備する
		appHomeCompositeDirectionView dir = null;
		if ( appPlayerPrefs.isCutDirection )
		{
			if ( m_IsBeLuckUltimate == true )
			{
				dir = new appHomeCompositeDirectionView( "compositeDir", m_SelectedId, appHomeCompositeDirectionView.DirectionType.LUCK_ULTIMATE );
			}
			else if ( m_IsBeLuckMax == true )
			{
				dir = new appHomeCompositeDirectionView( "compositeDir", m_SelectedId, appHomeCompositeDirectionView.DirectionType.LUCK_MAX );
			}
		}
		else
		{
			dir = new appHomeCompositeDirectionView( "compositeDir", m_SelectedId, m_IsGreatSuccess, m_IsBeLuckMax, m_IsBeLuckUltimate );
		}
		
		if ( dir != null )
		{
			dir.SetMaterials( m_MaterialsForDir );
			viewController.Push( dir.GetId(), dir );
		}

		m_DirectionView = dir;
	}

	private void StateDirection_Main( sysStateMachine state )
	{
		// Waits until the pushed direction view reports closed, or continues at once when there
		// was none. It then reloads the base unit from appPlayerPrefs, which OnCombineSuccess has
		// already updated, so the after-level and the TAS max marker show the server's result.
		appHomeCompositeDirectionView dir = m_DirectionView;
		if ( dir == null || m_DirectionView.isClosed == true )
		{
			// 合成後のパラメータを表示
			long dataId = m_UI.Chara.CharaIcon.dataId;
			appNetworkElement.DataChara result = new appNetworkElement.DataChara();
            if (appPlayerPrefs.TryGetCharaData(dataId, out result) == true)
			{
				appCharaParam.Data data = result.param.root as appCharaParam.Data;
				if ( data != null )
				{
					m_UI.Chara.CharaIcon.CheckAndActivateLvMaxWithTas( (int)result.extend_hp, (int)result.extend_attack, (int)result.extend_speed );

					// 演出レイアウトからLevelUpレイアウトへ
					m_UI.Chara.SetAfterLevel( data, (int)result.level, data.GetLvMax(), (int)result.extend_hp, (int)result.extend_attack, (int)result.extend_speed );
				}
			}

			state.RequestState( "openUI" );
		}
	}

	private void StateOpenUI_Begin( sysStateMachine state )
	{
		m_OpenClose.Open();
	}

	private void StateOpenUI_Main( sysStateMachine state )
	{
		if ( m_OpenClose.IsOpened ) { state.RequestState( "gaugePlus" ); }
	}

	private void StateOpenUI_End( sysStateMachine state )
	{
		// Input is re-enabled only when openUI hands over to gaugePlus, so taps during the
		// reopening animation are ignored.
		OnInputEnable();
	}

	/// <summary>
	/// The first pass finds the result banner hidden and does the one-time work: post-combine
	/// extension labels, the success banner, input and the sound. Passes coming back from levelUp
	/// find the banner already active and only restart the gauge.
	/// </summary>
	private void StateGaugePlus_Begin( sysStateMachine state )
	{
		if ( m_UI == null ) return;

		// 強化画面ならEXPゲージ増加
		if ( m_UI.IsActiveResult() == false )
		{
			appNetworkElement.DataChara afterCard = new appNetworkElement.DataChara();

			appUICharaDataIcon charaIcon = m_UI.Chara.CharaIcon;
			if ( m_UI.Chara != null )
			{
				charaIcon = m_UI.Chara.CharaIcon;
				
				if ( charaIcon != null )
				{
					appPlayerPrefs.TryGetCharaData( charaIcon.dataId, out afterCard );
				}

				// レベルUPした分の補正を、合成後のデータに対してかける
				appUiHomeCharaInfo info = m_UI.Chara.CharaInfomation;
				if ( info != null )
				{
					// A valid server id means the unit lookup succeeded. In that case the
					// extension labels and upper display use the new card; otherwise only the
					// upper display is refreshed.
					if ( appNetworkUtil.IsValidServerId( afterCard.id ) == true )
					{
						info.ClearExtAdd();
						info.SetupExtendLabel(afterCard.realExtHp, afterCard.realExtAtk, afterCard.realExtSpd);
						info.SetUpperDisp( afterCard );
					}
					else
					{
						info.SetUpperDisp();
					}
				}
			}

			// 作成成功要素をアクティベート (とエフェクトなど)
			m_UI.ActivateCompositeResult( m_IsGreatSuccess );
			
			// 演出終了によって操作を受け付ける
			OnInputEnable();

			// 強化時に成功(大成功がある場合)はSEを鳴らす
			string cueId = m_IsGreatSuccess ? "strgthSuccess" : "strgthGauge";
			// strgthSuccess plays on a great success and strgthGauge otherwise.
			appSoundManager.instance.PlaySE( cueId );

			if ( charaIcon != null && appNetworkUtil.IsValidServerId( afterCard.id ) == true )
			{
				charaIcon.CheckAndActivateLvMaxWithTas((int)afterCard.extend_hp, (int)afterCard.extend_attack, (int)afterCard.extend_speed);
			}
        }

		appUIDoubleGauge gauge = m_UI.Chara.ExpGauge;
		if ( gauge != null )
		{
			// The target is clamped to the current level's MaxValue, and the rest of m_Exp is used
			// by later levelUp passes. LerpRate is saved and restored around StartLerp, so the
			// rate already reached in StateGaugePlus_Main carries across levels.
			gauge.SetValue( ( m_Exp < gauge.MaxValue ) ? m_Exp : gauge.MaxValue );

			float rateBackUp = gauge.LerpRate;

			gauge.StartLerp();
			gauge.LerpRate = rateBackUp;
		}
	}

	private void StateGaugePlus_Main( sysStateMachine state )
	{
		appUIDoubleGauge gauge = m_UI.Chara.ExpGauge;
		// The state is left only when the gauge has stopped lerping. Until then each frame the
		// else branch grows LerpRate.
		if ( !gauge.IsLerping )
		{
			// レベルMAXならゲージ増加を飛ばしてゲージ増加終わり処理へ
			appUICharaDataIcon icon = m_UI.Chara.CharaIcon;
			if ( icon != null && icon.paramData != null )
			{
				// A unit already at its max level leaves for gaugePlusFinish without another
				// level-up, whatever m_Exp is.
				int level    = icon.level;
				int levelMax = icon.paramData.GetLvMax();

				if ( level >= levelMax )
				{
					state.RequestState( "gaugePlusFinish" );
					return;
				}
			}

			// Reaching the current MaxValue means another level. For example, with MaxValue 600,
			// m_Exp 750 goes to levelUp, while m_Exp 550 goes to gaugePlusFinish.
			string stateName = ( m_Exp >= (long)gauge.MaxValue ) ? "levelUp" : "gaugePlusFinish";
			state.RequestState( stateName );
		}
		else
		{
			// LerpRate grows by 1% per frame, capped at 1.0. Starting from 0.03 it reaches the cap
			// after roughly 350 frames (0.03 × 1.01^352 ≈ 1.0), so long fills speed up over time.
			float rate = gauge.LerpRate * 1.01f;
			if ( rate > 1.0f ) rate = 1.0f;
			gauge.LerpRate = rate;
		}
	}

	private void StateLevelUp_Begin( sysStateMachine state )
	{
		// levelUp lasts one frame. Begin plays the sound, Main returns straight to gaugePlus, and
		// End, run on that transition, advances the level and the gauge range before gaugePlus
		// begins again.
		appSoundManager.instance.PlaySE( "levelup" );
	}

	private void StateLevelUp_Main( sysStateMachine state )
	{
		state.RequestState( "gaugePlus" );
	}

	private void StateLevelUp_End( sysStateMachine state )
	{
		if ( m_UI == null || m_UI.Chara == null ) return;

		// ゲージのmin/max書き換え
		appUIDoubleGauge gauge = m_UI.Chara.ExpGauge;
		if ( gauge != null )
		{
			int lv = 1;

			appUICharaDataIcon icon = m_UI.Chara.CharaIcon;
			if ( icon != null )
			{
				// The icon's level is raised by one. Below the max level, the new gauge range
				// starts at the old MaxValue and ends at the EXP for lv+1. For example, an old max
				// of 600 and GetExp(lv+1) of 900 give a 600–900 gauge forced to 600, and the next
				// gaugePlus fills toward min(m_Exp, 900).
				lv = icon.level + 1;
				icon.SetLevel( lv );

				appCharaParam.Data data = icon.paramData;
				if ( data != null && lv < data.GetLvMax() )
				{
					float min = gauge.MaxValue;
					float max = data.GetExp( lv + 1 );

					gauge.SetMaxMinValue( min, max );

					gauge.SetValueForce( min );
				}

				// ステータスのレベルアップ表示
				appNetworkElement.DataChara result = new appNetworkElement.DataChara();
	            appPlayerPrefs.TryGetCharaData(icon.dataId, out result);

	            appUiHomeCharaInfo info = m_UI.Chara.CharaInfomation;
				if ( info != null )
				{
					// The info panel's level and extension display move to the new level only when
					// the refreshed card lookup returned a valid server id.
					if ( appNetworkUtil.IsValidServerId( result.id ) == true )
					{
						info.SetLevel( lv );
						info.SetupExt( icon.paramData, lv, result.realExtHp, result.realExtAtk, result.realExtSpd);
					}
				}
			}
		}
	}

	private void StateGaugePlusFinish_Begin( sysStateMachine state )
	{
	}

	private void StateGaugePlusFinish_Main( sysStateMachine state )
	{
		// Pass-through: the gauge has finished, so the view goes back to main, where input was
		// re-enabled in StateGaugePlus_Begin.
		m_State.RequestState( "main" );
	}

	private void StateChangeSelect_Begin( sysStateMachine state )
	{
		// 初期化されたパラメータを表示
		long dataId = m_UI.Chara.CharaIcon.dataId;

		// Prepares the screen for another round after a combine. The before and after labels both
		// show the unit's current level, extensions and luck. The count, cost and EXP sum go back
		// to zero, the slots are emptied and the combine button is disabled.
		appNetworkElement.DataChara before = new appNetworkElement.DataChara();
        if (appPlayerPrefs.TryGetCharaData(dataId, out before) == true)
		{
			appCharaParam.Data data = before.param.root as appCharaParam.Data;
			if ( data != null )
			{
				m_UI.Chara.SetBeforeLevel( data, (int)before.level, data.GetLvMax(), (int)before.extend_hp, (int)before.extend_attack, (int)before.extend_speed );
				m_UI.Chara.SetAfterLevel( data, (int)before.level, data.GetLvMax(), (int)before.extend_hp, (int)before.extend_attack, (int)before.extend_speed );
			}

			m_UI.Chara.CharaInfomation.ChangeLevel( (int)before.level, false );

			m_UI.Chara.SetBeforeLuck( before.luck, before.bonus_luck, before.extend_luck );
			m_UI.Chara.SetAfterLuck( before.luck, before.bonus_luck, before.extend_luck );
		}

		// The count label resets to 0 out of MATERIAL_MAX (10).
		m_UI.SetPossessValue( 0, MATERIAL_MAX );
		m_UI.Cost.SetValue(0);
		m_UI.SetSumExp( 0 );
		
		// 選択状態を初期化する
		m_UI.Select.Clear();
		m_UI.Select.SetActive( true );

		if ( m_BtnCombine != null )
		{
			m_BtnCombine.isEnabled = false;
		}

		// ユニット情報から再設定
		NGUITweenList.Group grp;
		grp = m_OpenClose.TweenList.GetGroup( TWEEN_CHANGE_SELECT );
		if ( grp != null ) { grp.Play( true, true ); }

		// The level and luck highlight tweens are reset and stopped, so no highlight from the
		// previous preview remains.
		PlayTween( m_OpenClose.TweenList.GetGroup( TWEEN_CHANGE_LEVEL ), false );
		PlayTween( m_OpenClose.TweenList.GetGroup( TWEEN_CHANGE_LUCK ), false );
	}

	private void StateChangeSelect_Main( sysStateMachine state )
	{
		NGUITweenList.Group grp = m_OpenClose.TweenList.GetGroup( TWEEN_CHANGE_SELECT );
		// The state leaves for main once the change-select tween group has stopped, or immediately
		// if the group is absent. The result banner is hidden first so the material area is usable
		// again.
		if ( grp == null || grp.IsDisable() )
		{
			// 作成結果要素を非アクティベート
			m_UI.Result.Disactivate();

			state.RequestState( "main" );
		}
	}

	private void StateChangeSelect_End( sysStateMachine state )
	{
	}

	// チュートリアル
	private void StateTutorial_Begin(sysStateMachine state)
	{
		// Title and message fall back to empty strings when the SupportWindow message set is
		// missing. The button label comes from the common ok string.
		appCommonWindowView window = new appCommonWindowView("compositeTutorial", appCommonWindowView.WindowType.SINGLE, false);
		if (window != null)
		{
            appMessageParam.MessageSet messages = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "SupportWindow", "Composite");
            string title = (messages != null) ? messages.GetString("title") : string.Empty;
            string message = (messages != null) ? messages.GetString("message") : string.Empty;
            string button = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");

            window.SetTitle(title);
            window.SetMessage(message);
            window.SetButtonLabel(button, 0);

            viewController.Push(window.GetId(), window);
        }
	}

	private void StateTutorial_Main(sysStateMachine state)
	{
        // The tutorial lasts as long as any appCommonWindowView is found on the view controller.
        // When none remains, the view moves to main, and StateTutorial_End records the flag.
        var window = viewController.GetView<appCommonWindowView>();
        if(window == null)
        {
            state.RequestState("main");
        }
    }

    private void StateTutorial_End(sysStateMachine state)
	{
		// The flag is set and saved on leaving the state, so the tutorial is not shown again.
		appPlayerPrefs.SetTutorialFlag(TUTORIAL_KEY, true);
		appPlayerPrefs.SaveTutorial();
	}

	#endregion // sysViewBase functions

	#region Private Functions

	/// <summary>
	/// ボタンにバインド
	/// </summary>
	private void SetupButton()
	{
		// CompornentSetup runs first so the base icon and m_BtnCombine exist before any button is
		// bound.
		CompornentSetup();
		this.BindEvents();
	}

	private void CompornentSetup()
	{
		// Points the base icon at m_SelectedId in level display mode. It then sets up the EXP
		// gauge, fills the before/after level and luck labels, and records the baselines used for
		// later highlights.
		appUICharaDataIcon icon = m_UI.Chara.CharaIcon;
		
		if ( icon != null )
		{
			icon.SetCharaDataId( m_SelectedId );
			icon.ChangeDispType( appUICharaDataIcon.DispType.LEVEL );
		}

		appUIDoubleGauge gauge = m_UI.Chara.ExpGauge;
		if ( gauge != null )
		{
			appNetworkElement.DataChara card = new appNetworkElement.DataChara();
            if (appPlayerPrefs.TryGetCharaData(m_SelectedId, out card) == true)
            {
				// Without param data the range stays 0–Int32.MaxValue. Below max level the gauge
				// spans the current level: for example level 5 with GetExp(5)=400, GetExp(6)=600
				// and experience 450 gives 400–600 showing 450. At max level the span of the
				// previous level is used instead, so the bar has a finite range.
				long min = 0;
				long max = System.Int32.MaxValue;

				appCharaParam.Data param = appCharaParam.GetData( card.char_id );
				if ( param != null )
				{
					int level   = param.GetLv( card.experience );
					int maxLv   = param.GetLvMax();
					if ( level < maxLv )
					{
						long lvMin  = param.GetExp( level );
						long lvMax  = param.GetExp( level + 1 );

						min = lvMin;
						max = lvMax;
					}
					else
					{
						long lvMin  = param.GetExp( level - 1 );
						long lvMax  = param.GetExp( level );

						min = lvMin;
						max = lvMax;
					}
				}

				// The value is clamped to max, so surplus experience at max level shows a full bar
				// instead of overflowing.
				gauge.InitValue( min, min, max );
				gauge.SetValue( System.Math.Min( card.experience, max ) );
				gauge.LerpTime = 5.0f;
				gauge.StartLerp();
				// The rate 0.03 set here is the starting value that StateGaugePlus_Main multiplies
				// by 1.01 each frame.
				gauge.LerpRate = 0.03f;
				gauge.End();
			}
		}

		appHomeUnitCompositeView.CharaInfo idlLobbyInfo = m_UI.Chara;
		if ( idlLobbyInfo != null && icon != null )
		{
			// キャラ情報
			if ( idlLobbyInfo.CharaInfomation != null ) { idlLobbyInfo.CharaInfomation.Setup( icon.dataId ); }

			appNetworkElement.DataChara after = new appNetworkElement.DataChara();
			if (appPlayerPrefs.TryGetCharaData(icon.dataId, out after))
            {
				// キャラ情報がMax時に４つ出ていたのでString指定で挿入
				appCharaParam.Data paramData = after.param.root as appCharaParam.Data;
				if ( paramData != null )
				{
					//before
					idlLobbyInfo.SetBeforeLevel(paramData, (int)after.level, paramData.GetLvMax(), (int)after.extend_hp, (int)after.extend_attack, (int)after.extend_speed);

					// after
					idlLobbyInfo.SetAfterLevel(paramData, (int)after.level, paramData.GetLvMax(), (int)after.extend_hp, (int)after.extend_attack, (int)after.extend_speed);

					// luck
					idlLobbyInfo.SetBeforeLuck( after.luck, after.bonus_luck, after.extend_luck );
					idlLobbyInfo.SetAfterLuck( after.luck, after.bonus_luck, after.extend_luck );

                    //理論値表示
                    idlLobbyInfo.CharaInfomation.SetupExt(after.param.root as appCharaParam.Data, (int)after.level, after.realExtHp, after.realExtAtk, after.realExtSpd);
                }

				// These baselines feed the level and luck highlight tweens in OnActiveEnable and
				// the level-max check in OnProdEnd. Luck counts base, bonus and extended luck
				// together; OnCombine refreshes both values before sending.
				m_BeforeLevel = (int)after.level;
				m_BeforeLuck = after.luck + after.bonus_luck + after.extend_luck;
			}
		}

		// Btn_Edit is the combine button. SetupObject disables it, and OnActiveEnable enables it
		// only when there are materials and enough coins.
		m_BtnCombine = GameObjectUtil.FindChildComponentAll<UIButton>( m_BtnContainer.RootObject, "Btn_Edit", true );
	}

	private void BindEvents()
	{
		// The base icon button: a tap raises CHANGE_BASE and a hold raises SHOW_STATUS without an
		// index. OnShowStatus treats a message without an index as the base unit.
		var btnLong = this.m_BtnContainer.BindHoldButtonToEvent("CharaButton", TouchEvent.CHANGE_BASE);				// 素材1の座標をタッチすればベースユニットを切り替えられるぽ
        if (btnLong != null)
        {
            btnLong.SetHoldEvent(this.GetId(), TouchEvent.SHOW_STATUS);
        }

        // Binds CharaButton01, CharaButton02 and so on until a name is not found. Each button
        // stores index sIndex-1, so slot 01 is index 0, matching SelectMaterial's icon array. A
        // hold on a slot shows that material's status.
        int sIndex = 1;
		var btnObj = m_BtnContainer.GetSearchButton( "CharaButton" + sIndex.ToString( "00" ) );
		while ( btnObj != null )
		{
            var btn = this.m_BtnContainer.BindHoldButtonToEvent(btnObj, TouchEvent.SELECT_MATERIAL);
            if (btn != null)
            {
                btn.SetHoldEvent(this.GetId(), TouchEvent.SHOW_STATUS);
                btn.values.SetField("index", (sIndex - 1));
                btn.SetSESettingDefault("btnNext");
            }

			btnObj = m_BtnContainer.GetSearchButton( "CharaButton" + (++sIndex).ToString( "00" ) );
		}

		// ↓TypeExp時のアイテム素材数に合わせてボタンを用意してＯＫ
		sIndex = 1;
		// Item slots are bound the same way but have no hold action; the index again starts at 0.
		btnObj = m_BtnContainer.GetSearchButton( "ItemButton" + sIndex.ToString( "00" ) );
		while ( btnObj != null )
		{
            var btn = m_BtnContainer.BindButtonToEvent( btnObj, TouchEvent.SELECT_MATERIAL, "btnNext", 1.0f );
            if (btn != null)
            {
                btn.values.SetField("index", (sIndex - 1));
            }

			btnObj = m_BtnContainer.GetSearchButton( "ItemButton" + (++sIndex).ToString( "00" ) );
		}

		// 切り替えボタン
		m_BtnContainer.BindButtonToEvent( "Btn_UnitMaterial", TouchEvent.UNIT_MATERIAL );
		m_BtnContainer.BindButtonToEvent( "Btn_ExpMaterial", TouchEvent.EXP_MATERIAL );
		m_BtnContainer.BindButtonToEvent( "Btn_TasMaterial", TouchEvent.TAS_MATERIAL );
		m_BtnContainer.BindButtonToEvent( "Btn_Return", TouchEvent.RETURN );

		// 合成・リセット系
		m_BtnContainer.BindButtonToEvent( "Btn_Edit", TouchEvent.COMPOSITE );
		// Btn_Reset shares CHANGE_BASE with the base icon, so both pop this view unless a gauge
		// animation is running.
		m_BtnContainer.BindButtonToEvent( "Btn_Reset", TouchEvent.CHANGE_BASE );
		
		// 演出ビューからUIビューへ
		m_BtnContainer.BindButtonToEvent( "Btn_OK", TouchEvent.PROD_END );
	}

	/// <summary>
	/// ボタンの入力を受け取る要素のセットアップ
	/// 表示にも影響があるので注意
	/// </summary>
	private void SetupObject()
	{
		// Empties both slot kinds, then refills the unit slots from
		// appHomeParams.Instance.Materials and shows their cost. The count label still shows 0/10,
		// and the screen starts on the EXP tab, matching m_Type's initial EXP value, with the
		// combine button disabled.
		m_UI.Select.SetCharMaterial( new long[0] );
		m_UI.Select.SetItemMaterial( new appNetworkElement.DataSendBuildupItem[0] );

		// 所持数
		int have = 0; int max = MATERIAL_MAX;

		m_UI.SetPossessValue( have, max );

		// 合成素材から生贄情報生成
		long[] materials = appHomeParams.Instance.Materials.ToArray();

		m_UI.Select.SetCharMaterial( materials );

		// 合成費用
		m_UI.Cost.SetValue(appUIUtil.GetCompCost( m_SelectedId, materials ) );

		if (m_BtnCombine != null)
		{
			m_BtnCombine.isEnabled = false;
		}

		m_UI.Select.TypeExp();
	}

	/// <summary>
	/// Leaving the screen drops the shared material list and selection before the base class
	/// handles the return.
	/// </summary>
	protected override bool OnTouchReturn( sysEventController.Message msg )
	{
		// 素材集
		appHomeParams.Instance.Materials.Clear();
		appHomeParams.Instance.ResetSelected();

		appSoundManager.instance.PlaySE( "btnBack" );

		return base.OnTouchReturn( msg );
	}

	/// <summary>
	/// 素材選択ボタン
	/// </summary>
	private bool OnSelectMaterial( sysEventController.Message msg )
	{
		// 作成条件によって別画面へ
		switch ( m_Type )
		{
		// UNIT opens the unit list in material-selection mode. EXP and TAS open the item list for
		// the base unit in the matching view mode. Both are opened with ClosePush, and the preview
		// is recomputed in OnActiveEnable when this view becomes active again.
		case CompositeType.UNIT:
            appHomeUnitListView listView = new appHomeUnitListView("selectMaterial", appHomeUnitListView.WindowType.SELECT_MATERIAL);
            if (listView != null)
            {
                viewController.ClosePush(listView.GetId(), listView);
            }
			break;

		case CompositeType.EXP:
		case CompositeType.TAS:
            appHomeCompositeItemListView itemListView = new appHomeCompositeItemListView("selectMaterial", m_UI.Chara.CharaIcon.dataId);
            if (itemListView != null)
            {
                var viewMode = (m_Type == CompositeType.EXP) ? appHomeCompositeItemListView.ViewMode.EXP : appHomeCompositeItemListView.ViewMode.TAS;
                itemListView.SetViewMode(viewMode);
                viewController.ClosePush(itemListView.GetId(), itemListView);
            }
          break;
        }

		return false;
    }

    /// <summary>
    /// 合成ボタン
    /// </summary>
    private bool OnComposite(sysEventController.Message msg)
    {
		// 素材リストから合成情報生成
		long[] unitMats = appHomeParams.Instance.Materials.ToArray();
		// Composite items come from the shared params. A combine needs at least one unit material
		// or one item material; with neither, the tap does nothing.
		appNetworkElement.DataSendBuildupItem[] itemMats = appHomeParams.Instance.GetCompositeItems();

		// どちらかがあればオッケー
		if ( ( unitMats == null || unitMats.Length <= 0 ) &&
			 ( itemMats == null || itemMats.Length <= 0 ) )
		{
			return false;
		}

		// カード情報のみで生成していたステータスを、実際のステータスで生成
		if ( m_UI != null && m_UI.Chara != null )
		{
			// Before confirming, the info panel records the base unit's real extension values as
			// both added and base values. OnProdEnd clears them again with ResetRegistedExtAdd.
			appUiHomeCharaInfo info = m_UI.Chara.CharaInfomation;

			appNetworkElement.DataChara targetCard = new appNetworkElement.DataChara();
            if (info != null && appPlayerPrefs.TryGetCharaData(m_SelectedId, out targetCard) == true)
            {
				appCharaParam.Data param = targetCard.param.root as appCharaParam.Data;
				if ( param != null )
				{
					info.RegistExtAdd( param, targetCard.realExtHp, targetCard.realExtAtk, targetCard.realExtSpd );
					info.RegistExtBase( targetCard.realExtHp, targetCard.realExtAtk, targetCard.realExtSpd );
				}
			}
		}

		// 確認窓を表示
		appCommonWindowView.WindowType windowType = appCommonWindowView.WindowType.ICON;
		appCommonWindowView window = new appCommonWindowView("warning", windowType, false);
		if (window != null)
		{
			// The inline strings are used only when the message sets are missing. The body key is
			// unitMessage in UNIT mode and itemMessage otherwise.
			string title   = "合成警告";
			string message = "上記のユニットを合成してもよろしいですか？\n合成したユニットはなくなります。";
			string yes     = "はい";
			string no      = "いいえ";

			appMessageParam.MessageSet msgs = appMessageParam.GetMessageSet( appMessageParam.Category.UI, "Unit", "CompositeWarning" );
			if ( msgs != null )
			{
				title      = msgs.GetString( "title" );
				string key = (m_Type == CompositeType.UNIT) ? "unitMessage" : "itemMessage";
				message    = msgs.GetString( key );
			}

			appMessageParam.MessageSet commonMsg = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");
			if (commonMsg != null)
			{
				yes = commonMsg.GetString("yes");
				no  = commonMsg.GetString("no");
			}

			window.SetTitle( title );
			window.SetMessage( message );
			window.SetButtonLabel( yes, 0 );
			window.SetButtonLabel( no, 1 );

			// One entry per valid unit slot, read through Select.GetId(i). A unit that cannot be
			// found in appPlayerPrefs leaves its entry null.
			appCommonWindowView.CharaParams[] materials = new appCommonWindowView.CharaParams[m_UI.Select.GetActiveNum()];
			for (int i = 0; i < materials.Length; i++)
			{
				appNetworkElement.DataChara chara = new appNetworkElement.DataChara();
                if (appPlayerPrefs.TryGetCharaData(m_UI.Select.GetId(i), out chara) == true)
                {
					materials[i] = new appCommonWindowView.CharaParams(chara.id, (int)chara.level, chara.luck, chara.bonus_luck, chara.extend_luck);
				}
			}
			window.SetCharaParams(materials);
			window.SetCharaIconType( appUICharaDataIcon.DispType.LEVEL );

			window.SetItemParams( appHomeParams.Instance.GetCompositeItems() );

			//!< レアリティ警告／合成素材の調整を行っていれば素材警告を飛ばして
			System.Action doubleLeft = ( m_Type == CompositeType.UNIT ) ? OnCombineCheckCharaRarity : (System.Action)OnCombineCheckParams;
			window.SetOnDoubleLeft( doubleLeft );
			window.SetOnDoubleRight( () => { OnInputEnable(); });

			viewController.Push( window.GetId(), window );

            appSoundManager.instance.PlaySE("btnNext");
        }

		return false;
	}

	/// <summary>
	/// ベースキャラ変更ボタン
	/// </summary>
	private bool OnChangeBase( sysEventController.Message msg )
	{
		// レベルアップ中の切り替えは消しちゃう対処
		string stateName = m_State.GetCurrentStateName();
		// Ignored during gaugePlus and levelUp so the base unit cannot change mid-animation;
		// otherwise the view pops back.
		if ( stateName == "gaugePlus" || stateName == "levelUp" ) return false;

		viewController.Pop();

		appSoundManager.instance.PlaySE( "btnBack" );

		return false;
	}

	/// <summary>
	/// 素材ユニットボタン
	/// </summary>
	private bool OnUnitMaterialCheck( sysEventController.Message msg )
	{
		// Does nothing if the unit tab is already active.
		if ( m_UI.Select.Type == CompositeType.UNIT ) { return false; }

		appSoundManager.instance.PlaySE( "btnNext" );

		// Any selected items would be discarded, so a reset confirmation is shown first; with no
		// items the switch happens at once.
		appNetworkElement.DataSendBuildupItem[] ary = appHomeParams.Instance.GetCompositeItems();
		if ( ary == null || ary.Length <= 0 )
		{
			OnUnitMaterial();
		}
		else
		{
			MaterialResetConfirm( OnUnitMaterial );
		}

		return false;
	}

	/// <summary>
	/// 素材ユニットへの切り替え
	/// </summary>
	private void OnUnitMaterial()
	{
		// EXP→UNIT・TAS→UNIT は引き継がない
		if ( m_UI.Select.Type != CompositeType.UNIT )
		{
			// 素材選択集
			appHomeParams.Instance.Materials.Clear();
			appHomeParams.Instance.SetCompositeItems( new appNetworkElement.DataSendBuildupItem[0] );

			// 選択中UI
			m_UI.Select.SetCharMaterial( new long[0] );
			m_UI.Select.SetItemMaterial( new appNetworkElement.DataSendBuildupItem[0] );

			// 合成費用
			m_UI.Cost.SetValue(0);
			m_UI.SetPossessValue( 0, MATERIAL_MAX );
			m_UI.SetSumExp( 0 );

			// ユニット情報
			appHomeUnitCompositeView.CharaInfo idlLobbyInfo = m_UI.Chara;
			appUICharaDataIcon icon = (idlLobbyInfo != null) ? m_UI.Chara.CharaIcon : null;

			appNetworkElement.DataChara after = new appNetworkElement.DataChara();
            if (idlLobbyInfo != null && icon != null && appPlayerPrefs.TryGetCharaData(icon.dataId, out after) == true)
            {
				appCharaParam.Data paramData = after.param.root as appCharaParam.Data;
				if ( paramData != null )
				{
					//before
					idlLobbyInfo.SetBeforeLevel(paramData, (int)after.level, paramData.GetLvMax(), (int)after.extend_hp, (int)after.extend_attack, (int)after.extend_speed);

					// after
					idlLobbyInfo.SetAfterLevel(paramData, (int)after.level, paramData.GetLvMax(), (int)after.extend_hp, (int)after.extend_attack, (int)after.extend_speed);

					// luck
					idlLobbyInfo.SetBeforeLuck( after.luck, after.bonus_luck, after.extend_luck );
					idlLobbyInfo.SetAfterLuck( after.luck, after.bonus_luck, after.extend_luck );
				}
			}

			if ( m_BtnCombine != null )
			{
				m_BtnCombine.isEnabled = false;
			}
		}

		m_Type = CompositeType.UNIT;
		m_UI.Select.TypeUnit();
    }

	/// <summary>
	/// 素材経験値ボタン
	/// </summary>
	private bool OnExpMaterialCheck( sysEventController.Message msg )
	{
		if ( m_UI.Select.Type == CompositeType.EXP ) { return false; }

		appSoundManager.instance.PlaySE( "btnNext" );

		// 表示数はUnitも使うのでこっちで判定
		long[] charMats = appHomeParams.Instance.Materials.ToArray();
		// Selected units would be lost on the switch, so a reset confirmation comes first.
		if ( charMats != null && charMats.Length > 0 ) { MaterialResetConfirm( OnExpMaterial ); return false; }

		appNetworkElement.DataSendBuildupItem[] ary = appHomeParams.Instance.GetCompositeItems();
		appNetworkElement.DataSendBuildupItem tasItem = new appNetworkElement.DataSendBuildupItem();
		if ( ary != null )
		{
			// Finds the first composite item whose buildup category is TAS; items without buildup
			// data never match. If such an item has a valid id, the switch needs confirmation,
			// while EXP-category items switch without asking, because they belong to the target
			// tab.
			tasItem = System.Array.Find( ary, (appNetworkElement.DataSendBuildupItem o) => {
				appItemParam.BuildupData buildup = appItemParam.GetBuildupData( o.item_id );
				if ( buildup == null ) return false;
				return buildup.GetCategory() == appItemParam.BuildupData.Category.TAS;
			});
			if ( appNetworkUtil.IsValidServerId( tasItem.item_id ) == true )
			{
				MaterialResetConfirm( OnExpMaterial );
				return false;
			}
		}

		OnExpMaterial();

		return false;
	}

	void OnExpMaterial()
	{
		// TAS→EXP・UNIT→EXP は引き継がない
		if ( m_UI.Select.Type != CompositeType.EXP )
		{
			// 素材選択集
			appHomeParams.Instance.Materials.Clear();
			appHomeParams.Instance.SetCompositeItems( new appNetworkElement.DataSendBuildupItem[0] );

			// 選択中UI
			m_UI.Select.SetCharMaterial( new long[0] );
			m_UI.Select.SetItemMaterial( new appNetworkElement.DataSendBuildupItem[0] );

			// 合成費用
			m_UI.Cost.SetValue(0);
			m_UI.SetPossessValue( 0, MATERIAL_MAX );
			m_UI.SetSumExp( 0 );

			// ユニット情報
			appHomeUnitCompositeView.CharaInfo idlLobbyInfo = m_UI.Chara;
			appUICharaDataIcon icon = (idlLobbyInfo != null) ? m_UI.Chara.CharaIcon : null;

			appNetworkElement.DataChara after = new appNetworkElement.DataChara();
            if (idlLobbyInfo != null && icon != null && appPlayerPrefs.TryGetCharaData(icon.dataId, out after) == true)
            {
				appCharaParam.Data paramData = after.param.root as appCharaParam.Data;
				if ( paramData != null )
				{
					//before
					idlLobbyInfo.SetBeforeLevel(paramData, (int)after.level, paramData.GetLvMax(), (int)after.extend_hp, (int)after.extend_attack, (int)after.extend_speed);

					// after
					idlLobbyInfo.SetAfterLevel(paramData, (int)after.level, paramData.GetLvMax(), (int)after.extend_hp, (int)after.extend_attack, (int)after.extend_speed);

					// luck
					idlLobbyInfo.SetBeforeLuck( after.luck, after.bonus_luck, after.extend_luck );
					idlLobbyInfo.SetAfterLuck( after.luck, after.bonus_luck, after.extend_luck );
				}
			}

			if ( m_BtnCombine != null ) { m_BtnCombine.isEnabled = false; }
		}

		m_Type = CompositeType.EXP;
		m_UI.Select.TypeExp();
    }


	/// <summary>
	/// 素材突破玉ボタン
	/// </summary>
	private bool OnTasMaterialCheck( sysEventController.Message msg )
	{
		if ( m_UI.Select.Type == CompositeType.TAS ) { return false; }

		appSoundManager.instance.PlaySE( "btnNext" );

		// 表示数はUnitも使うのでこっちで判定
		long[] charMats = appHomeParams.Instance.Materials.ToArray();
		if ( charMats != null && charMats.Length > 0 ) { MaterialResetConfirm( OnTasMaterial ); return false; }

		appNetworkElement.DataSendBuildupItem[] ary = appHomeParams.Instance.GetCompositeItems();
		appNetworkElement.DataSendBuildupItem expItem = new appNetworkElement.DataSendBuildupItem();
		if ( ary != null )
		{
			// Mirror of the EXP check: the first EXP-category item with a valid id triggers the
			// reset confirmation before switching to TAS.
			expItem = System.Array.Find( ary, (appNetworkElement.DataSendBuildupItem o) => {
				appItemParam.BuildupData buildup = appItemParam.GetBuildupData( o.item_id );
				if ( buildup == null ) return false;
				return buildup.GetCategory() == appItemParam.BuildupData.Category.EXP;
			});
			if ( appNetworkUtil.IsValidServerId( expItem.item_id ) == true )
			{
				MaterialResetConfirm( OnTasMaterial );
				return false;
			}
		}

		OnTasMaterial();

		return false;
	}

	void OnTasMaterial()
	{
		// EXP→TAS・UNIT→TAS は引き継がない
		if ( m_UI.Select.Type != CompositeType.TAS )
		{
			// 素材選択集
			appHomeParams.Instance.Materials.Clear();
			appHomeParams.Instance.SetCompositeItems( new appNetworkElement.DataSendBuildupItem[0] );

			// 選択中UI
			m_UI.Select.SetCharMaterial( new long[0] );
			m_UI.Select.SetItemMaterial( new appNetworkElement.DataSendBuildupItem[0] );

			// 合成費用
			m_UI.Cost.SetValue(0);
			m_UI.SetPossessValue( 0, MATERIAL_MAX );
			m_UI.SetSumExp( 0 );

			// ユニット情報
			appHomeUnitCompositeView.CharaInfo idlLobbyInfo = m_UI.Chara;
			appUICharaDataIcon icon = (idlLobbyInfo != null) ? m_UI.Chara.CharaIcon : null;

			appNetworkElement.DataChara after = new appNetworkElement.DataChara();
            if (idlLobbyInfo != null && icon != null && appPlayerPrefs.TryGetCharaData(icon.dataId, out after) == true)
            {
				appCharaParam.Data paramData = after.param.root as appCharaParam.Data;
				if ( paramData != null )
				{
					//before
					idlLobbyInfo.SetBeforeLevel(paramData, (int)after.level, paramData.GetLvMax(), (int)after.extend_hp, (int)after.extend_attack, (int)after.extend_speed);

					// after
					idlLobbyInfo.SetAfterLevel(paramData, (int)after.level, paramData.GetLvMax(), (int)after.extend_hp, (int)after.extend_attack, (int)after.extend_speed);

					// luck
					idlLobbyInfo.SetBeforeLuck( after.luck, after.bonus_luck, after.extend_luck );
					idlLobbyInfo.SetAfterLuck( after.luck, after.bonus_luck, after.extend_luck );
				}
			}

			if ( m_BtnCombine != null )
			{
				m_BtnCombine.isEnabled = false;
			}
		}

		m_Type = CompositeType.TAS;
		m_UI.Select.TypeTas();
	}

	/// <summary>
	/// 選択中素材が上書きされますよ？
	/// </summary>
	private void MaterialResetConfirm( System.Action mathod )
	{
		// Only the left (OK) button receives mathod, so the tab switch and the reset happen only
		// on confirmation. The right button gets no callback here.
		appCommonWindowView window = new appCommonWindowView("changeAlert", appCommonWindowView.WindowType.DOUBLE, false);
		if (window != null)
		{
			string title   = "合成素材選択";
			string message = "選択済みの素材はリセットされます。\nよろしいですか？";
			string yes     = "OK";
			string no      = "キャンセル";

			appMessageParam.MessageSet msgs = appMessageParam.GetMessageSet( appMessageParam.Category.UI, "Unit", "CompositeWarning" );
			if ( msgs != null )
			{
				title      = msgs.GetString( "changeTitle" );
				message    = msgs.GetString( "changeMessage" );
			}

			appMessageParam.MessageSet commonMsg = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");
			if (commonMsg != null)
			{
				yes = commonMsg.GetString("ok");
				no  = commonMsg.GetString("cancel");
			}

			window.SetTitle( title );
			window.SetMessage( message );
			window.SetButtonLabel( yes, 0 );
			window.SetButtonLabel( no,  1 );
			window.SetOnDoubleLeft( mathod );

			viewController.Push( window.GetId(), window );
		}
	}

	/// <summary>
	/// ゲージ増加が終わったら
	/// </summary>
	private bool OnProdEnd( sysEventController.Message msg )
	{
		// Handles Btn_OK. The base card is read first, because its level decides between the
		// level-max window and changeSelect below. Extension values registered in OnComposite are
		// dropped before either path runs.
		appNetworkElement.DataChara after = new appNetworkElement.DataChara();
		if ( m_UI != null && m_UI.Chara != null )
		{
			appUICharaDataIcon icon = m_UI.Chara.CharaIcon;
			if ( icon != null )
			{
                appPlayerPrefs.TryGetCharaData(icon.dataId, out after);
            }

			appUiHomeCharaInfo info = m_UI.Chara.CharaInfomation;
			if ( info != null )
			{
				info.ResetRegistedExtAdd();
				info.SetUpperDisp();
			}
		}

		// Tapping during gaugePlus skips the rest of the animation. The level is derived directly
		// from m_Exp, and the gauge is set to that level's range and value. For example, if GetLv
		// returns 7 with GetExp(7)=1000 and GetExp(8)=1500, an m_Exp of 1200 shows a 1000–1500
		// gauge at 1200.
		if ( m_State.GetCurrentStateName() == "gaugePlus" )
		{
			appUIDoubleGauge gauge = m_UI.Chara.ExpGauge;
			if ( gauge != null )
			{
				int paramId = m_UI.Chara.CharaIcon.paramId;
				appCharaParam.Data data = appCharaParam.GetData( paramId );
				if ( data != null )
				{
					int lv = data.GetLv( m_Exp );
					m_UI.Chara.CharaIcon.SetLevel( lv );

					if ( lv < data.GetLvMax() )
					{
						float min = data.GetExp( lv );
						float max = data.GetExp( lv + 1 );

						gauge.SetMaxMinValue( min, max );
						gauge.SetValueForce( m_Exp );
					}

					appUiHomeCharaInfo info = m_UI.Chara.CharaInfomation;
					if ( info != null ) { info.SetLevel( lv ); }
				}
			}

			m_State.RequestState( "main" );

			appSoundManager.instance.PlaySE( "btnNext" );
		}
		else
		{
			// ステートタイマーで時間稼ぎ後に画面遷移
			if ( m_State.time >= 1.0f )
			{
				// 現在のステートイベントではレベルMAX演出は終わってる
				// (m_BeforeLevelで「前」レベルはとってるのでMAXに引っ掛からない)
				bool levelFlag = true;

				appCharaParam.Data data = after.param.root as appCharaParam.Data;
				if ( data != null )
				{
					int max = data.GetLvMax();
					levelFlag &= after.level >= max;
					levelFlag &= m_BeforeLevel <  max;
				}

				// The level-max window appears only when the unit now meets its max level and
				// m_BeforeLevel was below it; its OK pops this view. Otherwise the screen resets
				// through changeSelect. Taps less than 1 second into the current state do nothing.
				if ( levelFlag == true )
				{
					appCommonWindowView levelMaxWindow = new appCommonWindowView("levelMax", appCommonWindowView.WindowType.SINGLE, false);
					if (levelMaxWindow != null)
					{
						string msgTitle = "レベル最大";
						string msgText  = "ユニットのレベルが最大になりました。\n合成元選択画面に戻ります。";
						string msgOk    = "OK";

						appMessageParam.MessageSet msgs = appMessageParam.GetMessageSet( appMessageParam.Category.UI, "Unit", "Composite" );
						if ( msgs != null )
						{
							msgTitle = msgs.GetString( "levelMaxTitle" );
							msgText  = msgs.GetString( "levelMaxMessage" );
						}

						msgOk = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");

						levelMaxWindow.SetTitle( msgTitle );
						levelMaxWindow.SetMessage( msgText );
						levelMaxWindow.SetButtonLabel( msgOk, 0 );
						levelMaxWindow.SetOnSingle(() => { viewController.Pop(); });

						viewController.Push( levelMaxWindow.GetId(), levelMaxWindow );
					}
				}
				else
				{
					// 素材選択へ戻る
					m_State.RequestState( "changeSelect" );
				}

				appSoundManager.instance.PlaySE( "btnNext" );
			}
		}

		return false;
	}

	/// <summary>
	/// 素材写真を長押ししたらステータスビューを呼ぶぽ
	/// </summary>
	private bool OnShowStatus(sysEventController.Message msg)
	{
		// 演出中は禁止
		string stateName = m_State.GetCurrentStateName();
		// Status is blocked during gaugePlus and levelUp.
		if (stateName == "gaugePlus" || stateName == "levelUp") return false;

		// indexが指定されていれば左上のアイコンはスキップ
		long dataId = 0;
		sysValue index;
		// A press carrying an "index" field comes from a material slot and resolves through
		// Select.GetId. The base icon sends none and resolves to the base unit. A data id of 0
		// means an empty slot and pushes nothing.
		if (msg.valueList.TryGetField("index", out index) == true)
		{
			int materialIndex = msg.GetValueInt("index");
			dataId = m_UI.Select.GetId(materialIndex);
		}
		else
		{
			dataId = m_UI.Chara.CharaIcon.dataId;
		}

		// 無効IDなら抜ける
		if (dataId == 0) return false;

		viewController.Push("unitStatus", new appHomeUnitStatusView("unitStatus", dataId, appHomeUnitStatusView.ViewMode.DATA));

		return false;
	}

	/// <summary>
	/// 作成コスト確認
	/// </summary>
	private void OnCombineCheckCharaRarity()
	{
		// Reads the unit materials from the shared list for the rarity check.
		long[] materialIds = appHomeParams.Instance.Materials.ToArray();

		// Units returned by CheckRarityOver for CHECK_RARITY (3) trigger a warning that lists
		// them, with <n> in the message replaced by 3. When none are returned, the chain continues
		// straight to OnCombineCheckParams; Yes in the warning continues there too.
		appNetworkElement.DataChara[] rareOvers = appUIUtil.CheckRarityOver( materialIds, CHECK_RARITY );
		if ( rareOvers == null || rareOvers.Length <= 0 )
		{
			OnCombineCheckParams(); return;
		}

		appCommonWindowView rareWindow = new appCommonWindowView("rariConfirm", appCommonWindowView.WindowType.ICON, false);
		if (rareWindow != null)
		{
			appMessageParam.MessageSet msgs = appMessageParam.GetMessageSet( appMessageParam.Category.UI, "Unit", "RarityConfirm" );
			if ( msgs != null )
			{
				rareWindow.SetTitle( msgs.GetString( "title" ) );
				string message = msgs.GetString( "message" );
				message = message.Replace( "<n>", System.Convert.ToString( CHECK_RARITY ) );
				rareWindow.SetMessage( message );
			}

			appMessageParam.MessageSet commonMsg = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");
			if (commonMsg != null)
			{
				rareWindow.SetButtonLabel( commonMsg.GetString( "yes" ), 0 );
				rareWindow.SetButtonLabel( commonMsg.GetString( "no" ),  1 );
			}

			rareWindow.SetOnDoubleLeft( OnCombineCheckParams );
			rareWindow.SetOnDoubleRight( () => { OnInputEnable(); } );

			appCommonWindowView.CharaParams[] charaParams = new appCommonWindowView.CharaParams[rareOvers.Length];
			for (int i = 0; i < charaParams.Length; i++)
			{
				charaParams[i] = new appCommonWindowView.CharaParams(rareOvers[i].id, (int)rareOvers[i].level, rareOvers[i].luck, rareOvers[i].bonus_luck, rareOvers[i].extend_luck);
			}
			rareWindow.SetCharaParams( charaParams );
			rareWindow.SetCharaIconType( appUICharaDataIcon.DispType.LEVEL );

			viewController.Push( rareWindow.GetId(), rareWindow );
		}
	}

	/// <summary>
	/// 作成アイテムレア度確認
	/// </summary>
	private void OnCombineCheckItemRarity()
	{
		appNetworkElement.DataSendBuildupItem[] materialIds = appHomeParams.Instance.GetCompositeItems();

		// Item counterpart of the unit rarity check. It uses the messageItem text and lists the
		// over-rarity items instead of characters.
		appNetworkElement.DataSendBuildupItem[] rareOvers = appUIUtil.CheckRarityOver( materialIds, CHECK_RARITY );
		if ( rareOvers == null || rareOvers.Length <= 0 )
		{
			OnCombineCheckParams(); return;
		}

		appCommonWindowView rareWindow = new appCommonWindowView("rariConfirm", appCommonWindowView.WindowType.ICON, false);
		if (rareWindow != null)
		{
			appMessageParam.MessageSet msgs = appMessageParam.GetMessageSet( appMessageParam.Category.UI, "Unit", "RarityConfirm" );
			if ( msgs != null )
			{
				rareWindow.SetTitle( msgs.GetString( "title" ) );
				string message = msgs.GetString( "messageItem" );
				message = message.Replace( "<n>", System.Convert.ToString( CHECK_RARITY ) );
				rareWindow.SetMessage( message );
			}

			appMessageParam.MessageSet commonMsg = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");
			if (commonMsg != null)
			{
				rareWindow.SetButtonLabel( commonMsg.GetString( "yes" ), 0 );
				rareWindow.SetButtonLabel( commonMsg.GetString( "no" ),  1 );
			}

			rareWindow.SetOnDoubleLeft( OnCombineCheckParams );
			rareWindow.SetOnDoubleRight( () => { OnInputEnable(); } );

			rareWindow.SetItemParams( rareOvers );

			viewController.Push( rareWindow.GetId(), rareWindow );
		}
	}

	/// <summary>
	/// 作成の妥当性
	/// </summary>
	void OnCombineCheckParams()
	{
		// Final projection before sending. It loads the base unit and computes the EXP and
		// extension gains for the current material type. It warns when EXP, HP, attack, speed or
		// luck would exceed its cap; when none would, OnCombine runs directly. If the unit or its
		// param data cannot be loaded, it only re-enables input.
		appCharaParam.Data paramData = null;

		// 対象のカード
		appNetworkElement.DataChara targetCard = new appNetworkElement.DataChara();
        if (appPlayerPrefs.TryGetCharaData(m_SelectedId, out targetCard) == false)
        {
			OnInputEnable(); return;
		}

		paramData = targetCard.param.root as appCharaParam.Data;
		if ( paramData == null ) { OnInputEnable(); return; }

		int maxLv = paramData.GetLvMax();

		// 合成後の予定値
		appExpParam.Exp exp = appExpParam.GetExp( paramData.GetRarity(), maxLv );
		// maxExp is the EXP for this rarity at the max level. Without a table entry, long.MaxValue
		// means there is no EXP cap.
		long maxExp = ( exp != null ) ? exp.GetExp() : long.MaxValue;
		long compExp = 0;

		float work0 = 0.0f;
		float work1 = 0.0f;
		float work2 = 0.0f;

		int luckmax = appRarityParam.GetTotalLuckMax( paramData.GetRarity() );
		// luckNum starts as the current total luck clamped to 1..luckmax. Only the UNIT branch
		// replaces it with a projected value.
		int luckNum = Mathf.Clamp( targetCard.luck + targetCard.bonus_luck + targetCard.extend_luck, 1, luckmax );
		int gaugeBonus = 0;

		// Each flag starts true only while the unit is below its threshold. The UNIT branch keeps
		// a flag only if the projected luck reaches the threshold, so the flag marks a threshold
		// being crossed. For example, with luck_max 50, base luck 45 and projected 52 the flag
		// stays true, while base luck 50 clears it at once.
		m_IsBeLuckMax      = targetCard.luck < appCommonParam.GetConstInt( appCommonParam.Category.SYSTEM, "luck_max" );
		m_IsBeLuckUltimate = targetCard.totalLuck < appCommonParam.GetConstInt( appCommonParam.Category.SYSTEM, "luck_ultimate" );

		switch( m_Type )
		{
		case CompositeType.UNIT:
			long[] charMats = appHomeParams.Instance.Materials.ToArray();

			//	所持数の確認が不要になった、UnitComposite・Support・合成一括のActivateタイミングで所持数を計測する
			//	合成ロック中に合成リストが変更されるとここで重くなる
			System.Collections.Generic.List<appNetworkElement.DataChara> cardData = new System.Collections.Generic.List<appNetworkElement.DataChara>();
			for ( int i = 0; charMats != null && i < charMats.Length; i++ )
			{
				appNetworkElement.DataChara card = new appNetworkElement.DataChara();
                if (appPlayerPrefs.TryGetCharaData(charMats[i], out card) == true)
                {
					cardData.Add( card );
				}
			}

			// Each material found in appPlayerPrefs adds to the EXP and extension gains.
			// GetCompLuckClamp below also returns gaugeBonus, which feeds the luckOver test.
			compExp = appUIUtil.GetCompExp( paramData.GetAttrType(), cardData.ToArray() );
			appUIUtil.GetCompExtParams( targetCard, cardData.ToArray(), out work0, out work1, out work2 );

			// 合成すると運気が減る場合もあるので、ぢゃんと確認する
			luckNum = appUIUtil.GetCompLuckClamp( targetCard, cardData.ToArray(), out gaugeBonus );

			// These flags are later read by OnCombineSuccess and StateDirection_Begin to choose
			// the luck direction.
			m_IsBeLuckMax &= luckNum >= appCommonParam.GetConstInt( appCommonParam.Category.SYSTEM, "luck_max" );
			m_IsBeLuckUltimate &= luckNum >= appCommonParam.GetConstInt( appCommonParam.Category.SYSTEM, "luck_ultimate" );

			break;

		case CompositeType.EXP:
		case CompositeType.TAS:
			appNetworkElement.DataSendBuildupItem[] itemMats = appHomeParams.Instance.GetCompositeItems();

			compExp = appUIUtil.GetCompExp( paramData.GetAttrType(), itemMats );
			appUIUtil.GetCompExtParams( targetCard, itemMats, out work0, out work1, out work2 );

			// 運気が減ることはないので合成前の値を初期値に
			m_IsBeLuckMax      = false;
			// Item materials never raise luck, so both flags are cleared and no luck direction is
			// chosen.
			m_IsBeLuckUltimate = false;
			break;
		}

		// Caps are scaled by 0.001 before comparing with the real extension values. For example,
		// GetExtLifeMax 20500 gives a limit of 20, so a real HP extension of 18 plus a gain of 3
		// overflows.
		int extLimitHp = Mathf.FloorToInt( paramData.GetExtLifeMax() * 0.001f );
		int extLimitAtk = Mathf.FloorToInt( paramData.GetExtAtkMax() * 0.001f );
		int extLimitSpd = Mathf.FloorToInt( paramData.GetExtSpdMax() * 0.001f );
		// expOver also needs a positive gain, so materials that add no EXP never raise the EXP
		// warning.
		bool expOver  = targetCard.experience + compExp > maxExp && compExp > 0;
		bool hpOver   = extLimitHp < targetCard.realExtHp + (int)work0;
		bool atkOver  = extLimitAtk < targetCard.realExtAtk + (int)work1;
		bool spdOver  = extLimitSpd < targetCard.realExtSpd + (int)work2;
		bool luckOver = luckmax < targetCard.totalLuck + gaugeBonus;

		if ( expOver == false && hpOver == false && atkOver == false && spdOver == false && luckOver == false )
		{
			OnCombine(); return;
		}

		appCommonWindowView combWindow = new appCommonWindowView("overConbineAlert", appCommonWindowView.WindowType.DOUBLE, false);
		if (combWindow != null)
		{
			string title    = string.Empty;
			string message  = string.Empty;
			string yes      = string.Empty;
			string no       = string.Empty;

			appMessageParam.MessageSet msgs = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Unit", "CompositeWarning");
			if (msgs != null)
			{
				title   = msgs.GetString("overTitle");
				message = msgs.GetString("overMsg");

				// EXP・TAS素材導入に対応してパラメータを細かく
				msgs = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Unit", "Params");
				if ( msgs != null )
				{
					string param = string.Empty;
					// Each overflowing stat adds its own line to the <param> placeholder in the
					// warning text.
					if (expOver == true) param += msgs.GetString("exp") + "\n";
					if (hpOver  == true) param += msgs.GetString("hp") + "\n";
					if (atkOver == true) param += msgs.GetString("attack") + "\n";
					if (spdOver == true) param += msgs.GetString("speed") + "\n";
					if (luckOver == true) param += msgs.GetString("luck") + "\n";

					message = message.Replace( "<param>", param );
				}
			}

			appMessageParam.MessageSet commonMsg = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");
			if (commonMsg != null)
			{
				yes = commonMsg.GetString("yes");
				no = commonMsg.GetString("no");
			}

			combWindow.SetTitle(title);
			combWindow.SetMessage(message);
			combWindow.SetButtonLabel(yes, 0);
			combWindow.SetButtonLabel(no, 1);
			// Yes sends the request despite the overflow; No re-enables input.
			combWindow.SetOnDoubleLeft(OnCombine);
			combWindow.SetOnDoubleRight(() => { OnInputEnable(); });

			viewController.Push(combWindow.GetId(), combWindow);
		}
	}

	private bool IsCompositeFailed( int haveNum, int matNum )
	{
		// Only unit materials can fail this check: at least 4 units must remain after the
		// materials are used up. For example, 13 owned with 10 materials leaves 3 and fails, while
		// 14 with 10 leaves 4 and passes.
		if ( m_Type != CompositeType.UNIT ) { return false; }

		// 合成によって活性度が維持できなくなる(４体残らない)場合はＮＧ
		return ( haveNum - matNum ) < 4;
	}

	/// <summary>
	/// 最終実行確認
	/// </summary>
	private void OnCombine()
	{
		// 通信中は受け付けない
		if ( NGUILoading.HasInstance() ) return;

		// 素材が足りないときは演出に進めない
		System.Collections.Generic.List<int> cntr = new System.Collections.Generic.List<int>();
		// After the guard against an existing loading indicator, which blocks double sends, valid
		// slot ids are collected per type: paramId for unit icons and GetId for item icons. An
		// empty slot array ends the call here.
		switch ( m_Type )
		{
		case CompositeType.UNIT:
			appUICharaDataIcon[] chars = m_UI.Select.CharMaterials;
			if ( chars != null && chars.Length <= 0 ) return;

			for ( int i = 0; i < chars.Length; i++ )
			{
				if ( chars[i].isValid == false ) continue;

				cntr.Add( chars[i].paramId );
			}
			break;

		case CompositeType.EXP:
		case CompositeType.TAS:
			appUIItemIcon[] items = m_UI.Select.ItemMaterials;
			if ( items != null && items.Length <= 0 ) return;

			for ( int i = 0; i < items.Length; i++ )
			{
				if ( items[i].isValid == false ) continue;

				cntr.Add( items[i].GetId() );
			}
			break;
		}

		// 合成が決定されたときだけ合成不可判定用情報を出力する
		if ( IsCompositeFailed( appPlayerPrefs.charaDatas.Length, cntr.Count ) == true )
		{
			// Raised when IsCompositeFailed sees too few units left, counting
			// appPlayerPrefs.charaDatas.Length as owned. OK re-enables input and nothing is sent.
			appCommonWindowView window = new appCommonWindowView("cannotCombine", appCommonWindowView.WindowType.SINGLE, false);
			if (window != null)
			{

				appMessageParam.MessageSet msg = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Unit", "Composite");
				if (msg != null)
				{
					window.SetTitle(msg.GetString("cannotTitle"));
					window.SetMessage(msg.GetString("cannotMessage"));
				}

				string ok = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
				window.SetButtonLabel(ok, 0);
				window.SetOnSingle(() => { OnInputEnable(); });

				viewController.Push(window.GetId(), window);
			}

			return;
		}

		// 合成方法方が一致してないのでとりあえずCharaとCompositeItemから仮想Paramを生成して
		// CompositeView側で表示できるように調整する
		m_MaterialsForDir = new appHomeCompositeDirectionView.MaterialParam[cntr.Count];
		// Each collected id becomes a MaterialParam for the direction view: CHARA for unit
		// materials, ITEM for EXP and TAS materials.
		for ( int i = 0; i < cntr.Count; i++ )
		{
			appHomeCompositeDirectionView.MaterialParam param = new appHomeCompositeDirectionView.MaterialParam();
			param.id = cntr[i];
			switch ( m_Type )
			{
			case CompositeType.UNIT:
				param.type = appHomeCompositeDirectionView.MaterialParam.Type.CHARA;
				break;

			case CompositeType.EXP:
			case CompositeType.TAS:
				param.type = appHomeCompositeDirectionView.MaterialParam.Type.ITEM;
				break;
			}

			m_MaterialsForDir[i] = param;
		}

		appNetworkElement.DataChara dataChara = new appNetworkElement.DataChara();
        if (appPlayerPrefs.TryGetCharaData(m_SelectedId, out dataChara) == true)
        {
			// Baselines are refreshed right before sending, so post-combine highlights compare
			// against the level and luck at send time.
			m_BeforeLevel = (int)dataChara.level;

			m_BeforeLuck = dataChara.luck + dataChara.bonus_luck + dataChara.extend_luck;
		}

		// The request takes its materials from the shared lists, not from the slot icons. The
		// loading indicator is created only if absent, and input stays off until the success or
		// error callback.
		appNetElm_CharCombine combine = new appNetElm_CharCombine(new appNetElm_CharCombine.Request(){
            user_char_id = m_SelectedId,
            material_user_char_ids = appHomeParams.Instance.Materials.ToArray(),
            buildup_items = appHomeParams.Instance.GetCompositeItems()
        });
		if ( combine != null )
		{
			combine.OnSuccess  = OnCombineSuccess;
			combine.OnErrBegin = OnCombineErrorBegin;
			combine.OnError    = OnCombineError;
		}

		appNetwork.instance.RequestAdd( combine );
		if ( !NGUILoading.HasInstance() )
		{
			NGUILoading.Create( "connecting" , true);
		}

		OnInputDisable();
	}

	/// <summary>
	/// サーバとの通信が成功した
	/// </summary>
	private void OnCombineSuccess(appNetworkElement elm)
	{
		// The returned player and unit data are stored first, because every later state reads the
		// base unit back from appPlayerPrefs.
		appNetElm_CharCombine.Response combResponse = elm.GetResponse<appNetElm_CharCombine.Response>();

		if (combResponse != null)
		{
			m_IsGreatSuccess = combResponse.isGreatSuccess;

			appPlayerPrefs.playerData = combResponse.user;
			appPlayerPrefs.SetCharaData(combResponse.user_chars);
			
			appPlayerPrefs.SavePlayer();

            appNetworkElement.DataChara dataChara = new appNetworkElement.DataChara();

            if (appPlayerPrefs.TryGetCharaData(m_SelectedId, out dataChara) == true)
            {
				// m_Exp becomes the unit's new total experience, the target the gauge animates
				// toward across levels.
				m_Exp = dataChara.experience;
			}

			// 演出カット時は運気演出がなければその場でゲージ増加
			bool isForceDir = ( appPlayerPrefs.isCutDirection && ( m_IsBeLuckMax == false && m_IsBeLuckUltimate == false ) );
			// With cut directions and no luck event, the view goes straight to gaugePlus.
			// Otherwise closeUI starts the path through the direction view. The material lists are
			// cleared below even if the response is missing.
			if ( isForceDir )
			{
				m_State.RequestState( "gaugePlus" );
			}
			else
			{
				// 演出ビューへ
				m_State.RequestState( "closeUI" );
			}
		}

		// 素材集
		appHomeParams.Instance.Materials.Clear();
		appHomeParams.Instance.SetCompositeItems( new appNetworkElement.DataSendBuildupItem[0] );

		if ( NGUILoading.HasInstance() )
		{
			NGUILoading.Destroy();
		}

		OnInputEnable();
	}

	/// <summary>
	/// サーバとの通信がエラーなう
	/// </summary>
	private void OnCombineErrorBegin()
	{
		// Only removes the loading indicator; input comes back in OnCombineError.
		if ( NGUILoading.HasInstance() )
		{
			NGUILoading.Destroy();
		}
	}

	private void OnCombineError(appNetworkElement elm)
	{
		// Re-enables input so the player can retry.
		OnInputEnable();
	}

	/// <summary>
	/// 強化の受付でユニットセレクトから戻ってきた時用(交換)
	/// </summary>
	public override void OnActiveEnable()
	{
		// Runs whenever the view becomes active again, for example after a material list closes.
		// It needs the UI fully built, takes the base unit from appHomeParams.Instance.Selected,
		// and recomputes the count, cost, EXP, level, luck and extensions for the current type.
		base.OnActiveEnable();

		if ( m_BtnContainer == null ) { return; }
		if ( m_UI == null ) { return; }
		if ( m_UI.Chara == null || m_UI.Cost == null || m_UI.Select == null ) { return; }
		
		// 選択中強化対象
		m_SelectedId = appHomeParams.Instance.Selected;

		appNetworkElement.DataChara targetCard = new appNetworkElement.DataChara();
        if (appPlayerPrefs.TryGetCharaData(m_SelectedId, out targetCard) == false)
        {
			return;
		}
		
		// 属性
		appCommonParam.AttrType attrType = appCommonParam.AttrType.NONE;

		appCharaParam.Data targetParam = targetCard.param.root as appCharaParam.Data;
		if ( targetParam != null )
		{
			attrType = targetParam.GetAttrType();
		}

		//! 確認演出ビュー向けに事前準備を行ってなかったらプログレスアップ演出などなくなる
		bool isDirection = ( m_State.GetCurrentStateName() == "direction" );

		// Defaults keep the card's current level and luck. During the direction state, the
		// projected level, luck and extensions are not computed, so the labels keep their
		// pre-combine values.
		int havePossessNum   = 0;
		long compExp         = 0;
		int cost             = 0;
		int compLv           = (int)targetCard.level;
		int compLuck         = targetCard.luck + targetCard.bonus_luck + targetCard.extend_luck;
		float compExtHp      = 0;
		float compExtAtk     = 0;
		float compExtSpd     = 0;

		
		switch( m_Type )
		{
		case CompositeType.UNIT:
			// 素材に鍵がかかってたらunitListリロード時に除外
			List<long> matsInList = appHomeParams.Instance.Materials;
			// Locked units are removed, and the filtered list is written back into the shared
			// material list, so the later request never includes them.
			matsInList = matsInList.FindAll( (long o) => { return appPlayerPrefs.IsLockUnit( o ) == false; } );
			appHomeParams.Instance.Materials.Clear();
			appHomeParams.Instance.Materials.AddRange( matsInList );

			List<appNetworkElement.DataChara> matsList = new List< appNetworkElement.DataChara >();
			for ( int i = 0; matsInList != null && i < matsInList.Count; i++ )
			{
				appNetworkElement.DataChara card = new appNetworkElement.DataChara();
                if (appPlayerPrefs.TryGetCharaData(matsInList[i], out card) == true)
                {
					matsList.Add( card );
				}
			}

			m_UI.Select.SetCharMaterial( matsInList.ToArray() );

			havePossessNum = matsInList.Count;
			compExp        = appUIUtil.GetCompExp( attrType, matsList.ToArray() );
			cost           = appUIUtil.GetCompCost( targetCard, matsList.ToArray() );

			// Outside the direction state the level is projected from the EXP gain, the luck
			// clamped through GetCompLuckClamp and the extension gains collected.
			if ( isDirection == false ) 
			{
				compLv     = appUIUtil.GetCompLevel( targetCard, compExp );
				compLuck   = appUIUtil.GetCompLuckClamp( targetCard, matsList.ToArray() );
				appUIUtil.GetCompExtParams( targetCard, matsList.ToArray(), out compExtHp, out compExtAtk, out compExtSpd );
			}

			break;

		case CompositeType.EXP:
		case CompositeType.TAS:
			appNetworkElement.DataSendBuildupItem[] items = appHomeParams.Instance.GetCompositeItems();

			//!> アイテムマテリアルを初期化
			//!> 合成素材の情報でアイコン生成
			//!> 素材数情報確定・ボタン制限第２関門
			//!> 合成コスト確定・こちらのボタン制限もかな？
			//!> 合成後のレベルを確定
			//!> 所持運気の表示

			m_UI.Select.SetItemMaterial( items );

			havePossessNum = items.Length;
			compExp        = appUIUtil.GetCompExp( attrType, items );
			cost           = appUIUtil.GetCompCost( m_SelectedId, items );

			if ( isDirection == false ) 
			{
				compLv     = appUIUtil.GetCompLevel( targetCard, compExp );
				appUIUtil.GetCompExtParams( targetCard, items, out compExtHp, out compExtAtk, out compExtSpd );
			}

			break;
		}

		// The count shows for example 3/10; for items it counts item entries, not their
		// quantities.
		m_UI.SetPossessValue( havePossessNum, MATERIAL_MAX );
		m_UI.Cost.SetValue(cost);
		if ( targetParam != null )
		{
			if ( m_State.GetCurrentStateName() != "direction" )
			{
				// Card extend values use the 1000-scaled unit while the gains are real values, so
				// gains are multiplied by 1000. For example, extend_hp 15000 plus a gain of 2 is
				// shown as 17000.
				float extLimitHp = (int)targetCard.extend_hp + compExtHp * 1000;
				float extLimitAtk = (int)targetCard.extend_attack + compExtAtk * 1000;
				float extLimitSpd = (int)targetCard.extend_speed + compExtSpd * 1000;

				//after
				m_UI.Chara.SetAfterLevel(targetParam, compLv, targetParam.GetLvMax(), (float)extLimitHp, (float)extLimitAtk, (float)extLimitSpd);
			}
			else
			{
				//after
				m_UI.Chara.SetAfterLevel(targetParam, compLv, targetParam.GetLvMax(), (int)targetCard.extend_hp, (int)targetCard.extend_attack, (int)targetCard.extend_speed);
			}

			// 運気の算出
			int luck   = compLuck;
			int bonus  = 0;
			int ext    = 0;
			appRarityParam.Rarity rarity = appRarityParam.GetRarityParam( targetParam.GetRarity() );
			if ( rarity != null )
			{
				// Splits the projected total into base, bonus and extended luck. With a luck max
				// of 50 and bonus luck of 10, a total of 65 shows 50/10/5. A total of 55 gives an
				// ext of -5, which the clamp raises to 0, and a total of 40 gives 40/0/0.
				int limit = rarity.GetLuckMax();
				luck      = ( compLuck >= limit ) ? limit : luck;
				bonus     = ( compLuck >= limit ) ? rarity.GetBonusLuck() : 0;
				ext       = ( bonus > 0 ) ? compLuck - rarity.GetLuckMax() - bonus : 0;
			}

			luck  = Mathf.Clamp( luck, 1, rarity.GetLuckMax() );
			bonus = Mathf.Clamp( bonus, 0, rarity.GetBonusLuck() );
			ext   = Mathf.Clamp( ext, 0, rarity.GetExtendLuckMax() );
			m_UI.Chara.SetAfterLuck( luck, bonus, ext );
		}

		appUiHomeCharaInfo info = ( m_UI.Chara != null ) ? m_UI.Chara.CharaInfomation : null;
		if ( info != null )
		{
			// Gains are shown against the unit's current extensions. During the direction the
			// level stays at m_BeforeLevel; otherwise ChangeLevel animates when the projected
			// level is higher.
			info.SetExtAdd( compExtHp, compExtAtk, compExtSpd );
			info.SetupExt( targetParam, (int)targetCard.level, targetCard.realExtHp, targetCard.realExtAtk, targetCard.realExtSpd );
			
			if ( isDirection == true )
			{
				// 演出強制待機のときは単純に前の数値表示
				info.SetLevel( m_BeforeLevel );
			}
			else
			{
				info.ChangeLevel( compLv, ( m_BeforeLevel < compLv ) );
			}
		}

		m_UI.SetSumExp( compExp );

		if ( m_BtnCombine != null )
		{
			// The button needs at least one material and a cost within the player's coins. The
			// cannot-afford banner shows only when coins are short.
			bool num   = havePossessNum > 0;
			bool cost2 = cost <= appPlayerPrefs.playerData.coin;
			m_BtnCombine.isEnabled = num && cost2;
			m_UI.SetCannotEnable( !cost2 );
		}

		// レベルアップ中
		PlayTween( m_OpenClose.TweenList.GetGroup( TWEEN_CHANGE_LEVEL ), ( m_BeforeLevel < compLv ) );
		// The level and luck highlight tweens play only when the projection exceeds the baselines
		// recorded in CompornentSetup or OnCombine; otherwise they are reset to their resting
		// look.
		PlayTween( m_OpenClose.TweenList.GetGroup( TWEEN_CHANGE_LUCK ), ( m_BeforeLuck < compLuck ) );
	}

	/// <summary>
	/// 掲示画面を出すかどうか
	/// </summary>
	private bool IsTutorial()
	{
		// Shown at most once: an existing flag skips it, and a player rank above MATERIAL_MAX (10)
		// sets the flag without showing the window.
		if (appPlayerPrefs.IsTutorialFlag(TUTORIAL_KEY))
		{
			return false;
		}

		//ランク制限で表示しない
		if (appPlayerPrefs.playerData.rank > MATERIAL_MAX)
		{
			appPlayerPrefs.SetTutorialFlag(TUTORIAL_KEY, true);
			return false;
		}

		return true;
	}

	/// <summary>
	/// グループ指定のトゥイーンを指定状態でクリアしておく
	/// 未設定時の初期値デフォルトの仕上がりにしておく
	/// </summary>
	private void PlayTween( NGUITweenList.Group grp, bool isPlay )
	{
		// A missing or empty group is ignored. true plays the group; false resets and stops it so
		// it rests at its starting pose.
		if ( grp == null || grp.tweens.Length <= 0 ) { return; }

		if ( isPlay )
		{
			grp.Play( true, true );
		}
		else
		{
			grp.Reset();
			grp.Stop();
		}
	}

    #endregion // Private Functions

    #region Private classes

    /// <summary>
    /// Event ids registered in Initialize. MAX sizes touchEvent's table, so new events must come
    /// before it.
    /// </summary>
    private enum TouchEvent
    {
        RETURN          = 0, //!< 戻る
        SELECT_MATERIAL = 1, //!< 素材追加
        COMPOSITE       = 2, //!< 合成
        CHANGE_BASE     = 3, //!< ベース切り替え
        UNIT_MATERIAL   = 4, //!< 切り替え：素材ユニット
        EXP_MATERIAL    = 5, //!< 切り替え：素材経験値
        TAS_MATERIAL    = 6, //!< 切り替え：素材突破玉
        PROD_END        = 7, // ゲージ増加が終わったら
        SHOW_STATUS     = 8, // 素材写真を長押ししたらステータスビューを呼ぶぽ
        MAX             = 9
    }

	/// <summary>
	/// Wraps the prefab's widgets under one root. Character info is always built, while the
	/// material area and result banner are built only when their objects are found. The cannot
	/// banner and the EXP sum start hidden and zero.
	/// </summary>
	private class UICompositeView
	{
		private CharaInfo m_Chara = null;
		public  CharaInfo Chara { get { return m_Chara; } }

		private SelectMaterial m_Select = null;
		public SelectMaterial Select { get { return m_Select; } }

		private CompositeResult m_Result = null;
		public CompositeResult Result { get { return m_Result; } }

		/// <summary>
		/// 持ち上限
		/// </summary>
		private UILabel m_Possess = null;

		/// <summary>
		/// 費用
		/// </summary>
		private appUICommonClass.CommonLabel m_Cost = null;
		public appUICommonClass.CommonLabel Cost { get { return m_Cost; } }

		/// <summary>
		/// 費用不足警告垂れ幕
		/// </summary>
		private GameObject m_Cannot = null;

		/// <summary>
		/// 合成増加経験値
		/// </summary>
		private UILabel m_SumExp = null;

		public UICompositeView() : base()
		{
		}

		/// <summary>
		/// root UIRoot直下というか
		/// </summary>
		public void Initialize( GameObject root )
		{
			GameObject work = null;

			// キャラ情報
			m_Chara = new CharaInfo();
			m_Chara.Initialize( root );

			// 素材欄
			work = GameObjectUtil.FindChildAll( root, "Material", true );
			if ( work != null )
			{
				m_Select = new SelectMaterial();
				m_Select.Initialize( work );
			}

			// 演出
			work = GameObjectUtil.FindChildAll( root, "Result", true );
			if ( work != null )
			{
				m_Result = new CompositeResult();
				m_Result.Initialize( work );
			}

			// 持ち上限
			m_Possess = GameObjectUtil.FindChildComponentAll< UILabel >( root, "SelectLabel", true );

			// 費用
			work = GameObjectUtil.FindChildAll( root, "CostLabel", true );
			if ( work != null )
			{
				// m_Cost is created only when CostTitleLabel exists under CostLabel, and it reads
				// its number from CostNumberLabel.
				GameObject wk = GameObjectUtil.FindChildAll( work, "CostTitleLabel", true );
				if ( wk != null )
				{
					m_Cost = new appUICommonClass.CommonLabel();
					m_Cost.Initialize( work, "CostNumberLabel" );
				}
			}

			// アラート
			m_Cannot = GameObjectUtil.FindChildAll( root, "CannotLabel", true );
			SetCannotEnable( false );

			// サムえくすぺ
			m_SumExp = GameObjectUtil.FindChildComponentAll<UILabel>( root, "SumExpValue", true );
			SetSumExp( 0 );
		}

		public void Update()
		{
			if ( m_Chara != null ) { m_Chara.Update(); }
			if ( m_Select != null ) { m_Select.Update(); }
		}

		/// <summary>
		/// チャラ情報とか素材Iconの生成が全部終わったか
		/// </summary>
		public bool IsIconSetuped()
		{
			// Checks every slot icon, including empty ones. A missing Chara or Select counts as
			// ready.
			if ( m_Chara != null && !m_Chara.IsIconSetuped() ) { return false; }
			if ( m_Select != null && !m_Select.IsIconSetuped() ) { return false; }

			return true;
		}

		/// <summary>
		/// 解放
		/// </summary>
		public void Release()
		{
			if ( m_Chara != null ) { m_Chara.Release(); m_Chara = null; }
			if ( m_Select != null ) { m_Select.Release(); m_Select = null; }
		}

		/// <summary>
		/// 素材選択要素をアクティベート
		/// results要素を非表示処理としてページャ的に使用（要望によりnullの場合あり）
		/// </summary>
		public void SelectMaterial()
		{
			if ( m_Select != null ) { m_Select.SetActive( true ); }
			if ( m_Result != null ) { m_Result.Disactivate(); }
		}

		public void SetSelectActivate( bool isActive )
		{
			if ( m_Select != null ) { m_Select.SetActive( isActive ); }
		}

		/// <summary>
		/// 演出要素をアクティベートと素材などを非表示
		/// </summary>
		public void ActivateCompositeResult( bool isGreatSuccess )
		{
			if ( m_Select != null ) { m_Select.SetActive( false ); }
			if ( m_Result != null ) { m_Result.Activate( isGreatSuccess ); }
		}

		/// <summary>
		/// 費用不足警告を出すかどうか
		/// </summary>
		/// <param name="isEnable"></param>
		public void SetCannotEnable( bool isEnable )
		{
			if ( m_Cannot != null ) { m_Cannot.SetActive( isEnable ); }
		}

		/// <summary>
		/// 経験値内訳を右端に出力
		/// </summary>
		public void SetSumExp( long value )
		{
			if ( m_SumExp != null ) { NGUIUtil.SetNumToText( m_SumExp, value ); }
		}

		/// <summary>
		/// 選択数表示
		/// </summary>
		public void SetPossessValue( int value, int max )
		{
			// Shows e.g. "3/10".
			if ( m_Possess != null ) { m_Possess.text = value.ToString() + "/" + max.ToString(); }
		}

		/// <summary>
		/// 全てのアイコンの生成が終わったかどうか
		/// </summary>
		public bool IsIconsSetuped()
		{
			// Unlike IsIconSetuped, this skips empty slot icons and requires both parts to exist.
			const bool LOAD_END = true;

			bool state = true;
			state &= m_Chara.IsIconSetuped();
			state &= m_Select.IsIconsSetuped() == LOAD_END;

			return state;
		}

		/// <summary>
		/// 結果ビューはアクティブですか？
		/// </summary>
		/// <returns></returns>
		public bool IsActiveResult()
		{
			// The result banner's active flag is what StateGaugePlus_Begin uses to tell its first
			// pass from later ones.
			if ( m_Result != null ) { return m_Result.IsActive; }
			return false;
		}
	}

	/// <summary>
	/// パワーバー制御
	/// </summary>
	private enum GaugeType
	{
		HP = 0, //!< ＨＰ
		ATTACK,//!< 攻撃力
		MOVE_SPEED, //!< 移動速度
		ATTACK_SPEED, //!< 攻撃速度
		CRITICAL, //!< クリ
		MAX
	}

	/// <summary>
	/// Holds the base unit's icon, info panel, EXP gauge, before/after level labels and luck icons.
	/// Each object is looked up by name under the shared root and stays null when missing.
	/// </summary>
	private class CharaInfo
	{
		private GameObject              root       = null; //!< 上位
		private appUICharaDataIcon      dataIcon   = null; //!< ちゃらでーたいこん
		private appUiHomeCharaInfo      info       = null; //!< のーまるひょうじで設定しているちゃらじょうほう
		private appUIDoubleGauge        exp        = null; //!< げーじ
		
		private UILabel                 beforeLv       = null; //!< 合成前のレベル
		private GameObject              beforeLvMax    = null; //!< Max文字
		private GameObject              beforeLvMaxWithTas = null; //!< Max文字(TAS)
		private UILabel                 afterLv        = null; //!< 合成後のレベル
		private GameObject              afterLvMax     = null; //!< Max文字
		private GameObject              afterLvMaxWithTas = null; //!< Max文字(TAS)

		private appUILuckIcon           beforeLuckIcon  = null;
		private appUILuckIcon           afterLuckIcon   = null;

		public appUICharaDataIcon CharaIcon { get { return this.dataIcon; } }
		public appUiHomeCharaInfo CharaInfomation { get { return this.info; } }
		public appUIDoubleGauge ExpGauge { get { return this.exp; } }

		/// <summary>
		/// 通常情報と演出要素に現れていたのを一緒に生成
		/// </summary>
		public void Initialize( GameObject in_root )
		{
			this.root = in_root;

			GameObject work = null;

			//
			// UnitInfomation
			//

			work = GameObjectUtil.FindChildAll( root, "CharaButton", true );
			if ( work != null )
			{
				this.dataIcon = new appUICharaDataIcon( work, appUICharaDataIcon.IconType.LIST );
				if ( dataIcon != null )
				{
					appUICharaIcon charaIcon = dataIcon.charaIcon;
					if ( charaIcon != null ) { charaIcon.SetIconObjects( "Chara", "UnitIconBG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG", string.Empty ); }

					dataIcon.SetLevelLabel( "LvLabel" );
					dataIcon.SetLvMaxObject( "Max" );
					dataIcon.SetLvMaxWithTas("MaxRainbow");
				}
			}

			info = new appUiHomeCharaInfo( root );

			work = GameObjectUtil.FindChildAll( root, "GauseLevel", true );
			if ( work != null )
			{
				// The gauge component is added at runtime to GauseLevel, with rate-based lerping;
				// its number label uses the NOW_ONLY_INVERSE label type.
				exp = work.AddComponent< appUIDoubleGauge >();
				if ( exp != null )
				{
					exp.SetLerpType( appUIDoubleGauge.LERP_TYPE.RATE );
					exp.SetFrontSprite( "GauseLevelSpr" );
					exp.End();

					//!< さいご
					UILabel textLabel = GameObjectUtil.FindChildComponentAll< UILabel >( root, "LevellNumberLabel", true );
					if ( textLabel != null )
					{
						exp.SetLabel( textLabel, appUIDoubleGauge.LABEL_TYPE.NOW_ONLY_INVERSE );
					}
				}
			}

			//
			// LevelInfomation
			//
			work = GameObjectUtil.FindChildAll( root, "Lv", true );
			if (work != null)
			{
				GameObject wk = GameObjectUtil.FindChildAll(work, "Before", true);
				if (wk != null)
				{
					beforeLv = GameObjectUtil.FindChildComponentAll<UILabel>(wk, "Label", true);
					beforeLvMax = GameObjectUtil.FindChildAll(wk, "Max", true);
					beforeLvMaxWithTas = GameObjectUtil.FindChildAll(wk, "MaxRainbow", true);
				}
				wk = GameObjectUtil.FindChildAll(work, "After", true);
				if (wk != null)
				{
					afterLv = GameObjectUtil.FindChildComponentAll<UILabel>(wk, "Label", true);
					afterLvMax = GameObjectUtil.FindChildAll(wk, "Max", true);
					afterLvMaxWithTas = GameObjectUtil.FindChildAll(wk, "MaxRainbow", true);
				}
			}

            work = GameObjectUtil.FindChildAll( root, "LuckRoot", true );
            if(work != null)
            {
                beforeLuckIcon = new appUILuckIcon(GameObjectUtil.FindChildAll(work, "Before", true), true);
                if(beforeLuckIcon != null)
                {
                    beforeLuckIcon.SetLuckObjects("LuckLabel", "LuckMax", "BonusLuck", "ExtLuck", "ExtLuckMax");
                }

                afterLuckIcon = new appUILuckIcon(GameObjectUtil.FindChildAll(work, "After", true), true );
                if(afterLuckIcon != null)
                {
                    afterLuckIcon.SetLuckObjects("LuckLabel", "LuckMax", "BonusLuck", "ExtLuck", "ExtLuckMax");
                }
            }
		}

		/// <summary>
		/// 更新
		/// </summary>
		public void Update()
		{
			if ( this.dataIcon != null ) { this.dataIcon.Update(); }
			if ( this.info != null ) { this.info.Update(); }
		}

		/// <summary>
		/// 解放
		/// </summary>
		public void Release()
		{
			if ( this.dataIcon != null )
			{
				this.dataIcon.Release();
				this.dataIcon = null;
			}
			if ( this.info != null )
			{
				this.info.Release();
				this.info = null;
			}
		}

		/// <summary>
		/// 最小最大値を指定
		/// </summary>
		public void SetMinMax( int min, int max ) { exp.SetMaxMinValue( min, max ); }

		/// <summary>
		/// 経験値を反映
		/// </summary>
		public void SetExpValue( int value ) { exp.SetValue( value ); }

		/// <summary>
		/// 合成前レベル
		/// </summary>
		public void SetBeforeLevel( appCharaParam.Data data, int lv, int lvMax, float extHp, float extAtk, float extSpd )
		{
			// Picks one of three level displays. Below lvMax the number is shown. At lvMax, Max is
			// shown unless all three extensions reach their maxima (each max at least 1), in which
			// case MaxRainbow is shown. For example, lv 80 of 80 with all three stats full shows
			// MaxRainbow, while one stat short shows Max.
			const bool isTAS = true;
			bool lvMaxTAS = true;	// LvMax超えも込みでLvMaxなのでtrue初期化

			if (data != null)
			{
				float hp = data.GetExtLifeMax();
				float atk = data.GetExtAtkMax();
				float spd = data.GetExtSpdMax();

				lvMaxTAS &= (extHp >= hp && hp >= 1);
				lvMaxTAS &= (extAtk >= atk && atk >= 1);
				lvMaxTAS &= (extSpd >= spd && spd >= 1);
			}
			else
			{ 
				lvMaxTAS = false; 
			}

			if ( beforeLv != null )
			{
				beforeLv.gameObject.SetActive( lv < lvMax );
				beforeLv.text = lv.ToString();
			}

            if (beforeLvMax != null)
            {
				beforeLvMax.SetActive(lv >= lvMax && lvMaxTAS == false);
            }

			if ( beforeLvMaxWithTas != null )
			{
				beforeLvMaxWithTas.SetActive( lv >= lvMax && lvMaxTAS == isTAS );
			}
		}

		/// <summary>
		/// 合成後のレベル計算
		/// </summary>
		public void SetAfterLevel( appCharaParam.Data data, int lv, int lvMax, float extHp, float extAtk, float extSpd )
		{
			// Same three-way choice as SetBeforeLevel, applied to the after-combine labels.
			const bool isTAS = true;
			bool lvMaxTAS = true;	// LvMax超えも込みでLvMaxなのでtrue初期化

			if (data != null)
			{
				float hp = data.GetExtLifeMax();
				float atk = data.GetExtAtkMax();
				float spd = data.GetExtSpdMax();

				lvMaxTAS &= (extHp >= hp && hp >= 1);
				lvMaxTAS &= (extAtk >= atk && atk >= 1);
				lvMaxTAS &= (extSpd >= spd && spd >= 1);
			}
			else
			{
				lvMaxTAS = false;
			}

			if (afterLv != null)
			{
				afterLv.gameObject.SetActive( lv < lvMax );
				afterLv.text = lv.ToString();
			}

			if (afterLvMax != null)
			{
				afterLvMax.SetActive( lv >= lvMax && lvMaxTAS == false);
			}

			if ( afterLvMaxWithTas != null )
			{
				afterLvMaxWithTas.SetActive( lv >= lvMax && lvMaxTAS == isTAS );
			}
		}
        /// <summary>
        /// 合成前運気計算
        /// </summary>
        public void SetBeforeLuck( int luck, int bonus, int ext )
        {
            if(beforeLuckIcon != null)
                beforeLuckIcon.SetLuckValue(luck, bonus, ext);
        }

        /// <summary>
        /// 合成後運気計算
        /// </summary>
        public void SetAfterLuck( int luck, int bonus, int ext )
        {
            if(afterLuckIcon != null)
                afterLuckIcon.SetLuckValue( luck, bonus, ext );
        }

		/// <summary>
		/// Only the base icon is checked here.
		/// </summary>
		public bool IsIconSetuped() { return this.dataIcon.isIconSetuped; }
	}

	/// <summary>
	/// それぞれの画面の要素はこの単位で操作する方法で実装していく
	/// </summary>
	private class SelectMaterial
	{
		/// <summary>
		/// Slots are found by numbered names (CharaButton01…, ItemButton01…) until a gap, and their
		/// count limits how many materials can be shown. type starts as MAX, so no tab matches
		/// until one of the Type methods runs.
		/// </summary>
		private GameObject root = null;

		private GameObject charMatRoot = null;
		private GameObject itemMatRoot = null;

		private UISwitchButton btnUnit = null;
		private UISwitchButton btnExp  = null;
		private UISwitchButton btnTas  = null;

		private GameObject bgUnit      = null;
		private GameObject bgExp       = null;
		private GameObject bgTas       = null;

		private appUICharaDataIcon[] dataIcons = new appUICharaDataIcon[0];
		public appUICharaDataIcon[] CharMaterials { get { return dataIcons; } }

		private appUIItemIcon[] itemIcons = new appUIItemIcon[0];
		public appUIItemIcon[] ItemMaterials { get { return itemIcons; } }

		private CompositeType type = CompositeType.MAX;
		public CompositeType Type { get { return this.type; } }

		public SelectMaterial() : base() { }

		public void Initialize( GameObject in_root )
		{
			root = in_root;

			charMatRoot = GameObjectUtil.FindChildAll( root, "CharaMaterial", true );
			itemMatRoot = GameObjectUtil.FindChildAll( root, "ItemMaterial", true );

			List<appUICharaDataIcon> dIcons = new List<appUICharaDataIcon>();
			int sIndex = 1;
			// Slot icons use OffBG as their empty background, unlike the base icon, which passes
			// an empty string for it.
			GameObject work = GameObjectUtil.FindChildAll( root, "CharaButton" + sIndex.ToString( "00" ), true );
			while ( work != null )
			{
				appUICharaDataIcon dataIcon = new appUICharaDataIcon( work, appUICharaDataIcon.IconType.LIST ) ;
				if ( dataIcon != null )
				{
					appUICharaIcon charaIcon = dataIcon.charaIcon;
					if ( charaIcon != null ) { charaIcon.SetIconObjects( "Chara", "BG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG", "OffBG" ); }

					dataIcon.SetLevelLabel( "LvLabel" );
					dataIcon.SetLvMaxObject( "Max" );
					dataIcon.SetLvMaxWithTas("MaxRainbow");

					dIcons.Add( dataIcon );
				}

				work = GameObjectUtil.FindChildAll( root, "CharaButton" + ( ++sIndex ).ToString( "00" ), true );
			}
			dataIcons = dIcons.ToArray();

			// ↓TypeExp時のアイテム素材数に合わせてボタンを用意してＯＫ
			List<appUIItemIcon> iIcons = new List<appUIItemIcon>();
			sIndex = 1;
			work = GameObjectUtil.FindChildAll( root, "ItemButton" + sIndex.ToString( "00" ), true );
			while ( work != null )
			{
				appUIItemIcon itemIcon = new appUIItemIcon( work );
				if ( itemIcon != null )
				{
					itemIcon.SetMainSprite( "Item" );
					itemIcon.SetNumLabel( "Num" );
					itemIcon.SetEmptySprite( "BGOff" );
					itemIcon.SetNumPrefix( "x " );

					iIcons.Add( itemIcon );
				}

				work = GameObjectUtil.FindChildAll( root, "ItemButton" + ( ++sIndex ).ToString( "00" ), true );
			}
			itemIcons = iIcons.ToArray();


			// 素材種別切り替えボタン
			btnUnit = new UISwitchButton( GameObjectUtil.FindChildAll( root, "Btn_UnitMaterial", true ), "OnBG", "OffBG" );
			btnExp  = new UISwitchButton( GameObjectUtil.FindChildAll( root, "Btn_ExpMaterial", true ), "OnBG", "OffBG" );
			btnTas  = new UISwitchButton( GameObjectUtil.FindChildAll( root, "Btn_TasMaterial", true ), "OnBG", "OffBG" );

			bgUnit = GameObjectUtil.FindChildAll( root, "BGBottom_UnitMaterial", true );
			bgExp  = GameObjectUtil.FindChildAll( root, "BGBottom_ExpMaterial", true );
			bgTas  = GameObjectUtil.FindChildAll( root, "BGBottom_TasMaterial", true );
		}

		/// <summary>
		/// 更新
		/// </summary>
		public void Update()
		{
			if ( dataIcons != null && dataIcons.Length > 0 )
			{
				foreach ( appUICharaDataIcon icon in dataIcons )
				{
					icon.Update();
				}
			}
		}

		/// <summary>
		/// キャラアイコンのロードが終わったか
		/// </summary>
		public bool IsIconSetuped()
		{
			if ( dataIcons != null && dataIcons.Length > 0 )
			{
				foreach ( appUICharaDataIcon dataIcon in dataIcons )
				{
					if ( !dataIcon.isIconSetuped ) { return false; }
				}
			}

			return true;
		}

		/// <summary>
		/// NGUI起因でバグってる現象が確認されてるので内部的なUpdateを行ってた分を掃除しておく
		/// </summary>
		public void Release()
		{
			for( int i=0; dataIcons != null && i<dataIcons.Length; i++ )
			{
				if ( dataIcons[i] != null ) { dataIcons[i].Release(); }
			}

			dataIcons = null;
		}

		/// <summary>
		/// あくてぃべいと
		/// </summary>
		public void SetActive( bool isActive ) {
			root.SetActive(isActive );
		}

		/// <summary>
		/// マテリアルセット
		/// </summary>
		public void SetCharMaterial( long[] maters )
		{
			// Fills the first maters.Length slots and empties the rest; ids beyond the slot count
			// are not shown. For example, 3 ids into 10 slots fill indexes 0–2 and empty 3–9.
			for ( int i = 0; i < dataIcons.Length; i++ )
			{
				if ( i < maters.Length )
				{
					// データID指定でオッケー
					dataIcons[i].SetCharaDataId( maters[i] );
					dataIcons[i].ChangeDispType( appUICharaDataIcon.DispType.LEVEL );
				}
				else
				{
					// データに表示停止しときましょ
					dataIcons[i].SetEmpty();
				}
			}
		}

        public void SetItemMaterial(appNetworkElement.DataSendBuildupItem[] items)
        {
			// Same rule for items, also showing each item's count.
			for ( int i = 0; i < itemIcons.Length; i++ )
			{
				if ( i < items.Length )
				{
					// データID指定でオッケー
					itemIcons[i].SetId( items[i].item_id );
					itemIcons[i].SetNum( items[i].cnt );
				}
				else
				{
					// データに表示停止しときましょ
					itemIcons[i].SetEmpty();
				}
			}
		}
		/// <summary>
		/// ユニット選択UI化
		/// </summary>
		public void TypeUnit()
		{
			if ( btnUnit != null ) { btnUnit.On(); }
			if ( btnExp  != null ) { btnExp.Off(); }
			if ( btnTas  != null ) { btnTas.Off(); }

			type = CompositeType.UNIT;

			// 要素切り替え
			SwitchMatRoot( CompositeType.UNIT );
		}

		/// <summary>
		/// アイテム選択UI(経験値)化
		/// </summary>
		public void TypeExp()
		{
			if ( btnUnit != null ) { btnUnit.Off(); }
			if ( btnExp  != null ) { btnExp.On(); }
			if ( btnTas  != null ) { btnTas.Off(); }

			type = CompositeType.EXP;

			// 要素切り替え
			SwitchMatRoot( CompositeType.EXP );
		}

		/// <summary>
		/// アイテム選択UI(突破)化
		/// </summary>
		public void TypeTas()
		{
			if ( btnUnit != null ) { btnUnit.Off(); }
			if ( btnExp  != null ) { btnExp.Off(); }
			if ( btnTas  != null ) { btnTas.On(); }

			type = CompositeType.TAS;

			// 要素切り替え
			SwitchMatRoot( CompositeType.TAS );
		}

		/// <summary>
		/// 素材リストの切り替え
		/// </summary>
		public void SwitchMatRoot( CompositeType type )
		{
			// Unit slots show only for UNIT and item slots for EXP and TAS, and each tab has its
			// own bottom background.
			if ( charMatRoot != null ) { charMatRoot.SetActive( type == CompositeType.UNIT ); }
			if ( itemMatRoot != null ) { itemMatRoot.SetActive( type == CompositeType.EXP || type == CompositeType.TAS ); }

			if ( bgUnit != null ) { bgUnit.SetActive( type == CompositeType.UNIT ); }
			if ( bgExp != null ) { bgExp.SetActive( type == CompositeType.EXP ); }
			if ( bgTas != null ) { bgTas.SetActive( type == CompositeType.TAS ); }
		}

		/// <summary>
		/// くりあー
		/// </summary>
		public void Clear()
		{
			for( int i=0; dataIcons != null && i<dataIcons.Length; i++ )
			{
				if ( dataIcons[i] != null ) { dataIcons[i].SetEmpty(); }
			}

			for( int i=0; itemIcons != null && i<itemIcons.Length; i++ )
			{
				if ( itemIcons[i] != null ) { itemIcons[i].SetEmpty(); }
			}
		}

		/// <summary>
		/// 指定インデックスのユニットID取得
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public long GetId( int index ) { return dataIcons[index].dataId; }

		/// <summary>
		/// 有効な素材数を取得
		/// 有効素材はGetId使用考慮だけど一応
		/// </summary>
		/// <returns></returns>
		public int GetActiveNum()
		{
			// Counts valid icons, not slots. OnComposite sizes its confirmation list by this
			// count.
			int result = 0;
			for ( int i=0; i<dataIcons.Length; i++ )
			{
				if ( dataIcons[i] != null && dataIcons[i].isValid )
				{
					result++;
				}
			}

			return result;
		}

		/// <summary>
		/// チャラアイコンの生成が終わっているかを確認
		/// </summary>
		/// <returns>生成状態(生成タイミングが遅いので、全素材)</returns>
		public bool IsIconsSetuped()
		{
			// Empty portraits are skipped, so only slots holding a material need to finish setup.
			for( int i=0; i<dataIcons.Length; i++ )
			{
				if ( dataIcons[i].charaIcon.IsEmpty ) { continue; }
				if ( !dataIcons[i].isIconSetuped ) { return false; }
			}

			return true;
		}
	}



	/// <summary>
	/// 合成実行後の演出要素
	/// </summary>
	private class CompositeResult
	{
		/// <summary>
		/// Banner shown after a combine; tween group 20 plays each time it is activated.
		/// </summary>
		private const int TWEEN_GROUP = 20;

		private GameObject root = null;
		private GameObject success = null;
		private GameObject greatSuccess = null;
		private NGUITweenList tweens = null;

		public CompositeResult() : base() {}

		public bool IsActive { get { return ( root != null ) ? root.activeSelf : false; } }

		/// <summary>
		/// 演出要素の取得
		/// </summary>
		public void Initialize( GameObject obj )
		{
			root         = obj;
			success      = GameObjectUtil.FindChildAll( obj, "Success", true );
			greatSuccess = GameObjectUtil.FindChildAll( obj, "GreatSuccess", true );

			tweens = new NGUITweenList();
			tweens.Initialize( obj, true );
		}

		/// <summary>
		/// 演出要素をアクティベート
		/// </summary>
		/// <param name="isGreatSuccess"></param>
		public void Activate( bool isGreatSuccess )
		{
			// Exactly one of Success or GreatSuccess is shown. The flash effect always plays and
			// the paper storm only on a great success, both only when the tween list exists.
			const bool GREAT_SUCCESS = true;

			if ( root != null ) { root.SetActive( true ); }
			if ( success != null ) { success.SetActive( !isGreatSuccess ); }
			if ( greatSuccess != null ) { greatSuccess.SetActive( isGreatSuccess == GREAT_SUCCESS ); }

			if ( tweens != null )
			{
				NGUITweenList.Group grp = tweens.GetGroup( TWEEN_GROUP );
				if ( grp != null ) { grp.Play( true ); }

				if ( isGreatSuccess )
				{
					appUiEffectFactory.Create( "UI_paperstorm_1time", root.transform.position );
				}

				appUiEffectFactory.Create( "UI_compound_flash", root.transform.position );
			}
		}

		/// <summary>
		/// 演出要素を非アクティベート
		/// </summary>
		public void Disactivate() { root.SetActive( false ); }
	}

	/// <summary>
	/// Tab button with on and off objects. Tweeners in group 40 animate the current tab: On plays
	/// them forward, while Off and the constructor rewind them, sample frame 0 and disable them so
	/// they stay still.
	/// </summary>
	private class UISwitchButton
	{
		private const int TWEEN_CURRENT_TAB = 40;

		private GameObject m_On = null;
		private GameObject m_Off = null;
		private UITweener[] m_CurrentAnim = null;

		public UISwitchButton( GameObject root, string on, string off )
		{
			if ( root != null )
			{
				m_On = GameObjectUtil.FindChildAll( root, on, true );
				m_Off = GameObjectUtil.FindChildAll( root, off, true );

				// Inactive children are included, so tweens under hidden objects are also
				// collected.
				UITweener[] anims = root.GetComponentsInChildren< UITweener >( true );
				if ( anims != null )
				{
					anims = System.Array.FindAll( anims, (UITweener o) => { return o.tweenGroup == TWEEN_CURRENT_TAB; });
					foreach ( UITweener anim in anims )
					{
						anim.ResetToBeginning();
						anim.Sample( 0.0f, false );
						anim.enabled = false;
					}
				}

				m_CurrentAnim = anims;
			}
		}

		/// <summary>
		/// オン状態に切り替えます
		/// </summary>
		public void On()
		{
			if ( m_On != null ) { m_On.SetActive( true ); }
			if ( m_Off != null ) { m_Off.SetActive( false ); }

			OnCurrent();
		}

		/// <summary>
		/// オフ状態に切り替えます
		/// </summary>
		public void Off()
		{
			if ( m_On != null ) { m_On.SetActive( false ); }
			if ( m_Off != null ) { m_Off.SetActive( true ); }

			OffCurrent();
		}

		private void OnCurrent()
		{
			if ( m_CurrentAnim != null )
			{
				foreach ( UITweener anim in m_CurrentAnim )
				{
					anim.PlayForward();
				}
			}
		}

		private void OffCurrent()
		{
			if ( m_CurrentAnim != null )
			{
				foreach ( UITweener anim in m_CurrentAnim )
				{
					anim.ResetToBeginning();
					anim.Sample( 0.0f, false );
					anim.enabled = false;
				}
			}
		}
	}

	/// <summary>
	/// MAX is only the unset initial value of SelectMaterial.type; the view itself starts in EXP.
	/// </summary>
	private enum CompositeType
	{
		UNIT = 0,
		EXP  = 1,
		TAS  = 2,
		MAX  = 3
	}

    #endregion // Private classes
}
