/*
 * Component holding the ambient effect that AmbientEffectSource hands to SoundSystem.
 */
using UnityEngine;

namespace Sound
{
    public class AmbientSoundEffects : MonoBehaviour
    {
        public AmbientSoundEffect soundEffects;
    }
}
