/*
 * Inspector data for interface sounds: a clip set, a loop flag and a volume cap that the Range
 * slider keeps between 0 and 1.
 */
using UnityEngine;

namespace Sound
{
    //////////////////////////////////////////////////// ~ GUISoundBank ~ ////////////////////////////////////////////////////
    public class GUISoundBank : MonoBehaviour
    {
        public bool loop;
        [Range(0f, 1f)]
        public float maxVolume = 1f;
        public AudioClip[] sounds;
    }
}
