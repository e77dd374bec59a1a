/// <summary>
/// Indexes the 13 clip slots of UnitView; the names after Captive are other names for those
/// clips used when choosing a figure's animation.
/// </summary>
public enum EAnimation
{
    Idle = 0,
    Walk = 1,
    Run = 2,
    Shoot = 3,
    Melee = 4,
    Death = 5,
    CrewDeath = 6,
    Reload = 7,
    Charge = 8,
    Aiming = 9,
    Fallback = 10,
    CaptiveIdle = 11,
    Captive = 12,
    Wait = Idle,
    SlowMove = Walk,
    FastMove = Run,
    MeleeWait = Melee,
    WalkMelee = Melee,
    MeleeMove = Charge,
    RunMelee = Charge,
    Prepare = Aiming,
    Ready = Reload,
    DeathArtillery = CrewDeath,
}
