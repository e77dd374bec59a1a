/*
 * Pairs a unit state with the SoundBank for that state.
 */
using System;
using UnityEngine;

namespace Sound
{
    [Serializable]
    public class EntitySoundEffect
    {
        // Variables
        public EUnitState unitState;
        public SoundBank soundBank;
    }
}
