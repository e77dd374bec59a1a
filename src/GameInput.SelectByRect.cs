/*
 * Lets the player lasso units by drawing a freehand loop with the mouse. StartDrawingSelection
 * seeds the point list with the cursor position. UpdateDrawSelection appends points and shows the
 * arrow once more than five exist, and EndDrawSelection fades it out. AnalizeSelectionArrow treats
 * the points as a closed polygon and fills selectedUnits with up to 15 of the player's unlocked
 * units that have a rect corner inside it. Points are capped at 250, matching the list's initial
 * capacity.
 */
using GOAP;
using UnityEngine;
using System.Collections.Generic;

public class GameInputUnitSelector
{
    /// <summary>
    /// Longest step between stored points; longer drags are split into steps of this length.
    /// </summary>
    const float MinDistance = 750f;
    readonly Arrow selectionArrow;
    public readonly List<UnitModel> selectedUnits = new List<UnitModel>();
    readonly List<Vector2> selectionArrowPoints  = new List<Vector2>(250);
    readonly Vector2 nullVector = new Vector2(0f, 0f);
    

    public GameInputUnitSelector()
    {
        LevelManager.objectsTracker.AddTrackedObject(this, string.Empty);

        selectionArrow = new Arrow(Arrow.EType.SelectionLine, ESide.Neutral, string.Empty);
    }

    public bool IsValid
    {
        get
        {
            // Sums squared segment lengths rather than lengths, so a single segment of length 6
            // gives 36 and counts as valid, while one of length 5 gives 25 and does not.
            float sumDistance = 0f;
            for (int i = 1; i < selectionArrowPoints.Count; i++)
                sumDistance += (selectionArrowPoints[i] - selectionArrowPoints[i - 1]).sqrMagnitude;
            return sumDistance > 30f;
        }
    }

    public void StartDrawingSelection()
    {
        Vector2 startPoint = RaycastUtil.GetPosFromMouse(true);
        selectionArrowPoints.Clear();
        selectionArrowPoints.Add(startPoint);
    }

    /// <summary>
    /// Must follow StartDrawingSelection, because TryAddPoint2Selection reads the last stored point
    /// and would throw on an empty list.
    /// </summary>
    public void UpdateDrawSelection()
    {
        Vector2 finishPoint = RaycastUtil.GetPosFromMouse(true);

        TryAddPoint2Selection(finishPoint);

        if (selectionArrowPoints.Count > 5)
        {
            selectionArrow.Init(selectionArrowPoints, nullVector, false, false, false, 1f, 0f, false);
        }
    }

    public void Update()
    {
        selectionArrow.Update(0f);
    }

    public void EndDrawSelection()
    {
        // Same more-than-five test as UpdateDrawSelection, so only an arrow that was shown gets
        // faded.
        if (selectionArrowPoints.Count > 5)
        {
            selectionArrow.Fadeout(false);
        }
    }

    /// <summary>
    /// Tests whether segment p0-p1 crosses segment p2-p3 by solving for the parameters s and t
    /// along each; both in [0,1] means the crossing lies on both segments. Parallel segments give a
    /// zero denominator and are reported as not crossing.
    /// </summary>
    static bool IsIntersecting(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
    {
        var s1x = p1.x - p0.x;
        var s1y = p1.y - p0.y;
        var s2x = p3.x - p2.x;
        var s2y = p3.y - p2.y;

        var denom = -s2x * s1y + s1x * s2y;

        if (denom == 0)
            return false; // collinear

        var s3x = p0.x - p2.x;
        var s3y = p0.y - p2.y;

        var s = (-s1y * s3x + s1x * s3y) / denom;
        var t = (s2x * s3y - s2y * s3x) / denom;

        return s >= 0f && s <= 1f && t >= 0f && t <= 1f;
    }

    public void AnalizeSelectionArrow()
    {
        // Far end of the test segment cast from each rect corner; an odd count of crossings with
        // the loop's edges marks that corner as inside (even-odd rule).
        Vector2 farOutPos = new Vector2(100000f, 100000f);

        int intersection0 = 0;
        int intersection1 = 0;
        int intersection2 = 0;
        int intersection3 = 0;

        selectedUnits.Clear();
        int points = selectionArrowPoints.Count;

        int unitsCount = MonoBehaviourSingleton<UnitManager>.instance.unitsCount;
        UnitModel[] units = MonoBehaviourSingleton<UnitManager>.instance.units;

        for (int i = 0; i < unitsCount; i++)
        {
            UnitModel unit = units[i];
            if (unit.side == RuntimeVars.playerSide && !unit.Locked)
            {
                intersection0 = 0;
                intersection1 = 0;
                intersection2 = 0;
                intersection3 = 0;

                for (int l = 0; l < points; l++)
                {
                    Vector2 arrPoint = selectionArrowPoints[l];
                    // Wraps the last point back to the first, closing the loop even though the
                    // drawn path may not return to its start.
                    Vector2 nextArrPoint = selectionArrowPoints[l == points - 1 ? 0 : l + 1];

                    if (IsIntersecting(unit.rect.points[0], farOutPos, arrPoint, nextArrPoint))
                        intersection0++;
                    if (IsIntersecting(unit.rect.points[1], farOutPos, arrPoint, nextArrPoint))
                        intersection1++;
                    if (IsIntersecting(unit.rect.points[2], farOutPos, arrPoint, nextArrPoint))
                        intersection2++;
                    if (IsIntersecting(unit.rect.points[3], farOutPos, arrPoint, nextArrPoint))
                        intersection3++;
                }

                // A unit is selected if any one of its four corners is inside, so a rect that is
                // only partly enclosed still counts.
                if (intersection0 % 2 != 0 || intersection1 % 2 != 0 || intersection2 % 2 != 0 || intersection3 % 2 != 0)
                {
                    selectedUnits.Add(unit);
                    // Stops scanning at 15 selected units; later units in the array are not
                    // considered.
                    if (selectedUnits.Count >= 15)
                        break;
                }
            }
        }
    }

    void TryAddPoint2Selection(Vector2 finishPoint)
    {
        // Step vector toward the cursor, at most MinDistance long.
        Vector2 direction = Vector2.ClampMagnitude(finishPoint - selectionArrowPoints[selectionArrowPoints.Count - 1], MinDistance);

        float dist = Vector2.Distance(finishPoint, selectionArrowPoints[selectionArrowPoints.Count - 1]);

        // Moves shorter than 40 add nothing, which keeps points from bunching when the mouse
        // barely moves.
        if (dist >= 40f)
        {
            // Example: last point (0,0) and cursor (1600,0) give dist 1600 and 2 steps, adding
            // (750,0) and (1500,0), then the cursor point (1600,0) is appended below. A move of
            // 300 gives 0 steps and only the cursor point is added.
            int segments = (int)(dist / MinDistance);
            // Clamps the step count so the list never grows past 250 points.
            if (selectionArrowPoints.Count + segments > 250)
                segments = 250 - selectionArrowPoints.Count;
            for (; segments > 0; --segments)
            {
                selectionArrowPoints.Add(selectionArrowPoints[selectionArrowPoints.Count - 1] + direction);
            }

            if (finishPoint != selectionArrowPoints[selectionArrowPoints.Count - 1] && selectionArrowPoints.Count < 250)
            {
                selectionArrowPoints.Add(finishPoint);
            }
        }
    }
}
