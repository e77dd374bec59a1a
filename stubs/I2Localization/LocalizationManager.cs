// Stand-in for I2 Localization's LocalizationManager. Languages and terms come from one TextAsset,
// Resources/Localization.json, a JSON object:
//   { "languages": [ "English", "German" ],
//     "terms": { "Shared/Brigade": [ "Brigade", "Brigade" ], ... } }
// Each term holds one text per language, in the order of "languages". A term that is missing, or has no text in
// the current language, translates to an empty string with a warning. Parameters are written {[NAME]} in a text.
// The text is read again, and the language chosen anew, when Resources gives another asset for it (another root).
// Right-to-left text is returned as written: there is no Arabic shaping here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		class Source
		{
			public List<string> languages = new List<string>();
			public Dictionary<string, string[]> terms = new Dictionary<string, string[]>();
		}

		public delegate void OnLocalizeCallback();

		public static event OnLocalizeCallback OnLocalizeEvent;

		public static List<ILocalizationParamsManager> ParamManagers = new List<ILocalizationParamsManager>();

		/// <summary>The PlayerPrefs key of the language the player chose.</summary>
		const string chosenLanguageKey = "Localization.Language";
		static readonly string[] rightToLeftLanguages = { "Arabic", "Hebrew", "Persian", "Urdu" };

		static Source source;
		static TextAsset loadedAsset;
		static string currentLanguage;
		static bool changeCultureInfo;

		static Source Data
		{
			get
			{
				TextAsset asset = Resources.Load<TextAsset>("Localization");
				if (source == null || asset != loadedAsset)
				{
					if (asset == null)
						Debug.LogError("I2 Localization: Resources/Localization not found");
					loadedAsset = asset;
					source = (asset == null ? null : JsonConvert.DeserializeObject<Source>(asset.text)) ?? new Source();
					currentLanguage = null;
				}
				return source;
			}
		}

		/// <summary>
		/// At first the saved choice, else the system language, else the first language of the
		/// source; empty when the source has no languages.
		/// </summary>
		public static string CurrentLanguage
		{
			get
			{
				Source data = Data;
				if (currentLanguage == null)
					currentLanguage = FindLanguage(PlayerPrefs.GetString(chosenLanguageKey), false)
						?? FindLanguage(Application.systemLanguage.ToString(), true)
						?? (data.languages.Count > 0 ? data.languages[0] : string.Empty);
				return currentLanguage;
			}
			set
			{
				string language = FindLanguage(value, true);
				if (language == null)
				{
					Debug.LogWarning("I2 Localization: no language " + value);
					return;
				}
				if (language == CurrentLanguage)
					return;
				currentLanguage = language;
				PlayerPrefs.SetString(chosenLanguageKey, language);
				SetCultureInfo();
				LocalizeAll();
			}
		}

		public static bool IsRight2Left
		{
			get { return Array.IndexOf(rightToLeftLanguages, WithoutRegion(CurrentLanguage)) >= 0; }
		}

		public static List<string> GetAllLanguages()
		{
			return new List<string>(Data.languages);
		}

		/// <summary>
		/// Whether the source knows the language; with anyRegion, "English (Canada)" is found as "English" and the
		/// other way round. Unless load is set, only a source already read is asked.
		/// </summary>
		public static bool HasLanguage(string language, bool anyRegion, bool load)
		{
			return (load || source != null) && FindLanguage(language, anyRegion) != null;
		}

		/// <summary>The term's text in the current language. The right-to-left options change nothing: no language here needs them.</summary>
		public static string GetTermTranslation(string term, bool fixRightToLeft = true, int rightToLeftLineLength = 0, bool rightToLeftKeepsNumbers = true)
		{
			string[] texts;
			int index = Data.languages.IndexOf(CurrentLanguage);
			if (term != null && Data.terms.TryGetValue(term, out texts) && index >= 0 && index < texts.Length && !string.IsNullOrEmpty(texts[index]))
				return texts[index];
			Debug.LogWarning("I2 Localization: missing term " + term + " in " + CurrentLanguage);
			return string.Empty;
		}

		/// <summary>
		/// Replaces each {[NAME]} by the value that localParams gives, else the first registered
		/// ParamManager that knows it. Unknown parameters stay as written.
		/// </summary>
		public static void ApplyLocalizationParams(ref string translation, ILocalizationParamsManager localParams)
		{
			if (string.IsNullOrEmpty(translation))
				return;
			int start = 0;
			while ((start = translation.IndexOf("{[", start, StringComparison.Ordinal)) >= 0)
			{
				int end = translation.IndexOf("]}", start + 2, StringComparison.Ordinal);
				if (end < 0)
					break;
				string name = translation.Substring(start + 2, end - start - 2);
				string value = localParams == null ? null : localParams.GetParameterValue(name);
				for (int i = 0; value == null && i < ParamManagers.Count; i++)
					value = ParamManagers[i].GetParameterValue(name);
				if (value == null)
				{
					start = end + 2;
					continue;
				}
				translation = translation.Substring(0, start) + value + translation.Substring(end + 2);
				start += value.Length;
			}
		}

		public static void LocalizeAll(bool force = false)
		{
			foreach (Localize localize in UnityEngine.Object.FindObjectsOfType<Localize>())
				localize.OnLocalize(force);
			if (OnLocalizeEvent != null)
				OnLocalizeEvent();
		}

		/// <summary>
		/// While enabled, the thread's culture follows the current language, where one has its
		/// English name.
		/// </summary>
		public static void EnableChangingCultureInfo(bool enable)
		{
			changeCultureInfo = enable;
			SetCultureInfo();
		}

		static void SetCultureInfo()
		{
			if (!changeCultureInfo)
				return;
			string language = WithoutRegion(CurrentLanguage);
			foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.NeutralCultures))
			{
				if (culture.EnglishName == language)
				{
					Thread.CurrentThread.CurrentCulture = culture;
					return;
				}
			}
		}

		static string FindLanguage(string language, bool anyRegion)
		{
			if (string.IsNullOrEmpty(language))
				return null;
			List<string> languages = Data.languages;
			if (languages.Contains(language))
				return language;
			if (anyRegion)
				foreach (string known in languages)
					if (WithoutRegion(known) == WithoutRegion(language))
						return known;
			return null;
		}

		static string WithoutRegion(string language)
		{
			int index = language.IndexOf(" (", StringComparison.Ordinal);
			return index < 0 ? language : language.Substring(0, index);
		}
	}
}
