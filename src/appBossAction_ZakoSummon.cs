/*
 * Spawns minions copied from enemy elements placed in the current stage area, as part of a charge
 * attack. OnBegin reads the summon info list and pairs each entry with a matching template
 * element. It records the template's id, level, gambit, options and drop data in a parallel list
 * and drops entries that have no template. A Fire phase callback registered in the constructor
 * starts a clock. Update spawns each remaining entry once its waitTime has passed, copying the
 * template's gambit, drop data and options onto the new element, then runs the base update.
 */
using System.Collections.Generic;
using UnityEngine;

//----------------------------------------------------------------
/*!
	@brief	雑魚召喚アクション
*/
public class appBossAction_ZakoSummon : appBossAction_ChargeAttack
{
    // ステージの情報を参照する召喚情報付きパラメータクラス 
    private class SummonParam
    {
        public string id = string.Empty;
        public int level;                 
        /// <summary>
        /// Gambit of the placed template element; it is copied into each summoned element.
        /// </summary>
        public appGambit gambit;          
        public int option;                
        /// <summary>
        /// Drop data of the template; stays null when an earlier entry already took that element's
        /// drop.
        /// </summary>
        public appObjectData.DropBase dropBase;
        /// <summary>
        /// Set once an entry has been processed, whether or not the spawn succeeded.
        /// </summary>
        public bool isSummoned;
    }
    
	private List<appBossActionWorkInfoParam.ZakoSummonParam.SummonInfo> m_ListSummonInfo           = new List<appBossActionWorkInfoParam.ZakoSummonParam.SummonInfo>();	// 召喚情報リスト
	private List<appBossAction_ZakoSummon.SummonParam> m_RefSummonParamList = new List<appBossAction_ZakoSummon.SummonParam>();	        // 召喚時に参照する召喚情報リスト
	/// <summary>
	/// Not cleared by OnBegin, so an element's drop data is handed out only once across all
	/// activations of this action instance.
	/// </summary>
	private List<string> m_UsedDropCharaList                                = new List<string>();                                           // ドロップ情報を利用したキャラのguidリスト
    
	private bool m_IsSummonProcStart;                   	// 召喚処理を開始しているか
	/// <summary>
	/// Seconds since the Fire phase began, advanced by the boss's experience delta time and
	/// compared with each entry's waitTime.
	/// </summary>
	private float m_SummonProcWaitTime;						// 召喚処理の経過時間
	private int m_SummonedCount;							// 召喚したキャラ数
	
	public appBossAction_ZakoSummon( appChara owner )
	: base( "zakoSummon", appBossAction.Type.ZAKO_SUMMON, owner )
	{
        // 攻撃遷移時コールバック登録
        this.AddCallbackChangePhase( appBossAction_Attack.Phase.Fire, this.OnPhaseChange_Fire );
    }

	//! 解放
	public override void Release()
	{
		base.Release();
	}	

