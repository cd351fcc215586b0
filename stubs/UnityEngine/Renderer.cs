// Stand-in for UnityEngine.Renderer, MeshRenderer and SkinnedMeshRenderer: keep materials and the
// enabled flag; draw nothing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool m_Enabled = true;
		public Material[] m_Materials = new Material[0];
		// Whether m_Materials already holds this renderer's own copies (made on first use of material(s)).
		public bool m_MaterialsInstanced = false;
		public int m_SortingOrder = 0;
		public string m_SortingLayerName = "Default";

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		// Nothing is drawn; a renderer counts as visible while it is enabled in an active object.
		public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }

		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

		// No mesh: an empty box at the object's position.
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials.Length == 0) m_Materials = new Material[1];
				else m_Materials = (Material[])m_Materials.Clone();
				m_Materials[0] = value;
				m_MaterialsInstanced = false;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set
			{
				m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
				m_MaterialsInstanced = false;
			}
		}

		// Gives this renderer its own copies of the shared materials, once.
		private void InstanceMaterials()
		{
			if (m_MaterialsInstanced) return;
			Material[] copies = new Material[m_Materials.Length];
			for (int i = 0; i < copies.Length; i++)
			{
				if (m_Materials[i] == null) continue;
				copies[i] = new Material(m_Materials[i]);
				copies[i].name = m_Materials[i].name + " (Instance)";
			}
			m_Materials = copies;
			m_MaterialsInstanced = true;
		}

		public Material material
		{
			get
			{
				InstanceMaterials();
				return m_Materials.Length > 0 ? m_Materials[0] : null;
			}
			set { sharedMaterial = value; m_MaterialsInstanced = true; }
		}

		public Material[] materials
		{
			get
			{
				InstanceMaterials();
				return (Material[])m_Materials.Clone();
			}
			set { sharedMaterials = value; m_MaterialsInstanced = true; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}
}
