// Stand-in for the Unity engine's UI system: graphics (Text, Image, RawImage) that build their vertices in the canvas
// update, selectables whose events fire (Button, Toggle and its group, Slider, InputField, Dropdown), ScrollRect and the layout
// system.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

#pragma warning disable 0649

namespace UnityEngine.UI
{
	/// <summary>The canvas update: layout roots marked for rebuild, then graphics whose vertices are dirty. UIBehaviour's LateUpdate runs it.</summary>
	internal static class CanvasUpdateRegistry
	{
		static readonly List<RectTransform> layoutQueue = new List<RectTransform>();
		static readonly List<Graphic> graphicQueue = new List<Graphic>();
		static bool updating;

		internal static void RegisterLayout(RectTransform root)
		{
			if (!layoutQueue.Contains(root))
			{
				layoutQueue.Add(root);
			}
		}

		internal static void RegisterGraphic(Graphic graphic)
		{
			if (!graphicQueue.Contains(graphic))
			{
				graphicQueue.Add(graphic);
			}
		}

		/// <summary>
		/// Unity runs the canvas update from Canvas.willRenderCanvases, just before canvases
		/// render, rather than from a behaviour's LateUpdate.
		/// </summary>
		internal static void PerformUpdate()
		{
			if (updating || layoutQueue.Count == 0 && graphicQueue.Count == 0)
			{
				return;
			}
			updating = true;
			try
			{
				RectTransform[] roots = layoutQueue.ToArray();
				layoutQueue.Clear();
				foreach (RectTransform root in roots)
				{
					if (root != null && root.gameObject.activeInHierarchy)
					{
						LayoutRebuilder.Rebuild(root);
					}
				}
				Graphic[] graphics = graphicQueue.ToArray();
				graphicQueue.Clear();
				foreach (Graphic g in graphics)
				{
					if (g != null && g.IsActive())
					{
						g.UpdateGeometry();
					}
				}
			}
			finally
			{
				updating = false;
			}
		}
	}

	public interface IMeshModifier
	{
		void ModifyMesh(Mesh mesh);
		void ModifyMesh(VertexHelper verts);
	}

	/// <summary>The vertices and triangles that a graphic builds in OnPopulateMesh.</summary>
	public class VertexHelper
	{
		readonly List<UIVertex> m_Verts = new List<UIVertex>();
		readonly List<int> m_Indices = new List<int>();

		public int currentVertCount
		{
			get { return m_Verts.Count; }
		}

		public int currentIndexCount
		{
			get { return m_Indices.Count; }
		}

		public void Clear()
		{
			m_Verts.Clear();
			m_Indices.Clear();
		}

		public void PopulateUIVertex(ref UIVertex vertex, int i)
		{
			vertex = m_Verts[i];
		}

		public void SetUIVertex(UIVertex vertex, int i)
		{
			m_Verts[i] = vertex;
		}

		public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
		{
			UIVertex v = UIVertex.simpleVert;
			v.position = position;
			v.color = color;
			v.uv0 = uv0;
			m_Verts.Add(v);
		}

		public void AddVert(UIVertex v)
		{
			m_Verts.Add(v);
		}

		public void AddTriangle(int idx0, int idx1, int idx2)
		{
			m_Indices.Add(idx0);
			m_Indices.Add(idx1);
			m_Indices.Add(idx2);
		}

		public void AddUIVertexQuad(UIVertex[] verts)
		{
			int start = currentVertCount;
			for (int i = 0; i < 4; i++)
			{
				AddVert(verts[i]);
			}
			AddTriangle(start, start + 1, start + 2);
			AddTriangle(start + 2, start + 3, start);
		}
	}

	/// <summary>A UI element that draws: its color, material and raycast target, and its vertices rebuilt when dirty.</summary>
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		static Material s_DefaultUI;

		[SerializeField] protected Material m_Material;
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;

		public static Material defaultGraphicMaterial
		{
			// In this stub this is a material with a null shader, made once; Unity returns
			// Canvas.GetDefaultCanvasMaterial().
			get { return s_DefaultUI ?? (s_DefaultUI = new Material((Shader)null) { name = "Default UI Material" }); }
		}

		public virtual Color color
		{
			get { return m_Color; }
			set
			{
				if (m_Color != value)
				{
					m_Color = value;
					SetVerticesDirty();
				}
			}
		}

		public virtual bool raycastTarget
		{
			// Read-only in this stub; Unity's raycastTarget also has a setter.
			get { return m_RaycastTarget; }
		}

		public virtual Material defaultMaterial
		{
			get { return defaultGraphicMaterial; }
		}

		public virtual Material material
		{
			get { return m_Material != null ? m_Material : defaultMaterial; }
			set { m_Material = value; }
		}

