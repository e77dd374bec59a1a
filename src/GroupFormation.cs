/*
 * Turns a formation template into a working layout for a list of units. Create copies the template
 * rows so each instance owns its placeholder state. Assign seats each unit in a placeholder that
 * accepts its kind, swaps same-kind units to shorten the distances they must walk, then lays rows
 * out from unit sizes and centers the result on the origin. UpdatePlaceholders wraps Assign for
 * callers, RemoveUnit unlinks one unit and may call Release once the formation is empty, and
 * CanMove holds back units whose front rows are still farther from place. Units and placeholders
 * point at each other, and the code keeps both links in step.
 */
using GOAP;
using System.Collections.Generic;
using UnityEngine;

public class GroupFormation : ObjectsPool<GroupFormation>
{
    /// <summary>
    /// Scratch list refilled on each ProcessKind call. It holds placeholders of one unit kind at a
    /// time and is cleared again in Create and when the formation becomes empty.
    /// </summary>
    private readonly List<GroupFormationData.Placeholder> tmpPlaceholders = new(15);

    /// <summary>
    /// When true, RemoveUnit calls Release as soon as the last unit has left.
    /// </summary>
    private bool autoRelease;

    public GroupFormationData.Row[] rows;

    private float nextRowInterval;
    private float nextUnitInterval;
    private float emptyPlaceholderWidth;

    public string debugName;
    private static int lastId;
    /// <summary>
    /// Set once when the object is constructed, from a static counter, so ToString gives distinct
    /// names such as Group_3 even when several formations share one debugName.
    /// </summary>
    public readonly int id = ++lastId;

    // Group (formation)
    public static GroupFormation Create(GroupFormationData.Row[] rows, float nextRowInterval, float nextUnitInterval, float emptyPlaceholderWidth, string name,
        bool autoRelease = false)
    {
        var formation = Allocate();

        formation.debugName = name;
        formation.autoRelease = autoRelease;

        // Rows and placeholders are copied so that assignments made on this instance never write
        // into the template objects. assignedUnit starts as null. The kind array is shared with
        // the template, not copied.
        formation.rows = new GroupFormationData.Row[rows.Length];

        for (int i = 0; i < rows.Length; i++)
        {
            formation.rows[i] = new GroupFormationData.Row();

            var placeholders = rows[i].placeholders;
            var placeholdersDel = new GroupFormationData.Placeholder[placeholders.Length];

            formation.rows[i].placeholders = placeholdersDel;
            for (int j = 0; j < placeholders.Length; j++)
            {
                placeholdersDel[j] = new GroupFormationData.Placeholder
                {
                    fillPriority = placeholders[j].fillPriority,
                    kind = placeholders[j].kind,
                    assignedOffset = placeholders[j].assignedOffset
                };
            }
        }

        formation.nextRowInterval = nextRowInterval;
        formation.nextUnitInterval = nextUnitInterval;
        formation.emptyPlaceholderWidth = emptyPlaceholderWidth;

        formation.tmpPlaceholders.Clear();
        return formation;
    }

    /// <summary>
    /// Both output lists are cleared and then filled in row-major order with one entry per seated
    /// unit, so selectionHighlight[k] and groupPlaceholders[k] always describe the same unit. Empty
    /// placeholders add nothing to either list.
    /// </summary>
    public void UpdatePlaceholders(List<UnitModel> units, List<FormationPlaceholder> selectionHighlight, List<Vector2> groupPlaceholders, Vector2 target,
        Vector2 direction)
    {
        selectionHighlight.Clear();
        groupPlaceholders.Clear();

        Assign(units, target, direction);

        for (int i = 0, rowCount = rows.Length; i < rowCount; i++)
        {
            GroupFormationData.Row row = rows[i];

            for (int j = 0, len = row.placeholders.Length; j < len; j++)
            {
                GroupFormationData.Placeholder p = row.placeholders[j];
                if (p.assignedUnit == null)
                {
                    continue;
                }

                selectionHighlight.Add(new FormationPlaceholder(p.assignedUnit));
                groupPlaceholders.Add(p.assignedOffset);
            }
        }
    }

