// Stand-in for the Unity engine (not the engine itself): renderers, materials, shaders, meshes and lights; nothing is drawn, they hold what the game sets.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		// Never changed in place, so a copy made by Instantiate cannot change the original's list;
		// a copy is not the owner of the original's own materials, so it makes its own.
		readonly object m_Id = new object();
		Material[] m_Materials = new Material[0];
		object m_MaterialsOwner;

		public bool enabled = true;
		/// <summary>The world-space box of what is drawn; nothing is measured, so it is what the host or a test sets.</summary>
		public Bounds bounds;
		public int sortingOrder;
		public int lightmapIndex = -1;
		public Vector4 lightmapScaleOffset = new Vector4(1f, 1f, 0f, 0f);

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				Material[] list = m_Materials.Length == 0 ? new Material[1] : (Material[])m_Materials.Clone();
				list[0] = value;
				m_Materials = list;
				m_MaterialsOwner = null;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = (Material[])value.Clone(); m_MaterialsOwner = null; }
		}

		/// <summary>As in the engine, the first use gives this renderer its own copies of its shared materials.</summary>
		public Material material
		{
			get { return materials.Length > 0 ? m_Materials[0] : null; }
			set { sharedMaterial = value; m_MaterialsOwner = m_Id; }
		}

		public Material[] materials
		{
			get
			{
				if (!ReferenceEquals(m_MaterialsOwner, m_Id))
				{
					Material[] list = new Material[m_Materials.Length];
					for (int i = 0; i < list.Length; i++)
					{
						list[i] = m_Materials[i] == null ? null : new Material(m_Materials[i]);
					}
					m_Materials = list;
					m_MaterialsOwner = m_Id;
				}
				return (Material[])m_Materials.Clone();
			}
			set { sharedMaterials = value; m_MaterialsOwner = m_Id; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	/// <summary>Nothing is drawn; the line's points are kept as the game sets them.</summary>
	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[0];

		public int positionCount
		{
			get { return m_Positions.Length; }
			set { System.Array.Resize(ref m_Positions, value); }
		}

		public void SetVertexCount(int count) { positionCount = count; }

		public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }

		public Vector3 GetPosition(int index) { return m_Positions[index]; }
	}

	public class Shader : Object
	{
	}

	/// <summary>Holds its properties by name, as the game sets and reads them.</summary>
	public class Material : Object
	{
		// The properties belong to one material; a copy made by Instantiate takes its own before it changes any.
		Dictionary<string, object> m_Values = new Dictionary<string, object>();
		Material m_ValuesOwner;

		public Shader shader;

		public Material(Shader shader)
		{
			this.shader = shader;
			m_ValuesOwner = this;
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			m_Values = new Dictionary<string, object>(source.m_Values);
			m_ValuesOwner = this;
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

		public Vector2 mainTextureScale { get { return Get("_MainTex scale", Vector2.one); } set { Set("_MainTex scale", value); } }

		public void SetFloat(string name, float value) { Set(name, value); }

		public void SetColor(string name, Color value) { Set(name, value); }

		public Color GetColor(string name) { return Get(name, Color.white); }

		public void SetVector(string name, Vector4 value) { Set(name, value); }

		public void SetTexture(string name, Texture value) { Set(name, value); }

		// Nothing hands out property IDs here, so an ID stands for itself as a name.
		public void SetTexture(int nameID, Texture value) { SetTexture("#" + nameID, value); }

		public Texture GetTexture(string name) { return Get<Texture>(name, null); }

		public void SetTextureOffset(string name, Vector2 value) { Set(name + " offset", value); }

		public Vector2 GetTextureOffset(string name) { return Get(name + " offset", Vector2.zero); }

		public void EnableKeyword(string keyword) { Set(keyword + " keyword", true); }

		public void DisableKeyword(string keyword) { Set(keyword + " keyword", false); }

		void Set(string name, object value)
		{
			if (!ReferenceEquals(m_ValuesOwner, this))
			{
				m_Values = new Dictionary<string, object>(m_Values);
				m_ValuesOwner = this;
			}
			m_Values[name] = value;
		}

		T Get<T>(string name, T unset)
		{
			object v;
			return m_Values.TryGetValue(name, out v) && v is T ? (T)v : unset;
		}
	}

	public class Mesh : Object
	{
		Vector2[] m_Uv = new Vector2[0];

		public Vector3[] vertices = new Vector3[0];

		/// <summary>Reading gives a copy, as in the engine, so a change counts only once it is set back.</summary>
		public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = (Vector2[])value.Clone(); } }

		internal Mesh Copy()
		{
			return new Mesh { name = name, vertices = (Vector3[])vertices.Clone(), m_Uv = (Vector2[])m_Uv.Clone() };
		}
	}

	public class MeshFilter : Component
	{
		readonly object m_Id = new object();
		Mesh m_Mesh;
		object m_MeshOwner;

		/// <summary>As in the engine, the first use gives this object its own copy of the shared mesh.</summary>
		public Mesh mesh
		{
			get
			{
				if (!ReferenceEquals(m_MeshOwner, m_Id) && m_Mesh != null)
				{
					m_Mesh = m_Mesh.Copy();
					m_MeshOwner = m_Id;
				}
				return m_Mesh;
			}
			set { m_Mesh = value; m_MeshOwner = m_Id; }
		}
	}

	public class LODGroup : Component
	{
		public int lodCount = 1;

		/// <summary>Nothing is drawn, so the level of detail chosen does not matter.</summary>
		public void ForceLOD(int index)
		{
		}
	}

	public class Light : Behaviour
	{
		public float intensity = 1f;
		public Color color = Color.white;
	}

	public enum RenderingPath
	{
		UsePlayerSettings = -1,
		VertexLit = 0,
		Forward = 1,
		DeferredLighting = 2,
		DeferredShading = 3
	}

	public enum FogMode
	{
		Linear = 1,
		Exponential = 2,
		ExponentialSquared = 3
	}

	public static class RenderSettings
	{
		public static bool fog;
		public static FogMode fogMode = FogMode.ExponentialSquared;
		public static float fogDensity = 0.01f;
		public static float fogStartDistance;
		public static float fogEndDistance = 300f;
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f);
	}

	public static class QualitySettings
	{
		public static int vSyncCount = 1;
	}

	public static class Graphics
	{
		/// <summary>Nothing is drawn: copying a picture through a material does nothing.</summary>
		public static void Blit(Texture source, RenderTexture dest)
		{
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
		{
		}
	}
}
