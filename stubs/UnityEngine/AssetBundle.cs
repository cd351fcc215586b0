// Stand-in for UnityEngine.AssetBundle: a zip archive of asset files (same kinds and prefab form as Resources); a non-zip file is one asset.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		readonly List<string> m_Names = new List<string>();
		readonly Dictionary<string, byte[]> m_Data = new Dictionary<string, byte[]>();
		readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>();

		AssetBundle() { }

		/// <summary>Zip entries become assets by their path; other bytes are one asset, "main.prefab" if they read as a prefab, else "main.bytes".</summary>
		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			if( binary == null ) return null;
			AssetBundle b = new AssetBundle();
			if( binary.Length >= 4 && binary[0] == (byte)'P' && binary[1] == (byte)'K' && binary[2] == 3 && binary[3] == 4 )
			{
				using( ZipArchive zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read) )
				{
					foreach( ZipArchiveEntry e in zip.Entries )
					{
						if( e.FullName.EndsWith("/") ) continue;
						using( Stream s = e.Open() )
						{
							MemoryStream ms = new MemoryStream();
							s.CopyTo(ms);
							b.m_Names.Add(e.FullName);
							b.m_Data[e.FullName] = ms.ToArray();
						}
					}
				}
			}
			else
			{
				string head = Encoding.UTF8.GetString(binary, 0, Math.Min(binary.Length, 4096));
				bool prefab = false;
				foreach( string line in head.Split('\n') )
				{
					string t = line.Trim();
					if( t.Length == 0 || t[0] == '#' ) continue;
					prefab = t.StartsWith("object ", StringComparison.Ordinal);
					break;
				}
				string name = prefab ? "main.prefab" : "main.bytes";
				b.m_Names.Add(name);
				b.m_Data[name] = binary;
			}
			return b;
		}

		/// <summary>
		/// The bundle is loaded before this returns and the request is already done, unlike Unity,
		/// where the load can finish over later frames.
		/// </summary>
		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
		{
			AssetBundleCreateRequest r = new AssetBundleCreateRequest();
			r.m_AssetBundle = LoadFromMemory(binary);
			r.SetDone();
			return r;
		}

		public static AssetBundle LoadFromFile(string path) { return File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path)) : null; }

		public string[] GetAllAssetNames() { return m_Names.ToArray(); }

		public bool Contains(string name) { return Find(name, null) != null; }

		/// <summary>An entry by its full path, its file name, or its file name without extension (any case).</summary>
		string Find(string name, Type type)
		{
			// A null name gives null here, so LoadAsset returns null and Contains returns false,
			// where Unity's LoadAsset throws on a null name.
			if( name == null ) return null;
			string n = name.Replace('\\', '/');
			foreach( int pass in new int[] { 0, 1, 2 } )
			{
				foreach( string e in m_Names )
				{
					string cand = pass == 0 ? e : pass == 1 ? Path.GetFileName(e) : Path.GetFileNameWithoutExtension(e);
					if( !string.Equals(cand, n, StringComparison.OrdinalIgnoreCase) && !(pass == 0 && e.EndsWith("/" + n, StringComparison.OrdinalIgnoreCase)) ) continue;
					if( Resources.Fits(Resources.KindOf(e), type) ) return e;
				}
			}
			return null;
		}

		Object LoadEntry(string entry)
		{
			Object o;
			if( m_Loaded.TryGetValue(entry, out o) && o != null ) return o;
			o = Resources.MakeAsset(entry, m_Data[entry]);
			m_Loaded[entry] = o;
			return o;
		}

		static Object Result(Object asset, Type type)
		{
			if( asset != null && type != null && typeof(Component).IsAssignableFrom(type) && asset is GameObject ) return ((GameObject)asset).GetComponent(type);
			return asset;
		}

		public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
		public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

		public Object LoadAsset(string name, Type type)
		{
			string e = Find(name, type);
			return e != null ? Result(LoadEntry(e), type) : null;
		}

		public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return LoadAssetAsync(name, typeof(T)); }

		/// <summary>
		/// The asset is loaded synchronously and the request is already done when returned, unlike
		/// Unity, where the load can finish over later frames.
		/// </summary>
		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			AssetBundleRequest r = new AssetBundleRequest();
			Object o = LoadAsset(name, type);
			r.m_Assets = o != null ? new Object[] { o } : new Object[0];
			r.SetDone();
			return r;
		}

		public Object[] LoadAllAssets() { return LoadAllAssets(typeof(Object)); }

		public T[] LoadAllAssets<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach( Object o in LoadAllAssets(typeof(T)) ) list.Add((T)o);
			return list.ToArray();
		}

		public Object[] LoadAllAssets(Type type)
		{
			List<Object> list = new List<Object>();
			foreach( string e in m_Names )
			{
				if( !Resources.Fits(Resources.KindOf(e), type) ) continue;
				Object o = Result(LoadEntry(e), type);
				if( o != null ) list.Add(o);
			}
			return list.ToArray();
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if( unloadAllLoadedObjects )
			{
				foreach( Object o in m_Loaded.Values ) if( o != null ) o.m_Destroyed = true;
			}
			m_Loaded.Clear();
			m_Data.Clear();
			m_Names.Clear();
			m_Destroyed = true;
		}
	}
}
