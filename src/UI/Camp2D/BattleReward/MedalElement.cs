/*
 * Shows one medal reward, its sprite and its name, taken from the MedalTemplate given to Init.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.BattleReward {
	public class MedalElement : MonoBehaviour {
		[SerializeField] Image medalImage = null;
		[SerializeField] Text medalName = null;

		public void Init(MedalTemplate medal) {
			medalImage.sprite = medal.medalSprite;
			medalName.text = medal.Name;
		}
	}
}
