/*
 * Serializable entry that points one ambient effect at its SoundBank.
 */
using System;
using UnityEngine;

namespace Sound
{
    //----------------------------------------------------------------------
    [Serializable]
    public class AmbientSoundEffect
    {
        public SoundBank soundBank;
    }
}
