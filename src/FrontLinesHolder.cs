/*
 * Holds front lines configured on the component, turns each one into a formation line with
 * placeholders, assigns AI units to them by priority and distance, and releases units when a
 * line's time window closes or a unit becomes invalid. lines and formationLines are parallel:
 * InitLines builds formationLines[i] from lines[i] in Awake, and Update and
 * FindAndAssignUnitToPlaceholder index both lists by the same i. AddUnitToFrontLine spreads the
 * line's units along its polyline and writes each unit's placeholder position, initial position
 * and direction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Inspector settings for one front line: its side, unit kinds, points, unit limit, priorities and
/// active time window.
/// </summary>
[Serializable]
public class FrontLine
{
    public GroupFormationData groupFormation;

    public ESide side;
	
	public EUnitKindMask allowedKinds = EUnitKindMask.Infantry | EUnitKindMask.Artillery;

    public List<Vector3> points = new List<Vector3>();
    
    public int unitsLimit = 3;

    public float radius = 500;
    
    [Tooltip("Priority used in AI commander computations. Will be compared with targets priority to choose attack or hold action")]
    public float priority = 3.0f;

    [Tooltip("Priority used in initialization step. Lines with the highest priority will be chosen first")]
    public float priorityToChoose = 4.0f;

    public float priorityRadius = 2000.0f;

    public float startTime = 0.0f;
	public float endTime = float.MaxValue;
}

/// <summary>
/// Holds track of frontlines. In battle or in mission.
/// </summary>
public class FrontLinesHolder : MonoBehaviour
{
    #region inner classes
    /// <summary>
    /// Runtime state of one front line: its formation line and the placeholders of the units
    /// assigned to it.
    /// </summary>
    public class Desc
    {
        #region data
        public FormationLine line;
        #endregion


        public readonly List<FormationPlaceholder> placeholders = new List<FormationPlaceholder>();

		/// <summary>
		/// Removes only the first placeholder whose unit has the same id; a unit that is not on the
		/// line leaves it unchanged.
		/// </summary>
		public void Release(GOAP.UnitModel unit)
		{
			for(int i = 0; i < placeholders.Count; ++i)
			{
				if(placeholders[i].unit.id == unit.id)
				{
					placeholders.RemoveAt(i);
					break;
				}
			}
		}
    }
    #endregion


    #region 
    /// <summary>Used to access settings from the whole game</summary>
    public static FrontLinesHolder instance;
    #endregion
    
    #region data
    public List<FrontLine> lines = new List<FrontLine>();
    readonly List<Desc> formationLines = new List<Desc>();
    #endregion
    
    #region init
    /// <summary>
    /// Destroys any previous holder, so only the latest one stays as instance, then builds
    /// formation lines from the configured lines.
    /// </summary>
    protected void Awake()
    {
        if (instance != null)
            instance.Destroy();

        Debug.Log(GetType() + " <color=green> Inited </color>");
        instance = this;
        LevelManager.objectsTracker.AddTrackedObject(this);
        InitLines();
    }

    public void Destroy()
    {
        Debug.Log(GetType() + " <color=magenta> is Destroyed </color>");

        Cleanup();

        Destroy(this);

        instance = null;
    }

	/// <summary>
	/// Resets keepPosPriority on every placed unit before both lists are cleared, so no unit keeps
	/// holding a line that no longer exists.
	/// </summary>
	public void Cleanup()
	{
		for (int i = 0; i < formationLines.Count; ++i)
        {
			Desc line = formationLines[i];

			for (int l = 0; l < line.placeholders.Count; ++l)
                line.placeholders[l].unit.keepPosPriority = 0.0f;
        }

        formationLines.Clear();
        lines.Clear();
	}
    #endregion
    
    /// <summary>
    /// Outside a line's time window every unit on it is sent idle. Inside the window, units that
    /// are no longer valid are released from all lines.
    /// </summary>
    [UsedImplicitly]
    void Update()
    {
		float missionRunTime = BattleLogic.instance.missionManager.TimeSinceMissionStart;
        for (int i = 0; i < formationLines.Count; ++i)
        {
            Desc line = formationLines[i];

			if(lines[i].startTime > missionRunTime || lines[i].endTime < missionRunTime)
			{
				for(int l = line.placeholders.Count - 1; l >= 0; --l)
                {
                    FormationPlaceholder ph = line.placeholders[l];
                    ph.unit.Idle();
                }
			}
			else
			{
	            for(int l = line.placeholders.Count - 1; l >= 0; --l)
	            {
					GOAP.UnitModel m = line.placeholders[l].unit;
					if (!m.IsValid)
						ReleaseUnit(m);
	            }
			}
        }
    }

    void InitLines()
    {
        for (int i = 0; i < lines.Count; ++i)
        {
            FrontLine frontLine = lines[i];
            Desc line = FormationLineInstance(frontLine);
            formationLines.Add(line);
        }
    }

    /// <summary>
    /// Falls back to Config.defaultFormationData when the line has no formation of its own, and
    /// adds each 3D point to the formation line in 2D.
    /// </summary>
    static Desc FormationLineInstance(FrontLine line)
    {
        GroupFormationData groupFormation = line.groupFormation ?? Config.defaultFormationData;
		Desc line2 = new Desc
            {
				line =
					new FormationLine
						{
							Formation = GroupFormation.Create(groupFormation.rows, groupFormation.nextRowInterval, groupFormation.nextUnitInterval, groupFormation.emptyPlaceholderWidth, "FrontLineHolder", false)
						}
            };
		line2.placeholders.Reverse();
        
        for (int i = 0; i < line.points.Count; ++i)
        {
            Vector3 p = line.points[i];
            line2.line.TryToAddPoint(p.ConvertPos());
        }
        
        return line2;
    }

    /// <summary>
    /// Chooses the line with the highest priorityToChoose above maxPriority. The line must match
    /// the unit's side and kind, be inside its time window, be below its unit limit and have a
    /// priority above goalPriority. Its midpoint must be within priorityRadius, on an unlocked
    /// spot, and the line must not be blacklisted for the unit. The unit takes on the line's
    /// priority and radius and is then placed.
    /// </summary>
    public bool FindAndAssignUnitToPlaceholder(GOAP.UnitModel unit, float maxPriority, float goalPriority)
    {
		float missionRuntime = BattleLogic.instance.missionManager.TimeSinceMissionStart;
        int placeholderIndex = -1;
        for (int i = 0; i < formationLines.Count; ++i)
        {
            Desc line = formationLines[i];

            if (!ESideUtil.Contains(lines[i].side, unit.Side))
                continue;

			if(lines[i].startTime > missionRuntime || lines[i].endTime < missionRuntime)
				continue;

			if(!UnitKindMaskHelper.Contains(lines[i].allowedKinds, unit.kind))
				continue;

            if (line.placeholders.Count >= lines[i].unitsLimit)
                continue;
            
            if (lines[i].priority <= goalPriority)
                continue;

            if (lines[i].priorityToChoose > maxPriority)
            {
                Vector2 pos, dir;
                formationLines[i].line.Interpolate(0.5f, 1, out pos, out dir);
                
                Vector2 diff = pos - unit.PositionV2;
                float r = lines[i].priorityRadius * lines[i].priorityRadius;
                if (diff.sqrMagnitude < r && !MonoBehaviourSingleton<GOAP.UnitManager>.instance.IsLocationLockedForUnit(unit, pos.ConvertPos()))
                {
                    float blackListUntilTime;
                    if(!unit.frontlinesBlackList.TryGetValue(i, out blackListUntilTime) || blackListUntilTime < RuntimeVars.time)
                    {
                        maxPriority = lines[i].priorityToChoose;
                        placeholderIndex = i;
                    }
                }
            }
        }
        
        if (placeholderIndex >= 0)
        {
            Desc line = formationLines[placeholderIndex];
            FrontLine f = lines[placeholderIndex];

            unit.keepPosPriority = f.priority;
            unit.placeholderRadius = f.radius;

            AddUnitToFrontLine(unit, line, Vector2.zero);

            // Placement sets unit.initialPos, so this check tests the newly given spot. If that
            // spot is locked, the unit is released and the line is blacklisted for it for 20
            // seconds.
            if (MonoBehaviourSingleton<GOAP.UnitManager>.instance.IsLocationLockedForUnit(unit, unit.initialPos))
            {
                ReleaseUnit(unit);
                unit.frontlinesBlackList[placeholderIndex] = RuntimeVars.time + 20.0f;
                return false;
            }
            
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Lays out all units on the line again, the new unit included. The formation returns local
    /// offsets in unitPos, with x along the line and y across it. The x range, widened by half of
    /// 1.2 times the line width of the outermost units, is mapped onto the line. For example, x
    /// values of -100 and 100 with widths of 60 give minX -130, maxX 130 and width 260, so x = -100
    /// lands at lerpX = 1 - 30/260 ≈ 0.885.
    /// </summary>
    public static void AddUnitToFrontLine(GOAP.UnitModel unit, Desc frontLineDesc, Vector2 dir)
    {
        Vector2 frontLineCenter, lineDirection;
        frontLineDesc.line.Interpolate(0.5f, 1, out frontLineCenter, out lineDirection);

        // Flips the line direction to face dir; with Vector2.zero the dot product is 0 and nothing
        // is flipped.
        if (Vector2.Dot(lineDirection, dir) < 0)
            lineDirection *= -1.0f;
        
		List<FormationPlaceholder> formationPlaceholders = frontLineDesc.placeholders;
        List<Vector2> unitPos = new List<Vector2>();
		List<GOAP.UnitModel> units = new List<GOAP.UnitModel>();

		for(int i = 0; i < frontLineDesc.placeholders.Count; ++i)
		{
			FormationPlaceholder u = frontLineDesc.placeholders[i];
			if(u.unit != null)
				units.Add(u.unit);
		}

		// The new unit is always added, so the list passed to the formation is never empty.
		units.Add(unit);
        
        frontLineDesc.line.Formation.UpdatePlaceholders(units, formationPlaceholders, unitPos, frontLineCenter, lineDirection);
        
        int count = formationPlaceholders.Count;

        float minX = unitPos[0].x;
		float maxX = unitPos[0].x;
		float minWidth = formationPlaceholders[0].unit.CalcSize(EFormation.Line).x * 1.2f;
		float maxWidth = minWidth;

        for (int i = 1; i < count; ++i)
        {
			if (unitPos[i].x < minX)
            {
				minX = unitPos[i].x;
				minWidth = formationPlaceholders[i].unit.CalcSize(EFormation.Line).x * 1.2f;
            }
                
            if (unitPos[i].x > maxX)
            {
				maxX = Mathf.Max(maxX, unitPos[i].x);
				maxWidth = formationPlaceholders[i].unit.CalcSize(EFormation.Line).x * 1.2f;
            }
        }
    
        minX -= minWidth * 0.5f;
        maxX += maxWidth * 0.5f;

        float width = maxX - minX;

        // The largest y + depth of any unit; subtracting it below makes every row's offset from
        // the line zero or negative, measured along direction.
        float minBacklash = 0.0f;

        for (int i = 0; i < count; i++)
        {
			FormationPlaceholder ph = formationPlaceholders[i];
			var unitSize = ph.unit.CalcSize(EFormation.Line);
			if(unitPos[i].y + unitSize.y > minBacklash)
				minBacklash = unitPos[i].y + unitSize.y;
        }

        for (int i = 0; i < count; i++)
        {
            FormationPlaceholder unitPH = formationPlaceholders[i];

			float lerpX = 1.0f - (unitPos[i].x - minX) / width;
			Vector2 originPos, direction;
			if(!frontLineDesc.line.Interpolate(lerpX, width, out originPos, out direction))
				continue;
	
			if(Vector2.Dot(direction, dir) < 0.0f)
				direction *= -1.0f;

			Vector3 forward = direction.ConvertPos();
	
			Vector2 pos = originPos + (direction * (unitPos[i].y - minBacklash));

			unitPH.forward = forward;
			unitPH.position = pos;
			unitPH.unit.placeholderPos = pos;

			Vector3 initialPos = pos.ConvertPos();
			TerrainController.instance.AdjustHeight(ref initialPos, 0);

			unitPH.unit.initialPos = initialPos;
			unitPH.unit.initialDir = forward;

			// Stores the updated entry back into the list.
			formationPlaceholders[i] = unitPH;
        }
    }
	
	/// <summary>
	/// Releases the unit from every line, because the caller may not know which line holds it, and
	/// clears its keepPosPriority.
	/// </summary>
	public void ReleaseUnit(GOAP.UnitModel unit)
	{
		for(int i = 0; i < formationLines.Count; ++i)
		{
			Desc l = formationLines[i];
			l.Release(unit);
		}
		unit.keepPosPriority = 0.0f;
	}
}