    public override void Update()
    {
		if( this.m_IsSummonProcStart ) {
			this.m_SummonProcWaitTime += this.boss.GetExperienceDeltaTime();
			
			if( this.m_SummonedCount < this.m_ListSummonInfo.Count ) {
			    // Each pass walks every entry, and every pending entry whose waitTime has elapsed
			    // spawns in the same update. Example: waitTimes 0 and 0.5 spawn the first entry on
			    // the first update after Fire, and the second once 0.5 seconds have accumulated.
			    for( int i = 0; i < this.m_ListSummonInfo.Count; ++i ) {
			        if( this.m_SummonedCount >= this.m_ListSummonInfo.Count ) {
			            break;
			        }
			        
			        // m_RefSummonParamList is indexed with the same i, which relies on OnBegin
			        // keeping both lists aligned.
			        if( this.m_RefSummonParamList[i].isSummoned ) {
			            continue;
			        }
			        
			        if( this.m_SummonProcWaitTime >= this.m_ListSummonInfo[i].waitTime ) {
				        Vector3 summonPos = this.m_Owner.GetPos();
				        // Same floor snap as the summon action: the lowest line hit between 100
				        // above and 100 below the owner sets y, and then the entry's createOffset
				        // is added.
				        if( this.m_ListSummonInfo[i].isFloor ) {
				            sysHitObject[] hitObj = new sysHitObject[2];
				            
				            Vector3 p0, p1;
				            p0 = p1 = summonPos;
				            p0.y += 100.0f;
				            p1.y -= 100.0f;
				            int hitNum = sysHitController.defaultController.GeoHitCheckFloors( sysHitObject.Category.STAGE, p0, p1, ref hitObj );
				            if( 0 < hitNum ) {
				                float intersectionY = float.MaxValue;
				                for( int h = 0; h < hitNum; ++h )
				                {
				                    sysHitObject.Result result = hitObj[h].result;
				                    if( result.line != null && intersectionY > result.intersection.y ) {
				                        intersectionY = result.intersection.y;
				                    }
				                }
				                summonPos.y = intersectionY;
				            }
				        }
				        
				        summonPos += this.m_ListSummonInfo[i].createOffset;
				        appCharaElement summonElem = appTeamManager.localTeam.Summon( this.m_Owner.GetSide(), this.m_RefSummonParamList[i].level, this.m_RefSummonParamList[i].id, summonPos );
				        
				        // 生成できたら
				        if( summonElem != null ) {
				            // ステージ参照ギミックコピーしておく
				            summonElem.gambit.Copy( this.m_RefSummonParamList[i].gambit );
				            summonElem.gambit.SetPause( false );
				            
				            // ステージ参照ドロップ情報をコピー
				            if( this.m_RefSummonParamList[i].dropBase != null ) {
				                summonElem.CreateDropBase();
				                
				                if( summonElem.dropBase != null ) {
				                    // Drop data is copied by encoding the template's drop base and
				                    // decoding it into the new one.
				                    summonElem.dropBase.Decode( this.m_RefSummonParamList[i].dropBase.Encode() );
				                }
				            }                
				            
				            // ステージ参照オプション情報を与えておく
				            summonElem.SetOption( this.m_RefSummonParamList[i].option );            
                            
                            // ステージミストークン登場オプションなどもiOPだけはつかないように補正しておく
                            int[] resetOpList = new int[]{
                                appObjectElement.OPTION_SLEEP,              // スリープ処理
                                appObjectElement.OPTION_DEFAULTDISPOFF,     // デフォルト消去処理
                                appObjectElement.OPTION_REF_SUMMON_CHARA,   // ステージ参照召喚対象に対するオプション
                            };
                            // These options are cleared after the template's full option set was
                            // applied, so sleep, default display-off and the reference-template
                            // flag are not carried over.
                            for( int o = 0; o < resetOpList.Length; ++o ) {
                                if( summonElem.IsOption( resetOpList[o] ) ) {
                                    summonElem.ResetOption( resetOpList[o] );
                                }
                            }
				        }
				        // Marked and counted even when Summon returned null, so a failed spawn is
				        // not retried and the loop can still finish.
				        this.m_RefSummonParamList[i].isSummoned = true;
				        ++this.m_SummonedCount;
			        }
			    }
			}
		}
        
        // The base charge-attack update runs after the summon step on every frame.
        base.Update();
    }
     
    // Fire状態への遷移時に呼ばれる
    protected void OnPhaseChange_Fire()
    {
        this.m_IsSummonProcStart = true;
    }
	
