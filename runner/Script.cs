// The runner's script (the user's input), the scene/view watcher that logs the game's progress, and the log prefix.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// Script lines, one command each ('#' comments):
///   click PATH | press PATH down|up | type PATH TEXT | submit PATH | drag PATH DX DY
///   touch X Y | flick X1 Y1 X2 Y2 | hold X Y SECONDS | slide X1 Y1 X2 Y2 SECONDS | wait SECONDS | waitview VIEW_ID_OR_CLASS | waitscene NAME | log TEXT
///   pause | resume (the app leaves for another app and comes back: OnApplicationPause)
/// PATH is an object path under a root (the UI root, the scene or a singleton): the full path or its end
/// ("Panel_Title(Clone)/TapLabel", "TapLabel"). Commands on objects wait (up to the timeout) for the
/// object to be there and take input.
/// </summary>
class Script
{
	readonly string[] m_Lines;
	readonly float m_Timeout;
	int m_Index;
	float m_Waited;
	float m_Dt;
	// Touches still to be sent, one per frame (touch, flick, hold, slide).
	readonly Queue<Action> m_Pending = new Queue<Action>();

	public bool failed;

	public Script(string[] lines, float timeout)
	{
		m_Lines = lines;
		m_Timeout = timeout;
	}

	/// <summary>Runs the script before a frame; false once it has ended.</summary>
	public bool Next(float dt)
	{
		m_Dt = dt;
		if( m_Pending.Count > 0 ) { m_Pending.Dequeue()(); return true; }
		while( m_Index < m_Lines.Length )
		{
			string line = m_Lines[m_Index].Trim();
			if( line.Length == 0 || line[0] == '#' ) { m_Index++; continue; }
			bool done;
			try { done = Run(line); }
			catch( Exception e ) { return Fail(line, e.Message); }
			if( !done )
			{
				m_Waited += dt;
				if( m_Waited > m_Timeout ) return Fail(line, "timed out after " + m_Timeout + " s");
				return true;
			}
			m_Index++;
			m_Waited = 0f;
			if( m_Pending.Count > 0 ) { m_Pending.Dequeue()(); return true; }
			if( line.StartsWith("wait ", StringComparison.Ordinal) ) return true;
		}
		return false;
	}

	bool Fail(string line, string why)
	{
		Console.Error.WriteLine("runner: script line " + (m_Index + 1) + " \"" + line + "\": " + why);
		failed = true;
		m_Index = m_Lines.Length;
		return false;
	}

	// One command; false while it waits.
	bool Run(string line)
	{
		string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		string cmd = w[0];
		string rest = line.Substring(cmd.Length).Trim();
		GameObject go;
		switch( cmd )
		{
		case "log":
			Console.WriteLine("[Script] " + rest);
			return true;
		case "wait":
			// The command ends the frame in which the time is up.
			return m_Waited + 1e-4f >= F(w[1]);
		case "waitscene":
			return Watch.SceneReady(w[1]);
		case "waitview":
			return Watch.ViewInMain(w[1]);
		case "click":
			go = Find(rest);
			if( go == null || !UICamera.Click(go) ) return false;
			Console.WriteLine("[Script] click " + Watch.PathOf(go));
			return true;
		case "press":
			go = Find(line.Substring(cmd.Length, line.LastIndexOf(' ') - cmd.Length).Trim());
			if( go == null || !UICamera.Press(go, w[w.Length - 1] == "down") ) return false;
			Console.WriteLine("[Script] press " + Watch.PathOf(go) + " " + w[w.Length - 1]);
			return true;
		case "drag":
			go = Find(w[1]);
			if( go == null || !UICamera.Swipe(go, new Vector2(F(w[2]), F(w[3])), 5) ) return false;
			Console.WriteLine("[Script] drag " + Watch.PathOf(go));
			return true;
		case "type":
		{
			go = Find(w[1]);
			UIInput input = go != null ? go.GetComponent<UIInput>() : null;
			if( input == null || !go.activeInHierarchy ) return false;
			input.value = rest.Substring(w[1].Length).Trim();
			Console.WriteLine("[Script] type " + Watch.PathOf(go) + " \"" + input.value + "\"");
			return true;
		}
		case "submit":
		{
			go = Find(rest);
			UIInput input = go != null ? go.GetComponent<UIInput>() : null;
			if( input == null || !go.activeInHierarchy ) return false;
			input.Submit();
			Console.WriteLine("[Script] submit " + Watch.PathOf(go));
			return true;
		}
		case "pause":
		case "resume":
			EngineHost.SendApplicationPause(cmd == "pause");
			Console.WriteLine("[Script] " + cmd);
			return true;
		case "touch":
		{
			float x = F(w[1]), y = F(w[2]);
			m_Pending.Enqueue(() => Finger(x, y, TouchPhase.Began));
			m_Pending.Enqueue(() => Finger(x, y, TouchPhase.Ended));
			return true;
		}
		case "flick":
		{
			float x1 = F(w[1]), y1 = F(w[2]), x2 = F(w[3]), y2 = F(w[4]);
			const int steps = 4;
			m_Pending.Enqueue(() => Finger(x1, y1, TouchPhase.Began));
			for( int i = 1; i <= steps; i++ )
			{
				float k = (float)i / steps;
				m_Pending.Enqueue(() => Finger(x1 + (x2 - x1) * k, y1 + (y2 - y1) * k, TouchPhase.Moved));
			}
			m_Pending.Enqueue(() => Finger(x2, y2, TouchPhase.Ended));
			return true;
		}
		case "hold":
		case "slide":
		{
			// A finger kept down for the time: still at a point (hold), or moving evenly between two (slide).
			bool slide = cmd == "slide";
			float x1 = F(w[1]), y1 = F(w[2]);
			float x2 = slide ? F(w[3]) : x1, y2 = slide ? F(w[4]) : y1;
			int frames = Math.Max(1, (int)Math.Round(F(w[slide ? 5 : 3]) / m_Dt));
			m_Pending.Enqueue(() => Finger(x1, y1, TouchPhase.Began));
			for( int i = 1; i <= frames; i++ )
			{
				float k = (float)i / frames;
				m_Pending.Enqueue(() => Finger(x1 + (x2 - x1) * k, y1 + (y2 - y1) * k, slide ? TouchPhase.Moved : TouchPhase.Stationary));
			}
			m_Pending.Enqueue(() => Finger(x2, y2, TouchPhase.Ended));
			return true;
		}
		}
		throw new ArgumentException("unknown command " + cmd);
	}

