/*
 * A pooled condition that ends work with a supply unit. It completes when the supply has no supply
 * cost left, when its side differs from the unit's side, or when it is no longer valid, checked in
 * that order. Release clears both references before the object goes back to the base release.
 */
namespace GOAP.Condition
{
    public class SupplyIsEmptyOrSurrendered : ObjectsPool<SupplyIsEmptyOrSurrendered>, ICondition
    {
        private UnitModel unit;
        private SupplyModel supply;

        public static SupplyIsEmptyOrSurrendered Create(UnitModel u, SupplyModel supply)
        {
            var result = SupplyIsEmptyOrSurrendered.Allocate();
            result.unit = u;
            result.supply = supply;
            return result;
        }

        public bool IsComplete()
        {
            // A cost of zero or below completes the condition before the side and validity checks
            // run.
            if (supply.currentSupplyCost <= 0)
            {
                return true;
            }
            else
            {
                if (supply.side != unit.side)
                {
                    return true;
                }
                else
                {
                    if (!supply.IsValid)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override void Release()
        {
            // Both references are cleared so the pooled instance does not keep the unit or the
            // supply after release.
            this.unit = null;
            this.supply = null;
            base.Release();
        }
    }
}
