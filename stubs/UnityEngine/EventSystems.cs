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

	public interface ISubmitHandler : IEventSystemHandler
	{
		void OnSubmit(BaseEventData eventData);
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left,
			Right,
			Middle
		}

		GameObject m_PointerPress;

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public List<GameObject> hovered = new List<GameObject>();

		public GameObject pointerEnter { get; set; }
		public GameObject lastPress { get; private set; }
		public GameObject pointerDrag { get; set; }
		public RaycastResult pointerCurrentRaycast { get; set; }
		public RaycastResult pointerPressRaycast { get; set; }
		public bool eligibleForClick { get; set; }
		public int pointerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public float clickTime { get; set; }
		public int clickCount { get; set; }
		public bool useDragThreshold { get; set; }
		public bool dragging { get; set; }
		public InputButton button { get; set; }

		public GameObject pointerPress
		{
			get { return m_PointerPress; }
			set
			{
				if (m_PointerPress != value)
				{
					lastPress = m_PointerPress;
					m_PointerPress = value;
				}
			}
		}

		public Camera pressEventCamera
		{
			get { return pointerPressRaycast.module != null ? pointerPressRaycast.module.eventCamera : null; }
		}

		public bool IsPointerMoving()
		{
			return delta.sqrMagnitude > 0f;
		}
	}

	public struct RaycastResult
	{
		GameObject m_GameObject;

		public BaseRaycaster module;
		public float index;
		public int depth;
		public int sortingOrder;
		public Vector3 worldPosition;

		public GameObject gameObject
		{
			get { return m_GameObject; }
			set { m_GameObject = value; }
		}
	}

	/// <summary>Calls handler interfaces on the enabled components of an object.</summary>
	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static T ValidateEventData<T>(BaseEventData data) where T : class
		{
			if (!(data is T))
			{
				throw new ArgumentException(string.Format("Invalid type: {0} passed to event expecting {1}", data.GetType(), typeof(T)));
			}
			return data as T;
		}

		public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));
		public static EventFunction<IDropHandler> dropHandler { get; } = (h, d) => h.OnDrop(ValidateEventData<PointerEventData>(d));
		public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
		public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);

		/// <summary>The components of an active object that implement T and are enabled (components that cannot be disabled always count).</summary>
		static List<T> GetEventList<T>(GameObject go) where T : IEventSystemHandler
		{
			List<T> results = new List<T>();
			if (go == null || !go.activeInHierarchy)
			{
				return results;
			}
			foreach (Component c in go.GetComponents<Component>())
			{
				if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled))
				{
					results.Add(handler);
				}
			}
			return results;
		}

		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			List<T> handlers = GetEventList<T>(target);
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
			return handlers.Count > 0;
		}

		/// <summary>Goes up from root to the first object that handles T, executes the event there and returns it.</summary>
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
			{
				if (Execute(t.gameObject, eventData, callbackFunction))
				{
					return t.gameObject;
				}
			}
			return null;
		}

		public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
		{
			return GetEventList<T>(go).Count > 0;
		}

		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
			{
				if (CanHandleEvent<T>(t.gameObject))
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
		static readonly List<EventSystem> systems = new List<EventSystem>();

		public int pixelDragThreshold = 5;

		[NonSerialized] GameObject m_CurrentSelected;
		[NonSerialized] BaseInputModule m_CurrentInputModule;
		[NonSerialized] bool m_SelectionGuard;

		public static EventSystem current
		{
			get
			{
				systems.RemoveAll(s => s == null);
				return systems.Count > 0 ? systems[0] : null;
			}
		}

		public GameObject currentSelectedGameObject
		{
			get { return m_CurrentSelected; }
		}

		public BaseInputModule currentInputModule
		{
			get { return m_CurrentInputModule; }
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		/// <summary>Sends deselect to the old selection and select to the new one.</summary>
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (m_SelectionGuard)
			{
				Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
				return;
			}
			m_SelectionGuard = true;
			if (selected != m_CurrentSelected)
			{
				ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
				m_CurrentSelected = selected;
				ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
			}
			m_SelectionGuard = false;
		}

		/// <summary>Asks every active raycaster for hits; the topmost comes first.</summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			foreach (BaseRaycaster raycaster in BaseRaycaster.all.ToArray())
			{
				if (raycaster != null && raycaster.IsActive())
				{
					raycaster.Raycast(eventData, raycastResults);
				}
			}
			raycastResults.Sort((a, b) => a.sortingOrder != b.sortingOrder ? b.sortingOrder.CompareTo(a.sortingOrder)
				: a.depth != b.depth ? b.depth.CompareTo(a.depth)
				: a.index.CompareTo(b.index));
		}

		/// <summary>Takes the first active input module of this object when none is running.</summary>
		internal void UpdateModules()
		{
			if (m_CurrentInputModule != null && m_CurrentInputModule.IsActive())
			{
				return;
			}
			m_CurrentInputModule = GetComponents<BaseInputModule>().FirstOrDefault(m => m.IsActive());
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			systems.Add(this);
			UpdateModules();
		}

		protected override void OnDisable()
		{
			m_CurrentInputModule = null;
			systems.Remove(this);
			base.OnDisable();
		}

		protected virtual void Update()
		{
			if (current != this)
			{
				return;
			}
			UpdateModules();
			if (m_CurrentInputModule != null)
			{
				m_CurrentInputModule.Process();
			}
		}
	}

	/// <summary>Finds what lies under a pointer. Enabled raycasters register themselves.</summary>
	public abstract class BaseRaycaster : UIBehaviour
	{
		internal static readonly List<BaseRaycaster> all = new List<BaseRaycaster>();

		public abstract Camera eventCamera { get; }

		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

		protected override void OnEnable()
		{
			base.OnEnable();
			all.Add(this);
		}

		protected override void OnDisable()
		{
			all.Remove(this);
			base.OnDisable();
		}
	}

	/// <summary>Hits the colliders under the pointer through its camera; UI results come before these.</summary>
	public class PhysicsRaycaster : BaseRaycaster
	{
		public override Camera eventCamera
		{
			get { return GetComponent<Camera>(); }
		}

		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			Camera cam = eventCamera;
			if (cam != null && Physics.Raycast(cam.ScreenPointToRay(eventData.position), out RaycastHit hit, cam.farClipPlane, cam.cullingMask))
			{
				resultAppendList.Add(new RaycastResult
				{
					gameObject = hit.collider.gameObject,
					module = this,
					index = resultAppendList.Count,
					sortingOrder = int.MinValue,
					worldPosition = hit.point
				});
			}
		}
	}

	public abstract class BaseInputModule : UIBehaviour
	{
		[NonSerialized] protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();

		public EventSystem eventSystem
		{
			get { return GetComponent<EventSystem>(); }
		}

		public abstract void Process();

		protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
		{
			foreach (RaycastResult r in candidates)
			{
				if (r.gameObject != null)
				{
					return r;
				}
			}
			return new RaycastResult();
		}

		static GameObject FindCommonRoot(GameObject a, GameObject b)
		{
			if (a == null || b == null)
			{
				return null;
			}
			for (Transform t = a.transform; t != null; t = t.parent)
			{
				if (b.transform.IsChildOf(t))
				{
					return t.gameObject;
				}
			}
			return null;
		}

		/// <summary>Sends exit to the objects the pointer left and enter to those it entered, up to their common parent.</summary>
		protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
		{
			if (newEnterTarget == null || currentPointerData.pointerEnter == null)
			{
				foreach (GameObject h in currentPointerData.hovered.ToArray())
				{
					ExecuteEvents.Execute(h, currentPointerData, ExecuteEvents.pointerExitHandler);
				}
				currentPointerData.hovered.Clear();
				if (newEnterTarget == null)
				{
					currentPointerData.pointerEnter = null;
					return;
				}
			}
			if (currentPointerData.pointerEnter == newEnterTarget)
			{
				return;
			}
			GameObject commonRoot = FindCommonRoot(currentPointerData.pointerEnter, newEnterTarget);
			if (currentPointerData.pointerEnter != null)
			{
				for (Transform t = currentPointerData.pointerEnter.transform; t != null; t = t.parent)
				{
					if (commonRoot != null && commonRoot.transform == t)
					{
						break;
					}
					ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerExitHandler);
					currentPointerData.hovered.Remove(t.gameObject);
				}
			}
			currentPointerData.pointerEnter = newEnterTarget;
			for (Transform t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t.parent)
			{
				ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerEnterHandler);
				currentPointerData.hovered.Add(t.gameObject);
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			EventSystem system = eventSystem;
			if (system != null && system.isActiveAndEnabled)
			{
				system.UpdateModules();
			}
		}

		protected override void OnDisable()
		{
			EventSystem system = eventSystem;
			if (system != null && system.isActiveAndEnabled)
			{
				system.UpdateModules();
			}
			base.OnDisable();
		}
	}

	public abstract class PointerInputModule : BaseInputModule
	{
		public const int kMouseLeftId = -1;
		public const int kMouseRightId = -2;
		public const int kMouseMiddleId = -3;

		[NonSerialized] protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

		/// <summary>Gets the pointer's data, creating it when asked; returns whether it was created.</summary>
		protected bool GetPointerData(int id, out PointerEventData data, bool create)
		{
			if (!m_PointerData.TryGetValue(id, out data) && create)
			{
				data = new PointerEventData(eventSystem) { pointerId = id };
				m_PointerData.Add(id, data);
				return true;
			}
			return false;
		}
	}

	/// <summary>Reads the mouse from Input each frame and sends enter, exit, down, up, click, drag and drop events.</summary>
	public class StandaloneInputModule : PointerInputModule
	{
		public override void Process()
		{
			PointerEventData left = GetMouseData();
			ProcessPress(left, 0);
			HandlePointerExitAndEnter(left, left.pointerCurrentRaycast.gameObject);
			ProcessDrag(left);
			for (int button = 1; button < 3; button++)
			{
				GetPointerData(button == 1 ? kMouseRightId : kMouseMiddleId, out PointerEventData data, true);
				data.position = left.position;
				data.delta = left.delta;
				data.pointerCurrentRaycast = left.pointerCurrentRaycast;
				data.pointerEnter = left.pointerEnter;
				data.button = (PointerEventData.InputButton)button;
				ProcessPress(data, button);
				ProcessDrag(data);
			}
		}

		PointerEventData GetMouseData()
		{
			bool created = GetPointerData(kMouseLeftId, out PointerEventData data, true);
			Vector2 pos = Input.mousePosition;
			if (created)
			{
				data.position = pos;
			}
			data.delta = pos - data.position;
			data.position = pos;
			data.button = PointerEventData.InputButton.Left;
			EventSystem system = eventSystem;
			if (system != null)
			{
				system.RaycastAll(data, m_RaycastResultCache);
			}
			data.pointerCurrentRaycast = FindFirstRaycast(m_RaycastResultCache);
			m_RaycastResultCache.Clear();
			return data;
		}

		void ProcessPress(PointerEventData data, int button)
		{
			GameObject over = data.pointerCurrentRaycast.gameObject;
			if (Input.GetMouseButtonDown(button))
			{
				data.eligibleForClick = true;
				data.delta = Vector2.zero;
				data.dragging = false;
				data.useDragThreshold = true;
				data.pressPosition = data.position;
				data.pointerPressRaycast = data.pointerCurrentRaycast;
				EventSystem system = eventSystem;
				if (system != null && ExecuteEvents.GetEventHandler<ISelectHandler>(over) != system.currentSelectedGameObject)
				{
					system.SetSelectedGameObject(null, data);
				}
				GameObject pressed = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
				float time = Time.unscaledTime;
				if (pressed == data.lastPress && time - data.clickTime < 0.3f)
				{
					data.clickCount++;
				}
				else
				{
					data.clickCount = 1;
				}
				data.pointerPress = pressed;
				data.clickTime = time;
				data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
			}
			if (Input.GetMouseButtonUp(button))
			{
				ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
				GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
				if (data.pointerPress == clickHandler && data.eligibleForClick)
				{
					ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
				}
				else if (data.pointerDrag != null && data.dragging)
				{
					ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.dropHandler);
				}
				data.eligibleForClick = false;
				data.pointerPress = null;
				if (data.pointerDrag != null && data.dragging)
				{
					ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
				}
				data.dragging = false;
				data.pointerDrag = null;
				if (button == 0 && over != data.pointerEnter)
				{
					HandlePointerExitAndEnter(data, null);
					HandlePointerExitAndEnter(data, over);
				}
			}
		}

		void ProcessDrag(PointerEventData data)
		{
			if (!data.IsPointerMoving() || data.pointerDrag == null)
			{
				return;
			}
			EventSystem system = eventSystem;
			float threshold = system != null ? system.pixelDragThreshold : 0f;
			if (!data.dragging && (!data.useDragThreshold || (data.position - data.pressPosition).sqrMagnitude >= threshold * threshold))
			{
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
				data.dragging = true;
			}
			if (data.dragging)
			{
				if (data.pointerPress != data.pointerDrag)
				{
					ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
					data.eligibleForClick = false;
					data.pointerPress = null;
				}
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
			}
		}
	}
}
