/*
 * Keeps a screen-space marker above a supply point and shows the north or south flag sprite of its
 * owning side. Init projects the height-adjusted position and subscribes to camera changes; Update
 * polls the side and touches the flag only when it changes. The hover hint always shows the
 * remaining supply cost. Clicks and moves on the marker are passed to the game input controller.
 */
using GOAP;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary> Client version of SupplyPointHud </summary>
public class SupplyPointHud : MonoBehaviour, IPointerDownHandler, iPointerMoveHandler, iMouseHint
{
    public RectTransform rectTransform;
    // the image on pointer
    public Image flag;
    // the sprites of nord and soth flags
    public Sprite northFlag;
    public Sprite southFlag;

    private ESide side = ESide.Neutral;

    private Vector3 basePos;
    private MapPoint.SupplyPoint supplyPoint;

    public RectTransform HintGO
    {
        get
        {
            var hint = BattleUIController.instance.mouseHint.textHint;
            // The int cast drops any fractional part of the remaining cost before it is shown.
            hint.UpdateHint("Supply:\n" + (int)(supplyPoint.CurrentSupplyCost) + " left", ESide.Any);

            return hint.rectTransform;
        }
    }

    public void Init(MapPoint.SupplyPoint supplyPoint)
    {
        this.supplyPoint = supplyPoint;
        basePos = supplyPoint.Position;
        TerrainController.instance.AdjustHeight(ref basePos, 0);
        CameraController.instance.OnCameraChanged += UpdatePosition;
        UpdatePosition();
        Update();
    }

    private void UpdatePosition()
    {
        // The marker sits 50 screen pixels above the projected point.
        rectTransform.anchoredPosition = RuntimeVars.sceneCamera.WorldToScreenPoint(basePos) + new Vector3(0, 50, 0);
    }

    protected void Update()
    {
        if (supplyPoint == null)
        {
            return;
        }

        ESide s = supplyPoint.Side;

        // Check if side changed
        if (side == s)
        {
            // The cached side starts as Neutral, so a point that stays neutral never reaches the
            // switch.
            return;
        }

        switch (s)
        {
            case ESide.North:
                flag.sprite = northFlag;
                flag.gameObject.SetActive(true);
                break;
            case ESide.South:
                flag.sprite = southFlag;
                flag.gameObject.SetActive(true);
                break;
            default:
                flag.gameObject.SetActive(false);
                break;
        }

        side = s;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        GameInputController.instance.OnPointerDown(eventData, null);
    }

    public void OnPointerMove(PointerEventData eventData)
    {
        GameInputController.instance.OnPointerMove(null);
    }
    
    public void Destroy()
    {
        // This only detaches from camera changes; the GameObject is not destroyed here.
        CameraController.instance.OnCameraChanged -= UpdatePosition;
    }
}
