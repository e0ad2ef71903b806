// Stand-in for Unity's UnityEngine.MeshFilter, Renderer, MeshRenderer, SkinnedMeshRenderer, Material and Shader (the host, Unity, cannot run here).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh;
		/// <summary>
		/// Returns the shared mesh itself. Unity's MeshFilter.mesh getter makes and assigns a copy
		/// the first time it is read, but here edits made through it also change every other user
		/// of sharedMesh.
		/// </summary>
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];

		internal override void OnCloned() { m_Materials = (Material[])m_Materials.Clone(); }

		public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); } }
		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
		}
		/// <summary>
		/// Hands out the same Material objects as sharedMaterials. Unity's materials getter
		/// instantiates copies for this renderer, but here changing one of them changes every
		/// renderer that shares it.
		/// </summary>
		public Material[] materials { get { return sharedMaterials; } }
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		public Transform[] bones = new Transform[0];
		internal override void OnCloned() { base.OnCloned(); bones = (Transform[])bones.Clone(); }
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		internal readonly Dictionary<string, object> m_Defaults = new Dictionary<string, object>();

		Shader(string name)
		{
			this.name = name;
			m_Defaults["_Color"] = Color.white;
			m_Defaults["_MainTex"] = null;
		}

		// No renderer: any name gives a named shader (the same one each time), with _Color and _MainTex.
		public static Shader Find(string name)
		{
			lock (s_Shaders)
			{
				Shader s;
				if (!s_Shaders.TryGetValue(name, out s) || s == null) { s = new Shader(name); s_Shaders[name] = s; }
				return s;
			}
		}

		// Shader source (Unity 4's new Material(string)): the name and the Properties block's declarations.
		internal static Shader FromSource(string source)
		{
			Match nm = Regex.Match(source, "Shader\\s*\"([^\"]*)\"");
			Shader s = new Shader(nm.Success ? nm.Groups[1].Value : "");
			s.m_Defaults.Clear();
			int p = source.IndexOf("Properties");
			if (p >= 0)
			{
				int open = source.IndexOf('{', p), depth = 0, end = open;
				for (; end < source.Length; end++) { if (source[end] == '{') depth++; else if (source[end] == '}' && --depth == 0) break; }
				string block = source.Substring(open + 1, end - open - 1);
				foreach (Match m in Regex.Matches(block, "(\\w+)\\s*\\(\\s*\"[^\"]*\"\\s*,\\s*(\\w+)\\s*(\\([^)]*\\))?\\s*\\)\\s*=\\s*([^\\r\\n]*)"))
				{
					string kind = m.Groups[2].Value, val = m.Groups[4].Value.Trim();
					float[] nums = Regex.Matches(val, "-?[0-9]*\\.?[0-9]+").Cast<Match>().Select(x => float.Parse(x.Value, CultureInfo.InvariantCulture)).ToArray();
					if (kind == "Color") s.m_Defaults[m.Groups[1].Value] = nums.Length >= 4 ? new Color(nums[0], nums[1], nums[2], nums[3]) : Color.white;
					else if (kind == "Vector") s.m_Defaults[m.Groups[1].Value] = nums.Length >= 4 ? new Vector4(nums[0], nums[1], nums[2], nums[3]) : Vector4.zero;
					else if (kind == "Float" || kind == "Range") s.m_Defaults[m.Groups[1].Value] = nums.Length > 0 ? nums[nums.Length - 1] : 0f;
					else s.m_Defaults[m.Groups[1].Value] = null;
				}
			}
			return s;
		}
	}

	public class Material : Object
	{
		Shader m_Shader;
		Dictionary<string, object> m_Props = new Dictionary<string, object>();
		Dictionary<string, Vector4> m_TexST = new Dictionary<string, Vector4>();
		public int renderQueue = -1;

		static Material s_DefaultDiffuse;
		internal static Material DefaultDiffuse
		{
			get
			{
				if (s_DefaultDiffuse == null) { s_DefaultDiffuse = new Material(Shader.Find("Diffuse")); s_DefaultDiffuse.name = "Default-Diffuse"; }
				return s_DefaultDiffuse;
			}
		}

		public Material(Shader shader) { m_Shader = shader; }
		public Material(Material source)
		{
			m_Shader = source.m_Shader;
			name = source.name;
			CopyPropertiesFromMaterial(source);
		}
		public Material(string contents) { m_Shader = Shader.FromSource(contents); }

		internal override Object CloneAsset()
		{
			Material m = (Material)base.CloneAsset();
			m.m_Props = new Dictionary<string, object>(m_Props);
			m.m_TexST = new Dictionary<string, Vector4>(m_TexST);
			return m;
		}

		public Shader shader { get { return m_Shader; } }

		public bool HasProperty(string propertyName)
		{
			return m_Props.ContainsKey(propertyName) || (m_Shader != null && m_Shader.m_Defaults.ContainsKey(propertyName));
		}

		object Get(string propertyName)
		{
			object v;
			if (m_Props.TryGetValue(propertyName, out v)) return v;
			if (m_Shader != null && m_Shader.m_Defaults.TryGetValue(propertyName, out v)) return v;
			return null;
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetColor(string propertyName, Color color) { m_Props[propertyName] = color; }
		public Color GetColor(string propertyName)
		{
			object v = Get(propertyName);
			return v is Color ? (Color)v : v is Vector4 ? (Color)(Vector4)v : new Color(0f, 0f, 0f, 0f);
		}
		public void SetTexture(string propertyName, Texture texture) { m_Props[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { return Get(propertyName) as Texture; }

		Vector4 ST(string propertyName) { Vector4 st; return m_TexST.TryGetValue(propertyName, out st) ? st : new Vector4(1f, 1f, 0f, 0f); }
		public Vector2 GetTextureOffset(string propertyName) { Vector4 st = ST(propertyName); return new Vector2(st.z, st.w); }
		public Vector2 GetTextureScale(string propertyName) { Vector4 st = ST(propertyName); return new Vector2(st.x, st.y); }

		public void CopyPropertiesFromMaterial(Material mat)
		{
			m_Props = new Dictionary<string, object>(mat.m_Props);
			m_TexST = new Dictionary<string, Vector4>(mat.m_TexST);
			renderQueue = mat.renderQueue;
		}

		// Drawing does nothing here; the pass is always available.
		public bool SetPass(int pass) { return true; }
	}
}
