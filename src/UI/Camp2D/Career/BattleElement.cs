/*
 * Shows one played battle as a row with its name and a victory, draw or defeat mark, and supplies
 * a hover hint with that battle's details.
 */
using UnityEngine;
using UnityEngine.UI;
namespace UI.Camp2D.Career
{
    public class BattleElement : MonoBehaviour, iMouseHint
    {
        [SerializeField]
        private GameObject victoryGO;
        [SerializeField]
        private GameObject drawGO;
        [SerializeField]
        private GameObject defeatGO;
        [SerializeField]
        private Text battleName;
        [SerializeField]
        private BattleElementHint hint;
        private Campaign.Battle battle;
        /// <summary>
        /// Setting Battle stores it and turns on at most one result marker; a result of None leaves
        /// all three hidden.
        /// </summary>
        public Campaign.Battle Battle
        {
            set
            {
                battle = value;
                this.victoryGO.SetActive(value.result == EBattleResult.Victory);
                this.drawGO.SetActive(value.result == EBattleResult.Draw);
                this.defeatGO.SetActive(value.result == EBattleResult.Defeat);
                this.battleName.text = value.battleSettings.BattleName;
            }
        }
        /// <summary>
        /// Each read refills the hint with the stored battle's stats and date, so Battle must be
        /// set before the hint is requested.
        /// </summary>
        public RectTransform HintGO
        {
            get
            {
                hint.Init(battle.stats, battle.battleSettings.BattleDate);
                return hint.GetComponent<RectTransform>();
            }
        }
    }
}
