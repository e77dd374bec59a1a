/*
 * Shows one skill icon at full opacity when the skill is active and at half opacity otherwise, and
 * supplies a hover hint with the skill's upper-cased name above its description.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.General.UnitInfo.FullInfo {
	public class PerkElement : MonoBehaviour, iMouseHint {
		[SerializeField] private Image perkImg;

		private Skill.Template perk;

		public void Init(Skill.Template perk, bool isActive) {
			this.perk = perk;

			perkImg.sprite = perk.image;

			Color imgColor = perkImg.color;
			imgColor.a = isActive ? 1 : 0.5f;
			perkImg.color = imgColor;
		}

		public Skill.Template Perk {
			get { return perk; }
		}

		public RectTransform HintGO {
			get {
				MouseHint.TextHint hint = MonoBehaviourSingleton<BattleUIController>.instance.mouseHint.textHint;
				// Each read rewrites the shared battle text hint, so getting this property changes
				// what that hint shows.
				hint.UpdateHint("<size=13>"+perk.Name.ToUpper()+"</size>\n\n"+ perk.Description, ESide.Any);
				return hint.GetComponent<RectTransform>();
			}
		}
	}
}
