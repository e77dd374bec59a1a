/*
 * Gives the screen controllers a shared base, with a static Controller.Current that points at the
 * live controller. Controller<T> switches the visible page, raises a page-change event, drives
 * delayed mouse hints, toggles a screen lock object and shows a reusable confirmation window.
 * Subclasses map their page enum to a page object in GetCurrentPage and assign it to
 * CurrentPageInternal, which hides the old page before showing the new one. Each frame, Update
 * runs a hint state machine that shows a hint once the mouse and the main camera have both stayed
 * still for half a second.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    public static class Controller
    {
        private static IController current;

        /// <summary>
        /// Awake sets this and OnDestroy clears it; the setter is internal, so only this assembly
        /// assigns it.
        /// </summary>
        public static IController Current
        {
            get
            {
                return current;
            }
            internal set
            {
                current = value;
            }
        }

        #region helper structs

        [Serializable]
        public struct StandartMouseHint
        {
            public MouseHint.TextHint textHint;
            public MouseHint.ExtendingHint extendingHint;
            public MouseHint.PerkHint perkHint;
            public MouseHint.MedalHint medalHint;
        }

        #endregion
    }

    public abstract class Controller<T> : MonoBehaviourSingleton<T>, IController where T : Controller<T>
    {
	    /// <summary>
	    /// Move means the pointer or camera moved; Delay counts down the still time; Visible means
	    /// a hint is shown; Missing means the delay ran out with no hint, so it waits for movement.
	    /// </summary>
	    private enum EHintState
	    {
		    Move,
		    Delay,
		    Visible,
		    Missing
	    }

	    private const string eventSystemPrefabName = "GUI/Prefabs/EventSystem";

	    [NonSerialized]
	    private UIPage_Base currentPage;

        public WindowsController windowsController;

        [SerializeField]
	    private GameObject lockObject;

	    [SerializeField]
	    private RectTransform hintParent;
        public Controller.StandartMouseHint mouseHint;
	    /// <summary>
	    /// Seconds of stillness before a hint is looked up.
	    /// </summary>
	    private const float mouseHintDelay = 0.5f;

	    /// <summary>
	    /// Timing uses real time, so hints are unaffected by Time.timeScale.
	    /// </summary>
	    [NonSerialized]
	    private float realtimeSinceStartup;

	    [NonSerialized]
	    private Vector3 lastMousePos;

	    [NonSerialized]
	    private Vector3 lastCameraPos;

	    private EHintState hintCurrentState;

	    private float hintDelay;

	    private RectTransform currentHintGO;

	    private iMouseHint currentHintProvider;

	    private UI.Shared.Window.Confirmation.RootController confirmWnd;

        public HelpManager helpManager;

        private System.Action<UIPage_Base> ed;
        /// <summary>
        /// The accessors combine or remove the handler in a compare-exchange loop, retrying
        /// whenever another thread replaced the delegate between the read and the swap.
        /// </summary>
        public event System.Action<UIPage_Base> OnCurrentPageChange {
            add {
                System.Action<UIPage_Base> obj = this.ed;
                System.Action<UIPage_Base> a;
                do {
                    a = obj;
                    System.Action<UIPage_Base> val = (System.Action<UIPage_Base>)System.Delegate.Combine(a, value);
                    obj = System.Threading.Interlocked.CompareExchange<System.Action<UIPage_Base>>(ref this.ed, val, a);
                }
                while ((object)obj != a);
            }
            remove {
                System.Action<UIPage_Base> obj = this.ed;
                System.Action<UIPage_Base> a;
                do {
                    a = obj;
                    System.Action<UIPage_Base> val = (System.Action<UIPage_Base>)System.Delegate.Remove(a, value);
                    obj = System.Threading.Interlocked.CompareExchange<System.Action<UIPage_Base>>(ref this.ed, val, a);
                }
                while ((object)obj != a);
            }
        }

	    protected override void Awake()
	    {
		    base.Awake();
		    // Each controller instance overwrites Current and spawns its own EventSystem from the
		    // prefab.
		    Controller.Current = this;
		    UnityEngine.Object original = Resources.Load("GUI/Prefabs/EventSystem");
		    UnityEngine.Object.Instantiate(original);
	    }

	    protected virtual void Start()
	    {
		    // Seeding the time, mouse and camera here keeps the first Update from seeing a false
		    // move or a large time step.
		    realtimeSinceStartup = Time.realtimeSinceStartup;
		    lastMousePos = Input.mousePosition;
		    lastCameraPos = Camera.main.transform.position;
	    }

	    protected virtual void Update()
	    {
		    float deltaTime = Time.realtimeSinceStartup - realtimeSinceStartup;
		    realtimeSinceStartup = Time.realtimeSinceStartup;
		    if (lastMousePos == Input.mousePosition && lastCameraPos == Camera.main.transform.position)
		    {
			    switch (hintCurrentState)
			    {
			    case EHintState.Move:
				    hintCurrentState = EHintState.Delay;
				    // The first still frame already counts: with 0.1 s frames this leaves 0.4, and
				    // the hint is looked up after about four more still frames.
				    hintDelay = 0.5f - deltaTime;
				    break;
			    case EHintState.Delay:
				    hintDelay -= deltaTime;
				    if (hintDelay <= 0f)
				    {
					    // If the provider or its HintGO is null, the state becomes Missing until
					    // the pointer or camera moves.
					    currentHintProvider = HintProvider;
					    if (currentHintProvider == null)
					    {
						    hintCurrentState = EHintState.Missing;
						    break;
					    }
					    RectTransform hintGO = currentHintProvider.HintGO;
					    if (hintGO == null)
					    {
						    hintCurrentState = EHintState.Missing;
						    break;
					    }
					    ShowMouseHint(hintGO);
					    hintCurrentState = EHintState.Visible;
				    }
				    break;
			    }
		    }
		    else
		    {
			    switch (hintCurrentState)
			    {
			    case EHintState.Delay:
			    case EHintState.Missing:
				    hintCurrentState = EHintState.Move;
				    break;
			    case EHintState.Visible:
				    // A visible hint stays while the pointer moves over the same provider. It is
				    // hidden on any move when the provider is a TerrainPatch, or when the pointer
				    // now yields a different provider or none.
				    if (currentHintProvider is TerrainPatch || currentHintProvider != HintProvider)
				    {
					    HideMouseHint();
					    hintCurrentState = EHintState.Move;
				    }
				    break;
			    }
		    }
		    lastMousePos = Input.mousePosition;
		    lastCameraPos = Camera.main.transform.position;
	    }

	    protected virtual void OnDestroy()
	    {
		    Controller.Current = null;
	    }

	    private iMouseHint HintProvider
	    {
		    get
		    {
			    // The object under the pointer comes from ManualInputModule, and the hint
			    // component is sought on that object first, then on its parents.
			    GameObject gameObject = (UnityEngine.EventSystems.EventSystem.current.currentInputModule as ManualInputModule).ObjectUnderPointer;
			    if (gameObject == null)
			    {
				    return null;
			    }
			    iMouseHint hintProvider = gameObject.GetComponent<iMouseHint>();
			    if (hintProvider == null)
			    {
				    hintProvider = gameObject.GetComponentInParent<iMouseHint>();
			    }
			    return hintProvider;
		    }
	    }

	    private void ShowMouseHint(RectTransform hintGO)
	    {
		    // Any previous hint is hidden first, so at most one hint is shown at a time.
		    if (currentHintGO != null)
		    {
			    HideMouseHint();
		    }
		    if (hintGO != null)
		    {
			    // The hint is reparented under hintParent, keeping its world position, before it
			    // is placed.
			    hintGO.SetParent(hintParent, true);
			    currentHintGO = hintGO;
			    UpdateHintPosition();
			    currentHintGO.gameObject.SetActive(true);
		    }
	    }

	    private void UpdateHintPosition()
	    {
		    Rect rect = currentHintGO.rect;
		    Vector3 mousePosition = Input.mousePosition;
		    Vector3 position = mousePosition;
		    Vector2 pivot;
		    // The hint goes 20 px right of the cursor unless it would pass the right edge. With
		    // screen width 1920, cursor x 1800 and hint width 200, 120 is less than 220, so the
		    // pivot moves to the hint's right edge and the hint sits left of the cursor.
		    if ((float)Screen.width - mousePosition.x < rect.width + 20f)
		    {
			    pivot.x = 1f;
		    }
		    else
		    {
			    pivot.x = 0f;
			    position.x += 20f;
		    }
		    // Mouse y counts from the bottom. Near the bottom edge the pivot moves to the hint's
		    // bottom, so the hint sits above the cursor; otherwise it sits 26 px below.
		    if (mousePosition.y < rect.height + 26f)
		    {
			    pivot.y = 0f;
		    }
		    else
		    {
			    pivot.y = 1f;
			    position.y -= 26f;
		    }
		    currentHintGO.pivot = pivot;
		    currentHintGO.position = position;
	    }

	    private void HideMouseHint()
	    {
		    if (currentHintGO != null)
		    {
			    currentHintGO.gameObject.SetActive(false);
			    currentHintGO = null;
		    }
		    currentHintProvider = null;
	    }

        protected UIPage_Base CurrentPageInternal
        {
            set
            {
                // Equal values do nothing, so assigning the same page neither reshows it nor
                // raises the event.
                if (!(currentPage == value))
                {
                    if (currentPage != null)
                    {
                        currentPage.Hide();
                    }
                    currentPage = value;
                    if (currentPage != null)
                    {
                        currentPage.Show();
                    }
                    if (ed != null)
                    {
                        // Subscribers receive the new page, or null when switching to no page.
                        ed(currentPage);
                    }
                }
            }
        }

        public abstract UIPage_Base GetCurrentPage();

	    public void LockScreen()
	    {
		    lockObject.SetActive(true);
	    }

	    public void UnlockScreen()
	    {
		    lockObject.SetActive(false);
	    }

	    /// <summary>
	    /// Reads and writes the lock object's active state, the same flag LockScreen and
	    /// UnlockScreen set.
	    /// </summary>
	    public bool Locked
	    {
		    get
		    {
			    return lockObject.activeSelf;
		    }
		    set
		    {
			    lockObject.SetActive(value);
		    }
	    }

	    public void ShowConfirmation(string message, EButton buttons, System.Action<EButton> callback)
	    {
		    // Created on first use and reused after that; each call re-initialises it with the new
		    // message, buttons and callback.
		    if (confirmWnd == null)
		    {
			    confirmWnd = UI.Shared.Window.Confirmation.RootController.CreateInstance();
		    }
		    confirmWnd.Init(message, buttons, callback);
		    confirmWnd.Open(windowsController);
	    }

        public Controller.StandartMouseHint StandartHints
        {
            get
            {
                return mouseHint;
            }
        }
    }
}
