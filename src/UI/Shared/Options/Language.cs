/*
 * Lists the localization library's languages in a dropdown and preselects the current one.
 * IsChanged and Apply both treat the dropdown's caption text as the language name, so each entry
 * must be an exact language name.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Shared.Options
{
  public class Language : MonoBehaviour
  {
    [SerializeField] Dropdown language;

    internal void Init()
    {
      UpdateLanguages();
    }

    void UpdateLanguages()
    {
      var languages = LocalizationManager.GetAllLanguages();
      language.ClearOptions();
      language.AddOptions(languages);
      language.value = languages.IndexOf(LocalizationManager.CurrentLanguage);
    }

    public bool IsChanged
    {
      get
      {
        return LocalizationManager.CurrentLanguage != language.captionText.text;
      }
    }

    public void Apply()
    {
      LocalizationManager.CurrentLanguage = language.captionText.text;
    }
  }
}