	static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	/// <summary>A finger on the screen (id 0) for the next frame; NGUI's raycast of a screen touch makes the
	/// first active event camera UICamera.currentCamera, which the game reads to find what is under it.</summary>
	static void Finger(float x, float y, TouchPhase phase)
	{
		EngineHost.AddTouch(0, x, y, phase);
		for( int i = 0; i < UICamera.list.size; i++ )
		{
			UICamera cam = UICamera.list[i];
			if( cam != null && cam.enabled && cam.gameObject.activeInHierarchy ) { UICamera.currentCamera = cam.cachedCamera; break; }
		}
	}

	/// <summary>An object by its path under a root (whole path or its end), active ones first; of several
	/// active ones under a root, the last (the panel created last, drawn on top: a view left open under a
	/// newer one keeps its buttons active).</summary>
	public static GameObject Find(string path)
	{
		path = path.Trim('/');
		GameObject inactive = null;
		foreach( GameObject root in EngineHost.GetRootObjects() )
		{
			GameObject found = null;
			Find(root.transform, root.name, path, ref found, ref inactive);
			if( found != null ) return found;
		}
		return inactive;
	}

	static void Find(Transform t, string full, string path, ref GameObject found, ref GameObject inactive)
	{
		if( full == path || full.EndsWith("/" + path, StringComparison.Ordinal) )
		{
			if( t.gameObject.activeInHierarchy ) found = t.gameObject;
			else if( inactive == null ) inactive = t.gameObject;
		}
		for( int i = 0; i < t.childCount; i++ )
		{
			Transform c = t.GetChild(i);
			Find(c, full + "/" + c.name, path, ref found, ref inactive);
		}
	}
}

/// <summary>
/// Watches the game through its own classes (by reflection, as the build may leave some out): logs each
/// change of scene state and of each view's state, tells the runner when the game waits on the network.
/// </summary>
static class Watch
{
	const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
	static string s_Scene = string.Empty;
	static readonly Dictionary<object, string> s_Views = new Dictionary<object, string>();

	/// <summary>The running sysScene, or null.</summary>
	static object Scene()
	{
		Type t = Program.GameType("sysScene");
		return t != null ? UnityEngine.Object.FindObjectOfType(t) : null;
	}

	static object Get(object o, string name)
	{
		if( o == null ) return null;
		Type t = o as Type ?? o.GetType();
		object target = o is Type ? null : o;
		for( ; t != null; t = t.BaseType )
		{
			try
			{
				PropertyInfo p = t.GetProperty(name, All | BindingFlags.DeclaredOnly);
				if( p != null && p.GetIndexParameters().Length == 0 ) return p.GetValue(target);
				FieldInfo f = t.GetField(name, All | BindingFlags.DeclaredOnly);
				if( f != null ) return f.GetValue(target);
			}
			catch( Exception ) { return null; }
		}
		return null;
	}

