// Stand-in for the Unity engine's event system: UIBehaviour, EventSystem, event data, handler interfaces, ExecuteEvents,
// raycasters and the standalone input module that turns the mouse (Input) into pointer events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
	/// <summary>Base of the UI components. Its LateUpdate runs the canvas update (layout and mesh rebuilds).</summary>
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake()
		{
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void Start()
		{
		}

		protected virtual void OnDisable()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		void LateUpdate()
		{
			UI.CanvasUpdateRegistry.PerformUpdate();
		}

		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}

	public interface IEventSystemHandler
	{
	}

	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IBeginDragHandler : IEventSystemHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}

	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}

	public interface IEndDragHandler : IEventSystemHandler
	{
		void OnEndDrag(PointerEventData eventData);
	}

	public interface IDropHandler : IEventSystemHandler
	{
		void OnDrop(PointerEventData eventData);
	}

	public interface ISelectHandler : IEventSystemHandler
	{
		void OnSelect(BaseEventData eventData);
	}

	public interface IDeselectHandler : IEventSystemHandler
	{
		void OnDeselect(BaseEventData eventData);
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}

	/// <summary>One mouse button's pointer: where it is and what it moved by this frame, what lies under it, and the press it holds.</summary>
	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left,
			Right,
			Middle
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public InputButton button { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public RaycastResult pointerCurrentRaycast { get; set; }
		/// <summary>Where the button went down, and the object that took the press (null once a drag took it over).</summary>
		public Vector2 pressPosition { get; set; }
		public GameObject pointerPress { get; internal set; }
		public GameObject pointerDrag { get; set; }
		/// <summary>Presses in a quick row on the same object: 2 on a double click.</summary>
		public int clickCount { get; set; }

		internal Camera pressCamera;
		internal bool clickPending;
		internal bool dragging;
		internal GameObject previousPress;
		internal float previousPressTime;

		public Camera pressEventCamera
		{
			get { return pressCamera; }
		}

		public bool IsPointerMoving()
		{
			return delta.sqrMagnitude > 0f;
		}
	}

	/// <summary>What a raycaster found under a pointer: the object, the point hit, and where it lies in the drawing order.</summary>
	public struct RaycastResult
	{
		public GameObject gameObject;
		public Vector3 worldPosition;
		internal Camera camera;
		/// <summary>The canvas's sorting order (lowest for the scene's colliders), then the drawing order inside it: higher is nearer.</summary>
		internal int layer;
		internal int drawOrder;
	}

	/// <summary>Calls handler interfaces on the enabled components of an object.</summary>
	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IDropHandler> dropHandler { get; } = (h, d) => h.OnDrop(ValidateEventData<PointerEventData>(d));

		internal static readonly EventFunction<IPointerEnterHandler> enter = (h, d) => h.OnPointerEnter((PointerEventData)d);
		internal static readonly EventFunction<IPointerExitHandler> exit = (h, d) => h.OnPointerExit((PointerEventData)d);
		internal static readonly EventFunction<IPointerDownHandler> down = (h, d) => h.OnPointerDown((PointerEventData)d);
		internal static readonly EventFunction<IPointerUpHandler> up = (h, d) => h.OnPointerUp((PointerEventData)d);
		internal static readonly EventFunction<IBeginDragHandler> beginDrag = (h, d) => h.OnBeginDrag((PointerEventData)d);
		internal static readonly EventFunction<IDragHandler> drag = (h, d) => h.OnDrag((PointerEventData)d);
		internal static readonly EventFunction<IEndDragHandler> endDrag = (h, d) => h.OnEndDrag((PointerEventData)d);
		internal static readonly EventFunction<ISelectHandler> select = (h, d) => h.OnSelect(d);
		internal static readonly EventFunction<IDeselectHandler> deselect = (h, d) => h.OnDeselect(d);

		/// <summary>The event data as the handler's kind; another kind is a fault of the caller.</summary>
		public static T ValidateEventData<T>(BaseEventData data) where T : class
		{
			T typed = data as T;
			if (typed == null)
			{
				throw new ArgumentException("The event needs " + typeof(T).Name + ", not " + data.GetType().Name);
			}
			return typed;
		}

		/// <summary>The handlers of T on an active object: its components that implement T, if they are enabled or cannot be disabled.</summary>
		static T[] Handlers<T>(GameObject go) where T : IEventSystemHandler
		{
			if (go == null || !go.activeInHierarchy)
			{
				return new T[0];
			}
			return go.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>().ToArray();
		}

		/// <summary>Calls each handler of T on the object (an exception in one is logged, the others still run); true if there was one.</summary>
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			T[] handlers = Handlers<T>(target);
			foreach (T handler in handlers)
			{
				try
				{
					functor(handler, eventData);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			return handlers.Length > 0;
		}

		/// <summary>Sends the event to the object or else its nearest parent that handles T; returns that object, or null.</summary>
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			GameObject handler = GetEventHandler<T>(root);
			Execute(handler, eventData, callbackFunction);
			return handler;
		}

		/// <summary>The object or its nearest parent that handles T, or null.</summary>
		internal static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
			{
				if (Handlers<T>(t.gameObject).Length > 0)
				{
					return t.gameObject;
				}
			}
			return null;
		}
	}

	/// <summary>Holds the selection and runs the input module of its object each frame. The first one enabled is current.</summary>
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

		[NonSerialized] GameObject selected;
		[NonSerialized] bool changingSelection;

		public static EventSystem current
		{
			get
			{
				enabledSystems.RemoveAll(s => s == null);
				return enabledSystems.FirstOrDefault();
			}
		}

		public GameObject currentSelectedGameObject
		{
			get { return selected; }
		}

		/// <summary>The first active input module on the system's object.</summary>
		public BaseInputModule currentInputModule
		{
			get { return isActiveAndEnabled ? GetComponents<BaseInputModule>().FirstOrDefault(m => m.IsActive()) : null; }
		}

		/// <summary>Sends deselect to the old selection and select to the new one. A change asked for by one of those handlers is refused.</summary>
		public void SetSelectedGameObject(GameObject selected)
		{
			if (changingSelection)
			{
				Debug.LogError("Selection of " + selected + " refused: the selection is changing already.");
				return;
			}
			if (selected == this.selected)
			{
				return;
			}
			changingSelection = true;
			BaseEventData data = new BaseEventData(this);
			ExecuteEvents.Execute(this.selected, data, ExecuteEvents.deselect);
			this.selected = selected;
			ExecuteEvents.Execute(selected, data, ExecuteEvents.select);
			changingSelection = false;
		}

		/// <summary>What the enabled raycasters find at the screen point, the nearest first: null objects when nothing is there.</summary>
		internal RaycastResult RaycastFirst(Vector2 position)
		{
			List<RaycastResult> hits = new List<RaycastResult>();
			foreach (BaseRaycaster raycaster in BaseRaycaster.enabledRaycasters.ToArray())
			{
				if (raycaster != null && raycaster.IsActive())
				{
					raycaster.Raycast(position, hits);
				}
			}
			return hits.OrderByDescending(h => h.layer).ThenByDescending(h => h.drawOrder).FirstOrDefault(h => h.gameObject != null);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			enabledSystems.Add(this);
		}

		protected override void OnDisable()
		{
			enabledSystems.Remove(this);
			base.OnDisable();
		}

		protected virtual void Update()
		{
			if (current == this)
			{
				currentInputModule?.Process();
			}
		}
	}

	/// <summary>Finds what lies under a pointer. Enabled raycasters register themselves.</summary>
	public abstract class BaseRaycaster : UIBehaviour
	{
		internal static readonly List<BaseRaycaster> enabledRaycasters = new List<BaseRaycaster>();

		/// <summary>Adds what lies under the screen point to hits.</summary>
		internal abstract void Raycast(Vector2 position, List<RaycastResult> hits);

		protected override void OnEnable()
		{
			base.OnEnable();
			enabledRaycasters.Add(this);
		}

		protected override void OnDisable()
		{
			enabledRaycasters.Remove(this);
			base.OnDisable();
		}
	}

	/// <summary>Hits the colliders under the pointer through its camera; UI results come before these.</summary>
	public class PhysicsRaycaster : BaseRaycaster
	{
		internal override void Raycast(Vector2 position, List<RaycastResult> hits)
		{
			Camera cam = GetComponent<Camera>();
			if (cam != null && Physics.Raycast(cam.ScreenPointToRay(position), out RaycastHit hit, cam.farClipPlane, cam.cullingMask))
			{
				hits.Add(new RaycastResult { gameObject = hit.collider.gameObject, worldPosition = hit.point, camera = cam, layer = int.MinValue });
			}
		}
	}

	public abstract class BaseInputModule : UIBehaviour
	{
		internal EventSystem eventSystem
		{
			get { return GetComponent<EventSystem>(); }
		}

		public abstract void Process();
	}

	/// <summary>Keeps a PointerEventData for each mouse button, by the button's number.</summary>
	public abstract class PointerInputModule : BaseInputModule
	{
		public const int kMouseLeftId = 0;

		[NonSerialized] readonly Dictionary<int, PointerEventData> pointers = new Dictionary<int, PointerEventData>();

		/// <summary>The pointer of the button; a new one (when create is set) starts where the mouse is.</summary>
		protected void GetPointerData(int id, out PointerEventData data, bool create)
		{
			if (!pointers.TryGetValue(id, out data) && create)
			{
				data = new PointerEventData(eventSystem) { button = (PointerEventData.InputButton)id, position = Input.mousePosition };
				pointers.Add(id, data);
			}
		}
	}

	/// <summary>
	/// Reads the mouse from Input each frame. The objects under it get enter and exit as it comes and goes; for each button
	/// the object pressed gets down and up, and click when the button comes up over it, its count going up for quick presses
	/// on the same object; a press that moves a few pixels becomes a drag (begin, drag, drop where it ends, end).
	/// </summary>
	public class StandaloneInputModule : PointerInputModule
	{
		const float doubleClickSeconds = 0.3f;
		const float dragStartPixels = 5f;

		[NonSerialized] List<GameObject> hovered = new List<GameObject>();

		public override void Process()
		{
			Vector2 mouse = Input.mousePosition;
			RaycastResult under = eventSystem.RaycastFirst(mouse);
			for (int button = 0; button < 3; button++)
			{
				GetPointerData(button, out PointerEventData pointer, true);
				pointer.delta = mouse - pointer.position;
				pointer.position = mouse;
				pointer.pointerCurrentRaycast = under;
				if (Input.GetMouseButtonDown(button))
				{
					Press(pointer, under);
				}
				if (Input.GetMouseButtonUp(button))
				{
					Release(pointer, under.gameObject);
				}
				if (button == kMouseLeftId)
				{
					Hover(pointer, under.gameObject);
				}
				Drag(pointer);
			}
		}

		void Press(PointerEventData pointer, RaycastResult under)
		{
			GameObject target = under.gameObject;
			pointer.delta = Vector2.zero;
			pointer.pressPosition = pointer.position;
			pointer.pressCamera = under.camera;
			pointer.dragging = false;
			// A press anywhere but on the selected object drops the selection; a selectable takes it in its OnPointerDown.
			if (ExecuteEvents.GetEventHandler<ISelectHandler>(target) != eventSystem.currentSelectedGameObject)
			{
				eventSystem.SetSelectedGameObject(null);
			}
			GameObject pressed = ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.down) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
			float now = Time.unscaledTime;
			bool again = pressed == pointer.previousPress && now - pointer.previousPressTime < doubleClickSeconds;
			pointer.clickCount = again ? pointer.clickCount + 1 : 1;
			pointer.previousPress = pressed;
			pointer.previousPressTime = now;
			pointer.pointerPress = pressed;
			pointer.clickPending = true;
			pointer.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
		}

		void Release(PointerEventData pointer, GameObject target)
		{
			ExecuteEvents.Execute(pointer.pointerPress, pointer, ExecuteEvents.up);
			if (pointer.clickPending && pointer.pointerPress == ExecuteEvents.GetEventHandler<IPointerClickHandler>(target))
			{
				ExecuteEvents.Execute(pointer.pointerPress, pointer, ExecuteEvents.pointerClickHandler);
			}
			else if (pointer.dragging)
			{
				ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.dropHandler);
			}
			pointer.clickPending = false;
			pointer.pointerPress = null;
			if (pointer.dragging)
			{
				ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.endDrag);
			}
			pointer.dragging = false;
			pointer.pointerDrag = null;
		}

		/// <summary>The object under the pointer and its parents are hovered: those no longer under it get exit, the new ones enter, the deepest first.</summary>
		void Hover(PointerEventData pointer, GameObject target)
		{
			List<GameObject> now = new List<GameObject>();
			for (Transform t = target != null ? target.transform : null; t != null; t = t.parent)
			{
				now.Add(t.gameObject);
			}
			foreach (GameObject left in hovered.Where(go => !now.Contains(go)).ToArray())
			{
				ExecuteEvents.Execute(left, pointer, ExecuteEvents.exit);
			}
			foreach (GameObject entered in now.Where(go => !hovered.Contains(go)).ToArray())
			{
				ExecuteEvents.Execute(entered, pointer, ExecuteEvents.enter);
			}
			hovered = now;
		}

		void Drag(PointerEventData pointer)
		{
			if (pointer.pointerDrag == null || !pointer.IsPointerMoving())
			{
				return;
			}
			if (!pointer.dragging)
			{
				if ((pointer.position - pointer.pressPosition).magnitude < dragStartPixels)
				{
					return;
				}
				ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.beginDrag);
				pointer.dragging = true;
				// The drag takes the press over from another object: that one gets up and no click.
				if (pointer.pointerPress != pointer.pointerDrag)
				{
					ExecuteEvents.Execute(pointer.pointerPress, pointer, ExecuteEvents.up);
					pointer.clickPending = false;
					pointer.pointerPress = null;
				}
			}
			ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.drag);
		}
	}
}
