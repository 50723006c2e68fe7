// Stand-in for the Unity engine (UnityEngine): only the members GTMobile calls.
// Components and assets: meshes, renderers, materials, shaders, textures, colliders, lights, particles, text, cameras.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1 }
}

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		int[] m_Triangles = new int[0];
		Color[] m_Colors = new Color[0];
		Vector2[] m_UV = new Vector2[0];
		Vector3[] m_Normals = new Vector3[0];
		internal MeshFilter owner;

		// As in Unity, the arrays are copied in and out.
		public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])value.Clone(); }
		public int[] triangles { get => (int[])m_Triangles.Clone(); set => m_Triangles = (int[])value.Clone(); }
		public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = (Color[])value.Clone(); }
		public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set => m_UV = (Vector2[])value.Clone(); }

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_Triangles = new int[0];
			m_Colors = new Color[0];
			m_UV = new Vector2[0];
			m_Normals = new Vector3[0];
		}

		public void RecalculateNormals()
		{
			m_Normals = new Vector3[m_Vertices.Length];
			for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
			{
				int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
				Vector3 n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
				m_Normals[a] += n;
				m_Normals[b] += n;
				m_Normals[c] += n;
			}
			for (int i = 0; i < m_Normals.Length; i++)
				m_Normals[i] = m_Normals[i].normalized;
		}

		// Unity reorders the data for the GPU; the mesh stays the same mesh, so nothing to do without one.
		public void Optimize() { }

		internal override void AfterCopy() { owner = null; }
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;

		// The filter's own mesh: created on first access, or copied from a shared one (as after Instantiate).
		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null || m_Mesh.owner != this)
				{
					m_Mesh = m_Mesh == null ? new Mesh() : Instantiate(m_Mesh);
					m_Mesh.owner = this;
				}
				return m_Mesh;
			}
			set { m_Mesh = value; }
		}
	}

	public class Renderer : Component
	{
		Material m_Material;

		public bool enabled { get; set; } = true;
		public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode { get; set; } = UnityEngine.Rendering.ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public Material sharedMaterial { get => m_Material; set => m_Material = value; }

		// The renderer's own material: a copy of the shared one, made on first access, as in Unity.
		public Material material
		{
			get
			{
				if (m_Material == null || m_Material.owner != this)
				{
					m_Material = m_Material == null ? new Material(Shader.Find("Standard")) : new Material(m_Material);
					m_Material.owner = this;
				}
				return m_Material;
			}
			set
			{
				m_Material = value;
				if (value != null)
					value.owner = this;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class Material : Object
	{
		internal Renderer owner;

		public Shader shader { get; set; }
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			color = source.color;
			mainTexture = source.mainTexture;
		}

		internal override void AfterCopy() { owner = null; }
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		Shader() { }

		public static Shader Find(string name)
		{
			lock (shaders)
			{
				if (!shaders.TryGetValue(name, out Shader s))
					shaders[name] = s = new Shader { name = name };
				return s;
			}
		}
	}

	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= width || y >= height)
				return;
			pixels ??= new Color[width * height];
			pixels[y * width + x] = color;
		}

		// Uploads the pixels to the GPU in Unity; there is none here.
		public void Apply() { }

		internal override void AfterCopy() { pixels = (Color[])pixels?.Clone(); }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public Vector3 size { get; set; } = Vector3.one;
	}

	public sealed class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1;
	}

	public sealed class ParticleSystem : Component
	{
		public bool enableEmission { get; set; } = true;
	}

	public sealed class TextMesh : Component
	{
		public string text { get; set; } = "";
	}

	public sealed class Camera : Behaviour
	{
		const float nearClipPlane = 0.3f;

		public float fieldOfView { get; set; } = 60;

		static IEnumerable<Camera> Enabled()
		{
			foreach (GameObject go in GameObject.Live)
				if (go.activeInHierarchy)
					foreach (Camera c in go.GetComponents<Camera>())
						if (c.enabled)
							yield return c;
		}

		public static Camera main
		{
			get
			{
				foreach (Camera c in Enabled())
					if (c.tag == "MainCamera")
						return c;
				return null;
			}
		}

		// Unity's camera that is rendering: the stand-in renders with the main camera, else the first enabled one.
		public static Camera current
		{
			get
			{
				Camera m = main;
				if (m != null)
					return m;
				foreach (Camera c in Enabled())
					return c;
				return null;
			}
		}

		float TanHalfFov => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
		static float Aspect => (float)Screen.width / Screen.height;

		// Screen point: pixels from the bottom left; z of the result is the depth in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float t = TanHalfFov;
			float nx = p.x / (p.z * t * Aspect), ny = p.y / (p.z * t);
			return new Vector3((nx + 1) / 2 * Screen.width, (ny + 1) / 2 * Screen.height, p.z);
		}

		public Ray ScreenPointToRay(Vector3 pos)
		{
			float t = TanHalfFov;
			Vector3 local = new Vector3((pos.x / Screen.width * 2 - 1) * t * Aspect, (pos.y / Screen.height * 2 - 1) * t, 1);
			Vector3 direction = transform.rotation * local;
			return new Ray(transform.position + direction * nearClipPlane, direction);
		}
	}
}
