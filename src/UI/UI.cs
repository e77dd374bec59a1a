/*
 * Runs a small retained-mode UI on Unity: UIMain is a singleton MonoBehaviour that polls the mouse
 * every Update, hit-tests the stage and queues mouse events into reusable records, which are then
 * run at the end of that Update. Objects receive events through EventDispatcher, which maps
 * integer event IDs to arrays of handlers, while EventBase carries the target and the stop flags
 * as the event moves up a parent chain. UICamera calls UIMain.Draw after its camera renders. Draw
 * raises the enter-frame event on the stage, walks the object tree and batches drawable objects
 * that share a material into pooled meshes, flushing a batch whenever the material changes or
 * borders are drawn. UIAtlasManager holds the atlases found under UIMain, and its Init runs in
 * Awake before any atlas lookup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UI {
	/// <summary>
	/// UIMain reuses one instance per event kind, so every field below is reset or overwritten each
	/// time the event is run.
	/// </summary>
	public class EventBase {
		public readonly int eventID;

		public object eventData;

		/// <summary>
		/// Stops the walk to the next object in ExecuteEvent(List), but lets the remaining
		/// listeners on the current object still run.
		/// </summary>
		private bool _cancelled;

		/// <summary>
		/// Checked by DispatchEvent before each listener, so it also cuts off the other handlers on
		/// the same object.
		/// </summary>
		internal bool _interrupted;

		public EventBase(int eventID) {
			this.eventID = eventID;
		}

		public UIObject target {
			get;
			private set;
		}

		public UIObject currentTarget {
			get;
			private set;
		}

		public void StopPropagation() {
			this._cancelled = true;
		}

		public void StopPropagationImmidiately() {
			this._interrupted = true;
			this._cancelled = true;
		}

		/// <summary>
		/// Runs on one object only, with no bubbling. _cancelled is left as it was because no
		/// further object follows.
		/// </summary>
		internal void ExecuteEvent(UIObject obj) {
			this.currentTarget = (this.target = obj);
			this._interrupted = false;
			obj.DispatchEvent(this);
		}

		/// <summary>
		/// Both flags are cleared first, so a stop requested during the previous use of this reused
		/// instance does not carry over. objects must not be empty, because objects[0] becomes
		/// target. AddFrameEvent always puts at least one object in the list.
		/// </summary>
		internal void ExecuteEvent(List<UIObject> objects) {
			this._cancelled = false;
			this._interrupted = false;
			this.target = objects[0];
			int i = 0;
			int count = objects.Count;
			while (i < count) {
				if (this._cancelled) {
					break;
				}
				this.currentTarget = objects[i];
				this.currentTarget.DispatchEvent(this);
				i++;
			}
		}
	}
	/// <summary>
	/// Handler arrays are replaced rather than edited, so a dispatch already looping over an array
	/// is unaffected by listeners added or removed during it. Such changes apply from the next
	/// dispatch.
	/// </summary>
	public abstract class EventDispatcher {
		private Dictionary<int, Action<EventBase>[]> _listeners = new Dictionary<int, Action<EventBase>[]>();

		protected EventDispatcher() {
		}

		/// <summary>
		/// Duplicates are not checked, so adding the same handler twice makes it run twice per
		/// dispatch.
		/// </summary>
		public virtual void AddEventListener(int eventID, Action<EventBase> handler) {
			Action<EventBase>[] array;
			if (this._listeners.TryGetValue(eventID, out array)) {
				int num = array.Length;
				Action<EventBase>[] array2 = new Action<EventBase>[num + 1];
				int i = 0;
				while (i < num) {
					array2[i] = array[i];
					i++;
				}
				array2[num] = handler;
				this._listeners[eventID] = array2;
				return;
			}
			array = new Action<EventBase>[1];
			array[0] = handler;
			this._listeners.Add(eventID, array);
		}

		/// <summary>
		/// Removes only the first matching entry. For example, [a,b,c] minus b finds index 1,
		/// copies a, then shifts c down to give [a,c]. An unknown handler or event ID does nothing.
		/// </summary>
		public virtual void RemoveEventListener(int eventID, Action<EventBase> handler) {
			Action<EventBase>[] array;
			if (this._listeners.TryGetValue(eventID, out array)) {
				int num = -1;
				int num2 = array.Length;
				for (int i = 0; i < num2; i++) {
					// Delegate == compares the target and the method, so a separately created
					// delegate for the same method still matches.
					if (array[i] == handler) {
						num = i;
						break;
					}
				}
				if (num < 0) {
					return;
				}
				// The last handler removes the key itself, so DispatchEvent finds no entry instead
				// of an empty array.
				if (num2 == 1) {
					this._listeners.Remove(eventID);
					return;
				}
				Action<EventBase>[] array2 = new Action<EventBase>[num2 - 1];
				for (int j = 0; j < num; j++) {
					array2[j] = array[j];
				}
				for (int k = num + 1; k < num2; k++) {
					array2[k - 1] = array[k];
				}
				this._listeners[eventID] = array2;
			}
		}

		/// <summary>
		/// _interrupted is not cleared here. The ExecuteEvent overloads reset it before
		/// dispatching.
		/// </summary>
		public virtual void DispatchEvent(EventBase e) {
			Action<EventBase>[] array;
			if (this._listeners.TryGetValue(e.eventID, out array)) {
				int i = 0;
				int num = array.Length;
				while (i < num) {
					if (e._interrupted) {
						break;
					}
					array[i](e);
					i++;
				}
			}
		}

		internal virtual void DestroyInternal() {
			this._listeners.Clear();
		}
	}
	public class MouseEvent : EventBase {
		public Vector2 mousePos;

		public MouseEvent(int eventID) : base(eventID) {
		}
	}
	/// <summary>
	/// Init must run before GetAtlas, AddAtlas or DestroyInternal, because each of them
	/// dereferences the static array.
	/// </summary>
	public class UIAtlasManager {
		private static UIAtlas[] atlases;

		public UIAtlasManager() {
		}

		internal static void Init(UIAtlas[] atlases) {
			UIAtlasManager.atlases = atlases;
			int i = 0;
			int num = atlases.Length;
			while (i < num) {
				atlases[i].Init();
				i++;
			}
		}

		/// <summary>
		/// Atlases are torn down in reverse order. After this call the manager is unusable until
		/// Init runs again.
		/// </summary>
		internal static void DestroyInternal() {
			for (int i = UIAtlasManager.atlases.Length - 1; i >= 0; i--) {
				UIAtlasManager.atlases[i].DestroyInternal();
			}
			UIAtlasManager.atlases = null;
		}

		/// <summary>
		/// Linear search that returns the first atlas with a matching ID, or null when none
		/// matches.
		/// </summary>
		public static UIAtlas GetAtlas(int atlasID) {
			int i = 0;
			int num = UIAtlasManager.atlases.Length;
			while (i < num) {
				UIAtlas uIAtlas = UIAtlasManager.atlases[i];
				if (uIAtlas.atlasID == atlasID) {
					return uIAtlas;
				}
				i++;
			}
			return null;
		}

		/// <summary>
		/// Returns the internal array itself, so writing to its elements changes the registry.
		/// </summary>
		public static UIAtlas[] GetAtlases() {
			return UIAtlasManager.atlases;
		}

		/// <summary>
		/// The new atlas is initialised before the enlarged array is published, so a lookup never
		/// returns an atlas whose frame table is unbuilt.
		/// </summary>
		public static void AddAtlas(UIAtlas atlas) {
			UIAtlas[] destinationArray = new UIAtlas[UIAtlasManager.atlases.Length + 1];
			int i = UIAtlasManager.atlases.Length - 1;
			while (i >= 0) {
				destinationArray[i] = UIAtlasManager.atlases[i];
				i--;
			}
			destinationArray[destinationArray.Length - 1] = atlas;
			atlas.Init();
			UIAtlasManager.atlases = destinationArray;
		}
	}
	public class UIFontManager {
		public UIFontManager() {
		}
	}
	public class UIAtlas : UnityEngine.MonoBehaviour {
		public Material material;

		public UIAtlasData atlasData;

		public int atlasID;

		private Dictionary<string, UIAtlasFrame> _frames;

		public bool zeroAlignment = true;

		public UIAtlas() {
		}

		/// <summary>
		/// Builds the name-to-frame table. Duplicate frame names make Dictionary.Add throw
		/// ArgumentException.
		/// </summary>
		internal void Init() {
			int num = this.atlasData.frames.Length;
			this._frames = new Dictionary<string, UIAtlasFrame>(num);
			for (int i = 0; i < num; i++) {
				UIAtlasFrame uIAtlasFrame = this.atlasData.frames[i];
				this._frames.Add(uIAtlasFrame.name, uIAtlasFrame);
			}
		}

		internal void DestroyInternal() {
			this.material = null;
			this.atlasData = null;
			this._frames = null;
		}

		/// <summary>
		/// Needs both the name and the size to match. Otherwise it falls back to the first font,
		/// which throws if the fonts array is empty.
		/// </summary>
		public UIFontData GetFontData(string fontName, int fontSize) {
			UIFontData[] array = this.atlasData.fonts;
			int num = array.Length;
			for (int i = 0; i < num; i++) {
				UIFontData uIFontData = array[i];
				if (uIFontData.name == fontName && uIFontData.size == fontSize) {
					return uIFontData;
				}
			}
			return array[0];
		}

		public bool HasImage(string name) {
			return this._frames.ContainsKey(name);
		}

		/// <summary>
		/// Throws KeyNotFoundException for an unknown name, so call HasImage first when the name
		/// may be absent.
		/// </summary>
		public UIAtlasFrame GetImageProperties(string name) {
			return this._frames[name];
		}

		/// <summary>
		/// Names are built as prefix + index + postfix with no zero padding. For example, prefix
		/// "run_", postfix ".png" and count 3 look up run_0.png, run_1.png and run_2.png.
		/// </summary>
		public UIAtlasFrame[] GetSheetImages(string prefix, string postfix, int count) {
			UIAtlasFrame[] array = new UIAtlasFrame[count];
			for (int i = 0; i < count; i++) {
				array[i] = this.GetImageProperties(prefix + i + postfix);
			}
			return array;
		}
	}
	public class UICamera : UnityEngine.MonoBehaviour {
		internal UIMain main;

		public UICamera() {
		}

		/// <summary>
		/// Unity calls this after the camera renders, so the UI is drawn on top. main is assigned
		/// in UIMain.Awake.
		/// </summary>
		private void OnPostRender() {
			this.main.Draw();
		}
	}
	public class UIMain : MonoBehaviour {
		private class EventRecord {
			public EventBase e;

			public List<UIObject> objects = new List<UIObject>();
		}

		/// <summary>
		/// Awake and IncreaseMeshBuffer use the literals 100 and 20, which match these two
		/// constants.
		/// </summary>
		private const int MESH_VERTEX_STEP = 100;

		private const int INIT_MESH_VERTEX_STEPS = 20;

		public static UIMain instance;

		public bool useZoom;

		public static float uiMainTime;

		/// <summary>
		/// A pool of records: entries below _eventsToExecute are queued for this frame, and later
		/// entries are spare.
		/// </summary>
		private List<UIMain.EventRecord> _events = new List<UIMain.EventRecord>();

		public int drawDepth = 100;

		private Material _lineMaterial;

		private Camera uiCamera;

		private UIStage _stage;

		public Transform normalCameraObject;

		internal float _screenScale;

		internal Vector2 _mousePosition;

		private bool _checkMouseEvents;

		private UIObject _leftMouseDownObject;

		/// <summary>
		/// Counts the queued records in _events for the current frame.
		/// </summary>
		private int _eventsToExecute;

		private bool _multiTouch;

		/// <summary>
		/// Objects currently under the pointer. New entries are appended from the stage inward, so
		/// the end of the list holds the deepest object.
		/// </summary>
		private List<UIObject> _mouseMoveUpTree = new List<UIObject>();

		private List<UIObject> _tempObjList = new List<UIObject>();

		/// <summary>
		/// The integer IDs given here are the keys that listeners register with through
		/// AddEventListener.
		/// </summary>
		private MouseEvent _leftMouseDownEvent = new MouseEvent(100);

		private MouseEvent _leftMouseUpEvent = new MouseEvent(101);

		private MouseEvent _leftMouseClickEvent = new MouseEvent(102);

		private MouseEvent _mouseMoveEvent = new MouseEvent(103);

		private MouseEvent _mouseOverEvent = new MouseEvent(104);

		private MouseEvent _mouseOutEvent = new MouseEvent(105);

		private EventBase _enterFrameEvent = new EventBase(115);

		private Material _currentMaterial;

		private int _cacheImageCount;

		private Mesh _mesh;

		private MeshRecord[] _meshes;

		private List<UIDrawAbleObject> _objectsToRender = new List<UIDrawAbleObject>();

		public int zoomWidth = 1024;

		public int zoomHeight = 768;

		public float screenScale {
			get {
				return this._screenScale;
			}
		}

		public UIStage stage {
			get {
				return this._stage;
			}
		}

		public Vector2 mousePosition {
			get {
				return this._mousePosition;
			}
		}

		protected void Awake() {
			// A second instance logs an error and returns before any setup, so it stays
			// uninitialised.
			if (UIMain.instance != null) {
				Debug.LogError("UIMain.Awake: Duplicate init");
				return;
			}
			UIMain.instance = this;
			Input.simulateMouseWithTouches = true;
			this._checkMouseEvents = true;
			this._mesh = new Mesh();
			this._mesh.MarkDynamic();
			UIAtlasManager.Init(base.GetComponentsInChildren<UIAtlas>());
			int num = Screen.width;
			int num2 = Screen.height;
			if (this.useZoom) {
				// Integer division picks the scale, and any factor above 1 is clamped to 2. For
				// example, 2560x1600 against 1024x768 gives min(2,2)=2 and a logical size of
				// 1280x800, 4096x3072 gives 4 and is then clamped to 2, and 1920x1080 gives 1.
				int num3 = Mathf.Min(num / this.zoomWidth, num2 / this.zoomHeight);
				if (num3 > 1) {
					Debug.Log("Retina x2 scale activated");
					num3 = 2;
					num /= num3;
					num2 /= num3;
				}
				else {
					num3 = 1;
				}
				this._screenScale = (float)num3;
			}
			else {
				this._screenScale = 1f;
			}
			this.uiCamera = this.normalCameraObject.gameObject.GetComponent<Camera>();
			this.uiCamera.clearFlags = CameraClearFlags.Depth;
			this.uiCamera.nearClipPlane = 0.3f;
			this.uiCamera.farClipPlane = 5000f;
			this.uiCamera.depth = (float)this.drawDepth;
			this.uiCamera.rect = new Rect(0f, 0f, 1f, 1f);
			this.uiCamera.orthographic = true;
			// An orthographic size of half the height, centred at (w/2, -h/2), makes the view span
			// x from 0 to w and y from 0 to -h. This is why DrawBorders negates y.
			this.uiCamera.orthographicSize = (float)(num2 / 2);
			this.uiCamera.transform.position = new Vector3((float)(num / 2), (float)(-num2 / 2), -10f);
			// A culling mask of 0 renders no scene objects, so only what OnPostRender draws
			// appears through this camera.
			this.uiCamera.cullingMask = 0;
			this.normalCameraObject.gameObject.AddComponent<UICamera>().main = this;
			this._lineMaterial = new Material(Shader.Find("Hidden/SolidColor"));
			// Record n is built with (n+1)*100-1, which is the largest image count that
			// RenderCache maps to index n. Record 0 gets 99, record 1 gets 199.
			this._meshes = new MeshRecord[20];
			for (int i = 0; i < 20; i++) {
				this._meshes[i] = new MeshRecord((i + 1) * 100 - 1);
			}
			this._stage = new UIStage(num, num2);
		}

		public void Destroy() {
			this._stage.DestroyInternal();
			this._stage = null;
			UIAtlasManager.DestroyInternal();
			UnityEngine.Object.Destroy(base.gameObject);
			UIMain.instance = null;
		}

		/// <summary>
		/// The record is reused, and only its event and object list are overwritten. When
		/// upExecuting is set, the object and then each _parent are added, target first, so the
		/// event bubbles toward the root.
		/// </summary>
		private void AddFrameEvent(EventBase e, UIObject obj, bool upExecuting) {
			if (obj == null) {
				Debug.LogException(new Exception("Null target"));
				return;
			}
			UIMain.EventRecord eventRecord;
			if (this._events.Count <= this._eventsToExecute) {
				eventRecord = new UIMain.EventRecord();
				this._events.Add(eventRecord);
			}
			else {
				eventRecord = this._events[this._eventsToExecute];
			}
			this._eventsToExecute++;
			eventRecord.e = e;
			if (upExecuting) {
				while (obj != null) {
					eventRecord.objects.Add(obj);
					obj = obj._parent;
				}
				return;
			}
			eventRecord.objects.Add(obj);
		}

		/// <summary>
		/// Runs the records in queue order, then clears each object list so the pooled record can
		/// be reused next frame.
		/// </summary>
		private void ExecuteFrameEvents() {
			for (int i = 0; i < this._eventsToExecute; i++) {
				UIMain.EventRecord eventRecord = this._events[i];
				eventRecord.e.ExecuteEvent(eventRecord.objects);
				eventRecord.objects.Clear();
			}
			this._eventsToExecute = 0;
		}

		protected void Update() {
			float realtimeSinceStartup = Time.realtimeSinceStartup;
			if (this._multiTouch) {
				if (Input.touchCount == 0) {
					this._multiTouch = false;
				}
			}
			else if (Input.touchCount > 1) {
				// A second touch ends any press with a mouse-up sent to the stage only, with no
				// click, and sends mouse-out to every hovered object except the stage. Mouse
				// handling then stays off until all touches are gone.
				this._multiTouch = true;
				if (this._leftMouseDownObject != null) {
					this._leftMouseUpEvent.mousePos = Vector2.zero;
					this.AddFrameEvent(this._leftMouseUpEvent, this._stage, false);
					this._leftMouseDownObject = null;
				}
				this._mouseOutEvent.mousePos = Vector2.zero;
				for (int i = this._mouseMoveUpTree.Count - 1; i >= 0; i--) {
					if (this._mouseMoveUpTree[i] != this._stage) {
						this.AddFrameEvent(this._mouseOutEvent, this._mouseMoveUpTree[i], false);
						this._mouseMoveUpTree.RemoveAt(i);
					}
				}
			}
			if (!this._multiTouch) {
				if (this._checkMouseEvents) {
					// Dividing by _screenScale converts device pixels to logical stage pixels.
					this._mousePosition = Input.mousePosition / this._screenScale;
					// Input uses a bottom-left origin, while the stage measures y downward from
					// the top.
					this._mousePosition.y = this._stage._stageHeight - this._mousePosition.y;
					UIObject uIObject = this._stage.HitTestPoint(this._mousePosition);
					if (Input.GetMouseButton(0)) {
						// The down event fires only on the transition into the pressed state, not
						// on every frame the button is held.
						if (this._leftMouseDownObject == null) {
							this._leftMouseDownEvent.mousePos = this._mousePosition;
							this.AddFrameEvent(this._leftMouseDownEvent, uIObject, true);
							this._leftMouseDownObject = uIObject;
							this._stage.focusObject = this._leftMouseDownObject;
						}
					}
					else if (this._leftMouseDownObject != null) {
						this._leftMouseUpEvent.mousePos = this._mousePosition;
						this.AddFrameEvent(this._leftMouseUpEvent, uIObject, true);
						// The click goes to the deepest common ancestor of the press and release
						// objects. For example, pressing on a button's icon and releasing on its
						// label sends the click to the button and then bubbles it upward.
						UIObject intersectionObject = this.GetIntersectionObject(this._leftMouseDownObject, uIObject);
						if (intersectionObject != null) {
							this._leftMouseClickEvent.mousePos = this._mousePosition;
							this.AddFrameEvent(this._leftMouseClickEvent, intersectionObject, true);
						}
						this._leftMouseDownObject = null;
					}
					// The chain under the pointer, from the hit object up to the root, is compared
					// with the hover list.
					List<UIObject> list = this._tempObjList;
					for (UIObject uIObject2 = uIObject; uIObject2 != null; uIObject2 = uIObject2._parent) {
						list.Add(uIObject2);
					}
					this._mouseOutEvent.mousePos = this._mousePosition;
					// Walking the hover list from its end sends mouse-out to the deepest objects
					// first.
					for (int j = this._mouseMoveUpTree.Count - 1; j >= 0; j--) {
						if (list.IndexOf(this._mouseMoveUpTree[j]) < 0) {
							this.AddFrameEvent(this._mouseOutEvent, this._mouseMoveUpTree[j], false);
							this._mouseMoveUpTree.RemoveAt(j);
						}
					}
					this._mouseOverEvent.mousePos = this._mousePosition;
					// Walking the chain from its end adds mouse-over outermost first, which keeps
					// the hover list ordered from root to leaf.
					for (int k = list.Count - 1; k >= 0; k--) {
						if (this._mouseMoveUpTree.IndexOf(list[k]) < 0) {
							this.AddFrameEvent(this._mouseOverEvent, list[k], false);
							this._mouseMoveUpTree.Add(list[k]);
						}
					}
					// The move event fires only when the position differs from the last move,
					// starting from Vector2.zero.
					if (this._mouseMoveEvent.mousePos != this._mousePosition) {
						this._mouseMoveEvent.mousePos = this._mousePosition;
						this.AddFrameEvent(this._mouseMoveEvent, uIObject, true);
					}
					list.Clear();
				}
			}
			this.ExecuteFrameEvents();
			UIMain.uiMainTime = Time.realtimeSinceStartup - realtimeSinceStartup;
		}

		/// <summary>
		/// Checks obj1 and then each ancestor of it against the whole chain of obj2, so the first
		/// match is the deepest shared ancestor. Returns null when the chains share no object.
		/// </summary>
		private UIObject GetIntersectionObject(UIObject obj1, UIObject obj2) {
			while (obj1 != null) {
				for (UIObject uIObject = obj2; uIObject != null; uIObject = uIObject._parent) {
					if (uIObject == obj1) {
						return uIObject;
					}
				}
				obj1 = obj1._parent;
			}
			return null;
		}

		internal void Draw() {
			// Sent to the stage alone with no bubbling, so other objects receive it only if a
			// stage listener passes it on.
			this._enterFrameEvent.ExecuteEvent(this._stage);
			this.RenderObject(this._stage);
			if (this._currentMaterial != null) {
				this.RenderCache();
			}
		}

		/// <summary>
		/// Color and transform are recomputed only when flagged. A container returns after
		/// recursing, so containers themselves are never batched. Visible children are drawn in
		/// list order, so later children paint over earlier ones.
		/// </summary>
		private void RenderObject(UIObject obj) {
			if (obj._colorChanged) {
				obj.UpdateColor();
			}
			if (obj._transformChanged) {
				obj.UpdateTransform();
			}
			if (obj is UIContainer) {
				UIContainer uIContainer = obj as UIContainer;
				List<UIObject> children = uIContainer._children;
				int i = 0;
				int count = children.Count;
				while (i < count) {
					UIObject uIObject = children[i];
					if (uIObject.visible) {
						this.RenderObject(uIObject);
					}
					i++;
				}
				return;
			}
			if (obj is UIDrawAbleObject) {
				UIDrawAbleObject uIDrawAbleObject = obj as UIDrawAbleObject;
				if (uIDrawAbleObject._visualTransformChanged) {
					uIDrawAbleObject.UpdateVisualTransform();
				}
				if (uIDrawAbleObject._imageCount > 0) {
					if (this._currentMaterial != null) {
						// A different material ends the current batch, because one batch is drawn
						// with a single SetPass.
						if (this._currentMaterial != uIDrawAbleObject.mat) {
							this.RenderCache();
							this._currentMaterial = uIDrawAbleObject.mat;
						}
					}
					else {
						this._currentMaterial = uIDrawAbleObject.mat;
					}
					this._objectsToRender.Add(uIDrawAbleObject);
					this._cacheImageCount += uIDrawAbleObject._imageCount;
				}
				// Borders flush the batch before drawing, so the draw order between images and
				// lines is kept.
				if (uIDrawAbleObject.borders) {
					this.DrawBorders(uIDrawAbleObject);
				}
			}
		}

		/// <summary>
		/// Setting _currentMaterial to null after the flush makes the next drawable start a fresh
		/// batch.
		/// </summary>
		private void DrawBorders(UIDrawAbleObject dObj) {
			if (this._currentMaterial != null) {
				this.RenderCache();
				this._currentMaterial = null;
			}
			this._lineMaterial.SetColor("_Color", dObj.borderColor);
			this._lineMaterial.SetPass(0);
			// GL.LINES takes vertices in pairs, so p1-p2, p2-p3, p3-p4 and p4-p1 trace a closed
			// outline.
			GL.Begin(GL.LINES);
			Vector3 v = dObj._p1;
			v.y = -v.y;
			GL.Vertex(v);
			v = dObj._p2;
			v.y = -v.y;
			GL.Vertex(v);
			GL.Vertex(v);
			v = dObj._p3;
			v.y = -v.y;
			GL.Vertex(v);
			GL.Vertex(v);
			v = dObj._p4;
			v.y = -v.y;
			GL.Vertex(v);
			GL.Vertex(v);
			v = dObj._p1;
			v.y = -v.y;
			GL.Vertex(v);
			GL.End();
		}

		/// <summary>
		/// Grows the array to exactly requiredMeshIndex+1 entries, keeping the existing records and
		/// adding new ones built with the same formula as in Awake.
		/// </summary>
		private void IncreaseMeshBuffer(int requiredMeshIndex) {
			int num = this._meshes.Length;
			MeshRecord[] array = new MeshRecord[requiredMeshIndex + 1];
			this._meshes.CopyTo(array, 0);
			for (int i = num; i <= requiredMeshIndex; i++) {
				array[i] = new MeshRecord((i + 1) * 100 - 1);
			}
			this._meshes = array;
		}

		private void RenderCache() {
			// Index = image count / 100. For example, 150 images select record 1, which was built
			// with 199.
			int num = this._cacheImageCount / 100;
			if (num >= this._meshes.Length) {
				this.IncreaseMeshBuffer(num);
			}
			MeshRecord meshRecord = this._meshes[num];
			meshRecord.imagesCount = this._cacheImageCount;
			int num2 = 0;
			UIDrawAbleObject uIDrawAbleObject;
			int i = 0;
			for (int j = this._objectsToRender.Count; i < j; i++) {
				uIDrawAbleObject = this._objectsToRender[i];
				Vector3[] vertices = uIDrawAbleObject.vertices;
				Vector3[] vertices2 = meshRecord.vertices;
				// num2 is the vertex offset of the current object inside the shared buffers.
				int num5 = 0;
				int num4 = vertices.Length;
				while (num5 < num4) {
					vertices2[num5 + num2] = vertices[num5];
					num5++;
				}
				Vector2[] uV = uIDrawAbleObject.UV;
				Vector2[] uV2 = meshRecord.UV;
				int num7 = 0;
				int num6 = uV.Length;
				while (num7 < num6) {
					uV2[num7 + num2] = uV[num7];
					num7++;
				}
				// Four vertices per image each get the object's global color and userMeshData.
				for (int k = 0; k < uIDrawAbleObject._imageCount; k++) {
					meshRecord.colors[num2 + k * 4] = uIDrawAbleObject._globalColor;
					meshRecord.colors[num2 + k * 4 + 1] = uIDrawAbleObject._globalColor;
					meshRecord.colors[num2 + k * 4 + 2] = uIDrawAbleObject._globalColor;
					meshRecord.colors[num2 + k * 4 + 3] = uIDrawAbleObject._globalColor;
					meshRecord.UV2[num2 + k * 4] = uIDrawAbleObject.userMeshData;
					meshRecord.UV2[num2 + k * 4 + 1] = uIDrawAbleObject.userMeshData;
					meshRecord.UV2[num2 + k * 4 + 2] = uIDrawAbleObject.userMeshData;
					meshRecord.UV2[num2 + k * 4 + 3] = uIDrawAbleObject.userMeshData;
				}
				// The offset advances four vertices per image. For example, objects with 2 and 3
				// images write vertices 0-7 and 8-19.
				num2 += uIDrawAbleObject._imageCount * 4;
			}
			meshRecord.mesh.vertices = meshRecord.vertices;
			meshRecord.mesh.uv = meshRecord.UV;
			meshRecord.mesh.triangles = meshRecord.triangles;
			meshRecord.mesh.colors = meshRecord.colors;
			meshRecord.mesh.uv2 = meshRecord.UV2;
			// After the draw, the batch list, the image count and the material are reset, so the
			// next drawable starts an empty batch.
			this._currentMaterial.SetPass(0);
			Graphics.DrawMeshNow(meshRecord.mesh, Matrix4x4.identity);
			this._objectsToRender.Clear();
			this._cacheImageCount = 0;
			this._currentMaterial = null;
		}
	}
	internal static class GUIUtil {
		/// <summary>
		/// Axis-aligned bounds of four points. else-if is enough because the minimum never exceeds
		/// the maximum. For example, (0,0), (10,5), (-2,8) and (4,-1) give Rect(-2,-1,12,9).
		/// </summary>
		internal static Rect CalcRect(ref Vector2 p1, ref Vector2 p2, ref Vector2 p3, ref Vector2 p4) {
			float x;
			float num;
			if (p1.x < p2.x) {
				x = p1.x;
				num = p2.x;
			}
			else {
				x = p2.x;
				num = p1.x;
			}
			if (p3.x < x) {
				x = p3.x;
			}
			else if (p3.x > num) {
				num = p3.x;
			}
			if (p4.x < x) {
				x = p4.x;
			}
			else if (p4.x > num) {
				num = p4.x;
			}
			float y;
			float num2;
			if (p1.y < p2.y) {
				y = p1.y;
				num2 = p2.y;
			}
			else {
				y = p2.y;
				num2 = p1.y;
			}
			if (p3.y < y) {
				y = p3.y;
			}
			else if (p3.y > num2) {
				num2 = p3.y;
			}
			if (p4.y < y) {
				y = p4.y;
			}
			else if (p4.y > num2) {
				num2 = p4.y;
			}
			return new Rect(x, y, num - x, num2 - y);
		}

		internal static Rect RectSum(Rect r1, Rect r2) {
			// An all-zero rect counts as empty and yields the other rect, so a zero-size rect at
			// the origin never widens the union.
			if (r1.x == 0f && r1.y == 0f && r1.width == 0f && r1.height == 0f) {
				return r2;
			}
			if (r2.x == 0f && r2.y == 0f && r2.width == 0f && r2.height == 0f) {
				return r1;
			}
			float xMin;
			if (r1.xMin < r2.xMin) {
				xMin = r1.xMin;
			}
			else {
				xMin = r2.xMin;
			}
			float xMax;
			if (r1.xMax > r2.xMax) {
				xMax = r1.xMax;
			}
			else {
				xMax = r2.xMax;
			}
			float yMin;
			if (r1.yMin < r2.yMin) {
				yMin = r1.yMin;
			}
			else {
				yMin = r2.yMin;
			}
			float yMax;
			if (r1.yMax > r2.yMax) {
				yMax = r1.yMax;
			}
			else {
				yMax = r2.yMax;
			}
			return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
		}
	}
	internal static class MathUtil {
		internal static bool IsPointInsideTriangle(ref Vector2 p1, ref Vector2 p2, ref Vector2 p3, ref Vector2 point) {
			// A repeated vertex returns false. Distinct collinear vertices are not caught here.
			if (p1 == p2 || p1 == p3 || p2 == p3) {
				return false;
			}
			float num = (point.x - p1.x) * (p1.y - p2.y) - (point.y - p1.y) * (p1.x - p2.x);
			float num2 = (point.x - p2.x) * (p2.y - p3.y) - (point.y - p2.y) * (p2.x - p3.x);
			float num3 = (point.x - p3.x) * (p3.y - p1.y) - (point.y - p3.y) * (p3.x - p1.x);
			// Inside when all three edge cross products share a sign, which works for either
			// winding. A zero counts with the positives. For example, triangle (0,0), (1,0), (0,1)
			// with point (0.25,0.25) gives 0.25, 0.5 and 0.25, so the result is true.
			return (num >= 0f == num2 >= 0f) && (num >= 0f == num3 >= 0f);
		}
	}
}
