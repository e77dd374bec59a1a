/*
 * Shows the officers whose rank, wound or death status changed in a battle. AddElement clones a
 * template row beside the template, fills it with the officer and the rank held before the battle,
 * and keeps it in a list. UpdateList then scrolls to the top and shows each row only when one of
 * the three toggles matches that officer's current state.
 */
using System.Collections.Generic;
using UnityEngine;
using GOAP;
using UnityEngine.UI;

namespace UI.Battle.Window.BattleEnd.Officers {
    public class RootController : MonoBehaviour {
		[SerializeField] private ScrollRect scroll;
        [SerializeField] private RectTransform elementPrefab;
        [SerializeField] private Toggle woundedToggle;
        [SerializeField] private Toggle deadToggle;
        [SerializeField] private Toggle promoutedToggle;

        private List<OfficerElement> elements = new List<OfficerElement>();

        public OfficerElement AddElement(UnitOfficer officer, EOfficerRank oldRank) {
            // The clone is parented under the template's own parent with worldPositionStays false,
            // so it takes the layout's local placement. It is switched on at once, so it stays
            // visible until UpdateList filters it.
            var go = Instantiate(elementPrefab);
            go.SetParent(elementPrefab.parent, false);
            var element = go.GetComponent<OfficerElement>();
            element.Init(officer, oldRank);
            elements.Add(element);
            go.gameObject.SetActive(true);
            return element;
        }

        public void UpdateList() {
			scroll.verticalNormalizedPosition = 1;
			// A row stays visible if any switched-on toggle matches its officer. An unwounded,
			// living officer whose Rank still equals the stored oldRank is hidden whatever the
			// toggles say. A promotion is found only by comparing the current Rank with oldRank.
			for (var i = elements.Count - 1; i >= 0; i--) {
                var element = elements[i];
                var officer = element.officer;
                element.gameObject.SetActive(
                    (officer.wounded && woundedToggle.isOn)
                    || (officer.dead && deadToggle.isOn)
                    || (officer.Rank != element.oldRank && promoutedToggle.isOn)
                );
            }
        }
    }
}
