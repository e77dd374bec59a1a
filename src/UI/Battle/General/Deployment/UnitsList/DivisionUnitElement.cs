/*
 * Selectable units-list entry used both as a division group's header and for each brigade inside a
 * group. Init shows the kind icon, stars, HP bar and ammunition bar. Selecting the entry expands
 * its rootDivision, and deselecting it collapses that group.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UI.Battle.General.Deployment.UnitsList
{
    public class DivisionUnitElement : MonoBehaviour, IPointerClickHandler, iSelectable, ISelectableElement
    {
        public Image kindImage;
        public Image hpProgress;
        public GameObject[] stars;
        public GameObject selectGO;
        public Image moraleProgress;
        public DivisionElement rootDivision;

        private UnitModelInitData unit;

        public void Init(UnitModelInitData unit)
        {
            this.unit = unit;

            // Always uses the normal sprite; unlike BrigadeElement, it makes no carbine cavalry
            // distinction.
            kindImage.sprite = unit.Sprites.normalContrl;

            var count = unit.Stars;
            for (int i = stars.Length - 1; i >= 0; i--)
            {
                stars[i].gameObject.SetActive(count > i);
            }
            selectGO.SetActive(false);
            hpProgress.fillAmount = unit.hp / (float)unit.maxHP;
            moraleProgress.fillAmount = unit.ammunitionCurrentCost / unit.ammunitionTotalCost;
        }

        public bool Selected
        {
            get
            {
                return selectGO.activeSelf;
            }
            set
            {
                if (selectGO.activeSelf == value)
                    return;

                selectGO.SetActive(value);
                // The units list deselects the old entry before selecting the new one. So moving
                // from a header to a brigade with the same rootDivision collapses the group and
                // then expands it again, leaving it open.
                rootDivision.Expanded = value;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                BattleUIController.instance.pages.general.deployment.unitsList.SelectedElement = this;
        }

        /// <summary>
        /// Lets the units list read back the bound init data.
        /// </summary>
        public UnitModelInitData Unit { get { return unit; } }
    }
}
