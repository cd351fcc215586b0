// Plays Unity's part: registers the game's scenes with their objects, runs frames with a fixed step,
// delivers a script's input and prints the game's log (see README, "Runner").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;

static class Program
{
	// The scenes in build order (index 0 is the first scene).
	public static readonly string[] SceneNames = { "splash", "title", "home", "game", "empty", "viewer", "uiviewer" };

	static Assembly s_Game;
	static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

	static int Main(string[] args)
	{
		string scene = SceneNames[0], script = null, server = null;
		int frames = -1, fps = 30;
		float seconds = -1f, timeout = 120f;
		bool realtime = false, prefix = true;
		int width = 1136, height = 640;
		try
		{
			for( int i = 0; i < args.Length; i++ )
			{
				switch( args[i] )
				{
				case "--scene": scene = args[++i]; break;
				case "--script": script = args[++i]; break;
				case "--server": server = args[++i]; break;
				case "--frames": frames = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
				case "--seconds": seconds = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
				case "--fps": fps = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
				case "--timeout": timeout = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
				case "--screen":
					string[] wh = args[++i].Split('x');
					width = int.Parse(wh[0], CultureInfo.InvariantCulture);
					height = int.Parse(wh[1], CultureInfo.InvariantCulture);
					break;
				case "--realtime": realtime = true; break;
				case "--no-prefix": prefix = false; break;
				default: throw new ArgumentException("unknown option " + args[i]);
				}
			}
		}
		catch( Exception e )
		{
			Console.Error.WriteLine("runner: " + e.Message);
			Console.Error.WriteLine("usage: Runner [--scene NAME] [--script FILE] [--server URL] [--frames N] [--seconds S] [--fps N] [--timeout S] [--screen WxH] [--realtime] [--no-prefix]");
			return 2;
		}

		// The game reads its server address from this setting (appNetwork) when it first uses it.
		if( server != null ) Environment.SetEnvironmentVariable("GAME_SERVER_URL", server);
		if( prefix ) LogPrefix.Install();

		s_Game = Assembly.Load("Game");
		// Unity has every script assembly loaded; prefabs name components of the outside products too.
		foreach( AssemblyName a in s_Game.GetReferencedAssemblies() ) Assembly.Load(a);
		foreach( Type t in SafeTypes(s_Game) )
		{
			if( !s_Types.ContainsKey(t.Name) ) s_Types[t.Name] = t;
			if( t.FullName != null ) s_Types[t.FullName] = t;
		}
		RegisterScenes();
		if( !EngineHost.HasScene(scene) )
		{
			Console.Error.WriteLine("runner: no scene '" + scene + "' (scenes: " + string.Join(", ", SceneNames) + ")");
			return 2;
		}

		Script run = new Script(script != null ? File.ReadAllLines(script) : new string[0], timeout);
		EngineHost.SetScreenSize(width, height);
		Console.WriteLine("runner: scene " + scene + ", server " + (Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "(game default)") + (script != null ? ", script " + script : ""));
		EngineHost.LoadScene(scene);

		float dt = 1f / fps;
		int result = 0;
		while( true )
		{
			if( frames >= 0 && EngineHost.frameCount >= frames ) break;
			if( seconds >= 0f && Time.realtimeSinceStartup >= seconds ) break;
			if( EngineHost.quitRequested ) { Console.WriteLine("runner: Application.Quit"); break; }
			if( !run.Next(dt) )
			{
				result = run.failed ? 1 : 0;
				if( script != null ) break;
			}
			System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
			EngineHost.Step(dt);
			Watch.Frame();
			// The engine's time is simulated: while the game waits on the network, frames are paced to real
			// time so that its timeouts count real seconds; while it reads a file, they slow down a little.
			int busy = realtime ? 2 : Watch.Busy();
			if( busy == 2 )
			{
				int left = (int)(dt * 1000f - watch.ElapsedMilliseconds);
				if( left > 0 ) Thread.Sleep(left);
			}
			else if( busy == 1 ) Thread.Sleep(1);
		}
		Console.WriteLine("runner: end at frame " + EngineHost.frameCount + ", " + Time.realtimeSinceStartup.ToString("0.00", CultureInfo.InvariantCulture) + " s, scene " + Application.loadedLevelName);
		Console.Out.Flush();
		return result;
	}

	static IEnumerable<Type> SafeTypes(Assembly a)
	{
		try { return a.GetTypes(); }
		catch( ReflectionTypeLoadException e ) { return Array.FindAll(e.Types, t => t != null); }
	}

	/// <summary>A game type by class name (or full name, "Outer+Inner" for nested ones); null if the build leaves it out.</summary>
	public static Type GameType(string name)
	{
		Type t;
		return s_Types.TryGetValue(name, out t) ? t : null;
	}

	// ---- scenes ----

