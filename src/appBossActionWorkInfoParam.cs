/*
 * Holds the parameter sets for every boss action type and moves them to and from JSON. A static
 * factory maps an action type to a ParamBase subclass. Each subclass combines small element
 * classes (loop timings, movement, jump, charge, summon, previous actions and others) and chains
 * its Export and Import to ParamBase, which adds the additional-process list and the help display.
 * The element and param classes pair an Export that builds a sysJson object with two mirrored
 * Import overloads, one for a MiniJSON IDictionary and one for sysJson. Several Imports also
 * accept an older flat layout whose fields sit directly on the action node. A few classes compute
 * runtime values such as shuffled attack positions, jump launch velocity and move destinations.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



/// <summary>
/// Outer container with no fields or instance state of its own. It groups the TargetType enum, the
/// nested element and param classes, and the static factory that picks a param class for an action
/// type.
/// </summary>
public class appBossActionWorkInfoParam
{
    #region 定数・列挙
    /// <summary>
    /// Chooses how a move, backstep or flight resolves its destination. DISTANCE offsets the
    /// current position by a configured amount. APPEAR_POS uses the appear position the caller
    /// passes in. ABSOLUTE_POS is handled per class; MoveAirSplineParam turns it into coordinates
    /// relative to the current area start. Values are stored as ints under "target", so reordering
    /// members changes the meaning of saved data.
    /// </summary>
    public enum TargetType
    {
        /// <summary>
        /// Pinned to 0, which is also the fallback every Import passes when reading "target", so a
        /// node without that key behaves as DISTANCE.
        /// </summary>
        DISTANCE=0,
        /// <summary>
        /// Implicitly 1; the next member is implicitly 2. Keep these values stable because the int
        /// form is what gets saved.
        /// </summary>
        APPEAR_POS,
        ABSOLUTE_POS,
    };
    #endregion
    #region 構造体
    // 攻撃位置設定
    [System.Serializable]
    public class AttackPosElement
    {
        /// <summary>
        /// Only stored and round-tripped in this class; neither Setup nor GetAttackPos reads it, so
        /// its effect lies with whoever consumes the element.
        /// </summary>
        public int atkNum = 0;					// 攻撃パターン繰り返し数
        /// <summary>
        /// Authored order of positions, which is what Export writes. Runtime reads go through
        /// posTbl, so edits to this list take effect only after the next Setup call.
        /// </summary>
        public List<Vector2> posList=new List<Vector2>();			// 攻撃位置リスト
        /// <summary>
        /// Compared against an integer roll from Random.Range(0, 100), so it acts as a percentage
        /// threshold. For example, 30 lets rolls 0 through 30 pick the player.
        /// </summary>
        public float atkPlayerRate = 0.0f;// プレイヤー直接攻撃発生率

        /// <summary>
        /// Shuffled working copy of posList. It is built by Setup and stays null until then, and
        /// GetAttackPos returns false with a zero position while it is null or empty.
        /// </summary>
        private Vector2[] posTbl = null;
        /// <summary>
        /// Latch allowing at most one player-targeted result between Setup calls. GetAttackPos sets
        /// it when the roll succeeds, and Setup clears it.
        /// </summary>
        private bool isAtkPlayer = false;

        public AttackPosElement()
        {
        }

        // 攻撃位置セットアップ
        public void Setup()
        {
            // Reset the latch first so that each new attack sequence may aim at the player once
            // more.
            isAtkPlayer = false;
            // Bound for both the loop and the random slot index, so with an empty posList the loop
            // body never runs.
            int n = posList.Count-1;
            // ToArray produces a separate array, so shuffling posTbl leaves posList in authored
            // order for Export and for later Setup calls.
            posTbl = posList.ToArray();
            // シャッフル
            for (int a = 0; a < n; a++)
            {
                // Random.Range with int arguments returns a value from 0 up to n - 1, so b always
                // indexes inside posTbl.
                int b = UnityEngine.Random.Range(0, n);
                // A self-swap would change nothing, so it is skipped.
                if (a != b)
                {
                    Vector2 c = posTbl[a];
                    posTbl[a] = posTbl[b];
                    posTbl[b] = c;
                }
            }
        }

        // 攻撃位置を返す
        public bool GetAttackPos(int idx, ref Vector2 targetPos)
        {
            // Cleared up front so that every early return leaves targetPos at zero. The result
            // means: true asks the caller to aim at the player with targetPos zero; false with a
            // position means use that table entry; false with zero after an early return means no
            // position was available.
            targetPos = Vector2.zero;
            // Negative indices are rejected rather than wrapped.
            if (idx < 0)
            {
                return false;
            }
            // Covers both Setup never having run and an empty posList.
            if (posTbl == null || posTbl.Length==0)
            {
                return false;
            }
            if (idx >= posTbl.Length)
            {
                // Indices past the end wrap, so a sequence longer than the table cycles through
                // it. With 3 positions, idx 4 reads posTbl[1] and idx 5 reads posTbl[2].
                idx = idx % posTbl.Length;
            }
            // Once one player-targeted result has been handed out since Setup, the roll is skipped
            // and only table positions come back.
            if (isAtkPlayer == false)
            {
                // 指定パーセントの確率で攻撃位置をプレイヤー位置にして返す
                // 乱数使うのでモンテカルロシミュレーションが使えなくなる(ランダムシードを固定すればok)
                if (UnityEngine.Random.Range(0, 100) <= atkPlayerRate)
                {
                    // Latch before returning so later calls in the same sequence fall back to the
                    // table.
                    isAtkPlayer = true;
                    return true;
                }
            }
            // The ordinary case also returns false, carrying the shuffled entry in targetPos;
            // callers must read the position rather than treat false as failure.
            targetPos = posTbl[idx];

            return false;
        }

        // エクスポート
        public sysJson Export()
        {
            // Builds one object holding the count, the authored positions and the player rate.
            sysJson node = new sysJson(sysJson.Type.OBJECT);

            // Written under the same key that both importers read back.
            node.AddField("atkNum", atkNum);
            // リストを正式保存
            if (posList.Count > 0)
            {
                // When posList is empty the "posTbl" key is omitted entirely, so importers see it
                // as missing.
                sysJson array = new sysJson(sysJson.Type.ARRAY);
                for (int i = 0; i < posList.Count; i++)
                {
                    // Each Vector2 becomes one array element; the sysJson importer reads it back
                    // through vct2.
                    array.Add(posList[i]);
                }
                // Saved under "posTbl", the runtime array's name, but filled from the unshuffled
                // posList.
                node.AddField("posTbl", array);
            }

            // Saved under the short key "atkPlayer", which both Import overloads read.
            node.AddField("atkPlayer", atkPlayerRate);
            return node;
        }
        // JSONからインポート
        public bool Import(IDictionary json)
        {
            // A null node returns false with every field left unchanged.
            if (json == null)
            {
                return false;
            }
            // No explicit fallback is given, so a missing key takes MiniJSONUtil's own default.
            atkNum = MiniJSONUtil.GetSafeInt(json, "atkNum");
            // A list under "posTbl" is read element by element; if it is not a list, the else
            // branch reads the key as one vector instead.
            IList array = MiniJSONUtil.GetSafeList(json, "posTbl");
            if (array != null)
            {
                for (int i = 0; i < array.Count; i++)
                {
                    // Each element is appended to posList. posTbl is rebuilt only when Setup runs.
                    posList.Add(MiniJSONUtil.GetSafeVector2(array, i));
                }
            }
            else
            {
                // Fallback for data that stores a single position rather than an array: one vector
                // read from the key itself is appended.
                posList.Add(MiniJSONUtil.GetSafeVector2(json, "posTbl"));
            }
            // Read last; it does not depend on the position list.
            atkPlayerRate = MiniJSONUtil.GetSafeFloat(json, "atkPlayer");
            return true;
        }
        // sysJSONからインポート
        public bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            // The sysJson mirror of the import above.
            atkNum = json.GetFieldInt("atkNum");
            // Unlike the IDictionary overload, there is no single-vector fallback here: a missing
            // "posTbl" adds no position.
            sysJson array = json.GetField("posTbl");
            if (array != null)
            {
                sysJson[] elemArray = array.ToArray();
                for (int i = 0; i < elemArray.Length; i++)
                {
                    // Each array element's vct2 is taken as one position, in stored order.
                    posList.Add(elemArray[i].vct2);
                }
            }
            // Same "atkPlayer" key as Export.
            atkPlayerRate = json.GetFieldFloat("atkPlayer");
            return true;
        }
    }

	// 攻撃無効フェイズ設定
    [System.Serializable]
    public class AttackDisablePhaseElement
    {
		/// <summary>
		/// Phases during which attacking is disabled. They are saved as DisablePhase0,
		/// DisablePhase1, and so on, holding the enum's int value, and read back in that order.
		/// </summary>
		public List< appBossAction_Attack.Phase > DisablePhaseList = new List< appBossAction_Attack.Phase >();

		public AttackDisablePhaseElement()
		{
		}
        // エクスポート
        public sysJson Export()
        {
            // Produces an object with one numbered key per phase and no array.
            sysJson node = new sysJson(sysJson.Type.OBJECT);
            
            for( int i = 0, max = DisablePhaseList.Count; i < max; ++i )
            {
		        // Keys carry the list index, so the order of DisablePhaseList survives a round
		        // trip.
		        node.AddField("DisablePhase" + i, (int)DisablePhaseList[i]);
            }

            return node;
        }
        // JSONからインポート
        public bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
		    // Cleared first so an import replaces the list rather than extending it.
		    DisablePhaseList.Clear();

			int i = 0;
			while( true )
			{
		        // The scan stops at the first index whose key is missing, using the fallback -1. A
		        // gap, such as keys 0 and 2 with no 1, loads only entry 0. A stored phase whose
		        // int value is -1 would also end the scan.
		        int PhaseIntValue = MiniJSONUtil.GetSafeInt(json, "DisablePhase" + i, -1);
				if( PhaseIntValue == -1 )
				{
					break;
				}

				// The int is cast back to the enum without a range check.
				DisablePhaseList.Add( (appBossAction_Attack.Phase)PhaseIntValue );
				++i;
			}

            return true;
        }
        // sysJSONからインポート
        public bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
		    // Same replace-then-scan behavior as the IDictionary overload.
		    DisablePhaseList.Clear();

			int i = 0;
			while( true )
			{
		        // GetFieldInt with fallback -1 is the stop marker, matching the IDictionary
		        // version.
		        int PhaseIntValue = json.GetFieldInt("DisablePhase" + i, -1);
				if( PhaseIntValue == -1 )
				{
					break;
				}

				DisablePhaseList.Add( (appBossAction_Attack.Phase)PhaseIntValue );
				++i;
			}

            return true;
        }
    }

	// 攻撃中追加行動設定
    [System.Serializable]
    public class AttackAdditionalProcessElement
    {
		/// <summary>
		/// Processes run alongside the action, saved as an array under "list" with one object per
		/// entry holding every field of the entry.
		/// </summary>
		public List< appBossAction.AdditionalProcess > ListAdditionalProcess = new List< appBossAction.AdditionalProcess >();
		/// <summary>
		/// Per-entry flags that Import adds, one false flag per loaded entry. They are never
		/// exported.
		/// </summary>
		protected List< bool > ListAdditionalProcessFoldoutFlag = new List< bool >();

		public AttackAdditionalProcessElement()
		{
		}

        public void Setup()
        {
			// Only the process list is emptied here.
			ListAdditionalProcess.Clear();
		}

        // エクスポート
        public sysJson Export()
        {
            sysJson node = new sysJson(sysJson.Type.OBJECT);

			// NOTE : リストで書き出し
			sysJson	NodeList = new sysJson( sysJson.Type.ARRAY );
            // Entries are written in list order, so an entry's position in the array is its
            // identity on reload.
            for (int i = 0, max = ListAdditionalProcess.Count; i < max; ++i)
            {
				// NOTE : ParamはListのindexで書き出す
				sysJson ParamNode = new sysJson( sysJson.Type.OBJECT );
				// The wait settings come first; Import reads them with fallbacks of 0, -1 and
				// false.
				ParamNode.AddField("WaitWorkFloat", ListAdditionalProcess[i].WaitWorkFloat);
				ParamNode.AddField("WaitLimitWorkFloat", ListAdditionalProcess[i].WaitLimitWorkFloat);
				ParamNode.AddField("IsWaitMoveRate", ListAdditionalProcess[i].IsWaitMoveRate );

				// Free
				ParamNode.AddField("FreeName", ListAdditionalProcess[i].FreeName );

				// Type
				ParamNode.AddField("Timing", (int)ListAdditionalProcess[i].Timing );
				// Enum fields are saved as ints, so reordering the Timing, Condition or Process
				// enums would change the meaning of existing data.
				ParamNode.AddField("Condition", (int)ListAdditionalProcess[i].Condition );
				ParamNode.AddField("ConditionValue", ListAdditionalProcess[i].ConditionValue );
				ParamNode.AddField("Process", (int)ListAdditionalProcess[i].Process );

				// All five generic work slots are written for every entry, whether or not that
				// entry's process type reads them.
				ParamNode.AddField("ProcessWorkStr", ListAdditionalProcess[i].ProcessWorkStr );
				ParamNode.AddField("ProcessWorkStr2", ListAdditionalProcess[i].ProcessWorkStr2 );
				ParamNode.AddField("ProcessWorkValue", ListAdditionalProcess[i].ProcessWorkValue );
				ParamNode.AddField("ProcessWorkBool", ListAdditionalProcess[i].ProcessWorkBool );
				ParamNode.AddField("ProcessWorkVector3", ListAdditionalProcess[i].ProcessWorkVector3 );
	            
				// Each entry object is appended to the array in the same loop iteration that
				// builds it.
				NodeList.Add( ParamNode );
			}
			// The array goes under "list", the only key both importers look for.
			node.AddField("list", NodeList );
            
            return node;
        }
        // JSONからインポート
        public bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
		    // Replaces any processes already held.
		    ListAdditionalProcess.Clear();

	        // With no list the loop is skipped, the process list stays empty, and true is still
	        // returned.
	        IList list = MiniJSONUtil.GetSafeList(json, "list");
	        if (list != null)
            {
	            for (int i = 0, max = list.Count; i < max; i++)
                {
					// Each array element is cast to IDictionary; an element that is not an object
					// throws InvalidCastException here.
					IDictionary ParamData = (IDictionary)list[i];

					// Every field has an explicit fallback, so older entries missing newer keys
					// still load.
					float waitWorkFloat = MiniJSONUtil.GetSafeFloat( ParamData, "WaitWorkFloat", 0.0f );
					// Fallbacks when a field is absent: WaitLimitWorkFloat is -1, Condition and
					// Process are -1, Timing is 0, and the remaining fields are zero, false or
					// null.
					float waitLimitWorkFloat = MiniJSONUtil.GetSafeFloat( ParamData, "WaitLimitWorkFloat", -1.0f );
					bool isWaitMoveRate = MiniJSONUtil.GetSafeBool( ParamData, "IsWaitMoveRate", false );
					// A missing FreeName gets a fixed placeholder label rather than an empty
					// string.
					string originalID = MiniJSONUtil.GetSafeString( ParamData, "FreeName", "追加行動(自由に変更可能です)" );
					// Timing is cast to a phase from its int with no range check.
					appBossAction_Attack.Phase executionTiming = (appBossAction_Attack.Phase)MiniJSONUtil.GetSafeInt( ParamData, "Timing", 0 );
                    appBossAction.AdditionalProcess.ConditionType  condition = (appBossAction.AdditionalProcess.ConditionType)MiniJSONUtil.GetSafeInt( ParamData, "Condition", -1 );
					float conditionValue = MiniJSONUtil.GetSafeFloat( ParamData, "ConditionValue", 0.0f );
                    appBossAction.AdditionalProcess.ProcessType process = (appBossAction.AdditionalProcess.ProcessType)MiniJSONUtil.GetSafeInt( ParamData, "Process", -1 );

					string processWorkStr = MiniJSONUtil.GetSafeString( ParamData, "ProcessWorkStr", null );
					string processWorkStr2 = MiniJSONUtil.GetSafeString( ParamData, "ProcessWorkStr2", null );
					float processWorkValue = MiniJSONUtil.GetSafeFloat( ParamData, "ProcessWorkValue", 0.0f );
					bool processWorkBool = MiniJSONUtil.GetSafeBool( ParamData, "ProcessWorkBool", false );
					Vector3 processWorkVector3 = MiniJSONUtil.GetSafeVector3( ParamData, "ProcessWorkVector3", Vector3.zero );

					// The constructor takes the values positionally in the same order that Export
					// writes them; keep the two in step.
					var	additionalProcess = new appBossAction.AdditionalProcess( waitWorkFloat, waitLimitWorkFloat, isWaitMoveRate, originalID, executionTiming, condition, conditionValue, process, processWorkStr, processWorkStr2, processWorkValue, processWorkBool, processWorkVector3 );

					ListAdditionalProcess.Add( additionalProcess );
					// One collapsed flag is added for every loaded entry.
					ListAdditionalProcessFoldoutFlag.Add( false );
	            }
	        }
            return true;
        }
        // sysJSONからインポート
        public bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
		    ListAdditionalProcess.Clear();

	        // A missing "list" leaves the process list empty and returns true, as in the other
	        // overload.
	        sysJson list = json.GetField("list");
	        if (list != null)
            {
	            // list.count is the sysJson element count, and list[i] indexes into it.
	            for (int i = 0, max = list.count; i < max; i++)
                {
					// Same keys and the same fallbacks as the IDictionary overload, so both
					// sources produce identical entries.
					float waitWorkFloat = list[i].GetFieldFloat("WaitWorkFloat", 0.0f );
					float waitLimitWorkFloat = list[i].GetFieldFloat("WaitLimitWorkFloat", -1.0f );
					bool isWaitMoveRate = list[i].GetFieldBool("IsWaitMoveRate", false );
					string originalID = list[i].GetFieldString( "FreeName", "追加行動(自由に変更可能です)" );
					appBossAction_Attack.Phase executionTiming = (appBossAction_Attack.Phase)list[i].GetFieldInt( "Timing", 0 );
                    appBossAction.AdditionalProcess.ConditionType  condition = (appBossAction.AdditionalProcess.ConditionType)list[i].GetFieldInt( "Condition", -1 );
					float conditionValue = list[i].GetFieldFloat( "ConditionValue", 0.0f );
                    appBossAction.AdditionalProcess.ProcessType process = (appBossAction.AdditionalProcess.ProcessType)list[i].GetFieldInt( "Process", -1 );
					string processWorkStr = list[i].GetFieldString( "ProcessWorkStr", null );
					string processWorkStr2 = list[i].GetFieldString( "ProcessWorkStr2", null );
					float processWorkValue = list[i].GetFieldFloat( "ProcessWorkValue", 0.0f );
					bool processWorkBool = list[i].GetFieldBool( "ProcessWorkBool", false );
					Vector3 processWorkVector3 = list[i].GetFieldVector3( "ProcessWorkVector3", Vector3.zero );

					var	additionalProcess = new appBossAction.AdditionalProcess( waitWorkFloat, waitLimitWorkFloat, isWaitMoveRate, originalID, executionTiming, condition, conditionValue, process, processWorkStr, processWorkStr2, processWorkValue, processWorkBool, processWorkVector3 );

					ListAdditionalProcess.Add( additionalProcess );
					// Flag bookkeeping matches the IDictionary overload.
					ListAdditionalProcessFoldoutFlag.Add( false );
	            }
	        }
            return true;
        }
    }

    // 繰り返し設定
    [System.Serializable]
    public class LoopParamElement
    {
        /// <summary>
        /// All four times round-trip through keys that drop the "Time" suffix.
        /// </summary>
        public float startLoopTime = 0;         // 開始ループ時間
        public float readyLoopTime = 0;         // 溜めループ時間
        public float fireLoopTime = 0;          // 照射ループ時間
		public float finishLoopTime = 0;		// 終了ループ時間

        public LoopParamElement()
        {
        }

        // エクスポート
        public sysJson Export()
        {
            sysJson node = new sysJson(sysJson.Type.OBJECT);

            // Keys differ from field names: startLoopTime is saved as "startLoop", and likewise
            // for ready, fire and finish.
            node.AddField("startLoop", startLoopTime);
            node.AddField("readyLoop", readyLoopTime);
            node.AddField("fireLoop", fireLoopTime);
            node.AddField("finishLoop", finishLoopTime);

            return node;
        }
        // JSONからインポート
        public bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // No explicit fallbacks are passed, so missing keys take GetSafeFloat's own default.
            startLoopTime = MiniJSONUtil.GetSafeFloat(json, "startLoop");
            readyLoopTime = MiniJSONUtil.GetSafeFloat(json, "readyLoop");
            fireLoopTime = MiniJSONUtil.GetSafeFloat(json, "fireLoop");
            finishLoopTime = MiniJSONUtil.GetSafeFloat(json, "finishLoop");
            return true;
        }
        // sysJSONからインポート
        public bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            // The sysJson mirror using the same four keys.
            startLoopTime = json.GetFieldFloat("startLoop");
            readyLoopTime = json.GetFieldFloat("readyLoop");
            fireLoopTime = json.GetFieldFloat("fireLoop");
            finishLoopTime = json.GetFieldFloat("finishLoop");
            return true;
        }
    }

    // 移動設定
    [System.Serializable]
    public class MoveParamElement
    {
        /// <summary>
        /// Saved as "dist". Positive values move toward negative X in MoveParam.GetMoveDstPos.
        /// </summary>
        public float distance = 0;              // 移動距離
        /// <summary>
        /// Defaults to 1, and both importers fall back to 1 as well.
        /// </summary>
        public float speed = 1.0f;                  // 移動速度

        public MoveParamElement()
        {
        }

        // エクスポート
        public sysJson Export()
        {
            sysJson node = new sysJson(sysJson.Type.OBJECT);

            // The short keys "dist" and "speed" are also the ones MoveParam reads in its flat
            // legacy layout.
            node.AddField("dist", distance);
            node.AddField("speed", speed);

            return node;
        }
        // JSONからインポート
        public bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            distance = MiniJSONUtil.GetSafeFloat(json, "dist");
            // speed falls back to 1, matching the field initializer; distance gets no explicit
            // fallback.
            speed = MiniJSONUtil.GetSafeFloat(json, "speed",1.0f);
            return true;
        }
        // sysJSONからインポート
        public bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            // Same keys and the same speed fallback as the IDictionary overload.
            distance = json.GetFieldFloat("dist");
            speed = json.GetFieldFloat("speed",1.0f);
            return true;
        }
    }
    // 攻撃移動設定
    [System.Serializable]
    public class MoveAttackParamElement
    {
        /// <summary>
        /// All of these settings round-trip under keys equal to their field names, except
        /// distanceX.
        /// </summary>
        public bool isEnableMoveY = false;      // 移動が有効か
        /// <summary>
        /// Saved as a flag only; this class does not itself interpret distances as absolute
        /// positions.
        /// </summary>
        public bool isDistToAbsPos = false;     // 移動距離指定が絶対座標指定か
        public bool isTargetPlayer = false;     // 目標指定でプレイヤーを指定する
        /// <summary>
        /// Saved as a Vector3 under its own name.
        /// </summary>
        public Vector3 offsetTargetPlayer = Vector3.zero;       // プレイヤー座標に加算する内容
        public bool stopCheckWallFloor = false; // 移動時に壁・床にあたったら停止するか
        /// <summary>
        /// Defaults to 10, and both importers also fall back to 10 when the key is missing.
        /// </summary>
        public float moveTimeLimit = 10.0f;		// 時間制限
        /// <summary>
        /// Saved under "dist" rather than "distanceX", while distanceY keeps its own name; Export
        /// and both Imports must agree on this.
        /// </summary>
        public float distanceX = 0;              // 移動距離
        public float distanceY = 0;             // 移動距離
        public float speed = 1.0f;                  // 移動速度
        /// <summary>
        /// Has no initializer, so it starts false. Both importers also fall back to false.
        /// </summary>
        public bool dircLeft;                   // 絶対座標指定時の左向き指定

        public MoveAttackParamElement()
        {
        }

        // エクスポート
        public sysJson Export()
        {
            sysJson node = new sysJson(sysJson.Type.OBJECT);

            // Written in field order; the importers read by key, so order within the object does
            // not matter.
            node.AddField("isEnableMoveY", isEnableMoveY);
            node.AddField("isDistToAbsPos", isDistToAbsPos);

            node.AddField("isTargetPlayer", isTargetPlayer);
            node.AddField("offsetTargetPlayer", offsetTargetPlayer);
            node.AddField("stopCheckWallFloor", stopCheckWallFloor);
            node.AddField("moveTimeLimit", moveTimeLimit);
            // The "dist" key for distanceX must stay in step with the reads in both importers.
            node.AddField("dist", distanceX);
            node.AddField("distanceY", distanceY);
            node.AddField("speed", speed);
            node.AddField("dircLeft", dircLeft);

            return node;
        }
        // JSONからインポート
        public bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            isEnableMoveY = MiniJSONUtil.GetSafeBool(json, "isEnableMoveY");
            isDistToAbsPos = MiniJSONUtil.GetSafeBool(json, "isDistToAbsPos");

            isTargetPlayer = MiniJSONUtil.GetSafeBool(json, "isTargetPlayer");
            offsetTargetPlayer = MiniJSONUtil.GetSafeVector3(json, "offsetTargetPlayer");
            stopCheckWallFloor = MiniJSONUtil.GetSafeBool(json, "stopCheckWallFloor");
            // Fallbacks mirror the field initializers: 10 for moveTimeLimit, 1 for speed and false
            // for dircLeft.
            moveTimeLimit = MiniJSONUtil.GetSafeFloat(json, "moveTimeLimit",10.0f);
            distanceX = MiniJSONUtil.GetSafeFloat(json, "dist");
            distanceY = MiniJSONUtil.GetSafeFloat(json, "distanceY");
            speed = MiniJSONUtil.GetSafeFloat(json, "speed",1.0f);
            dircLeft = MiniJSONUtil.GetSafeBool(json, "dircLeft", false);
            return true;
        }
        // sysJSONからインポート
        public bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            // The sysJson overload reads exactly the same keys with the same fallbacks.
            isEnableMoveY = json.GetFieldBool("isEnableMoveY");
            isDistToAbsPos = json.GetFieldBool("isDistToAbsPos");

            isTargetPlayer = json.GetFieldBool("isTargetPlayer");
            offsetTargetPlayer = json.GetFieldVector3("offsetTargetPlayer");
            stopCheckWallFloor = json.GetFieldBool("stopCheckWallFloor");
            moveTimeLimit = json.GetFieldFloat("moveTimeLimit",10.0f);
            distanceX = json.GetFieldFloat("dist");
            distanceY = json.GetFieldFloat("distanceY");
            speed = json.GetFieldFloat("speed",1.0f);
            dircLeft = json.GetFieldBool("dircLeft", false);
            return true;
        }
    }

    // ジャンプ設定
    [System.Serializable]
    public class JumpParamElement
    {
        /// <summary>
        /// Horizontal distance covered during the jump. Saved as "dist", the key several other
        /// elements also use.
        /// </summary>
        public float distance = 0;              // ジャンプ距離(目標点までの距離)
        /// <summary>
        /// Peak height above the launch level. It sets the vertical launch speed in GetJumpInitVel.
        /// </summary>
        public float height = 0;                // ジャンプ高さ(目標点より上に上がる距離)
        /// <summary>
        /// Stored and loaded here with default 1, but not read by GetJumpInitVel.
        /// </summary>
        public float speedRate = 1.0f;            // 速度倍率

        public JumpParamElement()
        {
        }

        // 初速度取得
        public Vector2 GetJumpInitVel(float gravity)
        {
            // Uses the stored distance with no owner, so no condition-based halving applies.
            return GetJumpInitVel(gravity, distance, null);
        }
        // 初速度取得
        public Vector2 GetJumpInitVel(float gravity, appChara owner)
        {
            // Uses the stored distance and lets the owner's conditions scale both height and
            // distance.
            return GetJumpInitVel(gravity, distance, owner);
        }
        // 初速度取得
		public Vector2 GetJumpInitVel(float gravity, float dist )
        {
            // Takes a distance from the caller, such as one computed from an appear position,
            // without owner scaling.
            return GetJumpInitVel(gravity, dist, null);
        }
        // 初速度取得
		public Vector2 GetJumpInitVel(float gravity, float dist, appChara owner)
        {
			// Works on local copies, so halving never changes the stored height or the caller's
			// value.
			float realHeight = height;
            // While WITHER is active and BERSERK is not, both height and distance are halved;
            // BERSERK cancels the reduction.
            if(owner!=null && owner.condition.HasType(appCondition.Type.WITHER) && !owner.condition.HasType(appCondition.Type.BERSERK))
            {
                realHeight *= 0.5f;
                dist *= 0.5f;
            }
            // The vertical speed reaches the peak height, and the horizontal speed covers dist
            // over the whole flight. Landing is taken as level with launch, so the rise and fall
            // times are equal.
            Vector2 vec = Vector2.zero;
            // The sign is dropped so callers may pass gravity as a downward negative value.
            gravity = Mathf.Abs(gravity);
            // 指定された最大高度に到達するための初速度
            vec.y = Mathf.Sqrt(2 * gravity * realHeight);
            // 上昇時間
            float upTime = Mathf.Abs(vec.y / gravity);
            // 落下時間
            float downTime = Mathf.Sqrt((2 * realHeight) / gravity);
            // 攻撃目標点に到達するまでの時間
            float time = upTime + downTime;
            // 横移動時間と指定された距離から横初速度を算出
            vec.x = dist / time;
            // Worked example: gravity -9.8, height 4.9 and dist 10 give y = sqrt(2 × 9.8 × 4.9) =
            // 9.8, upTime 1 and downTime 1, so x = 10 / 2 = 5. Under WITHER the same input halves
            // to height 2.45 and dist 5, which gives y ≈ 6.93, time ≈ 1.414 and x ≈ 3.54.
            return vec;
        }
        // エクスポート
        public sysJson Export()
        {
            sysJson node = new sysJson(sysJson.Type.OBJECT);

            // The "dist" and "height" keys are also what JumpParam and BackStepParam read in their
            // flat legacy layout.
            node.AddField("dist", distance);
            node.AddField("height", height);
            node.AddField("speedRate", speedRate);
            return node;
        }
        // JSONからインポート
        public bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            distance = MiniJSONUtil.GetSafeFloat(json, "dist");
            height = MiniJSONUtil.GetSafeFloat(json, "height");
            // speedRate falls back to 1 when absent; distance and height have no explicit
            // fallback.
            speedRate = MiniJSONUtil.GetSafeFloat(json, "speedRate", 1);
            return true;
        }
        // sysJSONからインポート
        public bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            distance = json.GetFieldFloat("dist");
            height = json.GetFieldFloat("height");
            speedRate = json.GetFieldFloat("speedRate", 1);
            return true;
        }
    }

    // チャージ(溜め)設定
    [System.Serializable]
    public class ChargeParamElement
    {
        /// <summary>
        /// Saved as an int under "phase". Import casts the stored int back without a range check.
        /// </summary>
        public appBossAction_Attack.Phase effPhase = appBossAction_Attack.Phase.StartLoop;      // エフェクトを出す段階
        /// <summary>
        /// The string settings are saved under short keys: "prefix", "se_prefix" and "attach".
        /// </summary>
        public string effPrefix = string.Empty;         // エフェクト接頭辞
        public string sePrefix = string.Empty;         // SE接頭辞
        /// <summary>
        /// Defaults to 1, and it is the only field here that the importers give an explicit
        /// fallback, also 1.
        /// </summary>
        public float interval = 1.0f;                   // エフェクト発生間隔
        public string attachDst = string.Empty;         // エフェクトをアタッチする位置
        public Vector3 offset = Vector3.zero;           // エフェクト発生位置オフセット
        /// <summary>
        /// The two sync flags are saved as plain bools under their own names.
        /// </summary>
        public bool syncPos = false;                    // エフェクト生成位置をボスに合わせる
        public bool syncRot = false;                    // エフェクト回転をボスに合わせる

        public ChargeParamElement()
        {
        }

        // エクスポート
        public sysJson Export()
        {
            sysJson node = new sysJson(sysJson.Type.OBJECT);

            // The phase enum goes out as its int value.
            node.AddField("phase", (int)effPhase);
            node.AddField("prefix", effPrefix);
            node.AddField("se_prefix", sePrefix);
            node.AddField("interval", interval);
            node.AddField("attach", attachDst);
            node.AddField("offset", offset);
            node.AddField("syncPos", syncPos);
            node.AddField("syncRot", syncRot);
            return node;
        }
        // JSONからインポート
        public bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // A missing "phase" takes GetSafeInt's own default before the cast.
            effPhase = (appBossAction_Attack.Phase)MiniJSONUtil.GetSafeInt(json, "phase");
            effPrefix = MiniJSONUtil.GetSafeString(json, "prefix");
            sePrefix = MiniJSONUtil.GetSafeString(json, "se_prefix");
            // Only interval has an explicit fallback; the other keys take MiniJSONUtil's defaults.
            interval = MiniJSONUtil.GetSafeFloat(json, "interval",1);
            attachDst = MiniJSONUtil.GetSafeString(json, "attach");
            offset = MiniJSONUtil.GetSafeVector3(json, "offset");
            syncPos = MiniJSONUtil.GetSafeBool(json, "syncPos");
            syncRot = MiniJSONUtil.GetSafeBool(json, "syncRot");
            return true;
        }
        // sysJSONからインポート
        public bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            // Mirrors the IDictionary overload key for key.
            effPhase = (appBossAction_Attack.Phase)json.GetFieldInt("phase");
            effPrefix = json.GetFieldString("prefix");
            sePrefix = json.GetFieldString("se_prefix");
            interval = json.GetFieldFloat("interval",1);
            attachDst = json.GetFieldString("attach");
            offset = json.GetFieldVector3("offset");
            syncPos = json.GetFieldBool("syncPos");
            syncRot = json.GetFieldBool("syncRot");
            return true;
        }
    }

    // 亡者召喚の設定
    [System.Serializable]
    public class CallUndeadParamElement
    {
        /// <summary>
        /// The id and count are saved under keys equal to their field names.
        /// </summary>
        public string charaId = string.Empty;               // キャラクターID
        public int callNum = 0;                             // 召喚数

        public CallUndeadParamElement()
        {
        }

        // エクスポート
        public sysJson Export()
        {
            sysJson node = new sysJson(sysJson.Type.OBJECT);

            // A two-field object with no nested data.
            node.AddField("charaId", charaId);
            node.AddField("callNum", callNum);
            return node;
        }
        // JSONからインポート
        public bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // No explicit fallbacks are passed, so missing keys take MiniJSONUtil's own defaults
            // rather than the initializers.
            charaId = MiniJSONUtil.GetSafeString(json, "charaId");
            callNum = MiniJSONUtil.GetSafeInt(json, "callNum");
            return true;
        }
        // sysJSONからインポート
        public bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            // The sysJson mirror of the same two keys.
            charaId = json.GetFieldString("charaId");
            callNum = json.GetFieldInt("callNum");
            return true;
        }
    }

    // 召喚の設定
    [System.Serializable]
    public class SummonParamElement
    {
        /// <summary>
        /// The spawn settings round-trip under keys equal to their field names.
        /// </summary>
        public string charaId = string.Empty;               // キャラクターID
        /// <summary>
        /// Starts at 1, but Import passes no fallback for "lv", so a node without it takes
        /// GetSafeInt's own default.
        /// </summary>
        public int lv = 1;                                  // キャラクターのLEVEL
        public Vector3 offset = Vector3.zero;                 // 生成位置のオフセット
        /// <summary>
        /// Starts true; Import likewise passes no fallback for "isFloor".
        /// </summary>
        public bool isFloor = true;                         // 床に吸着させるか

        public SummonParamElement()
        {
        }

        // エクスポート
        public sysJson Export()
        {
            sysJson node = new sysJson(sysJson.Type.OBJECT);

            // Written in field order as one flat object.
            node.AddField("charaId", charaId);
            node.AddField("lv", lv);
            node.AddField("offset", offset);
            node.AddField("isFloor", isFloor);

            return node;
        }
        // JSONからインポート
        public bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // Every key is read unconditionally; only a null node is rejected.
            charaId = MiniJSONUtil.GetSafeString(json, "charaId");
            lv = MiniJSONUtil.GetSafeInt(json, "lv");
            offset = MiniJSONUtil.GetSafeVector3(json, "offset");
            isFloor = MiniJSONUtil.GetSafeBool(json, "isFloor");
            return true;
        }
        // sysJSONからインポート
        public bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            charaId = json.GetFieldString("charaId");
            lv = json.GetFieldInt("lv");
            offset = json.GetFieldVector3("offset");
            isFloor = json.GetFieldBool("isFloor");
            return true;
        }
    }
    
    // 怒りの設定
    [System.Serializable]
    public class AngerParamElement
    {
        /// <summary>
        /// Ordered actions run ahead of mainAction. Each entry is saved either as a full
        /// PreviousActionInfo object or, on import, may be given as a bare action name.
        /// </summary>
        public List<appBossAction_Serial.PreviousActionInfo> previousActions
             = new List<appBossAction_Serial.PreviousActionInfo>();             // 前段階行動
        /// <summary>
        /// Always written, and read last by both importers.
        /// </summary>
        public string mainAction = string.Empty;            // 本体行動

        public AngerParamElement()
        {
        }

        // エクスポート
        public sysJson Export()
        {
            // Builds one object holding the previous-action entries and the main action.
            sysJson node = new sysJson(sysJson.Type.OBJECT);

            // Two layouts. More than one entry uses numbered keys previousAction0,
            // previousAction1, and so on; zero or one entry uses the single key "previousAction".
            if (previousActions.Count > 1)
            {
                for (int i = 0; i < previousActions.Count; i++)
                {
                    node.AddField("previousAction" + i.ToString(), previousActions[i].Export());
                }
            }
            else
            {
                // Stays null when the list is empty, so a null node is written under
                // "previousAction".
                sysJson previousActionJson = null;
                if (previousActions.Count == 1)
                {
                    previousActionJson = previousActions[0].Export();
                }
                // Both the zero and one cases use this single unnumbered key.
                node.AddField("previousAction", previousActionJson);
            }
            // Written after the previous actions in every case.
            node.AddField("mainAction", mainAction);
            return node;
        }
        // JSONからインポート
        public bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // Import replaces any previous actions already held.
            previousActions.Clear();
            // Scans numbered keys until one holds neither a non-empty string nor an object.
            for (int i = 0; true; i++)
            {
                IDictionary previousActionJson = null;
                // A string value is the short form and sets only ActionName.
                string previousActionString
                     = MiniJSONUtil.GetSafeString(json, "previousAction" + i.ToString(), string.Empty);
                // When there is no string, the same key is looked up as an object instead.
                if (string.IsNullOrEmpty(previousActionString))
                {
                    previousActionJson = MiniJSONUtil.GetSafeDictionary(json, "previousAction" + i.ToString());
                    // Stop at the first index with no string and no object, so numbering must run
                    // contiguously from 0.
                    if (previousActionJson == null) break;
                }
                appBossAction_Serial.PreviousActionInfo info
                     = new appBossAction_Serial.PreviousActionInfo();
                // Object entries are filled through PreviousActionInfo.Import.
                if (string.IsNullOrEmpty(previousActionString))
                {
                    info.Import(previousActionJson);
                }
                else
                {
                    // String entries set only ActionName; the other members keep their constructor
                    // values.
                    info.ActionName = previousActionString;
                }
                previousActions.Add(info);
            }
            // No numbered entries were found, so the single-key layout is read. This branch adds
            // exactly one entry whether the key held a string, an object or nothing.
            if (previousActions.Count <= 0)
            {
                IDictionary previousActionJson = null;
                // Same string-or-object choice as the numbered scan.
                string previousActionString
                     = MiniJSONUtil.GetSafeString(json, "previousAction", string.Empty);
                if (string.IsNullOrEmpty(previousActionString))
                {
                    previousActionJson = MiniJSONUtil.GetSafeDictionary(json, "previousAction");
                }
                appBossAction_Serial.PreviousActionInfo info
                     = new appBossAction_Serial.PreviousActionInfo();
                if (string.IsNullOrEmpty(previousActionString))
                {
                    info.Import(previousActionJson);
                }
                else
                {
                    info.ActionName = previousActionString;
                }
                previousActions.Add(info);
            }
            // Read after the previous actions, with no explicit fallback.
            mainAction = MiniJSONUtil.GetSafeString(json, "mainAction");
            return true;
        }
        // sysJSONからインポート
        public bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            // The sysJson mirror, also replacing the list.
            previousActions.Clear();
            // Same two-layout scan as the IDictionary overload, using GetFieldString and GetField.
            for (int i = 0; true; i++)
            {
                sysJson previousActionJson = null;
                string previousActionString
                     = json.GetFieldString("previousAction" + i.ToString(), string.Empty);
                if (string.IsNullOrEmpty(previousActionString))
                {
                    previousActionJson = json.GetField("previousAction" + i.ToString());
                    if (previousActionJson == null) break;
                }
                appBossAction_Serial.PreviousActionInfo info
                     = new appBossAction_Serial.PreviousActionInfo();
                if (string.IsNullOrEmpty(previousActionString))
                {
                    info.Import(previousActionJson);
                }
                else
                {
                    info.ActionName = previousActionString;
                }
                previousActions.Add(info);
            }
            // The single-key fallback again adds exactly one entry.
            if (previousActions.Count <= 0)
            {
                sysJson previousActionJson = null;
                string previousActionString
                     = json.GetFieldString("previousAction", string.Empty);
                if (string.IsNullOrEmpty(previousActionString))
                {
                    previousActionJson = json.GetField("previousAction");
                }
                appBossAction_Serial.PreviousActionInfo info
                     = new appBossAction_Serial.PreviousActionInfo();
                if (string.IsNullOrEmpty(previousActionString))
                {
                    info.Import(previousActionJson);
                }
                else
                {
                    info.ActionName = previousActionString;
                }
                previousActions.Add(info);
            }
            // Read last, as in the IDictionary overload.
            mainAction = json.GetFieldString("mainAction");
            return true;
        }
    }

    // 飛行移動設定
    [System.Serializable]
    public class MoveAirParamElement
    {
        /// <summary>
        /// Offsets are added to the current position for DISTANCE in MoveAirParam.GetMoveDstPos.
        /// </summary>
        public float distanceX = 0;            // 目標地点X
        public float distanceY = 0;            // 目標地点Y
        public float speed = 1.0f;                // 速度

        public MoveAirParamElement()
        {
        }

        // エクスポート
        public sysJson Export()
        {
            // A flat object of the two offsets and the speed.
            sysJson node = new sysJson(sysJson.Type.OBJECT);

            // The "distX" and "distY" keys are shared with MoveAirSplineParamElement and the flat
            // layout MoveAirParam accepts.
            node.AddField("distX", distanceX);
            node.AddField("distY", distanceY);
            node.AddField("speed", speed);

            return node;
        }
        // JSONからインポート
        public bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // Only speed has an explicit fallback, 1, matching its initializer.
            distanceX = MiniJSONUtil.GetSafeFloat(json, "distX");
            distanceY = MiniJSONUtil.GetSafeFloat(json, "distY");
            speed = MiniJSONUtil.GetSafeFloat(json, "speed",1.0f);
            return true;
        }
        // sysJSONからインポート
        public bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            // The sysJson mirror with the same keys and the same speed fallback.
            distanceX = json.GetFieldFloat("distX");
            distanceY = json.GetFieldFloat("distY");
            speed = json.GetFieldFloat("speed",1.0f);
            return true;
        }
    }

	// 状態更新設定
    [System.Serializable]
    public class StatusParamElement
    {
		/// <summary>
		/// The on/off value applied to the flag chosen by flagId.
		/// </summary>
		public bool flagOnOff = false;
		/// <summary>
		/// Starts at 1, but Import passes no fallback for "flagId".
		/// </summary>
		public int flagId = 1;

        public StatusParamElement()
        {
        }

        // エクスポート
        public sysJson Export()
        {
            // Two flat keys equal to the field names.
            sysJson node = new sysJson(sysJson.Type.OBJECT);

            node.AddField("flagId", flagId);
            node.AddField("flagOnOff", flagOnOff);

            return node;
        }
        // JSONからインポート
        public bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
			// Both values are read unconditionally from the node.
			flagId = MiniJSONUtil.GetSafeInt(json, "flagId");
			flagOnOff = MiniJSONUtil.GetSafeBool(json, "flagOnOff");
            return true;
        }
        // sysJSONからインポート
        public bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
			flagId = json.GetFieldInt("flagId");
			flagOnOff = json.GetFieldBool("flagOnOff");
            return true;
        }
    }

    // スプライン飛行移動設定
    [System.Serializable]
    public class MoveAirSplineParamElement
    {
        /// <summary>
        /// For DISTANCE these are offsets; for ABSOLUTE_POS, MoveAirSplineParam reads them as
        /// coordinates relative to the area start.
        /// </summary>
        public float distanceX = 0;            // 目標地点X
        public float distanceY = 0;            // 目標地点Y
        /// <summary>
        /// The two slopes are saved as "startSlope" and "endSlope", under their own names.
        /// </summary>
        public float startSlope = 0;            // 初期傾き
        public float endSlope = 0;              // 終了傾き
        public float speed = 1.0f;                // 速度

        public MoveAirSplineParamElement()
        {
        }

        // エクスポート
        public sysJson Export()
        {
            // A flat object of offsets, speed and slopes.
            sysJson node = new sysJson(sysJson.Type.OBJECT);

            node.AddField("distX", distanceX);
            node.AddField("distY", distanceY);
            node.AddField("speed", speed);
            // Slopes are written after speed; importers read by key, so order does not matter.
            node.AddField("startSlope", startSlope);
            node.AddField("endSlope", endSlope);

            return node;
        }
        // JSONからインポート
        public bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // Only speed has an explicit fallback, 1; the rest take GetSafeFloat's default.
            distanceX = MiniJSONUtil.GetSafeFloat(json, "distX");
            distanceY = MiniJSONUtil.GetSafeFloat(json, "distY");
            speed = MiniJSONUtil.GetSafeFloat(json, "speed", 1.0f);
            startSlope = MiniJSONUtil.GetSafeFloat(json, "startSlope");
            endSlope = MiniJSONUtil.GetSafeFloat(json, "endSlope");
            return true;
        }
        // sysJSONからインポート
        public bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            distanceX = json.GetFieldFloat("distX");
            distanceY = json.GetFieldFloat("distY");
            speed = json.GetFieldFloat("speed", 1.0f);
            startSlope = json.GetFieldFloat("startSlope");
            endSlope = json.GetFieldFloat("endSlope");
            return true;
        }
    }
	
    // アクション上部ヘルプ表示設定
    [System.Serializable]
    public class ActionHelp
    {
		/// <summary>
		/// Controls whether the help is shown. The other fields round-trip regardless of its value.
		/// </summary>
		public bool			IsEnable = false;
		/// <summary>
		/// The three message parts are passed as given to appMessageParam.GetString in GetMessage.
		/// </summary>
		public string		MessageID = string.Empty;
		public string		MessageSubID = string.Empty;
		public string		MessageField = string.Empty;

		/// <summary>
		/// -1 marks that no display time is given, and it is also the import fallback.
		/// </summary>
		public float		OpenTimeMin = -1.0f;	// 表示時間指定しない場合は -1.0f

		/// <summary>
		/// Both timings default to 0 and fall back to 0 on import.
		/// </summary>
		public float		OpenTiming = 0.0f;			//表示タイミング
		public float		CloseTiming = 0.0f;			//非表示タイミング

		public ActionHelp()
		{
		}

		//メッセージANYを返す
		public string GetMessage()
		{
			// Looks the text up in the UI message category from the three id parts stored on this
			// object.
			return appMessageParam.GetString(appMessageParam.Category.UI, MessageID, MessageSubID, MessageField );
		}
        // エクスポート
        public sysJson Export()
        {
            // All seven fields are written under keys equal to their names.
            sysJson node = new sysJson(sysJson.Type.OBJECT);

            node.AddField("IsEnable", IsEnable);
            node.AddField("OpenTiming", OpenTiming);
            node.AddField("CloseTiming", CloseTiming);
            node.AddField("OpenTimeMin", OpenTimeMin);
			node.AddField("MessageID", MessageID);
			node.AddField("MessageSubID", MessageSubID);
			node.AddField("MessageField", MessageField);
            return node;
        }
        // JSONからインポート
        public bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // Every field has an explicit fallback matching its initializer, so a partial node
            // still yields predictable values.
            IsEnable = MiniJSONUtil.GetSafeBool(json, "IsEnable", false);
            OpenTiming = MiniJSONUtil.GetSafeFloat(json, "OpenTiming", 0.0f);
            CloseTiming = MiniJSONUtil.GetSafeFloat(json, "CloseTiming", 0.0f);
            // A missing OpenTimeMin becomes -1, meaning no display time.
            OpenTimeMin = MiniJSONUtil.GetSafeFloat(json, "OpenTimeMin", -1.0f);
            MessageID = MiniJSONUtil.GetSafeString(json, "MessageID", string.Empty);
            MessageSubID = MiniJSONUtil.GetSafeString(json, "MessageSubID", string.Empty);
            MessageField = MiniJSONUtil.GetSafeString(json, "MessageField", string.Empty);
            return true;
        }
        // sysJSONからインポート
        public bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            // The sysJson mirror with identical keys and fallbacks.
            IsEnable = json.GetFieldBool("IsEnable", false);
            OpenTiming = json.GetFieldFloat("OpenTiming", 0.0f);
            CloseTiming = json.GetFieldFloat("CloseTiming", 0.0f);
            OpenTimeMin = json.GetFieldFloat("OpenTimeMin", -1.0f);
            MessageID = json.GetFieldString("MessageID", string.Empty);
            MessageSubID = json.GetFieldString("MessageSubID", string.Empty);
            MessageField = json.GetFieldString("MessageField", string.Empty);
            return true;
        }
    }

    #endregion



    #region 関数

    // 行動種類から引数情報生成
    public static ParamBase CreateBossActionWorkParam(int actType)
    {
        // Overload for raw ints, such as a type read from data. The cast does no range check, so
        // an undefined value goes to the switch and, outside the ranges below, ends with a bare
        // ParamBase.
        return CreateBossActionWorkParam((appBossAction.Type)actType);
    }
    // 行動種類から引数情報生成
    public static ParamBase CreateBossActionWorkParam(appBossAction.Type actType)
    {
        // Exact matches are tried first, then the numbered attack ranges below.
        switch (actType)
        {
		case appBossAction.Type.RUN:			return new MoveParam();
        case appBossAction.Type.BACKSTEP:       return new BackStepParam();
        case appBossAction.Type.JUMP:           return new JumpParam();
        // CALL_UNDEAD gets ChargeAttackParam, the same class as the charge attacks.
        case appBossAction.Type.CALL_UNDEAD:    return new ChargeAttackParam();
        case appBossAction.Type.SUMMON:         return new SummonParam();
        case appBossAction.Type.ANGER:          return new AngerParam();
        case appBossAction.Type.MOVE_AIR:       return new MoveAirParam();
        case appBossAction.Type.MOVE_AIR_SPLINE:       return new MoveAirSplineParam();
        case appBossAction.Type.RECOVER:        return new RecoverParam();
        case appBossAction.Type.ZAKO_SUMMON:    return new ZakoSummonParam();
        case appBossAction.Type.CHANGE_MODE:    return new ChangeModeParam();
        case appBossAction.Type.BUFF:           return new BuffParam();
        case appBossAction.Type.BERSERK_START:  return new BerserkStartParam();
        case appBossAction.Type.STATUS:         return new StatusParam();
        case appBossAction.Type.MOVE_AIR_TO_TARGET: return new MoveAirToTargetParam();
        case appBossAction.Type.SERIAL:
        // SERIAL and SERIAL_FOR_BERSERK share SerialParam.
        case appBossAction.Type.SERIAL_FOR_BERSERK:              return new SerialParam();
        }
        // These ranges depend on the declared order of appBossAction.Type: the numbered variants
        // of each group (ATTACK01..ATTACK20, MOVE_ATTACK01..MOVE_ATTACK10, CHARGE_ATTACK01..
        // CHARGE_ATTACK05, JUMP_ATTACK01..JUMP_ATTACK05) must stay contiguous.
        if (appBossAction.Type.ATTACK01 <= actType && actType <= appBossAction.Type.ATTACK20)
        {
            return new AttackParam();
        }
        if (appBossAction.Type.MOVE_ATTACK01 <= actType && actType <= appBossAction.Type.MOVE_ATTACK10)
        {
            return new MoveAttackParam();
        }
        if (appBossAction.Type.CHARGE_ATTACK01 <= actType && actType <= appBossAction.Type.CHARGE_ATTACK05)
        {
            return new ChargeAttackParam();
        }
        if (appBossAction.Type.JUMP_ATTACK01 <= actType && actType <= appBossAction.Type.JUMP_ATTACK05)
        {
            return new JumpAttackParam();
        }
        // Any other type gets a bare ParamBase, which still carries additional processes, help and
        // disabled phases.
        return new ParamBase();
    }

	// 基底クラス
    public class ParamBase
    {
        /// <summary>
        /// Every action type carries these three parts. Subclasses add their own fields and call
        /// base.Export and base.Import.
        /// </summary>
        public AttackAdditionalProcessElement	additionalProcessParam = new AttackAdditionalProcessElement();
		/// <summary>
		/// Saved under "actionHelp" alongside the additional processes.
		/// </summary>
		public ActionHelp	actionHelp = new ActionHelp();
		/// <summary>
		/// Neither written nor read by ParamBase itself. Only AttackParam, MoveAttackParam,
		/// ChargeAttackParam (and so ZakoSummonParam) and SummonParam save and load it, under
		/// "attackDisablePhaseElement".
		/// </summary>
		public AttackDisablePhaseElement	attackDisablePhaseElement = new AttackDisablePhaseElement();

        public ParamBase()
        {
        }

        // エクスポート
        public virtual sysJson Export()
        {
            // Subclass Exports start from this node and add their own keys.
            sysJson node = new sysJson(sysJson.Type.OBJECT);
            // Both parts are written only when additionalProcessParam is set; actionHelp is not
            // separately null-checked.
            if (additionalProcessParam != null)
            {
                node.AddField("additionalProcessParam", additionalProcessParam.Export());
                // Help settings live in their own nested object.
                node.AddField("actionHelp", actionHelp.Export());
            }
            return node;
        }
        // JSONからインポート
        public virtual bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // Each part is imported only when its key exists, so older data without these keys
            // keeps the constructor defaults.
            if (json.Contains("additionalProcessParam"))
            {
                additionalProcessParam.Import(MiniJSONUtil.GetSafeDictionary(json, "additionalProcessParam"));
            }
            // Same presence check for the help settings.
            if (json.Contains("actionHelp"))
            {
                actionHelp.Import(MiniJSONUtil.GetSafeDictionary(json, "actionHelp"));
            }
            // Results of the nested Imports are not checked, so any non-null node returns true.
            return true;
        }
        // sysJSONからインポート
        public virtual bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            // The sysJson mirror using HasField for the presence checks.
            if (json.HasField("additionalProcessParam"))
            {
                additionalProcessParam.Import(json.GetField("additionalProcessParam"));
            }
            if (json.HasField("actionHelp"))
            {
                actionHelp.Import(json.GetField("actionHelp"));
            }
            return true;
        }
    }

    // 攻撃行動設定
    public class AttackParam : ParamBase
    {
        /// <summary>
        /// Positions used by the attack; Setup must run before GetAttackPos returns table entries.
        /// </summary>
        public AttackPosElement attackPosParam = new AttackPosElement();
        /// <summary>
        /// Phase timings for start, ready, fire and finish.
        /// </summary>
        public LoopParamElement loopParam = new LoopParamElement();

        public AttackParam()
        {
        }

        // エクスポート
        public override sysJson Export()
        {
            // Base fields first, then positions, loop timings and disabled phases as nested
            // objects.
            sysJson node = base.Export();
            if(attackPosParam != null)
            {
                // Saved as the nested "atkPos" object, the layout the importers try first.
                node.AddField("atkPos", attackPosParam.Export());
            }
            if (loopParam != null)
            {
                node.AddField("loop", loopParam.Export());
            }
			// Only written here and by the other attack-type params; ParamBase omits it.
			if(attackDisablePhaseElement!=null)
			{
				node.AddField( "attackDisablePhaseElement", attackDisablePhaseElement.Export() );
			}
            return node;
        }
        // JSONからインポート
        public override bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // A nested "atkPos" object is the current layout. Otherwise the position fields are
            // read from flat keys on the action node itself.
            if (json.Contains("atkPos"))
            {
                attackPosParam.Import(MiniJSONUtil.GetSafeDictionary(json, "atkPos"));
            }
            else
            {
                // Flat layout: atkNum, posTbl and atkPlayer sit beside the other action fields.
                attackPosParam.atkNum = MiniJSONUtil.GetSafeInt(json, "atkNum");
                // In this flat layout only a list is accepted; there is no single-vector fallback.
                IList array = MiniJSONUtil.GetSafeList(json, "posTbl");
                if (array != null)
                {
                    for (int i = 0; i < array.Count; i++)
                    {
                        // Positions are appended to posList; posTbl waits for Setup.
                        attackPosParam.posList.Add(MiniJSONUtil.GetSafeVector2(array, i));
                    }
                }
                // Same "atkPlayer" key as the nested layout.
                attackPosParam.atkPlayerRate = MiniJSONUtil.GetSafeFloat(json, "atkPlayer");
            }
            if (json.Contains("loop"))
            {
                loopParam.Import(MiniJSONUtil.GetSafeDictionary(json, "loop"));
            }
            else
            {
                // The flat loop layout holds only start, ready and fire times, so finishLoopTime
                // keeps its current value.
                loopParam.startLoopTime = MiniJSONUtil.GetSafeFloat(json, "startLoop");
                loopParam.readyLoopTime = MiniJSONUtil.GetSafeFloat(json, "readyLoop");
                loopParam.fireLoopTime = MiniJSONUtil.GetSafeFloat(json, "fireLoop");
            }
			// Disabled phases are loaded only when their key is present.
			if(json.Contains("attackDisablePhaseElement"))
			{
				attackDisablePhaseElement.Import( MiniJSONUtil.GetSafeDictionary(json, "attackDisablePhaseElement") );
			}
            // Base import runs last. It reads only "additionalProcessParam" and "actionHelp", so
            // ordering against the reads above does not matter.
            return base.Import(json);
        }
        // sysJSONからインポート
        public override bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            // The sysJson mirror with the same two layouts.
            if (json.HasField("atkPos"))
            {
                attackPosParam.Import(json.GetField("atkPos"));
            }
            else
            {
                // Flat layout fields read straight from the action node.
                attackPosParam.atkNum = json.GetFieldInt("atkNum");
                // 攻撃位置リスト
                sysJson array = json.GetField("posTbl");
                // As in the IDictionary overload, only an array form is handled here.
                if (array != null)
                {
                    sysJson[] elemArray = array.ToArray();
                    for (int i = 0; i < elemArray.Length; i++)
                    {
                        attackPosParam.posList.Add(elemArray[i].vct2);
                    }
                }
                attackPosParam.atkPlayerRate = json.GetFieldFloat("atkPlayer");
            }
            if (json.HasField("loop"))
            {
                loopParam.Import(json.GetField("loop"));
            }
            else
            {
                // Flat loop layout again leaves finishLoopTime unchanged.
                loopParam.startLoopTime = json.GetFieldFloat("startLoop");
                loopParam.readyLoopTime = json.GetFieldFloat("readyLoop");
                loopParam.fireLoopTime = json.GetFieldFloat("fireLoop");
            }
			if(json.HasField("attackDisablePhaseElement"))
			{
				attackDisablePhaseElement.Import( json.GetField("attackDisablePhaseElement") );
			}
            // Base import runs last, as in the IDictionary overload.
            return base.Import(json);
        }
    }

    // 移動攻撃行動設定
    [System.Serializable]
    public class MoveAttackParam : ParamBase
    {
        /// <summary>
        /// Movement settings, saved as the nested "move" object.
        /// </summary>
        public MoveAttackParamElement moveParam = new MoveAttackParamElement();
        public LoopParamElement loopParam = new LoopParamElement();
        /// <summary>
        /// Cancel settings are saved under Japanese key strings shared with ChargeAttackParam and
        /// RecoverParam; Export and Import must use identical strings.
        /// </summary>
        public float cancelDamageAmount = 0; // キャンセルダメージ量
        public float cancelDamageRateTwo = 1.0f; // キャンセルダメージ量2人マルチ時倍率
        public float cancelDamageRateThree = 1.0f; // キャンセルダメージ量3人マルチ時倍率
        public string cancelDamageAnimation = string.Empty; // キャンセルアニメ
        /// <summary>
        /// Has no initializer, so it starts false; Import passes no fallback.
        /// </summary>
        public bool cancelDamageValueIsRate; // ダメージ量を比率
		/// <summary>
		/// Wall-hit flags are saved under their own names and read with no explicit fallback.
		/// </summary>
		public bool ignoreWallHit;
		/// <summary>
		/// Paired with ignoreWallHit; both are plain flags in the saved node.
		/// </summary>
		public bool onlyWallHit;

        public MoveAttackParam()
        {
        }

        /// <summary>
        /// Ignores appear and the Y settings. It returns the current XY with distanceX subtracted,
        /// so current (10, 2, 5) and distanceX 3 give (7, 2).
        /// </summary>
        public Vector2 GetMoveDstPos(Vector3 current, Vector3 appear)
        {
            // The conversion from Vector3 to Vector2 drops z.
            Vector2 dst = current;
            dst.x -= moveParam.distanceX;
            return dst;
        }

        // エクスポート
        public override sysJson Export()
        {
            // Base fields first, then wall flags, cancel settings, loop, disabled phases and move.
            sysJson node = base.Export();
            node.AddField("ignoreWallHit", ignoreWallHit);
            node.AddField("onlyWallHit", onlyWallHit);
            // These exact Japanese strings are the keys Import reads back.
            node.AddField("キャンセルダメージ量", cancelDamageAmount);
            node.AddField("キャンセルダメージ量2人マルチ時倍率", cancelDamageRateTwo);
            node.AddField("キャンセルダメージ量3人マルチ時倍率", cancelDamageRateThree);
            node.AddField("キャンセルアニメ", cancelDamageAnimation);
            node.AddField("ダメージ量を比率", cancelDamageValueIsRate);
            if (loopParam != null)
            {
                node.AddField("loop", loopParam.Export());
            }
			if(attackDisablePhaseElement != null)
			{
				node.AddField( "attackDisablePhaseElement", attackDisablePhaseElement.Export() );
			}
            // Movement settings live in the nested "move" object.
            if (moveParam!=null)
            {
                node.AddField("move", moveParam.Export());
            }
            return node;
        }
        // JSONからインポート
        public override bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // Flat keys on the action node, read before any nested objects.
            ignoreWallHit = MiniJSONUtil.GetSafeBool(json, "ignoreWallHit");
            onlyWallHit = MiniJSONUtil.GetSafeBool(json, "onlyWallHit");
            // Only the two rate keys have explicit fallbacks, 1; the other cancel keys take
            // GetSafe defaults.
            cancelDamageAmount = MiniJSONUtil.GetSafeFloat(json, "キャンセルダメージ量");
            cancelDamageRateTwo = MiniJSONUtil.GetSafeFloat(json, "キャンセルダメージ量2人マルチ時倍率", 1.0f);
            cancelDamageRateThree = MiniJSONUtil.GetSafeFloat(json, "キャンセルダメージ量3人マルチ時倍率", 1.0f);
            cancelDamageAnimation = MiniJSONUtil.GetSafeString(json, "キャンセルアニメ");
            cancelDamageValueIsRate = MiniJSONUtil.GetSafeBool(json, "ダメージ量を比率");
            if (json.Contains("loop"))
            {
                loopParam.Import(MiniJSONUtil.GetSafeDictionary(json, "loop"));
            }
            else
            {
                loopParam.startLoopTime = MiniJSONUtil.GetSafeFloat(json, "startLoop");
                loopParam.readyLoopTime = MiniJSONUtil.GetSafeFloat(json, "readyLoop");
                loopParam.fireLoopTime = MiniJSONUtil.GetSafeFloat(json, "fireLoop");
            }
			if(json.Contains("attackDisablePhaseElement"))
			{
				attackDisablePhaseElement.Import( MiniJSONUtil.GetSafeDictionary(json, "attackDisablePhaseElement") );
			}
            // Always true for an instance built normally, since the field is initialized.
            if (moveParam != null)
            {
                // "move" is read whether or not the key exists. If the lookup yields null, the
                // element's Import returns false and its fields stay unchanged.
                moveParam.Import(MiniJSONUtil.GetSafeDictionary(json, "move"));
            }
            return base.Import(json);
        }
        // sysJSONからインポート
        public override bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            // The sysJson mirror with the same keys and fallbacks.
            ignoreWallHit = json.GetFieldBool("ignoreWallHit");
            onlyWallHit = json.GetFieldBool("onlyWallHit");
            cancelDamageAmount = json.GetFieldFloat("キャンセルダメージ量");
            cancelDamageRateTwo = json.GetFieldFloat("キャンセルダメージ量2人マルチ時倍率", 1.0f);
            cancelDamageRateThree = json.GetFieldFloat("キャンセルダメージ量3人マルチ時倍率", 1.0f);
            cancelDamageAnimation = json.GetFieldString("キャンセルアニメ");
            cancelDamageValueIsRate = json.GetFieldBool("ダメージ量を比率");
            if (json.HasField("loop"))
            {
                loopParam.Import(json.GetField("loop"));
            }
            else
            {
                loopParam.startLoopTime = json.GetFieldFloat("startLoop");
                loopParam.readyLoopTime = json.GetFieldFloat("readyLoop");
                loopParam.fireLoopTime = json.GetFieldFloat("fireLoop");
            }
			if(json.HasField("attackDisablePhaseElement"))
			{
				attackDisablePhaseElement.Import( json.GetField("attackDisablePhaseElement") );
			}
            // Same unconditional read of "move" as the IDictionary overload.
            if (moveParam != null)
            {
                moveParam.Import(json.GetField("move"));
            }
            return base.Import(json);
        }
    }

    //ジャンプ攻撃行動設定
    [System.Serializable]
    public class JumpAttackParam : ParamBase
    {
        /// <summary>
        /// Loop timings, with the same nested-or-flat import as AttackParam.
        /// </summary>
        public LoopParamElement loopParam = new LoopParamElement();
        /// <summary>
        /// Jump shape. Its GetJumpInitVel overloads compute the launch velocity.
        /// </summary>
        public JumpParamElement jumpParam = new JumpParamElement();

        public JumpAttackParam()
        {
        }

        // エクスポート
        public override sysJson Export()
        {
            // Unlike AttackParam, no "attackDisablePhaseElement" is written or read for this type.
            sysJson node = base.Export();
            if (loopParam != null)
            {
                node.AddField("loop", loopParam.Export());
            }
            if (jumpParam != null)
            {
                node.AddField("jump", jumpParam.Export());
            }
            return node;
        }
        // JSONからインポート
        public override bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // A nested "loop" is preferred; otherwise the three flat time keys are read.
            if (json.Contains("loop"))
            {
                loopParam.Import(MiniJSONUtil.GetSafeDictionary(json, "loop"));
            }
            else
            {
                loopParam.startLoopTime = MiniJSONUtil.GetSafeFloat(json, "startLoop");
                loopParam.readyLoopTime = MiniJSONUtil.GetSafeFloat(json, "readyLoop");
                loopParam.fireLoopTime = MiniJSONUtil.GetSafeFloat(json, "fireLoop");
            }
            // "jump" is read unconditionally; a null lookup leaves the jump fields unchanged.
            if (jumpParam != null)
            {
                jumpParam.Import(MiniJSONUtil.GetSafeDictionary(json, "jump"));
            }
            return base.Import(json);
        }
        // sysJSONからインポート
        public override bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            // The sysJson mirror of the same steps.
            if (json.HasField("loop"))
            {
                loopParam.Import(json.GetField("loop"));
            }
            else
            {
                loopParam.startLoopTime = json.GetFieldFloat("startLoop");
                loopParam.readyLoopTime = json.GetFieldFloat("readyLoop");
                loopParam.fireLoopTime = json.GetFieldFloat("fireLoop");
            }
            if (jumpParam != null)
            {
                jumpParam.Import(json.GetField("jump"));
            }
            return base.Import(json);
        }
    }

    // 溜め攻撃行動設定
    [System.Serializable]
    public class ChargeAttackParam : ParamBase
    {
        /// <summary>
        /// Loop timings, with nested or flat import.
        /// </summary>
        public LoopParamElement loopParam = new LoopParamElement();
        /// <summary>
        /// Charge effect settings, saved as the nested "charge" object.
        /// </summary>
        public ChargeParamElement chargeParam = new ChargeParamElement();
        public float cancelDamageAmount = 0; // キャンセルダメージ量
        public float cancelDamageRateTwo = 1.0f; // キャンセルダメージ量2人マルチ時倍率
        public float cancelDamageRateThree = 1.0f; // キャンセルダメージ量3人マルチ時倍率
        public string cancelDamageAnimation = string.Empty; // キャンセルアニメ
        public bool cancelDamageValueIsRate; // ダメージ量を比率

        public ChargeAttackParam()
        {
        }

        // エクスポート
        public override sysJson Export()
        {
            // Base fields first, then cancel settings under Japanese keys, loop, disabled phases
            // and charge.
            sysJson node = base.Export();
            node.AddField("キャンセルダメージ量", cancelDamageAmount);
            node.AddField("キャンセルダメージ量2人マルチ時倍率", cancelDamageRateTwo);
            node.AddField("キャンセルダメージ量3人マルチ時倍率", cancelDamageRateThree);
            node.AddField("キャンセルアニメ", cancelDamageAnimation);
            node.AddField("ダメージ量を比率", cancelDamageValueIsRate);
            if (loopParam != null)
            {
                node.AddField("loop", loopParam.Export());
            }
			if(attackDisablePhaseElement != null)
			{
				node.AddField( "attackDisablePhaseElement", attackDisablePhaseElement.Export() );
			}
            if (chargeParam != null)
            {
                node.AddField("charge", chargeParam.Export());
            }
            return node;
        }
        // JSONからインポート
        public override bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            cancelDamageAmount = MiniJSONUtil.GetSafeFloat(json, "キャンセルダメージ量");
            cancelDamageRateTwo = MiniJSONUtil.GetSafeFloat(json, "キャンセルダメージ量2人マルチ時倍率", 1.0f);
            cancelDamageRateThree = MiniJSONUtil.GetSafeFloat(json, "キャンセルダメージ量3人マルチ時倍率", 1.0f);
            cancelDamageAnimation = MiniJSONUtil.GetSafeString(json, "キャンセルアニメ");
            cancelDamageValueIsRate = MiniJSONUtil.GetSafeBool(json, "ダメージ量を比率");
            if (json.Contains("loop"))
            {
                loopParam.Import(MiniJSONUtil.GetSafeDictionary(json, "loop"));
            }
            else
            {
                loopParam.startLoopTime = MiniJSONUtil.GetSafeFloat(json, "startLoop");
                loopParam.readyLoopTime = MiniJSONUtil.GetSafeFloat(json, "readyLoop");
                loopParam.fireLoopTime = MiniJSONUtil.GetSafeFloat(json, "fireLoop");
            }
			if(json.Contains("attackDisablePhaseElement"))
			{
				attackDisablePhaseElement.Import( MiniJSONUtil.GetSafeDictionary(json, "attackDisablePhaseElement") );
			}
            // "charge" is read unconditionally. A null lookup makes ChargeParamElement.Import
            // return false and leaves its values unchanged.
            chargeParam.Import(MiniJSONUtil.GetSafeDictionary(json, "charge"));
            return base.Import(json);
        }
        // sysJSONからインポート
        public override bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            cancelDamageAmount = json.GetFieldFloat("キャンセルダメージ量");
            cancelDamageRateTwo = json.GetFieldFloat("キャンセルダメージ量2人マルチ時倍率",1.0f);
            cancelDamageRateThree = json.GetFieldFloat("キャンセルダメージ量3人マルチ時倍率", 1.0f);
            cancelDamageAnimation = json.GetFieldString("キャンセルアニメ");
            cancelDamageValueIsRate = json.GetFieldBool("ダメージ量を比率");
            if (json.HasField("loop"))
            {
                loopParam.Import(json.GetField("loop"));
            }
            else
            {
                loopParam.startLoopTime = json.GetFieldFloat("startLoop");
                loopParam.readyLoopTime = json.GetFieldFloat("readyLoop");
                loopParam.fireLoopTime = json.GetFieldFloat("fireLoop");
            }
			if(json.HasField("attackDisablePhaseElement"))
			{
				attackDisablePhaseElement.Import( json.GetField("attackDisablePhaseElement") );
			}
            // Same unconditional read as the IDictionary overload.
            chargeParam.Import(json.GetField("charge"));
            return base.Import(json);
        }
    }

    // 移動行動設定
    [System.Serializable]
    public class MoveParam : ParamBase
    {
        /// <summary>
        /// Chooses between a distance offset and the appear position in GetMoveDstPos; ABSOLUTE_POS
        /// keeps the current position there.
        /// </summary>
        public TargetType targetType = TargetType.DISTANCE;      // 目標種類
        public MoveParamElement moveParam = new MoveParamElement();
        /// <summary>
        /// Extra checks for the move, saved under numbered keys exCheckInfoList0, exCheckInfoList1,
        /// and so on.
        /// </summary>
        public List<appBossAction_Run.ExCheckInfo> exCheckInfoList = new List<appBossAction_Run.ExCheckInfo>();
        /// <summary>
        /// Saved under "dispDircLock", its field name.
        /// </summary>
        public bool dispDircLock = false;       // 移動方向の表示を切る
		/// <summary>
		/// Saved under "ignoreWallHit", the same key MoveAttackParam uses.
		/// </summary>
		public bool ignoreWallHit = false;		// 壁にあたっても無視して続行

        public MoveParam()
        {
        }

        // 移動先取得
        public Vector2 GetMoveDstPos(Vector3 current, Vector3 appear)
        {
            // Worked example for DISTANCE: current (10, 0, 0) with distance 4 gives (6, 0).
            // APPEAR_POS returns appear's XY. ABSOLUTE_POS falls through both branches and returns
            // the current XY unchanged.
            Vector2 dst = current;
            if (targetType == TargetType.DISTANCE)
            {
                // Subtraction means a positive distance moves toward negative X.
                dst.x -= moveParam.distance;
            }
            else if (targetType == TargetType.APPEAR_POS)
            {
                // Only appear's X and Y are kept; z is dropped by the conversion.
                dst = appear;
            }
            return dst;
        }

        // エクスポート
        public override sysJson Export()
        {
            sysJson node = base.Export();

            // The target type is saved as its int value.
            node.AddField("target", (int)targetType);
            node.AddField("dispDircLock", dispDircLock);
            node.AddField("ignoreWallHit",ignoreWallHit);

            if (moveParam != null)
            {
                node.AddField("move", moveParam.Export());
            }

            // One numbered key per check, in list order.
            for (int i = 0, max = exCheckInfoList.Count; i < max; ++i)
            {
                node.AddField("exCheckInfoList" + i, exCheckInfoList[i].Export());
            }

            return node;
        }
        // JSONからインポート
        public override bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // A missing "target" falls back to 0, which is DISTANCE.
            targetType = (TargetType)MiniJSONUtil.GetSafeInt(json, "target", 0);
            dispDircLock = MiniJSONUtil.GetSafeBool(json, "dispDircLock");
            ignoreWallHit = MiniJSONUtil.GetSafeBool(json, "ignoreWallHit");

            // A nested "move" is the current layout; the flat layout stored "dist" and "speed"
            // directly on the action node.
            if (json.Contains("move"))
            {
                moveParam.Import(MiniJSONUtil.GetSafeDictionary(json, "move"));
            }
            else
            {
                // The flat speed also falls back to 1.
                moveParam.distance = MiniJSONUtil.GetSafeFloat(json, "dist");
                moveParam.speed = MiniJSONUtil.GetSafeFloat(json, "speed",1.0f);
            }

            // Numbered scan that stops at the first missing index, so indices must be contiguous
            // from 0.
            for (int i = 0; ; ++i )
            {
                // Uses GetDictionary rather than the GetSafe variant used for the other lookups in
                // this file.
                IDictionary exCheckInfoData = MiniJSONUtil.GetDictionary(json, "exCheckInfoList" + i);
                // A missing key ends the scan; entries before it are kept.
                if( exCheckInfoData == null ) break;

                appBossAction_Run.ExCheckInfo exCheckInfo = new appBossAction_Run.ExCheckInfo();
                exCheckInfo.Import( exCheckInfoData );

                exCheckInfoList.Add(exCheckInfo);
            }

            return base.Import(json);
        }
        // sysJSONからインポート
        public override bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            // The sysJson mirror with the same fallbacks and layouts.
            targetType = (TargetType)json.GetFieldInt("target", 0);
            dispDircLock = json.GetFieldBool("dispDircLock");
            ignoreWallHit = json.GetFieldBool("ignoreWallHit");

            if (json.HasField("move"))
            {
                moveParam.Import(json.GetField("move"));
            }
            else
            {
                moveParam.distance = json.GetFieldFloat("dist");
                moveParam.speed = json.GetFieldFloat("speed",1.0f);
            }

            // Same contiguous numbered scan using GetField.
            for (int i = 0; ; ++i)
            {
                sysJson exCheckInfoData = json.GetField("exCheckInfoList" + i);
                if (exCheckInfoData == null) break;

                appBossAction_Run.ExCheckInfo exCheckInfo = new appBossAction_Run.ExCheckInfo();
                exCheckInfo.Import( exCheckInfoData );

                exCheckInfoList.Add(exCheckInfo);
            }

            return base.Import(json);
        }
    }

    // ジャンプ行動設定
    [System.Serializable]
    public class JumpParam : ParamBase
    {
        /// <summary>
        /// Jump shape for a plain jump, saved as the nested "jump" object.
        /// </summary>
        public JumpParamElement jumpParam = new JumpParamElement();

        public JumpParam()
        {
        }

        // エクスポート
        public override sysJson Export()
        {
            sysJson node = base.Export();

            if (jumpParam != null)
            {
                node.AddField("jump", jumpParam.Export());
            }
            return node;
        }
        // JSONからインポート
        public override bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // A nested "jump" is preferred. The flat layout carries only "dist" and "height", so
            // speedRate keeps its current value.
            if (json.Contains("jump"))
            {
                jumpParam.Import(MiniJSONUtil.GetSafeDictionary(json, "jump"));
            }
            else
            {
                // Flat keys read straight from the action node.
                jumpParam.distance = MiniJSONUtil.GetSafeFloat(json, "dist");
                jumpParam.height = MiniJSONUtil.GetSafeFloat(json, "height");
            }
            return base.Import(json);
        }
        // sysJSONからインポート
        public override bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            // The sysJson mirror of the same two layouts.
            if (json.HasField("jump"))
            {
                jumpParam.Import(json.GetField("jump"));
            }
            else
            {
                jumpParam.distance = json.GetFieldFloat("dist");
                jumpParam.height = json.GetFieldFloat("height");
            }
            return base.Import(json);
        }
    }

    // バックステップ行動設定
    [System.Serializable]
    public class BackStepParam : ParamBase
    {
        /// <summary>
        /// Chooses which distance feeds the jump and where the step lands.
        /// </summary>
        public TargetType targetType = TargetType.DISTANCE;      // 目標種類
        /// <summary>
        /// Supplies the height, and the distance for DISTANCE mode.
        /// </summary>
        public JumpParamElement jumpParam = new JumpParamElement();

        public BackStepParam()
        {
        }

        // 初速度計算
        public Vector2 GetJumpInitVel(float gravity, float appearDist)
        {
            // Overload without an owner, so no condition-based halving applies.
            return GetJumpInitVel(gravity,appearDist,null);
        }
        /// <summary>
        /// DISTANCE uses the stored distance with owner-based halving. APPEAR_POS uses appearDist
        /// from the caller without the owner. ABSOLUTE_POS and any other value use the stored
        /// distance without the owner.
        /// </summary>
        public Vector2 GetJumpInitVel(float gravity, float appearDist, appChara owner)
        {
            // The only branch that passes owner on to the jump calculation.
            if (targetType == TargetType.DISTANCE)
            {
                return jumpParam.GetJumpInitVel(gravity,owner);
            }
            else if (targetType == TargetType.APPEAR_POS)
            {
                // The owner is not passed on, so height is not halved in this mode.
                return jumpParam.GetJumpInitVel(gravity, appearDist);
            }
            else if (targetType == TargetType.ABSOLUTE_POS)
            {
                // Same call as the final else branch.
                return jumpParam.GetJumpInitVel(gravity);
            }
            else
            {
                return jumpParam.GetJumpInitVel(gravity);
            }
        }

        // 移動先取得
        public Vector2 GetDestPos(Vector3 current, Vector3 appear)
        {
            // Overload without an owner, so no halving applies.
            return GetDestPos(current, appear, null);
        }

        /// <summary>
        /// DISTANCE subtracts the jump distance from current X, halved under WITHER without BERSERK
        /// exactly as GetJumpInitVel halves it. For example, current X 8 and distance 6 for a
        /// withered owner give X 5. APPEAR_POS returns appear; ABSOLUTE_POS returns the current XY.
        /// </summary>
        public Vector2 GetDestPos(Vector3 current, Vector3 appear, appChara owner)
        {
            Vector2 dst = current;
            if (targetType == TargetType.DISTANCE)
            {
                // A local copy keeps the stored distance unchanged when it is halved.
                float distance = jumpParam.distance;
                // Same condition test as JumpParamElement.GetJumpInitVel, so the landing point and
                // the launch speed use the same distance.
                if(owner!=null && owner.condition.HasType(appCondition.Type.WITHER) 
                    && !owner.condition.HasType(appCondition.Type.BERSERK))
                {
                    distance *= 0.5f; 
                }
                // Subtraction moves toward negative X, as in MoveParam.
                dst.x -= distance;
            }
            else if (targetType == TargetType.APPEAR_POS)
            {
                // Only appear's X and Y are kept.
                dst = appear;
            }
            return dst;
        }

        // エクスポート
        public override sysJson Export()
        {
            sysJson node = base.Export();
            node.AddField("target", (int)targetType);
            if (jumpParam != null)
            {
                node.AddField("jump", jumpParam.Export());
            }
            return node;
        }
        // JSONからインポート
        public override bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // A missing "target" becomes 0, which is DISTANCE.
            targetType = (TargetType)MiniJSONUtil.GetSafeInt(json, "target", 0);
            if (json.Contains("jump"))
            {
                jumpParam.Import(MiniJSONUtil.GetSafeDictionary(json, "jump"));
            }
            else
            {
                // Flat layout: "dist" and "height" on the action node; speedRate is unchanged.
                jumpParam.distance = MiniJSONUtil.GetSafeFloat(json, "dist");
                jumpParam.height = MiniJSONUtil.GetSafeFloat(json, "height");
            }
            return base.Import(json);
        }
        // sysJSONからインポート
        public override bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            targetType = (TargetType)json.GetFieldInt("target", 0);
            if (json.HasField("jump"))
            {
                jumpParam.Import(json.GetField("jump"));
            }
            else
            {
                jumpParam.distance = json.GetFieldFloat("dist");
                jumpParam.height = json.GetFieldFloat("height");
            }
            return base.Import(json);
        }
    }

    // 召喚行動設定
    [System.Serializable]
    public class SummonParam : ParamBase
    {
        /// <summary>
        /// Spawn settings, saved as the nested "summon" object.
        /// </summary>
        public SummonParamElement summonParam = new SummonParamElement();
        /// <summary>
        /// Loop timings, with nested or flat import.
        /// </summary>
        public LoopParamElement loopParam = new LoopParamElement();

        public SummonParam()
        {
        }

        // エクスポート
        public override sysJson Export()
        {
            sysJson node = base.Export();
            if (summonParam != null)
            {
                node.AddField("summon", summonParam.Export());
            }
            if (loopParam != null)
            {
                node.AddField("loop", loopParam.Export());
            }
			if(attackDisablePhaseElement != null)
			{
				node.AddField( "attackDisablePhaseElement", attackDisablePhaseElement.Export() );
			}
            return node;
        }
        // JSONからインポート
        public override bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // "summon" is read only when present; otherwise the element keeps its current values.
            if (json.Contains("summon"))
            {
                summonParam.Import(MiniJSONUtil.GetSafeDictionary(json, "summon"));
            }
            if (json.Contains("loop"))
            {
                loopParam.Import(MiniJSONUtil.GetSafeDictionary(json, "loop"));
            }
            else
            {
                loopParam.startLoopTime = MiniJSONUtil.GetSafeFloat(json, "startLoop");
                loopParam.readyLoopTime = MiniJSONUtil.GetSafeFloat(json, "readyLoop");
                loopParam.fireLoopTime = MiniJSONUtil.GetSafeFloat(json, "fireLoop");
            }
			if(json.Contains("attackDisablePhaseElement"))
			{
				attackDisablePhaseElement.Import( MiniJSONUtil.GetSafeDictionary(json, "attackDisablePhaseElement") );
			}
            return base.Import(json);
        }
        // sysJSONからインポート
        public override bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            // The sysJson mirror of the same presence checks and loop fallback.
            if (json.HasField("summon"))
            {
                summonParam.Import(json.GetField("summon"));
            }
            if (json.HasField("loop"))
            {
                loopParam.Import(json.GetField("loop"));
            }
            else
            {
                loopParam.startLoopTime = json.GetFieldFloat("startLoop");
                loopParam.readyLoopTime = json.GetFieldFloat("readyLoop");
                loopParam.fireLoopTime = json.GetFieldFloat("fireLoop");
            }
			if(json.HasField("attackDisablePhaseElement"))
			{
				attackDisablePhaseElement.Import( json.GetField("attackDisablePhaseElement") );
			}
            return base.Import(json);
        }
    }

    // 怒り行動設定
    [System.Serializable]
    public class AngerParam : ParamBase
    {
        /// <summary>
        /// Previous and main actions for this type, saved under "anger".
        /// </summary>
        public AngerParamElement angerParam = new AngerParamElement();

        public AngerParam()
        {
        }

        // エクスポート
        public override sysJson Export()
        {
            sysJson node = base.Export();
            if (angerParam != null)
            {
                node.AddField("anger", angerParam.Export());
            }
            return node;
        }
        // JSONからインポート
        public override bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // Read only when present, so a missing key leaves the previous list untouched.
            if (json.Contains("anger"))
            {
                angerParam.Import(MiniJSONUtil.GetSafeDictionary(json, "anger"));
            }
            return base.Import(json);
        }
        // sysJSONからインポート
        public override bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            if (json.HasField("anger"))
            {
                angerParam.Import(json.GetField("anger"));
            }
            return base.Import(json);
        }
    }

    // シリーズ行動設定
    [System.Serializable]
    public class SerialParam : ParamBase
    {
        /// <summary>
        /// Reuses AngerParamElement for a sequence of previous actions plus a main action, saved
        /// under "serial" instead of "anger".
        /// </summary>
        public AngerParamElement serialParam = new AngerParamElement();

        public SerialParam()
        {
        }

        // エクスポート
        public override sysJson Export()
        {
            sysJson node = base.Export();
            if (serialParam != null)
            {
                node.AddField("serial", serialParam.Export());
            }
            return node;
        }
        // JSONからインポート
        public override bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // Read only when present, like AngerParam.
            if (json.Contains("serial"))
            {
                serialParam.Import(MiniJSONUtil.GetSafeDictionary(json, "serial"));
            }
            return base.Import(json);
        }
        // sysJSONからインポート
        public override bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            if (json.HasField("serial"))
            {
                serialParam.Import(json.GetField("serial"));
            }
            return base.Import(json);
        }
    }

    // 飛行移動行動設定
    [System.Serializable]
    public class MoveAirParam : ParamBase
    {
        /// <summary>
        /// Chooses between an offset and the appear position in GetMoveDstPos.
        /// </summary>
        public TargetType targetType = TargetType.DISTANCE;      // 目標種類
        /// <summary>
        /// Offsets and speed, saved as the nested "move" object.
        /// </summary>
        public MoveAirParamElement moveParam = new MoveAirParamElement();

        public MoveAirParam()
        {
        }

        // 目標位置取得
		public Vector2 GetMoveDstPos(Vector3 current, Vector3 appear, ref Vector3 v)
        {
            // Returns the destination and, through v, a step velocity. DISTANCE offsets current by
            // (distanceX, distanceY). APPEAR_POS heads to appear. ABSOLUTE_POS returns current and
            // keeps the v the caller passed in before the shared scaling below.
            Vector2 dst = current;
            // In this branch, v's x and y are overwritten, while its incoming z is cleared further
            // down.
            if (targetType == TargetType.DISTANCE)
            {
                v.x = moveParam.distanceX;
                v.y = moveParam.distanceY;
                // Only the XY part of v is added.
                dst += (Vector2)v;
            }
            else if (targetType == TargetType.APPEAR_POS)
            {
                // Direction from current to appear, including z until the next step clears it.
                v = appear - current;
                dst = appear;
            }
            // z is cleared so the direction lies in the XY plane before normalizing.
            v.z = 0.0f;
            // Vector3.Normalize leaves a zero vector when the length is nearly zero, so a zero
            // offset yields no motion.
            v.Normalize();
            // Scale is 0.1 × speed². For example, offset (3, 4) with speed 2 gives direction (0.6,
            // 0.8) times 0.4, so v = (0.24, 0.32, 0).
            v = v * (moveParam.speed * 0.1f * moveParam.speed);
            return dst;
        }

        // エクスポート
        public override sysJson Export()
        {
            sysJson node = base.Export();
            // The target type is saved as its int.
            node.AddField("target", (int)targetType);
            if (moveParam != null)
            {
                node.AddField("move", moveParam.Export());
            }
            return node;
        }
        // JSONからインポート
        public override bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // A missing "target" falls back to DISTANCE.
            targetType = (TargetType)MiniJSONUtil.GetSafeInt(json, "target", 0);
            if (json.Contains("move"))
            {
                moveParam.Import(MiniJSONUtil.GetSafeDictionary(json, "move"));
            }
            else
            {
                // Flat layout with "distX", "distY" and "speed" on the action node; speed falls
                // back to 1.
                moveParam.distanceX = MiniJSONUtil.GetSafeFloat(json, "distX");
                moveParam.distanceY = MiniJSONUtil.GetSafeFloat(json, "distY");
                moveParam.speed = MiniJSONUtil.GetSafeFloat(json, "speed", 1.0f);
            }

            return base.Import(json);
        }
        // sysJSONからインポート
        public override bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            targetType = (TargetType)json.GetFieldInt("target", 0);
            if (json.HasField("move"))
            {
                moveParam.Import(json.GetField("move"));
            }
            else
            {
                moveParam.distanceX = json.GetFieldFloat("distX");
                moveParam.distanceY = json.GetFieldFloat("distY");
                moveParam.speed = json.GetFieldFloat("speed", 1.0f);
            }

            return base.Import(json);

        }
    }
    /// <summary>
    /// Flight-to-target settings, saved as flat keys equal to the field names on the action node,
    /// after the base fields.
    /// </summary>
    [System.Serializable]
    public class MoveAirToTargetParam : ParamBase
    {
        /// <summary>
        /// Read back with a zero-vector fallback.
        /// </summary>
        public Vector3 TargetPos = Vector3.zero;
        /// <summary>
        /// Defaults to 1, with the same import fallback.
        /// </summary>
        public float SpeedRate = 1.0f;
        /// <summary>
        /// Defaults to 0, with the same import fallback.
        /// </summary>
        public float MoveTimeMax = 0.0f;
        /// <summary>
        /// Saved as an int. A missing key imports as 0, whatever member that is.
        /// </summary>
        public appBossAction_MoveAirToTarget.MoveType MoveType = appBossAction_MoveAirToTarget.MoveType.CONSTANT_VELOCITY_STRAIGHT;

        /// <summary>
        /// Saved as an int under "SpecialTarget".
        /// </summary>
        public appBossAction_MoveAirToTarget.SpecialTargetType SpecialTarget = appBossAction_MoveAirToTarget.SpecialTargetType.NONE;

        /// <summary>移動先指定 オブジェクトのRefID</summary>
        public string TargetObjectRefID = string.Empty;
        /// <summary>移動先指定 オブジェクトのオフセット</summary>
        public Vector3 TargetOffset = Vector3.zero;

        /// <summary>
        /// Slopes default to 0 and fall back to 0 on import.
        /// </summary>
        public float MoveStartSlope = 0;            // 初期傾き
        public float MoveEndSlope = 0;              // 終了傾き

        /// <summary>
        /// Rotation and flip values default to 0 or false, with matching import fallbacks.
        /// </summary>
        public float RotateZ = 0;                   // 回転Z
        public float RotateStartTiming = 0;         // 回転開始タイミング
        public bool IsFlip = false;                 // 左右反転するかどうか
        /// <summary>
        /// Timing paired with IsFlip; both are saved under their field names.
        /// </summary>
        public float FlipStartTiming = 0;           // 左右反転開始タイミング

        public MoveAirToTargetParam()
        {
        }

        // エクスポート
        public override sysJson Export()
        {
            sysJson node = base.Export();

            // Vectors are written directly as sysJson vector fields.
            node.AddField("TargetPos", TargetPos);
            node.AddField("SpeedRate", SpeedRate);
            node.AddField("MoveTimeMax", MoveTimeMax);
            // Both enums go out as their int values.
            node.AddField("MoveType", (int)MoveType);

            node.AddField("SpecialTarget", (int)SpecialTarget);

            node.AddField("TargetObjectRefID", TargetObjectRefID);
            node.AddField("TargetOffset", TargetOffset);

            node.AddField("MoveStartSlope", MoveStartSlope);
            node.AddField("MoveEndSlope", MoveEndSlope);

            node.AddField("RotateZ", RotateZ);
            node.AddField("RotateStartTiming", RotateStartTiming);
            node.AddField("IsFlip", IsFlip);
            node.AddField("FlipStartTiming", FlipStartTiming);

            return node;
        }
        // JSONからインポート
        public override bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // Every read passes an explicit fallback.
            TargetPos = MiniJSONUtil.GetSafeVector3(json, "TargetPos", Vector3.zero);
            SpeedRate = MiniJSONUtil.GetSafeFloat(json, "SpeedRate", 1.0f);
            MoveTimeMax = MiniJSONUtil.GetSafeFloat(json, "MoveTimeMax", 0.0f);
            // The cast from int is unchecked.
            MoveType = (appBossAction_MoveAirToTarget.MoveType)MiniJSONUtil.GetSafeInt(json, "MoveType", 0);

            // A missing key imports as the int -1, not as the NONE value set by the initializer.
            SpecialTarget = (appBossAction_MoveAirToTarget.SpecialTargetType)MiniJSONUtil.GetSafeInt(json, "SpecialTarget", -1 );

            TargetObjectRefID = MiniJSONUtil.GetSafeString(json, "TargetObjectRefID", string.Empty);
            TargetOffset = MiniJSONUtil.GetSafeVector3(json, "TargetOffset", Vector3.zero);

            MoveStartSlope = MiniJSONUtil.GetSafeFloat(json, "MoveStartSlope", 0 );
            MoveEndSlope = MiniJSONUtil.GetSafeFloat(json, "MoveEndSlope", 0 );

            RotateZ = MiniJSONUtil.GetSafeFloat(json, "RotateZ", 0 );
            RotateStartTiming = MiniJSONUtil.GetSafeFloat(json, "RotateStartTiming", 0 );
            IsFlip = MiniJSONUtil.GetSafeBool(json, "IsFlip", false );
            FlipStartTiming = MiniJSONUtil.GetSafeFloat(json, "FlipStartTiming", 0 );

            return base.Import(json);
        }
        // sysJSONからインポート
        public override bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            // The sysJson mirror with identical keys and fallbacks.
            TargetPos = json.GetFieldVector3("TargetPos", Vector3.zero);
            SpeedRate = json.GetFieldFloat("SpeedRate", 1.0f);
            MoveTimeMax = json.GetFieldFloat("MoveTimeMax", 0.0f);
            MoveType = (appBossAction_MoveAirToTarget.MoveType)json.GetFieldInt("MoveType", 0);

            // Same -1 fallback as the IDictionary overload.
            SpecialTarget = (appBossAction_MoveAirToTarget.SpecialTargetType)json.GetFieldInt("SpecialTarget", -1 );

            TargetObjectRefID = json.GetFieldString("TargetObjectRefID", string.Empty);
            TargetOffset = json.GetFieldVector3("TargetOffset", Vector3.zero);

            MoveStartSlope = json.GetFieldFloat("MoveStartSlope", 0 );
            MoveEndSlope = json.GetFieldFloat("MoveEndSlope", 0 );

            RotateZ = json.GetFieldFloat("RotateZ", 0 );
            RotateStartTiming = json.GetFieldFloat("RotateStartTiming", 0 );
            IsFlip = json.GetFieldBool("IsFlip", false );
            FlipStartTiming = json.GetFieldFloat("FlipStartTiming", 0 );

            return base.Import(json);
        }
    }

    // スプライン飛行移動行動設定
    [System.Serializable]
    public class MoveAirSplineParam : ParamBase
    {
        /// <summary>
        /// Selects how GetMoveDstPos reads distX and distY; here ABSOLUTE_POS has its own handling.
        /// </summary>
        public TargetType targetType = TargetType.DISTANCE;      // 目標種類
        public MoveAirSplineParamElement moveParam = new MoveAirSplineParamElement();

        public MoveAirSplineParam()
        {
        }

        // 目標位置取得
        public Vector3 GetMoveDstPos(Vector3 current, Vector3 appear)
        {
            // Keeps the full Vector3. DISTANCE adds the offsets and keeps current z; APPEAR_POS
            // returns appear including its z.
            Vector3 dst = current;
            if (targetType == TargetType.DISTANCE)
            {
                // For example, current (2, 1, 0) with offsets 3 and 4 gives (5, 5, 0).
                dst.x += moveParam.distanceX;
                dst.y += moveParam.distanceY;
            }
            else if (targetType == TargetType.APPEAR_POS)
            {
                // Uses appear whole, including z.
                dst = appear;
            }
            else if (targetType == TargetType.ABSOLUTE_POS)
            {
                // ABSOLUTE_POS treats distX and distY as coordinates and keeps current.z.
                dst = new Vector3(moveParam.distanceX, moveParam.distanceY, current.z);
                // 絶対座標指定の場合 ダンジョンやクリアで入るワープポイントからの距離になる
                appStageSetting.AreaInfo areaInfo = appTeamManager.localTeam.stageSetting.GetCurrentArea();
                // Without a current area, the coordinates are used unchanged as world positions.
                if (areaInfo != null)
                {
                    // Worked example: area offset (100, 0, 0), start (5, 2, 0), distX 10, distY 3
                    // and current.z 0 give (115, 5, 0).
                    Vector3 areaStart = areaInfo.offset + areaInfo.start;
                    // z is summed too, so a non-zero area z shifts the resulting z.
                    dst = areaStart + dst;
                }
            }
            return dst;
        }
        // エクスポート
        public override sysJson Export()
        {
            sysJson node = base.Export();
            node.AddField("target", (int)targetType);
            if (moveParam != null)
            {
                node.AddField("move", moveParam.Export());
            }
            return node;
        }
        // JSONからインポート
        public override bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // A missing "target" falls back to DISTANCE.
            targetType = (TargetType)MiniJSONUtil.GetSafeInt(json, "target", 0);
            if (json.Contains("move"))
            {
                moveParam.Import(MiniJSONUtil.GetSafeDictionary(json, "move"));
            }
            else
            {
                // The flat layout carries all five move fields, including the slopes.
                moveParam.distanceX = MiniJSONUtil.GetSafeFloat(json, "distX");
                moveParam.distanceY = MiniJSONUtil.GetSafeFloat(json, "distY");
                moveParam.speed = MiniJSONUtil.GetSafeFloat(json, "speed", 1.0f);
                moveParam.startSlope = MiniJSONUtil.GetSafeFloat(json, "startSlope");
                moveParam.endSlope = MiniJSONUtil.GetSafeFloat(json, "endSlope");
            }

            return base.Import(json);
        }
        // sysJSONからインポート
        public override bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            // The sysJson mirror of both layouts.
            targetType = (TargetType)json.GetFieldInt("target", 0);
            if (json.HasField("move"))
            {
                moveParam.Import(json.GetField("move"));
            }
            else
            {
                moveParam.distanceX = json.GetFieldFloat("distX");
                moveParam.distanceY = json.GetFieldFloat("distY");
                moveParam.speed = json.GetFieldFloat("speed", 1.0f);
                moveParam.startSlope = json.GetFieldFloat("startSlope");
                moveParam.endSlope = json.GetFieldFloat("endSlope");
            }

            return base.Import(json);

        }
    }

    // 回復攻撃行動設定
    [System.Serializable]
    public class RecoverParam : ParamBase
    {
        /// <summary>
        /// Loop timings, with nested or flat import.
        /// </summary>
        public LoopParamElement loopParam = new LoopParamElement();
        public float cancelDamageAmount = 0; // キャンセルダメージ量
        public float cancelDamageRateTwo = 1.0f; // キャンセルダメージ量2人マルチ時倍率
        public float cancelDamageRateThree = 1.0f; // キャンセルダメージ量3人マルチ時倍率
        public string cancelDamageAnimation = string.Empty; // キャンセルアニメ
        public bool cancelDamageValueIsRate; // ダメージ量を比率
        /// <summary>
        /// Recovery settings are saved under Japanese key strings that Import must match exactly.
        /// </summary>
        public float recoverAmount = 0; // 1Loopでの回復量
        public float recoverRateTwo = 1.0f; // 1Loopでの回復量2人マルチ時倍率
        public float recoverRateThree = 1.0f; // 1Loopでの回復量3人マルチ時倍率
        /// <summary>
        /// Has no initializer, so it starts false; Import passes no fallback.
        /// </summary>
        public bool recoverValueIsRate; // 回復量を比率

        public RecoverParam()
        {
        }

        // エクスポート
        public override sysJson Export()
        {
            sysJson node = base.Export();
            // Recovery keys first, then the cancel keys shared with the other charge-style params.
            node.AddField("1Loopでの回復量", recoverAmount);
            node.AddField("回復量2人マルチ時倍率", recoverRateTwo);
            node.AddField("回復量3人マルチ時倍率", recoverRateThree);
            node.AddField("回復量を比率", recoverValueIsRate);
            node.AddField("キャンセルダメージ量", cancelDamageAmount);
            node.AddField("キャンセルダメージ量2人マルチ時倍率", cancelDamageRateTwo);
            node.AddField("キャンセルダメージ量3人マルチ時倍率", cancelDamageRateThree);
            node.AddField("キャンセルアニメ", cancelDamageAnimation);
            node.AddField("ダメージ量を比率", cancelDamageValueIsRate);
            if (loopParam != null)
            {
                node.AddField("loop", loopParam.Export());
            }
            return node;
        }
        // JSONからインポート
        public override bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // Only the rate keys have explicit fallbacks, 1.
            recoverAmount = MiniJSONUtil.GetSafeFloat(json, "1Loopでの回復量");
            recoverRateTwo = MiniJSONUtil.GetSafeFloat(json, "回復量2人マルチ時倍率", 1.0f);
            recoverRateThree = MiniJSONUtil.GetSafeFloat(json, "回復量3人マルチ時倍率", 1.0f);
            recoverValueIsRate = MiniJSONUtil.GetSafeBool(json, "回復量を比率");
            cancelDamageAmount = MiniJSONUtil.GetSafeFloat(json, "キャンセルダメージ量");
            cancelDamageRateTwo = MiniJSONUtil.GetSafeFloat(json, "キャンセルダメージ量2人マルチ時倍率", 1.0f);
            cancelDamageRateThree = MiniJSONUtil.GetSafeFloat(json, "キャンセルダメージ量3人マルチ時倍率", 1.0f);
            cancelDamageAnimation = MiniJSONUtil.GetSafeString(json, "キャンセルアニメ");
            cancelDamageValueIsRate = MiniJSONUtil.GetSafeBool(json, "ダメージ量を比率");
            if (json.Contains("loop"))
            {
                loopParam.Import(MiniJSONUtil.GetSafeDictionary(json, "loop"));
            }
            else
            {
                // The flat loop layout leaves finishLoopTime unchanged.
                loopParam.startLoopTime = MiniJSONUtil.GetSafeFloat(json, "startLoop");
                loopParam.readyLoopTime = MiniJSONUtil.GetSafeFloat(json, "readyLoop");
                loopParam.fireLoopTime = MiniJSONUtil.GetSafeFloat(json, "fireLoop");
            }
            return base.Import(json);
        }
        // sysJSONからインポート
        public override bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            // The sysJson mirror with the same keys and fallbacks.
            recoverAmount = json.GetFieldFloat("1Loopでの回復量");
            recoverRateTwo = json.GetFieldFloat("回復量2人マルチ時倍率", 1.0f);
            recoverRateThree = json.GetFieldFloat("回復量3人マルチ時倍率", 1.0f);
            recoverValueIsRate = json.GetFieldBool("回復量を比率");
            cancelDamageAmount = json.GetFieldFloat("キャンセルダメージ量");
            cancelDamageRateTwo = json.GetFieldFloat("キャンセルダメージ量2人マルチ時倍率", 1.0f);
            cancelDamageRateThree = json.GetFieldFloat("キャンセルダメージ量3人マルチ時倍率", 1.0f);
            cancelDamageAnimation = json.GetFieldString("キャンセルアニメ");
            cancelDamageValueIsRate = json.GetFieldBool("ダメージ量を比率");
            if (json.HasField("loop"))
            {
                loopParam.Import(json.GetField("loop"));
            }
            else
            {
                loopParam.startLoopTime = json.GetFieldFloat("startLoop");
                loopParam.readyLoopTime = json.GetFieldFloat("readyLoop");
                loopParam.fireLoopTime = json.GetFieldFloat("fireLoop");
            }
            return base.Import(json);
        }
    }

    // 雑魚召喚行動設定
    [System.Serializable]
    public class ZakoSummonParam : ChargeAttackParam
    {
        /// <summary>
        /// Inherits all charge-attack settings (loop, charge, cancel, disabled phases) and adds the
        /// list of objects to spawn.
        /// </summary>
        public List<SummonInfo> infoList = new List<SummonInfo>();

        public ZakoSummonParam()
        {
        }

        // エクスポート
        public override sysJson Export()
        {
            sysJson node = base.Export();
            
            // More than one entry uses numbered keys summonInfo0, summonInfo1, and so on.
            // Otherwise a single "summonInfo" object is written, left empty when the list is
            // empty.
            if( infoList.Count > 1 )
            {
                // The four fields are written per entry; flagFoldout is left out.
                for(int i = 0; i < infoList.Count; i++)
                {
		            sysJson                     subnode;
	                subnode = new sysJson( sysJson.Type.OBJECT );
                    subnode.AddField("refId", infoList[i].refId);
                    subnode.AddField("waitTime", infoList[i].waitTime);
                    subnode.AddField("createOffset", infoList[i].createOffset);
                    subnode.AddField("isFloor", infoList[i].isFloor);
                    // The index suffix keeps the list order on reload.
                    node.AddField("summonInfo" + i, subnode);
                }
            }
            else
            {
		        // The zero and one cases share the unnumbered key.
		        sysJson                     subnode;
	            subnode = new sysJson( sysJson.Type.OBJECT );
                if(infoList.Count == 1)
                {
                    subnode.AddField("refId", infoList[0].refId);
                    subnode.AddField("waitTime", infoList[0].waitTime);
                    subnode.AddField("createOffset", infoList[0].createOffset);
                    subnode.AddField("isFloor", infoList[0].isFloor);
                }
                // Written even when the list is empty.
                node.AddField("summonInfo", subnode);
            }

            return node;
        }
        // JSONからインポート
        public override bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // Charge-attack fields load first. If the base import fails, this returns false with
            // infoList untouched.
            if (!base.Import(json))
            {
                return false;
            }
            // Replaces any entries already held.
            infoList.Clear();

            // Numbered scan that stops at the first missing index, so numbering must be contiguous
            // from 0.
            for(int i = 0; ; i++)
            {
	            IDictionary data = MiniJSONUtil.GetSafeDictionary(json, "summonInfo" + i);
                // A missing key ends the scan.
                if (data == null)
                {
                    break;
                }
	            var         summonInfo = new SummonInfo();
                summonInfo.refId = MiniJSONUtil.GetSafeString(data, "refId");
                summonInfo.waitTime = MiniJSONUtil.GetSafeFloat(data, "waitTime");
                summonInfo.createOffset = MiniJSONUtil.GetSafeVector3(data, "createOffset");
                summonInfo.isFloor = MiniJSONUtil.GetSafeBool(data, "isFloor");

                infoList.Add(summonInfo);
            }
            //今までのフォーマット(1に対する互換性のためのコード)
            if(infoList.Count <= 0)
            {
	            // Single-key layout, read only when no numbered entries exist. One entry is added
	            // when the key holds an object.
	            IDictionary data = MiniJSONUtil.GetSafeDictionary(json, "summonInfo");
                if (data != null)
                {
	                var         summonInfo = new SummonInfo();
                    summonInfo.refId = MiniJSONUtil.GetSafeString(data, "refId");
                    summonInfo.waitTime = MiniJSONUtil.GetSafeFloat(data, "waitTime");
                    summonInfo.createOffset = MiniJSONUtil.GetSafeVector3(data, "createOffset");
                    summonInfo.isFloor = MiniJSONUtil.GetSafeBool(data, "isFloor");
                    infoList.Add(summonInfo);
                }
            }
            // Always true once the base import has succeeded.
            return true;
        }

        // sysJSONからインポート
        public override bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            // Same base-first order as the IDictionary overload.
            if (!base.Import(json))
            {
                return false;
            }
            infoList.Clear();

            for (int i = 0; ; i++)
            {
                // GetField returns the numbered node; null ends the scan.
                sysJson data = json.GetField("summonInfo" + i);
                if (data == null)
                {
                    break;
                }
                var summonInfo = new SummonInfo();
                summonInfo.refId = data.GetFieldString("refId");
                summonInfo.waitTime = data.GetFieldFloat("waitTime");
                summonInfo.createOffset = data.GetFieldVector3("createOffset");
                summonInfo.isFloor = data.GetFieldBool("isFloor");
                infoList.Add(summonInfo);
            }
            //今までのフォーマット(1に対する互換性のためのコード)
            if(infoList.Count <= 0)
            {
	            // Same single-key fallback as the IDictionary overload.
	            sysJson data = json.GetField("summonInfo");
                if (data != null)
                {
	                var         summonInfo = new SummonInfo();
                    summonInfo.refId = data.GetFieldString("refId");
                    summonInfo.waitTime = data.GetFieldFloat("waitTime");
                    summonInfo.createOffset = data.GetFieldVector3("createOffset");
                    summonInfo.isFloor = data.GetFieldBool("isFloor");
                    infoList.Add(summonInfo);
                }
            }
            return true;
        }

        /// <summary>
        /// One spawn entry with its delay, offset and floor setting.
        /// </summary>
        public class SummonInfo
        {
            public string refId = string.Empty;       // 召喚オブジェのRefID
            public float waitTime = 0.0f;               // 召喚前の待ち時間
            public Vector3 createOffset = Vector3.zero; // 生成時オフセット
            public bool isFloor = false;                // 床に吸着して生成するか

            /// <summary>
            /// Not saved; it is not among the keys Export writes.
            /// </summary>
            public bool flagFoldout = false;            // インスペクターの表示/非表示

            /// <summary>
            /// Restates the initializers; waitTime stays 0.
            /// </summary>
            public SummonInfo()
            {
                refId = string.Empty;
                createOffset = Vector3.zero;
                isFloor = false;
            }
            /// <summary>
            /// Copies refId, createOffset and isFloor from info.
            /// </summary>
            public SummonInfo(SummonInfo info)
            {
                refId = info.refId;
                createOffset = info.createOffset;
                isFloor = info.isFloor;
            }
        }
    }

    // モード変更行動設定
    [System.Serializable]
    public class ChangeModeParam : ParamBase
    {
        /// <summary>
        /// Saved under "nextMode"; Import passes no fallback for it.
        /// </summary>
        public string nextMode = string.Empty;		// 張り付き中に変身する場合には 変身先の変身モードを指定する
		public bool	isDispFlipHH = false;			// 表示を左右反転するかどうか
		public float angleOffset = 0;				// 角度加算
		/// <summary>
		/// Defaults to true, and Import also falls back to true.
		/// </summary>
		public bool isFall = true;					// 落下するかどうか

        public ChangeModeParam()
        {
        }

        // エクスポート
        public override sysJson Export()
        {
            // Four flat keys, equal to the field names, after the base fields.
            sysJson node = base.Export();
            node.AddField("nextMode", nextMode);
            node.AddField("isDispFlipHH", isDispFlipHH);
            node.AddField("angleOffset",angleOffset);
            node.AddField("isFall",isFall);
            return node;
        }
        // JSONからインポート
        public override bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // Only angleOffset and isFall get explicit fallbacks.
            nextMode = MiniJSONUtil.GetSafeString(json, "nextMode");
            isDispFlipHH = MiniJSONUtil.GetSafeBool(json, "isDispFlipHH");
            angleOffset = MiniJSONUtil.GetSafeFloat(json, "angleOffset",0);
            // isFall falls back to true, matching its initializer; angleOffset falls back to 0.
            isFall = MiniJSONUtil.GetSafeBool(json, "isFall",true);
            return base.Import(json);
        }
        // sysJSONからインポート
        public override bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            nextMode = json.GetFieldString("nextMode");
            isDispFlipHH = json.GetFieldBool("isDispFlipHH");
            angleOffset = json.GetFieldFloat("angleOffset",0);
            isFall = json.GetFieldBool("isFall",true);
            return base.Import(json);
        }
    }

    // バフ行動設定
    [System.Serializable]
    public class BuffParam : ParamBase
    {
        /// <summary>
        /// Conditions applied by the action, saved as condition0, condition1, and so on.
        /// </summary>
        public List<appCondition.ParamInfo> conditionParamList
            = new List<appCondition.ParamInfo>();		// バフ設定リスト

        /// <summary>
        /// These newWork fields are not exported or imported by this class.
        /// </summary>
        public string newWorkKey = string.Empty;		// パラメータ追加用
        public bool newWorkIsTypeBool = true;			// 真偽値
        public bool newWorkIsTypeFloat = false;			// 浮動小数点数
        public bool newWorkIsTypeInt = false;			// 整数
        public bool newWorkIsTypeString = false;		// 文字列
        /// <summary>
        /// Holds a boxed value of the type the flags above select.
        /// </summary>
        public object newWorkValue = false;				// 値

        public BuffParam()
        {
        }

        // エクスポート
        public override sysJson Export()
        {
            // Base fields first, then one numbered object per condition.
            sysJson node = base.Export();

            // List order becomes the numeric suffix.
            for (int i = 0; i < conditionParamList.Count; i++)
            {
                sysJson subnode = new sysJson(sysJson.Type.OBJECT);
                // Enums go out as ints. time, interval and value use the short keys "time", "itvl"
                // and "rate".
                subnode.AddField("type", (int)conditionParamList[i].type);
                subnode.AddField("mode", (int)conditionParamList[i].mode);
                subnode.AddField("time", conditionParamList[i].time);
                subnode.AddField("itvl", conditionParamList[i].interval);
                subnode.AddField("rate", conditionParamList[i].value);
                // "work" is written only when it exists and has entries.
                if (conditionParamList[i].work != null && conditionParamList[i].work.Count > 0)
                {
                    // Built with sysJson's parameterless constructor, unlike the explicit OBJECT
                    // nodes elsewhere in this file.
                    sysJson work = new sysJson();
                    // The cast needs work to be a Dictionary<string, object>; any other type
                    // throws InvalidCastException.
                    var paramData = (Dictionary<string, object>)conditionParamList[i].work;
                    foreach (KeyValuePair<string, object> val in paramData)
                    {
                        // Only bool, float, int and string values are written, and entries of any
                        // other type are skipped.
                        if (val.Value is bool)
                        {
                            work.AddField(val.Key, (bool)val.Value);
                        }
                        else if (val.Value is float)
                        {
                            // Floats become strings with one decimal place: 3f gives "3.0" and
                            // 2.5f gives "2.5", and finer precision is rounded away.
                            work.AddField(val.Key, ((float)val.Value).ToString("0.0"));
                        }
                        else if (val.Value is int)
                        {
                            // Ints become strings, so 7 gives "7".
                            work.AddField(val.Key, ((int)val.Value).ToString());
                        }
                        else if (val.Value is string)
                        {
                            // Strings are written unchanged.
                            work.AddField(val.Key, (string)val.Value);
                        }
                    }
                    // The work object is nested inside the condition node.
                    subnode.AddField("work", work);
                }
                // The numeric suffix must stay contiguous for the import scan.
                node.AddField("condition" + i, subnode);
            }
            return node;
        }
        // JSONからインポート
        public override bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // Replaces any conditions already held.
            conditionParamList.Clear();
            // Scans numbered keys until the first missing one.
            for (int i = 0; ; i++)
            {
                IDictionary condition = MiniJSONUtil.GetSafeDictionary(json, "condition" + i);
                if (condition != null)
                {
                    var info = new appCondition.ParamInfo();
                    // Field decoding is done by ParamInfo.Decode.
                    info.Decode(condition);
                    conditionParamList.Add(info);
                }
                else
                    break;
            }
            // Base import runs after the conditions.
            return base.Import(json);
        }
        // sysJSONからインポート
        public override bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            // The sysJson mirror with the same scan.
            conditionParamList.Clear();
            for (int i = 0; ; i++)
            {
                sysJson condition = json.GetField("condition" + i);
                if (condition != null)
                {
                    var info = new appCondition.ParamInfo();
                    info.Decode(condition);
                    conditionParamList.Add(info);
                }
                else
                    break;
            }
            return base.Import(json);
        }
    }

    // 狂化開始行動設定
    [System.Serializable]
    public class BerserkStartParam : BuffParam
    {
        /// <summary>
        /// Same data and serialization as BuffParam. The factory returns this type for
        /// BERSERK_START.
        /// </summary>
        public BerserkStartParam()
        {
        }
    }

    // 状態更新行動設定
    [System.Serializable]
    public class StatusParam : ParamBase
    {
        /// <summary>
        /// Flag settings, saved as the nested "status" object.
        /// </summary>
        public StatusParamElement statusParam = new StatusParamElement();

        public StatusParam()
        {
        }

        // エクスポート
        public override sysJson Export()
        {
            sysJson node = base.Export();
            if (statusParam != null)
            {
                node.AddField("status", statusParam.Export());
            }
            return node;
        }
        // JSONからインポート
        public override bool Import(IDictionary json)
        {
            if (json == null)
            {
                return false;
            }
            // "status" is read unconditionally. A null lookup makes the element's Import return
            // false and leaves its values unchanged.
            statusParam.Import(MiniJSONUtil.GetSafeDictionary(json, "status"));
            return base.Import(json);
        }
        // sysJSONからインポート
        public override bool Import(sysJson json)
        {
            if (json == null)
            {
                return false;
            }
            // Same unconditional read as the IDictionary overload.
            statusParam.Import(json.GetField("status"));
            return base.Import(json);
        }
    }



    #endregion
}
