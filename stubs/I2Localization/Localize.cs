// Stand-in for I2 Localization's Localize component: translates its term, with the parameters of its object's
// ILocalizationParamsManager and the global ones, into the text of the first component on its object that has a
// writable string "text" property (a Text, an InputField, ...).
using System.Reflection;
using UnityEngine;

namespace I2.Loc
{
	public class Localize : MonoBehaviour
	{
		public string mTerm = string.Empty;

		[System.NonSerialized]
		string lastLocalizedLanguage;

		void OnEnable()
		{
			OnLocalize();
		}

		/// <summary>
		/// Without Force, an inactive object or one already in the current language is left alone.
		/// </summary>
		public void OnLocalize(bool Force = false)
		{
			if (!Force && (!enabled || !gameObject.activeInHierarchy))
				return;
			string language = LocalizationManager.CurrentLanguage;
			if (string.IsNullOrEmpty(language) || string.IsNullOrEmpty(mTerm) || (!Force && language == lastLocalizedLanguage))
				return;
			lastLocalizedLanguage = language;

			string translation = LocalizationManager.GetTermTranslation(mTerm, LocalizationManager.IsRight2Left);
			LocalizationManager.ApplyLocalizationParams(ref translation, GetComponent<ILocalizationParamsManager>());
			foreach (Component component in GetComponents<Component>())
			{
				PropertyInfo text = component.GetType().GetProperty("text", typeof(string));
				if (component != this && text != null && text.CanWrite)
				{
					text.SetValue(component, translation, null);
					return;
				}
			}
		}
	}
}
