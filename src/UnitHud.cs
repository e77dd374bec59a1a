/*
 * Extends the unit marker for regular units. It adds an HP label, a name that is dimmed unless the
 * unit is selected, and star icons trimmed to the unit's star count. It also shows order icons for
 * hold position, hold fire, fortify and supply, plus one timed notification at a time. Most
 * notification methods also post an advice message when an AdvicerManager exists. Init subscribes
 * to HP changes and Destroy must unsubscribe before the base clears unit. The mouse hint is only
 * given when reconnaissance allows it.
 */
using System;
using GOAP;
using GOAP.AI;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using UnityTimer;

public class UnitHud : BaseHud, iMouseHint
{
    [SerializeField]
    private Text hpText;
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private GameObject[] stars;
    [SerializeField]
    private GameObject fortify;
    [SerializeField]
    private GameObject holdPosition;
    [SerializeField]
    private GameObject holdFire;
    [SerializeField]
    private Image supplyIcon;
    [SerializeField]
    private GameObject routNotification;
    [SerializeField]
    private GameObject chargeNotification;
    [SerializeField]
    private GameObject holdNotification;
    [SerializeField]
    private GameObject runNotification;
    [SerializeField]
    private GameObject rearFlankedNotification;
    [SerializeField]
    private GameObject flankedNotification;
    [SerializeField]
    private GameObject meleeNotification;
    [SerializeField]
    private GameObject spotNotification;
    [SerializeField]
    private GameObject ammoNotification;
    [SerializeField]
    private GameObject lowAmmoNotification;
    [SerializeField]
    private GameObject exhaustedNotification;
    [SerializeField]
    private GameObject emptyAmmoNotification;
    [SerializeField]
    private GameObject surrenderNotification;
    [SerializeField]
    private GameObject friendlyFireNotification;
    [SerializeField]
    private GameObject selectedObject;

    /// <summary>
    /// The notification now shown; it is only valid while notificationTimeout is not -1.
    /// </summary>
    private GameObject currentNotification;

    [SerializeField]
    private float notSelectedNameAlpha = 0.6f;

    [SerializeField]
    private Sprite[] supplyMode;

    /// <summary>
    /// Timer id of the pending hide, or -1 when no notification is waiting.
    /// </summary>
    private int notificationTimeout = -1;

    public RectTransform HintGO
    {
        get
        {
            // unit is null after Destroy, so no hint is given then.
            if (unit == null)
            {
                return null;
            }
            // Outside historical battles, the player's commander needs a reconnaissance bonus of
            // at least 3 to see unit hints.
            if (PlayerController.instance.Commander.ReconnaissanceBonus < 3 &&
                RuntimeVars.startMode != EStartMode.HistoricalBattle)
            {
                return null;
            }
            var textHint = BattleUIController.instance.mouseHint.textHint;
            textHint.UpdateHint(unit.GetHint(), unit.Side);
            return textHint.rectTransform;
        }
    }

