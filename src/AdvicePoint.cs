/*
 * A world point that holds one hint and sends it to the battlefield hint manager the first time a
 * matching unit comes close. The point's position is stored as a 2D value of its ground-plane x
 * and z. Visibility range shrinks with the unit's stealth but never goes below a global minimum.
 */
using UnityEngine;
using GOAP;

public class AdvicePoint : MonoBehaviour
{
    public Advice advice;
    [SerializeField]
    private float visibleDistance = 500;
    [HideInInspector]
    Vector2 pos;

    public bool triggered;

    protected void Awake()
    {
        pos = transform.position.ConvertPos();
    }

    private bool InRange(UnitModel unit, float range)
    {
        var unitPos = unit.Position;

        float dX = unitPos.x - pos.x;
        float dZ = unitPos.z - pos.y;
        float r = dX * dX + dZ * dZ;
        var bounds = unit.rect.size;
        // A cheap first test. If the squared centre distance is larger than range² plus the
        // squared width and height of the unit's rectangle, the unit is out of range. Example:
        // range 100 with a 30×40 rectangle gives a limit of 12500.
        if (r > range * range + bounds.x * bounds.x + bounds.y * bounds.y)
            return false;
        float distance = RotatedRect.SqrDistancePointRect(ref pos, unit.rect);

        return distance < range * range;
    }

    public bool IsVisible(UnitModel unit)
    {
        if (triggered)
            return false;
        if (advice.side != ESide.North && advice.side != ESide.Middle)
            return false;
        if (unit.side != advice.side)
            return false;
        // Example: visibleDistance 500 and stealthRange 150 give a range of 350, unless minRange
        // is larger.
        var range = Mathf.Max(UnitPreference.instance.specialModifiers.minRange, visibleDistance - unit.stealthRange);
        return InRange(unit, range);
    }

    public void ShowAdvice()
    {
        AdvicerManager.instance.PostAdvice(advice, transform.position);
        // After this, IsVisible always returns false for this point.
        triggered = true;
    }
}
