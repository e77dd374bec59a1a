/*
 * Component listing a unit's sound banks by unit state.
 */
using UnityEngine;

namespace Sound
{
    public class EntitySoundEffects : MonoBehaviour
    {
        public EntitySoundEffect[] soundEffects;
    }
}
