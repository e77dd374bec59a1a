/*
 * Chooses the screen resolution, windowed mode and vsync. UpdateResolutions fills the dropdown
 * from Screen.resolutions, keeping only modes of at least 1366 x 768 unless none qualify, and
 * preselects the mode matching the current size. IsChanged compares the selection with the live
 * screen state, and Apply calls Screen.SetResolution and sets QualitySettings.vSyncCount.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Shared.Options
{
  public class Video : MonoBehaviour
  {
    [SerializeField] Dropdown resolution;
    [SerializeField] Toggle windowToggle;
    [SerializeField] Toggle vSyncToggle;

    List<Resolution> resolutionsData = new List<Resolution>();
    List<string> resolutionsString = new List<string>();

    internal void Init()
    {
      UpdateResolutions();
      windowToggle.isOn = !Screen.fullScreen;
      vSyncToggle.isOn = QualitySettings.vSyncCount == 1;
    }

    private void UpdateResolutions()
    {
      int currentIndex = 0;
      var current = Screen.currentResolution;
      // In windowed mode the window size, not the display mode, counts as the current resolution.
      if (!Screen.fullScreen)
      {
        current.width = Screen.width;
        current.height = Screen.height;
      }

      var resolutions = Screen.resolutions;
      var total = resolutions.Length;
      resolutionsData.Clear();
      for (int i = 0; i < total; i++)
      {
        var r = resolutions[i];
        // Example: 1280 x 720 is skipped, while 1366 x 768 and 1920 x 1080 are kept.
        if (r.width < 1366 || r.height < 768) continue;
        resolutionsData.Add(r);
      }

      total = resolutionsData.Count;
      // If every mode is below the limit, the full list is used so the dropdown is not empty.
      if (total <= 0)
      {
        for (int i = 0; i < resolutions.Length; i++)
          resolutionsData.Add(resolutions[i]);
        total = resolutionsData.Count;
      }

      resolutionsString.Clear();
      for (int i = 0; i < total; i++)
      {
        var r = resolutionsData[i];
        resolutionsString.Add(r.width + " x " + r.height);
        // When several entries share the current size, for example at different refresh rates, the
        // last one wins; with no match, index 0 stays selected.
        if (r.width == current.width && r.height == current.height)
          currentIndex = resolutionsString.Count - 1;
      }

      resolution.ClearOptions();
      resolution.AddOptions(resolutionsString);
      resolution.value = currentIndex;
    }

    public bool IsChanged
    {
      get
      {
        // An index past the list counts as a change, and SelectedResolution falls back to the
        // current size in that case.
        if (resolutionsData.Count <= resolution.value)
          return true;
        var currentResolution = Screen.currentResolution;
        if (!Screen.fullScreen)
        {
          currentResolution.width = Screen.width;
          currentResolution.height = Screen.height;
        }
        var selectedResolution = resolutionsData[resolution.value];
        if (currentResolution.width != selectedResolution.width || currentResolution.height != selectedResolution.height)
          return true;
        // windowToggle means windowed, so a value equal to Screen.fullScreen means the mode
        // differs.
        if (Screen.fullScreen == windowToggle.isOn)
          return true;
        if ((QualitySettings.vSyncCount == 1) != vSyncToggle.isOn)
          return true;
        return false;
      }
    }

    Resolution SelectedResolution
    {
      get
      {
        if (resolutionsData.Count <= resolution.value)
        {
          var currentResolution = Screen.currentResolution;
          if (!Screen.fullScreen)
          {
            currentResolution.width = Screen.width;
            currentResolution.height = Screen.height;
          }
          return currentResolution;
        }
        return resolutionsData[resolution.value];
      }
    }

    public void Apply()
    {
      var r = SelectedResolution;
      // Passes the chosen entry's refresh rate, and fullscreen is the inverse of the window
      // toggle.
      Screen.SetResolution(r.width, r.height, !windowToggle.isOn, r.refreshRate);
      // Only 0 and 1 are written, and Init treats any vSyncCount other than 1 as off.
      QualitySettings.vSyncCount = !vSyncToggle.isOn ? 0 : 1;
    }
  }
}
