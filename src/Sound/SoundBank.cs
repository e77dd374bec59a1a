/*
 * Holds a clip set and playback settings for one kind of sound. Play prepares a given AudioSource
 * from the saved sound volume, maxVolume and isLooped, then picks a random clip and starts it.
 */
using UnityEngine;

namespace Sound
{
    public class SoundBank : MonoBehaviour
    {
        public int maxSimultaneousSounds;
        public bool isLooped;
        public bool isShuffleForLooped;

        public bool isDelayed;

        [Range(0f, 5f)]
        public float minPlayingDelay;

        [Range(0f, 5f)]
        public float maxPlayingDelay;
        public bool isRandomVolume;

        [Range(0f, 1f)]
        public float minVolume;
        [Range(0f, 1f)]
        public float maxVolume;
        public bool isRandomPitch;

        [Range(0.01f, 3f)]
        public float minPitch;

        [Range(0.01f, 3f)]
        public float maxPitch;

        [Range(0f, 1f)]
        public float volumeFadePerSecond;

        public AudioClip[] sounds;

        public GameObject audioSourceTemplate;

        [Range(0f, 2f)]
        public float delayToPlaySameSound = 0.2f;

        public void Play(AudioSource player)
        {
            // For example, a saved sound volume of 0.8 and maxVolume of 0.5 give 0.4.
            player.volume = SavedConfigManager.currentOptions.soundVolume * maxVolume;
            player.loop = isLooped;
            // sounds needs at least one clip: with an empty array, Random.Range(0, 0) gives 0 and
            // indexing element 0 throws.
            player.clip = sounds[Random.Range(0, sounds.Length)];
            player.Play();
        }
    }
}
