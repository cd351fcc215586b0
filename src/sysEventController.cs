/*
 * Queues messages for each receiver and passes them to registered handler functions on a later
 * Update. Every receiver adds itself to a static table of groups keyed by group name, and all
 * instances share that table. A group send creates one Message for each matching member and queues
 * it. SetProcess maps a key to a handler, Send and Group.Send fill the queue, and Update drains a
 * snapshot of it, finding each message's handler through IsMatch. Handlers run only from Update,
 * never during Send.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// イベントの受け口。グループ名とキーで登録され、送られたメッセージを溜めておき、
/// Update でキーに対応する処理関数へ渡す(送った次の Update で処理される)。
/// グループへの送信 "キー@イベント名" は、そのキーの受け口へイベント名で届く。
/// </summary>
public class sysEventController {
	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 処理関数
	/// </summary>
	public delegate bool EventProcess( Message msg );

	// 処理の種類(登録時の第1引数。区別には使わない)
	public enum EventType { DEFAULT = 0, TOUCH = 1 }
	public enum Event { TOUCH_PROC = 0 }
	public enum StateType { IDLE = 0 }
	public enum Type { PULL = 0 }

	/// <summary>
	/// メッセージ
	/// </summary>
	public class Message {
		// 送信キー(Send(object) の時)
		public object key = null;
		// イベント名(グループ送信の時, キーの名前)
		public string name = string.Empty;
		// 付加データ
		public object work = null;
		// 整数の付加データ
		public int v_int = 0;
		// 引数
		public sysValueList valueList = new sysValueList();

		public Message( object work ) {
			this.work = work;
		}

		public Message( object key, object work ) {
			this.key	= key;
			// The name is kept next to the key so a message can match a handler registered with a
			// different key type, for example an enum sent and a string registered (see IsMatch).
			this.name	= ( key != null ) ? key.ToString() : string.Empty;
			this.work	= work;
		}

		/// <summary>
		/// 送り元のオブジェクト(引数 "sender")
		/// </summary>
		public GameObject sender {
			get { return valueList.GetFieldGameObject( "sender" ); }
		}

		/// <summary>
		/// Null values are ignored. For an Int value the number is also copied into v_int, so after
		/// several Int fields v_int holds the last one added.
		/// </summary>
		public void AddField( sysValue value ) {
			if ( value != null ) {
				valueList.AddField( value );
				if ( value.type == sysValue.Type.Int ) {
					v_int = value.v_int;
				}
			}
		}

		public GameObject GetFieldGameObject( string key ) {
			return valueList.GetFieldGameObject( key );
		}

		public int GetValueInt( string key ) {
			return valueList.GetFieldInt( key );
		}

		public bool GetValueBool( string key ) {
			return valueList.GetFieldBool( key );
		}

		public string GetValueString( string key ) {
			return valueList.GetFieldString( key );
		}
	}

	/// <summary>
	/// グループ(同じグループ名の受け口の集まり)
	/// </summary>
	public class Group {
		private string m_Name;
		private List<sysEventController> m_Members = new List<sysEventController>();

		public Group( string name ) {
			m_Name = name;
		}

		public string name {
			get { return m_Name; }
		}

		/// <summary>
		/// Membership is a set: a controller added twice (by the constructor and then by
		/// Initialize) stays listed once.
		/// </summary>
		public void Add( sysEventController evc ) {
			if ( !m_Members.Contains( evc ) ) {
				m_Members.Add( evc );
			}
		}

		public void Remove( sysEventController evc ) {
			m_Members.Remove( evc );
		}

		/// <summary>
		/// "キー@イベント名" ならそのキーの受け口へ、'@' が無ければ全ての受け口へ送る
		/// </summary>
		public void Send( string type ) {
			Send( type, null );
		}

		/// <summary>
		/// Splits at the first '@'. "menu@open" gives key "menu" and event "open", and goes only to
		/// members whose key is "menu"; "open" alone has no key and goes to every member. Members
		/// are copied to an array first, so membership changes made inside fill don't alter this
		/// loop.
		/// </summary>
		public void Send( string type, Action<Message> fill ) {
			if ( type == null ) {
				return;
			}
			string key = null;
			string eventName = type;
			int at = type.IndexOf( '@' );
			if ( at >= 0 ) {
				key = type.Substring( 0, at );
				eventName = type.Substring( at + 1 );
			}
			sysEventController[] members = m_Members.ToArray();
			for ( int i = 0; i < members.Length; ++i ) {
				if ( key != null && members[i].m_Key != key ) {
					continue;
				}
				// Each member gets its own Message with a null key, so its handler is found by
				// name alone. fill runs once per member.
				Message msg = new Message( null );
				msg.name = eventName;
				if ( fill != null ) {
					fill( msg );
				}
				members[i].Enqueue( msg );
			}
		}
	}

	private class Process {
		public int			group;
		public object		key;
		public string		name;
		public EventProcess	func;
	}

	//------------------------------------------------------------------------------------------------------------
	private static Dictionary<string, Group> s_Groups = new Dictionary<string, Group>();

	private string			m_GroupName;
	private string			m_Key;
	private List<Process>	m_Processes = new List<Process>();
	private List<Message>	m_Queue = new List<Message>();

	//============================================================================================================
	public sysEventController() : this( string.Empty, string.Empty ) {
	}

	/// <summary>
	/// グループ名とキーで登録する(グループが無ければ作る)
	/// </summary>
	public sysEventController( string group, string key ) {
		// A null group or key becomes an empty string so it can serve as a dictionary key and be
		// compared in Group.Send.
		m_GroupName	= group ?? string.Empty;
		m_Key		= key ?? string.Empty;
		Group g;
		if ( !s_Groups.TryGetValue( m_GroupName, out g ) ) {
			g = new Group( m_GroupName );
			s_Groups.Add( m_GroupName, g );
		}
		g.Add( this );
	}

	public string key {
		get { return m_Key; }
	}

	//------------------------------------------------------------------------------------------------------------
	public static Group GetGroup( string name ) {
		Group g;
		if ( name != null && s_Groups.TryGetValue( name, out g ) ) {
			return g;
		}
		return null;
	}

	public static void AddGroup( string name ) {
		if ( name != null && !s_Groups.ContainsKey( name ) ) {
			s_Groups.Add( name, new Group( name ) );
		}
	}

	public static void RemoveGroup( string name ) {
		if ( name != null ) {
			s_Groups.Remove( name );
		}
	}

	/// <summary>
	/// グループへ送る("キー@イベント名")
	/// </summary>
	public static void SendEvent( string group, string type ) {
		Group g = GetGroup( group );
		if ( g != null ) {
			g.Send( type );
		}
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 初期化(処理関数の登録を消す)
	/// </summary>
	public void Initialize( long max ) {
		m_Processes.Clear();
		m_Queue.Clear();
		// Re-adds this controller to its group if the group still exists; Add ignores a duplicate.
		Group g = GetGroup( m_GroupName );
		if ( g != null ) {
			g.Add( this );
		}
	}

	/// <summary>
	/// 解放(グループから外れる)
	/// </summary>
	public void Release() {
		m_Processes.Clear();
		m_Queue.Clear();
		Group g = GetGroup( m_GroupName );
		if ( g != null ) {
			g.Remove( this );
		}
	}

	/// <summary>
	/// 溜まっているメッセージを捨てる
	/// </summary>
	public void Clear() {
		m_Queue.Clear();
	}

	/// <summary>
	/// キーに処理関数を登録する(同じキーは置き換え)
	/// </summary>
	public void SetProcess( long group, object key, EventProcess func ) {
		// Replacing in place keeps the handler's position, which matters because Find returns the
		// first match. The group value is stored but not used when dispatching.
		string name = ( key != null ) ? key.ToString() : string.Empty;
		for ( int i = 0; i < m_Processes.Count; ++i ) {
			if ( IsMatch( m_Processes[i].key, m_Processes[i].name, key, name ) ) {
				m_Processes[i].group = (int)group;
				m_Processes[i].func = func;
				return;
			}
		}
		Process p = new Process();
		p.group	= (int)group;
		p.key	= key;
		p.name	= name;
		p.func	= func;
		m_Processes.Add( p );
	}

	//------------------------------------------------------------------------------------------------------------
	public void Send( object key ) {
		Enqueue( new Message( key, null ) );
	}

	public void Send( object key, object work ) {
		Enqueue( new Message( key, work ) );
	}

	/// <summary>
	/// 送る(fill でメッセージに引数を入れる)
	/// </summary>
	public void Send( object key, Action<Message> fill ) {
		Message msg = new Message( key, null );
		if ( fill != null ) {
			fill( msg );
		}
		Enqueue( msg );
	}

	public void Send( Message msg ) {
		Enqueue( msg );
	}

	private void Enqueue( Message msg ) {
		m_Queue.Add( msg );
	}

	/// <summary>
	/// 溜まっているメッセージがあるか
	/// </summary>
	public bool IsBusy() {
		return m_Queue.Count > 0;
	}

	/// <summary>
	/// 溜まっているメッセージを処理関数へ渡す(処理中に送られたものは次回)。
	/// accept が false を返したら(前のメッセージでビューが閉じた等)残りは捨てる
	/// </summary>
	public void Update( Func<bool> accept = null ) {
		if ( m_Queue.Count == 0 ) {
			return;
		}
		// The queue is copied and cleared before any handler runs, so messages sent from inside a
		// handler wait for the next Update. accept is asked before every message. Once it returns
		// false the loop ends and the rest are lost, because the queue is already empty. Handler
		// return values are ignored.
		Message[] msgs = m_Queue.ToArray();
		m_Queue.Clear();
		for ( int i = 0; i < msgs.Length && ( accept == null || accept() ); ++i ) {
			Process p = Find( msgs[i] );
			if ( p != null && p.func != null ) {
				p.func( msgs[i] );
			}
		}
	}

	/// <summary>
	/// The first matching registration wins, and a message with no matching handler is dropped
	/// without notice.
	/// </summary>
	private Process Find( Message msg ) {
		for ( int i = 0; i < m_Processes.Count; ++i ) {
			if ( IsMatch( m_Processes[i].key, m_Processes[i].name, msg.key, msg.name ) ) {
				return m_Processes[i];
			}
		}
		return null;
	}

	// キーの一致(同じ値、違う型なら名前か数値で比べる)
	private static bool IsMatch( object key1, string name1, object key2, string name2 ) {
		// Example: a registered Event.TOUCH_PROC and a sent int 0 differ in type, are both
		// integral and are not both enums, so both become 0 and match. Two different strings have
		// the same type and return false at once. A registered string "TOUCH_PROC" and a sent
		// Event.TOUCH_PROC fall through to the name test and match. An empty name never matches by
		// name.
		if ( key1 != null && key2 != null ) {
			if ( key1.Equals( key2 ) ) {
				return true;
			}
			if ( key1.GetType() == key2.GetType() ) {
				return false;
			}
			if ( IsIntegral( key1 ) && IsIntegral( key2 ) && !( key1 is Enum && key2 is Enum ) ) {
				return Convert.ToInt64( key1 ) == Convert.ToInt64( key2 );
			}
		}
		return !string.IsNullOrEmpty( name1 ) && name1 == name2;
	}

	/// <summary>
	/// Enums count as integral for the numeric comparison. Other numeric types, such as ulong or
	/// sbyte, do not, and are compared by name.
	/// </summary>
	private static bool IsIntegral( object o ) {
		return o is Enum || o is int || o is uint || o is long || o is short || o is byte;
	}
}
//============================================================================================================
//end.
