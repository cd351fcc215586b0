/*
 * Chains boss actions: a list of preceding actions, each optionally gated on the boss's current
 * battle mode, then one main action. All of them are requested by name through bossActGrp.
 * PreviousActionInfo describes one preceding entry and can be read from and written to JSON.
 * OnBegin loads the list and the main action name from the work parameter. Update then runs a step
 * machine that requests one qualifying entry at a time and waits until this action is current
 * again before scanning on. When no entry qualifies, the main action is requested, and the
 * following update asks the owner for NUT and rewinds to START.
 */
using System.Collections;
using System.Collections.Generic;

//----------------------------------------------------------------
/*!
	@brief	汎用的にアクションを繋げるクラス
*/
public class appBossAction_Serial : appBossAction_Attack
{
	// 直列に呼び出す前段のアクション情報
	public class PreviousActionInfo
	{
		public string ActionName			= string.Empty;	// アクション名

		public bool IsCheckMode				= false;	// モードチェックを行うか
		public string TargetMode			= string.Empty;	// モードチェックを行う対象モード名
		public bool IsResultNot				= false;	// モードチェックの結果否定(TargetModeでの帰着とみなす)を行うか


		//!	コンストラクタ
		public PreviousActionInfo()
		{
		
		}		


		/*
		 * @fn Import
		 * @brief Jsonから値を読み込む
		 */
		public void Import( IDictionary json ) 
		{
			if( json == null ) {
				return;
			}

			// Reads the same four keys that Export writes, so Export output can be fed back
			// through the sysJson overload.
			this.ActionName		= MiniJSONUtil.GetSafeString( json, "ActionName" );
			
			this.IsCheckMode	= MiniJSONUtil.GetSafeBool( json, "IsCheckMode" );
			this.TargetMode		= MiniJSONUtil.GetSafeString( json, "TargetMode" );
			this.IsResultNot	= MiniJSONUtil.GetSafeBool( json, "IsResultNot" );
		}

		
		/*
		 * @fn Import
		 * @brief Jsonから値を読み込む
		 */
		public void Import( sysJson json ) 
		{
			if( json == null ) {
				return;
			}

			this.ActionName		= json.GetFieldString( "ActionName" );
			
			this.IsCheckMode	= json.GetFieldBool( "IsCheckMode" );
			this.TargetMode		= json.GetFieldString( "TargetMode" );
			this.IsResultNot	= json.GetFieldBool( "IsResultNot" );
		}


		/*
		 * 出力
		 */
		public sysJson Export()
		{
			sysJson json = new sysJson( sysJson.Type.OBJECT );
			
			json.AddField( "ActionName", this.ActionName );
			
			json.AddField( "IsCheckMode", this.IsCheckMode );
			json.AddField( "TargetMode", this.TargetMode );
			json.AddField( "IsResultNot", this.IsResultNot );
			
			return json;
		}
	}
		

	/*!
		@brief	ステップ
	*/
	protected enum SerialStep
	{
		START	= 0,
		WAIT,
		MAIN,
		END,
		MAX
	};

	protected List<PreviousActionInfo> previousActions = new List<PreviousActionInfo>();	// 前段アクション
	/// <summary>
	/// Index of the next entry to examine. After a request it already points past the requested
	/// entry, and OnBegin sets it back to 0 whenever it reloads the list.
	/// </summary>
	protected int calledPreActIndex;				// 呼び出した前段アクションのインデックス
	/// <summary>
	/// Name of the action requested after the preceding entries; when it is null or empty, nothing
	/// is requested.
	/// </summary>
	protected string mainAction;					// 本来のアクション
	protected SerialStep m_ProcessStep;				// 内部処理のステップ

	public appBossAction_Serial( appChara owner )
	: base( "serial", appBossAction.Type.SERIAL, owner )
	{
	
	}

	public appBossAction_Serial( string name, appBossAction.Type type, appChara owner )
	: base( name, type, owner )
	{
	
	}


	//! 初期化
	public override bool Initialize(
		sysActionController controller
	)
	{
		if( !base.Initialize( controller ) ) {
			return( false );
		}

		return( true );
	}

	//! 解放
	public override void Release()
	{
		base.Release();
	}

	/*! 前段のアクションをさせたあと本来のアクションを再生する
	 */
	private void ExecuteMainAction()
	{	
		// 本来のアクションを行う前段アクションが終わったのでメインアクションを実行するフラグを立てる
		if( !string.IsNullOrEmpty( mainAction ) ) {
			bossActGrp.RequestActionByName( mainAction );
		}
		
		// END is set even when no main action was requested, so the next Update of this action
		// still asks the owner for NUT.
		this.m_ProcessStep = SerialStep.END;
	}

