// Stand-in for UnityEngine.Resources and TextAsset: assets read from the Resources folder beside the build (or UNITY_RESOURCES_PATH).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] m_Bytes;

		public TextAsset() { m_Bytes = new byte[0]; }
		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? string.Empty); }
		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

		public byte[] bytes { get { return m_Bytes; } }

		public string text
		{
			get
			{
				int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
			}
		}

		public override string ToString() { return text; }
	}

	public sealed class Resources
	{
		static string s_Root;
		static Dictionary<string, List<string>> s_Index;
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

		/// <summary>UNITY_RESOURCES_PATH, else the "Resources" folder beside the build.</summary>
		internal static string Root
		{
			get
			{
				if( s_Root == null )
				{
					string p = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
					if( string.IsNullOrEmpty(p) ) p = Path.Combine(AppContext.BaseDirectory, "Resources");
					s_Root = Path.GetFullPath(p);
				}
				return s_Root;
			}
		}

		static string Key(string path) { return path.Replace('\\', '/').Trim('/').ToLowerInvariant(); }

		static Dictionary<string, List<string>> Index
		{
			get
			{
				if( s_Index != null ) return s_Index;
				s_Index = new Dictionary<string, List<string>>();
				if( Directory.Exists(Root) )
				{
					List<string> files = new List<string>(Directory.GetFiles(Root, "*", SearchOption.AllDirectories));
					files.Sort(StringComparer.Ordinal);
					foreach( string f in files )
					{
						string rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
						if( rel.EndsWith(".meta", StringComparison.OrdinalIgnoreCase) ) continue;
						string dir = Path.GetDirectoryName(rel).Replace('\\', '/');
						string name = Path.GetFileNameWithoutExtension(rel);
						string key = Key(dir.Length > 0 ? dir + "/" + name : name);
						List<string> list;
						if( !s_Index.TryGetValue(key, out list) ) s_Index[key] = list = new List<string>();
						list.Add(f);
					}
				}
				return s_Index;
			}
		}

		// ---- asset kinds by file extension (shared with AssetBundle) ----

		internal static Type KindOf(string file)
		{
			switch( Path.GetExtension(file).ToLowerInvariant() )
			{
			case ".prefab": return typeof(GameObject);
			case ".png": case ".jpg": case ".jpeg": case ".tga": return typeof(Texture2D);
			case ".ogg": case ".wav": case ".mp3": return typeof(AudioClip);
			case ".mat": return typeof(Material);
			default: return typeof(TextAsset);
			}
		}

		/// <summary>Does an asset of this kind answer a request for 'type'?</summary>
		internal static bool Fits(Type kind, Type type)
		{
			if( type == null || type == typeof(Object) ) return true;
			if( type.IsAssignableFrom(kind) ) return true;
			return kind == typeof(GameObject) && typeof(Component).IsAssignableFrom(type);
		}

		/// <summary>Make the asset object from a file's bytes.</summary>
		internal static Object MakeAsset(string fileName, byte[] data)
		{
			string name = Path.GetFileNameWithoutExtension(fileName);
			Type kind = KindOf(fileName);
			Object o;
			if( kind == typeof(GameObject) ) o = Prefab.Parse(new TextAsset(data).text, fileName);
			else if( kind == typeof(Texture2D) )
			{
				Texture2D tex = new Texture2D(2, 2);
				tex.LoadImage(data);
				o = tex;
			}
			else if( kind == typeof(AudioClip) )
			{
				AudioClip clip = new AudioClip();
				clip.m_Data = data;
				clip.m_Length = AudioLength(fileName, data);
				o = clip;
			}
			else if( kind == typeof(Material) ) o = new Material(Shader.Find(new TextAsset(data).text.Trim()));
			else o = new TextAsset(data);
			if( o != null ) o.name = name;
			return o;
		}

		/// <summary>The length in seconds of an Ogg Vorbis or WAV file (0 when unknown).</summary>
		static float AudioLength(string fileName, byte[] d)
		{
			try
			{
				string ext = Path.GetExtension(fileName).ToLowerInvariant();
				if( ext == ".wav" && d.Length > 44 )
				{
					// Takes the byte rate at offset 28 and treats everything past the first 44
					// bytes as samples, so a file with extra header chunks comes out longer than
					// Unity's decoded length.
					int byteRate = BitConverter.ToInt32(d, 28);
					return byteRate > 0 ? (d.Length - 44) / (float)byteRate : 0f;
				}
				if( ext == ".ogg" )
				{
					int rate = 0;
					for( int i = 0; i + 16 < d.Length && i < 512; i++ )
					{
						if( d[i] == 1 && d[i + 1] == (byte)'v' && d[i + 2] == (byte)'o' && d[i + 3] == (byte)'r' ) { rate = BitConverter.ToInt32(d, i + 12); break; }
					}
					for( int i = d.Length - 14; i >= 0; i-- )
					{
						if( d[i] == (byte)'O' && d[i + 1] == (byte)'g' && d[i + 2] == (byte)'g' && d[i + 3] == (byte)'S' )
						{
							long granule = BitConverter.ToInt64(d, i + 6);
							return rate > 0 ? granule / (float)rate : 0f;
						}
					}
				}
			}
			catch( Exception ) { }
			return 0f;
		}

		static Object LoadFile(string file)
		{
			Object o;
			if( s_Cache.TryGetValue(file, out o) && o != null ) return o;
			o = MakeAsset(file, File.ReadAllBytes(file));
			s_Cache[file] = o;
			return o;
		}

		static Object Result(Object asset, Type type)
		{
			if( asset == null ) return null;
			if( type != null && typeof(Component).IsAssignableFrom(type) && asset is GameObject ) return ((GameObject)asset).GetComponent(type);
			return asset;
		}

		// ---- API ----

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			if( path == null ) return null;
			List<string> files;
			if( !Index.TryGetValue(Key(path), out files) ) return null;
			string pick = null;
			foreach( string f in files )
			{
				Type kind = KindOf(f);
				if( !Fits(kind, systemTypeInstance) ) continue;
				if( pick == null || kind == typeof(GameObject) && KindOf(pick) != typeof(GameObject) ) pick = f;
			}
			if( pick == null ) return null;
			return Result(LoadFile(pick), systemTypeInstance);
		}

		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

		/// <summary>Loaded at once; the request is done (a coroutine waiting on it goes on next frame).</summary>
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest r = new ResourceRequest();
			r.m_Asset = Load(path, type);
			r.SetDone();
			return r;
		}

		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> list = new List<T>();
			foreach( Object o in LoadAll(path, typeof(T)) ) list.Add((T)o);
			return list.ToArray();
		}

		/// <summary>Every asset of the type in the folder (and its subfolders) or the file at path.</summary>
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string key = Key(path ?? string.Empty);
			List<Object> list = new List<Object>();
			List<string> keys = new List<string>(Index.Keys);
			keys.Sort(StringComparer.Ordinal);
			foreach( string k in keys )
			{
				if( key.Length > 0 && k != key && !k.StartsWith(key + "/", StringComparison.Ordinal) ) continue;
				foreach( string f in Index[k] )
				{
					if( !Fits(KindOf(f), systemTypeInstance) ) continue;
					Object o = Result(LoadFile(f), systemTypeInstance);
					if( o != null ) list.Add(o);
				}
			}
			return list.ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Nothing is freed here, and s_Cache keeps every loaded asset, whereas Unity unloads
			// assets that are no longer referenced.
			AsyncOperation op = new AsyncOperation();
			op.SetDone();
			return op;
		}
	}
}
