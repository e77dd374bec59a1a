namespace GOAP
{
	/// <summary>
	/// Other names that callers use for indexes of UnitModel.flags; each equals an EUnitState value.
	/// </summary>
	public static class Flag
	{
		public const int ATTACK = (int)EUnitState.Running;
		public const int CHARGING = (int)EUnitState.Charging;
		public const int DEAD = (int)EUnitState.Retreating;
		public const int GAMEOVER = (int)EUnitState.Shutter;
		public const int INMELEEATTACK = (int)EUnitState.MeleeCombat;
		public const int FIREHOLD = (int)EUnitState.HoldingFire;
		public const int ISMAYBEPOTTED = (int)EUnitState.VisibleToEnemy;
		public const int BATTLEHUD_FOE_STATE = (int)EUnitState.VisibleToEnemyLastFrame;
		public const int ISVISIBLE_AI_ALLY = (int)EUnitState.VisibleToAI;
		public const int ISPOTTED = (int)EUnitState.VisibleToLOS;
		public const int CAPTURED = (int)EUnitState.Surrendered;
		public const int AIR = (int)EUnitState.CanCrossBorder;
		public const int UNMERGING = (int)EUnitState.Unmerging;
		public const int NEAR_FOE = (int)EUnitState.IsEnemyNear;
	}

	public static class Flags
	{
		public const int Deploying = (int)EUnitState.Charging;
		public const int DEAD = (int)EUnitState.Retreating;
		public const int UnderConstruction = (int)EUnitState.Shutter;
		public const int Loading = (int)EUnitState.Fallback;
		public const int Retreat = (int)EUnitState.Skirmish;
		public const int IN_FOG = (int)EUnitState.VisibleToEnemy;
	}

	public enum EFlag
	{
		Dead = (int)EUnitState.Retreating,
		Retreating = (int)EUnitState.Retreating,
		SkirmishAssigned = (int)EUnitState.Shutter,
		LockedMelee = (int)EUnitState.MeleeCombat,
		HoldFire = (int)EUnitState.HoldingFire,
		Limbering = (int)EUnitState.Limbered,
		AllowedToSelect = (int)EUnitState.VisibleToEnemy,
		Surrendered = (int)EUnitState.Surrendered,
		NonInteractableArrow = (int)EUnitState.ReturningToPlaceholder,
		CanCrossBorders = (int)EUnitState.CanCrossBorder
	}

	public enum EUnitFlags
	{
		Clone = (int)EUnitState.Idle,
		Run = (int)EUnitState.Retreating,
		Shutter = (int)EUnitState.Shutter,
		Melee = (int)EUnitState.MeleeCombat,
		Fire = (int)EUnitState.Reloaded,
		IsLimberingPosture = (int)EUnitState.Limbering,
		IsLimbering = (int)EUnitState.Limbered,
		LimberInUnlimber = (int)EUnitState.Limbered,
		InRangeAttackArea = (int)EUnitState.VisibleToEnemy,
		IsRetreat = (int)EUnitState.Surrendered
	}

	public enum EStatusFlags
	{
		SoftController = (int)EUnitState.Charging,
		Swordsman = (int)EUnitState.MeleeCombat,
		Shooter = (int)EUnitState.Idle,
		Controllable = (int)EUnitState.VisibleToEnemy
	}
}
