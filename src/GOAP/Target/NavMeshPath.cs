/*
 * Pooled movement target that walks a unit along a polyline on the XZ plane. The line is built
 * from given corners or from a search to a target point. The search falls back to a straight line
 * when the terrain raycast hits nothing or no navmesh path exists; otherwise it merges corners a
 * clear line can skip, and an optional stop distance trims the end. Advance moves from
 * currentPointIndex, returning the interpolated position and heading and tracking distance walked
 * for Distance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GOAP.Target
{
  public sealed class NavMeshPath : ObjectsPool<NavMeshPath>, ITarget
  {
    /// <summary>
    /// One static Unity NavMeshPath buffer is shared by every search.
    /// </summary>
    public static UnityEngine.NavMeshPath navMeshPath = new UnityEngine.NavMeshPath();
        
    private UnitModel unit;

    private Vector3[] points;
    private int pointsCount;

    private bool useEndPointDirection;
    private Vector3 endPointDirection;

    private float passedDist;
    private float targetDist;

    private int currentPointIndex;
        
    public static NavMeshPath Create(UnitModel unit, Vector3[] points, int pointsCount)
    {
      NavMeshPath path = Allocate();
      path.unit = unit;
      path.useEndPointDirection = false;
      path.SetupPoints(points, pointsCount);
      return path;
    }
        
    public static NavMeshPath Create(UnitModel unit, Vector3 targetPos, float stopDistance = 0)
    {
      NavMeshPath path = Allocate();
      path.unit = unit;
      path.useEndPointDirection = false;
      path.SetupPoints(targetPos, stopDistance);
      return path;
    }

    public static NavMeshPath Create(UnitModel unit, Vector3 targetPos, Vector3 dir)
    {
      NavMeshPath path = Allocate();
      path.unit = unit;
      path.useEndPointDirection = true;
      path.endPointDirection = dir;
      path.SetupPoints(targetPos, 0);
      return path;
    }

    public float Distance => targetDist - passedDist;
    public float StartDistance => targetDist;
    
    private void SetupPoints(Vector3[] points, int pointsCount)
    {
      // StartDirection points from the unit's current position to the last corner, flattened.
      StartDirection = (points[pointsCount - 1] - unit.Position).SnapYToZero().normalized;
      passedDist = 0;

      InitPoints(pointsCount);
      for (int i = 0; i < pointsCount; i++)
      {
        this.points[i] = points[i];
        this.points[i].y = 0;
      }
      CalcDist();

      // Point 0 is treated as the start, so movement heads for point 1 first.
      currentPointIndex = 1;
    }
    
    private static void RemoveRangeAt(Vector3[] array, ref int arraySize, int index, int countToRemove = 1)
    {
      // Elements after the range shift left; the array keeps its length and only arraySize
      // shrinks. Example: [a,b,c,d,e] with index 1 and count 2 becomes [a,d,e] with size 3.
      for (int i = index; i < arraySize - countToRemove; ++i)
        array[i] = array[i + countToRemove];

      arraySize -= countToRemove;
    }

    private static void InsertAt(Vector3[] array, ref int arraySize, Vector3 elem, int index)
    {
      // The array needs room for arraySize + 1 elements; elements from index on shift right by
      // one.
      for (int i = arraySize - 1; i >= index; --i)
        array[i + 1] = array[i];

      array[index] = elem;
      arraySize++;
    }

    private void SetupPoints(Vector3 targetPos, float stopDistance)
    {
      int walkableMask = NavMeshArea.UnitAreaMask;
      if (unit.State(EUnitState.CanCrossBorder))
        walkableMask |= NavMeshArea.BorderMask;
        
      Vector3 startPos = unit.Position;
      startPos.y = 0;
      targetPos.y = 0;

      StartDirection = (targetPos - startPos).normalized;

      passedDist = 0;

      if (!TerrainController.instance.Raycast(startPos, targetPos, out _, NavMeshArea.WalkableMask | NavMeshArea.BuildingsMask) ||
          !UnityEngine.NavMesh.CalculatePath(startPos, targetPos, walkableMask, navMeshPath))
      {
        InitPoints(2);
        points[0] = startPos;
        points[1] = targetPos;
      }
      else
      {
        // путь найден, нормализуем результат + объединяем промежуточные точки, по которым линия может пройти до 1-й остановки
        InitPoints(255);
        // GetCornersNonAlloc fills at most the array length, so a path is capped at 255 corners.
        pointsCount = navMeshPath.GetCornersNonAlloc(points);

        for (int i = 0; i < pointsCount; i++)
        {
          // сбросим y, чтобы коллапсить лучше
          points[i].y = 0;
        }

        // From each kept point i, j advances until the first ray from i that hits, then steps back
        // to the last clear point; the points strictly between are removed. Example: from 0, rays
        // to 2 and 3 clear and to 4 hit, so 1 and 2 go, leaving 0,3,4.
        for (int i = 0; i < pointsCount - 2; i++)
        {
          int j = i + 2;
          for (; j < pointsCount; j++)
          {
            if (TerrainController.instance.Raycast(points[i], points[j], out _, NavMeshArea.WalkableMask | NavMeshArea.BuildingsMask))
            {
              // забираем либо первую невалидную, либо предыдущую очередную 
              j--;
              break;
            }
          }

          if (j == pointsCount)
            j--;
              
          if (i <= (j - 2))
            RemoveRangeAt(points, ref pointsCount, i + 1, j - i - 1);
        }
      }

      // Whole end segments no longer than the remaining stop distance are dropped; then the last
      // point is pulled back along the final segment. Example: last segment 30, stopDistance 50,
      // three or more points: drop it, and 20 is left for the previous segment.
      while (stopDistance > 0)
      {
        Vector3 diff = points[pointsCount - 2] - points[pointsCount - 1];
        float diffMag = diff.magnitude;
        if (diffMag <= stopDistance)
        {
          if (pointsCount > 2)
          {
            stopDistance -= diffMag;
            pointsCount--;
          }
          else
          {
            // With only two points and the segment no longer than the remainder, the end collapses
            // onto the start, giving a zero-length path.
            points[1] = points[0];
            break;
          }
        }
        else
        {
          // вычисляем и возвращаем точку
          points[pointsCount - 1] += diff * (stopDistance / diffMag);
          break;
        }
      }

      CalcDist();
      currentPointIndex = 1;
    }

    private void InitPoints(int count)
    {
      if (points == null || points.Length < count)
      {
        // The array only grows, is never smaller than 255, and is reused across pooled uses.
        points = new Vector3[Mathf.Max(count, 255)];
      }

      pointsCount = count;
    }

    private void CalcDist()
    {
      targetDist = 0;
      for (int i = 1; i < pointsCount; i++)
      {
        targetDist += Vector3.Distance(points[i - 1], points[i]);
      }
    }

    public void GetPointsNonAlloc(List<Vector2> points)
    {
      // Fills the caller's list with the points as XZ positions, growing its capacity once when
      // needed.
      points.Clear();
      if (points.Capacity < pointsCount)
        points.Capacity = pointsCount;

      for (int i = 0; i < pointsCount; i++)
      {
        points.Add(this.points[i].ConvertPos());
      }
    }
	  
    public Vector2 Advance(ref float deltaDist, ref Vector3 dir)
    {
      float dist = deltaDist;
      var newPos = InterpolatedPos(ref deltaDist, ref dir);

      // Leftover distance means the end was reached, so Distance becomes 0; otherwise the whole
      // requested step counts as walked.
      if (deltaDist > 0)
        passedDist = targetDist;
      else
        passedDist += dist;

      return newPos;
    }

    private Vector2 InterpolatedPos(ref float deltaDist, ref Vector3 dir)
    {
      Vector3 pos = unit.Position;
      pos.y = 0;
      // The first distance is measured from the unit's actual position, not from the previous
      // point.
      float dist = Vector3.Distance(points[currentPointIndex], pos);
      // Move along the path using linear interpolation
      while (dist <= deltaDist)
      {
        deltaDist -= dist;

        // At the last point the heading is endPointDirection if the direction overload set it,
        // otherwise the unit's current heading; deltaDist keeps the leftover.
        if (currentPointIndex + 1 >= pointsCount)
        {
          if (useEndPointDirection)
            dir = endPointDirection;
          else
            dir = unit.dir;

          return points[currentPointIndex].ConvertPos();
        }

        pos = points[currentPointIndex];
        currentPointIndex++;
        dist = Vector3.Distance(points[currentPointIndex], pos);
      }

      dir = (points[currentPointIndex] - pos).normalized;
      // Example: 10 to the next point with 4 left to move places the unit 40% of the way.
      pos = Vector3.Lerp(pos, points[currentPointIndex], deltaDist/dist);

      deltaDist = 0;
      return pos.ConvertPos();
    }

    public EFormation ForcedFormation => EFormation.Default;

    public Vector3 StartDirection { get; private set; }

    public override void Release()
    {
      unit = null;
      base.Release();
    }
  }
}
