/*
 * Fills a Dropdown's options with the translations of _Terms, in the same order, so option indices
 * match term indices. The options are rebuilt on Start, on OnEnable and whenever the localization
 * manager raises its localize event. Updates are skipped while the object is inactive or no
 * language is set.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
	[AddComponentMenu("I2/Localization/Localize Dropdown")]
	public class LocalizeDropdown : MonoBehaviour 
	{
		public List<string> _Terms = new List<string>();

		public void Start()
		{
			LocalizationManager.OnLocalizeEvent += OnLocalize;
			OnLocalize();
		}

		public void OnDestroy()=>LocalizationManager.OnLocalizeEvent -= OnLocalize;

		private void OnEnable()=>OnLocalize();

		public void OnLocalize()
		{
			if (!enabled || gameObject == null || !gameObject.activeInHierarchy)
				return;
			if (string.IsNullOrEmpty(LocalizationManager.CurrentLanguage))
				return;
			UpdateLocalization();
		}

		public void UpdateLocalization()
		{
			Dropdown dropdown = GetComponent<Dropdown>();
			if (dropdown == null)
				return;
			// The old options are removed before the new ones are added. RefreshShownValue then
			// updates the caption for the current index.
			dropdown.options.Clear();
			foreach (string term in _Terms)
			{
				string translation = LocalizationManager.GetTermTranslation(term);
				dropdown.options.Add(new Dropdown.OptionData(translation));
			}
			dropdown.RefreshShownValue();
		}
	}
}
