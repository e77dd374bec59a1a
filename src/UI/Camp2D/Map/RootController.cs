/*
 * Map page that turns the current stage's unplayed battles into selectable scene markers and
 * tracks which one is selected. Awake registers markers for unplayed secondary battles and for the
 * main battle, logging errors for missing marker names. CurrentMarker's setter keeps marker states
 * and the battle info panel in step with the selection. Show restores marker states when the page
 * returns, and Hide also hides the scene markers.
 */
using System.Collections.Generic;
using UnityEngine;
namespace UI.Camp2D.Map
{
    public class RootController : UIPage_Base
    {
        [SerializeField]
        private UI.Camp2D.Map.CurrentBattleInfo.RootController currentBattleInfo;
        private GlobalMap.BattleMarker currentMarker;
        /// <summary>
        /// Every marker registered in Awake, used by Show to reset their states.
        /// </summary>
        private List<GlobalMap.BattleMarker> markers = new List<GlobalMap.BattleMarker>();
        public GlobalMap.BattleMarker CurrentMarker
        {
            get
            {
                return this.currentMarker;
            }
            // Setting the same marker again does nothing. The old marker goes back to Available
            // and the new one becomes Selected, and the info panel is refreshed before it is
            // shown. Setting null just hides the panel.
            set
            {
                if (this.currentMarker == value)
                {
                    return;
                }
                if (this.currentMarker != null)
                {
                    this.currentMarker.State = GlobalMap.BattleMarker.EState.Available;
                }
                this.currentMarker = value;
                if (this.currentMarker != null)
                {
                    this.currentMarker.State = GlobalMap.BattleMarker.EState.Selected;
                    this.currentBattleInfo.UpdateContent();
                    this.currentBattleInfo.gameObject.SetActive(true);
                    return;
                }
                this.currentBattleInfo.gameObject.SetActive(false);
            }
        }
        private void Awake()
        {
            Campaign.Stage currentStage = CampaignController.instance.CurrentStage;
            bool flag = false;
            // Only secondary battles whose result is None get markers. A missing marker name, or a
            // name GlobalMap can't find, is logged and that battle is skipped.
            for (int i = currentStage.secondaryBattles.Length - 1; i >= 0; i--)
            {
                Campaign.Battle battle = currentStage.secondaryBattles[i];
                if (battle.result == EBattleResult.None)
                {
                    if (string.IsNullOrEmpty(battle.battleSettings.sceneMarker))
                    {
                        Debug.LogError("Marker not set for secondary battle at index <color=yellow>" + i + "</color>");
                    }
                    else
                    {
                        GlobalMap.BattleMarker marker = MonoBehaviourSingleton<GlobalMap.RootController>.instance.GetMarker(battle.battleSettings.sceneMarker);
                        if (marker == null)
                        {
                            Debug.LogError("Marker <color=yellow>" + battle.battleSettings.sceneMarker + "</color> not found");
                        }
                        else
                        {
                            flag = true;
                            marker.Init(battle, Campaign.EBattleType.Secondary);
                            marker.State = GlobalMap.BattleMarker.EState.Available;
                            this.markers.Add(marker);
                        }
                    }
                }
            }
            Campaign.Battle mainBattle = currentStage.mainBattle;
            GlobalMap.BattleMarker battleMarker;
            if (string.IsNullOrEmpty(mainBattle.battleSettings.sceneMarker))
            {
                Debug.LogError("Marker not set for main battle");
                battleMarker = null;
            }
            else
            {
                battleMarker = MonoBehaviourSingleton<GlobalMap.RootController>.instance.GetMarker(mainBattle.battleSettings.sceneMarker);
                if (battleMarker == null)
                {
                    Debug.LogError("Marker <color=yellow>" + mainBattle.battleSettings.sceneMarker + "</color> not found");
                }
                else
                {
                    battleMarker.Init(mainBattle, Campaign.EBattleType.Main);
                    this.markers.Add(battleMarker);
                }
            }
            // When any secondary battle got a marker, the main marker is made Available and
            // nothing is preselected. Otherwise the main marker is selected at once, which opens
            // the info panel, or hides the panel if that marker is null.
            if (flag)
            {
                if (battleMarker != null)
                {
                    battleMarker.State = GlobalMap.BattleMarker.EState.Available;
                }
            }
            else
            {
                this.CurrentMarker = battleMarker;
            }
        }
        public override void Show()
        {
            // Resets every marker to Available, then marks the current one Selected again
            // directly. The selection survives a Hide/Show cycle this way, because the setter
            // would skip an unchanged marker.
            for (int i = this.markers.Count - 1; i >= 0; i--)
            {
                this.markers[i].State = GlobalMap.BattleMarker.EState.Available;
            }
            if (this.CurrentMarker != null)
            {
                this.CurrentMarker.State = GlobalMap.BattleMarker.EState.Selected;
            }
            base.Show();
        }
        public override void Hide()
        {
            // Runs the base hide first, then hides the shared scene markers through GlobalMap's
            // root controller.
            base.Hide();
            MonoBehaviourSingleton<GlobalMap.RootController>.instance.HideMarkers();
        }
        public void Destroy()
        {
        }
    }
}
