/*
 * Keeps a screen-space marker over a boost map point and shows a north or south flag sprite for
 * the side that holds it. Init stores the point, projects its height-adjusted world position to
 * the screen and subscribes to camera changes, so the marker follows the view until Destroy
 * unsubscribes. Each frame, Update polls the point's side and changes the flag only when that side
 * differs from the cached one. After the pointer has hovered for waitingTime seconds, it also
 * shows the point's description in a panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary> Client version of BoostPointHud </summary>
public class BoostPointHud : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public RectTransform rectTransform;
    // the image on pointer
    public Image flag;
    // the sprites of nord and soth flags
    public Sprite northFlag;
    public Sprite southFlag;
    public Text descriptionText;
    public GameObject descriptionPanel;

    private ESide side = ESide.Neutral;
    private Vector3 basePos;
    private MapPoint.BoostPoint boostPoint;

    private float timer;
    private bool showDescription;
    /// <summary>
    /// Hover delay in seconds; timer must strictly exceed it, so with 1 the panel appears on the
    /// first frame after a full second of hovering.
    /// </summary>
    private float waitingTime = 1f;

    public void Init(MapPoint.BoostPoint boostPoint)
    {
        this.boostPoint = boostPoint;
        basePos = boostPoint.transform.position;
        TerrainController.instance.AdjustHeight(ref basePos, 0f);
        CameraController.instance.OnCameraChanged += UpdatePosition;
        UpdatePosition();
        // Calling Update once here makes the flag match the point's current side immediately
        // rather than on the next frame.
        Update();
    }

    private void UpdatePosition()
    {
        rectTransform.anchoredPosition = RuntimeVars.sceneCamera.WorldToScreenPoint(basePos);
    }

    protected void Update()
    {
        if(boostPoint == null)
        {
            return;
        }

        ESide s = boostPoint.Side;

        // The timer grows only while hovered and only when there is a description; OnPointerExit
        // resets it to zero and hides the panel.
        if(showDescription && boostPoint.description != null && boostPoint.description != string.Empty)
        {
            timer += Time.deltaTime;

            if (timer > waitingTime)
            {
                descriptionText.text = boostPoint.description;
                descriptionPanel.SetActive(true);
            }
        }

        // Check if side changed
        if (side == s)
        {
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

        // Because side starts as Neutral, a point that stays neutral never reaches the switch, and
        // the flag keeps its initial active state.
        side = s;
    }

    public void Destroy()
    {
        CameraController.instance.OnCameraChanged -= UpdatePosition;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        showDescription = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        showDescription = false;
        timer = 0;
        descriptionPanel.SetActive(false);
    }
}
