/*
 * A pooled condition on a map supply point. It completes when the point has no supply cost left,
 * when the point's Side differs from the unit's side, or when the point is no longer valid,
 * checked in that order. Release clears both references.
 */
namespace GOAP.Condition
{
    public class SupplyPointIsValid : ObjectsPool<SupplyPointIsValid>, ICondition
    {
        private UnitModel unit;
        private MapPoint.SupplyPoint supplyPoint;

        public static SupplyPointIsValid Create(UnitModel u, MapPoint.SupplyPoint supply)
        {
            var result = SupplyPointIsValid.Allocate();
            result.unit = u;
            result.supplyPoint = supply;
            return result;
        }

        public bool IsComplete()
        {
            // A cost of zero or below completes the condition before the side and validity checks
            // run.
            if (supplyPoint.CurrentSupplyCost <= 0)
            {
                return true;
            }
            else
            {
                if (supplyPoint.Side != unit.side)
                {
                    return true;
                }
                else
                {
                    if (!supplyPoint.IsValid)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override void Release()
        {
            // The unit and point references are cleared so the pooled instance holds neither after
            // release.
            this.unit = null;
            this.supplyPoint = null;
            base.Release();
        }
    }
}
