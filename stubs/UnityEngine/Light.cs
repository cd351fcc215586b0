// Stand-in for UnityEngine.Light: keeps its settings; lights nothing.
namespace UnityEngine
{
	public class Light : Behaviour
	{
		public LightType m_Type = LightType.Directional;
		public Color m_Color = Color.white;
		public float m_Intensity = 1f;
		public float m_Range = 10f;
		/// <summary>
		/// Kept but has no spotAngle property here, unlike Unity.
		/// </summary>
		public float m_SpotAngle = 30f;
		public int m_CullingMask = -1;

		public LightType type { get { return m_Type; } set { m_Type = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
		public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
		public float range { get { return m_Range; } set { m_Range = value; } }
		public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
	}
}
