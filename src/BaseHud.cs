/*
 * Keeps a screen-space HUD marker over one unit for its whole life. Init binds the marker to a
 * UnitModel and subscribes to camera zoom and selection changes, and Destroy must undo both
 * subscriptions. Each Update fades the canvas group toward the state set by Show or Hide and moves
 * the marker toward the unit's world position at a capped speed. It also toggles the hidden
 * indicator for player units. Subclasses add their own widgets on top of the virtual Init, Update,
 * Selected, OnSurrenderer and Destroy.
 */
using System.Linq;
using FlagEffect;
using GOAP;
using GOAP.AI;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityTimer;
using Object = UnityEngine.Object;
using System.Collections.Generic;

public abstract class BaseHud : MonoBehaviour, IPointerDownHandler, iPointerMoveHandler
{
    public RectTransform rectTransform;
    public CanvasGroup hudGroup;
    public Unit flagEffect;
    /// <summary>
    /// Multiplier applied on top of the zoom-based scale while the player has this unit selected.
    /// </summary>
    public float selectedScale = 1.268f;
    /// <summary>
    /// minScale is used at the closest zoom and maxScale at the farthest, so with these defaults
    /// the marker shrinks as the camera zooms out.
    /// </summary>
    public float minScale = 0.9f;
    public float maxScale = 0.68f;
    public float alphaAppearTime = 2;
    public float alphaDisappearTime = 2;
    /// <summary>
    /// Alpha floor: fading in starts from at least this value, and fading out snaps to zero once
    /// alpha falls below it.
    /// </summary>
    public float alphaDisappearMinThreshold = 0.25f;

    protected UnitModel unit;

    public GameObject hiddenObject;
    /// <summary>
    /// The alpha Update is fading toward: true fades to 1, false fades to 0 and then deactivates
    /// the object.
    /// </summary>
    private bool visible;

    public Image aiMarker;

    /// <summary>
    /// World position the marker was last drawn at; Update moves it toward DesireFlagPos by a
    /// capped step each frame.
    /// </summary>
    private Vector3 lastFlag3DPos;
    private float altitudeOffset;


    /// <summary>
    /// For player units this mirrors whether hiddenObject is active; for other sides it stays
    /// false.
    /// </summary>
    private bool hidden = false;
    private bool isSelected;

    /// <summary>
    /// Order matters: unit and altitudeOffset must be set before RefreshScale and DesireFlagPos
    /// read them.
    /// </summary>
    public virtual void Init(UnitModel unit)
    {
        LevelManager.objectsTracker.AddTrackedObject(this, unit.strID);

        this.unit = unit;

        // Enemy markers never show the hidden indicator, while player markers take their starting
        // state from the prefab.
        if (unit.side != RuntimeVars.playerSide)
        {
            hidden = false;
            hiddenObject.SetActive(hidden);
        }
        else
        {
            hidden = hiddenObject.activeSelf;
        }


        altitudeOffset = UnitView.GetAltitudeOffset(unit);


        CameraController.instance.OnCameraZoom += RefreshScale;
        RefreshScale();

        // Starting from the current target means the first Update moves nothing, instead of
        // gliding in from the origin.
        lastFlag3DPos = DesireFlagPos;

        flagEffect.Init(unit);
        GameInputController.instance.OnSelectionChanged += OnSelectionChanged;
        UpdateAiMarker();
    }

    public UnitModel Unit
    {
        get { return unit; }
    }


    /// <summary>
    /// Snaps straight to the target, skipping the speed cap that Update applies.
    /// </summary>
    public void InitPosition()
    {
        lastFlag3DPos = DesireFlagPos;
        rectTransform.anchoredPosition =
            RuntimeVars.sceneCamera.WorldToScreenPoint(lastFlag3DPos);
    }

    protected virtual void Update()
    {
        if (visible)
        {
            // With the default times, fading in from the 0.25 floor to 1 takes (1 - 0.25) * 2 =
            // 1.5 seconds of real time.
            if (hudGroup.alpha < 1)
            {
                if (hudGroup.alpha < alphaDisappearMinThreshold)
                {
                    hudGroup.alpha = alphaDisappearMinThreshold;
                }
                hudGroup.alpha += RuntimeVars.deltaRealTime / alphaAppearTime;
                if (hudGroup.alpha > 1)
                {
                    hudGroup.alpha = 1;
                }
            }
        }
        else if (hudGroup.alpha > 0)
        {
            // Once alpha drops below the threshold the object is deactivated, so Update stops
            // running until Show reactivates it.
            hudGroup.alpha -= RuntimeVars.deltaRealTime / alphaDisappearTime;
            if (hudGroup.alpha < alphaDisappearMinThreshold)
            {
                hudGroup.alpha = 0;
                gameObject.SetActive(false);
            }
        }

        // The step cap is 20 units per real second, scaled by game speed. For example, with dt
        // 0.02 and speed 1 the cap is 0.4, so a target 2 units away moves 0.4 along the line. The
        // distance is measured between the ConvertPos projections, but the whole 3D offset is
        // scaled.
        Vector3 pos = DesireFlagPos;
        float d = Vector2.Distance(pos.ConvertPos(), lastFlag3DPos.ConvertPos());
        float den = RuntimeVars.deltaRealTime *20f * BattleLogic.instance.GameSpeed;
        if (d > den)
        {
            pos = lastFlag3DPos + (pos - lastFlag3DPos) * den / d;
        }
        rectTransform.anchoredPosition = RuntimeVars.sceneCamera.WorldToScreenPoint(pos);
        lastFlag3DPos = pos;
        // Setting hidden to the inverse of newHidden whenever they are equal leaves hiddenObject
        // active exactly when the unit is not in the state "not visible to AI but visible to
        // enemy".
        if (unit.side == RuntimeVars.playerSide)
        {
            var newHidden = !unit.flags[(int) EUnitState.VisibleToAI] &&
                            unit.flags[(int) EUnitState.VisibleToEnemy];
            if (hidden == newHidden)
            {
                hidden = !hidden;
                hiddenObject.SetActive(hidden);
            }
        }
    }

