/*
 * Shows live stats for the general selected on the general page. OnEnable reads that general,
 * fills the portrait, name and corps name, collects every unit in the same corps and sums their
 * max HP. Update then totals HP and artillery guns each frame, works out losses against that sum,
 * and averages condition and morale. Cached integer fields make each text change only when its
 * rounded value changes. AddUnit lets callers add a unit to the totals later.
 */
using GOAP;
using System.Collections.Generic;
using UI.Battle.General.GeneralInfo;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.General
{
    public class GeneralInfoPanel : MonoBehaviour
    {
        [SerializeField]
        private OfficerPortret portret;
        [SerializeField]
        private Text nameText;
        [SerializeField]
        private Image moraleProgress;
        [SerializeField]
        private Text moraleText;
        [SerializeField]
        private Image conditionProgress;
        [SerializeField]
        private Text conditionText;
        [SerializeField]
        private Text soldiersText;
        [SerializeField]
        private Text gunsText;
        [SerializeField]
        private Text lossesText;
        [SerializeField]
        private Text corpsText;

        private IGeneralDataProvider general;

        /// <summary>
        /// Denominator for the losses percentage; it grows through AddUnit.
        /// </summary>
        private float unitsMaxHPSum;

        /// <summary>
        /// The last values shown in the texts; -1 marks that nothing has been shown yet.
        /// </summary>
        private int intMorale = -1;
        private int intFatigue = -1;
        private int intHP = -1;
        private int intGuns = -1;
        private int intLosses = -1;

        private List<UnitModel> generalUnits = new List<UnitModel>(15);

        private void OnEnable()
        {
            // The cast throws if the selected unit does not implement IGeneralDataProvider.
            general = (IGeneralDataProvider)BattleUIController.instance.pages.general.SelectedUnit;
            portret.Init(general.Officer, general.Side);
            nameText.text = general.Name;
            var corps = general.Corps;
            corpsText.text = corps.CorpsName;

            unitsMaxHPSum = 0;
            generalUnits.Clear();
            var units = GOAP.UnitManager.instance.units;
            for (int i = 0, n = GOAP.UnitManager.instance.unitsCount; i < n; i++)
            {
                if (units[i].Corps == corps)
                {
                    var unit = units[i];
                    generalUnits.Add(unit);
                    unitsMaxHPSum += unit.MaxHP;
                }
            }
            // When the corps has no units, fixed placeholders are shown; Update returns early, so
            // they stay until units are added.
            if (generalUnits.Count == 0)
            {
                intHP = 0;
                soldiersText.text = "0";
                intGuns = 0;
                gunsText.text = "0";
                intLosses = 0;
                lossesText.text = "0.00%";
                conditionText.text = "N/A";
                conditionProgress.fillAmount = 0;
                intFatigue = -1;
                moraleText.text = "N/A";
                moraleProgress.fillAmount = 0;
                intMorale = -1;
            }
            else
            {
                // Update is called directly so the panel is filled this frame instead of the next
                // one.
                Update();
            }
        }

        public void AddUnit(UnitModel unit)
        {
            generalUnits.Add(unit);
            // Adding the max HP too keeps the losses ratio matched to the unit list.
            unitsMaxHPSum += unit.MaxHP;
        }


        private void Update()
        {
            var unitsCount = generalUnits.Count;

            if (unitsCount == 0) return;

            float c = 0;
            float m = 0;
            float hp = 0;
            var guns = 0;
            for (int i = 0; i < unitsCount; i++)
            {
                var unit = generalUnits[i];
                m += unit.morale;
                c += unit.condition;
                if (unit.Kind == EUnitKind.Artillery)
                {
                    guns += unit.WeaponCount;
                }
                hp += unit.HP;
            }
            m /= unitsCount;
            c /= unitsCount;

            // The floored total HP is shown as the soldier count.
            var intHP = Mathf.FloorToInt(hp);
            if (intHP != this.intHP)
            {
                this.intHP = intHP;
                soldiersText.text = this.intHP.ToString();
            }
            if (guns != intGuns)
            {
                intGuns = guns;
                gunsText.text = intGuns.ToString();
            }
            // The local intHP is reused for losses in hundredths of a percent. With hp 750 and a
            // sum of 1000, (1 - 0.75) * 10000 = 2500, which "p2" shows as 25.00%.
            intHP = Mathf.RoundToInt((1 - hp / unitsMaxHPSum) * 10000);
            if (intHP != intLosses)
            {
                intLosses = intHP;
                lossesText.text = (intLosses / 10000f).ToString("p2");
            }
            conditionProgress.fillAmount = c;
            // The value is read back from fillAmount, which Unity clamps to 0..1, so the text
            // stays between 0% and 100%.
            intHP = (int)(conditionProgress.fillAmount * 100);
            if (intHP != intFatigue)
            {
                conditionText.text = intHP.ToString() + "%";
                intFatigue = intHP;
                
            }
            moraleProgress.fillAmount = m;
            intHP = (int)(moraleProgress.fillAmount * 100);
            if (intHP != intMorale)
            {
                moraleText.text = intHP.ToString() + "%";
                intMorale = intHP;
            }
        }

        /// <summary>
        /// Forwards the general's ID, which is only set once OnEnable has run.
        /// </summary>
        public uint ID { get { return general.ID; } }
    }
}