    /// <summary>
    /// Improves seating within one kind by pairwise swaps. For each pair it compares the summed
    /// distances from both placeholder offsets to their current units against the sum with the
    /// units exchanged, and swaps when that is shorter.
    /// </summary>
    private void ProcessKind(EUnitKind kind)
    {
        tmpPlaceholders.Clear();

        GroupFormationData.Placeholder placeholder;
        for (int i = 0, rowCount = rows.Length; i < rowCount; i++)
        {
            GroupFormationData.Row row = rows[i];

            for (int j = 0, len = row.placeholders.Length; j < len; j++)
            {
                placeholder = row.placeholders[j];
                if (placeholder.assignedUnit != null && placeholder.assignedUnit.kind == kind)
                {
                    tmpPlaceholders.Add(placeholder);
                }
            }
        }

        var count = tmpPlaceholders.Count;

        var unoptimized = false;
        // Passes repeat while the previous pass made any swap, up to 10 passes. The result is
        // therefore a local improvement and not a guaranteed best matching.
        var iterationsMax = 10;
        do
        {
            unoptimized = false;
            // optimizing units
            for (var i = 0; i + 1 < count; i++)
            {
                placeholder = tmpPlaceholders[i];
                Vector2 crossA = placeholder.assignedUnit.PositionV2;

                var crossSumBefore = Vector2.Distance(placeholder.assignedOffset, crossA);
                for (var j = i + 1; j < count; j++)
                {
                    GroupFormationData.Placeholder other = tmpPlaceholders[j];
                    Vector2 crossB = other.assignedUnit.PositionV2;
                    var crossSumBeforeOther = Vector2.Distance(placeholder.assignedOffset, crossB);

                    // Example: offsets at x=0 and x=10 with units standing at x=10 and x=0 give
                    // 10+10=20 before the swap and 0+0=0 after it, so the units are swapped.
                    if (crossSumBefore + Vector2.Distance(other.assignedOffset, crossB) > crossSumBeforeOther + Vector2.Distance(other.assignedOffset, crossA))
                    {
                        // After a swap, the running distance and position describe the
                        // placeholder's new unit, so later j values are compared against that
                        // unit.
                        crossSumBefore = crossSumBeforeOther;
                        crossA = crossB;

                        UnitModel tmp = placeholder.assignedUnit;
                        placeholder.assignedUnit = other.assignedUnit;
                        other.assignedUnit = tmp;

                        unoptimized = true;
                    }
                }
            }

            iterationsMax--;
        } while (unoptimized && iterationsMax > 0);
    }

    /// <summary>
    /// Swaps happen only inside one kind, so each unit keeps a placeholder that GetNextPlaceholder
    /// picked for its kind.
    /// </summary>
    private void OptimizePositions()
    {
        ProcessKind(EUnitKind.Artillery);
        ProcessKind(EUnitKind.Cavalry);
        ProcessKind(EUnitKind.General);
        ProcessKind(EUnitKind.Infantry);
        ProcessKind(EUnitKind.Skirmish);
    }

