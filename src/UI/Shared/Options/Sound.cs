/*
 * Holds the music and effects sliders. Init records the live volume levels for use when cancelling
 * and sets the sliders from the saved options; UpdateVolume and UpdateMusic push slider values
 * straight into SoundController, so changes are heard before Apply.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Shared.Options
{
  public class Sound : MonoBehaviour
  {
    [SerializeField] Slider music;
    [SerializeField] Slider sfx;
    public float initialMusicVolume;
    public float initialSoundVolume;

    internal void Init()
    {
      initialSoundVolume = SoundController.volumeLevel;
      initialMusicVolume = SoundController.musicLevel;
      music.value = SavedConfigManager.currentOptions.musicVolume;
      sfx.value = SavedConfigManager.currentOptions.soundVolume;
    }

    public float MusicLevel
    {
      get
      {
        return music.value;
      }
    }

    public float SoundLevel
    {
      get
      {
        return sfx.value;
      }
    }

    public void UpdateVolume()
    {
      SoundController.volumeLevel = SoundLevel;
    }

    public void UpdateMusic()
    {
      SoundController.musicLevel = MusicLevel;
    }

    public bool IsChanged
    {
      get
      {
        var diff = music.value - SavedConfigManager.currentOptions.musicVolume;
        // A difference counts unless its square falls below Mathf.Epsilon, so in practice any
        // slider movement away from the saved value is a change.
        if ((diff * diff) >= Mathf.Epsilon)
          return true;
        diff = sfx.value - SavedConfigManager.currentOptions.soundVolume;
        if ((diff * diff) >= Mathf.Epsilon)
          return true;
        return false;
      }
    }
  }
}
