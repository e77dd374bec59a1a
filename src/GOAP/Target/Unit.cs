/*
 * Moves a unit along a path of corners toward another unit or a fixed point, one distance step at
 * a time. A Create overload takes an instance from ObjectsPool, stores the goal, and builds the
 * path at once, so Distance and StartDistance are valid before the first Advance. UpdatePath fills
 * a reused corner buffer from UnitUtil.UpdatePath, trims stopDist off its end, and resets the
 * section cursor. Advance walks that cursor forward and rebuilds the path when a followed unit has
 * moved. ForcedFormation reads the same cursor and corners to look ahead for water.
 */
using System;
using UnityEngine;
using GOAP.Modifier;

namespace GOAP.Target
{
    public class Unit : ObjectsPool<Unit>, ITarget
    {
        public Vector3 StartDirection { get; private set; }
		/// <summary>
		/// Distance a followed target may drift from the cached targetPos before the path is
		/// rebuilt mid-way; Advance squares it before comparing.
		/// </summary>
		private const float PATH_RECALCULATE_THRESHOLD = 20f;
		private UnitModel unit;
        private UnitModel target;
        private Vector2 targetPos;
        private bool useTargetDir;
        private Vector3 targetDir;
        private Vector2 offset;

        public static Unit Create(UnitModel u, UnitModel t)
        {
            return CreateInternal(u, t, t.PositionV2, Vector2.zero, 0f, Vector2.zero);
        }

        public static Unit Create(UnitModel u, UnitModel t, float stopDist, [System.Runtime.InteropServices.Optional] Vector2 offset)
        {
            return CreateInternal(u, t, t.PositionV2, Vector2.zero, stopDist, offset);
        }

        public static Unit Create(UnitModel u, Vector2 t, Vector2 targetDir, float stopDist, Vector2 offset)
        {
            return CreateInternal(u, null, t, targetDir, stopDist, offset);
        }

        private static Unit CreateInternal(UnitModel unit, UnitModel target, Vector2 targetPos, Vector2 targetDir, float stopDist, Vector2 offset)
        {
            var unit2 = ObjectsPool<Unit>.Allocate();
            // Height is dropped before normalizing, so a goal straight above or below gives a zero
            // vector.
            unit2.StartDirection = (Extensions.ConvertPos(targetPos) - unit.Position).SnapYToZero().normalized;
            unit2.unit = unit;
            unit2.targetDir = Extensions.ConvertPos(targetDir);
            // A zero direction means none was given; Advance then falls back to the path's own
            // heading once it stops.
            unit2.useTargetDir = targetDir != Vector2.zero;
            unit2.targetPos = targetPos;
            unit2.target = target;
            unit2.stopDist = stopDist;
            unit2.offset = offset;
            // Distance is the remaining length UpdatePath has just summed, so the path must be
            // built before it is read.
            unit2.UpdatePath();
            unit2.startDistance = unit2.Distance;
            return unit2;
        }

        private float stopDist;
        private float startDistance;
        /// <summary>
        /// Index of the final corner in use, or -1 when there is no path or the unit is already on
        /// the goal.
        /// </summary>
        private int lastPathIndex;
        /// <summary>
        /// Index of the corner the current section starts from; currentSectionLength is how much of
        /// that section is still ahead.
        /// </summary>
        private int currentPathIndex;
        private float currentSectionLength;
        private Vector3 currentSectionDirection;
        private float leftDistance;
        /// <summary>
        /// Only the first count entries from the last UpdatePath are meaningful, up to
        /// lastPathIndex.
        /// </summary>
        private Vector3[] pathCorners = new Vector3[255];
        /// <summary>
        /// Rebuilds the corners toward targetPos plus offset, trims stopDist off the end, and
        /// resets leftDistance and the cursor to the first section.
        /// </summary>
        private void UpdatePath()
        {
            // Apply regiments offset
            var newTargetPos = targetPos;
            // The offset is cast from the goal across the nav areas; a hit stops the goal at the
            // hit point, otherwise the full offset is used. Units that can cross the border also
            // search the border area.
            if (offset != Vector2.zero) {
                int areaMask = NavMeshArea.UnitAreaMask;
                if (unit.State(EUnitState.CanCrossBorder)) {
                    areaMask |= NavMeshArea.BorderMask;
                }
                NavMeshHit hit;
                if (TerrainController.instance.Raycast(targetPos.ConvertPos(), (targetPos + offset).ConvertPos(), out hit, areaMask)) {
                    newTargetPos = hit.position.ConvertPos();
                } else {
                    newTargetPos = targetPos + offset;
                }
            }

            // Already on the goal: leave an empty path so Advance returns the unit's own position.
            if (unit.SqrDistance(newTargetPos) < Mathf.Epsilon) {
                leftDistance = 0f;
                currentPathIndex = 0;
                lastPathIndex = -1;
                currentSectionDirection = unit.dir;
                currentSectionLength = 0f;
                return;
            }
            
            int count;
            UnitUtil.UpdatePath(unit, newTargetPos.ConvertPos(), pathCorners, out count);

            // Walks back from the end removing stopDist of length. Example: corners at 0, 10 and
            // 15 on a line with stopDist 8: the 5-long last section leaves 3 and drops corner 15;
            // the 10-long section takes it to -7, so corner 10 moves to 7 and the path ends there.
            // A remainder between -0.1 and zero just drops the corner.
            for (var stopDist = this.stopDist; 
                 stopDist > Mathf.Epsilon && 
                    count >= 2; 
                 --count) {
                var dist = pathCorners[count-1] - pathCorners[count-2];
                stopDist -= dist.magnitude;
                if (stopDist < -0.1f) {
                    pathCorners[count-1] = pathCorners[count-2] + Vector3.ClampMagnitude(dist, -stopDist);
                    break;
                }
            }

            // Trimming may have eaten the whole path, which is treated like arriving.
            if (count < 2) {
                leftDistance = 0f;
                currentPathIndex = 0;
                lastPathIndex = -1;
                currentSectionDirection = unit.dir;
                currentSectionLength = 0f;
                return;
            }
            
            leftDistance = 0f;
            for (var i = 1; i < count; ++i) {
                leftDistance += Vector3.Distance(pathCorners[i], pathCorners[i-1]);
            }
            
            currentPathIndex = 0;
            lastPathIndex = count-1;
            currentSectionDirection = pathCorners[1] - pathCorners[0];
            currentSectionLength = currentSectionDirection.magnitude;
            currentSectionDirection.Normalize();
        }
        
