/*
 * Adds to the base unit marker a general's name label, a hold-position icon and one timed
 * notification. Showing a new notification hides the previous one and cancels its timer. Destroy
 * clears any pending timer before the base teardown.
 */
using GOAP;
using UI.Battle.HUD.Unit;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;
using UnityTimer;

[UsedImplicitly]
public class GeneralHud : BaseHud
{
    public Text nameText;
    [SerializeField]
    private GameObject holdPosition;
    [SerializeField]
    private GameObject holdNotification;

    private GameObject currentNotification;
    /// <summary>
    /// Timer id of the notification waiting to be hidden, or -1 when none is pending.
    /// </summary>
    private int notificationTimeout = -1;

    public override void Init(UnitModel unit)
    {
        base.Init(unit);
        nameText.text = unit.name;
    }

    public override void Destroy()
    {
        // Cancels a pending timer so DeactivateNotification cannot run after the object is
        // destroyed.
        if (notificationTimeout >= 0)
        {
            UnityTimer.Timer.RemoveTimeout(notificationTimeout);
            notificationTimeout = -1;
        }
        base.Destroy();
    }

    public void HoldFlag()
    {
        holdPosition.SetActive(true);
    }

    public void CancelHoldFlag()
    {
        holdPosition.SetActive(false);
    }

    /// <summary>
    /// Keep this name and signature, since the method is marked UsedImplicitly.
    /// </summary>
    [UsedImplicitly]
    private void ShowHoldNotification()
    {
        ShowNotification(holdNotification);
    }

    private void ShowNotification(GameObject notification)
    {
        // Only one notification shows at a time: the previous one is hidden and its timer dropped
        // before the new one starts its 2-second timer.
        if (notificationTimeout >= 0)
        {
            UnityTimer.Timer.RemoveTimeout(notificationTimeout);
            currentNotification.SetActive(false);
        }
        currentNotification = notification;
        currentNotification.SetActive(true);
        notificationTimeout = UnityTimer.Timer.SetTimeout(DeactivateNotification, 2f);
    }

    private void DeactivateNotification()
    {
        notificationTimeout = -1;
        currentNotification.SetActive(false);
    }
}
