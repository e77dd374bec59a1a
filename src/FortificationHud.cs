/*
 * Keeps a screen-space marker over a fortification's center and shows the north or south flag of
 * its owning side. Init registers the marker with the objects tracker, picks the shield icon and
 * subscribes to camera changes; Destroy unsubscribes before removing the object. When the pointer
 * enters, the fortification gets a highlight unit unless blueprints are turned off in player
 * preferences, and the flag scales up; leaving the marker or disabling it clears the highlight.
 * The hint text comes from the fortification's modifiers.
 */
using GOAP;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary> Client version of FortificationHud </summary>
public class FortificationHud : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler, iMouseHint
{
    [SerializeField]
    private RectTransform rectTransform;
    [SerializeField]
    private Image northFlag;
    [SerializeField]
    private Image southFlag;
    [SerializeField]
    private Image shield;
    [SerializeField]
    private Image ray;

    [SerializeField]
    private Sprite artilleryIcon;

    public FlagEffect.Fortification flagEffect;

    private ESide side = ESide.Neutral;
    private Vector3 basePos;
    private Fortification fortification;
    private Image currentFlag;
    private Color currentColor;

    [SerializeField]
    private Text descriptionText;
    [SerializeField]
    private GameObject descriptionPanel;

    public RectTransform HintGO
    {
        get
        {
            // The hint uses ESide.Any; an empty modifier description yields null, so no hint is
            // shown.
            LocalizedString hint = fortification.modifiers.descriptionText;
            
            if (!string.IsNullOrEmpty(hint))
            {
                var tooltip = UI.Controller.Current.StandartHints.textHint;
                tooltip.UpdateHint(hint, ESide.Any);
                return tooltip.rectTransform;
            }
            return null;
        }
    }

    public void Init(Fortification f)
    {
        // Registration uses the GameObject's name as its label.
        LevelManager.objectsTracker.AddTrackedObject(this, name);
        fortification = f;

        // Fortifications that support artillery show the artillery icon on the shield instead of
        // its default sprite.
        if(f.IsSupported(EUnitKind.Artillery))
        {
            shield.sprite = artilleryIcon;
        }

        basePos = f.Center;
        TerrainController.instance.AdjustHeight(ref basePos, 0);
        CameraController.instance.OnCameraChanged += UpdatePosition;
        UpdatePosition();
        Update();
    }

    private void UpdatePosition()
    {
        rectTransform.anchoredPosition = RuntimeVars.sceneCamera.WorldToScreenPoint(basePos);
    }

    public void Update()
    {
        ESide s = fortification.Side;

        // Check if side changed
        if (side != s)
        {
            if (currentFlag != null)
            {
                currentFlag.gameObject.SetActive(false);
            }

            switch (s)
            {
                case ESide.North:
                    currentFlag = northFlag;
                    break;
                case ESide.South:
                    currentFlag = southFlag;
                    break;
                default:
                    currentFlag = null;
                    break;
            }

            // A neutral or other side leaves no current flag, and both flag images are then hidden
            // explicitly.
            if (currentFlag != null)
            {
                currentFlag.gameObject.SetActive(true);
                currentColor = currentFlag.color;
            }
            else
            {
                northFlag.gameObject.SetActive(false);
                southFlag.gameObject.SetActive(false);
            }
            side = s;
        }

        // Update flag color
        if (currentFlag != null)
        {
            // This reapplies the color captured when the current flag was chosen.
            currentFlag.color = currentColor;
        }
    }
    
    public void Destroy()
    {
        CameraController.instance.OnCameraChanged -= UpdatePosition;
        // Destroying the GameObject also runs OnDisable, which clears the fortification's
        // highlight unit.
        Destroy(gameObject);
    }

    public void OnDisable()
    {
        fortification.HightlightUnit = null;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        fortification.OnHudPointerDown(eventData);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if(!PlayerPreferences.instance.disableFortificationBlueprints)
        {
            // The first selected unit becomes the highlight unit; the flag still scales up when
            // blueprints are disabled.
            fortification.HightlightUnit = GameInputController.instance.selectedUnits[0];
        }
        
        flagEffect.UpScale();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Exiting always clears the highlight and restores the flag's recorded scale.
        fortification.HightlightUnit = null;
        flagEffect.DownScale();
    }
}