        /// <summary>
        /// Moves the cursor deltaDist along the path, returns the new 2D position and sets dir to
        /// the heading. deltaDist is set to zero when the step ends inside a section, or keeps the
        /// unused remainder when the path end is reached.
        /// </summary>
        public Vector2 Advance(ref float deltaDist, ref Vector3 dir)
        {
            // Check that target did not move too far, then recalculate path
            if (target != null && target.SqrDistance(targetPos) >= PATH_RECALCULATE_THRESHOLD * PATH_RECALCULATE_THRESHOLD) {
                targetPos = target.PositionV2;
                UpdatePath();
            }

            // No path or arrived
            if (lastPathIndex < 0) {
                dir = useTargetDir ? targetDir : currentSectionDirection;
                return unit.PositionV2;
            }

            // Determine the velocity and direction
            while (currentSectionLength <= deltaDist && currentPathIndex < lastPathIndex) {
                deltaDist -= currentSectionLength;
                leftDistance -= currentSectionLength;
                if (++currentPathIndex >= lastPathIndex) {
                    currentSectionLength = 0f;
                } else {
                    currentSectionDirection = pathCorners[currentPathIndex+1] - pathCorners[currentPathIndex];
                    currentSectionLength = currentSectionDirection.magnitude;
                    currentSectionDirection.Normalize();
                }
            }

            if (currentPathIndex >= lastPathIndex) {
                // Recalculate path if target moved a little bit when the UnitPath exists, especially for ground defenders
                if (target != null && target.SqrDistance(targetPos) >= Mathf.Epsilon) {
                    targetPos = target.PositionV2;
                    UpdatePath();
                    return Advance(ref deltaDist, ref dir);
                }
                
                dir = useTargetDir ? targetDir : currentSectionDirection;
                return pathCorners[lastPathIndex].ConvertPos();
            } else {
                currentSectionLength -= deltaDist;
                leftDistance -= deltaDist;
                // The point is measured back from the next corner by what is left of the section.
                // Example: a fresh 10-long section with deltaDist 3 leaves 7, so the point is 3
                // from the section start.
                var pos = (pathCorners[currentPathIndex+1] - currentSectionDirection * currentSectionLength).ConvertPos();
                deltaDist = 0f;
                dir = currentSectionDirection;
                return pos;
            }
        }

        public float Distance
        {
            get { return leftDistance; }
        }

        public float StartDistance
        {
            get { return startDistance; }
        }

        /// <summary>
        /// Asks for a road column when the unit has the roadColumn ability and water lies on the
        /// next 150 units of its path. Each remaining section, starting from the unit's point on
        /// the current one, is sampled at ten even points, so a 40-long section uses steps of 4.
        /// After 150 units have been sampled, the scan stops with Default.
        /// </summary>
        public EFormation ForcedFormation
        {
            get
            {
                if (!unit.abilProps.roadColumn || lastPathIndex < 0) {
                    return EFormation.Default;
                }
                float length = 0;
                for (int i = currentPathIndex; i < lastPathIndex; ++i) {
                    var start = i == currentPathIndex ? (pathCorners[i+1] - Vector3.ClampMagnitude(pathCorners[i+1] - pathCorners[i], currentSectionLength)) : pathCorners[i];
                    var step = (pathCorners[i+1] - start) / 10;
                    var li = step.magnitude;
                    for (int j = 1; j <= 10; ++j) {
                        if (MonoBehaviourSingleton<TerrainModifiersManager>.instance.GetTerrain(start.x + step.x*j, start.z + step.z*j) == ETerrain.Water) {
                            return EFormation.RoadColumn;
                        }
                        length += li;
                        if (length > 150f) {
                            return EFormation.Default;
                        }
                    }
                }
                return EFormation.Default;
            }
        }
    }
}