    public void Assign(List<UnitModel> units, Vector2 target, Vector2 forward)
    {
        int rowCount = rows.Length;
        int unitCount = units.Count;

        UnitModel unit;

        GroupFormationData.Placeholder placeholder;
        GroupFormationData.Row row;


        // right is forward turned a quarter turn clockwise, so forward (0,1) gives right (1,0).
        // The temporary grid is 50 across per placeholder and 20 back per row.
        Vector2 right = new(forward.y, -forward.x);
        forward *= 20;
        right *= 50;

        for (int i = 0; i < rowCount; i++)
        {
            row = rows[i];
            for (int j = 0, len = row.placeholders.Length; j < len; j++)
            {
                placeholder = row.placeholders[j];

                // Clears the previous seating on both sides. An error is logged when the unit's
                // back-reference points at another formation, but the links are cleared anyway.
                if (placeholder.assignedUnit != null)
                {
                    if (placeholder.assignedUnit.groupFormation != this)
                    {
                        Debug.LogError(placeholder.assignedUnit + " is referenced from " + this + " but keeps reference to another formation " +
                                       (placeholder.assignedUnit.groupFormation == null ? "null" : placeholder.assignedUnit.groupFormation + ""));
                    }

                    placeholder.assignedUnit.groupFormation = null;
                    placeholder.assignedUnit = null;
                }

                // Example with target (0,0), forward (0,1) and row 1 holding 3 placeholders: j =
                // 0, 1, 2 give x = -75, -25, 25 and y = -20. These spots exist only for the
                // distance comparison in OptimizePositions.
                placeholder.assignedOffset = right * (-len / 2f + j) - forward * i + target;
            }
        }

        for (int i = 0; i < unitCount; i++)
        {
            unit = units[i];
            // Units are seated in list order, so earlier units get first pick of the
            // highest-priority matching placeholders.
            placeholder = GetNextPlaceholder(unit.kind);

            placeholder.assignedUnit = unit;

            unit.ExitFromGroup();
            unit.groupFormation = this;
        }

        // Must run between seating and layout, because the layout pass below overwrites every
        // filled offset with values that no longer depend on target.
        OptimizePositions();

        // Rows are laid out top to bottom. Each unit is placed left to right by its line-formation
        // width, with nextUnitInterval between units. Every empty placeholder met after a unit
        // with nonzero height adds emptyPlaceholderWidth. Empty placeholders before the first unit
        // add nothing, and counts left at the row's end are dropped.
        var totalHeight = 0f;
        for (var i = 0; i < rowCount; i++)
        {
            row = rows[i];
            var len = row.placeholders.Length;

            var totalWidth = 0f;
            var currentY = totalHeight;
            if (currentY != 0)
            {
                currentY += nextRowInterval;
            }

            var maxRowHeight = 0f;
            var emptyPlaceholdersDistanceCount = 0;

            for (var j = 0; j < len; j++)
            {
                placeholder = row.placeholders[j];
                unit = placeholder.assignedUnit;
                if (unit == null)
                {
                    if (maxRowHeight > 0)
                    {
                        emptyPlaceholdersDistanceCount++;
                    }

                    continue;
                }

                Vector2 size = unit.CalcSize(EFormation.Line);

                if (totalWidth != 0)
                {
                    totalWidth += nextUnitInterval;
                }

                totalWidth += emptyPlaceholdersDistanceCount * emptyPlaceholderWidth;
                emptyPlaceholdersDistanceCount = 0;

                if (maxRowHeight < size.y)
                {
                    maxRowHeight = size.y;
                }

                // Example: widths 30 and 40 with one empty placeholder between them, interval 20
                // and empty width 20. The first center is 15. The total reaches 30+20+20=70, so
                // the second center is 90, and the row ends at 110.
                placeholder.assignedOffset.x = totalWidth + size.x / 2;
                placeholder.assignedOffset.y = -currentY;

                totalWidth += size.x;
            }

            // Halving the width and subtracting it centers the row on x=0: 110/2=55 moves the
            // centers 15 and 90 to -40 and 35.
            totalWidth /= 2;
            // Rows with no seated unit add neither height nor a row interval.
            if (maxRowHeight != 0)
            {
                if (totalHeight != 0)
                {
                    totalHeight += nextRowInterval;
                }

                totalHeight += maxRowHeight;
            }

            // Subtracting half the row's tallest unit puts every unit's center on the middle of
            // its row band.
            maxRowHeight /= 2;
            for (var j = 0; j < len; j++)
            {
                placeholder = row.placeholders[j];
                if (placeholder.assignedUnit == null)
                {
                    continue;
                }

                placeholder.assignedOffset.x -= totalWidth;
                placeholder.assignedOffset.y -= maxRowHeight;
            }
        }

        // Example: row heights 10 and 30 with interval 20 give y = -5 and -30-15 = -45, and a
        // total of 60. Adding 30 centers them at 25 and -15.
        totalHeight /= 2;
        for (var i = 0; i < rowCount; i++)
        {
            row = rows[i];
            for (int j = 0, len = row.placeholders.Length; j < len; j++)
            {
                placeholder = row.placeholders[j];
                if (placeholder.assignedUnit == null)
                {
                    continue;
                }

                placeholder.assignedOffset.y += totalHeight;
            }
        }
    }

