/*
 * Component listing projectile sound effects, each backed by a SoundBank.
 */
using UnityEngine;

namespace Sound
{
    public class ProjectileSoundEffects : MonoBehaviour
    {
        public ProjectileSoundEffect[] soundEffects;
    }
}
