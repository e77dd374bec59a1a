/*
 * Counts the player's army for the deployment screen and passes five totals to the shared base
 * info display. Init stores the unit list and must come before any UpdateContent call.
 * UpdateContent first sums the player's units in that list, then adds each corps placed in a map
 * slot that those units did not already reach.
 */
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 649

namespace UI.Battle.Deploy.ArmyPanel
{
    /// <summary>
    /// Totals of the player's army: the player's units of the coming missions and the corps put
    /// into the map slots.
    /// </summary>
    public class RootController : MonoBehaviour
    {
        [SerializeField] ReconPanel.BaseInfo baseInfo;

        /// <summary>
        /// Kept so later UpdateContent calls can recount; null until Init.
        /// </summary>
        List<BattleUnit> units;

        public void Init(List<BattleUnit> units)
        {
            this.units = units;
            UpdateContent();
        }

        public void UpdateContent()
        {
            List<CorpsController> corpsesList = new List<CorpsController>(8);
            List<DivisionController> divisionsList = new List<DivisionController>(20);
            int brigades = 0;
            int hp = 0;
            int guns = 0;
            for (int i = units.Count - 1; i >= 0; i--)
            {
                UnitModelInitData unit = units[i].initData;
                // Only the player's side counts here; the recon panel sums the other sides.
                if (unit.side != RuntimeVars.playerSide) continue;
                brigades++;
                hp += unit.IntHP;
                if (unit.Kind == EUnitKind.Artillery)
                    guns += unit.WeaponCount;
                CorpsController corps = ArmyOrderController.instance.GetUnitCorps(unit.Side, unit.ID);
                // A unit outside any corps still adds brigades, HP and guns, but no corps or
                // division.
                if (corps == null) continue;
                if (!corpsesList.Contains(corps))
                    corpsesList.Add(corps);
                DivisionController division = corps.GetUnitDivision(unit.ID);
                if (division != null && !divisionsList.Contains(division))
                    divisionsList.Add(division);
            }

            CorpsController[] placed = BattleLogic.instance.missionManager.playerCorps;
            for (int i = placed.Length - 1; i >= 0; i--)
            {
                CorpsController corps = placed[i];
                // Skipping corps already reached through units keeps their soldiers and guns from
                // being counted twice.
                if (corps == null || corpsesList.Contains(corps)) continue;
                corpsesList.Add(corps);
                // For example, a corps with 2 own units and 5 division brigades adds 1 + 2 + 5 = 8
                // brigades below.
                divisionsList.AddRange(corps.divisions);
                // The commander's brigade, the corps' own units and the divisions' brigades.
                brigades += 1 + corps.units.Count + corps.TotalBrigadesCount;
                hp += corps.Soldiers + corps.SoldiersArtillery;
                guns += corps.Guns;
            }

            baseInfo.Init(corpsesList.Count, divisionsList.Count, brigades, hp, guns);
        }
    }
}
