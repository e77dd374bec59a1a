/*
 * Runs the options screen over its language, video, sound and controls panels. On enable it
 * scrolls to the top and initialises each panel from the active settings, and the Apply button is
 * enabled only while some panel reports IsChanged; panels call UpdateChanged after edits. Apply
 * pushes each panel's values into the live settings and saves them, while Back or Escape restores
 * the volumes captured at Init and fires OnCancel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace UI.Shared.Options
{
  public class RootController : MonoBehaviour
  {
    [SerializeField] Language languagePanel;
    [SerializeField] Video videoPanel;
    [SerializeField] Sound soundPanel;
    [SerializeField] Controls controlsPanel;
    [SerializeField] Button applyButton;
    [SerializeField] ScrollRect scroll;
    [SerializeField] UnityEvent OnCancel;
    [SerializeField] UnityEvent OnApply;

    public void OnBackClick()
    {
      // The sound sliders change volume live, so cancelling restores the levels that Sound.Init
      // recorded.
      SoundController.musicLevel = soundPanel.initialMusicVolume;
      SoundController.volumeLevel = soundPanel.initialSoundVolume;
      GlobalSoundManager.instance.PlayClickEffect();
      OnCancel.Invoke();
    }

    public void OnApplyClick()
    {
      languagePanel.Apply();
      videoPanel.Apply();
      // Each volume goes both into the live SoundController and into the saved options before
      // SavedConfigManager.Save writes them.
      SoundController.musicLevel = SavedConfigManager.currentOptions.musicVolume = soundPanel.MusicLevel;
      SoundController.volumeLevel = SavedConfigManager.currentOptions.soundVolume = soundPanel.SoundLevel;
      SavedConfigManager.Save();
      controlsPanel.Apply();
      GlobalSoundManager.instance.PlayClickEffect();
      // After Apply the panels match the stored settings, so this normally disables the Apply
      // button.
      UpdateChanged();
      OnApply.Invoke();
    }

    public void OnDefaultClick()
    {
      // Only the controls panel has defaults to load; the other panels keep their values.
      controlsPanel.LoadDefault();
      GlobalSoundManager.instance.PlayClickEffect();
      UpdateChanged();
    }

    public void OnReloadClick()
    {
      Init();
      GlobalSoundManager.instance.PlayClickEffect();
    }

    void OnEnable()
    {
      scroll.verticalNormalizedPosition = 1;
      Init();
    }

    void Init()
    {
      languagePanel.Init();
      videoPanel.Init();
      soundPanel.Init();
      controlsPanel.Init();
      UpdateChanged();
    }

    public void UpdateChanged()
    {
      applyButton.interactable = languagePanel.IsChanged
        || videoPanel.IsChanged
        || soundPanel.IsChanged
        || controlsPanel.IsChanged;
    }

    void Update()
    {
      if (Input.GetKeyDown(KeyCode.Escape))
        OnBackClick();
    }
  }
}
