/// <summary>
/// Unit states numbered implicitly from Idle at 0; members mix movement, combat, visibility and
/// supply conditions, and MaxSize, at 39, equals the count of members before it.
/// </summary>
public enum EUnitState {
  Idle = 0,
  Walking,
  Running,
  Charging,
  Retreating,
  Shutter,
  Fallback,
  Skirmish,
  MeleeCombat,
  Shooting,
  Aiming,
  Aimed,
  HoldingPosition,
  HoldingFire,
  Reloaded,
  Reloading,
  Limbering,
  Limbered,
  Dismounting,
  Dismounted,
  CollideWithFriends,
  Oblique,
  VisibleToEnemy,
  VisibleToEnemyLastFrame,
  VisibleToAI,
  VisibleToLOS,
  TurnOnPlace,
  TargetSetByUser,
  WaveringFallback,
  Surrendered,
  ReturningToPlaceholder,
  CanCrossBorder,
  Unmerging,
  SpritesOnPlaceholders,
  Charged,
  IsEnemyNear,
  IsFireAtMove,
  SupplyArtillery,
  SupplyInfantry,
  MaxSize
}
