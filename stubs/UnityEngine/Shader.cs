// Stand-in for UnityEngine.Shader: a named shader; Find gives one per name.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		private static Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		public int m_MaximumLOD = -1;

		public bool isSupported { get { return true; } }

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
	}
}
