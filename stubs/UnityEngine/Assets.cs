// Stand-in for the Unity engine's asset types (textures, sprites, materials, shaders, meshes, fonts, text and audio
// clips). There is no renderer or sound: an asset keeps its data and nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		public float mipMapBias { get; set; }
	}

	public enum FilterMode
	{
		Point,
		Bilinear,
		Trilinear
	}

	public enum TextureWrapMode
	{
		Repeat,
		Clamp
	}

	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	/// <summary>A picture whose pixels are kept in memory, row by row from the bottom row up.</summary>
	public class Texture2D : Texture
	{
		internal Color32[] pixels = new Color32[0];
		static Texture2D white;

		Texture2D()
		{
		}

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			Allocate(width, height);
		}

		void Allocate(int w, int h)
		{
			width = Math.Max(w, 0);
			height = Math.Max(h, 0);
			pixels = new Color32[width * height];
		}

		/// <summary>A 4x4 white texture.</summary>
		public static Texture2D whiteTexture
		{
			get
			{
				if (white == null)
				{
					white = new Texture2D(4, 4) { name = "UnityWhite" };
					for (int i = 0; i < white.pixels.Length; i++)
					{
						white.pixels[i] = new Color32(255, 255, 255, 255);
					}
				}
				return white;
			}
		}

		int Index(int x, int y)
		{
			if (wrapMode == TextureWrapMode.Repeat)
			{
				x = ((x % width) + width) % width;
				y = ((y % height) + height) % height;
			}
			else
			{
				x = Mathf.Clamp(x, 0, width - 1);
				y = Mathf.Clamp(y, 0, height - 1);
			}
			return y * width + x;
		}

		public Color[] GetPixels(int miplevel = 0)
		{
			return pixels.Select(ToColor).ToArray();
		}

		public Color32[] GetPixels32(int miplevel = 0)
		{
			return (Color32[])pixels.Clone();
		}

		internal static Color ToColor(Color32 c)
		{
			return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
		}

		internal static Color32 ToColor32(Color c)
		{
			return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
		}

		static byte ToByte(float f)
		{
			return (byte)Mathf.Round(Mathf.Clamp01(f) * 255f);
		}

		/// <summary>Reads the screen's pixels in the rectangle into the texture at (destX, destY): nothing is drawn, so they are black.</summary>
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
		{
			for (int y = Math.Max(destY, 0); y < Math.Min(destY + (int)source.height, height); y++)
			{
				for (int x = Math.Max(destX, 0); x < Math.Min(destX + (int)source.width, width); x++)
				{
					pixels[y * width + x] = new Color32(0, 0, 0, 255);
				}
			}
		}

		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
		{
		}

		/// <summary>
		/// Packs the textures into this one, in rows from the bottom up with padding pixels between them, the atlas
		/// growing by powers of two up to maximumAtlasSize; when they do not fit there, all are scaled down by
		/// halves until they do. Returns each texture's rectangle in UV coordinates (0..1) of the atlas.
		/// </summary>
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize = 2048, bool makeNoLongerReadable = false)
		{
			for (float scale = 1f; ; scale *= 0.5f)
			{
				int[] w = textures.Select(t => Math.Max(1, (int)(t.width * scale))).ToArray();
				int[] h = textures.Select(t => Math.Max(1, (int)(t.height * scale))).ToArray();
				for (int size = 1; size <= maximumAtlasSize; size *= 2)
				{
					int[][] places = Place(w, h, padding, size);
					if (places == null)
					{
						continue;
					}
					int aw = 1;
					int ah = 1;
					for (int i = 0; i < textures.Length; i++)
					{
						while (aw < places[i][0] + w[i]) aw *= 2;
						while (ah < places[i][1] + h[i]) ah *= 2;
					}
					Allocate(aw, ah);
					Rect[] rects = new Rect[textures.Length];
					for (int i = 0; i < textures.Length; i++)
					{
						Blit(textures[i], places[i][0], places[i][1], w[i], h[i]);
						rects[i] = new Rect((float)places[i][0] / aw, (float)places[i][1] / ah, (float)w[i] / aw, (float)h[i] / ah);
					}
					return rects;
				}
				if (w.All(x => x == 1) && h.All(x => x == 1))
				{
					return new Rect[textures.Length];
				}
			}
		}

		/// <summary>Shelf packing, the tallest first; null when the textures do not fit in a square of that size.</summary>
		static int[][] Place(int[] w, int[] h, int padding, int size)
		{
			int[][] places = new int[w.Length][];
			int x = 0;
			int y = 0;
			int rowHeight = 0;
			foreach (int i in Enumerable.Range(0, w.Length).OrderByDescending(i => h[i]))
			{
				if (x > 0 && x + w[i] > size)
				{
					x = 0;
					y += rowHeight + padding;
					rowHeight = 0;
				}
				if (x + w[i] > size || y + h[i] > size)
				{
					return null;
				}
				places[i] = new[] { x, y };
				x += w[i] + padding;
				rowHeight = Math.Max(rowHeight, h[i]);
			}
			return places;
		}

		void Blit(Texture2D source, int px, int py, int w, int h)
		{
			if (source.pixels.Length == 0)
			{
				return;
			}
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					int sx = Math.Min(source.width - 1, x * source.width / w);
					int sy = Math.Min(source.height - 1, y * source.height / h);
					pixels[(py + y) * width + px + x] = source.pixels[sy * source.width + sx];
				}
			}
		}
	}

	public class RenderTexture : Texture
	{
		public int depth { get; set; }

		RenderTexture()
		{
		}

		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
		}
	}

	public class Sprite : Object
	{
		Sprite()
		{
		}

		public Texture2D texture { get; internal set; }
		public Rect rect { get; internal set; }

		/// <summary>The pivot in pixels from the rectangle's bottom left corner.</summary>
		public Vector2 pivot { get; internal set; }

		public float pixelsPerUnit { get; internal set; } = 100f;

		public Rect textureRect
		{
			get { return rect; }
		}

		/// <summary>The sprite's box in its own units, around the pivot.</summary>
		public Bounds bounds
		{
			get
			{
				Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f);
				Vector3 center = new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f);
				return new Bounds(center, size);
			}
		}

		/// <summary>The pivot is given normalized (0..1 of the rectangle), as Unity takes it.</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite
			{
				texture = texture,
				rect = rect,
				pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
				pixelsPerUnit = pixelsPerUnit,
				name = texture != null ? texture.name : ""
			};
		}
	}

	/// <summary>A shader is a name; Find gives one placeholder per name. Global properties are kept.</summary>
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		internal static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

		Shader()
		{
		}

		public int renderQueue
		{
			get { return name.Contains("Transparent") ? 3000 : 2000; }
		}

		public static Shader Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			if (!found.TryGetValue(name, out Shader s) || !s)
			{
				s = new Shader { name = name };
				found[name] = s;
			}
			return s;
		}

		public static void SetGlobalColor(string name, Color value)
		{
			globals[name] = value;
		}
	}

	/// <summary>A shader and the property values set on it, kept by name.</summary>
	public class Material : Object
	{
		[NonSerialized] readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		[NonSerialized] int queue = -1;

		Material()
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			CopyPropertiesFromMaterial(source);
			name = source.name;
		}

		public Shader shader { get; set; }

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		/// <summary>The shader's queue until one is set.</summary>
		public int renderQueue
		{
			get { return queue >= 0 || shader == null ? queue : shader.renderQueue; }
			set { queue = value; }
		}

		public void CopyPropertiesFromMaterial(Material source)
		{
			shader = source.shader;
			queue = source.queue;
			properties.Clear();
			foreach (KeyValuePair<string, object> p in source.properties)
			{
				properties[p.Key] = p.Value;
			}
		}

		T Get<T>(string name, T fallback)
		{
			return properties.TryGetValue(name, out object v) && v is T t ? t : fallback;
		}

		/// <summary>There is no shader source to look in: a property counts once a value has been set for it.</summary>
		public bool HasProperty(string name)
		{
			return properties.ContainsKey(name);
		}

		public void SetColor(string name, Color value)
		{
			properties[name] = value;
		}

		public Color GetColor(string name)
		{
			return Get(name, name == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f));
		}

		public void SetFloat(string name, float value)
		{
			properties[name] = value;
		}

		public float GetFloat(string name)
		{
			return Get(name, 0f);
		}

		public int GetInt(string name)
		{
			return (int)GetFloat(name);
		}

		public void SetVector(string name, Vector4 value)
		{
			properties[name] = value;
		}

		public void SetTexture(string name, Texture value)
		{
			properties[name] = value;
		}

		public Texture GetTexture(string name)
		{
			Texture t = Get<Texture>(name, null);
			return t ? t : null;
		}

		/// <summary>Nothing is drawn: the pass is always ready.</summary>
		public bool SetPass(int pass)
		{
			return true;
		}
	}

	/// <summary>Vertex data and triangles, kept as given; RecalculateBounds computes the bounds from the vertices.</summary>
	public class Mesh : Object
	{
		internal Vector3[] m_Vertices = new Vector3[0];
		internal Vector3[] m_Normals = new Vector3[0];
		internal Vector4[] m_Tangents = new Vector4[0];
		internal Vector2[] m_UV = new Vector2[0];
		internal Vector2[] m_UV2 = new Vector2[0];
		internal Color[] m_Colors = new Color[0];
		internal int[] m_Triangles = new int[0];
		internal Bounds m_Bounds;

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set { m_Vertices = Copy(value); }
		}

		public int vertexCount
		{
			get { return m_Vertices.Length; }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])m_Normals.Clone(); }
			set { m_Normals = Copy(value); }
		}

		public Vector4[] tangents
		{
			get { return (Vector4[])m_Tangents.Clone(); }
			set { m_Tangents = Copy(value); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_UV.Clone(); }
			set { m_UV = Copy(value); }
		}

		public Vector2[] uv2
		{
			get { return (Vector2[])m_UV2.Clone(); }
			set { m_UV2 = Copy(value); }
		}

		public Color[] colors
		{
			get { return (Color[])m_Colors.Clone(); }
			set { m_Colors = Copy(value); }
		}

		public Color32[] colors32
		{
			get { return m_Colors.Select(Texture2D.ToColor32).ToArray(); }
			set { m_Colors = value == null ? new Color[0] : value.Select(Texture2D.ToColor).ToArray(); }
		}

		/// <summary>Setting the triangles recalculates the bounds, as Unity does.</summary>
		public int[] triangles
		{
			get { return (int[])m_Triangles.Clone(); }
			set
			{
				m_Triangles = Copy(value);
				RecalculateBounds();
			}
		}

		public Bounds bounds
		{
			get { return m_Bounds; }
			set { m_Bounds = value; }
		}

		static T[] Copy<T>(T[] source)
		{
			return source == null ? new T[0] : (T[])source.Clone();
		}

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Tangents = new Vector4[0];
			m_UV = new Vector2[0];
			m_UV2 = new Vector2[0];
			m_Colors = new Color[0];
			m_Triangles = new int[0];
			m_Bounds = default(Bounds);
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				m_Bounds = default(Bounds);
				return;
			}
			Vector3 min = m_Vertices[0];
			Vector3 max = m_Vertices[0];
			foreach (Vector3 v in m_Vertices)
			{
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			m_Bounds = new Bounds();
			m_Bounds.SetMinMax(min, max);
		}

		public void MarkDynamic()
		{
		}
	}

	public class Font : Object
	{
	}

	public class TextAsset : Object
	{
		[NonSerialized] internal byte[] data = new byte[0];

		/// <summary>The bytes decoded as UTF-8, or as the encoding that a byte order mark names, without the mark.</summary>
		public string text
		{
			get { return new System.IO.StreamReader(new System.IO.MemoryStream(data), System.Text.Encoding.UTF8, true).ReadToEnd(); }
		}

		public byte[] bytes
		{
			get { return data; }
		}
	}

	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}
}
