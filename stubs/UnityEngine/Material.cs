// Stand-in for UnityEngine.Material: a shader with named colour, float, vector and texture values.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		public Shader m_Shader;
		public int m_RenderQueue = -1;
		public Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		public Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		public Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
		public Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		public Dictionary<string, Vector2> m_TextureOffsets = new Dictionary<string, Vector2>();
		public Dictionary<string, Vector2> m_TextureScales = new Dictionary<string, Vector2>();

		public Material(Shader shader)
		{
			m_Shader = shader;
			// These two entries are set whatever the shader is, and other names read back the
			// getters' defaults, unlike Unity, where a new material takes its values from the
			// shader's own defaults.
			m_Colors["_Color"] = Color.white;
			m_Textures["_MainTex"] = null;
		}

		public Material(Material source)
		{
			name = source.name;
			m_Shader = source.m_Shader;
			m_RenderQueue = source.m_RenderQueue;
			m_Colors = new Dictionary<string, Color>(source.m_Colors);
			m_Floats = new Dictionary<string, float>(source.m_Floats);
			m_Vectors = new Dictionary<string, Vector4>(source.m_Vectors);
			m_Textures = new Dictionary<string, Texture>(source.m_Textures);
			m_TextureOffsets = new Dictionary<string, Vector2>(source.m_TextureOffsets);
			m_TextureScales = new Dictionary<string, Vector2>(source.m_TextureScales);
		}

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

		// -1 means "the shader's queue" (2000, geometry).
		public int renderQueue
		{
			// The fallback is 2000 whatever shader is set, unlike Unity, which uses the shader's
			// own queue.
			get { return m_RenderQueue >= 0 ? m_RenderQueue : 2000; }
			set { m_RenderQueue = value; }
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetColor(string name, Color value) { m_Colors[name] = value; }
		public Color GetColor(string name)
		{
			Color c;
			if (m_Colors.TryGetValue(name, out c)) return c;
			Vector4 v;
			if (m_Vectors.TryGetValue(name, out v)) return v;
			return new Color(0f, 0f, 0f, 0f);
		}

		public void SetFloat(string name, float value) { m_Floats[name] = value; }
		public float GetFloat(string name)
		{
			float f;
			return m_Floats.TryGetValue(name, out f) ? f : 0f;
		}

		public void SetInt(string name, int value) { m_Floats[name] = value; }
		public int GetInt(string name) { return (int)GetFloat(name); }

		public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
		public Texture GetTexture(string name)
		{
			Texture t;
			return m_Textures.TryGetValue(name, out t) ? t : null;
		}

		public void SetTextureOffset(string name, Vector2 value) { m_TextureOffsets[name] = value; }
		public Vector2 GetTextureOffset(string name)
		{
			Vector2 v;
			return m_TextureOffsets.TryGetValue(name, out v) ? v : Vector2.zero;
		}

		public void SetTextureScale(string name, Vector2 value) { m_TextureScales[name] = value; }
		public Vector2 GetTextureScale(string name)
		{
			Vector2 v;
			return m_TextureScales.TryGetValue(name, out v) ? v : Vector2.one;
		}
	}
}
