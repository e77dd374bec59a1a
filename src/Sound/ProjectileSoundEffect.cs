/*
 * Serializable entry holding the SoundBank of one projectile effect.
 */
using System;
using UnityEngine;

namespace Sound
{
    //----------------------------------------------------------------------
    [Serializable]
    public class ProjectileSoundEffect
    {
        public SoundBank effect;
    }
}