    public void UpdateAiMarker()
    {
        // Only player units get a marker, and only when the prefab has an aiMarker image.
        if (aiMarker == null || unit.Side != RuntimeVars.playerSide)
        {
            return;
        }
        // uint.MaxValue marks a unit with no division, so there is no commander to show.
        if (unit.DivisionId == uint.MaxValue)
        {
            aiMarker.gameObject.SetActive(false);
            return;
        }
        var commander = CommanderManager.instance.GetCommander(unit.DivisionId);
        if (commander == null)
        {
            aiMarker.gameObject.SetActive(false);
            return;
        }
        aiMarker.sprite = commander.Settings.sprites.hudIndication;
        aiMarker.gameObject.SetActive(true);
    }


    private Vector3 DesireFlagPos
    {
        get
        {
            // A fortified unit is anchored to the fortification centre rather than its own rect;
            // the terrain height and the unit's altitude offset are then added.
            Vector3 pos = unit.Fortification != null
                ? unit.Fortification.Center
                : unit.rect.center.ConvertPos();
            TerrainController.instance.AdjustHeight(ref pos);
            pos.y += altitudeOffset;
            return pos;
        }
    }

    public virtual void Hide()
    {
        visible = false;
    }

    public virtual void Show()
    {
        if (!visible)
        {
            gameObject.SetActive(true);
            // A fully faded marker jumps straight to its target so it does not slide in from a
            // stale position under the speed cap.
            if (hudGroup.alpha <= 0)
            {
                Vector3 pos = DesireFlagPos;
                rectTransform.anchoredPosition = RuntimeVars.sceneCamera.WorldToScreenPoint(pos);
                lastFlag3DPos = pos;
            }
            visible = true;
        }
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        GameInputController.instance.OnPointerDown(eventData, unit);
    }

    /// <summary>
    /// Scale is interpolated linearly by camera height. For example, halfway between minZoomIn and
    /// maxZoomOut gives 0.9 + (0.68 - 0.9) * 0.5 = 0.79, and when selected 0.79 * 1.268 ≈ 1.0.
    /// </summary>
    public virtual void RefreshScale()
    {
        CameraController cc = CameraController.instance;

        float scale = minScale + (maxScale - minScale)*(cc.Position.y - cc.minZoomIn)/(cc.maxZoomOut - cc.minZoomIn);

        if (GameInputController.instance.IsSelectedByPlayer(unit))
        {
            scale *= selectedScale;
        }

        rectTransform.localScale = new Vector3(scale, scale, 1);
    }

    protected virtual bool Selected
    {
        get { return isSelected; }
        set
        {
            // Unchanged values return early, so repeated selection broadcasts post no duplicate
            // advice.
            if (value == isSelected) return;
            if (AdvicerManager.instance != null)
            {
                if (value && Unit.kind == EUnitKind.General)
                {
                    AdvicerManager.instance.PostAdvice("general", unit.transform, unit.side);
                }
            }
            isSelected = value;
            if (isSelected)
            {
                // Moving to the last sibling draws this marker above the other HUD markers under
                // the same parent.
                gameObject.transform.SetAsLastSibling();
            }
        }
    }

    private void OnSelectionChanged(List<UnitModel> units)
    {
        Selected = units.Contains(unit.id);
    }

    /// <summary>
    /// A surrendered unit drops the hidden indicator and loses its AI marker.
    /// </summary>
    public virtual void OnSurrenderer()
    {
        flagEffect.UpdateFlag();
        hidden = false;
        hiddenObject.SetActive(hidden);
        if (unit.Side != RuntimeVars.playerSide)
        {
            aiMarker.gameObject.SetActive(false);
        }
    }

    public virtual void Destroy()
    {
        // unit is cleared first, so subclasses that still need it must use it before calling
        // base.Destroy. Destroy(gameObject) resolves to Object.Destroy, not this virtual method.
        unit = null;
        CameraController.instance.OnCameraZoom -= RefreshScale;
        GameInputController.instance.OnSelectionChanged -= OnSelectionChanged;
        Destroy(gameObject);
    }

    public void OnPointerMove(PointerEventData eventData)
    {
        GameInputController.instance.OnPointerMove(unit);
    }
}
