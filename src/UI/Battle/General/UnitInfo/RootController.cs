/*
 * Header of the unit-info panel. It shows the selected unit's name and a corps/division line, and
 * it switches between the short and full info panels. The mode starts as None so that Awake's
 * assignment to Short passes the setter's equality guard and activates the short panel.
 * OnFullInfoClick then toggles between Short and Full.
 */
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.General.UnitInfo {
	public class RootController : MonoBehaviour {
		private enum EMode {
			None = -1,
			Full,
			Short
		}

		public Text unitNameText;
		public Text corpsText;
		public GameObject shortInfoPanel;
		public GameObject fullInfoPanel;
		public GameObject fullInfoActiveElement;

		private EMode mode = EMode.None;
		
		protected void Awake() { Mode = EMode.Short; }

		void OnEnable() {
			IUnitDataProvider unit = MonoBehaviourSingleton<BattleUIController>.instance.pages.general.SelectedUnit;
			unitNameText.text = unit.Name;

			// The line joins the corps and division with " - ". For example, corps "1st Corps" and
			// division "Third" give "1st Corps - Third division". A missing corps leaves just
			// "Third division", and a unit with neither gets an empty line.
			string corpsString = unit.Corps?.CorpsName ?? string.Empty;

			if (unit.Division != null) {
				if (!string.IsNullOrEmpty(corpsString)) {
					corpsString += " - ";
				}

				corpsString += unit.Division.DivisionName + " division";
			}
			corpsText.text = corpsString;
			gameObject.SetActive(true);
		}

		private EMode Mode {
			set {
				if (mode == value) {
					return;
				}

				// The setter hides the old mode's objects before showing the new mode's. None
				// hides and shows nothing.
				switch (mode) {
					case EMode.Short:
						shortInfoPanel.SetActive(false);
						break;
					case EMode.Full:
						fullInfoPanel.SetActive(false);
						fullInfoActiveElement.SetActive(false);
						break;
				}

				mode = value;

				switch (mode) {
					case EMode.Short:
						shortInfoPanel.SetActive(true);
						break;
					case EMode.Full:
						fullInfoPanel.SetActive(true);
						fullInfoActiveElement.SetActive(true);
						break;
				}
			}
		}

		[SuppressMessage("ReSharper", "UnusedMember.Global", Justification="Binded in the inspector")]
		public void OnFullInfoClick() {
			// When the mode is None, the click does nothing.
			switch (mode) {
				case EMode.Short:
					Mode = EMode.Full;
					break;
				case EMode.Full:
					Mode = EMode.Short;
					break;
			}
		}
	}
}
