/*
 * A pooled condition that watches a supply unit heading for a target position. It records the
 * AmmunitionScore for that position at creation. It completes when the supply's ammunition cost
 * runs out, when the score has dropped by more than supplyScoreDeltaThreshold, or when the supply
 * is no longer protected.
 */
namespace GOAP.Condition
{
    public class SupplyMoveCondition : ObjectsPool<SupplyMoveCondition>, ICondition
    {
        private UnityEngine.Vector3 targetPos;
        private SupplyModel supplyUnit;
        private float initScore;

        public static SupplyMoveCondition Create(SupplyModel supplyUnit, UnityEngine.Vector3 targetPos)
        {
            var result = SupplyMoveCondition.Allocate();
            result.supplyUnit = supplyUnit;
            result.targetPos = targetPos;
            // This baseline is taken once, at Create, and every later call compares against it.
            result.initScore = UnitManager.instance.AmmunitionScore(supplyUnit, targetPos, 0.0f);
            return result;
        }

        public bool IsComplete()
        {
            if (supplyUnit.ammunitionCurrentCost <= 0)
            {
                return true;
            }

            var tempScore = UnitManager.instance.AmmunitionScore(supplyUnit, targetPos, 0.0f);

            // Only a drop counts. With initScore 10 and a threshold of 2, a score of 7 gives a
            // change of -3 and completes the condition; a score of 13 does not.
            if (UnityEngine.Mathf.Abs(tempScore - initScore) > UnitPreference.instance.supplyScoreDeltaThreshold && tempScore - initScore < 0)
            {
                return true;
            }

            if (!supplyUnit.IsProtected)
            {
                return true;
            }

            return false;
        }

        public override void Release()
        {
            // Only the reference is cleared; targetPos and initScore are values that are
            // overwritten by the next Create.
            supplyUnit = null;
            base.Release();
        }
    }
}
