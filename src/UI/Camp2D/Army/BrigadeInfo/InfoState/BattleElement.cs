/*
 * One row of the brigade history list. It shows a battle's name with the brigade's losses and
 * kills in that battle, and on hover shows a BattleElementHint with fuller details from the same
 * unit record.
 */
using UnityEngine;
using UnityEngine.UI;

using Campaign;
using GOAP;

//
//
// Battle element is a single element of the history (battles) list of brigade info panel.
//
//

namespace UI.Camp2D.Army.BrigadeInfo.InfoState
{
    public class BattleElement : MonoBehaviour, iMouseHint
    {
#pragma warning disable 649
        [SerializeField]
        private Text battleName;
        [SerializeField]
        private Text losses;
        [SerializeField]
        private Text kills;
        [SerializeField]
        private BattleElementHint hint;
#pragma warning restore 649

        /// <summary>
        /// The brigade's record from this battle's stats, kept for the hint.
        /// </summary>
        private UnitModelInitData unit;

        public RectTransform HintGO
        {
            get
            {
                // The hint is refilled with this row's unit on every read.
                hint.Init(unit);
                return (hint.transform as RectTransform);
            }
        }

        /// <summary>
        /// Initialize battle element.
        /// </summary>
        /// <param name="battle">Battle data.</param>
        public void Init(Campaign.Battle battle, UnitModelInitData unit)
        {
            this.unit = unit;
            battleName.text = battle.battleSettings.BattleName;
            // Losses are the rounded-up maximum minus the remaining men; for example, MaxHP 99.5
            // and IntHP 60 give 40.
            losses.text = (Mathf.CeilToInt(unit.MaxHP) - unit.IntHP).ToString();
            // Kills are total inflicted damage rounded down, so 12.7 gives 12.
            kills.text = Mathf.FloorToInt(unit.totalInflictedDamage).ToString();
        }
    }
}
