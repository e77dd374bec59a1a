/*
 * Runs the pre-battle deploy page. Show gathers the battle units that will appear, starting at the
 * current mission and running through the first mission marked finishDay. It then creates
 * commanders and hands the units to the recon and army panels. Start sets the camp button from the
 * start mode. The start button is enabled only when the map panel reports the required corps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 649

namespace UI.Battle.Deploy
{
    public class RootController : UIPage_Base
    {
        public DescriptionPanel descriptionPanel;
        public MapPanel.RootController mapPanel;
        public CorpsPanel.RootController corpsPanel;
        public TutorialPanel tutorialPanel;

        [SerializeField] ReconPanel.RootController reconPanel;
        [SerializeField] ArmyPanel.RootController armyPanel;

        [SerializeField] Button startButton;
        [SerializeField] Button campButton;

        /// <summary>
        /// Reused between Show calls; cleared at the start of each call and filled without
        /// duplicates.
        /// </summary>
        List<BattleUnit> units = new List<BattleUnit>(200);

#region methods
        void Awake()
        {
            reconPanel.gameObject.SetActive(true);
        }
        public override void Show()
        {
            MissionManager mMan = BattleLogic.instance.missionManager;
            MissionDefinition[] missions = mMan.missions;
            int startMission = mMan.CurrentMissionIndex;

            // The two component lists are reused for every mission to gather spawn points and
            // reinforcement moves.
            List<UnitSpawnPoint> sps = new List<UnitSpawnPoint>(100);
            List<UnitActionMove> reinfs = new List<UnitActionMove>(100);
            units.Clear();
            
            // collect all units
            for (int i = startMission; i < missions.Length; i++)
            {
                MissionDefinition md = missions[i];
                md.GetComponentsInChildren(sps);
                md.GetComponentsInChildren(reinfs);

                for (int j = sps.Count - 1; j >= 0; j--)
                    HandleSpawnPoint(sps[j]);

                for (int j = reinfs.Count - 1; j >= 0; j--)
                {
                    ReinforcementSpawnPoint[] rsps = reinfs[j].spawnPoints;
                    for (int k = rsps.Length - 1; k >= 0; k--)
                        HandleSpawnPoint(rsps[k]);
                }

                // The mission marked finishDay is still collected; only the missions after it are
                // skipped.
                if (md.finishDay) break;
            }

            // Commanders are created after all units are collected and before the panels are
            // initialized with them.
            ArmyOrderController.instance.CreateCommanders();
            reconPanel.Init(units);
            armyPanel.Init(units);
            base.Show();
        }

        /// <summary>
        /// Unavailable spawn points are skipped. A brigade template adds one battle unit, and a
        /// division template adds one battle unit per brigade. Any other template type throws.
        /// </summary>
        void HandleSpawnPoint(SpawnPoint sp)
        {
            if (!sp.Available) return;
            UnitTemplate ut = sp.unit;

            BrigadeTemplate bt = ut as BrigadeTemplate;
            if(bt != null)
            {
                HandleCampaignUnit(bt.InitBattleController());
                return;
            }

            DivisionTemplate dt = ut as DivisionTemplate;
            if (dt != null)
            {
                for (int i = dt.brigades.Length - 1; i >= 0; i--)
                    HandleCampaignUnit(dt.brigades[i].InitBattleController());
                return;
            }
            throw new Exception("Unknown unit type " + ut.GetType());
        }

        /// <summary>
        /// Dead or captured units are left out. A unit reached through more than one spawn point or
        /// mission is added once.
        /// </summary>
        void HandleCampaignUnit(BattleUnit campaignUnit)
        {
            if (!campaignUnit.isAlive || campaignUnit.initData.IsCaptured)
                return;
            if (!units.Contains(campaignUnit))
                units.Add(campaignUnit);
        }

        // Use this for initialization
        void Start()
        {
            // Historical battles never show the camp button; campaign battles show it unless the
            // current stage skips the camp; custom battles always show it. Any other mode throws.
            switch (RuntimeVars.startMode)
            {
                case EStartMode.HistoricalBattle:
                    campButton.gameObject.SetActive(false);
                    break;
                case EStartMode.CampaignBattle:
                    campButton.gameObject.SetActive(!CampaignController.instance.CurrentStage.skipCamp);
                    break;
                case EStartMode.OwnBattle:
                    campButton.gameObject.SetActive(true);
                    break;
                default:
                    throw new Exception("Unknown start mode: " + RuntimeVars.startMode.ToString());
            }

            UpdateStartButtonState();
        }

        public void Destroy() 
        {
            
        }

        /// <summary>
        /// Loads the 2D army camp, then either cancels the campaign battle, when no multi-day
        /// controller exists, or clears the campaign orders.
        /// </summary>
        public void OnCampClick()
        {
            LevelManager.LoadArmyCamp2D();
            if (MultiDayController.instance == null)
            {
                CampaignController.instance.CancelBattle();
            }
            else
            {
                ArmyOrderController.instance.ClearCampaign();
            }
        }

        public void OnStartClick()
        {
            BattleLogic.instance.missionManager.InitCurrentMission();
        }

        /// <summary>
        /// Call this after deployment changes so the start button, map and army panels show the new
        /// state.
        /// </summary>
        public void UpdateContent()
        {
            UpdateStartButtonState();
            mapPanel.UpdateContent();
            armyPanel.UpdateContent();
        }

        void UpdateStartButtonState()
        {
            startButton.interactable = mapPanel.HasRequiredCorps;
        }
#endregion
    }
}
