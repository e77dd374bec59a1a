/*
 * Builds the recon summary of enemy forces from the deploy page's unit list. Each unit not on the
 * player's side adds to the unit count and total HP, and artillery also adds its weapon count as
 * guns. Its corps and division are collected once each. The totals go to the base info view, and
 * the full unit list goes to the details view.
 */
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 649

namespace UI.Battle.Deploy.ReconPanel
{
    public class RootController : MonoBehaviour
    {
        [SerializeField] BaseInfo baseInfo;
        [SerializeField] DetailsInfo detailsInfo;

        public void Init(List<BattleUnit> units)
        {
            List<CorpsController> corpsesList = new List<CorpsController>(8);
            List<DivisionController> divisionsList = new List<DivisionController>(20);
            int hp = 0;
            int guns = 0;
            int enemyUnits = 0;
            // Example: three enemy brigades in two divisions of one corps give 1 corps, 2
            // divisions and 3 units.
            for (int i = units.Count - 1; i >= 0; i--)
            {
                UnitModelInitData unit = units[i].initData;
                if (unit.side == RuntimeVars.playerSide) continue;
                enemyUnits++;
                hp += unit.IntHP;
                if (unit.Kind == EUnitKind.Artillery)
                    guns += unit.WeaponCount;
                CorpsController corps = ArmyOrderController.instance.GetUnitCorps(unit.Side, unit.ID);
                if(!corpsesList.Contains(corps))
                    corpsesList.Add(corps);
                DivisionController division = corps.GetUnitDivision(unit.ID);
                // Units outside any division return null and are not counted as a division.
                if (division != null && !divisionsList.Contains(division))
                    divisionsList.Add(division);
            }

            baseInfo.Init(corpsesList.Count, divisionsList.Count, enemyUnits, hp, guns);
            detailsInfo.Init(units);
        }
        /// <summary>
        /// show or hide details
        /// </summary>
        public void ShowHideDetails() 
        {
            detailsInfo.gameObject.SetActive(!detailsInfo.gameObject.activeSelf);
        }
    }
}