	public override void OnBegin()
	{
		base.OnBegin();
		
		// All summon state is reset on entry, except m_UsedDropCharaList.
		this.m_IsSummonProcStart = false;
		this.m_SummonProcWaitTime = 0.0f;
		this.m_SummonedCount = 0;
		this.m_ListSummonInfo.Clear();
		this.m_RefSummonParamList.Clear();
		
		appBossActionWorkInfo workInfo = this.GetWork() as appBossActionWorkInfo;
		if( workInfo != null ) {
			appBossActionWorkInfoParam.ZakoSummonParam param = workInfo.actParam as appBossActionWorkInfoParam.ZakoSummonParam;
			if( param != null ) {
			    // 必要召喚情報リストに追加しておく
			    this.m_ListSummonInfo.AddRange( param.infoList );
			    
			    // 要素が存在しないなら走らない
			    if( this.m_ListSummonInfo.Count <= 0 ) {
                    sysDebugMenu.LogWarning( "ボス ザコ召喚アクションの召喚情報リストが空なのでアクションを中断します。" );
			        boss.RequestActionNeutral();
			    }
			    // ちゃんと要素が存在する場合
			    else {
			        appStageSetting stageSetting = appTeamManager.localTeam.stageSetting;
			        if( stageSetting != null ) {
			            appStageSetting.AreaInfo area = stageSetting.GetCurrentArea();
			            if( area != null ) {
			                // waveに登録された敵情報を抽出しておく
                            appObjectElement[] spawnedElem = area.elements.FindAll(
                                delegate( appObjectElement p ) {
                                    // 敵キャラである情報のみ
                                    return( p.isEnemy );
                                }
                            ).ToArray();
			            
			                // 召喚情報参照が正しく設定されていればそれを置き換える
			                if( spawnedElem != null && 0 < spawnedElem.Length ) {
			                    List<appBossActionWorkInfoParam.ZakoSummonParam.SummonInfo> gettedInfoList = new List<appBossActionWorkInfoParam.ZakoSummonParam.SummonInfo>();
			                    for( int i = 0; i < this.m_ListSummonInfo.Count; ++i ) {
			                        for( int e = 0; e < spawnedElem.Length; ++e ) {
			                            appCharaElement charaElem = spawnedElem[e] as appCharaElement;
			                            // A template is an area enemy element flagged
			                            // OPTION_REF_SUMMON_CHARA whose RefId equals the entry's
			                            // refId. The first match per entry is used, so two entries
			                            // with the same refId share one template, and only the
			                            // first of them gets its drop data.
			                            if( charaElem != null && charaElem.IsOption( appObjectElement.OPTION_REF_SUMMON_CHARA ) && charaElem.RefId == this.m_ListSummonInfo[i].refId ) {
			                                appCharaEnemy enemy = charaElem.GetOwner() as appCharaEnemy;
			                                if( enemy != null ) {
			                                    // ステージ参照情報の参照情報を作成しておく
			                                    appBossAction_ZakoSummon.SummonParam refParam = new appBossAction_ZakoSummon.SummonParam();
			                                    refParam.id = enemy.GetId();
			                                    refParam.level = enemy.GetLevel();
			                                    refParam.gambit = charaElem.gambit;
			                                    refParam.option = charaElem.GetOption( appObjectElement.OPTION_ALL );
			                                    if( !this.m_UsedDropCharaList.Contains( charaElem.GetGuid() ) ) {
			                                        refParam.dropBase = charaElem.dropBase;
			                                        this.m_UsedDropCharaList.Add( charaElem.GetGuid() );
			                                    }
			                                    this.m_RefSummonParamList.Add( refParam );
			                                    
			                                    // 正しく参照できている召喚情報のみ追加するよう操作しておく
			                                    gettedInfoList.Add( this.m_ListSummonInfo[i] );
			                                    
			                                    break;
			                                }
			                            }
			                        }
			                    }
			                    // Entries without a template are dropped here, so both lists end
			                    // with the same length and order.
			                    this.m_ListSummonInfo = gettedInfoList;
			                }
			            }
			        }
			        // When no template was found, including when there is no stage setting, area
			        // or enemy element, the info list is emptied, so Update never spawns anything.
			        if( this.m_RefSummonParamList.Count <= 0 ) {
			            this.m_ListSummonInfo.Clear();
			        }
			    }
			}
		}	
	}
	
	public override void OnEnd()
	{
		base.OnEnd();
				
	}
};