    /// <summary>
    /// Among free placeholders whose kind entries match the unit kind, returns the one with the
    /// highest fillPriority. Ties keep the first found in row-major order because the comparison is
    /// strict. If none matches, it falls back to the highest-priority free placeholder of any kind,
    /// and it returns null when every placeholder is taken.
    /// </summary>
    private GroupFormationData.Placeholder GetNextPlaceholder(EUnitKind kind)
    {
        GroupFormationData.Placeholder unavailablePlaceholder = null;
        GroupFormationData.Placeholder anyPlaceholder = null;


        for (int i = 0, rowCount = rows.Length; i < rowCount; i++)
        {
            GroupFormationData.Row row = rows[i];
            for (int j = 0, len = row.placeholders.Length; j < len; j++)
            {
                GroupFormationData.Placeholder p = row.placeholders[j];
                if (p.assignedUnit != null)
                {
                    continue;
                }

                var epk = p.kind;
                var lenj = epk.Length;
                for (var k = 0; k < lenj; k++)
                {
                    if (epk[k].Contains(kind))
                    {
                        if (unavailablePlaceholder == null || unavailablePlaceholder.fillPriority < p.fillPriority)
                        {
                            unavailablePlaceholder = p;
                        }

                        break;
                    }
                }

                // The fallback candidate stops updating once a match has been found, since a match
                // always wins.
                if (unavailablePlaceholder == null)
                {
                    if (anyPlaceholder == null || anyPlaceholder.fillPriority < p.fillPriority)
                    {
                        anyPlaceholder = p;
                    }
                }
            }
        }

        return unavailablePlaceholder ?? anyPlaceholder;
    }

    /// <summary>
    /// Unlinks the unit in both directions. The reverse scan returns as soon as any placeholder is
    /// still filled, so only the removal of the last unit clears the scratch list and can release
    /// the formation.
    /// </summary>
    public void RemoveUnit(UnitModel unit)
    {
        GroupFormationData.Placeholder placeholder = GetUnitPlaceholder(unit);

        unit.groupFormation = null;
        placeholder.assignedUnit = null;

        for (var i = rows.Length; i-- > 0;)
        {
            GroupFormationData.Placeholder[] row = rows[i].placeholders;
            for (var j = row.Length; j-- > 0;)
            {
                if (row[j].assignedUnit != null)
                {
                    return;
                }
            }
        }

        tmpPlaceholders.Clear();

        if (autoRelease)
        {
            Release();
        }
    }

    /// <summary>
    /// Units without a formation or with kind None may always move. Otherwise the unit may move
    /// only if no unit in an earlier row is farther from its placeholderPos than this unit is from
    /// its own.
    /// </summary>
    public bool CanMove(UnitModel unit)
    {
        if (unit.groupFormation == null || unit.kind == EUnitKind.None)
        {
            return true;
        }

        // If the unit is not found here, minSqrDist stays at float.MaxValue and unitRow at 0, so
        // the front-row loop is skipped and true is returned.
        var minSqrDist = float.MaxValue;
        var unitRow = 0;
        for (var i = rows.Length; i-- > 0;)
        {
            GroupFormationData.Row row = rows[i];

            for (var j = row.placeholders.Length; j-- > 0;)
            {
                GroupFormationData.Placeholder p = row.placeholders[j];
                if (p.assignedUnit != null && unit == p.assignedUnit)
                {
                    minSqrDist = unit.SqrDistance(p.assignedUnit.placeholderPos);
                    unitRow = i;
                }
            }
        }

        // Only rows with a lower index are checked. Example: a unit in row 2 that is 100 squared
        // units from its spot waits while a row-0 unit is still 400 away.
        for (var i = unitRow; i-- > 0;)
        {
            GroupFormationData.Row row = rows[i];
            for (var j = row.placeholders.Length; j-- > 0;)
            {
                GroupFormationData.Placeholder p = row.placeholders[j];
                if (p.assignedUnit != null && unit != p.assignedUnit && minSqrDist < p.assignedUnit.SqrDistance(p.assignedUnit.placeholderPos))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Scans from the last row backwards and returns null when the unit holds no placeholder here.
    /// </summary>
    public GroupFormationData.Placeholder GetUnitPlaceholder(UnitModel unit)
    {
        for (var i = rows.Length; i-- > 0;)
        {
            GroupFormationData.Row row = rows[i];
            for (var j = row.placeholders.Length; j-- > 0;)
            {
                GroupFormationData.Placeholder placeholder = row.placeholders[j];
                if (placeholder.assignedUnit == unit)
                {
                    return placeholder;
                }
            }
        }

        return null;
    }

    public override string ToString()
    {
        return debugName + "_" + id;
    }
}
