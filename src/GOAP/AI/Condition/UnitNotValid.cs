/*
 * Pooled end condition for a unit attack, complete as soon as the targeted unit stops being valid.
 */
using GOAP.Condition;

namespace GOAP.AI.Condition {
	public class UnitNotValid : ObjectsPool<UnitNotValid>, ICondition {
		UnitModel unit;


		public UnitNotValid() { }
		public static UnitNotValid Create(UnitModel u) {
			UnitNotValid condition = Allocate();
			condition.unit = u;
			return condition;
		}
		public bool IsComplete() => !unit.IsValid;
	}
}
