/*
 * Holds what one unit (mainUnit) knows about another nearby unit: distances, range area, enemy
 * flag, melee side and assorted timestamps. The isBlocked property works out lazily whether
 * terrain or buildings stand between the two. It caches that answer for 30 seconds of
 * RuntimeVars.time.
 */
using UnityEngine;
using GOAP.Target;

namespace GOAP
{
    public class Neighbor
    {
        public float minDistance;
        public float responseDistance;
        public float dist;
        public float angleRange;
        public float invisibleTime            = -1f;
        public float friendlyFireModifierTime = float.MinValue;
        public float mostVisibleEnemyTime     = -1f;
        public ERange inRangeArea;
        public bool isEnemy;
        public EAttackSide meleeAttackSide;
        public float meleeAttackSideTime;
        public float lastMeleeTime;
        public UnitModel unit;
        public UnitModel mainUnit;
        public bool isHidingDelayed;
        public float friendlyFireModifier;
        public float lastUpdateTime;
        public bool isTransformDirty;
        public float distFromCenter;
        private bool _isBlocked;
        private float blockedUpdateTime;

        public Neighbor()
        {
            LevelManager.objectsTracker.AddTrackedObject(this, string.Empty);
        }

        public bool isBlocked {
            get {
                // The cached value is only refreshed once time passes the stored expiry, so it can
                // be up to 30 seconds old.
                if (blockedUpdateTime < RuntimeVars.time)
                {
                    blockedUpdateTime = RuntimeVars.time + 30f;
                    NavMeshHit navMeshHit;
                    // Both positions are flattened to y = 0, so only horizontal obstruction is
                    // tested.
                    var position = mainUnit.Position.SnapYToZero();
                    var unitPosition = unit.Position.SnapYToZero();
                    _isBlocked = TerrainController.instance.Raycast(position, unitPosition, out navMeshHit,
                                                                    NavMeshArea.WalkableMask | NavMeshArea.BuildingsMask);

                    // For a charging unit facing an enemy, a blocked straight line still counts as
                    // open if any navmesh path reaches the target.
                    if (_isBlocked && mainUnit.abilProps.charge && isEnemy)
                    {
                        // The path is written into a single shared NavMeshPath, so its contents
                        // are overwritten on every such check.
                        _isBlocked = !NavMesh.CalculatePath(position, unitPosition, NavMeshArea.UnitAreaMask, Target.NavMeshPath.navMeshPath);
                    }
                }
                return _isBlocked;
            }
        }
    }
}