    public override void Init(UnitModel u)
    {
        base.Init(u);

        int stars = u.Stars;
        // Star slots at or above the unit's star count are destroyed and nulled. For example, with
        // 3 slots and Stars = 1, slots 2 and 1 are removed and slot 0 is kept. UpdateStars skips
        // the null entries.
        for (int i = this.stars.Length - 1; i >= 0; i--)
        {
            if (stars <= i)
            {
                Destroy(this.stars[i].gameObject);
                this.stars[i] = null;
            }
        }
        UpdateStars();

        u.OnIntHPChanged += OnIntHPChanged;
        // Called once by hand so the label shows the HP before the first change event.
        OnIntHPChanged(u.IntHP);

        var color = nameText.color;
        // Names start dimmed; the Selected setter raises alpha to 1 on selection.
        color.a = notSelectedNameAlpha;
        nameText.color = color;

        nameText.text = u.name;

        if (!u.abilProps.holdPosition)
            holdPosition.gameObject.SetActive(false);
        // Skirmish units keep the hold-fire icon even without the holdFire ability.
        if (!u.abilProps.holdFire && u.kind != EUnitKind.Skirmish)
            holdFire.gameObject.SetActive(false);
        if (!u.abilProps.fortify)
            fortify.gameObject.SetActive(false);
        // For the player's side the supply icon stays only on Supply units; other sides keep the
        // prefab's state.
        if (u.kind != EUnitKind.Supply && u.side == RuntimeVars.playerSide)
            supplyIcon.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only the setter is overridden, so reads still use the base getter. This setter updates the
    /// name alpha and selection frame even when the base setter returns early for an unchanged
    /// value.
    /// </summary>
    protected override bool Selected
    {
        set
        {
            base.Selected = value;
            if (value)
            {
                Color color = nameText.color;
                color.a = 1;
                nameText.color = color;

                selectedObject.SetActive(true);
            }
            else
            {
                Color color = nameText.color;
                color.a = notSelectedNameAlpha;
                nameText.color = color;

                selectedObject.SetActive(false);
            }
        }
    }

    public void HoldFlag()
    {
        holdPosition.SetActive(true);
    }

    public void HoldFireFlag()
    {
        holdFire.SetActive(true);
    }

    public void FortifyFlag()
    {
        fortify.SetActive(true);
    }

    /// <summary>
    /// supplyMode[0] is the artillery sprite and supplyMode[1] the infantry sprite. If the infantry
    /// supply flag is already set, the icon is hidden rather than showing either mode.
    /// </summary>
    public void SupplyArtilleryFlag()
    {
        if (unit.flags[(int) EUnitState.SupplyInfantry])
        {
            supplyIcon.gameObject.SetActive(false);
            return;
        }
        supplyIcon.gameObject.SetActive(true);
        supplyIcon.sprite = supplyMode[0];
    }

    /// <summary>
    /// Mirror of SupplyArtilleryFlag: the icon is hidden if the artillery supply flag is already
    /// set.
    /// </summary>
    public void SupplyInfantryFlag()
    {
        if (unit.flags[(int) EUnitState.SupplyArtillery])
        {
            supplyIcon.gameObject.SetActive(false);
            return;
        }
        supplyIcon.gameObject.SetActive(true);
        supplyIcon.sprite = supplyMode[1];
    }


    public void CancelHoldFlag()
    {
        holdPosition.SetActive(false);
    }

    public void CancelHoldFireFlag()
    {
        holdFire.SetActive(false);
    }

    public void CancelFortify()
    {
        fortify.SetActive(false);
    }

    /// <summary>
    /// If infantry supply is still flagged, the icon falls back to the infantry sprite instead of
    /// disappearing.
    /// </summary>
    public void CancelSupplyArtillery()
    {
        if (unit.flags[(int) EUnitState.SupplyInfantry])
        {
            supplyIcon.gameObject.SetActive(true);
            supplyIcon.sprite = supplyMode[1];
            return;
        }
        supplyIcon.gameObject.SetActive(false);
    }

    /// <summary>
    /// If artillery supply is still flagged, the icon falls back to the artillery sprite.
    /// </summary>
    public void CancelSupplyInfantry()
    {
        if (unit.flags[(int) EUnitState.SupplyArtillery])
        {
            supplyIcon.gameObject.SetActive(true);
            supplyIcon.sprite = supplyMode[0];
            return;
        }
        supplyIcon.gameObject.SetActive(false);
    }

    private void OnIntHPChanged(int newValue)
    {
        hpText.text = newValue.ToString();
    }

    /// <summary>
    /// The notification methods here are marked UsedImplicitly, so keep their names and signatures.
    /// </summary>
    [UsedImplicitly]
    private void ShowRoutNotification()
    {
        // Rout advice is skipped for captured units, but the notification still shows.
        if (AdvicerManager.instance != null && !Unit.IsCaptured)
        {
            AdvicerManager.instance.PostAdvice("rout", unit.transform, unit.side);
        }
        ShowNotification(routNotification);
    }

    [UsedImplicitly]
    private void ShowChargeNotification()
    {
        if (AdvicerManager.instance != null)
        {
            AdvicerManager.instance.PostAdvice("charge", unit.transform, unit.side);
        }
        ShowNotification(chargeNotification);
    }

    [UsedImplicitly]
    private void ShowHoldNotification()
    {
        ShowNotification(holdNotification);
    }

    [UsedImplicitly]
    private void ShowRunNotification()
    {
        if (AdvicerManager.instance != null)
        {
            AdvicerManager.instance.PostAdvice("run", unit.transform, unit.side);
        }
        ShowNotification(runNotification);
    }

    /// <summary>
    /// Both rear and side flanking post the same "flank" advice key and differ only in the
    /// notification shown.
    /// </summary>
    [UsedImplicitly]
    private void ShowRearFlankedNotification()
    {
        if (AdvicerManager.instance != null)
        {
            AdvicerManager.instance.PostAdvice("flank", unit.transform, unit.side);
        }
        ShowNotification(rearFlankedNotification);
    }

    [UsedImplicitly]
    private void ShowFlankedNotification()
    {
        if (AdvicerManager.instance != null)
        {
            AdvicerManager.instance.PostAdvice("flank", unit.transform, unit.side);
        }
        ShowNotification(flankedNotification);
    }

    [UsedImplicitly]
    private void ShowMeleeNotification()
    {
        ShowNotification(meleeNotification);
    }

    [UsedImplicitly]
    private void ShowSpotNotification()
    {
        if (AdvicerManager.instance != null)
        {
            AdvicerManager.instance.PostAdvice("spot", unit.transform, unit.side);
        }
        ShowNotification(spotNotification);
    }

    [UsedImplicitly]
    private void ShowAmmoNotification()
    {
        ShowNotification(ammoNotification);
    }

    [UsedImplicitly]
    private void ShowEmptySupplyNotification()
    {
        ShowNotification(emptyAmmoNotification);
    }

    [UsedImplicitly]
    private void ShowLowAmmoNotification()
    {
        if (AdvicerManager.instance != null)
        {
            AdvicerManager.instance.PostAdvice("ammo", unit.transform, unit.side);
        }
        ShowNotification(lowAmmoNotification);
    }

    [UsedImplicitly]
    private void ShowExhaustedNotification()
    {
        ShowNotification(exhaustedNotification);
    }

    [UsedImplicitly]
    private void ShowSurrenderNotification()
    {
        // A surrender posts two advice keys, "surrender" then "captured", before showing the
        // notification.
        if (AdvicerManager.instance != null)
        {
            AdvicerManager.instance.PostAdvice("surrender", unit.transform, unit.side);
        }
        if (AdvicerManager.instance != null)
        {
            AdvicerManager.instance.PostAdvice("captured", unit.transform, unit.side);
        }
        ShowNotification(surrenderNotification);
    }

    [UsedImplicitly]
    private void ShowFriendlyFireNotification()
    {
        ShowNotification(friendlyFireNotification);
    }

    private void ShowNotification(GameObject notification)
    {
        // Only one notification shows at a time: a new one hides the previous one and cancels its
        // timer, then starts its own 2-second timer.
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
        // The id is reset first so ShowNotification will not try to cancel a timer that has
        // already fired.
        notificationTimeout = -1;
        currentNotification.SetActive(false);
    }

    public override void OnSurrenderer()
    {
        base.OnSurrenderer();
        // Stars are hidden once the unit has surrendered.
        UpdateStars();
    }

    protected override void Update()
    {
        // This runs after the base Update and gets the final say on hiddenObject each frame.
        base.Update();
        if (unit.side == RuntimeVars.playerSide)
        {
            var newHidden = !unit.flags[(int) EUnitState.VisibleToAI] &&
                            unit.flags[(int) EUnitState.VisibleToEnemy];
            // A fortified unit never shows the hidden indicator; otherwise it is shown unless the
            // unit is hidden from the AI but visible to the enemy.
            if (unit.Fortification != null)
            {
                hiddenObject.SetActive(false);
            }
            else
            {
                hiddenObject.SetActive(!newHidden);
            }
        }
    }

    private void UpdateStars()
    {
        // Stars are shown unless the unit has surrendered.
        var active = !unit.State(EUnitState.Surrendered);
        for (int i = stars.Length - 1; i >= 0; i--) if (stars[i] != null)
        {
            stars[i].gameObject.SetActive(active);
        }
    }

    public override void Destroy()
    {
        // This must come before base.Destroy, which sets unit to null.
        unit.OnIntHPChanged -= OnIntHPChanged;
        if (notificationTimeout >= 0)
        {
            UnityTimer.Timer.RemoveTimeout(notificationTimeout);
            notificationTimeout = -1;
        }
        base.Destroy();
    }
}
