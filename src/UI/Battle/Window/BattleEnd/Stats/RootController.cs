/*
 * Sets up the Stats tab from a finished battle's stats. It sends each general to the North or
 * South column, then sizes the generals section from the longer column before showing it. The
 * strength and casualties panels are then filled from the same stats.
 */
using Campaign;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.Window.BattleEnd.Stats {
    public class RootController : MonoBehaviour {
        [SerializeField] private Generals northGenerals;
        [SerializeField] private Generals southGenerals;
        [SerializeField] private Strength strength;
        [SerializeField] private CasualtiesAndLosses casualtiesAndLosses;
        [SerializeField] private LayoutElement generals;

        public void Init(BattleStats stats) {
            
            var northGeneralsCount = 0;
            var southGeneralsCount = 0;
            var count = stats.units.Count;
            for (var i = 0; i < count; i++) {
                // Only general brigades get a row; every other unit is skipped.
                var general = stats.units[i] as GeneralModelInitData;
                if (general == null) {
                    continue;
                }
                // Generals on any side other than North or South are neither shown nor counted.
                switch (general.Side) {
                    case ESide.North:
                        northGenerals.AddElement(general);
                        northGeneralsCount++;
                        break;
                    case ESide.South:
                        southGenerals.AddElement(general);
                        southGeneralsCount++;
                        break;
                }
            }

            if (northGeneralsCount > 0 || southGeneralsCount > 0) {
                // The height is a 55-unit header plus 84 units per row in the longer column. With
                // 3 North and 1 South generals that is 55 + 3 × 84 = 307. When there are no
                // generals the section is neither sized nor activated.
                generals.preferredHeight = 55f + Mathf.Max(southGeneralsCount, northGeneralsCount) * 84;
                generals.gameObject.SetActive(true);
            }
            strength.Init(stats);
            casualtiesAndLosses.Init(stats);
        }
    }
}