		public virtual Texture mainTexture
		{
			// Null in this stub; Unity's Graphic returns a white texture here.
			get { return null; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		/// <summary>The nearest enabled canvas above the graphic.</summary>
		public Canvas canvas
		{
			get { return GetComponentsInParent<Canvas>().FirstOrDefault(c => c.isActiveAndEnabled); }
		}

		public virtual void SetAllDirty()
		{
			SetLayoutDirty();
			SetVerticesDirty();
		}

		public virtual void SetLayoutDirty()
		{
			if (IsActive())
			{
				LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
			}
		}

		public virtual void SetVerticesDirty()
		{
			if (IsActive())
			{
				CanvasUpdateRegistry.RegisterGraphic(this);
			}
		}

		/// <summary>Builds the vertices: OnPopulateMesh, then the IMeshModifier components of the object.</summary>
		internal void UpdateGeometry()
		{
			// The built vertices are dropped when this returns. Unity fills a mesh from them and
			// hands it to the CanvasRenderer, so in this stub nothing is drawn.
			VertexHelper vh = new VertexHelper();
			OnPopulateMesh(vh);
			foreach (IMeshModifier modifier in GetComponents<IMeshModifier>())
			{
				if (!(modifier is Behaviour b) || b.isActiveAndEnabled)
				{
					modifier.ModifyMesh(vh);
				}
			}
		}

		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			Rect r = rectTransform.rect;
			Color32 c = UIVertex.ToColor32(color);
			vh.Clear();
			vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
			vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}

		/// <summary>Whether a pointer may hit the graphic: no enabled CanvasGroup above it blocks raycasts.</summary>
		public virtual bool Raycast(Vector2 sp, Camera eventCamera)
		{
			// Here only enabled CanvasGroups decide, and sp is unused. Unity returns false at once
			// for a graphic that is not active and enabled. It also asks the other
			// ICanvasRaycastFilter components on the path, such as an Image with an alpha hit
			// threshold.
			bool ignoreParentGroups = false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
				{
					if (group.enabled && !ignoreParentGroups)
					{
						if (!group.blocksRaycasts)
						{
							return false;
						}
						ignoreParentGroups = group.ignoreParentGroups;
					}
				}
				Canvas c = t.GetComponent<Canvas>();
				if (c != null && c.overrideSorting)
				{
					break;
				}
			}
			return true;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetAllDirty();
		}

		protected override void OnDisable()
		{
			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
			base.OnDisable();
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	/// <summary>Text laid out by a TextGenerator in the rectangle of its RectTransform.</summary>
	public class Text : MaskableGraphic, ILayoutElement
	{
		[SerializeField] Font m_Font;
		[SerializeField] int m_FontSize = 14;
		[SerializeField] FontStyle m_FontStyle;
		[SerializeField] bool m_BestFit;
		[SerializeField] int m_MinSize = 10;
		[SerializeField] int m_MaxSize = 40;
		[SerializeField] TextAnchor m_Alignment;
		[SerializeField] bool m_RichText = true;
		[SerializeField] HorizontalWrapMode m_HorizontalOverflow;
		[SerializeField] VerticalWrapMode m_VerticalOverflow;
		[SerializeField] float m_LineSpacing = 1f;
		[SerializeField] protected string m_Text = "";

		[NonSerialized] TextGenerator drawn;
		[NonSerialized] TextGenerator measured;

		public virtual string text
		{
			get { return m_Text; }
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					if (string.IsNullOrEmpty(m_Text))
					{
						return;
					}
					m_Text = "";
					SetVerticesDirty();
				}
				else if (m_Text != value)
				{
					m_Text = value;
					SetVerticesDirty();
					SetLayoutDirty();
				}
			}
		}

		/// <summary>The generator that laid the text out for drawing: its characters and lines are those shown.</summary>
		public TextGenerator cachedTextGenerator
		{
			get { return drawn ?? (drawn = new TextGenerator()); }
		}

		/// <summary>The generator that measures the text for the layout.</summary>
		public TextGenerator cachedTextGeneratorForLayout
		{
			get { return measured ?? (measured = new TextGenerator()); }
		}

		void Changed()
		{
			SetVerticesDirty();
			SetLayoutDirty();
		}

		public Font font
		{
			get { return m_Font; }
			set { m_Font = value; Changed(); }
		}

		public int fontSize
		{
			get { return m_FontSize; }
			set { m_FontSize = value; Changed(); }
		}

		public FontStyle fontStyle
		{
			get { return m_FontStyle; }
			set { m_FontStyle = value; Changed(); }
		}

		public bool resizeTextForBestFit
		{
			get { return m_BestFit; }
			set { m_BestFit = value; Changed(); }
		}

		public int resizeTextMinSize
		{
			get { return m_MinSize; }
			set { m_MinSize = value; Changed(); }
		}

		public int resizeTextMaxSize
		{
			get { return m_MaxSize; }
			set { m_MaxSize = value; Changed(); }
		}

		public TextAnchor alignment
		{
			get { return m_Alignment; }
			set { m_Alignment = value; Changed(); }
		}

		public bool supportRichText
		{
			get { return m_RichText; }
			set { m_RichText = value; Changed(); }
		}

		public HorizontalWrapMode horizontalOverflow
		{
			get { return m_HorizontalOverflow; }
			set { m_HorizontalOverflow = value; Changed(); }
		}

		public VerticalWrapMode verticalOverflow
		{
			get { return m_VerticalOverflow; }
			set { m_VerticalOverflow = value; Changed(); }
		}

		public float lineSpacing
		{
			get { return m_LineSpacing; }
			set { m_LineSpacing = value; Changed(); }
		}

