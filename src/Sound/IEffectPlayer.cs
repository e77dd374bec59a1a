/*
 * Plays an effect at a world position and returns an int.
 */
using UnityEngine;

namespace Sound
{
    public interface IEffectPlayer
    {
        int PlayAt(Vector3 pos);
    }
}
