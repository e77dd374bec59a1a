/*
 * Shows the owning side of one objective point as a flag sprite, polling the point every frame and
 * swapping the sprite only when the side changes. Clicking the icon focuses the camera on the
 * point.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using MapPoint;
using System;

public class MissionUI_CapturePoints_Element : MonoBehaviour, IPointerDownHandler
{
    public Image sideImage;
    public Sprite neutralFlag;
    public Sprite northFlag;
    public Sprite southFlag;

    private ObjectivePoint objectivePoint;
    /// <summary>
    /// Starts as Neutral, so a point that is neutral at Init keeps the sprite set on the prefab.
    /// </summary>
    private ESide currentSide = ESide.Neutral;

    public void Init(ObjectivePoint objectivePoint)
    {
        this.objectivePoint = objectivePoint;
        // Runs one poll immediately so the icon is right before the first frame.
        Update();
    }

    protected void Update()
    {
        if (objectivePoint.Side != currentSide)
        {
            currentSide = objectivePoint.Side;
            sideImage.sprite = GetSideFlag(currentSide);
        }
    }

    private Sprite GetSideFlag(ESide side)
    {
        switch (side)
        {
            case ESide.North:
                return northFlag;
            case ESide.South:
                return southFlag;
            case ESide.Neutral:
                return neutralFlag;
            default:
                // Any side other than North, South or Neutral, ESide.Any included, throws here.
                throw new Exception("Unknown side " + side);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        CameraController.instance.Focus(objectivePoint.transform.position.ConvertPos());
    }
}
