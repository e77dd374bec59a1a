using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.BattleReward {
	/// <summary>
	/// Captured enemy soldiers, who join the recruits when the reward is handed over.
	/// </summary>
	public class CapturesElement : MonoBehaviour {
		[SerializeField] Text countText = null;

		public void Init(int count) {
			countText.text = count.ToString();
		}
	}
}
