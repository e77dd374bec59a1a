/*
 * Rebuilds the enemy list on each Init. It destroys the old division elements, then files every
 * unit not on the player's side under the DivisionElement of its division, creating that element
 * on first use. The division is looked up through ArmyOrderController by the unit's side and ID,
 * and isHidden is decided once per call and passed to every unit.
 */
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 649

namespace UI.Battle.Deploy.ReconPanel
{
    /// <summary>
    /// The enemy units listed by division. Below the standard reconnaissance level, outside
    /// historical battles, the units are listed without their data.
    /// </summary>
    public class DetailsInfo : MonoBehaviour
    {
        [SerializeField] RectTransform divisionElementPrefab;

        List<DivisionElement> elements = new List<DivisionElement>();

        public void Init(List<BattleUnit> units)
        {
            // Destroy takes effect only at the end of the frame, so clearing the list at once
            // keeps GetElement from handing back an element that is about to vanish.
            for (int i = elements.Count - 1; i >= 0; i--)
                Destroy(elements[i].gameObject);
            elements.Clear();

            bool isHidden = RuntimeVars.startMode != EStartMode.HistoricalBattle && PlayerController.instance.Commander.ReconnaissanceBonus < 3;
            for (int i = 0; i < units.Count; i++)
            {
                UnitModelInitData unit = units[i].initData;
                if (unit.side == RuntimeVars.playerSide) continue;
                DivisionController division = ArmyOrderController.instance.GetUnitCorps(unit.Side, unit.ID).GetUnitDivision(unit.ID);
                GetElement(division).AddUnit(unit, isHidden);
            }
        }

        DivisionElement GetElement(DivisionController division)
        {
            // Matches by division reference, so each division gets exactly one element per Init.
            for (int i = elements.Count - 1; i >= 0; i--)
                if (elements[i].Division == division)
                    return elements[i];

            DivisionElement element = UIUtil.AddElement(elements, divisionElementPrefab);
            element.Init(division);
            element.gameObject.SetActive(true);
            return element;
        }
    }
}