	static object Call(object o, string name)
	{
		if( o == null ) return null;
		MethodInfo m = o.GetType().GetMethod(name, All, null, Type.EmptyTypes, null);
		try { return m != null ? m.Invoke(o, null) : null; }
		catch( Exception ) { return null; }
	}

	/// <summary>The views of the running scene's view controller, bottom layer first (with closing: also those of
	/// layers being taken off, which close until they are released).</summary>
	static List<object> Views(bool closing = false)
	{
		List<object> list = new List<object>();
		IList layers = Get(Get(Scene(), "viewController"), "m_Layers") as IList;
		if( layers == null ) return list;
		foreach( object layer in layers )
		{
			if( !closing && Get(layer, "removing") is bool r && r ) continue;
			IList views = Get(layer, "views") as IList;
			if( views != null ) foreach( object v in views ) list.Add(v);
		}
		return list;
	}

	static string ViewState(object view)
	{
		return Call(Get(view, "state"), "GetCurrentStateName") as string ?? "?";
	}

	/// <summary>After each frame: log scene and view state changes.</summary>
	public static void Frame()
	{
		object scene = Scene();
		string s = scene != null ? (scene.GetType().Name + " " + (Get(scene, "currentState") as string ?? "")).Trim() : string.Empty;
		if( s != s_Scene )
		{
			if( s.Length > 0 ) Console.WriteLine("[Scene] " + s);
			s_Scene = s;
		}
		HashSet<object> seen = new HashSet<object>();
		foreach( object v in Views(true) )
		{
			seen.Add(v);
			string state = ViewState(v);
			string old;
			if( !s_Views.TryGetValue(v, out old) || old != state )
			{
				Console.WriteLine("[View] " + (Call(v, "GetId") as string) + " (" + v.GetType().Name + ") " + state);
				s_Views[v] = state;
			}
		}
		foreach( object v in new List<object>(s_Views.Keys) )
		{
			if( !seen.Contains(v) ) s_Views.Remove(v);
		}
	}

	/// <summary>The named scene is loaded and its scene object has reached its idle state.</summary>
	public static bool SceneReady(string name)
	{
		if( Application.loadedLevelName != name ) return false;
		object scene = Scene();
		return scene != null && Call(scene, "IsIdle") is bool idle && idle;
	}

	/// <summary>A view with this id or class name is in its main state.</summary>
	public static bool ViewInMain(string idOrClass)
	{
		foreach( object v in Views() )
		{
			if( (Call(v, "GetId") as string) == idOrClass || v.GetType().Name == idOrClass )
			{
				if( ViewState(v) == "main" ) return true;
			}
		}
		return false;
	}

	/// <summary>What the game waits on: 2 the network (appNetwork, the downloader), 1 a file load (the loader), 0 nothing.</summary>
	public static int Busy()
	{
		Type net = Program.GameType("appNetwork");
		if( net != null && Get(Get(net, "s_Instance"), "IsConnecting") is bool c && c ) return 2;
		Type asset = Program.GameType("appAsset");
		object inst = asset != null ? Get(asset, "m_Instance") : null;
		if( inst == null ) return 0;
		if( Call(Call(inst, "GetDownloader"), "IsBusy") is bool d && d ) return 2;
		if( Call(Call(inst, "GetLoader"), "IsBusy") is bool l && l ) return 1;
		return 0;
	}

	public static string PathOf(GameObject go)
	{
		string p = go.name;
		for( Transform t = go.transform.parent; t != null; t = t.parent ) p = t.name + "/" + p;
		return p;
	}
}

/// <summary>Puts "[frame scene]" before each console line (the game's log included).</summary>
class LogPrefix : TextWriter
{
	readonly TextWriter m_Out;
	bool m_LineStart = true;

	LogPrefix(TextWriter output) { m_Out = output; }

	public override Encoding Encoding { get { return m_Out.Encoding; } }

	public static void Install()
	{
		Console.SetOut(new LogPrefix(Console.Out));
		Console.SetError(new LogPrefix(Console.Error));
	}

	public override void Write(char value)
	{
		if( m_LineStart )
		{
			m_Out.Write("[" + EngineHost.frameCount + " " + Application.loadedLevelName + "] ");
			m_LineStart = false;
		}
		m_Out.Write(value);
		if( value == '\n' ) { m_LineStart = true; m_Out.Flush(); }
	}
}
