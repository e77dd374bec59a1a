/*
 * Two cross-battle condition kinds, Result at 0 (the default) and HpRatio at 1.
 */
namespace Campaign {
  public enum ECrossBattleConditionType {
    Result = 0,
    HpRatio = 1
  }
}
