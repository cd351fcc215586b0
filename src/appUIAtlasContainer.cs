/*
 * Keeps a reference-counted cache of NGUI atlases, each built from a texture, an atlas prefab and
 * a material loaded by name. AtlasLoad and AtlasLoadBuiltin either add a reference to a cached
 * entry or queue a coroutine on m_Task that requests the three assets through m_Requests, waits
 * for them and stores a TexInfo. Update must be called each frame to drive those tasks, and IsBusy
 * reports whether any are still pending. Unload decrements counts and frees an entry at zero,
 * UnloadAll frees everything regardless of counts, and the static Create/Destroy pair manages the
 * single shared container.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Scripts/Ui/appUIAtlasContainer")] 
public class appUIAtlasContainer
{
	public const string TEX_PATH = "textures";
	public const string ATLAS_PATH = "atlas/texture";

	public class TexInfo
	{
		/// <summary>
		/// The atlas gets a fresh material built from the loaded material's shader, with the
		/// texture loaded under the key as its main texture; when hasText is true, sprite data is
		/// read as JSON from a text asset named key plus "_t". The count starts at 1 for the
		/// request that created the entry.
		/// </summary>
		public TexInfo( string key , bool hasText , sysAssetLoader.LoadedInfo texLoadedInfo , sysAssetLoader.LoadedInfo atlasLoadedInfo , sysAssetLoader.LoadedInfo matLoadedInfo , bool dontDestroy )
		{
			GameObject go = atlasLoadedInfo.unityObject as GameObject;
			Material mat = matLoadedInfo.unityObject as Material;
			
			m_Key = key;
			m_RefInc = 1;
			
			if( go != null )
			{
				m_Atlas = go.GetComponent<UIAtlas>();
				if( m_Atlas != null )
				{
					m_Atlas.spriteMaterial = new Material( mat.shader );
                    m_Atlas.spriteMaterial.mainTexture = appAsset.loader.LoadObject<Texture2D>( texLoadedInfo, m_Key );
					
					if( hasText == true )
					{
						TextAsset textAsset = appAsset.loader.LoadObject<TextAsset>( texLoadedInfo , m_Key+"_t" );
						if( textAsset != null )
						{
                            NGUIUtil.LoadSpriteData( m_Atlas , new sysJson( textAsset.text ));
						}
					}
				}
			}
			
			m_IsDontDestroy = dontDestroy;
			// Only dontDestroy entries keep their three LoadedInfo objects, flag them dontDestroy
			// and unload them in Release; other entries leave their assets to the loader and the
			// request buffer.
			if( m_IsDontDestroy == true )
			{
				m_TexLoadedInfo = texLoadedInfo;
				texLoadedInfo.dontDestroy = true;
				
				m_AtlasLoadedInfo = atlasLoadedInfo;
				atlasLoadedInfo.dontDestroy = true;
				
				m_MatLoadedInfo = matLoadedInfo;
				matLoadedInfo.dontDestroy = true;
			}
		}
		
		public string key
		{
			get
			{
				return m_Key;
			}
		}
		
		public UIAtlas atlas
		{
			get
			{
				return m_Atlas;
			}
		}

		/// <summary>
		/// The material created in the constructor is destroyed after its texture is detached, and
		/// key and count are cleared, so the entry reads as empty afterwards.
		/// </summary>
		public void Release()
		{
			m_Key = string.Empty;
			m_RefInc = 0;
			
			if( m_Atlas != null )
			{
				if( m_Atlas.spriteMaterial != null )
				{
					if( m_Atlas.spriteMaterial.mainTexture != null )
					{
						m_Atlas.spriteMaterial.mainTexture = null;
					}
					
					GameObject.Destroy( m_Atlas.spriteMaterial );
					m_Atlas.spriteMaterial = null;
				}
				m_Atlas = null;
			}
			
			if( m_IsDontDestroy == true )
			{
				if( m_TexLoadedInfo != null )
				{
					sysAsset.instance.GetLoader().Unload( m_TexLoadedInfo, true );
					m_TexLoadedInfo = null;
				}
				
				if( m_AtlasLoadedInfo != null )
				{
					sysAsset.instance.GetLoader().Unload( m_AtlasLoadedInfo , true );
					m_AtlasLoadedInfo = null;
				}
				
				if( m_MatLoadedInfo != null )
				{
					sysAsset.instance.GetLoader().Unload( m_MatLoadedInfo , true );
					m_MatLoadedInfo = null;
				}
			}
		}
		
		public void RefInc()
		{
			m_RefInc++;
		}
		
		/// <summary>
		/// Returns the count after decrementing; Unload frees the entry when this reaches 0.
		/// </summary>
		public int RefDec()
		{
			m_RefInc--;
			
			return m_RefInc;
		}
		
        #region member variables
        //----------------------------
        
		private int m_RefInc = 0;
		private string m_Key = string.Empty;
		private UIAtlas m_Atlas = null;
		
		private bool m_IsDontDestroy = false;
		
		private sysAssetLoader.LoadedInfo m_TexLoadedInfo = null;
		private sysAssetLoader.LoadedInfo m_AtlasLoadedInfo = null;
		private sysAssetLoader.LoadedInfo m_MatLoadedInfo = null;
        //----------------------------
        #endregion member variables
	}
    
    #region instance
	private static appUIAtlasContainer m_Instance = null;
	public static appUIAtlasContainer instance
	{
		get
		{
			return m_Instance;
		}
	}

	/// <summary>
	/// The container is built and initialized only once; later calls keep the existing one.
	/// </summary>
	public static void Create()
	{
		if( m_Instance == null )
		{
			m_Instance = new appUIAtlasContainer();
			m_Instance.Initialize();
		}
	}

	public static void Destroy()
	{
		if( m_Instance != null )
		{
			instance.Release();
			m_Instance = null;
		}
	}
    
    public static bool HasInstance()
	{
		return !(m_Instance == null);
	}
    #endregion instance
	
    #region logic
  	public void Initialize()
	{
		m_Dict.Clear();
	}
	
	public void Release()
	{
		// Unloads every request in the buffer and clears the map without calling TexInfo.Release,
		// then resets the task runner.
		m_Requests.Unload();
		m_Dict.Clear();
		m_Task.Reset();
	}
	
	public void Update()
	{
		m_Task.Update();
	}
	
	public appUIAtlasContainer.TexInfo GetTexInfo( string loadAtlas )
	{
		appUIAtlasContainer.TexInfo info = null;
		
		if( m_Dict.TryGetValue( loadAtlas , out info ) == true )
		{
			return info;
		}
		
		return null;
	}
	
	public appUIAtlasContainer.TexInfo[] GetTexInfos( string[] loadAtlas )
	{
        // Returns null for null or empty input; otherwise the array matches the input length, with
        // null entries for names not yet loaded.
        if (loadAtlas == null || loadAtlas.Length == 0)
        {
			return null;
		}

        appUIAtlasContainer.TexInfo[] infos = new appUIAtlasContainer.TexInfo[loadAtlas.Length];
		
		for( int i = 0 , max = loadAtlas.Length ; i < max ; ++i )
		{
			infos[i] = GetTexInfo( loadAtlas[i] );
		}

		return infos;
	}
	
	public void AtlasLoad( string loadAtlas , bool hasText )
	{
		AtlasLoad( loadAtlas , hasText , false );
	}
	
	public void AtlasLoad( string loadAtlas , bool hasText , bool dontDestroy )
	{
		// Check
		appUIAtlasContainer.TexInfo info = GetTexInfo( loadAtlas );
		// A cached atlas only gains a reference; nothing is loaded again.
		if( info != null )
		{
			info.RefInc();
			return;
		}

        // For a new atlas, a download of whatever the name needs is started before the load task
        // is queued; the entry appears in the map only once that task completes, so GetTexInfo
        // returns null until then.
        appAsset.downloader.DownloadNessesary( loadAtlas, null );

		m_Task.Add( AtlasLoad_Task( loadAtlas , hasText , dontDestroy ) );
	}
	
	public void AtlasLoadBuiltin( string loadAtlas )
	{
		appUIAtlasContainer.TexInfo info = GetTexInfo( loadAtlas );
		if( info != null )
		{
			info.RefInc();
			return;
		}
		
		m_Task.Add( AtlasLoadBuiltin_Task( loadAtlas ) );
	}

	private IEnumerator AtlasLoad_Task( string loadAtlas , bool hasText , bool dontDestroy )
	{
		if( string.IsNullOrEmpty( loadAtlas ) == true )
		{
			yield break;
		}

		// Check
		appUIAtlasContainer.TexInfo info = GetTexInfo( loadAtlas );
		// Checked again because a second request for the same name can be queued before the first
		// task stores its entry.
		if( info != null )
		{
			info.RefInc();
			yield break;
		}
		
		// Load
		string texPath = string.Empty;
		string altasPath = string.Empty;
		string materialPath = string.Empty;
		
		// For loadAtlas "common" the requests are "textures/common" through the loader and
		// "atlas/texture/common.prefab" and "atlas/texture/common.mat" as built-in assets, stored
		// under "tex_common", "atlas_common" and "material_common".
		texPath = TEX_PATH + "/" + loadAtlas;
        m_Requests.Add("tex_" + loadAtlas, appAsset.loader.Load(true, texPath, null));
		
		altasPath = ATLAS_PATH + "/" + loadAtlas + ".prefab";
        m_Requests.Add("atlas_" + loadAtlas, appAsset.loader.BlockLoadBuiltin(true, altasPath, null));
		
		materialPath = ATLAS_PATH + "/" + loadAtlas + ".mat";
        m_Requests.Add("material_" + loadAtlas, appAsset.loader.BlockLoadBuiltin(true, materialPath, null));
		
		// Wait
		while( m_Requests.IsBusy() == true )
		{
			yield return null;
		}

		// Loaded
		sysAssetLoader.LoadedInfo loadedTexInfo = null;
		sysAssetLoader.LoadedInfo loadedAtlasInfo = null;
		sysAssetLoader.LoadedInfo loadedMaterialInfo = null;
		
		loadedTexInfo = m_Requests.GetLoadedInfo("tex_" + loadAtlas);
		loadedAtlasInfo = m_Requests.GetLoadedInfo("atlas_" + loadAtlas);
		loadedMaterialInfo = m_Requests.GetLoadedInfo("material_" + loadAtlas);
		
		// If any of the three failed to load, no entry is added and the name stays uncached, so a
		// later AtlasLoad tries again.
		if( loadedTexInfo != null && loadedAtlasInfo != null && loadedMaterialInfo != null )
		{
			m_Dict.Add( loadAtlas , new appUIAtlasContainer.TexInfo( loadAtlas , hasText , loadedTexInfo , loadedAtlasInfo , loadedMaterialInfo , dontDestroy ) );
		}
		
		// The atlas and material requests are dropped here, while the texture request stays in the
		// buffer until Unload or UnloadAll removes "tex_" for this name.
		m_Requests.Remove( "atlas_" + loadAtlas );
		m_Requests.Remove( "material_" + loadAtlas );
	}

	private IEnumerator AtlasLoadBuiltin_Task( string loadAtlas )
	{
		if( string.IsNullOrEmpty( loadAtlas ) == true )
		{
			yield break;
		}
		
		// Check
		appUIAtlasContainer.TexInfo info = GetTexInfo( loadAtlas );
		if( info != null )
		{
			info.RefInc();
			yield break;
		}
		
		// Load
		string texPath = string.Empty;
		string altasPath = string.Empty;
		string materialPath = string.Empty;
		
        // Unlike AtlasLoad, the texture comes from the built-in atlas folder as a .png, no
        // download is started, and the entry has no sprite text and is not kept through
        // dontDestroy.
        texPath = ATLAS_PATH + "/" + loadAtlas + ".png";
        m_Requests.Add("tex_" + loadAtlas, appAsset.loader.BlockLoadBuiltin(true, texPath, null));
		
		altasPath = ATLAS_PATH + "/" + loadAtlas + ".prefab";
        m_Requests.Add("atlas_" + loadAtlas, appAsset.loader.BlockLoadBuiltin(true, altasPath, null));
		
		materialPath = ATLAS_PATH + "/" + loadAtlas + ".mat";
        m_Requests.Add("material_" + loadAtlas, appAsset.loader.BlockLoadBuiltin(true, materialPath, null));

		// Wait
		while( m_Requests.IsBusy() == true )
		{
			yield return null;
		}

		// Loaded
		sysAssetLoader.LoadedInfo loadedTexInfo = null;
		sysAssetLoader.LoadedInfo loadedAtlasInfo = null;
		sysAssetLoader.LoadedInfo loadedMaterialInfo = null;
		
		loadedTexInfo = m_Requests.GetLoadedInfo("tex_" + loadAtlas);
		loadedAtlasInfo = m_Requests.GetLoadedInfo("atlas_" + loadAtlas);
		loadedMaterialInfo = m_Requests.GetLoadedInfo("material_" + loadAtlas);
		
		if( loadedTexInfo != null && loadedAtlasInfo != null && loadedMaterialInfo != null )
		{
			m_Dict.Add( loadAtlas , new appUIAtlasContainer.TexInfo( loadAtlas , false , loadedTexInfo , loadedAtlasInfo , loadedMaterialInfo , false ) );
		}
		
		m_Requests.Remove( "atlas_" + loadAtlas );
		m_Requests.Remove( "material_" + loadAtlas );
	}
	
	public void Unload( string loadedAtlas )
	{
		if( string.IsNullOrEmpty( loadedAtlas ) == true )
        {
            return;
        }
		
		// Unknown or empty names are ignored.
		if( m_Dict.ContainsKey( loadedAtlas ) == false )
		{
			return;
		}
		
		appUIAtlasContainer.TexInfo info = null;
		if( m_Dict.TryGetValue( loadedAtlas , out info ) == true )
		{
			// Each load request adds one reference: an atlas loaded twice survives the first
			// Unload with count 1 and is released on the second, which also drops its kept texture
			// request.
			if( info.RefDec() == 0 )
			{
				info.Release();
				m_Dict.Remove( loadedAtlas );
                m_Requests.Remove("tex_" + loadedAtlas);
			}
		}
	}
	
	public void Unload( string[] loadedAtlasTbl )
	{
		if( loadedAtlasTbl == null || loadedAtlasTbl.Length == 0 )
		{
			return;
		}
		
		for( int i = 0 , max = loadedAtlasTbl.Length ; i < max ; ++i )
		{
			Unload( loadedAtlasTbl[i] );
		}
	}
    
	public void UnloadAll()
	{
		// Frees every entry whatever its count and removes all three request keys for each name.
		if( m_Dict != null && m_Dict.Count > 0 )
		{
			foreach( KeyValuePair<string,appUIAtlasContainer.TexInfo> pair in m_Dict )
			{
				appUIAtlasContainer.TexInfo info = pair.Value;

				m_Requests.Remove("tex_" + info.key);
				m_Requests.Remove("atlas_" + info.key);
				m_Requests.Remove("material_" + info.key);
				
				info.Release();
			}
			
			m_Dict.Clear();
		}
	}
	
	public bool IsBusy()
	{
		return m_Task.isBusy;
	}
    #endregion logic
    
    #region misc and work
	/// <summary>
	/// m_Task runs the queued load coroutines, m_Requests holds asset requests keyed by prefix plus
	/// atlas name, and m_Dict maps each atlas name to its TexInfo.
	/// </summary>
	private sysTask m_Task = new sysTask();

	private sysAsset.RequestBuffer m_Requests = new sysAsset.RequestBuffer();
	
	private Dictionary<string,appUIAtlasContainer.TexInfo> m_Dict = new Dictionary<string, appUIAtlasContainer.TexInfo>();
    #endregion misc and work
}
