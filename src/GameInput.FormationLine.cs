/*
 * Wraps a formation line that the player draws with the mouse and that holds units as a front
 * line. StartDrawingSelection resets the line to a single point. UpdateDrawSelection then appends
 * the cursor position and redraws the arrow once the line is valid. AddUnit sets a unit's hold
 * priority and radius before FrontLinesHolder places it along the line facing Direction, and
 * ReleaseUnit reverses both.
 */
using GOAP;
using UnityEngine;
using System.Collections.Generic;


public class GameInputFormationLine
{
    readonly Arrow selectionArrow;
    /// <summary>
    /// Pairs the drawn line with the placeholders that FrontLinesHolder fills; the constructor
    /// builds the line's formation from the default config values.
    /// </summary>
    readonly FrontLinesHolder.Desc formationLine = new FrontLinesHolder.Desc();
    readonly Vector2 nullVector = new Vector2(0f, 0f);


    public GameInputFormationLine(Arrow.EType arrowType)
    {
        LevelManager.objectsTracker.AddTrackedObject(this, string.Empty);

        selectionArrow = new Arrow(arrowType, ESide.Neutral, string.Empty);
        formationLine.line = new FormationLine();
        GroupFormationData formationSetting = Config.defaultFormationData;
        formationLine.line.Formation = GroupFormation.Create(formationSetting.rows, formationSetting.nextRowInterval, formationSetting.nextUnitInterval, formationSetting.emptyPlaceholderWidth, "FrontLineHolder", false);
    }

    public List<FormationPlaceholder> Placeholders { get { return formationLine.placeholders; } }
    public bool IsValid { get { return formationLine.line.IsValid; } }
    public Vector2 RootPoint { get { return formationLine.line.RootPoint; } }
    /// <summary>
    /// Reads the first point, so it needs at least one point added by StartDrawingSelection.
    /// </summary>
    public Vector2 StartPoint { get { return formationLine.line.Points[0]; } }
    /// <summary>
    /// AddUnit passes this to FrontLinesHolder, so it should be set before units are added.
    /// </summary>
    public Vector2 Direction { get; set; }


    public void AddUnit(UnitModel unit)
    {
        unit.keepPosPriority = MonoBehaviourSingleton<UnitPreference>.instance.divisionFrontlinePriority;
        unit.placeholderRadius = MonoBehaviourSingleton<UnitPreference>.instance.divisionFronlineRadius;
        FrontLinesHolder.AddUnitToFrontLine(unit, formationLine, Direction);
    }

    public void ReleaseUnit(UnitModel unit)
    {
        // Zeroing both undoes what AddUnit set before the unit leaves the line.
        unit.keepPosPriority = 0f;
        unit.placeholderRadius = 0f;
        formationLine.Release(unit);
    }

    public void StartDrawingSelection(Vector2 point)
    {
        formationLine.line.Reset();
        formationLine.line.TryToAddPoint(point);
    }

    public void UpdateDrawSelection()
    {
        Vector2 dragD = RaycastUtil.GetPosFromMouse(true);
        formationLine.line.TryToAddPoint(dragD);

        // The arrow is rebuilt only while the line reports itself valid, so nothing is drawn from
        // an invalid line.
        if (formationLine.line.IsValid)
            selectionArrow.Init(formationLine.line.Points, nullVector, false, false, false, 1f, 0f, false);
    }

    public void ResetPlaceholders()
    {

    }

    public void Update()
    {
        selectionArrow.Update(0f);
    }

    public void HideLine()
    {
        // Hide and show both check validity, matching the condition under which
        // UpdateDrawSelection draws the arrow.
        if (formationLine.line.IsValid)
            selectionArrow.Hide();
    }

    public void ShowLine()
    {
        if (formationLine.line.IsValid)
            selectionArrow.Init(formationLine.line.Points, nullVector, false, false, false, 1f, 0f, false);
    }



    public bool Interpolate(float relativeOffset, float formationLength, out Vector2 offset, out Vector2 direction)
    {
        return formationLine.line.Interpolate(relativeOffset, formationLength, out offset, out direction);
    }
}