	public override void Update()
	{
		UpdateActionHelp();

		UpdateAdditionalProcess();
		
		switch(this.m_ProcessStep)
		{
		case SerialStep.START:
		{
			// 前段のアクションで呼び出せるアクションを探す
			bool isValid = true;
			// An entry qualifies if it has a name and either skips the mode check or passes it.
			// With IsResultNot the current battle mode must differ from TargetMode; otherwise it
			// must equal it. Failing entries are skipped. Example: entries [A unchecked, B
			// checking mode "x" without IsResultNot] in mode "y": A is requested first; on return
			// B fails, the index reaches 2 and the main action runs.
			while( true ) {
				// 前段のアクションの呼び出しが終わっていれば
				if( this.calledPreActIndex >= this.previousActions.Count ) {
					isValid = false;
					break;
				}
				
				// アクションが指定されていなければ
				if( string.IsNullOrEmpty( this.previousActions[ this.calledPreActIndex ].ActionName ) ) {
					isValid = false;
					break;
				}
				
				// モードのチェックを行わない場合
				if( !this.previousActions[ this.calledPreActIndex ].IsCheckMode ) {
					break;
				}
				
				if( this.previousActions[ this.calledPreActIndex ].IsResultNot ) {
					// 目的のモードでの帰着とみなす場合
					if( this.boss.CurrentBattleMode != this.previousActions[ this.calledPreActIndex ].TargetMode ) {
						break;
					}
				}
				else {
					// 目的のモードでの帰着を否定する場合
					if( this.boss.CurrentBattleMode == this.previousActions[ this.calledPreActIndex ].TargetMode ) {
						break;
					}
				}
				
				// 条件を満たせなかった場合は次のアクションを呼び出す
				++this.calledPreActIndex;
			}
			
			// 前段のアクションを呼んだ場合は呼んだアクションの終了待ちに移行する
			if( isValid ) {
				bossActGrp.RequestActionByName( this.previousActions[ this.calledPreActIndex ].ActionName );
				++ this.calledPreActIndex;
				this.m_ProcessStep = SerialStep.WAIT;
				
				// すべてのアクションを行う場合はアクション終了待ちをスキップする
				if( this.calledPreActIndex >= this.previousActions.Count ) {
					// MAIN still waits for this action to be current again, but it then requests
					// the main action directly instead of scanning again.
					this.m_ProcessStep = SerialStep.MAIN;
				}
			}
			// 前段のアクションを呼ばなかった場合は自分を終了させる準備を行う
			else {
				ExecuteMainAction();

			}
		}
		break;
		case SerialStep.WAIT:
			// The requested preceding action is over and control is back on this action, so the
			// scan resumes.
			if( bossActGrp.action.current == this ) {
				this.m_ProcessStep = SerialStep.START;
			}
		break;
		case SerialStep.MAIN:
			if( bossActGrp.action.current == this ) {
				ExecuteMainAction();
			}
		break;
		case SerialStep.END:
			this.m_Owner.RequestAction( appBossAction.Type.NUT );
			this.m_ProcessStep = SerialStep.START;
		break;
		}
	}
	
	/*!
		------------------------------------------------
		MSG_PROC_GAME
		------------------------------------------------
		@brief	姿勢変更(指定したタイプからは)できる？
		@param	[in]	actionType	変更元の姿勢タイプ
		　　　　[out]	none
		        [in,out]none
		@retval	false		変更できない
		@retval	true		変更できる
	*/
	public override bool IsActionChangeFrom(
		appBossAction.Type actionType
	)
	{
		if( !base.IsActionChangeFrom( actionType ) ) {
			return( false );
		}
		
		return( true );
	}
	
	public override void OnBegin()
	{
		base.OnBegin();

		
		// For the berserk subclass, once IsBerserkActionRequested is set, OnBegin keeps the
		// current list, index and main action instead of reloading them. Every other case reloads
		// when a serial parameter is present.
		if( !( this is appBossAction_SerialForBerserk ) || !this.boss.bossElem.IsBerserkActionRequested ) {
			appBossActionWorkInfo workInfo = this.GetWork() as appBossActionWorkInfo;
			if( workInfo != null ) {
				appBossActionWorkInfoParam.SerialParam serialParam = workInfo.actParam as appBossActionWorkInfoParam.SerialParam;
				if( serialParam != null && serialParam.serialParam != null ) {
					this.previousActions.Clear();
					// A new list is built from the parameter's entries, so changes to this list
					// leave the parameter's list alone; the entry objects themselves are shared.
					this.previousActions = new List<PreviousActionInfo>( serialParam.serialParam.previousActions );
				
					this.calledPreActIndex 	= 0;
					this.mainAction			= serialParam.serialParam.mainAction;				
				}					
			}		
		}

	}
	
	public override void OnEnd()
	{
		base.OnEnd();
				
	}
};
