/*
 * Confirmation dialog for dismissing the brigade shown on the brigade info page. On enable it
 * lists what dismissal gives back to the player: soldiers, weapons and, if there is one, the
 * officer. Confirming removes the brigade from both the player's controller and the army order
 * controller, then returns its men, weapons and officer to the player's pools.
 */
using UI.Camp2D.Army.CorpsInfo;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.Army.BrigadeInfo
{
    public class DismissConfirmation : MonoBehaviour
    {
#pragma warning disable 649
        [SerializeField] private Text soldiersCount;
        [SerializeField] private Text weaponsCount;
        [SerializeField] private Text weaponName;
        [SerializeField] private Text officerName;
        [SerializeField] private Text officerRank;
        [SerializeField] private GameObject barracksGo;
#pragma warning restore 649

        void OnEnable()
        {
            // Reads the brigade info page's saved copy of the brigade.
            BrigadeModelInitData savedData = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.brigadeInfo.savedBrigade;
            soldiersCount.text = savedData.IntHP.ToString();
            weaponsCount.text = savedData.WeaponCount.ToString();
            weaponName.text = savedData.Weapon.Name;
            var officer = savedData.Officer;
            // Without an officer, the barracks part is hidden.
            if (officer == null)
                barracksGo.SetActive(false);
            else
            {
                StringUtil.FillWithOfficerName(officerName, officer.OfficerName);
                officerRank.text = officer.RankName;
                barracksGo.SetActive(true);
            }
        }

        public void OnOkClick()
        {
            BrigadeModelInitData savedData = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.brigadeInfo.savedBrigade;
            // Clears the corps list selection before the brigade it may point at is removed.
            MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsContent.SelectedElement = null;

            var brigadeId = savedData.ID;
            // The brigade is removed, by the same ID, from both the player's data and the army
            // orders of the player's side.
            PlayerController.instance.RemoveBrigade(brigadeId);
            ArmyOrderController.instance.RemoveBrigade(RuntimeVars.playerSide, brigadeId);

            // Soldiers go back as recruits, counted by IntHP.
            PlayerController.instance.AddRecruits(savedData.CurrentData, savedData.IntHP);
            PlayerController.instance.AddWeapon(savedData.Weapon, 0, savedData.WeaponCount);
            var officer = savedData.Officer;
            if (officer != null)
                PlayerController.instance.AddReserveOfficer(officer);
            // Assigns corpsContent its own current Corps, so the corps view is set again after the
            // removal.
            MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsContent.Corps = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsContent.Corps;
        }

        public void OnCancelClick()
        {
            gameObject.SetActive(false);
        }
    }
}
