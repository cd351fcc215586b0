/*
 * Routes battle synchronization messages between the local game and its peers. Each named sender,
 * such as ObjectMove or BossDizzy, builds a typed appBattleEventData request from game objects.
 * When appPhotonManager reports a connection, the request goes to Photon; otherwise it is
 * delivered in-process through the SendEvent overloads. Those overloads feed one
 * sysEventController for the local player and one per clone player, all built in Initialize, and
 * every controller registers the same OnEvent_ handlers, which cast the payload back to its
 * request type and call its OnEvent. Initialize must run before Update ticks the controllers, and
 * each named sender sends nothing while the local controller is null, as before Initialize or
 * after Release.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("Scripts/Objects/Common/appBattleEvent")]
public class appBattleEvent : sysMonoBehaviour
{
    /// <summary>
    /// Value sent with a DIZZY boss event when the element's owner is an appCharaBossGolem;
    /// BossDizzy sends 0 for any other owner.
    /// </summary>
    public const float GOLEM_DIZZY_VALUE = 506f;

	//--------------------------------
	// Object–Ê’u
	//--------------------------------
	public enum EventCode
	{
		/// <summary>
		/// NONE (0) lies outside the numbered range below; NewEventController passes it as the
		/// first argument of every SetProcess call.
		/// </summary>
		NONE = 0,

		// –¼‘O‚Í‚»‚ÌŽÀÛ‚Ì‚à‚Ì‚É‡‚í‚¹‚é
		TOP						= 100,	// Å‰
		OBJECT_MOVE				= 100,	// ˆÚ“®
		/// <summary>
		/// NewEventController registers no process for this code, nor for OBJECT_GENERATE,
		/// OBJECT_ACTION_ANGER, OBJECT_ACTION_ANGERDIRC or OBJECT_SPECIAL_REQ.
		/// </summary>
		OBJECT_RECOVER,					// ¸Œø
		OBJECT_DAMAGE,					// ƒ_ƒ[ƒW
		OBJECT_DEAD,					// €–S
		OBJECT_REVIVE,					// •œŠˆ
		OBJECT_GENERATE,				// ¶¬
		OBJECT_ACTION,					// s“®æØ‚è‘Ö‚¦
		OBJECT_ACTION_POSDIRC,			// s“®æØ‚è‘Ö‚¦(À•W,ŒüÆ‚Â‚«)
		OBJECT_ACTION_EVENT,			// s“®æØ‚è‘Ö‚¦(ƒCƒxƒ“ƒg'highlight')
		OBJECT_ACTION_ANGER,			// s“®æØ‚è‘Ö‚¦(anger)
		OBJECT_ACTION_ANGERDIRC,		// s“®æØ‚è‘Ö‚¦(À•W,ŒüÆ‚Â‚«anger)
		OBJECT_SPECIAL_REQ,				// ”sˆê––Á°
		OBJECT_CONDITION,				// ó‘Ô•Ï‰»
		OBJECT_MULTILIFE,				// ˆê––ENŒø‚«ƒ_ƒ[ƒW

		/// <summary>
		/// The four ASSIST codes are registered, but with a null handler.
		/// </summary>
		ASSIST_HELP,					// ‰¼À¯Å’µ«°¿½Ù‚Ìæ¼Üˆ—¹°½Ÿ
		ASSIST_STANDBY,					// ‰¼À¯Å’µ«°¿½Ù‚Ìæ¼Üˆ—‹NMž
		ASSIST_DISPATCH,				// ‰¼À¯Å’µ«°¿½Ù‚Ì•——t
		ASSIST_RETURN,					// ‰¼À¯Å’µ«°¿½Ù‚Ì‹A‚è

		/// <summary>
		/// All three ENERGYBOMB codes go to OnEvent_EnergyBomb; the request's evType, ADD or FIRE
		/// as set by the senders here, tells them apart.
		/// </summary>
		ENERGYBOMB_ADD,					// ‚¨‚Š‚½‚Ü“”„‰Á
		ENERGYBOMB_FIRE,				// ‚¨‚Š‚½‚Ü“”„”­ŽË
		ENERGYBOMB_SHAKED,				// ‚¨‚Š‚½‚Ü“”„ƒVƒF[ƒN”­ŽË

		CHECKPOINT,						// ’†ŠÔXV

		PLAYER_DEAD,					// •œŠˆ€–S’ÊíŠJŽn
		PLAYER_REVIVE,					// ŽŸ‚ÌHost‚Ì•œŠˆ”€–S’ÊíŠJŽn
		PLAYER_TIMER,					// •œŠˆ€–S’ÊíƒJƒEƒ“ƒg

		CONTINUE,						// URLŒÄ‚Ño‚µ
		RESULT,							// ŒvŽZŽdo‚³‚ê‚½Œv‘ª‚ÌŒ‹‰Ê

		/// <summary>
		/// BOSS_ACTION and BOSS_DIZZY share OnEvent_BossAction.
		/// </summary>
		BOSS_ACTION,					// ”sˆê––Á°

		BOSS_DIZZY,						// ‚´‚ñ‚Ú‚Á‚½æØ‚è‘Ö‚¦
		GAMEEVENT,						// ƒĞ³½ÒÙ̧˜¹Ä°‚Ì‰æ–Ê”½‰f—p
		MASTER_SCORE,					// ƒ}ƒXƒ^[ƒNƒ‰ƒCƒAƒ“ƒg‚ğ‚ÌƒXƒRƒA

		BOSS_CONDITION,					// ”sˆê––Á°

		/// <summary>
		/// MAX works out to 132, one past BOSS_CONDITION, and is the size passed to each
		/// controller's Initialize, so a new code belongs before MAX to stay inside that size.
		/// </summary>
		MAX,
	}

	//# 
	// @brief	Hostˆø”ì“n‚µ‚æ‚¤
	//+x
	public enum ReceiverGroup
	{
		/// <summary>
		/// The values 0, 1 and 2 matter: the senders cast this enum straight to
		/// appPhotonManager.ReceiverGroup, and an enum cast maps by integer value, not by name, so
		/// both enums must keep the same order.
		/// </summary>
		OTHERS = 0,				// ¼Ú½Ÿ‰„°«°ÉÎ¶Ù
		ALL,					// ‰„°«°ÉÎ¶Ù+¯¶ÀÙ°¤
		MASTER,					// ¯¶ÀÙ°¤
	}

	
	/// <summary>
	/// Controller for the local player. It receives MASTER and ALL traffic in offline delivery, and
	/// every named sender checks it before building a request.
	/// </summary>
	private sysEventController m_EventController;
	/// <summary>
	/// Controllers for clone players, keyed by appTeamPlayer.GetId. The field stays null when
	/// Initialize finds no clone, and the same key is used to look up the clone's team when object
	/// indices are rewritten.
	/// </summary>
	private Dictionary<int,sysEventController> m_EventClones = null;

	//--------------------------------
	// ’N‚©ì‚Á‚Äƒf―c
	//--------------------------------
	private static appBattleEvent m_Instance = null;
	/// <summary>
	/// Set only in Awake, so it is null until a component has woken.
	/// </summary>
	public static appBattleEvent instance {
		get {
			return m_Instance;
		}
	}
	/// <summary>
	/// Lets callers test for the singleton without reading a null instance.
	/// </summary>
	public static bool HasInstance()
	{
		return m_Instance != null;
	}
	
	// đú½Ä°˜
	private void Awake()
	{
		// Each Awake overwrites the static, so with two components alive the one that woke last is
		// returned by instance.
		m_Instance = this;
	}


	//--------------------------------
	// Initialize
	//--------------------------------
	/// <summary>
	/// ‰Šú‰»
	/// </summary>
	public bool Initialize( appTeamPlayer[] players )
	{
		// Base initialization runs before the null check, so it happens even when this method
		// returns false.
		base.Initialize();

		// A null array aborts with false; null entries inside the array are only skipped.
		if( players == null ){
			appDebugMenu.LogError( "プレイヤー情報が存在しません" );
			return false;
		}

		for (int i = 0; i < players.Length; i++)
		{
			appTeamPlayer player = players[i];
			if (player == null) { continue; }
			
			// A local player creates the master controller. If more than one entry is local, each
			// one replaces the field, and the last in the array wins; players that are neither
			// local nor clone get no controller.
			if (player.isLocal)
			{
				// ¼Ú½Ÿ‚ÌMasterƒNƒ‰ƒCƒAƒ“ƒg‚ÌŠÇ—
				m_EventController = NewEventController("battle");
			}
			else if (player.isClone)
			{
				// ¼Ú½Ÿ‚ÌCloneƒNƒ‰ƒCƒAƒ“ƒg‚ÌŠÇ—
				if (m_EventClones == null) {
					// Created lazily on the first clone, so a battle with no clones leaves the
					// dictionary null and the clone loops elsewhere are skipped.
					m_EventClones = new Dictionary<int,sysEventController>();
				}
				// Dictionary.Add throws on a repeated key, so two clones with the same GetId end
				// the loop with an exception. The controller name appends the player's name, so a
				// clone named P2 gets battle_P2.
				m_EventClones.Add(player.GetId(), NewEventController("battle_"+player.GetName()));
			}
		}

		// Returns true even when no local or clone player was found, which leaves
		// m_EventController null and turns every named sender into a no-op.
		return true;
	}

	//--------------------------------
	// ƒCƒxƒ“ƒgƒRƒ“ƒgƒ[ƒ‰
	//--------------------------------
	/// <summary>
	/// ƒCƒxƒ“ƒgƒRƒ“ƒgƒ[ƒ‰[’†‰›ŠÇ—ƒeƒŒƒrƒbƒN—p‚Ì¸×°¼°¼®İ]‚ÌÃŞØ‚ÌÌŠŽ‚ğì¬
	/// UŒ‚—pAŽó‚¯Žæ‚è—pAƒƒbƒZ[ƒW—p‚ÉƒCƒxƒ“ƒgƒRƒ“ƒgƒ[ƒ‰[‚ğì¬‚·‚é‚Ì‚Å‚·‚ªC
	/// ˆá‚¤ƒRƒ“ƒgƒ[ƒ‰[‚ªŒ‹‰Ê“I‚ÉAì¬‚³‚ê‚é‚©‚Ì”»’f‚ÈŠÈ“®‚ª‚¢‚È‚¢‚Ì‚ÅŒ©‚¢‚Ü‚µ‚ê
	/// </summary>
	/// <param name="name">ÌŠŽ</param>
	private sysEventController NewEventController( string name )
	{
		// Every controller, master or clone, gets the same handler table, so a message is
		// processed the same way whichever controller delivers it.
		sysEventController evc = new sysEventController( "game", name );
		// Sized with MAX, which is 132, so every EventCode value up to BOSS_CONDITION fits.
		evc.Initialize( (int)EventCode.MAX );
		evc.SetProcess((int)EventCode.NONE, EventCode.OBJECT_MOVE, OnEvent_ObjectMove );
		evc.SetProcess((int)EventCode.NONE, EventCode.OBJECT_DAMAGE, OnEvent_ObjectDamage );
		evc.SetProcess((int)EventCode.NONE, EventCode.OBJECT_DEAD, OnEvent_ObjectDead );
		evc.SetProcess((int)EventCode.NONE, EventCode.OBJECT_REVIVE, OnEvent_ObjectRevive );
		evc.SetProcess((int)EventCode.NONE, EventCode.OBJECT_ACTION, OnEvent_ObjectAction );
		evc.SetProcess((int)EventCode.NONE, EventCode.OBJECT_ACTION_POSDIRC, OnEvent_ObjectActionPosDirc );
		evc.SetProcess((int)EventCode.NONE, EventCode.OBJECT_ACTION_EVENT, OnEvent_ObjectActionEvent );
		evc.SetProcess((int)EventCode.NONE, EventCode.OBJECT_CONDITION, OnEvent_ObjectCondition );
		evc.SetProcess((int)EventCode.NONE, EventCode.OBJECT_MULTILIFE, OnEvent_ObjectMultiLife );
		// The assist codes get an entry with no handler attached.
		evc.SetProcess((int)EventCode.NONE, EventCode.ASSIST_HELP, null );
		evc.SetProcess((int)EventCode.NONE, EventCode.ASSIST_STANDBY, null );
		evc.SetProcess((int)EventCode.NONE, EventCode.ASSIST_DISPATCH, null );
		evc.SetProcess((int)EventCode.NONE, EventCode.ASSIST_RETURN, null );
		// The three energy-bomb codes share one handler.
		evc.SetProcess((int)EventCode.NONE, EventCode.ENERGYBOMB_ADD, OnEvent_EnergyBomb );
		evc.SetProcess((int)EventCode.NONE, EventCode.ENERGYBOMB_FIRE, OnEvent_EnergyBomb );
		evc.SetProcess((int)EventCode.NONE, EventCode.ENERGYBOMB_SHAKED, OnEvent_EnergyBomb );
		evc.SetProcess((int)EventCode.NONE, EventCode.CHECKPOINT, OnEvent_CheckPoint );
		evc.SetProcess((int)EventCode.NONE, EventCode.PLAYER_DEAD, OnEvent_PlayerDead );
		evc.SetProcess((int)EventCode.NONE, EventCode.PLAYER_REVIVE, OnEvent_PlayerRevive );
		evc.SetProcess((int)EventCode.NONE, EventCode.PLAYER_TIMER, OnEvent_PlayerTimer );
		evc.SetProcess((int)EventCode.NONE, EventCode.CONTINUE, OnEvent_Continue );
		evc.SetProcess((int)EventCode.NONE, EventCode.RESULT, OnEvent_Result );
		evc.SetProcess((int)EventCode.NONE, EventCode.BOSS_ACTION, OnEvent_BossAction );
		// BOSS_DIZZY reuses the boss-action handler, since BossDizzy sends the same request type
		// as BossAction.
		evc.SetProcess((int)EventCode.NONE, EventCode.BOSS_DIZZY, OnEvent_BossAction );
		evc.SetProcess((int)EventCode.NONE, EventCode.GAMEEVENT, OnEvent_GameEvent );
		evc.SetProcess((int)EventCode.NONE, EventCode.MASTER_SCORE, OnEvent_MasterScore );
		evc.SetProcess((int)EventCode.NONE, EventCode.BOSS_CONDITION, OnEvent_BossCondition );
		return evc;
	}

	/// <summary>
	/// ‰ð•ú
	/// </summary>
	public override void Release()
	{
		// The master controller is released and nulled, which also stops every named sender from
		// building requests afterwards.
		if( m_EventController != null ){
			m_EventController.Release();
			m_EventController = null;
		}

		// Clone controllers are released and the dictionary emptied but kept, so a later Update or
		// OTHERS fan-out loops over nothing.
		if (m_EventClones != null)
		{
			foreach (var pair in m_EventClones)
			{
				pair.Value.Release();
			}
			m_EventClones.Clear();
		}

		// Base release runs last, after the controllers this component created are gone.
		base.Release();
	}


	//--------------------------------
	// Process
	//--------------------------------
	/// <summary>
	/// XV
	/// </summary>
	public void Update()
	{
		// No controller is ticked while isInitialized is false.
		if( !isInitialized ){
			return;
		}
		// The master controller ticks first, then each clone in dictionary order.
		if( m_EventController != null ){
			m_EventController.Update();
		}

		if (m_EventClones != null)
		{
			foreach (var pair in m_EventClones)
			{
				pair.Value.Update();
			}
		}
	}


	/// <summary>
	/// ƒƒbƒZ[ƒW‚Ì‘—MZme—p
	/// </summary>
	public void SendEvent( appBattleEventData.Request req )
	{
		// Only the local controller receives this; clones are never reached through this overload.
		if( m_EventController != null ){
			m_EventController.Send( req.code, req );
		}
	}

	/// <summary>
	/// Offline fan-out for typed requests: MASTER goes to the local controller, OTHERS to each
	/// clone with a copy from req.Clone for that clone's id, and ALL to both. Unlike the named
	/// senders, the OTHERS branch works even when m_EventController is null.
	/// </summary>
	public void SendEvent(ReceiverGroup group, appBattleEventData.Request req)
	{
		if( group == ReceiverGroup.MASTER ){
			// ¯¶ÀÙ°¤µ¾°ÌŞ¨×
			if( m_EventController != null ){
				m_EventController.Send( req.code, req );
			}
		}else if( group == ReceiverGroup.OTHERS ){
			// ‰„°«°ÉÎ¶Ù¸×²Ô°
			if (m_EventClones != null)
			{
				foreach (var pair in m_EventClones)
				{
					// Each clone gets a request built for its own key; a null result means that
					// clone is skipped while the loop continues with the rest.
					appBattleEventData.Request req2 = req.Clone(pair.Key);
					if (req2 != null) {
						pair.Value.Send(req2.code, req2);
					}
				}
			}
		}else if( group == ReceiverGroup.ALL ){
			// ‘Sˆõ
			if( m_EventController != null ){
				// The local controller gets req itself, while each clone gets the result of Clone
				// for its key.
				m_EventController.Send( req.code, req );
			}
			
			if (m_EventClones != null)
			{
				foreach (var pair in m_EventClones)
				{
					appBattleEventData.Request req2 = req.Clone(pair.Key);
					if (req2 != null) {
						pair.Value.Send(req2.code, req2);
					}
				}
			}
		}
	}

	/// <summary>
	/// Sends a raw Photon hashtable to the local controller only, with the caller's code.
	/// </summary>
	public void SendEvent(int code, ExitGames.Client.Photon.Hashtable evData)
	{
		if( m_EventController != null ){
			m_EventController.Send( code, evData );
		}
	}

	/// <summary>
	/// Hashtable fan-out. Keys 0 to idNum-1 must hold object indices as boxed ints; before sending
	/// to a clone, each valid index is rebuilt in that clone's object layer.
	/// </summary>
	public void SendEvent(ReceiverGroup group, int code, ExitGames.Client.Photon.Hashtable evDataOrg, int idNum)
	{
		if( group == ReceiverGroup.MASTER ){
			// ¯¶ÀÙ°¤µ¾°ÌŞ¨×
			if( m_EventController != null ){
				m_EventController.Send( code, evDataOrg );
			}
		}else if( group == ReceiverGroup.OTHERS ){
			// ‰„°«°ÉÎ¶Ù¸×²Ô°
			if (m_EventClones != null)
			{
				foreach (var pair in m_EventClones)
				{
					// ë¾¯Ä­°‚µ‚Ä‚¨‚­
					ExitGames.Client.Photon.Hashtable evData = null;
					// The per-clone copy is rebuilt key by key so the rewrite does not alter the
					// caller's table or another clone's copy.
					if (evDataOrg != null) {
						evData = new ExitGames.Client.Photon.Hashtable();
						// Copying reads only the byte keys 0 to Count-1, so the table is expected
						// to use exactly those keys.
						for (int i = 0; i < evDataOrg.Count; i++) {
							evData[(byte)i] = evDataOrg[(byte)i];
						}
						for (int i = 0; i < idNum; i++) {
							// Each slot below idNum is cast to int; INDEX_INVALID entries are left
							// as they are.
							int oldIndex = (int)evData[(byte)i];
							if( oldIndex != appObject.INDEX_INVALID ){
								appObjectLayer				layer;
								appObject.Side				side;
								appObject.Type				type;
								int	local;
								// The index is split into parts; side, type and local are kept,
								// while layer is replaced by the clone's own below.
								appObjectUtil.GetIndex( oldIndex, out layer, out side, out type, out local );
								
								int		id = pair.Key;
								// The clone's player is looked up by its dictionary key for every
								// index rewritten.
								appTeamPlayer stPlayer = appTeamManager.instance.GetPlayer(id);
								
								// For example, with idNum 2 and keys 0 and 1 holding two object
								// indices, both are rebuilt with the clone team's layer index, and
								// key 2 onward is copied unchanged.
								evData[(byte)i] = appObjectUtil.ConvIndex( stPlayer.GetTeam().GetObjectLayer().index, side, type, local );
							}
						}
					}else{
						// A null table is passed on to every clone as null.
						evData = evDataOrg;
					}

					pair.Value.Send(code, evData);
				}
			}
		}else if( group == ReceiverGroup.ALL ){
			// ‘Sˆõ
			if( m_EventController != null ){
				// The local controller gets the original table, and each clone gets a rewritten
				// copy. This branch reads evDataOrg.Count without a null check, so evDataOrg must
				// be non-null when clones exist.
				m_EventController.Send( code, evDataOrg );
			}
			
			if (m_EventClones != null)
			{
				foreach (var pair in m_EventClones)
				{
					// ë¾¯Ä­°‚µ‚Ä‚¨‚­
					ExitGames.Client.Photon.Hashtable evData = new ExitGames.Client.Photon.Hashtable();
					for( int i = 0; i < evDataOrg.Count; i ++ ){
						evData[(byte)i] = evDataOrg[(byte)i];
					}
					for( int i = 0; i < idNum; i ++ ){
						int oldIndex = (int)evData[(byte)i];
						if( oldIndex != appObject.INDEX_INVALID ){
							appObjectLayer				layer;
							appObject.Side				side;
							appObject.Type				type;
							int	local;
							appObjectUtil.GetIndex( oldIndex, out layer, out side, out type, out local );
							
							int		id = pair.Key;
							appTeamPlayer stPlayer = appTeamManager.instance.GetPlayer(id);

							evData[(byte)i] = appObjectUtil.ConvIndex( stPlayer.GetTeam().GetObjectLayer().index, side, type, local );
						}
					}
					pair.Value.Send(code, evData);
				}
			}
		}
	}

	public void SendEvent(ReceiverGroup group, int code, ExitGames.Client.Photon.Hashtable evDataOrg)
	{
		// The default form treats only key 0 as an object index.
		SendEvent(group, code, evDataOrg, 1);
	}

	//=============================================================================
	// ˆÚ“®
	//=============================================================================
	public void ObjectMove(ReceiverGroup group, appObjectElement obj, Vector2 pos)
	{
		// Nothing is sent, not even to the network, while the local controller is missing.
		if( m_EventController != null )
		{
			appBattleEventData_ObjectMove	req = new appBattleEventData_ObjectMove();
			req.index = obj.GetIndex();
			req.pos = pos;
			
			// When connected, OTHERS goes through Send_Pack, and MASTER or ALL through SendEvent
			// with the enum cast by value. When not connected, SendEvent(group, req) delivers the
			// request to the local controllers.
			if (appPhotonManager.IsConnected())
			{
				if (group == ReceiverGroup.OTHERS)
				{
                    // Movement passes false as the last argument, where every other sender in this
                    // class passes true.
                    appPhotonManager.instance.Send_Pack(req, false);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, false);
				}
			}
			else
			{
				SendEvent(group, req);
			}
		}
	}
	
	/// <summary>
	/// M߼Þ®İó‚¯Žæ‚è‚Ì’†ŠÔˆ—
	/// </summary>
	private bool OnEvent_ObjectMove(sysEventController.Message msg)
	{
		// Each handler casts msg.work to its request type. A payload of another type is logged,
		// and the handler still returns true.
		appBattleEventData_ObjectMove req = msg.work as appBattleEventData_ObjectMove;
		
		if( req == null ){
			Debug.LogError( "receive move -> failed data" );
			return true;
		}

		// The request applies itself; the handler only checks its type.
		req.OnEvent();
		return true;
	}

	//=============================================================================
	// ÀØÒ°¼(¸×°¼°EÀØÒ°¼’™”»‚Ì‚é‚½‚ßESE“™)
	//=============================================================================
	public void ObjectDamage(ReceiverGroup group, appObjectElement obj, appObjectElement sender, float value)
	{
		if( m_EventController != null ){
			appBattleEventData_ObjectDamage	req = new appBattleEventData_ObjectDamage();
			// A missing sender is encoded as -1 here, while the condition senders use
			// appObject.INDEX_INVALID.
			req.senderIndex = (sender != null ? sender.GetIndex() : -1);
			req.index = obj.GetIndex();
			req.value = value;

			if( appPhotonManager.IsConnected() ){
				if (group == ReceiverGroup.OTHERS)
				{
                    appPhotonManager.instance.Send_Pack(req, true);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}

	}
	
	/// <summary>
	/// M߼Þ®İó‚¯Žæ‚è‚Ì’†ŠÔˆ—
	/// </summary>
	private bool OnEvent_ObjectDamage(sysEventController.Message msg)
	{
		appBattleEventData_ObjectDamage req = msg.work as appBattleEventData_ObjectDamage;
		
		if( req == null ){
			Debug.LogError( "receive damage -> failed data" );
			return true;
		}
		
		req.OnEvent();
		return true;
	}

	//=============================================================================
	// €–S
	//=============================================================================
	/// <summary>
	/// €–S
	/// </summary>
	public void ObjectDead(ReceiverGroup group, appObjectElement obj, appObject sender, appObject.DamageType attackType)
	{
		if( m_EventController != null ){
			appBattleEventData_ObjectDead	req = new appBattleEventData_ObjectDead();
			// Only the element's index goes into the request; sender and attackType are not copied
			// into it.
			req.index = obj.GetIndex();

			if( appPhotonManager.IsConnected() ){
				// ¢•œŠˆ‚Ì‚½‚ß‘¬‚³—D æ
				if (group == ReceiverGroup.OTHERS)
				{
                    appPhotonManager.instance.Send_Pack(req, true);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}
	}
	
	/// <summary>
	/// M߼Þ®İó‚¯Žæ‚è‚Ì’†ŠÔˆ—
	/// </summary>
	private bool OnEvent_ObjectDead(sysEventController.Message msg)
	{
		// Same cast-and-apply pattern as the other handlers, for death requests.
		appBattleEventData_ObjectDead req = msg.work as appBattleEventData_ObjectDead;
		
		if( req == null ){
			Debug.LogError( "receive dead -> failed data" );
			return true;
		}
		
		req.OnEvent();
		return true;
	}
	
	//=============================================================================
	// •œŠˆ
	//=============================================================================
	public void ObjectRevive(ReceiverGroup group, appObjectElement obj)
	{
		if( m_EventController != null ){
			appBattleEventData_ObjectRevive	req = new appBattleEventData_ObjectRevive();
			// A revive request carries only the element's index.
			req.index = obj.GetIndex();
			
			if( appPhotonManager.IsConnected() ){
				// ¢•œŠˆ‚Ì‚½‚ß‘¬‚³—D æ
				if (group == ReceiverGroup.OTHERS)
				{
                    appPhotonManager.instance.Send_Pack(req, true);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}
	}
	
	/// <summary>
	/// M߼Þ®İó‚¯Žæ‚è‚Ì’†ŠÔˆ—
	/// </summary>
	private bool OnEvent_ObjectRevive(sysEventController.Message msg)
	{
		appBattleEventData_ObjectRevive req = msg.work as appBattleEventData_ObjectRevive;
		
		if( req == null ){
			Debug.LogError( "receive revive -> failed data" );
			return true;
		}
		
		req.OnEvent();
		return true;
	}
	
	//=============================================================================
	// s“®æØ‚è‘Ö‚¦
	//=============================================================================
	public void ObjectAction(ReceiverGroup group, appObjectElement obj, int actionType)
	{
		if( m_EventController != null ){
			appBattleEventData_ObjectAction	req = new appBattleEventData_ObjectAction();
			req.index = obj.GetIndex();
			// The int action code travels as given.
			req.actionType = actionType;

			if( appPhotonManager.IsConnected() ){
				// ¢s“®‚Ì‚½‚ß‘¬‚³—D æ
				if (group == ReceiverGroup.OTHERS)
				{
                    appPhotonManager.instance.Send_Pack(req, true);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}
	}
	
	/// <summary>
	/// M߼Þ®İó‚¯Žæ‚è‚Ì’†ŠÔˆ—
	/// </summary>
	private bool OnEvent_ObjectAction(sysEventController.Message msg)
	{
		appBattleEventData_ObjectAction req = msg.work as appBattleEventData_ObjectAction;
		
		if( req == null ){
			Debug.LogError( "receive action -> failed data" );
			return true;
		}
		
		req.OnEvent();
		return true;
	}

	//=============================================================================
	// s“®æØ‚è‘Ö‚¦( À•WEŒüÆ‚Â‚«ƒŒƒXƒ|ƒ“ƒX•t )
	//=============================================================================
	public void ObjectActionPosDirc(ReceiverGroup group, appObjectElement obj, int actionType, Vector3 pos, bool dircRight)
	{
		if( m_EventController != null ){
			appBattleEventData_ObjectActionPosDirc	req = new appBattleEventData_ObjectActionPosDirc();
			// Carries the action code with a position and facing, so the receiver gets both in one
			// request.
			req.index = obj.GetIndex();
			req.actionType = actionType;
			req.pos = pos;
			req.isDircRight = dircRight;

			if( appPhotonManager.IsConnected() ){
				// ¢s“®‚Ì‚½‚ß‘¬‚³—D æ
				if (group == ReceiverGroup.OTHERS)
				{
                    appPhotonManager.instance.Send_Pack(req, true);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}
	}

	/// <summary>
	/// Same as the overload above, but it also puts the caller's int array into req.work.
	/// </summary>
	public void ObjectActionPosDirc(ReceiverGroup group, appObjectElement obj, int actionType, Vector3 pos, bool dircRight, int[] work)
	{
		if (m_EventController != null)
		{
			appBattleEventData_ObjectActionPosDirc req = new appBattleEventData_ObjectActionPosDirc();
			req.index = obj.GetIndex();
			req.actionType = actionType;
			req.pos = pos;
			req.isDircRight = dircRight;
			req.work = work;

			if (appPhotonManager.IsConnected())
			{
				// ¢s“®‚Ì‚½‚ß‘¬‚³—D æ
				if (group == ReceiverGroup.OTHERS)
				{
					appPhotonManager.instance.Send_Pack(req, true);
				}
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}
			else
			{
				SendEvent(group, req);
			}
		}
	}
	
	/// <summary>
	/// M߼Þ®İó‚¯Žæ‚è‚Ì’†ŠÔˆ—
	/// </summary>
	private bool OnEvent_ObjectActionPosDirc(sysEventController.Message msg)
	{
		appBattleEventData_ObjectActionPosDirc req = msg.work as appBattleEventData_ObjectActionPosDirc;
		
		if( req == null ){
			Debug.LogError( "receive action pos dirc -> failed data" );
			return true;
		}
		
		req.OnEvent();
		return true;
	}

	//=============================================================================
	// s“®æØ‚è‘Ö‚¦(ÊßÙÄÝÄ ˆø”)
	//=============================================================================
	public void ObjectActionEvent(ReceiverGroup group, appObjectElement obj, int actionType, int value)
	{
		if( m_EventController != null ){
			appBattleEventData_ObjectActionEvent	req = new appBattleEventData_ObjectActionEvent();
			req.index = obj.GetIndex();
			req.actionType = actionType;
			// The extra int goes in value next to the action code.
			req.value = value;

			if( appPhotonManager.IsConnected() ){
				// ¢s“®‚Ì‚½‚ß‘¬‚³—D æ
				if (group == ReceiverGroup.OTHERS)
				{
                    appPhotonManager.instance.Send_Pack(req, true);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}
	}
	
	/// <summary>
	/// M߼Þ®İó‚¯Žæ‚è‚Ì’†ŠÔˆ—
	/// </summary>
	private bool OnEvent_ObjectActionEvent(sysEventController.Message msg)
	{
		appBattleEventData_ObjectActionEvent req = msg.work as appBattleEventData_ObjectActionEvent;
		
		if( req == null ){
			Debug.LogError( "receive action event -> failed data" );
			return true;
		}
		
		req.OnEvent();
		return true;
	}

	//=============================================================================
	// ó‘Ô•Ï‰»
	//=============================================================================
	public void ObjectCondition(ReceiverGroup group, appObjectElement obj, appObjectElement sender, appCondition.ParamInfo info)
	{
		if( m_EventController != null ){
			appBattleEventData_ObjectCondition	req = new appBattleEventData_ObjectCondition();
			req.index	= obj.GetIndex();
			// A null sender becomes appObject.INDEX_INVALID.
			req.sender	= ( sender != null ) ? sender.GetIndex() : appObject.INDEX_INVALID;
			// Enum fields of info travel as ints: mode becomes mode and type becomes buf, while
			// time, interval and value are copied directly.
			req.mode	= (int)info.mode;
			req.buf		= (int)info.type;
			req.time	= info.time;
			req.interval= info.interval;
			req.value	= info.value;

			if( appPhotonManager.IsConnected() ){
				// ¢s“®‚Ì‚½‚ß‘¬‚³—D æ
				if (group == ReceiverGroup.OTHERS)
				{
					appPhotonManager.instance.Send_Pack(req, true);
				}
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}
	}
	
	/// <summary>
	/// ó‘Ô•Ï‰»
	/// </summary>
	private bool OnEvent_ObjectCondition(sysEventController.Message msg)
	{
		appBattleEventData_ObjectCondition req = msg.work as appBattleEventData_ObjectCondition;
		
		if( req == null ){
			Debug.LogError( "receive condition -> failed data" );
			return true;
		}
		
		req.OnEvent();
		return true;
	}

	//=============================================================================
	// ˆê––ENŒø‚«ƒ_ƒ[ƒW
	//=============================================================================
	public void ObjectMultiLife(ReceiverGroup group, int attacker, appObjectElement obj, float value)
	{
		if( m_EventController != null ){
			appBattleEventData_ObjectMultiLife	req = new appBattleEventData_ObjectMultiLife();
			// The attacker is a raw int given by the caller, not read from an element.
			req.attacker = attacker;
			req.index = obj.GetIndex();
			req.value = value;
			
			if( appPhotonManager.IsConnected() ){
				if (group == ReceiverGroup.OTHERS)
				{
                    appPhotonManager.instance.Send_Pack(req, true);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}
	}
	
	/// <summary>
	/// ˆê––ENŒø‚«ƒ_ƒ[ƒW
	/// </summary>
	private bool OnEvent_ObjectMultiLife(sysEventController.Message msg)
	{
		appBattleEventData_ObjectMultiLife req = msg.work as appBattleEventData_ObjectMultiLife;
		
		if( req == null ){
			Debug.LogError( "multi life -> failed data" );
			return true;
		}
		
		req.OnEvent();
		return true;
	}
	
	//=============================================================================
	// ‰¼À¯Å‘Ò‹@
	//=============================================================================
	/// <summary>
	/// ‚¨‚Š‚½‚Ü“”„‰Á
	/// </summary>
	public void EnergyBombAdd(ReceiverGroup group)
	{
		if( m_EventController != null ){
			appBattleEventData_EnergyBomb	req = new appBattleEventData_EnergyBomb();
			// Unlike most senders there is no offline branch, so when not connected the request is
			// built and nothing is delivered.
			req.evType = appBattleEventData_EnergyBomb.EventType.ADD;

			if( appPhotonManager.IsConnected() ){
				// ‰¼À¯Å’µ«°¿½Ù‚Ì‘Ò‹@`²½ÌßÜÀÆŽž‚Ì‚½‚ß‘¬‚³—D æ
				if (group == ReceiverGroup.OTHERS)
				{
                    appPhotonManager.instance.Send_Pack(req, true);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}
		}
	}

	/// <summary>
	/// ‚¨‚Š‚½‚Ü“”„”­ŽË
	/// </summary>
	public void EnergyBombFire(ReceiverGroup group, int teamIdx, Vector3 basePos, Vector3 distPos, int level)
	{
		if( m_EventController != null ){
			appBattleEventData_EnergyBomb	req = new appBattleEventData_EnergyBomb();
			req.evType = appBattleEventData_EnergyBomb.EventType.FIRE;
			// A fire request carries the team index, start and end positions and a level.
			req.teamIndex = teamIdx;
			req.posS = basePos;
			req.posE = distPos;
			req.level = level;
			
			if( appPhotonManager.IsConnected() ){
				// ‰¼À¯Å’µ«°¿½Ù‚Ì‘Ò‹@`²½ÌßÜÀÆŽž‚Ì‚½‚ß‘¬‚³—D æ
				if (group == ReceiverGroup.OTHERS)
				{
                    appPhotonManager.instance.Send_Pack(req, true);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}
		}
	}
	
	private bool OnEvent_EnergyBomb(sysEventController.Message msg)
	{
		// Shared by all three energy-bomb codes; the request's own evType selects the behaviour in
		// OnEvent.
		appBattleEventData_EnergyBomb req = msg.work as appBattleEventData_EnergyBomb;
		
		if( req == null ){
			Debug.LogError( "receive energybomb -> failed data" );
			return true;
		}
		
		req.OnEvent();
		return true;
	}

	//=============================================================================
	// ’†ŠÔXV
	//=============================================================================
	/// <summary>
	/// Waveƒtƒ‰ƒO—p
	/// </summary>
	public void CheckPointFlag(ReceiverGroup group, int waveIndex, int teamIndex, float timer)
	{
		if( m_EventController != null ){
			appBattleEventData_CheckPoint	req = new appBattleEventData_CheckPoint();
			// Here index is a wave index, not an object index as in the other checkpoint senders.
			req.index = waveIndex;
			req.teamIndex = teamIndex;
			// The check value marks the variant: 1 here, 2 in CheckPointBossAppear, 3 in
			// CheckPointBossEscape and 6 in CheckPointTresure.
			req.check = 1;
			req.time = timer;
			if( appPhotonManager.IsConnected() ){
				// ’†ŠÔ¨İÎÞ¯İ‚Ì‚½‚ß‘¬‚³—D æ
				if (group == ReceiverGroup.OTHERS)
				{
                    appPhotonManager.instance.Send_Pack(req, true);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}
	}
	
	/// <summary>
	/// ”–ì‘ÎZŠp[ƒCƒxƒ“ƒg]”sˆê––Á°
	/// </summary>
	public void CheckPointBossAppear(ReceiverGroup group, appObjectElement obj, float timer)
	{
		if( m_EventController != null ){
			appBattleEventData_CheckPoint	req = new appBattleEventData_CheckPoint();
			req.index = obj.GetIndex();
			// Index and team both come from the element, so the element must have a team.
			req.teamIndex = obj.GetTeam().GetIndex();
			req.check = 2;
			req.time = timer;
			if( appPhotonManager.IsConnected() ){
				// ’†ŠÔ¨İÎÞ¯İ‚Ì‚½‚ß‘¬‚³—D æ
				if (group == ReceiverGroup.OTHERS)
				{
                    appPhotonManager.instance.Send_Pack(req, true);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}
	}
	
	/// <summary>
	/// ”–ì‘ÎZŠp[ƒCƒxƒ“ƒg]”sˆê––Á°“¦‚°‚é
	/// </summary>
	public void CheckPointBossEscape(ReceiverGroup group, appObjectElement obj, float timer)
	{
		if( m_EventController != null ){
			appBattleEventData_CheckPoint	req = new appBattleEventData_CheckPoint();
			req.index = obj.GetIndex();
			req.teamIndex = obj.GetTeam().GetIndex();
			// Same request shape as the appear event, with check set to 3.
			req.check = 3;
			req.time = timer;
			if( appPhotonManager.IsConnected() ){
				// ’†ŠÔ¨İÎÞ¯İ‚Ì‚½‚ß‘¬‚³—D æ
				if (group == ReceiverGroup.OTHERS)
				{
                    appPhotonManager.instance.Send_Pack(req, true);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}
	}
	
	/// <summary>
	/// ”Cˆ…ŠJœæ‘”„¦×è¦ÄµLì¬ƒCƒxƒ“ƒg”­ŽË
	/// </summary>
	public void CheckPointTresure(ReceiverGroup group, appObjectElement obj, string itemId)
	{
		if( m_EventController != null ){
			appBattleEventData_CheckPoint	req = new appBattleEventData_CheckPoint();
			req.index		= obj.GetIndex();
			req.teamIndex	= obj.GetTeam().GetIndex();
			// No time is set in this variant; the item id is carried instead.
			req.check		= 6;
			req.item		= itemId;
			
			if( appPhotonManager.IsConnected() ){
				// ’†ŠÔ¨İÎÞ¯İ‚Ì‚½‚ß‘¬‚³—D æ
				if (group == ReceiverGroup.OTHERS)
				{
                    appPhotonManager.instance.Send_Pack(req, true);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}
	}

	/// <summary>
	/// Waveƒtƒ‰ƒO—p
	/// </summary>
	private bool OnEvent_CheckPoint(sysEventController.Message msg)
	{
		// One handler serves every checkpoint variant; the check field inside the request tells
		// them apart.
		appBattleEventData_CheckPoint req = msg.work as appBattleEventData_CheckPoint;
		
		if( req == null ){
			Debug.LogError( "receive checkpoint -> failed data" );
			return true;
		}
		
		req.OnEvent();
		return true;
	}
	
	//=============================================================================
	// •œŠˆ€–SC—ˆ¯¸HostC’ÊíŠJŽn
	//=============================================================================
	/// <summary>
	/// ”s–k”»’è
	/// ©ƒ€Ü°ÊßÙÄÝÄ”»’è‚Å‚·DŽ©(ÊÞ°À°ÊŞÚ°)‚Í€–S‚µ‚½‚ç‚¿‚á‚¢‚Ü‚·
	/// </summary>
	/// <param name="id">“¯¶¯ÄÞ <see cref="appTeamPlayer.GetId"/></param>
	public void PlayerDead(ReceiverGroup group, int id)
	{
		if( m_EventController != null ){
			appBattleEventData_PlayerDead	req = new appBattleEventData_PlayerDead();
			// The id is the player id from appTeamPlayer.GetId, per the parameter doc.
			req.id = id;
			if( appPhotonManager.IsConnected() ){
				if (group == ReceiverGroup.OTHERS)
				{
                    appPhotonManager.instance.Send_Pack(req, true);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}
	}
	
	private bool OnEvent_PlayerDead(sysEventController.Message msg)
	{
		// Same cast-and-apply pattern, for player-death requests.
		appBattleEventData_PlayerDead req = msg.work as appBattleEventData_PlayerDead;
		
		if( req == null ){
			Debug.LogError( "receive player dead -> failed data" );
			return true;
		}
		
		req.OnEvent();
		return true;
	}

	/// <summary>
	/// •œŠˆ‰Â”\ H‚ÌNC—ˆ¯¸i«Ş¼Ş½Áª°Àj
	/// ©ƒlƒbƒgÛ°ÙHost‚âSubHost‚©‚çÚ²Ô°Êß°ÀŸ°Ù‚Ü‚Å‘—‚êAŽÀsˆÓ­¯¼®³‚ğhost‚Ìclone‚é‚½‚ßA
	/// ‚Ü‚æCHost‚Ì”Û‚ğÈãA•œŠˆDead’Ê’m‚ª“ª‚Æ‚ÍŒÀ‚è‚Ü‚¹‚ñóŒ‹—“‚Ì–â‘è‚É‚È‚è‚©‚ËA
	/// ‚±‚±‚É¾°½Ý‚µ‚Ü‚µ‚½
	/// Å‰‚©‚ç“ª‚¾‚½‚çƒT[ƒo‚©‚çó•“n‚µ‚È‚¨‚­‚Ñ•ª‚¯‚Ü‚·‚ªAó°«Ş“ü‚éé‡‚ÆÓİÝà¼Ã‚Ì•]‰¿‚Ö‚Ì“n‚µ•û‚Å—“‚±‚ÁH
	/// </summary>
	public void PlayerRevive(ReceiverGroup group)
	{
		if( m_EventController != null ){
			// A revive request carries no fields.
			appBattleEventData_PlayerRevive	req = new appBattleEventData_PlayerRevive();
			if( appPhotonManager.IsConnected() ){
				if (group == ReceiverGroup.OTHERS)
				{
                    appPhotonManager.instance.Send_Pack(req, true);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}
	}
	
	/// <summary>
	/// ‚»‚Ì¬‚¶Šê“Á’èÌ×²İÄßÙÌß½ˆê°É°Ä‹@—p
	/// </summary>
	public void PlayerRevive(ExitGames.Client.Photon.LoadBalancing.Player networkPlayer) {
		if (m_EventController != null) {
			appBattleEventData_PlayerRevive req = new appBattleEventData_PlayerRevive();
			if (appPhotonManager.IsConnected()) {
				// Targets one Photon player by its ID. This overload has no group and no offline
				// branch, so it does nothing when not connected.
				appPhotonManager.instance.SendEvent(networkPlayer.ID, req, true);
			}
		}
	}

	private bool OnEvent_PlayerRevive(sysEventController.Message msg)
	{
		appBattleEventData_PlayerRevive req = msg.work as appBattleEventData_PlayerRevive;
		
		if( req == null ){
			Debug.LogError( "receive player revive -> failed data" );
			return true;
		}
		
		req.OnEvent();
		return true;
	}
	
	/// <summary>
	/// ‹­§I‚Ìı¹İ°ÄßİÃŞ°İ‚ÌŒø‰ÊâØ°Ğ
	/// </summary>
	private bool OnEvent_PlayerTimer(sysEventController.Message msg)
	{
		// No method in this class sends PLAYER_TIMER; this handler only processes requests that
		// arrive through a controller.
		appBattleEventData_PlayerTimer req = msg.work as appBattleEventData_PlayerTimer;
		
		if( req == null ){
			Debug.LogError( "receive player timer -> failed data" );
			return true;
		}
		
		req.OnEvent();
		return true;
	}
	
	/// <summary>
	/// ı¹İ°ÄßİÃŞ°İ‚Ì•»²İÌßl“š‚„ó×´ÂŞÄÝ—p
	/// </summary>
	private bool OnEvent_GameOver(sysEventController.Message msg)
	{
		
		return true;
	}

	//=============================================================================
	// URLŒÄ‚Ño‚µEÄÝİÂ°ÙÌß½ˆê°É°Ä‹@—p
	//=============================================================================
	public void Continue(ReceiverGroup group)
	{
		if( m_EventController != null ){
			// A continue request carries no fields of its own.
			appBattleEventData_Continue	req = new appBattleEventData_Continue();
			if( appPhotonManager.IsConnected() ){
				if (group == ReceiverGroup.OTHERS)
				{
                    appPhotonManager.instance.Send_Pack(req, true);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}
	}
	
	/// <summary>
	/// URLŒÄ‚Ño‚µ“y‚ÑÄÝİÂ°Ù
	/// </summary>
	private bool OnEvent_Continue(sysEventController.Message msg)
	{
		appBattleEventData_Continue req = msg.work as appBattleEventData_Continue;
		
		if( req == null ){
			Debug.LogError( "receive continue -> failed data" );
			return true;
		}
		
		req.OnEvent();
		return true;
	}
	
	//=============================================================================
	// ĞŲ¯ÑÇ‚Ì‰æ–Ê”½‰f—p,•K—v‚Èî•ñ‚ÌŠÇ—Žè‘±‚«
	//=============================================================================
	public void GameEvent(ReceiverGroup group, appBattleEventData_GameEvent.EventType eventType, int i1, int i2, float f1)
	{
		if( m_EventController != null ){
			appBattleEventData_GameEvent req = new appBattleEventData_GameEvent();
			// A generic screen-sync event whose meaning depends on evType: two ints and a float
			// are carried as i1, i2 and f1.
			req.evType	= eventType;
			req.i1		= i1;
			req.i2		= i2;
			req.f1		= f1;

			if (appPhotonManager.IsConnected()) {
				if (group == ReceiverGroup.OTHERS)
				{
					appPhotonManager.instance.Send_Pack(req, true);
				}else{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}
	}
	
	public void GameEventSetTime(int teamNo, float time){
		// The team number goes in i1, and i2 is sent as -1 for SET_TIME.
		GameEvent(ReceiverGroup.OTHERS, appBattleEventData_GameEvent.EventType.SET_TIME, teamNo, -1, time);
	}
	public void GameEventWaveStart(int teamNo, int areaNo){
		// The area number goes in i2, and f1 is 0 because no time is passed.
		GameEvent(ReceiverGroup.OTHERS, appBattleEventData_GameEvent.EventType.WAVE_START, teamNo, areaNo, 0);
	}
	public void GameEventWaveClear(int teamNo, int areaNo, float time){
		// Carries team, area and the clear time in i1, i2 and f1.
		GameEvent(ReceiverGroup.OTHERS, appBattleEventData_GameEvent.EventType.WAVE_CLEAR, teamNo, areaNo, time);
	}
	
	private bool OnEvent_GameEvent(sysEventController.Message msg)
	{
		// Same cast-and-apply pattern, for game-event requests.
		appBattleEventData_GameEvent req = msg.work as appBattleEventData_GameEvent;
		
		if( req == null ){
			Debug.LogError( "receive result -> failed data" );
			return true;
		}
		
		req.OnEvent();
		return true;
	}
	
	//=============================================================================
	// ƒ}ƒXƒ^[ƒNƒ‰ƒCƒAƒ“ƒg‚ğ‚ÌƒXƒRƒA‚ğ‘Š’è
	// Å‘åƒN[ƒ‹ƒ^ƒCƒ€
	//=============================================================================
	public void MasterScore_HostOnly(int areaIndex)
	{
		// Returns at once on a non-host client, so only the host computes and fixes scores.
		if( !appCommon.instance.battleInfo.isHostPlayer){ return; }	// Host
		List<float> scores = new List<float>();
		List<appTeamPlayer> teamPlayers = appTeamManager.instance.GetPlayerList();
		int num = teamPlayers.Count;
		// The scores list stays aligned with teamPlayers because one entry is added per index,
		// null players included, so scores[i] is always the value just added.
		for( int i = 0; i < num; i ++ ){
			if ( teamPlayers[i] != null ) {
				scores.Add(teamPlayers[i].GetScore(areaIndex));
				// The host fixes each non-null player's score for the area before broadcasting.
				teamPlayers[i].SetFixedScore(areaIndex, scores[i]);
			}else{
				// A null slot contributes 0 so later positions keep their player order.
				scores.Add(0);
			}
		}
		
		// Broadcast to OTHERS only; the host has already fixed its own copy above.
		MasterScore_HostOnly(ReceiverGroup.OTHERS, areaIndex, scores);
	}
	
	public void MasterScore_HostOnly(ReceiverGroup group, int areaIndex, List<float> scoreList)
	{
		// The host check repeats here, so calling this overload directly on a client also does
		// nothing.
		if( !appCommon.instance.battleInfo.isHostPlayer){ return; }	// Host
		if( m_EventController != null ){
			appBattleEventData_MasterScore req = new appBattleEventData_MasterScore();
			req.areaIndex = areaIndex;
			// The request's fixed array decides how many scores travel. For example, with 4 slots
			// and a list of 2 scores, slots 2 and 3 are 0; with a list of 6, only the first 4 are
			// sent.
			int length = req.scores.Length;
			int num = scoreList.Count;
			for( int i = 0; i < length; i ++ ){
				req.scores[i] = 0;
				if( i < num ){
					req.scores[i] = scoreList[i];
				}
			}
			if (appPhotonManager.IsConnected())
			{
				if (group == ReceiverGroup.OTHERS)
				{
                    appPhotonManager.instance.Send_Pack(req, true);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}
	}
	
	private bool OnEvent_MasterScore(sysEventController.Message msg)
	{
		// Same cast-and-apply pattern, for score requests.
		appBattleEventData_MasterScore req = msg.work as appBattleEventData_MasterScore;
		
		if( req == null ){
			Debug.LogError( "receive result -> failed data" );
			return true;
		}
		
		req.OnEvent();
		return true;
	}
	
	
	//=============================================================================
	// ƒŠƒUƒ‹ƒg
	// ŒvŽZm’èŒã‚ÌŒ‹‰Êî•ñŒÄ‚Ño‚µ(ÊÞ°À°ÊŞÚ°‚É“`‚¦‚é)
	// ‚¨‚»‚ç‚­sendSpEvent‚Ì•û‚ªx‚¢
	//=============================================================================
	public void Result(ReceiverGroup group)
	{
		if( m_EventController != null ){
			appBattleEventData_Result	req		= new appBattleEventData_Result();
			// Player results and the last attacker are read from battleInfo at send time, so the
			// request holds whatever those values are when Result is called.
			req.playerResults	= appCommon.instance.battleInfo.playerResults;
			req.lastAttacker	= appCommon.instance.battleInfo.GetLastAttacker();
			if( appPhotonManager.IsConnected() ){
				if (group == ReceiverGroup.OTHERS)
				{
                    appPhotonManager.instance.Send_Pack(req, true);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}
	}
	

	private bool OnEvent_Result(sysEventController.Message msg)
	{
		// Same cast-and-apply pattern, for result requests.
		appBattleEventData_Result req = msg.work as appBattleEventData_Result;
		
		if( req == null ){
			Debug.LogError( "receive result -> failed data" );
			return true;
		}
		
		req.OnEvent();
		return true;
	}

	//=============================================================================
	// ”sˆê––Á°À¯Ä¯¸AngerŽÀsØ‚è‘Ö‚¦`’e‚ÌãŒÀ‚Æ‚©
	//=============================================================================
	public void BossAction(ReceiverGroup group, appObjectElement obj, int actionType)
	{
		if( m_EventController != null ){
			appBattleEventData_BossAction	req = new appBattleEventData_BossAction();
			req.index = obj.GetIndex();
			// The action code is stored in value under the ATTACK event type.
			req.evType = appBattleEventData_BossAction.EventType.ATTACK;
			req.value = actionType;

			if( appPhotonManager.IsConnected() ){
				// ¢s“®‚Ì‚½‚ß‘¬‚³—D æ
				if (group == ReceiverGroup.OTHERS)
				{
                    appPhotonManager.instance.Send_Pack(req, true);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}
	}

	//=============================================================================
	// ”sˆê––Á°ÌßÎİÓİ¸Anger²½ÌßÜÀÆ`’e‚ÌãŒÀ
	//=============================================================================
	public void BossAnger(ReceiverGroup group, appObjectElement obj)
	{
		if( m_EventController != null ){
			appBattleEventData_BossAction	req = new appBattleEventData_BossAction();
			req.index = obj.GetIndex();
			// ANGER carries no value.
			req.evType = appBattleEventData_BossAction.EventType.ANGER;

			if( appPhotonManager.IsConnected() ){
				// ¢s“®‚Ì‚½‚ß‘¬‚³—D æ
				if (group == ReceiverGroup.OTHERS)
				{
                    appPhotonManager.instance.Send_Pack(req, true);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}
	}
	
	//=============================================================================
	// ”sˆê––Á°Angerî•ñ“¯Šú‚¦`’e‚ÌãŒÀ
	//=============================================================================
	public void BossSyncAngerValue(int index, float value)
	{
		// Sends the anger value for a raw object index. It only sends when connected and always
		// uses Send_Pack, so nothing happens offline.
		if( m_EventController != null ){
			appBattleEventData_BossAction	req = new appBattleEventData_BossAction();
			req.index = index;
			req.evType = appBattleEventData_BossAction.EventType.SYNC_ANGERVALUE;
			req.value = value;
			
			if( appPhotonManager.IsConnected() ){
				appPhotonManager.instance.Send_Pack(req, true);
			}
		}
	}

	//=============================================================================
	// ”sˆê––Á°²İÍŞ½Ì×²İÄßÙAÀº½Ìßİ¸`’e‚ÌãŒÀ
	//=============================================================================
    private void BossEvent(ReceiverGroup group, appObjectElement obj, appBattleEventData_BossAction.EventType et, float val)
    {
		// Shared builder for boss events that carry a float; BossDizzy is the caller shown here.
		if( m_EventController != null ){
			appBattleEventData_BossAction	req = new appBattleEventData_BossAction();
			req.index = obj.GetIndex();
			req.evType = et;
			req.value = val;

			if( appPhotonManager.IsConnected() ){
				// ¢ó‘Ô‚Ì‚½‚ß‘¬‚³—D æ
				if (group == ReceiverGroup.OTHERS)
				{
					appPhotonManager.instance.Send_Pack(req, true);
				}
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}
	}
	public void BossDizzy(ReceiverGroup group, appObjectElement obj)
	{
		// The value stays 0 unless the owner is a golem boss, as explained at GOLEM_DIZZY_VALUE.
		float value = 0.0f;
		appCharaBossGolem boss = obj.GetOwner() as appCharaBossGolem;
		if(boss != null)
		{
			value = GOLEM_DIZZY_VALUE;
		}
		// BossEvent applies the m_EventController check, so BossDizzy does not need its own.
		BossEvent(group, obj, appBattleEventData_BossAction.EventType.DIZZY, value);
	}
	public void BossBerserkStart(ReceiverGroup group, appObjectElement obj)
	{
		if( m_EventController != null ){
			appBattleEventData_BossAction	req = new appBattleEventData_BossAction();
			req.index = obj.GetIndex();
			// BERSERK_START carries no value.
			req.evType = appBattleEventData_BossAction.EventType.BERSERK_START;
			
			if( appPhotonManager.IsConnected() ){
				// ¢ó‘Ô‚Ì‚½‚ß‘¬‚³—D æ
				if (group == ReceiverGroup.OTHERS)
				{
                    appPhotonManager.instance.Send_Pack(req, true);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}
	}
	
	//=============================================================================
	// ”sˆê––Á°À¯Ä¯¸À¼Ş
	// Anger‚âBlink‚È‚Ç‚Ì“‚ÌƒGƒtƒFƒNƒg‚©‚çŒøŽè‚É‚È‚ç‚È‚¢€îg‚¦‚È‚¢
	//=============================================================================
	public void BossStart(appObjectElement obj)
	{
		if( m_EventController != null ){
			appBattleEventData_BossAction	req = new appBattleEventData_BossAction();
			req.index = obj.GetIndex();
			req.evType = appBattleEventData_BossAction.EventType.START;
			// BossStart has no group, only sends when connected, and always uses Send_Pack.
			req.value = 0;

			if( appPhotonManager.IsConnected() ){
				appPhotonManager.instance.Send_Pack(req, true);
			}
		}
	}
	
	/// <summary>
	/// ”sˆê––Á°Ší¼Ş
	/// </summary>
	private bool OnEvent_BossAction(sysEventController.Message msg)
	{
		// Shared by every boss-action event type; the request's evType decides what OnEvent does.
		appBattleEventData_BossAction req = msg.work as appBattleEventData_BossAction;
		
		if( req == null ){
			Debug.LogError( "receive action -> failed data" );
			return true;
		}
		
		req.OnEvent();
		return true;
	}

	
	//=============================================================================
	// ”sˆê––Á°Anger²½ÌßÜÀÆ`’e‚ÌãŒÀ
	//=============================================================================
	public void BossCondition(ReceiverGroup group, appObjectElement obj, appObjectElement sender, appCondition.ParamInfo info)
	{
		if( m_EventController != null ){
			appBattleEventData_BossCondition	req = new appBattleEventData_BossCondition();
			// Same field mapping as ObjectCondition, but in a BossCondition request that goes to
			// its own handler.
			req.index	= obj.GetIndex();
			req.sender	= ( sender != null ) ? sender.GetIndex() : appObject.INDEX_INVALID;
			req.mode	= (int)info.mode;
			req.buf		= (int)info.type;
			req.time	= info.time;
			req.interval= info.interval;
			req.value	= info.value;
			
			if( appPhotonManager.IsConnected() ){
				// ¢s“®‚Ì‚½‚ß‘¬‚³—D æ
				if (group == ReceiverGroup.OTHERS)
				{
                    appPhotonManager.instance.Send_Pack(req, true);
                }
				else
				{
					appPhotonManager.instance.SendEvent((appPhotonManager.ReceiverGroup)group, req, true);
				}
			}else{
				SendEvent(group, req);
			}
		}
	}
	
	/// <summary>
	/// Anger²½ÌßÜÀÆ
	/// </summary>
	private bool OnEvent_BossCondition(sysEventController.Message msg)
	{
		// Same cast-and-apply pattern, for boss-condition requests.
		appBattleEventData_BossCondition req = msg.work as appBattleEventData_BossCondition;
		
		if( req == null ){
			Debug.LogError( "receive condition -> failed data" );
			return true;
		}
		
		req.OnEvent();
		return true;
	}
}
