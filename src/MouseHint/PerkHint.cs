using UnityEngine;
using UnityEngine.UI;

namespace MouseHint {
	/// <summary>
	/// Fills a perk hint with the perk's name in upper case and its description.
	/// </summary>
	public class PerkHint : MonoBehaviour {
		public Text headerText;
		public Text descriptionText;

		public void Init(Skill.Template perk) {
			headerText.text = perk.Name.ToUpper();
			descriptionText.text = perk.Description;
		}
	}
}
