/*
 * Serializable container that assigns a texture animation to each action of every unit type, once
 * for the south side and once for the north side.
 */
using System;
using UnityEngine;
[Serializable]
public class AnimationsPack : MonoBehaviour
{
    [Serializable]
    public class EntityAnimations
    {
        public EntityTextureAnimation walk;
        public EntityTextureAnimation idle;
        public EntityTextureAnimation reload;
        public EntityTextureAnimation run;
        public EntityTextureAnimation shoot;
        public EntityTextureAnimation death;
        public EntityTextureAnimation crewDeath;
        public EntityTextureAnimation charge;
        public EntityTextureAnimation melee;
        public EntityTextureAnimation aiming;
        public EntityTextureAnimation fallback;
        public EntityTextureAnimation captiveIdle;
        public EntityTextureAnimation captive;
    }
    [Serializable]
    public class ArmyAnimations
    {
        public EntityAnimations infantry = new EntityAnimations();
        public EntityAnimations cavalry = new EntityAnimations();
        public EntityAnimations artillery = new EntityAnimations();
        public EntityAnimations general = new EntityAnimations();
        public EntityAnimations supply = new EntityAnimations();
    }

    public ArmyAnimations south = new ArmyAnimations();
    public ArmyAnimations north = new ArmyAnimations();
}
