/*
 * Shows reconnaissance ranges for the enemy army, read once in Awake from EnemyArmyController. In
 * the stage at index 0 the panel hides itself and shows nothing. Size, experience and tech are
 * shown as rough ranges rather than exact values. The two fractions are also shown as fill bars,
 * and the background flag is chosen by the player's side.
 */
using UnityEngine;
using UnityEngine.UI;
namespace UI.Camp2D.Map.CurrentBattleInfo
{
    public class Recon : MonoBehaviour
    {
        [SerializeField]
        private Text infantryCount;
        [SerializeField]
        private Text trainingText;
        [SerializeField]
        private Image trainingProgress;
        [SerializeField]
        private Text supplyText;
        [SerializeField]
        private Image supplyProgress;
        [SerializeField]
        private Image backgroundFlag;
        [SerializeField]
        private Sprite[] flags;
        private void Awake()
        {
            int currentStageIndex = CampaignController.instance.CurrentStageIndex;
            if (currentStageIndex == 0)
            {
                base.gameObject.SetActive(false);
                return;
            }
            this.infantryCount.text = this.GetArmyRange(EnemyArmyController.instance.AiSize);
            this.trainingText.text = this.GetExpRange(EnemyArmyController.instance.AiExperience);
            this.trainingProgress.fillAmount = EnemyArmyController.instance.AiExperience;
            this.supplyText.text = this.GetExpRange(EnemyArmyController.instance.AiTech);
            this.supplyProgress.fillAmount = EnemyArmyController.instance.AiTech;
            // North gets flags[1]; any other side gets flags[0].
            this.backgroundFlag.sprite = ((RuntimeVars.playerSide != ESide.North) ? this.flags[0] : this.flags[1]);
        }
        /// <summary>
        /// Rounds to thousands, then shows 2 below to 3 above, floored at 0. For example, 12400
        /// gives 12 and "10-15K", and 800 gives "0-4K". 2500 gives 2, because RoundToInt rounds
        /// halves to even.
        /// </summary>
        private string GetArmyRange(int size)
        {
            int num = Mathf.RoundToInt(size / 1000f);
            int num2 = num + 3;
            int num3 = Mathf.Max(num - 2, 0);
            return num3 + "-" + num2 + "K";
        }
        /// <summary>
        /// Uses the same spread in percent, with both ends clamped to 0..100: 0.47 gives "45-50%"
        /// and 0.99 gives "97-100%".
        /// </summary>
        private string GetExpRange(float value)
        {
            int num = Mathf.RoundToInt(value * 100f);
            int num2 = Mathf.Min(num + 3, 100);
            int num3 = Mathf.Max(num - 2, 0);
            return num3 + "-" + num2 + "%";
        }
    }
}
