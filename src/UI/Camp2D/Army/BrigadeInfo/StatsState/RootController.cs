/*
 * Coordinates the stats page: it holds its panels and the perk window, recomputes the preview on
 * the edited brigade, and either commits or discards the edits. UpdateData rebuilds the clone's
 * base data from the saved brigade, blends in recruit data for rookies, recomputes level and
 * skills, and then refreshes the panels and costs. OnApplyClick copies HP, base data, level and
 * skills into the saved brigade, settles limited weapon stock, charges recruits and gold, and
 * re-initialises the screen. OnCancelClick re-initialises the screen from the unchanged saved
 * brigade.
 */
using UnityEngine;

namespace UI.Camp2D.Army.BrigadeInfo.StatsState {
    public class RootController : MonoBehaviour {
        public PerkPanel perkPanel;
        public SoldiersPanel soldiersPanel;
        public StatsPanel statsPanel;
        public OfficerPanel officerPanel;
        public WeaponPanel weaponPanel;
        public UpgradePanel upgradePanel;
        public SelectPerkWnd selectPerkWnd;

        public void Init() {
            soldiersPanel.Init();
        }

        public void Destroy() {
            upgradePanel.Destroy();
        }

        public void OnCancelClick() {
            UI.Camp2D.Army.BrigadeInfo.RootController mainController = Camp2DUIController.instance.pages.army.brigadeInfo;
            // Init re-clones from savedBrigade, which drops every edit made to the working copy.
            mainController.Init(mainController.savedBrigade);
            // Setting None before Stats turns the stats object off and on, so its panels' OnEnable
            // handlers run again with the fresh clone.
            mainController.State = UI.Camp2D.Army.BrigadeInfo.RootController.EState.None;
            mainController.State = UI.Camp2D.Army.BrigadeInfo.RootController.EState.Stats;
        }

        public void OnApplyClick() {
            UI.Camp2D.Army.BrigadeInfo.RootController mainController = GetComponentInParent<UI.Camp2D.Army.BrigadeInfo.RootController>();
            // Hides every sub-state while applying; Stats is set again at the end so the panels
            // re-enable with the committed data.
            mainController.State = UI.Camp2D.Army.BrigadeInfo.RootController.EState.None;

            // send analytics
            if (soldiersPanel.State == SoldiersPanel.LevelState.Veteran) {
                GAUtil.SendBuyVeterans(upgradePanel.VeteranCost);
            }

            // apply changes
            BrigadeModelInitData brigade = Camp2DUIController.instance.pages.army.brigadeInfo.brigade;
            BrigadeModelInitData savedBrigade = Camp2DUIController.instance.pages.army.brigadeInfo.savedBrigade;

            // weapon
            PlayerController.WeaponRec weaponRec = PlayerController.instance.GetWeapon(savedBrigade.weaponTemplate);
            // A stockCount of -1 skips stock settlement.
            if (weaponRec.stockCount != -1) {
                // only for limited weapons
                int addFromStock, addUnlimited;
                // The extra weapons are taken from stock first. For example, with delta 5 and
                // stock 3, 3 come from stock and 2 are unlimited, and analytics reports 2 bought.
                // With stock 7, all 5 come from stock.
                int delta = brigade.WeaponCount - savedBrigade.WeaponCount;
                // take all from stock
                if (weaponRec.stockCount >= delta) {
                    addFromStock = delta;
                    addUnlimited = 0;
                } else {
                    // not enough in stock, add the rest as unlimited
                    addFromStock = weaponRec.stockCount;
                    addUnlimited = delta - addFromStock;
                }
                PlayerController.instance.AddWeapon(savedBrigade.weaponTemplate, -addUnlimited, -addFromStock);
                if (addUnlimited > 0) {
                    GAUtil.SendBuyWeapon(weaponRec, addUnlimited);
                }
            }

            // Both hp and maxHP take the new HP. The dot count is the entity's viewDependency
            // curve evaluated at that HP, then rounded.
            savedBrigade.maxHP = savedBrigade.hp = brigade.hp;
            savedBrigade.maxDots = savedBrigade.aliveDots = Mathf.RoundToInt(savedBrigade.entity.viewDependency.Evaluate(savedBrigade.hp));
            // base data
            savedBrigade.startData = savedBrigade.currentData =  brigade.startData = brigade.currentData;
            // calc new level
            savedBrigade.level = UnitUtil.CalcBrigadeLevel(savedBrigade);
            // update skills
            savedBrigade.UpdateSkills(null);

            // Recruit and gold costs come from the upgrade panel, whose cost is refreshed by
            // UpdateData.
            PlayerController.instance.Recruits -= upgradePanel.Recruits;
            PlayerController.instance.Gold -= upgradePanel.Gold;

            Camp2DUIController.instance.pages.army.corpsContent.UpdateSelectedElement();

            // Re-initialising clones the updated saved brigade, so the working copy starts again
            // from the committed state.
            mainController.Init(savedBrigade);
            mainController.State = UI.Camp2D.Army.BrigadeInfo.RootController.EState.Stats;
        }

        public void UpdateData() {
            BrigadeModelInitData brigade = Camp2DUIController.instance.pages.army.brigadeInfo.brigade;
            BrigadeModelInitData savedBrigade = Camp2DUIController.instance.pages.army.brigadeInfo.savedBrigade;
            // update base data
            brigade.startData = savedBrigade.startData;
            brigade.currentData = savedBrigade.currentData;

            // In Veteran or None mode, the clone keeps the saved base data unchanged.
            if (soldiersPanel.State == SoldiersPanel.LevelState.Rookie) {
                // 1. keep old soldiers
                // 2. for new add weak
                brigade.currentData.Sum(savedBrigade.hp, PlayerController.instance.RecruitsData, brigade.hp - savedBrigade.hp);
            }

            // calc new level
            brigade.level = UnitUtil.CalcBrigadeLevel(brigade);

            // update skills
            brigade.UpdateSkills(null);

            // update content
            soldiersPanel.UpdateData();
            // Runs after the level and skills are recomputed, so every panel sees the new values.
            statsPanel.UpdateData();
            perkPanel.UpdateData();
            upgradePanel.UpdateCost();
        }
    }
}
