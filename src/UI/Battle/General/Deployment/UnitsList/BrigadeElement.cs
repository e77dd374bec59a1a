/*
 * Shows one brigade in the deployment units list with its kind icon, star rank, HP bar and a
 * second bar driven by ammunition cost. A left click makes it the units list's selected entry,
 * which triggers an update of the general page's content.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UI.Battle.General.Deployment.UnitsList
{
    public class BrigadeElement : MonoBehaviour, IPointerClickHandler, iSelectable, ISelectableElement
    {
        public Image kindImage;
        public Image hpProgress;
        public GameObject[] stars;
        public GameObject selectGO;
        public Image moraleProgress;

        private BrigadeModelInitData brigade;

        public void Init(BrigadeModelInitData brigade)
        {
            this.brigade = brigade;

            // Non-cavalry units, and cavalry whose melee damage reaches the shock-cavalry
            // threshold, get the normal sprite; cavalry below the threshold gets the carbine
            // sprite.
            kindImage.sprite = brigade.kind != EUnitKind.Cavalry || brigade.Weapon.meleeDamage >= Config.gameSettings.unitSettings.cavalry.shockCavalryThreshold ? brigade.Sprites.normalContrl : brigade.Sprites.carbineCavalry;

            var count = brigade.Stars;
            // Star i is shown when the count is greater than i; with Stars = 2 and five star
            // objects, only the first two are active.
            for (int i = stars.Length - 1; i >= 0; i--)
            {
                stars[i].gameObject.SetActive(count > i);
            }
            selectGO.SetActive(false);
            // The float cast keeps the ratio from being truncated if both values are integers; hp
            // 300 of maxHP 400 fills 0.75.
            hpProgress.fillAmount = brigade.hp / (float)brigade.maxHP;
            // The bar named for morale is filled from the ratio of current to total ammunition
            // cost.
            moraleProgress.fillAmount = brigade.ammunitionCurrentCost / brigade.ammunitionTotalCost;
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
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                BattleUIController.instance.pages.general.deployment.unitsList.SelectedElement = this;
        }

        /// <summary>
        /// Exposes the brigade as base init data for code that handles any kind of entry.
        /// </summary>
        public UnitModelInitData Unit { get { return brigade; } }
    }
}
