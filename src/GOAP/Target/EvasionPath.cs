/*
 * Pooled movement target that steers a unit away from danger, returning each step's XZ position
 * and heading. Advance keeps the last direction until the course becomes dirty: enemies within
 * 800, leaving bounds, or unwalkable ground ahead. It then first tries the melee start direction,
 * if melee is recent and the ray is free of enemies and terrain hits. Otherwise it scans the
 * unit's twelve sorted angles, taking the first clear straight ray or the navmesh path whose first
 * leg lands in the earliest angle sector. A held NavMeshPath is followed until mostly walked or
 * exhausted.
 */
using UnityEngine;

namespace GOAP.Target
{
  public class EvasionPath : ObjectsPool<EvasionPath>, ITarget
  {
    private UnitModel unit;
    private Vector3 lastDir;
    private float lastDirUpdateTime;
    private float meleeDirEndTime;
    private bool startedInMelee;
    private bool isDirtyPath;
    private NavMeshPath navMeshPath;
    private Vector3[] pathCorners = new Vector3[5];

    public static EvasionPath Create(UnitModel u)
    {
      EvasionPath p = ObjectsPool<EvasionPath>.Allocate();
      p.unit = u;
      // Distance and StartDistance are set only here, so this target always reports 1000
      // remaining.
      p.StartDistance = p.Distance = 1000;
      p.lastDir = u.dir;
      // -1 marks the melee window as unset; the first Advance fills it in.
      p.meleeDirEndTime = -1;
      p.startedInMelee = u.flags[(int)EUnitState.MeleeCombat];
      p.isDirtyPath = true;
      p.navMeshPath = null;
      p.lastDirUpdateTime = 0;
      return p;
    }

