/*
 * Builds the end-of-battle window and applies the battle's results to the player's data in a
 * single pass inside Open. Open sets the header and reward settings first, because the per-brigade
 * handlers read rewardSettings and uploadUnits. It then walks every gathered brigade and passes it
 * to ProcessAliveBrigade or ProcessDeadBrigade, which fill the units, officers and goods tabs,
 * grant weapons and gold, and shrink the enemy army size. Next it grants experience to generals
 * and division officers and rewards captured supply points. Only after all rows exist does it
 * refresh the tab lists and open the window. OnCloseClick closes the window and routes back by
 * start mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Campaign;
using UI.Battle.Window.BattleEnd.Goods;
using UI.Battle.Window.BattleEnd.Officers;
using UI.Battle.Window.BattleEnd.Stats;
using UI.Battle.Window.BattleEnd.Units;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Battle.Window.BattleEnd {
    public sealed class RootController : UI.Window {
        [SerializeField] private Text sceneNameText;
        [SerializeField] private Text dateText;
        [SerializeField] private GameObject winGO;
        [SerializeField] private GameObject defeatGO;
        [SerializeField] private GameObject drawGO;
        [SerializeField] private Units.RootController unitsTab;
        [SerializeField] private Officers.RootController officersTab;
        [SerializeField] private Goods.RootController goodsTab;
        [SerializeField] private Stats.RootController statsTab;
        [SerializeField] private Image flag;
        [SerializeField] private Sprite[] flags;

        /// <summary>
        /// Set in Open when the battle belongs to a campaign. While it is true, surviving brigades
        /// and generals are written back to the player's army and dead brigades are removed from
        /// it.
        /// </summary>
        private bool uploadUnits;
        /// <summary>
        /// Row of the difficulty's reward table picked by the battle result. It holds the
        /// percentages used to scale captured and saved weapons and supplies.
        /// </summary>
        private GameSettings.BattleRewardSettings rewardSettings;

        /// <summary>
        /// Running total of price times count for every weapon taken from enemy brigades. Both
        /// brigade handlers add to it, and Open logs it once they have all run.
        /// </summary>
        private int capturedByPlayerWeaponCost = 0;

        public override void Open(WindowsController windowsController) {
            var battle = CampaignController.instance.CurrentBattle;
            sceneNameText.text = battle.battleSettings.BattleName;
            dateText.text = BattleLogic.instance.startTime.GetDateTime.ToString("dd MMMM yyyy").ToUpper();

            var battleResult = BattleLogic.instance.BattleResult;
            // The battle result enum is used directly as the index into battleRewardSettings, so
            // that array has to follow the enum's order.
            rewardSettings = Config.gameSettings.GetDifficultySettings().battleRewardSettings[(int)battleResult];
            winGO.SetActive(battleResult == EBattleResult.Victory);
            defeatGO.SetActive(battleResult == EBattleResult.Defeat);
            drawGO.SetActive(battleResult == EBattleResult.Draw);
            // flags[0] is the North flag; any other player side gets flags[1].
            flag.sprite = RuntimeVars.playerSide == ESide.North ? flags[0] : flags[1];

            if (battleResult == EBattleResult.Victory) {
                GlobalSoundManager.instance.PlayVictoryBattle();
            } else {
                GlobalSoundManager.instance.PlayDefeatBattle();
            }

            var units = BattleController.instance.GetGatherBrigades();
            // Stats are built from the full brigade list before any of it is changed below, and
            // the Stats tab reads them at the end.
            battle.stats = new BattleStats(units);
            battle.stats.SendGAEvents();

            uploadUnits = RuntimeVars.startMode == EStartMode.CampaignBattle;

            var generals = new List<GeneralModelInitData>(6);
            var divisions = new List<DivisionController>(20);
            // This single loop collects the player's generals and their divisions, and also hands
            // every brigade, of either side, to the alive or dead handler.
            for (var i = units.Count - 1; i >= 0; i--) {
                var unit = units[i];
                var data = (BrigadeModelInitData)unit.initData;

                if (data.entity.properties.side == RuntimeVars.playerSide) {
                    var generalData = data as GeneralModelInitData;
                    if (generalData != null) {
                        generals.Add(generalData);
                    }

                    var division = ArmyOrderController.instance.GetUnitDivision(data.entity.properties.side, data.id);
                    // Several brigades can share a division, so the Contains check lets each
                    // division gain experience only once.
                    if (division != null && !divisions.Contains(division)) {
                        divisions.Add(division);
                    }
                }
                
                // A retreating brigade counts as surviving here, so it keeps its weapons and is
                // uploaded like a living one.
                if (unit.isAlive || unit.isRetreat) {
                    ProcessAliveBrigade(data);
                } else {
                    ProcessDeadBrigade(data);
                }
            }

            var battleType = (int)CampaignController.instance.CurrentBattleType;
            var officerSettings = Config.gameSettings.officer;
            // Each general gains corpsExperience for this battle type, scaled by the progression
            // curve at his current experience. For example, 100 base times a curve value of 0.5
            // adds 50. A general is listed only if the gain changes his Rank.
            for (var i = generals.Count - 1; i >= 0; i--) {
                var general = generals[i];
                var officer = general.officer;
                if (officer == null) {
                    continue;
                }

                var oldRank = officer.Rank;

                var experience = officerSettings.corpsExperience[battleType];
                var multiplier = officerSettings.progressionCurve.Evaluate(officer.Experience);
                officer.Experience += experience * multiplier;

                if (oldRank != officer.Rank) {
                    officersTab.AddElement(officer, oldRank);
                }

                // In a campaign the matching player brigade gets the officer back with wounded and
                // dead cleared, and takes the general's current battle data.
                if (uploadUnits) {
                    var brigade = PlayerController.instance.GetBrigade(general.id);
                    if (brigade != null) {
                        officer.wounded = false;
                        officer.dead = false;
                        brigade.officer = officer;
                        brigade.currentData = general.CurrentData;
                    }
                }
            }

            for (var i = divisions.Count - 1; i >= 0; i--) {
                var division = divisions[i];
                var officer = division.officer;
                if (officer == null) {
                    continue;
                }

                var oldRank = officer.Rank;

                // A division officer who is dead or wounded gains no experience but is listed. He
                // is removed from the division, and a wounded one is also added to the player's
                // reserve officers.
                if(officer.dead || officer.wounded) {
                    officersTab.AddElement(officer, oldRank);
                    if (officer.wounded) {
                        PlayerController.instance.AddReserveOfficer(officer);
                    }
                    division.officer = null;
                } else {
                    var experience = officerSettings.divisionExperience[battleType];
                    var multiplier = officerSettings.progressionCurve.Evaluate(officer.Experience);
                    officer.Experience += experience * multiplier;

                    if(oldRank != officer.Rank) {
                        officersTab.AddElement(officer, oldRank);
                    }
                }
            }
            
            var eventCategory = RuntimeVars.startMode.ToString() + "_" + battle.battleSettings.levelDataName + "_" + RuntimeVars.difficultyLevel;
            GAUtil.LogEvent(eventCategory, "Finish", "CapturedWeaponCost", capturedByPlayerWeaponCost);

            var supplies = MapPoint.SupplyManager.instance.scenePoints;
            for (var i = supplies.Length - 1; i >= 0; i--) {
                var point = supplies[i];
                // Only supply points that end on the player's side but started on another side pay
                // out. The pay is the floor of the point's current cost times
                // supplyCapturePercent, so 0.3 of 250 gives 75 gold.
                if(point.Side == RuntimeVars.playerSide && point.StartSide != RuntimeVars.playerSide) {
                    var length = Mathf.FloorToInt(point.CurrentSupplyCost * rewardSettings.supplyCapturePercent);
                    if (length > 0) {
                        PlayerController.instance.Gold += length;
                        goodsTab.AddSupply("Supply", 0, length);
                    }
                }
            }

            if (RuntimeVars.startMode == EStartMode.CampaignBattle) {
                EnemyArmyController.instance.Transfer();
            }

            // The lists are refreshed only here, after every element has been added, so the
            // toggles and sorting apply to the complete set.
            unitsTab.UpdateList();
            officersTab.UpdateList();
            statsTab.Init(battle.stats);
            base.Open(windowsController);
        }

        /// <summary>
        /// Shows a surviving or retreating brigade and settles its rewards, in this order: healing,
        /// officer experience, weapons, camp upload, supplies, captured soldiers and enemy army
        /// size.
        /// </summary>
        private void ProcessAliveBrigade(BrigadeModelInitData brigade) {
            unitsTab.AddElement(brigade);

            var brigadeSide = brigade.Side;
            if (brigadeSide == RuntimeVars.playerSide && !brigade.IsCaptured) {
                // Healing restores MedicineBonus percent of the missing HP, clamped to MaxHP. For
                // example, 600 of 1000 HP with a bonus of 25 gives 600 + 400 × 0.25 = 700.
                brigade.hp = Mathf.Clamp(brigade.HP + (brigade.MaxHP - brigade.HP) * PlayerController.instance.Commander.MedicineBonus / 100f, 0f, brigade.MaxHP);
            }

            var isGeneral = brigade is GeneralModelInitData;
            if (!isGeneral) {
                var officer = brigade.Officer;
                if (brigadeSide == RuntimeVars.playerSide && officer != null && !brigade.IsCaptured) {
                    var oldRank = officer.Rank;
                    if (officer.dead || officer.wounded) {
                        officersTab.AddElement(officer, oldRank);
                    } else {
                        // Brigade officers gain experience from the change between the brigade's
                        // start and current data, scaled by the same progression curve used for
                        // generals.
                        var experience = OfficerTemplate.CalcOfficerExperienceDelta(brigade.StartData, brigade.CurrentData);
                        var multiplier = Config.gameSettings.officer.progressionCurve.Evaluate(officer.Experience);
                        officer.Experience += experience * multiplier;

                        if(oldRank != officer.Rank) {
                            officersTab.AddElement(officer, oldRank);
                        }
                    }
                }
                
                // This is the number of weapons lost, meaning the weapons a full-strength brigade
                // would carry minus those it still has. For artillery, floor(heavyDamage /
                // cannonRequiredStaff) is subtracted and the result is clamped at zero.
                var weaponCount = brigade.Weapon.CountForHP(brigade.maxHP) - brigade.WeaponCount;
                if (brigade.kind == EUnitKind.Artillery) {
                    weaponCount -= Mathf.FloorToInt(brigade.heavyDamage / brigade.Weapon.cannonRequiredStaff);
                    if (weaponCount <= 0) {
                        weaponCount = 0;
                    }
                }

                // Enemy weapons are scaled by weaponCapturePercent and the player's own by
                // weaponSavePercent. A captured non-artillery brigade on the player's side instead
                // yields its current WeaponCount times weaponCaptureUnitPercent.
                var percent = brigade.entity.properties.side != RuntimeVars.playerSide ? rewardSettings.weaponCapturePercent : rewardSettings.weaponSavePercent;
                weaponCount = Mathf.RoundToInt(weaponCount * percent);
                if (brigade.entity.properties.side == RuntimeVars.playerSide && brigade.IsCaptured && brigade.kind != EUnitKind.Artillery) {
                    weaponCount = Mathf.RoundToInt(brigade.WeaponCount * rewardSettings.weaponCaptureUnitPercent);
                }

                if (weaponCount > 0) {
                    // Every positive count goes to the player's stock. The goods tab lists weapons
                    // on the player's side in the first column and enemy weapons in the second,
                    // and only enemy weapons add to the captured cost.
                    PlayerController.instance.AddWeapon(brigade.Weapon, 0, weaponCount);
                    if (brigade.entity.properties.side == RuntimeVars.playerSide) {
                        goodsTab.AddWeapon(brigade.Weapon, weaponCount, 0);
                    } else {
                        goodsTab.AddWeapon(brigade.Weapon, 0, weaponCount);
                        capturedByPlayerWeaponCost += brigade.Weapon.price * weaponCount;
                    }
                }
            }

            if (uploadUnits) {
                brigade.UploadToCamp();
            }

            if (brigade.IsCaptured && brigade is SupplyModelInitData) {
                var s = (SupplyModelInitData) brigade;
                // Captured supply wagons pay gold scaled by supplySavePercent when not on the
                // player's side, and by supplyCapturePercent otherwise. The goods tab column also
                // depends on the side.
                var percent = s.Side != RuntimeVars.playerSide ? rewardSettings.supplySavePercent : rewardSettings.supplyCapturePercent;
                var length = Mathf.FloorToInt(s.currentSupplyCost * percent);
                if (length > 0) {
                    PlayerController.instance.Gold += length;
                    if (s.Side == RuntimeVars.playerSide) {
                        goodsTab.AddSupply(s.Name, 0, length);
                    } else {
                        goodsTab.AddSupply(s.Name, length, 0);
                    }
                }
            }

            if (brigade.IsCaptured && brigade.Side == RuntimeVars.playerSide) {
                CampaignController.instance.delayedReward.capturedSoldiers += brigade.IntHP;
            }

            // The enemy army shrinks by the whole rounded-up MaxHP when the brigade is captured,
            // and otherwise by the HP it lost. For example, a MaxHP of 500.4 with IntHP 300
            // removes 501 − 300 = 201.
            if (brigade.Entity.properties.side != RuntimeVars.playerSide) {
                if (brigade.IsCaptured) {
                    EnemyArmyController.instance.AiSize -= Mathf.CeilToInt(brigade.MaxHP);
                } else {
                    EnemyArmyController.instance.AiSize -= Mathf.CeilToInt(brigade.MaxHP) - brigade.IntHP;
                }
            }
        }

        /// <summary>
        /// Same rewards as for a surviving brigade, except that it gets no healing, experience or
        /// upload. All of its full-strength weapons count as lost before the percentage is applied.
        /// </summary>
        private void ProcessDeadBrigade(BrigadeModelInitData brigade) {
            unitsTab.AddElement(brigade);

            var isGeneral = brigade is GeneralModelInitData;
            if (!isGeneral) {
                if (uploadUnits) {
                    PlayerController.instance.RemoveBrigade(brigade.id);
                }
            
                var weaponCount = brigade.Weapon.CountForHP(brigade.maxHP);
                if (brigade.kind == EUnitKind.Artillery) {
                    weaponCount -= Mathf.FloorToInt(brigade.heavyDamage / brigade.Weapon.cannonRequiredStaff);
                    if (weaponCount <= 0) {
                        weaponCount = 0;
                    }
                }
                
                var percent = brigade.entity.properties.side != RuntimeVars.playerSide ? rewardSettings.weaponCapturePercent : rewardSettings.weaponSavePercent;
                weaponCount = Mathf.RoundToInt(weaponCount * percent);
                if (weaponCount > 0) {
                    PlayerController.instance.AddWeapon(brigade.Weapon, 0, weaponCount);
                    if (brigade.entity.properties.side == RuntimeVars.playerSide) {
                        goodsTab.AddWeapon(brigade.Weapon, weaponCount, 0);
                    } else {
                        goodsTab.AddWeapon(brigade.Weapon, 0, weaponCount);
                        capturedByPlayerWeaponCost += brigade.Weapon.price * weaponCount;
                    }
                }
            }

            if (brigade.IsCaptured && brigade is SupplyModelInitData) {
                var s = (SupplyModelInitData) brigade;
                var percent = s.Side != RuntimeVars.playerSide ? rewardSettings.supplySavePercent : rewardSettings.supplyCapturePercent;
                var length = Mathf.FloorToInt(s.currentSupplyCost * percent);
                if (length > 0) {
                    PlayerController.instance.Gold += length;
                    if (s.Side == RuntimeVars.playerSide) {
                        goodsTab.AddSupply(s.Name, 0, length);
                    } else {
                        goodsTab.AddSupply(s.Name, length, 0);
                    }
                }
            }

            if (brigade.Entity.properties.side != RuntimeVars.playerSide) {
                // Uses the same HP-lost formula as an uncaptured surviving enemy brigade.
                EnemyArmyController.instance.AiSize -= Mathf.CeilToInt(brigade.MaxHP) - brigade.IntHP;
            }
        }

        /// <summary>
        /// Closes the window first, then returns to the main menu for standalone battles or lets
        /// the campaign finish the battle. Any other start mode throws.
        /// </summary>
        public void OnCloseClick() {
            Close();

            switch (RuntimeVars.startMode) {
                case EStartMode.HistoricalBattle:
                case EStartMode.OwnBattle:
                    LevelManager.LoadMainMenu();
                    break;
                case EStartMode.CampaignBattle:
                    CampaignController.instance.FinishBattleAction();
                    break;
                default:
                    throw new Exception("Unknown start mode " + RuntimeVars.startMode);
            }
        }
    }
}