		public float pixelsPerUnit
		{
			get
			{
				Canvas c = canvas;
				// Unity uses the canvas scale only for dynamic fonts. For a font that is not
				// dynamic it returns font.fontSize divided by fontSize, or 1 when either is not
				// positive.
				return c != null && c.scaleFactor > 0f ? c.scaleFactor : 1f;
			}
		}

		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			return new TextGenerationSettings
			{
				generationExtents = extents,
				font = m_Font,
				fontSize = m_FontSize,
				fontStyle = m_FontStyle,
				resizeTextForBestFit = m_BestFit,
				resizeTextMinSize = m_MinSize,
				resizeTextMaxSize = m_MaxSize,
				textAnchor = m_Alignment,
				scaleFactor = pixelsPerUnit,
				color = color,
				pivot = rectTransform.pivot,
				richText = m_RichText,
				lineSpacing = m_LineSpacing,
				horizontalOverflow = m_HorizontalOverflow,
				verticalOverflow = m_VerticalOverflow
			};
		}

		protected override void OnPopulateMesh(VertexHelper toFill)
		{
			Rect r = rectTransform.rect;
			cachedTextGenerator.Populate(m_Text, GetGenerationSettings(new Vector2(r.width, r.height)));
			IList<UIVertex> verts = cachedTextGenerator.verts;
			float unitsPerPixel = 1f / pixelsPerUnit;
			UIVertex[] quad = new UIVertex[4];
			toFill.Clear();
			for (int i = 0; i < verts.Count; i++)
			{
				int k = i & 3;
				quad[k] = verts[i];
				quad[k].position *= unitsPerPixel;
				if (k == 3)
				{
					toFill.AddUIVertexQuad(quad);
				}
			}
		}

		// Layout: the text wants the width of its lines unwrapped and the height they take wrapped in its own width; it asks
		// for no minimum and no share of spare room.

		public void CalculateLayoutInputHorizontal()
		{
		}

		public void CalculateLayoutInputVertical()
		{
		}

		public float preferredWidth => Measure(false);
		public float preferredHeight => Measure(true);
		public float minWidth => 0f;
		public float minHeight => 0f;
		public float flexibleWidth => -1f;
		public float flexibleHeight => -1f;
		public int layoutPriority => 0;

		/// <summary>The text's height wrapped in its width, or its width unwrapped, in canvas units.</summary>
		float Measure(bool height)
		{
			TextGenerator generator = cachedTextGeneratorForLayout;
			float pixels = height
				? generator.GetPreferredHeight(m_Text, GetGenerationSettings(new Vector2(rectTransform.rect.width, 0f)))
				: generator.GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero));
			return pixels / pixelsPerUnit;
		}
	}

	/// <summary>Shows a sprite; overrideSprite, when set, is shown instead. Its preferred size is the sprite's.</summary>
	public class Image : MaskableGraphic, ILayoutElement
	{
		[SerializeField] Sprite m_Sprite;
		[NonSerialized] Sprite m_OverrideSprite;
		[SerializeField] float m_FillAmount = 1f;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set
			{
				if (m_Sprite != value)
				{
					m_Sprite = value;
					SetAllDirty();
				}
			}
		}

		public Sprite overrideSprite
		{
			get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; }
			set
			{
				if (m_OverrideSprite != value)
				{
					m_OverrideSprite = value;
					SetAllDirty();
				}
			}
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set
			{
				// Image does not override OnPopulateMesh, so it builds the full rect with 0..1 UVs
				// whatever the fill amount or sprite. Unity's Image draws the sprite's UVs and,
				// for filled images, only the filled part.
				float clamped = Mathf.Clamp01(value);
				if (m_FillAmount != clamped)
				{
					m_FillAmount = clamped;
					SetVerticesDirty();
				}
			}
		}

		public override Texture mainTexture
		{
			get
			{
				Sprite s = overrideSprite;
				// Null when there is no sprite; Unity then gives the material's main texture, or a
				// white texture.
				return s != null ? s.texture : null;
			}
		}

		public virtual void CalculateLayoutInputHorizontal()
		{
		}

		public virtual void CalculateLayoutInputVertical()
		{
		}

		public virtual float minWidth
		{
			get { return 0f; }
		}

		public virtual float preferredWidth
		{
			// Unity divides the sprite's size by the image's pixelsPerUnit. Here the raw sprite
			// rect size is used, so the two agree only when that ratio is 1.
			get { return overrideSprite != null ? overrideSprite.rect.width : 0f; }
		}

		public virtual float flexibleWidth
		{
			get { return -1f; }
		}

		public virtual float minHeight
		{
			get { return 0f; }
		}

		public virtual float preferredHeight
		{
			get { return overrideSprite != null ? overrideSprite.rect.height : 0f; }
		}

		public virtual float flexibleHeight
		{
			get { return -1f; }
		}

		public virtual int layoutPriority
		{
			get { return 0; }
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;
		[SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture
		{
			get { return m_Texture; }
			set
			{
				if (m_Texture != value)
				{
					m_Texture = value;
					SetVerticesDirty();
				}
			}
		}

		public Rect uvRect
		{
			get { return m_UVRect; }
			set
			{
				// The stored uvRect never reaches the vertices here, since RawImage builds the
				// base quad; Unity maps the quad's UVs to uvRect.
				m_UVRect = value;
				SetVerticesDirty();
			}
		}

		public override Texture mainTexture
		{
			get { return m_Texture; }
		}
	}

	/// <summary>Hands pointer hits on the graphics of its canvas to the event system; the last drawn graphic is on top.</summary>
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster
	{
		internal override void Raycast(Vector2 position, List<RaycastResult> hits)
		{
			Canvas c = GetComponent<Canvas>();
			if (c == null || !c.isActiveAndEnabled)
			{
				return;
			}
			Camera cam = c.renderMode == RenderMode.ScreenSpaceOverlay ? null : c.worldCamera;
			Graphic[] graphics = GetComponentsInChildren<Graphic>();
			// Hits keep the order of GetComponentsInChildren, and drawOrder is that index; Unity
			// sorts a canvas's hits by graphic depth, topmost first.
			for (int i = 0; i < graphics.Length; i++)
			{
				Graphic g = graphics[i];
				if (g.raycastTarget && g.IsActive() && g.canvas == c && RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, position, cam) && g.Raycast(position, cam))
				{
					RectTransformUtility.ScreenPointToWorldPointInRectangle(g.rectTransform, position, cam, out Vector3 point);
					hits.Add(new RaycastResult { gameObject = g.gameObject, worldPosition = point, camera = cam, layer = c.sortingOrder, drawOrder = i });
				}
			}
		}
	}

	/// <summary>A control that can be made non-interactable (a CanvasGroup above it can too); a left press selects it.</summary>
	public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
	{
		[SerializeField] bool m_Interactable = true;

		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				if (m_Interactable == value)
				{
					return;
				}
				m_Interactable = value;
				EventSystem system = EventSystem.current;
				if (!value && system != null && system.currentSelectedGameObject == gameObject)
				{
					system.SetSelectedGameObject(null);
				}
			}
		}

		public virtual bool IsInteractable()
		{
			if (!m_Interactable)
			{
				return false;
			}
			for (Transform t = transform; t != null; t = t.parent)
			{
				foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
				{
					if (group.enabled && !group.interactable)
					{
						return false;
					}
					if (group.enabled && group.ignoreParentGroups)
					{
						return true;
					}
				}
			}
			return true;
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsInteractable() && EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(gameObject);
			}
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
		}
	}

	/// <summary>A left click on the button, while it is active and interactable, fires onClick.</summary>
	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
			{
				m_OnClick.Invoke();
			}
		}
	}

	/// <summary>
	/// An on/off switch: a left click on it, while it is active and interactable, flips isOn; each change of isOn fires
	/// onValueChanged. In an active group, a toggle that comes on turns the group's others off, and the one on stays on.
	/// </summary>
	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		public ToggleEvent onValueChanged = new ToggleEvent();

		[SerializeField] bool m_IsOn;
		[SerializeField] ToggleGroup m_Group;

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn != value)
				{
					m_IsOn = value;
					// This stub has no allowSwitchOff, so a group acts like Unity's with it off.
					// Turning the group's only on toggle off puts it back on, and onValueChanged
					// fires with true.
					if (m_Group != null && m_Group.isActiveAndEnabled && IsActive() && (m_IsOn || !m_Group.AnyTogglesOn()))
					{
						m_IsOn = true;
						m_Group.NotifyToggleOn(this);
					}
					onValueChanged.Invoke(m_IsOn);
				}
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (m_Group != null)
			{
				m_Group.RegisterToggle(this);
				if (m_IsOn)
				{
					m_Group.NotifyToggleOn(this);
				}
			}
		}

		protected override void OnDisable()
		{
			if (m_Group != null)
			{
				m_Group.UnregisterToggle(this);
			}
			base.OnDisable();
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
			{
				isOn = !m_IsOn;
			}
		}
	}

	/// <summary>The enabled toggles that name it as their group, of which at most one is on.</summary>
	public class ToggleGroup : UIBehaviour
	{
		readonly List<Toggle> toggles = new List<Toggle>();

		internal void RegisterToggle(Toggle toggle)
		{
			if (!toggles.Contains(toggle))
			{
				toggles.Add(toggle);
			}
		}

		internal void UnregisterToggle(Toggle toggle)
		{
			toggles.Remove(toggle);
		}

		internal void NotifyToggleOn(Toggle toggle)
		{
			// Unity throws an ArgumentException when the toggle is not in the group; this stub
			// does not check.
			foreach (Toggle other in toggles.ToArray())
			{
				if (other != toggle)
				{
					other.isOn = false;
				}
			}
		}

		internal bool AnyTogglesOn()
		{
			return toggles.Exists(toggle => toggle.isOn);
		}
	}

	/// <summary>
	/// A value kept between minValue and maxValue, and whole where wholeNumbers is set; each change fires onValueChanged. A left press or drag on the slider,
	/// while it is interactable, sets the value from where the pointer is along the slider's width, minValue at its left.
	/// </summary>
	public class Slider : Selectable, IDragHandler
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] float m_Value;
		[SerializeField] bool m_WholeNumbers;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged
		{
			get { return m_OnValueChanged; }
		}

		public float minValue
		{
			get { return m_MinValue; }
			set
			{
				m_MinValue = value;
				this.value = m_Value;
			}
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set
			{
				m_MaxValue = value;
				this.value = m_Value;
			}
		}

		/// <summary>Whether the value is rounded to a whole number, after it is clamped to the range.</summary>
		public bool wholeNumbers
		{
			get { return m_WholeNumbers; }
			set
			{
				m_WholeNumbers = value;
				this.value = m_Value;
			}
		}

		public float value
		{
			get { return m_Value; }
			set
			{
				float inRange = Mathf.Clamp(value, m_MinValue, m_MaxValue);
				if (m_WholeNumbers)
				{
					inRange = Mathf.Round(inRange);
				}
				if (inRange != m_Value)
				{
					m_Value = inRange;
					m_OnValueChanged.Invoke(inRange);
				}
			}
		}

		void FollowPointer(PointerEventData eventData)
		{
			RectTransform area = (RectTransform)transform;
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable() && area.rect.width > 0f
				&& RectTransformUtility.ScreenPointToLocalPointInRectangle(area, eventData.position, eventData.pressEventCamera, out Vector2 local))
			{
				value = Mathf.Lerp(m_MinValue, m_MaxValue, (local.x - area.rect.xMin) / area.rect.width);
			}
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);
			FollowPointer(eventData);
		}

		public void OnDrag(PointerEventData eventData)
		{
			FollowPointer(eventData);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// Unity also rounds the value here when wholeNumbers is set. This stub only clamps, so
			// a stored 2.4 stays 2.4 until the value is set again.
			m_Value = Mathf.Clamp(m_Value, m_MinValue, m_MaxValue);
		}
	}

	/// <summary>Scrolls its content inside the viewport; the normalized positions run from 0 (left, bottom) to 1 (right, top).</summary>
	public class ScrollRect : UIBehaviour
	{
		/// <summary>
		/// In this stub only the normalized position setters move the content. Unity's ScrollRect
		/// also drags and wheel-scrolls it, keeps it within its movement type and drives
		/// scrollbars.
		/// </summary>
		[SerializeField] RectTransform m_Content;
		[SerializeField] RectTransform m_Viewport;

		public RectTransform content
		{
			get { return m_Content; }
			set { m_Content = value; }
		}

		public RectTransform viewport
		{
			get { return m_Viewport; }
			set { m_Viewport = value; }
		}

		RectTransform ViewRect
		{
			get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; }
		}

		/// <summary>The minimum and size of the view and of the content (grown to the view's size around its pivot) along an axis, in view space.</summary>
		void GetBounds(int axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize)
		{
			Rect view = ViewRect.rect;
			viewMin = axis == 0 ? view.xMin : view.yMin;
			viewSize = axis == 0 ? view.width : view.height;
			Vector3[] corners = new Vector3[4];
			m_Content.GetWorldCorners(corners);
			Matrix4x4 toView = ViewRect.worldToLocalMatrix;
			float min = float.MaxValue;
			float max = float.MinValue;
			foreach (Vector3 corner in corners)
			{
				Vector3 p = toView.MultiplyPoint3x4(corner);
				float v = axis == 0 ? p.x : p.y;
				min = Mathf.Min(min, v);
				max = Mathf.Max(max, v);
			}
			contentMin = min;
			contentSize = max - min;
			float excess = viewSize - contentSize;
			if (excess > 0f)
			{
				contentMin -= excess * m_Content.pivot[axis];
				contentSize = viewSize;
			}
		}

		float GetNormalizedPosition(int axis)
		{
			GetBounds(axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize);
			if (contentSize <= viewSize)
			{
				return viewMin > contentMin ? 1f : 0f;
			}
			return (viewMin - contentMin) / (contentSize - viewSize);
		}

		void SetNormalizedPosition(float value, int axis)
		{
			LayoutRebuilder.ForceRebuildLayoutImmediate(m_Content);
			GetBounds(axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize);
			float hidden = contentSize - viewSize;
			float move = viewMin - value * hidden - contentMin;
			Vector3 local = m_Content.localPosition;
			if (Mathf.Abs(move) > 0.01f)
			{
				if (axis == 0)
				{
					local.x += move;
				}
				else
				{
					local.y += move;
				}
				m_Content.localPosition = local;
			}
		}

		public float horizontalNormalizedPosition
		{
			get { return GetNormalizedPosition(0); }
			set { SetNormalizedPosition(value, 0); }
		}

		public float verticalNormalizedPosition
		{
			get { return GetNormalizedPosition(1); }
			set { SetNormalizedPosition(value, 1); }
		}
	}

	/// <summary>A text field. Setting text fires onValueChanged; selecting it activates it, and deselecting, DeactivateInputField or
	/// Return or Enter pressed while it is active fires onEndEdit.</summary>
	public class InputField : Selectable, IPointerClickHandler
	{
		public enum ContentType
		{
			Standard,
			Autocorrected,
			IntegerNumber,
			DecimalNumber,
			Alphanumeric,
			Name,
			EmailAddress,
			Password,
			Pin,
			Custom
		}

		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		[SerializeField] protected Text m_TextComponent;
		[SerializeField] protected Graphic m_Placeholder;
		[SerializeField] ContentType m_ContentType;
		[SerializeField] int m_CharacterLimit;
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		[SerializeField] protected string m_Text = "";

		[NonSerialized] bool m_AllowInput;

		public Graphic placeholder
		{
			get { return m_Placeholder; }
		}

		public SubmitEvent onEndEdit
		{
			get { return m_OnEndEdit; }
		}

		public OnChangeEvent onValueChanged
		{
			get { return m_OnValueChanged; }
		}

		public bool isFocused
		{
			get { return m_AllowInput; }
		}

		public string text
		{
			get { return m_Text; }
			set
			{
				// In this stub the content type only masks the label. Unity also drops characters
				// the content type forbids, such as letters in an IntegerNumber field.
				value = value ?? "";
				if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit)
				{
					value = value.Substring(0, m_CharacterLimit);
				}
				if (m_Text == value)
				{
					return;
				}
				m_Text = value;
				UpdateLabel();
				m_OnValueChanged.Invoke(m_Text);
			}
		}

		void UpdateLabel()
		{
			if (m_TextComponent != null)
			{
				m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin ? new string('*', m_Text.Length) : m_Text;
			}
			if (m_Placeholder != null)
			{
				m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
			}
		}

		public void ActivateInputField()
		{
			if (IsActive() && IsInteractable())
			{
				// Focus is immediate here; Unity defers activation to the next LateUpdate, so its
				// isFocused turns true a frame later.
				m_AllowInput = true;
			}
		}

		public void DeactivateInputField()
		{
			if (!m_AllowInput)
			{
				return;
			}
			m_AllowInput = false;
			m_OnEndEdit.Invoke(m_Text);
		}

		void Update()
		{
			// Typed characters are never added here; Unity inserts them into the text while the
			// field is focused.
			if (m_AllowInput && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
			{
				DeactivateInputField();
			}
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			ActivateInputField();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			base.OnDeselect(eventData);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				ActivateInputField();
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			UpdateLabel();
		}

		protected override void OnDisable()
		{
			DeactivateInputField();
			base.OnDisable();
		}
	}

	/// <summary>
	/// A choice among options; setting value clamps it, shows the option in the caption and fires onValueChanged. A left
	/// click, while it is active and interactable, shows the list over everything: a copy of the template (kept inactive)
	/// beside it, whose first toggle is the item, copied once for each option one below another, the chosen one on; a
	/// click on an item picks its option and hides the list, a click elsewhere hides it.
	/// </summary>
	public class Dropdown : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] string m_Text;
			[SerializeField] Sprite m_Image;

			public OptionData()
			{
			}

			public OptionData(string text)
			{
				m_Text = text;
			}

			public string text
			{
				get { return m_Text; }
			}

			public Sprite image
			{
				get { return m_Image; }
			}
		}

		[Serializable]
		public class OptionDataList
		{
			[SerializeField] List<OptionData> m_Options = new List<OptionData>();

			public List<OptionData> options
			{
				get { return m_Options; }
			}
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int>
		{
		}

		[SerializeField] Text m_CaptionText;
		[SerializeField] Image m_CaptionImage;
		[SerializeField] int m_Value;
		[SerializeField] OptionDataList m_Options = new OptionDataList();
		[SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();
		[SerializeField] RectTransform m_Template;
		[NonSerialized] GameObject m_Dropdown;
		[NonSerialized] GameObject m_Blocker;

		public RectTransform template
		{
			get { return m_Template; }
			set { m_Template = value; }
		}

		public Text captionText
		{
			get { return m_CaptionText; }
		}

		public List<OptionData> options
		{
			get { return m_Options.options; }
		}

		public DropdownEvent onValueChanged
		{
			get { return m_OnValueChanged; }
		}

		public int value
		{
			get { return m_Value; }
			set
			{
				if (value == m_Value || options.Count == 0)
				{
					return;
				}
				m_Value = Mathf.Clamp(value, 0, options.Count - 1);
				RefreshShownValue();
				m_OnValueChanged.Invoke(m_Value);
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				Show();
			}
		}

		public void Show()
		{
			// A template without a Toggle just returns here; Unity logs an error for a template it
			// cannot use.
			if (!IsActive() || !IsInteractable() || m_Dropdown != null || m_Template == null || m_Template.GetComponentInChildren<Toggle>(true) == null)
			{
				return;
			}
			m_Dropdown = Instantiate(m_Template.gameObject, m_Template.parent);
			m_Dropdown.name = "Dropdown List";
			Canvas list = m_Dropdown.AddComponent<Canvas>();
			list.overrideSorting = true;
			list.sortingOrder = 30000;
			m_Dropdown.AddComponent<GraphicRaycaster>();
			m_Dropdown.SetActive(true);
			Toggle item = m_Dropdown.GetComponentInChildren<Toggle>(true);
			for (int i = 0; i < options.Count; i++)
			{
				Toggle row = Instantiate(item, item.transform.parent);
				row.name = "Item " + i + ": " + options[i].text;
				// Rows are only offset by the item's height. Unity also sizes the list to fit the
				// items and moves it to stay inside the canvas.
				row.transform.localPosition = item.transform.localPosition - new Vector3(0, i * ((RectTransform)item.transform).rect.height, 0);
				Text label = row.GetComponentInChildren<Text>(true);
				if (label != null)
				{
					label.text = options[i].text;
				}
				row.isOn = i == m_Value;
				int index = i;
				row.onValueChanged.AddListener(on => { value = index; Hide(); });
				row.gameObject.SetActive(true);
			}
			item.gameObject.SetActive(false);

			Transform root = GetComponentsInParent<Canvas>().Last().transform;
			m_Blocker = new GameObject("Blocker");
			RectTransform area = m_Blocker.AddComponent<RectTransform>();
			area.SetParent(root, false);
			area.anchorMin = Vector2.zero;
			area.anchorMax = Vector2.one;
			area.sizeDelta = Vector2.zero;
			Canvas behind = m_Blocker.AddComponent<Canvas>();
			behind.overrideSorting = true;
			behind.sortingOrder = 29999;
			m_Blocker.AddComponent<GraphicRaycaster>();
			m_Blocker.AddComponent<Image>();
			m_Blocker.AddComponent<Button>().onClick.AddListener(Hide);
		}

		public void Hide()
		{
			if (m_Dropdown != null)
			{
				// Unity fades the list out over 0.15 seconds before destroying it and reselects
				// the dropdown. This stub destroys it at once and selects nothing.
				Destroy(m_Dropdown);
			}
			if (m_Blocker != null)
			{
				Destroy(m_Blocker);
			}
			m_Dropdown = m_Blocker = null;
		}

		protected override void OnDisable()
		{
			Hide();
			base.OnDisable();
		}

		public void RefreshShownValue()
		{
			OptionData data = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)] : new OptionData();
			if (m_CaptionText != null)
			{
				m_CaptionText.text = data.text ?? "";
			}
			if (m_CaptionImage != null)
			{
				m_CaptionImage.sprite = data.image;
				m_CaptionImage.enabled = data.image != null;
			}
		}

		public void AddOptions(List<string> options)
		{
			this.options.AddRange(options.Select(s => new OptionData(s)));
			RefreshShownValue();
		}

		public void ClearOptions()
		{
			options.Clear();
			m_Value = 0;
			RefreshShownValue();
		}

		protected override void Start()
		{
			base.Start();
			RefreshShownValue();
		}
	}

	public interface ILayoutElement
	{
		void CalculateLayoutInputHorizontal();
		void CalculateLayoutInputVertical();
		float minWidth { get; }
		float preferredWidth { get; }
		float flexibleWidth { get; }
		float minHeight { get; }
		float preferredHeight { get; }
		float flexibleHeight { get; }
		int layoutPriority { get; }
	}

	public interface ILayoutController
	{
		void SetLayoutHorizontal();
		void SetLayoutVertical();
	}

	public interface ILayoutGroup : ILayoutController
	{
	}

	public interface ILayoutIgnorer
	{
		bool ignoreLayout { get; }
	}

	/// <summary>
	/// An object's layout sizes come from its enabled layout elements that give one (0 or more): those of the highest
	/// layoutPriority among them decide, the largest of theirs counting; a size that none gives is 0.
	/// </summary>
	internal static class LayoutUtility
	{
		internal static List<T> Enabled<T>(RectTransform rect)
		{
			return rect.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>().ToList();
		}

		static float Size(RectTransform rect, Func<ILayoutElement, float> size)
		{
			return Enabled<ILayoutElement>(rect)
				.Select(e => new KeyValuePair<int, float>(e.layoutPriority, size(e)))
				.Where(given => given.Value >= 0f)
				.GroupBy(given => given.Key, given => given.Value)
				.OrderByDescending(level => level.Key)
				.Select(level => level.Max())
				.FirstOrDefault();
		}

		internal static float GetMinSize(RectTransform rect, int axis)
		{
			return Size(rect, e => axis == 0 ? e.minWidth : e.minHeight);
		}

		/// <summary>The preferred size, never below the minimum.</summary>
		internal static float GetPreferredSize(RectTransform rect, int axis)
		{
			return Mathf.Max(GetMinSize(rect, axis), Size(rect, e => axis == 0 ? e.preferredWidth : e.preferredHeight));
		}
	}

	/// <summary>
	/// Rebuilds layouts: the layout elements compute their sizes from the leaves up, then the layout controllers size and
	/// place their children from the root down, first horizontally, then vertically.
	/// </summary>
	public static class LayoutRebuilder
	{
		/// <summary>Rebuilds the topmost layout group above rect at the next canvas update.</summary>
		public static void MarkLayoutForRebuild(RectTransform rect)
		{
			if (rect == null)
			{
				return;
			}
			RectTransform root = rect;
			for (RectTransform parent = root.parent as RectTransform; parent != null && LayoutUtility.Enabled<ILayoutGroup>(parent).Count > 0; parent = parent.parent as RectTransform)
			{
				root = parent;
			}
			if (root == rect && LayoutUtility.Enabled<ILayoutController>(rect).Count == 0)
			{
				return;
			}
			CanvasUpdateRegistry.RegisterLayout(root);
		}

		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
			if (layoutRoot != null)
			{
				Rebuild(layoutRoot);
			}
		}

		internal static void Rebuild(RectTransform root)
		{
			Calculate(root, e => e.CalculateLayoutInputHorizontal());
			Control(root, c => c.SetLayoutHorizontal());
			Calculate(root, e => e.CalculateLayoutInputVertical());
			Control(root, c => c.SetLayoutVertical());
		}

		static void Calculate(RectTransform rect, Action<ILayoutElement> action)
		{
			if (rect == null)
			{
				return;
			}
			if (LayoutUtility.Enabled<ILayoutGroup>(rect).Count > 0)
			{
				for (int i = 0; i < rect.childCount; i++)
				{
					Calculate(rect.GetChild(i) as RectTransform, action);
				}
			}
			foreach (ILayoutElement e in LayoutUtility.Enabled<ILayoutElement>(rect))
			{
				action(e);
			}
		}

		static void Control(RectTransform rect, Action<ILayoutController> action)
		{
			if (rect == null)
			{
				return;
			}
			List<ILayoutController> controllers = LayoutUtility.Enabled<ILayoutController>(rect);
			if (controllers.Count == 0)
			{
				return;
			}
			// Controllers run in component order here; Unity runs self-controllers, such as a
			// ContentSizeFitter, before the other controllers of an object.
			foreach (ILayoutController c in controllers)
			{
				action(c);
			}
			for (int i = 0; i < rect.childCount; i++)
			{
				Control(rect.GetChild(i) as RectTransform, action);
			}
		}
	}

	/// <summary>Overrides the layout sizes of its object; -1 leaves a size to the other layout elements.</summary>
	public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
	{
		[SerializeField] bool m_IgnoreLayout;
		[SerializeField] float m_MinWidth = -1f;
		[SerializeField] float m_MinHeight = -1f;
		[SerializeField] float m_PreferredWidth = -1f;
		[SerializeField] float m_PreferredHeight = -1f;
		[SerializeField] float m_FlexibleWidth = -1f;
		[SerializeField] float m_FlexibleHeight = -1f;
		[SerializeField] int m_LayoutPriority = 1;

		float Set(float value)
		{
			LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
			return value;
		}

		public virtual bool ignoreLayout
		{
			get { return m_IgnoreLayout; }
			set { m_IgnoreLayout = value; Set(0f); }
		}

		public virtual float minWidth
		{
			get { return m_MinWidth; }
			set { m_MinWidth = Set(value); }
		}

		public virtual float minHeight
		{
			get { return m_MinHeight; }
			set { m_MinHeight = Set(value); }
		}

		public virtual float preferredWidth
		{
			get { return m_PreferredWidth; }
			set { m_PreferredWidth = Set(value); }
		}

		public virtual float preferredHeight
		{
			get { return m_PreferredHeight; }
			set { m_PreferredHeight = Set(value); }
		}

		public virtual float flexibleWidth
		{
			get { return m_FlexibleWidth; }
			set { m_FlexibleWidth = Set(value); }
		}

		public virtual float flexibleHeight
		{
			get { return m_FlexibleHeight; }
			set { m_FlexibleHeight = Set(value); }
		}

		public virtual int layoutPriority
		{
			get { return m_LayoutPriority; }
			set { m_LayoutPriority = value; Set(0f); }
		}

		public virtual void CalculateLayoutInputHorizontal()
		{
		}

		public virtual void CalculateLayoutInputVertical()
		{
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			Set(0f);
		}

		protected override void OnDisable()
		{
			Set(0f);
			base.OnDisable();
		}
	}

	/// <summary>
	/// A layout group: it lays out the active children of its object that do not ignore layout, and its own layout sizes
	/// are the room those children need.
	/// </summary>
	public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
	{
		protected Vector2 neededMin;
		protected Vector2 neededPreferred;

		protected RectTransform rectTransform => transform as RectTransform;

		protected IEnumerable<RectTransform> Children()
		{
			foreach (Transform child in rectTransform)
			{
				if (child is RectTransform rect && child.gameObject.activeInHierarchy
					&& !LayoutUtility.Enabled<ILayoutIgnorer>(rect).Any(ignorer => ignorer.ignoreLayout))
				{
					yield return rect;
				}
			}
		}

		public abstract void CalculateLayoutInputHorizontal();
		public abstract void CalculateLayoutInputVertical();
		public abstract void SetLayoutHorizontal();
		public abstract void SetLayoutVertical();

		public virtual float minWidth => neededMin.x;
		public virtual float preferredWidth => neededPreferred.x;
		/// <summary>
		/// Unity reports the children's total flexible width here, and likewise their flexible
		/// height below, rather than -1.
		/// </summary>
		public virtual float flexibleWidth => -1f;
		public virtual float minHeight => neededMin.y;
		public virtual float preferredHeight => neededPreferred.y;
		public virtual float flexibleHeight => -1f;
		public virtual int layoutPriority => 0;

		protected override void OnEnable()
		{
			base.OnEnable();
			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
		}

		protected override void OnDisable()
		{
			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
			base.OnDisable();
		}

		/// <summary>A change of the children's order lays them out anew.</summary>
		protected virtual void OnTransformChildrenChanged()
		{
			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
		}
	}

	/// <summary>
	/// Lays the children out one after another along its axis, each as long as it prefers; when the group is shorter
	/// than that, every child gives up the same share of the length it has above its minimum. Across the axis the sizes
	/// are left to the children, and the group needs the largest of theirs.
	/// </summary>
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		protected void CalcAlongAxis(int axis, bool isVertical)
		{
			bool along = axis == (isVertical ? 1 : 0);
			float min = 0f, preferred = 0f;
			foreach (RectTransform child in Children())
			{
				float childMin = LayoutUtility.GetMinSize(child, axis), childPreferred = LayoutUtility.GetPreferredSize(child, axis);
				min = along ? min + childMin : Mathf.Max(min, childMin);
				preferred = along ? preferred + childPreferred : Mathf.Max(preferred, childPreferred);
			}
			neededMin[axis] = min;
			neededPreferred[axis] = preferred;
		}

		/// <summary>Along the axis the children go from the left edge rightwards, or from the top edge downwards.</summary>
		protected void SetChildrenAlongAxis(int axis, bool isVertical)
		{
			// Across the axis Unity's group, with child control on by default, also sizes and
			// aligns the children; this stub leaves them alone.
			if (axis != (isVertical ? 1 : 0))
			{
				return;
			}
			float extra = neededPreferred[axis] - neededMin[axis];
			float length = axis == 0 ? rectTransform.rect.width : rectTransform.rect.height;
			// Capping share at 1 keeps children at their preferred size in a longer group. Unity
			// hands that spare length out by flexible size and adds padding, spacing and child
			// alignment.
			float share = extra > 0f ? Mathf.Clamp01((length - neededMin[axis]) / extra) : 1f;
			float edge = axis == 0 ? 0f : 1f;
			float start = 0f;
			foreach (RectTransform child in Children())
			{
				float min = LayoutUtility.GetMinSize(child, axis);
				float size = min + (LayoutUtility.GetPreferredSize(child, axis) - min) * share;
				Vector2 anchorMin = child.anchorMin, anchorMax = child.anchorMax, sizeDelta = child.sizeDelta, position = child.anchoredPosition;
				anchorMin[axis] = anchorMax[axis] = edge;
				sizeDelta[axis] = size;
				position[axis] = axis == 0 ? start + size * child.pivot.x : -(start + size * (1f - child.pivot.y));
				child.anchorMin = anchorMin;
				child.anchorMax = anchorMax;
				child.sizeDelta = sizeDelta;
				child.anchoredPosition = position;
				start += size;
			}
		}
	}

	/// <summary>Puts the children side by side from the left edge.</summary>
	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		public override void CalculateLayoutInputHorizontal()
		{
			CalcAlongAxis(0, false);
		}

		public override void CalculateLayoutInputVertical()
		{
			CalcAlongAxis(1, false);
		}

		public override void SetLayoutHorizontal()
		{
			SetChildrenAlongAxis(0, false);
		}

		public override void SetLayoutVertical()
		{
			SetChildrenAlongAxis(1, false);
		}
	}

	/// <summary>Puts the children one under another from the top edge.</summary>
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		public override void CalculateLayoutInputHorizontal()
		{
			CalcAlongAxis(0, true);
		}

		public override void CalculateLayoutInputVertical()
		{
			CalcAlongAxis(1, true);
		}

		public override void SetLayoutHorizontal()
		{
			SetChildrenAlongAxis(0, true);
		}

		public override void SetLayoutVertical()
		{
			SetChildrenAlongAxis(1, true);
		}
	}
}
