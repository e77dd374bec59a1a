/*
 * Shows one division entry in the recon panel: its name, plus a row for each brigade added to it.
 * Init must run before the entry is read through Division.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 649
namespace UI.Battle.Deploy.ReconPanel
{
    public class DivisionElement : MonoBehaviour
    {
#region variables and properties
        /// <summary>
        /// Template row: clones are placed under this template's own parent.
        /// </summary>
        [SerializeField] RectTransform brigadeElementPrefab;
        [SerializeField] Text divisionName;
        
        DivisionController division;

        
        public DivisionController Division { get { return division; } }

#endregion

#region methods
        public void Init(DivisionController division, bool originalName = false)
        {
            this.division = division;
            // A null division stands for brigades with no division and shows the shared localized
            // free-division name.
            divisionName.text = division == null ? I2.Loc.StaticKey.Shared.FreeDivisionName : division.DivisionName;
        }

        /// <summary>
        /// create unit element
        /// </summary>
        /// <param name="isHidden">pass no unit data if unit is hidden</param>
        public void AddUnit(UnitModelInitData unit, bool isHidden)
        {
            // The clone is parented with worldPositionStays false so it keeps the template's local
            // layout values. It is activated explicitly because a clone keeps the template's
            // active state.
            RectTransform unitElement =  Instantiate(brigadeElementPrefab);
            unitElement.SetParent(brigadeElementPrefab.parent, false);
            BrigadeElement unitController = unitElement.GetComponent<BrigadeElement>();
            // Hidden units get null instead of their data, so the brigade row shows no details.
            unitController.Init(!isHidden ? unit : null);
            unitElement.gameObject.SetActive(true);
        }
#endregion
    }
}
