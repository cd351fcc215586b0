// Stand-in for UnityEngine.Shader: a named shader; Find gives one per name.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		private static Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		private static Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();

		public int m_MaximumLOD = -1;

		public bool isSupported { get { return true; } }
		public int maximumLOD { get { return m_MaximumLOD; } set { m_MaximumLOD = value; } }

		// Every name is taken as an existing shader (null only for an empty name).
		public static Shader Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			Shader s;
			if (!s_Shaders.TryGetValue(name, out s) || s == null)
			{
				s = new Shader();
				s.name = name;
				s_Shaders[name] = s;
			}
			return s;
		}

		public static int PropertyToID(string name)
		{
			int id;
			if (!s_PropertyIds.TryGetValue(name, out id))
			{
				id = s_PropertyIds.Count + 1;
				s_PropertyIds[name] = id;
			}
			return id;
		}
	}
}
