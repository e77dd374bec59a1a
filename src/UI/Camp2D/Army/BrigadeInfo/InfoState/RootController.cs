/*
 * Info state of the brigade page: it lists every finished campaign battle the brigade fought in
 * and totals its kills and losses. Each time it is enabled, it resets its counters and walks all
 * campaign stages. For each battle that has a result and a record for this brigade's ID,
 * ProcessBattle fills a pooled BattleElement and adds to the totals. Rows beyond the ones filled
 * are hidden, and the empty marker shows when none were filled.
 */
using Campaign;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.Army.BrigadeInfo.InfoState
{
    public class RootController : MonoBehaviour
    {
#pragma warning disable 649
        [SerializeField] private Text createDate;
        [SerializeField] private Text totalKills;
        [SerializeField] private Text totalDeath;
        [SerializeField] private RectTransform battleElement;
        [SerializeField] private GameObject emptyGo;
        [SerializeField] private ScrollRect scroll;
        #pragma warning restore 649

        /// <summary>
        /// The number of rows filled in the current pass, which is also the index of the next row
        /// to fill.
        /// </summary>
        private int activeBattleElementsCount = 0;
        /// <summary>
        /// ID of the brigade whose records are looked up in each battle's stats.
        /// </summary>
        private uint unitId;
        private int totalKillsSum;
        private int totalDeathSum;
        private List<BattleElement> battleElements = new List<BattleElement>();

        void OnEnable()
        {
            scroll.verticalNormalizedPosition = 1f;

            // Reset so that a repeated enable does not add to the previous totals.
            activeBattleElementsCount = 0;
            totalKillsSum = 0;
            totalDeathSum = 0;

            BrigadeModelInitData brigadeData = GetComponentInParent<UI.Camp2D.Army.BrigadeInfo.RootController>().savedBrigade;
            unitId = brigadeData.ID;
            
            Stage[] stages = CampaignController.instance.Stages;
            for (int i = 0, count = stages.Length; i < count; ++i)
            {
                Stage stage = stages[i];

                // Within each stage, secondary battles are listed before the main one.
                for (int j = 0, count2 = stage.secondaryBattles.Length; j < count2; ++j)
                    this.ProcessBattle(stage.secondaryBattles[j]);

                this.ProcessBattle(stage.mainBattle);
            }

            // Hides pooled rows from the last one down to the first unused one.
            for (int i = battleElements.Count - 1; i >= activeBattleElementsCount; --i)
                battleElements[i].gameObject.SetActive(false);
            
            // The brigade's creation date, shown as day.month.year.
            this.createDate.text = brigadeData.createDate.ToString("dd.MM.yyyy");
            this.totalKills.text = totalKillsSum.ToString();
            this.totalDeath.text = totalDeathSum.ToString();
            this.emptyGo.SetActive(activeBattleElementsCount == 0);
        }

        private void ProcessBattle(Campaign.Battle battle)
        {
            // Battles without a result are skipped.
            if (battle.result == EBattleResult.None)
                return;

            UnitModelInitData unit = battle.stats.GetUnit(this.unitId);
            // A battle with no unit record for this brigade is skipped.
            if (unit == null)
                return;

            // The pool grows only when every row is in use, so the index below is always valid.
            if(activeBattleElementsCount == battleElements.Count)
                AddBattleElement();

            BattleElement element = battleElements[activeBattleElementsCount];
            element.Init(battle, unit);
            element.gameObject.SetActive(true);
            ++activeBattleElementsCount;

            // Uses the same figures as the row: MaxHP rounded up minus IntHP, and inflicted damage
            // rounded down.
            this.totalDeathSum += Mathf.CeilToInt(unit.MaxHP) - unit.IntHP;
            this.totalKillsSum += Mathf.FloorToInt(unit.totalInflictedDamage);
        }

        private BattleElement AddBattleElement()
        {
            RectTransform element = GameObject.Instantiate<RectTransform>(this.battleElement);
            element.SetParent(this.battleElement.parent, false);
            var elementTool = element.GetComponent<BattleElement>();
            this.battleElements.Add(elementTool);
            return elementTool;
        }
    }
}