    public float Distance { get; private set; }
    public float StartDistance { get; private set; }
    public Vector2 Advance(ref float deltaDist, ref Vector3 dir)
    {
      if (meleeDirEndTime < 0)
        meleeDirEndTime = unit.flags[(int)EUnitState.MeleeCombat] ? RuntimeVars.realtimeSinceStartup + 100 : 0;

      Vector3 unitPosition = unit.position;
      unitPosition.y = 0;

      // newX/newZ probe where the last direction leads. The probe is used for the bounds and
      // walkability checks and for the final straight step.
      dir = lastDir;
      float newX = unitPosition.x + dir.x * deltaDist;
      float newZ = unitPosition.z + dir.z * deltaDist;

      if (startedInMelee)
      {
        // While melee that was present at creation continues, the window keeps being pushed 100
        // ahead; once melee ends the flag clears and the window runs out.
        if (unit.flags[(int)EUnitState.MeleeCombat])
          meleeDirEndTime = RuntimeVars.realtimeSinceStartup + 100;
        else
          startedInMelee = false;
      }

      if (navMeshPath != null)
      {
        float remDist = navMeshPath.Distance;

        // A path is released once its remaining distance is at most 100 and at most half its
        // start length, and a new search runs this call.
        if (remDist <= 100 && remDist <= navMeshPath.StartDistance * 0.5f)
        {
          navMeshPath.Release();
          navMeshPath = null;
          isDirtyPath = true;
        }
      }
      else if (unit.HasUnitsInRadius(800, true, true) ||
        !MonoBehaviourSingleton<TerrainModifiersManager>.instance.InBounds(newX, newZ, 100) ||
        !TerrainController.instance.IsWalkable(newX, newZ, NavMeshArea.UnitAreaMask))
      {
        // These checks run only when no navmesh path is held; any one of them triggers re-planning
        // below.
        isDirtyPath = true;
      }

      if (isDirtyPath && navMeshPath == null)
      {                
        isDirtyPath = false;
            
        TerrainController tc = TerrainController.instance;
        Vector2 startXZ = unitPosition.ConvertPos();
        int walkableMask = NavMeshArea.UnitAreaMask;
        if (unit.flags[(int)EUnitState.CanCrossBorder])
          walkableMask |= NavMeshArea.BorderMask;

        bool useMeleeDirection = meleeDirEndTime > RuntimeVars.realtimeSinceStartup &&
                                 unit.meleeStartDirection.sqrMagnitude > 0;
        bool searchDirection = true;
        Vector3 bestDir;
        if (useMeleeDirection &&
            !MonoBehaviourSingleton<UnitManager>.instance.HasEnemiesOnPath(unit, unit.meleeStartDirection,
              MonoBehaviourSingleton<UnitPreference>.instance.retreatRayLength,
              unit.rect.size.x * MonoBehaviourSingleton<UnitPreference>.instance.retreatRaycastWidthMultiplyer,
              null, false))
        {
          bestDir = unit.meleeStartDirection;
          Vector2 endXZ = startXZ + bestDir.ConvertPos() * 700;
          Vector2 clampedXZ = tc.ClampLine(startXZ, endXZ);
          // When ClampLine shortens the 700-long ray, the end is pulled back to 90% of the clamped
          // length; for example, clamped at 400 from the start it becomes 360.
          if ((clampedXZ - endXZ).sqrMagnitude > 0)
          {
            clampedXZ = startXZ + (clampedXZ - startXZ) * 0.9f;
          }

          // The straight melee retreat is used only if more than 50 of clear ground lies ahead and
          // the terrain raycast hits nothing. Otherwise the stored direction is zeroed so it is
          // not tried again.
          if ((startXZ - clampedXZ).sqrMagnitude > 50 * 50 &&
              !tc.Raycast(unitPosition, clampedXZ.ConvertPos(), out var _, walkableMask))
          {
            // отходим по выбранному прямому пути (linear)
            searchDirection = false;
            lastDir = dir = bestDir;
            newX = unitPosition.x + dir.x * deltaDist;
            newZ = unitPosition.z + dir.z * deltaDist;
          }
          else
          {
            unit.meleeStartDirection = Vector3.zero;
          }
        }

        if (searchDirection)
        {
          unit.meleeStartDirection = Vector3.zero;
          bestDir = unit.EvasionDir;
          Vector3 resultDir = Vector3.right;
          // 12 means no sector chosen yet; a lower index is earlier in sortedAngles and wins.
          int bestGroup = 12;
          for (int i = 0; i < 12; i++)
          {
            // Each candidate is Vector3.right rotated about the y axis by sortedAngles[i].
            Vector3 angleDir = Quaternion.Euler(0, unit.sortedAngles[i], 0) * resultDir;
            Vector2 endXZ = startXZ + angleDir.ConvertPos() * 700;
            Vector2 clampedXZ = tc.ClampLine(startXZ, endXZ);
            if ((clampedXZ - endXZ).sqrMagnitude > 0)
            {
              clampedXZ = startXZ + (clampedXZ - startXZ) * 0.9f;
            }

            if (!tc.Raycast(unitPosition, clampedXZ.ConvertPos(), out var _, walkableMask))
            {
              // A clear straight ray is taken only if no path from an earlier sector already won.
              // Taking it drops any held path and ends the scan.
              if (i > bestGroup)
                continue;

              float dirX = unitPosition.x + angleDir.x * deltaDist;
              float dirZ = unitPosition.z + angleDir.z * deltaDist;
              if (!unit.flags[(int) EUnitState.CanCrossBorder] &&
                  !MonoBehaviourSingleton<TerrainModifiersManager>.instance.InBounds(dirX, dirZ, 100))
              {
                // автоматический переход границ отключен и позиция вне границ - выбираем другое направление
                continue;
              }

              if (navMeshPath != null)
              {
                navMeshPath.Release();
                navMeshPath = null;
              }

              bestDir = angleDir;
              break;
            }

            // When the straight ray is blocked, a navmesh path to the same end point is tried, and
            // the direction of its first leg is ranked.
            if (UnitUtil.UpdatePath(unit, clampedXZ.ConvertPos(), pathCorners, out int pathSize) &&
                pathSize >= 2)
            {
              Vector3 diff = pathCorners[1] - pathCorners[0];

              // Vector3.Angle gives 0 to 180; flipping when z > 0 maps the angle onto 0 to 360, so
              // diff (0,0,1) gives 270.
              float angle = Vector3.Angle(Vector3.right, diff);
              if (diff.z > 0)
                angle = 360 - angle;

              // An angle matching no ±15° sector counts as group 12, below every sector.
              int group = 12;
              for (int j = 0; j < 12;j++)
              {
                float groupCenter = unit.sortedAngles[j];
                if (angle >= groupCenter - 15 && angle < groupCenter + 15)
                {
                  group = j;
                  break;
                }
              }

              // Only a path in a strictly earlier sector replaces the current best path.
              if (group >= bestGroup)
                continue;

              if (navMeshPath != null)
                navMeshPath.Release();
              navMeshPath = NavMeshPath.Create(unit, pathCorners, pathSize);
              bestGroup = group;
            }
          }

          if (navMeshPath == null)
          {
            // With no path chosen, the unit moves straight along bestDir: the first clear angle,
            // or unit.EvasionDir if none was clear.
            lastDir = dir = bestDir;
            newX = unitPosition.x + dir.x * deltaDist;
            newZ = unitPosition.z + dir.z * deltaDist;
          }
        }
      }
            
      if (navMeshPath != null)
      {                                                                                                                                                       
        Vector2 newPos = navMeshPath.Advance(ref deltaDist, ref dir);

        lastDirUpdateTime = RuntimeVars.time + 10;

        // A fully consumed step means the unit is still on the path, so its heading becomes
        // lastDir. Leftover distance means the path ended; it is released, and the next call walks
        // straight until re-planning.
        if (deltaDist <= 0)
        {
          lastDir = dir;
          return newPos;
        }

        navMeshPath.Release();
        navMeshPath = null;
        return newPos;
      }

      // A straight step consumes the whole distance.
      deltaDist = 0;

      // If the probed point is not walkable, the unit stays where it is this step.
      if (!unit.IsWalkable(new Vector3(newX, 0, newZ)))
        return unit.PositionV2;

      return new Vector2(newX, newZ);
    }

    public EFormation ForcedFormation => EFormation.Default;
    public Vector3 StartDirection => Vector3.zero;

    /// <summary>
    /// The held path goes back to its pool before this object does.
    /// </summary>
    public override void Release()
    {
      unit = null;
      if (navMeshPath != null)
      { 
        navMeshPath.Release();
        navMeshPath = null;
      }
      base.Release();
    }
  }
}
