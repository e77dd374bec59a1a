// Stand-in for the Unity engine's canvas and text layout types: Canvas, CanvasGroup, RectTransformUtility, RectOffset,
// UIVertex and a TextGenerator that lays text out with a fixed advance per character (half the font size), a line height
// of the font size, word wrapping and rich-text tags that take no room.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight
	}

	public enum FontStyle
	{
		Normal,
		Bold,
		Italic,
		BoldAndItalic
	}

	public enum HorizontalWrapMode
	{
		Wrap,
		Overflow
	}

	public enum VerticalWrapMode
	{
		Truncate,
		Overflow
	}

	public enum RenderMode
	{
		ScreenSpaceOverlay,
		ScreenSpaceCamera,
		WorldSpace
	}

	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
		public float scaleFactor { get; set; } = 1f;
		[SerializeField] int m_SortingOrder;

		/// <summary>Canvases of a higher order are drawn over the others and take the pointer first.</summary>
		public int sortingOrder
		{
			get { return m_SortingOrder; }
			set { m_SortingOrder = value; }
		}
		public bool overrideSorting { get; set; }
	}

	/// <summary>Fades and blocks a part of the UI: alpha, interactable and blocksRaycasts apply to the object and its children.</summary>
	public sealed class CanvasGroup : Behaviour
	{
		[SerializeField] float m_Alpha = 1f;

		public float alpha
		{
			get { return m_Alpha; }
			set { m_Alpha = Mathf.Clamp01(value); }
		}

		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	[Serializable]
	public class RectOffset
	{
		[SerializeField] int m_Left;
		[SerializeField] int m_Right;
		[SerializeField] int m_Top;
		[SerializeField] int m_Bottom;

		public int left
		{
			get { return m_Left; }
			set { m_Left = value; }
		}

		public int right
		{
			get { return m_Right; }
			set { m_Right = value; }
		}

		public int top
		{
			get { return m_Top; }
			set { m_Top = value; }
		}

		public int bottom
		{
			get { return m_Bottom; }
			set { m_Bottom = value; }
		}

		public int horizontal
		{
			get { return m_Left + m_Right; }
		}

		public int vertical
		{
			get { return m_Top + m_Bottom; }
		}
	}

	/// <summary>Screen points and rectangles. A null camera means a screen space overlay canvas, where screen and world x/y coincide.</summary>
	public static class RectTransformUtility
	{
		static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
		{
			if (cam != null)
			{
				return cam.ScreenPointToRay(screenPos);
			}
			return new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
		}

		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector3.zero;
			Ray ray = ScreenPointToRay(cam, screenPoint);
			Vector3 normal = rect.rotation * new Vector3(0f, 0f, -1f);
			float along = Vector3.Dot(ray.direction, normal);
			if (Mathf.Abs(along) < 1e-6f)
			{
				return false;
			}
			float distance = Vector3.Dot(rect.position - ray.origin, normal) / along;
			if (distance < 0f)
			{
				return false;
			}
			worldPoint = ray.origin + ray.direction * distance;
			return true;
		}

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			if (ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 worldPoint))
			{
				localPoint = rect.InverseTransformPoint(worldPoint);
				return true;
			}
			return false;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 p))
			{
				return false;
			}
			Rect r = rect.rect;
			return p.x >= r.xMin && p.x <= r.xMax && p.y >= r.yMin && p.y <= r.yMax;
		}
	}

	public struct UIVertex
	{
		public Vector3 position;
		public Vector3 normal;
		public Vector4 tangent;
		public Color32 color;
		public Vector2 uv0;

		public static UIVertex simpleVert = new UIVertex
		{
			normal = new Vector3(0f, 0f, -1f),
			tangent = new Vector4(1f, 0f, 0f, -1f),
			color = new Color32(255, 255, 255, 255)
		};

		internal static Color32 ToColor32(Color c)
		{
			return new Color32((byte)Mathf.Round(Mathf.Clamp01(c.r) * 255f), (byte)Mathf.Round(Mathf.Clamp01(c.g) * 255f), (byte)Mathf.Round(Mathf.Clamp01(c.b) * 255f), (byte)Mathf.Round(Mathf.Clamp01(c.a) * 255f));
		}
	}

	/// <summary>A laid out character: the top left of its cell and its advance.</summary>
	public struct UICharInfo
	{
		public Vector2 cursorPos;
		public float charWidth;
	}

	public struct UILineInfo
	{
		public int startCharIdx;
		public int height;
		public float topY;
	}

	public struct TextGenerationSettings
	{
		public Font font;
		public Color color;
		public int fontSize;
		public float lineSpacing;
		public bool richText;
		public float scaleFactor;
		public FontStyle fontStyle;
		public TextAnchor textAnchor;
		public bool resizeTextForBestFit;
		public int resizeTextMinSize;
		public int resizeTextMaxSize;
		public VerticalWrapMode verticalOverflow;
		public HorizontalWrapMode horizontalOverflow;
		public Vector2 generationExtents;
		public Vector2 pivot;
	}

	/// <summary>
	/// Lays text out in the generation rectangle (extents around the pivot). Every character gets an entry in characters,
	/// rich-text tags included (with no width), plus one for the end of the text; verts holds four per character.
	/// </summary>
	public sealed class TextGenerator
	{
		static readonly string[] tagNames = { "b", "i", "size", "color", "material", "quad" };

		readonly List<UICharInfo> m_Characters;
		readonly List<UILineInfo> m_Lines = new List<UILineInfo>();
		readonly List<UIVertex> m_Verts;
		Rect m_Extents;

		public TextGenerator() : this(50)
		{
		}

		public TextGenerator(int initialCapacity)
		{
			m_Characters = new List<UICharInfo>(initialCapacity + 1);
			m_Verts = new List<UIVertex>((initialCapacity + 1) * 4);
		}

		public IList<UICharInfo> characters
		{
			get { return m_Characters; }
		}

		public int characterCount
		{
			get { return m_Characters.Count; }
		}

		public IList<UILineInfo> lines
		{
			get { return m_Lines; }
		}

		public IList<UIVertex> verts
		{
			get { return m_Verts; }
		}

		public float GetPreferredWidth(string str, TextGenerationSettings settings)
		{
			settings.horizontalOverflow = HorizontalWrapMode.Overflow;
			settings.verticalOverflow = VerticalWrapMode.Overflow;
			Populate(str, settings);
			return m_Extents.width;
		}

		public float GetPreferredHeight(string str, TextGenerationSettings settings)
		{
			settings.verticalOverflow = VerticalWrapMode.Overflow;
			Populate(str, settings);
			return m_Extents.height;
		}

		/// <summary>
		/// This stub always returns true and never reads settings.font or settings.fontStyle;
		/// Unity's generator takes each glyph's size from the font and style.
		/// </summary>
		public bool Populate(string str, TextGenerationSettings settings)
		{
			str = str ?? "";
			float scale = settings.scaleFactor > 0f ? settings.scaleFactor : 1f;
			int size = settings.fontSize > 0 ? settings.fontSize : 14;
			if (settings.resizeTextForBestFit)
			{
				size = settings.resizeTextMaxSize;
				while (size > settings.resizeTextMinSize && !Fits(Layout(str, settings, size * scale, scale), settings, size * scale, scale))
				{
					size--;
				}
			}
			List<Line> laid = Layout(str, settings, size * scale, scale);
			Place(str, laid, settings, size * scale, scale);
			return true;
		}

		struct Line
		{
			public int start;
			public int end;
			public float width;
		}

		static bool Fits(List<Line> laid, TextGenerationSettings s, float size, float scale)
		{
			float maxWidth = s.generationExtents.x * scale;
			return (s.generationExtents.y <= 0f || HeightOf(laid.Count, s, size) <= s.generationExtents.y * scale)
				&& (maxWidth <= 0f || laid.TrueForAll(l => l.width <= maxWidth));
		}

		static float HeightOf(int lineCount, TextGenerationSettings s, float size)
		{
			return lineCount == 0 ? 0f : size + (lineCount - 1) * size * s.lineSpacing;
		}

		/// <summary>Length of the rich-text tag starting at i, or 0 when no tag starts there.</summary>
		static int TagLength(string str, int i, bool richText)
		{
			if (!richText || str[i] != '<')
			{
				return 0;
			}
			int close = str.IndexOf('>', i);
			if (close < 0)
			{
				return 0;
			}
			int n = i + 1;
			if (n < close && str[n] == '/')
			{
				n++;
			}
			int nameEnd = n;
			while (nameEnd < close && char.IsLetter(str[nameEnd]))
			{
				nameEnd++;
			}
			return Array.IndexOf(tagNames, str.Substring(n, nameEnd - n).ToLowerInvariant()) >= 0 ? close - i + 1 : 0;
		}

		static float[] Advances(string str, bool richText, float advance)
		{
			float[] widths = new float[str.Length];
			for (int i = 0; i < str.Length; i++)
			{
				int tag = TagLength(str, i, richText);
				if (tag > 0)
				{
					i += tag - 1;
				}
				else if (str[i] != '\n')
				{
					widths[i] = advance;
				}
			}
			return widths;
		}

		static List<Line> Layout(string str, TextGenerationSettings s, float size, float scale)
		{
			float[] widths = Advances(str, s.richText, size * 0.5f);
			float maxWidth = s.horizontalOverflow == HorizontalWrapMode.Wrap && s.generationExtents.x > 0f ? s.generationExtents.x * scale : float.MaxValue;
			List<Line> result = new List<Line>();
			int start = 0;
			float width = 0f;
			int lastSpace = -1;
			for (int i = 0; i < str.Length; i++)
			{
				if (str[i] == '\n')
				{
					result.Add(new Line { start = start, end = i + 1, width = width });
					start = i + 1;
					width = 0f;
					lastSpace = -1;
					continue;
				}
				if (widths[i] > 0f && width + widths[i] > maxWidth && width > 0f)
				{
					int cut = lastSpace >= 0 ? lastSpace + 1 : i;
					result.Add(new Line { start = start, end = cut, width = Sum(widths, start, cut, str) });
					start = cut;
					width = Sum(widths, start, i, str);
					lastSpace = -1;
				}
				if (str[i] == ' ')
				{
					lastSpace = i;
				}
				width += widths[i];
			}
			result.Add(new Line { start = start, end = str.Length, width = width });
			return result;
		}

		/// <summary>Width of the characters from start to end, without trailing spaces.</summary>
		static float Sum(float[] widths, int start, int end, string str)
		{
			while (end > start && str[end - 1] == ' ')
			{
				end--;
			}
			float w = 0f;
			for (int i = start; i < end; i++)
			{
				w += widths[i];
			}
			return w;
		}

		void Place(string str, List<Line> laid, TextGenerationSettings s, float size, float scale)
		{
			float[] widths = Advances(str, s.richText, size * 0.5f);
			Vector2 extents = s.generationExtents * scale;
			int shown = laid.Count;
			if (s.verticalOverflow == VerticalWrapMode.Truncate && extents.y > 0f)
			{
				while (shown > 0 && HeightOf(shown, s, size) > extents.y + 0.001f)
				{
					shown--;
				}
			}
			float height = HeightOf(shown, s, size);
			int anchor = (int)s.textAnchor;
			float hAlign = (anchor % 3) * 0.5f;
			float vAlign = (anchor / 3) * 0.5f;
			float left = -s.pivot.x * extents.x;
			float top = (1f - s.pivot.y) * extents.y - (extents.y - height) * vAlign;
			float maxLine = 0f;
			float minX = float.MaxValue;
			m_Characters.Clear();
			m_Lines.Clear();
			m_Verts.Clear();
			for (int l = 0; l < shown; l++)
			{
				Line line = laid[l];
				float y = top - l * size * s.lineSpacing;
				float x = left + (extents.x - line.width) * hAlign;
				minX = Mathf.Min(minX, x);
				maxLine = Mathf.Max(maxLine, line.width);
				m_Lines.Add(new UILineInfo { startCharIdx = line.start, height = Mathf.RoundToInt(size), topY = y });
				for (int i = line.start; i < line.end; i++)
				{
					m_Characters.Add(new UICharInfo { cursorPos = new Vector2(x, y), charWidth = widths[i] });
					float right = x + (str[i] == ' ' ? 0f : widths[i]);
					AddQuad(x, y, right, widths[i] > 0f && str[i] != ' ' ? y - size : y, s.color);
					x += widths[i];
				}
			}
			Vector2 end = m_Lines.Count > 0 ? new Vector2(left + maxLine, top - height) : new Vector2(left, top);
			if (m_Characters.Count > 0)
			{
				end = m_Characters[m_Characters.Count - 1].cursorPos + new Vector2(m_Characters[m_Characters.Count - 1].charWidth, 0f);
			}
			m_Characters.Add(new UICharInfo { cursorPos = end, charWidth = 0f });
			m_Extents = new Rect(shown > 0 ? minX : left, top - height, maxLine, height);
		}

		void AddQuad(float x0, float y0, float x1, float y1, Color color)
		{
			UIVertex v = UIVertex.simpleVert;
			v.color = UIVertex.ToColor32(color);
			v.position = new Vector3(x0, y0);
			m_Verts.Add(v);
			v.position = new Vector3(x1, y0);
			m_Verts.Add(v);
			v.position = new Vector3(x1, y1);
			m_Verts.Add(v);
			v.position = new Vector3(x0, y1);
			m_Verts.Add(v);
		}
	}
}
