/*
 * Shows a two-part localized hint for a button, replacing the $KEY placeholder in both texts with
 * the player's current key binding for the button's action. The hint object is the battle UI's
 * shared extending hint, so each button overwrites its text whenever the pointer enters it or its
 * HintGO is read. GetKey maps the chosen eHintButton value to a field of the current controls
 * config.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;

// Attach it to buttons which has additional hint
public class ButtonTooltip : MonoBehaviour, IPointerEnterHandler, iMouseHint
{
    /// <summary>
    /// Chooses which key binding GetKey reads and puts into the hint texts.
    /// </summary>
    [SerializeField] eHintButton hintButton;
    [SerializeField] LocalizedString shortHint;
    [SerializeField] LocalizedString longHint;

    /// <summary>
    /// Cached reference to the battle UI's shared extending hint, filled on first use.
    /// </summary>
    private MouseHint.ExtendingHint hintGO;

    /// <summary>
    /// Reads the shared hint again and refreshes its text before returning it, so the caller always
    /// gets a hint that shows this button's texts.
    /// </summary>
    public RectTransform HintGO
    {
        get
        {
            hintGO = BattleUIController.instance.mouseHint.extendingHint;
            UpdateHint();
            return hintGO.rectTransform;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        UpdateHint();
    }

    /// <summary>
    /// Calls Init on the shared hint with both localized strings, each with $KEY replaced by the
    /// binding from GetKey. If no hint is cached yet, it fetches the battle UI's extending hint
    /// first.
    /// </summary>
    public void UpdateHint()
    {
        if (hintGO != null)
            hintGO.Init(shortHint.ToString().Replace("$KEY", GetKey()), longHint.ToString().Replace("$KEY", GetKey()));
        else
        {
            hintGO = BattleUIController.instance.mouseHint.extendingHint;
            hintGO.Init(shortHint.ToString().Replace("$KEY", GetKey()), longHint.ToString().Replace("$KEY", GetKey()));
        }
    }

    /// <summary>
    /// Returns the bound key as text from UserControlsController.currentConfig. Values with no case
    /// here (none, supplyArty, supplyInfantry) return an empty string, so $KEY is simply removed
    /// from the texts.
    /// </summary>
    private string GetKey()
    {
        switch (hintButton)
        {
            case eHintButton.halt:
                return UserControlsController.currentConfig.halt.ToString();
            case eHintButton.hold:
                return UserControlsController.currentConfig.halt.ToString();
            case eHintButton.play:
                return UserControlsController.currentConfig.play.ToString();
            case eHintButton.movementMode:
                return UserControlsController.currentConfig.movementMode.ToString();
            case eHintButton.charge:
                return UserControlsController.currentConfig.charge.ToString();
            case eHintButton.fallback:
                return UserControlsController.currentConfig.fallback.ToString();
            case eHintButton.rotate:
                return UserControlsController.currentConfig.rotate.ToString();
            case eHintButton.zoomIn:
                return UserControlsController.currentConfig.zoomIn.ToString();
            case eHintButton.zoomOut:
                return UserControlsController.currentConfig.zoomOut.ToString();
            case eHintButton.detachAttachSkirmishers:
                return UserControlsController.currentConfig.detachAttachSkirmishers.ToString();
            case eHintButton.mergeUnmergeDivision:
                return UserControlsController.currentConfig.mergeUnmergeDivision.ToString();
            case eHintButton.retreat:
                return UserControlsController.currentConfig.retreat.ToString();
            case eHintButton.viewMode:
                return UserControlsController.currentConfig.viewMode.ToString();
            case eHintButton.mountDismount:
                return UserControlsController.currentConfig.mountDismount.ToString();
            case eHintButton.holdFire:
                return UserControlsController.currentConfig.holdFire.ToString();
            default:
                return string.Empty;
        }
    }

    public enum eHintButton
    {
        none,
        halt,
        hold,
        play,
        movementMode,
        charge,
        fallback,
        rotate,
        zoomIn,
        zoomOut,
        detachAttachSkirmishers,
        mergeUnmergeDivision,
        retreat,
        viewMode,
        mountDismount,
        holdFire,
        supplyArty,
        supplyInfantry
    }
}
