// Stand-in for UnityEngine.LayerMask: a layer bit mask and Unity's built-in layer names.
namespace UnityEngine
{
	public struct LayerMask
	{
		private int m_Mask;

		// Unity's built-in layers; the others have no name here.
		private static readonly string[] s_Names = new string[32]
		{
			"Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
			null, null, null, null, null, null, null, null,
			null, null, null, null, null, null, null, null,
			null, null, null, null, null, null, null, null,
		};

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

		// -1 when no layer has that name.
		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < 32; i++)
				if (s_Names[i] != null && s_Names[i] == layerName) return i;
			return -1;
		}
	}
}
