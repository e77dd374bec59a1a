/*
 * Edits the keyboard bindings on the options screen, where each HotKeyElement shows one action's
 * key, a slider picks the input scheme and a toggle holds the chargeOnRDC flag. Init loads
 * UserControlsController.currentConfig and LoadDefault loads its defaults, both through ApplyData
 * and both with no element selected. Clicking an element makes it SelectedElement; Update then
 * binds the next traced key to it, takes that key away from every other element so no two actions
 * share it, and asks the parent RootController to recheck its Apply button. IsChanged compares the
 * panel with currentConfig, and Apply writes the panel back and saves it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Shared.Options
{
  public class Controls : MonoBehaviour
  {
    /// <summary>
    /// A slider value below 0.5 reads as the old input scheme and 0.5 or above as the new one; see
    /// InputScheme.
    /// </summary>
    [SerializeField] Slider legacyStandart;
    [SerializeField] HotKeyElement haltButton;
    [SerializeField] HotKeyElement playButton;
    [SerializeField] HotKeyElement movementModeButton;
    [SerializeField] HotKeyElement chargeButton;
    [SerializeField] HotKeyElement fallbackButton;
    [SerializeField] HotKeyElement rotateButton;
    [SerializeField] HotKeyElement zoomInButton;
    [SerializeField] HotKeyElement zoomOutButton;
    [SerializeField] HotKeyElement detachAttachSkirmishersButton;
    [SerializeField] HotKeyElement mergeUnmergeDivisionButton;
    [SerializeField] HotKeyElement retreatButton;
    [SerializeField] HotKeyElement viewModeButton;
    [SerializeField] HotKeyElement mountDismountButton;
    [SerializeField] HotKeyElement holdFireButton;
    [SerializeField] HotKeyElement missionInfoButton;
    [SerializeField] HotKeyElement upButton;
    [SerializeField] HotKeyElement downButton;
    [SerializeField] HotKeyElement leftButton;
    [SerializeField] HotKeyElement rightButton;
    [SerializeField] Toggle chargeOnRDC;

    /// <summary>
    /// The element waiting for a key press, or null when no capture is in progress.
    /// </summary>
    private HotKeyElement selectedElement;

    /// <summary>
    /// Only keys in this array can be bound, so mouse buttons and unlisted keys are ignored during
    /// capture. Update scans it from the end, so when several listed keys go down in one frame the
    /// one listed later wins: pressing A and LeftShift together binds LeftShift.
    /// </summary>
    static KeyCode[] tracedKeys = new[]
    {
      KeyCode.Backspace, KeyCode.Tab, KeyCode.Clear, KeyCode.Return, KeyCode.Pause, KeyCode.Escape, KeyCode.Space, KeyCode.Exclaim, KeyCode.DoubleQuote,
      KeyCode.Hash, KeyCode.Dollar, KeyCode.Ampersand, KeyCode.Quote, KeyCode.LeftParen, KeyCode.RightParen, KeyCode.Asterisk, KeyCode.Plus, KeyCode.Comma, KeyCode.Minus, KeyCode.Period, KeyCode.Slash,
      KeyCode.Alpha0, KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9, KeyCode.Colon, KeyCode.Semicolon, KeyCode.Less, KeyCode.Equals, KeyCode.Greater, KeyCode.Question, KeyCode.At,
      KeyCode.LeftBracket, KeyCode.Backslash, KeyCode.RightBracket, KeyCode.Caret, KeyCode.Underscore, KeyCode.BackQuote,
      KeyCode.A, KeyCode.B, KeyCode.C, KeyCode.D, KeyCode.E, KeyCode.F, KeyCode.G, KeyCode.H, KeyCode.I, KeyCode.J, KeyCode.K, KeyCode.L, KeyCode.M, KeyCode.N, KeyCode.O, KeyCode.P, KeyCode.Q, KeyCode.R, KeyCode.S, KeyCode.T, KeyCode.U, KeyCode.V, KeyCode.W, KeyCode.X, KeyCode.Y, KeyCode.Z,
      KeyCode.KeypadMinus, KeyCode.KeypadPlus, KeyCode.RightShift, KeyCode.LeftShift, KeyCode.RightControl, KeyCode.LeftControl, KeyCode.RightAlt, KeyCode.LeftAlt, KeyCode.AltGr,
      KeyCode.F1, KeyCode.F2, KeyCode.F3, KeyCode.F4, KeyCode.F5, KeyCode.F6, KeyCode.F7, KeyCode.F8, KeyCode.F9, KeyCode.F10,
      KeyCode.F11, KeyCode.F12, KeyCode.F13, KeyCode.F14, KeyCode.F15
    };

    internal void Init()
    {
      // Ends any pending capture so no element is left showing the key prompt after its value is
      // overwritten.
      SelectedElement = null;
      ApplyData(UserControlsController.currentConfig);
    }

    internal void LoadDefault()
    {
      SelectedElement = null;
      ApplyData(UserControlsController.DefaultData);
    }

    /// <summary>
    /// Copies each field of data onto its control; the InputScheme setter throws for any scheme
    /// other than Old or New.
    /// </summary>
    private void ApplyData(UserControlsController.UserControlsData data)
    {
      haltButton.Key = data.halt;
      playButton.Key = data.play;
      movementModeButton.Key = data.movementMode;
      chargeButton.Key = data.charge;
      fallbackButton.Key = data.fallback;
      rotateButton.Key = data.rotate;
      zoomInButton.Key = data.zoomIn;
      zoomOutButton.Key = data.zoomOut;
      detachAttachSkirmishersButton.Key = data.detachAttachSkirmishers;
      mergeUnmergeDivisionButton.Key = data.mergeUnmergeDivision;
      retreatButton.Key = data.retreat;
      viewModeButton.Key = data.viewMode;
      mountDismountButton.Key = data.mountDismount;
      holdFireButton.Key = data.holdFire;
      missionInfoButton.Key = data.missionInfo;
      upButton.Key = data.up;
      downButton.Key = data.down;
      leftButton.Key = data.left;
      rightButton.Key = data.right;
      InputScheme = data.inputScheme;
      chargeOnRDC.isOn = data.chargeOnRDC;
    }

    /// <summary>
    /// Deselects the previous element before selecting the new one; assigning the same element does
    /// nothing, and assigning null just ends capture.
    /// </summary>
    public HotKeyElement SelectedElement
    {
      get { return selectedElement; }
      set
      {
        if (selectedElement == value) return;
        if (selectedElement != null) selectedElement.Selected = false;
        selectedElement = value;
        if (selectedElement != null) selectedElement.Selected = true;
      }
    }

    void Update()
    {
      // Input.anyKeyDown is checked first so the scan over tracedKeys only runs in frames where
      // something was pressed.
      if (selectedElement != null && Input.anyKeyDown)
        for (int i = tracedKeys.Length - 1; i >= 0; i--)
        {
          var key = tracedKeys[i];
          if (Input.GetKeyDown(key))
          {
            // The key is assigned before the duplicate checks, which skip selectedElement itself
            // so only other actions lose it. Example: if halt is bound to Space and the player
            // gives Space to play, halt becomes KeyCode.None.
            selectedElement.Key = key;

            if (haltButton != selectedElement && haltButton.Key == key) haltButton.Key = KeyCode.None;
            if (playButton != selectedElement && playButton.Key == key) playButton.Key = KeyCode.None;
            if (movementModeButton != selectedElement && movementModeButton.Key == key) movementModeButton.Key = KeyCode.None;
            if (chargeButton != selectedElement && chargeButton.Key == key) chargeButton.Key = KeyCode.None;
            if (fallbackButton != selectedElement && fallbackButton.Key == key) fallbackButton.Key = KeyCode.None;
            if (rotateButton != selectedElement && rotateButton.Key == key) rotateButton.Key = KeyCode.None;
            if (zoomInButton != selectedElement && zoomInButton.Key == key) zoomInButton.Key = KeyCode.None;
            if (zoomOutButton != selectedElement && zoomOutButton.Key == key) zoomOutButton.Key = KeyCode.None;
            if (detachAttachSkirmishersButton != selectedElement && detachAttachSkirmishersButton.Key == key) detachAttachSkirmishersButton.Key = KeyCode.None;
            if (mergeUnmergeDivisionButton != selectedElement && mergeUnmergeDivisionButton.Key == key) mergeUnmergeDivisionButton.Key = KeyCode.None;
            if (retreatButton != selectedElement && retreatButton.Key == key) retreatButton.Key = KeyCode.None;
            if (viewModeButton != selectedElement && viewModeButton.Key == key) viewModeButton.Key = KeyCode.None;
            if (mountDismountButton != selectedElement && mountDismountButton.Key == key) mountDismountButton.Key = KeyCode.None;
            if (holdFireButton != selectedElement && holdFireButton.Key == key) holdFireButton.Key = KeyCode.None;
            if (missionInfoButton != selectedElement && missionInfoButton.Key == key) missionInfoButton.Key = KeyCode.None;
            if (upButton != selectedElement && upButton.Key == key) upButton.Key = KeyCode.None;
            if (downButton != selectedElement && downButton.Key == key) downButton.Key = KeyCode.None;
            if (leftButton != selectedElement && leftButton.Key == key) leftButton.Key = KeyCode.None;
            if (rightButton != selectedElement && rightButton.Key == key) rightButton.Key = KeyCode.None;

            // Capture ends after one key, and break stops the scan so each press binds one key
            // only.
            SelectedElement = null;
            // A rebinding can change IsChanged, so the Apply button state is recomputed.
            GetComponentInParent<RootController>().UpdateChanged();
            break;
          }
        }
    }

    /// <summary>
    /// Returns true at the first value that differs from currentConfig and false only when all
    /// twenty-one match.
    /// </summary>
    public bool IsChanged
    {
      get
      {
        var store = UserControlsController.currentConfig;
        if (InputScheme != store.inputScheme) return true;
        if (haltButton.Key != store.halt) return true;
        if (playButton.Key != store.play) return true;
        if (movementModeButton.Key != store.movementMode) return true;
        if (chargeButton.Key != store.charge) return true;
        if (fallbackButton.Key != store.fallback) return true;
        if (rotateButton.Key != store.rotate) return true;
        if (zoomInButton.Key != store.zoomIn) return true;
        if (zoomOutButton.Key != store.zoomOut) return true;
        if (detachAttachSkirmishersButton.Key != store.detachAttachSkirmishers) return true;
        if (mergeUnmergeDivisionButton.Key != store.mergeUnmergeDivision) return true;
        if (retreatButton.Key != store.retreat) return true;
        if (viewModeButton.Key != store.viewMode) return true;
        if (mountDismountButton.Key != store.mountDismount) return true;
        if (holdFireButton.Key != store.holdFire) return true;
        if (missionInfoButton.Key != store.missionInfo) return true;
        if (upButton.Key != store.up) return true;
        if (downButton.Key != store.down) return true;
        if (leftButton.Key != store.left) return true;
        if (rightButton.Key != store.right) return true;
        if (chargeOnRDC.isOn != store.chargeOnRDC) return true;
        return false;
      }
    }

    /// <summary>
    /// Setting Old writes 0 and setting New writes 1, so reading back gives the same scheme; any
    /// other enum value throws.
    /// </summary>
    private EInputScheme InputScheme
    {
      get
      {
        return (legacyStandart.value < 0.5f) ? EInputScheme.Old : EInputScheme.New;
      }
      set
      {
        switch (value)
        {
          case EInputScheme.Old:
            legacyStandart.value = 0;
            break;
          case EInputScheme.New:
            legacyStandart.value = 1;
            break;
          default:
            throw new System.Exception("Unknown input scheme: " + value);
        }
      }
    }

    /// <summary>
    /// Copies every binding, the scheme and the toggle into currentConfig, the same fields
    /// IsChanged compares, then calls SaveCurrent to persist them.
    /// </summary>
    public void Apply()
    {
      var store = UserControlsController.currentConfig;
      store.halt = haltButton.Key;
      store.play = playButton.Key;
      store.movementMode = movementModeButton.Key;
      store.charge = chargeButton.Key;
      store.fallback = fallbackButton.Key;
      store.rotate = rotateButton.Key;
      store.zoomIn = zoomInButton.Key;
      store.zoomOut = zoomOutButton.Key;
      store.detachAttachSkirmishers = detachAttachSkirmishersButton.Key;
      store.mergeUnmergeDivision = mergeUnmergeDivisionButton.Key;
      store.retreat = retreatButton.Key;
      store.viewMode = viewModeButton.Key;
      store.mountDismount = mountDismountButton.Key;
      store.holdFire = holdFireButton.Key;
      store.missionInfo = missionInfoButton.Key;
      store.up = upButton.Key;
      store.down = downButton.Key;
      store.left = leftButton.Key;
      store.right = rightButton.Key;
      store.inputScheme = InputScheme;
      store.chargeOnRDC = chargeOnRDC.isOn;
      UserControlsController.SaveCurrent();
    }
  }
}
