/*
 * Gimmick that shows a sequence of tutorial pages once, in single-player only, when the local
 * player's rightmost object moves past it. InitializeParam reads sprite names and one-based title
 * and text messages from element data. It marks the tutorial as already cleared if the quest is
 * cleared or the stage is HARD. SetupParam loads the matching atlas, and UpdateAi needs both the
 * atlas and the pages before it does anything. PushTutorialView hands the pages to the main view,
 * and after a short delay the clear flag is set, which stops further updates.
 */
using UnityEngine;
using System.Collections;

/*===========================================================================*/
/*!
 * @brief	ギミックチュートリアル
 */
/*===========================================================================*/
[AddComponentMenu( "Scripts/Objects/Gimmick/appGimmickTutorial" )]
public class appGimmickTutorial : appGimmick
{

	/*==========================================================================*/
	/* PRIVATE VARIABLES														*/
	/*==========================================================================*/
	
	private bool		m_SingleFlag;
	/// <summary>
	/// Set by a prior quest clear, a HARD stage, or 0.25 seconds after display; once true, UpdateAi
	/// stops at its first check.
	/// </summary>
	private bool		m_ClearFlag;
	/// <summary>
	/// True once PushTutorialView has reached the main view.
	/// </summary>
	private bool		m_ExecutionFlag;
	/// <summary>
	/// Time accumulated since display, used only for the 0.25 second delay.
	/// </summary>
	private float		m_ExecuteTime;
	
	private UIAtlas		m_Atlas;

	/// <summary>
	/// One entry per sprite name; stays null when the "sprites" list is missing or empty.
	/// </summary>
	private Param[]		m_Params;

	private struct Param{
		public string	sprite;
		public string	title;
		public string	text;
	}

	protected override void Awake(){
		base.Awake();
	}

	public override void Release(){
		m_Params = null;
		m_Atlas = null;
		base.Release();
	}
	
	public override void InitializeParam(){
		base.InitializeParam();
		
		m_SingleFlag = !appCommon.instance.battleInfo.isMultiPlay;
		
		if( appCommon.instance.battleInfo.questData != null ){
			m_ClearFlag = appEventParam.IsQuestClear( appCommon.instance.battleInfo.questData.GetIdToLong() );
		}
		
		
		IList		dataList = m_Element.data.GetWorkList( "sprites" );
		
		if( dataList != null && dataList.Count > 0 ){
			appMessageParam.MessageArray	messageArray = m_Element.data.GetMessageArray();
			int len = dataList.Count;
			m_Params = new Param[ len ];
			for( int i = 0; i < len; ++i ){
				m_Params[ i ].sprite = MiniJSONUtil.GetString( dataList, i );
				
				if( messageArray != null ){
					// Message keys are one-based, so page 0 reads "title1" and "text1".
					m_Params[ i ].title = messageArray.GetString( "base", "title" + (i+1) );
					m_Params[ i ].text = messageArray.GetString( "base", "text" + (i+1) );
				}
			}
		}
		
		if( appCommon.instance.battleInfo.questData != null ){
			appStageParam.Data	stageData = appCommon.instance.battleInfo.questData.GetData();
			if( stageData != null && stageData.GetCategory() == appCommonParam.StageCategory.HARD ){
				// HARD stages skip the tutorial entirely.
				m_ClearFlag = true;
			}
		}
	}

	
	public override void SetupParam(){
		base.SetupParam();
		
		if( m_LoadRequest != null ){
			appObjectData.AssetBase     assetData = m_Element.data.GetAsset();
			if( assetData != null ){
				// Example: an object named "gm_x" loads "atlas_x.prefab".
				string sourceName = assetData.GetObjectName().Replace( "gm_", "atlas_" );
				GameObject obj = m_LoadRequest.LoadObject<GameObject>( sourceName + ".prefab" );
				if( obj != null ){
					m_Atlas = obj.GetComponent<UIAtlas>();
				}
			}
		}
	}

	protected override void SetupHit(){
		base.SetupHit();
		// The tutorial gimmick takes no damage hits.
		SetDamageHitEnable(false);
	}

	protected override void SetupAction(){
		base.SetupAction();
	}
	
	
	public void PushTutorialView(){
		//ゲームメインビューに発動させる
		appGameMainView	mainView = sysSceneManager.instance.current.viewController.GetCurrentLayer().GetView<appGameMainView>();
		if( mainView != null ){
			if( !mainView.IsEndTutorial() ){
				// While another tutorial is still running, it returns without setting the
				// execution flag, so UpdateAi tries again next frame.
				return;
			}
			
			if( m_Params != null && m_Params.Length > 0 ){
				
				appGameTutorialView.TutorialUISet[] uiSets = new appGameTutorialView.TutorialUISet[ m_Params.Length ];
				for( int  i = 0; i< m_Params.Length; ++i ){
					uiSets[ i ] = new appGameTutorialView.TutorialUISet( m_Atlas, m_Params[ i ].sprite, string.Empty );
					uiSets[ i ].SetTitle( m_Params[ i ].title );
					uiSets[ i ].SetText( m_Params[ i ].text );
				}
				
				mainView.StartTutorial( uiSets, "チュートリアル" );
			}else{
				appDebugMenu.LogError( "ギミックチュートリアルの表示に失敗しました。" );
			}
			// Set even when no pages exist, so a failed display is not retried.
			m_ExecutionFlag = true;
		}
	}
	
	public bool IsExecultion(){
		// True once the tutorial is treated as shown, whether it was displayed or skipped.
		return m_ClearFlag || m_ExecutionFlag;
	}
	
	public override void OnGambitEvent(appGambitCommand.Type gambitType)
	{
		base.OnGambitEvent(gambitType);
	}
	
	protected override void UpdateAi(){
		
		// Multiplayer, an earlier clear, a missing atlas or missing pages keep the gimmick idle.
		if( !m_SingleFlag || m_ClearFlag || m_Atlas == null || m_Params == null ||  m_Params.Length == 0 ){
			return;
		}
		
		if( m_ExecutionFlag ){
			m_ExecuteTime += sysTimerManager.DeltaTime;
			if( m_ExecuteTime > 0.25f ){
				
				//怒りを最大にする仕様
				if( GetId() == "22410216" ){
					// For this one gimmick id, every element of the local player team gets the
					// largest int anger value.
					appTeamPlayer playerTeam = appTeamManager.localPlayer;
					if( playerTeam != null ) {
						playerTeam.CallElement( (o)=>{
							o.AddAnger( 2147483647 );	//int.MaxValue
						});
					}
				}
				
				m_ClearFlag = true;
			}
		}else{
			
			if( !IsLocalTeam() ){
			    return;
			}
			
			appObjectElement	target = appTeamManager.localPlayer.GetObjectMostRight();
			if( target != null ){
				float	diff = GetPos().x - target.GetPos().x;
				// Fires when the local player's rightmost object is to the right of the gimmick.
				if( diff < 0 ){
					PushTutorialView();
				}
			}
		}
		
		
	}
}