	static void RegisterScenes()
	{
		EngineHost.RegisterScene("splash", () =>
		{
			Obj("Splash", null, "appSplashScene");
			Obj("MAT", null, "appMAT");		// the ad-tracking object of the first scene (kept across scenes)
		});
		EngineHost.RegisterScene("title", () =>
		{
			Obj("Title", null, "appTitleScene");
			UIRoot();
		});
		EngineHost.RegisterScene("home", () =>
		{
			Obj("Home", null, "appHomeScene");
			Obj("HomeCharaManager", null, "appHomeCharaManager");
			Obj("EffectController", null, "appEffectController");
			Obj("UiEffectController", null, "appUiEffectController");
			Obj("BeginnerSupport", null, "appBeginnerSupport");
			MainCamera();
			UIRoot();
		});
		EngineHost.RegisterScene("game", () =>
		{
			Obj("Game", null, "appGameScene");
			GameObject cam = MainCamera();
			AddComponents(cam, "appCameraOperator");
			Obj("StageManager", null, "appStageManager");
			Obj("CharaManager", null, "appCharaManager");
			Obj("GimmickManager", null, "appGimmickManager");
			Obj("ProjectileManager", null, "appProjectileManager");
			Obj("EffectController", null, "appEffectController");
			Obj("UiEffectController", null, "appUiEffectController");
			Obj("ItemController", null, "appItemController");
			Obj("TeamManager", null, "appTeamManager");
			Obj("BattleEvent", null, "appBattleEvent");
			Obj("AttackController", null, "appAttackController");
			GameObject drops = Obj("DropItemManager", null, "appDropParamBehavior", "appDropItemManager");
			// its drop models, one per appDropItemManager.ItemType up to MATERIAL: the one placeholder for all
			Component dropManager = drops.GetComponent("appDropItemManager");
			GameObject dropModel = Resources.Load("Prefabs/DropItem/DropItem") as GameObject;
			if( dropManager != null ) dropManager.GetType().GetField("m_Prefabs").SetValue(dropManager, new[] { dropModel, dropModel, dropModel, dropModel, dropModel, dropModel, dropModel, dropModel, dropModel });
			GameObject light = Obj("Light", null, "appGameLight");
			light.AddComponent(typeof(Light));
			UIRoot();
		});
		EngineHost.RegisterScene("empty", () => Obj("Empty", null, "appEmptyScene"));
		EngineHost.RegisterScene("viewer", () =>
		{
			Obj("Viewer", null, "appViewerScene");
			MainCamera();
		});
		EngineHost.RegisterScene("uiviewer", () =>
		{
			Obj("UIViewer", null, "appUIViewerScene");
			UIRoot();
		});
	}

	/// <summary>A GameObject with the named game components (a missing one is reported and skipped).</summary>
	static GameObject Obj(string name, Transform parent, params string[] components)
	{
		GameObject go = new GameObject(name);
		if( parent != null )
		{
			go.transform.parent = parent;
			go.layer = parent.gameObject.layer;
		}
		AddComponents(go, components);
		return go;
	}

	static void AddComponents(GameObject go, params string[] components)
	{
		foreach( string c in components )
		{
			Type t = GameType(c);
			if( t == null ) Console.Error.WriteLine("runner: component " + c + " is not in Game.dll; " + go.name + " goes without it");
			else go.AddComponent(t);
		}
	}

	static GameObject MainCamera()
	{
		GameObject cam = Obj("Main Camera", null);
		cam.tag = "MainCamera";
		cam.AddComponent(typeof(Camera));
		AddComponents(cam, "sysViewBase+CameraPerspectiveEditor");
		return cam;
	}

	// The NGUI UI root: UI (UIROOT tag, appUIRootContainer) / UI Root (UIRoot, UIPanel) / Camera (UICamera),
	// Anchor2D (with Black) and Anchor3D. The views put their panels under Anchor2D.
	static GameObject UIRoot()
	{
		GameObject top = new GameObject("UI");
		top.tag = "UIROOT";
		top.layer = 5;
		GameObject root = Obj("UI Root", top.transform);
		root.AddComponent(typeof(global::UIRoot));
		root.AddComponent(typeof(UIPanel));
		GameObject cam = Obj("Camera", root.transform);
		// NGUI's UI camera: orthographic, a half height of 1 unit (the root scales the UI to 2 units high).
		Camera camera = (Camera)cam.AddComponent(typeof(Camera));
		camera.orthographic = true;
		camera.orthographicSize = 1f;
		cam.AddComponent(typeof(UICamera));
		GameObject a2 = Obj("Anchor2D", root.transform);
		GameObject black = Obj("Black", a2.transform);
		black.AddComponent(typeof(UISprite));
		Obj("Anchor3D", root.transform);
		AddComponents(top, "appUIRootContainer");
		return top;
	}
}
