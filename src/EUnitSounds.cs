    /// <summary>
    /// Unit sound cues numbered 0 to 11: command, walk, run, melee and attack sounds.
    /// </summary>
    public enum EUnitSounds
    {
        CmdWalk = 0,
        CmdRun,
        WalkCavalry,
        WalkInfantry,
        WalkArtillery,
        RunCavalry,
        RunInfantry,
        MeleeCavalry,
        MeleeInfantry,
        AttackCavalry,
        AttackInfantry,
        AttackArtillery,
    }
