/*
 * Adds one portrait-and-name row per general to a stats column by cloning a template row beside
 * it. Each clone gets the general's officer portrait and side, its name text is filled from the
 * officer's name, and the row is then activated.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.Window.BattleEnd.Stats {
    public class Generals : MonoBehaviour {
        [SerializeField] private RectTransform elementPrefab;

        public void AddElement(IGeneralDataProvider general) {
            var go = Instantiate(elementPrefab);
            go.SetParent(elementPrefab.parent, false);
            // Inactive children are included because the clone is switched on only at the end of
            // this method.
            var portret = go.GetComponentInChildren<OfficerPortret>(true);
            portret.Init(general.Officer, general.Side);
            var nameText = go.GetComponentInChildren<Text>(true);
            StringUtil.FillWithOfficerName(nameText, general.Officer.OfficerName);
            go.gameObject.SetActive(true);
        }
    }
}
