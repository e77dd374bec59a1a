/*
 * Hosts the stats-state panels of the brigade editor and commits the new brigade when create is
 * clicked. OnCreateClick closes the editor and finalizes the brigade's HP, dots, level and skills.
 * It then consumes weapons and the officer and charges the gold and recruits that CreatePanel last
 * computed. Finally it adds the brigade to the player and to the division holding the selected
 * new-brigade slot.
 */
using UnityEngine;
using UnityEngine.UI;
using UI.Camp2D.Army.BrigadeNew;
using UI.Camp2D.Army.CorpsContent;
using UI.Camp2D.Army;

namespace UI.Camp2D.Army.BrigadeNew.StatsState
{
    public class RootController : MonoBehaviour
    {
        public CreatePanel createPanel;
        public SoldiersPanel soldiersPanel;
        public OfficerPanel officerPanel;
        public WeaponPanel weaponPanel;

        /// <summary>
        /// Init must run before the soldiers panel is enabled, since that panel's OnEnable reads
        /// the brigade that Init stores.
        /// </summary>
        public void Init()
        {
            soldiersPanel.Init();
        }

        public void Destroy()
        {
            createPanel.Destroy();
        }
        public void OnCancelClick()
        {
            MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.brigadeNew.State = UI.Camp2D.Army.BrigadeNew.RootController.EState.Kind;
        }

        public void OnCreateClick()
        {
            UI.Camp2D.Army.BrigadeNew.RootController root = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.brigadeNew;

            root.State = UI.Camp2D.Army.BrigadeNew.RootController.EState.None;

            BrigadeModelInitData brigade = root.brigade;

            brigade.maxHP = brigade.hp;
            // The dot count comes from the entity's viewDependency curve at the chosen HP, rounded
            // to the nearest integer.
            brigade.maxDots = brigade.aliveDots = Mathf.RoundToInt(brigade.entity.viewDependency.Evaluate(brigade.hp));
        
            //объявляем, сколько потрачено
            PlayerController.WeaponRec weapon = PlayerController.instance.GetWeapon(brigade.weaponTemplate);
            if (weapon.stockCount != -1)
            {
                int weaponCount = brigade.WeaponCount;
                int bought;
                int usedFromArsenal;
                // Splits the needed count into two deltas for AddWeapon: with stock 30 and 50
                // needed, the call passes -20 and -30 and reports 20 as bought; with stock 60, it
                // passes 0 and -50.
                if (weapon.stockCount >= weaponCount)
                {
                    bought = weaponCount;
                    usedFromArsenal = 0;
                }
                else
                {
                    bought = weapon.stockCount;
                    usedFromArsenal = weaponCount - bought; 
                }
                PlayerController.instance.AddWeapon(brigade.weaponTemplate, -usedFromArsenal, -bought);
                if (usedFromArsenal > 0)
                    GAUtil.SendBuyWeapon(weapon, usedFromArsenal);
            }
            

            if (brigade.officer != null)
            {
                // An officer missing from the reserve is taken from the academy and reported as a
                // purchase.
                if (!PlayerController.instance.RemoveReserveOfficer(brigade.officer.id))
                {
                    PlayerController.instance.RemoveAcademyOfficer(brigade.officer.id);

                    GAUtil.SendBuyOfficer(brigade.officer.Experience);

                }
            }
            
            brigade.currentData = brigade.startData;
            brigade.level = UnitUtil.CalcBrigadeLevel(brigade);
            brigade.UpdateSkills();
            
            //списываем ресурсы
            PlayerController.instance.Recruits -= createPanel.Recruits;
            PlayerController.instance.Gold -= createPanel.Gold;

            //добавляем бригаду
            PlayerController.instance.AddBrigade(brigade);

            //добавляем бригаду в дивизию корпуса
            UI.Camp2D.Army.CorpsContent.RootController corpsContent = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsContent;
            CorpsController corps = corpsContent.Corps;
            // The cast assumes the selected corps element is the new-brigade slot; its enclosing
            // DivisionElement supplies the division.
            UI.Camp2D.Army.CorpsContent.NewBrigade.RootController brigadeController = (UI.Camp2D.Army.CorpsContent.NewBrigade.RootController)corpsContent.SelectedElement;
            DivisionElement parentDivisionElement = brigadeController.GetComponentInParent<DivisionElement>();
            DivisionController division = parentDivisionElement.Division;

            division.units.Add(brigade.ID);
            corpsContent.Corps = corps;

            MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsList.UpdateContent();
            MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsContent.SelectBrigade(brigade.ID);
        }

    }
}
