/*
 * Keeps a screen-space marker over an objective point. It shows the north or south flag image, and
 * that flag's alpha tracks the capture progress. Update picks the displayed side from score and
 * ownership, swaps the active flag only on a change, and then sets the alpha every frame.
 * Camera-change subscription follows OnEnable and OnDisable, so the marker repositions only while
 * active. Hover hints come from the point's description, and clicks and moves are passed to the
 * game input controller.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary> Client version of CapturePointHud </summary>
public class CapturePointHud : MonoBehaviour, IPointerDownHandler, iPointerMoveHandler, iMouseHint
{
    public RectTransform rectTransform;
    public Image northFlag;
    public Image southFlag;

    private Image currentFlag;
    private Color currentColor;

    private ESide side = ESide.Neutral;
    private Vector3 basePos;
    private MapPoint.ObjectivePoint capturePoint;

    /// <summary>
    /// Returns null when the point has no description; otherwise it fills the shared text hint with
    /// the description, tinted by the point's side, and returns its transform.
    /// </summary>
    public RectTransform HintGO
    {
        get
        {
            var hintText = capturePoint.Description;
            if (string.IsNullOrEmpty(hintText))
            {
                return null;
            }

            MouseHint.TextHint hint = BattleUIController.instance.mouseHint.textHint;
            hint.UpdateHint(hintText, capturePoint.Side);
            return hint.rectTransform;
        }
    }

    public void Init(MapPoint.ObjectivePoint point)
    {
        capturePoint = point;

        basePos = point.transform.position;
        TerrainController.instance.AdjustHeight(ref basePos, 0f);
        UpdatePosition();
        // Update runs once here so the flag and alpha are correct before the first frame.
        Update();
    }

    public void OnEnable()
    {
        // Pairs with OnDisable; Destroy removes the GameObject, which disables it and so detaches
        // from camera changes.
        CameraController.instance.OnCameraChanged += UpdatePosition;
    }

    public void OnDisable()
    {
        CameraController.instance.OnCameraChanged -= UpdatePosition;
    }

    private void UpdatePosition()
    {
        rectTransform.anchoredPosition = RuntimeVars.sceneCamera.WorldToScreenPoint(basePos);
    }

    public void Update()
    {
        if(capturePoint == null)
        {
            return;
        }

        ESide curSide;
        // A zero score is always shown as neutral; otherwise the owner's side is shown, or, when
        // nobody owns the point, the side currently capturing it.
        if (capturePoint.Score == 0)
        {
            curSide = ESide.Neutral;
        }
        else
        {
            curSide = capturePoint.Side != ESide.Neutral ? capturePoint.Side : capturePoint.CaptureSide;
        }



        // Check if side changed
        if (curSide != side)
        {
            if (currentFlag != null)
            {
                currentFlag.gameObject.SetActive(false);
            }

            switch (curSide)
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

            if (currentFlag != null)
            {
                currentFlag.gameObject.SetActive(true);
                // The flag's own color is copied once per switch so that the per-frame alpha
                // change keeps its RGB values.
                currentColor = currentFlag.color;
            }

            side = curSide;
        }

        // Update flag alpha
        if (currentFlag != null)
        {
            // Alpha follows Score divided by captureScore, so the flag fades in as the capture
            // progresses toward captureScore.
            currentColor.a = capturePoint.Score / capturePoint.captureScore;
            currentFlag.color = currentColor;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Input on the marker goes to the game input controller, so clicking or moving over it
        // still reaches ordinary map input handling.
        GameInputController.instance.OnPointerDown(eventData, null);
    }

    public void OnPointerMove(PointerEventData eventData)
    {
        GameInputController.instance.OnPointerMove(null);
    }
    
    public void Destroy()
    {
        Destroy(gameObject);
    }
}
