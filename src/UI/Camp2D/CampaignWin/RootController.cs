/*
 * Shows the commander's name and two loss panels, one for the player's side and one for the
 * opposite side. Each panel gets the hit-point losses of infantry, skirmish, artillery and
 * cavalry, and each number is summed over the secondary and main battles of every stage, so a
 * panel costs four full passes over the stages. Both panels are filled before base.Show.
 */
using UnityEngine;
using UnityEngine.UI;
namespace UI.Camp2D.CampaignWin
{
    /// <summary>
    /// Final page of a won campaign: the losses of both sides summed over every fought battle.
    /// </summary>
    public class RootController : UIPage_Base
    {
        [SerializeField]
        private Text commanderName;
        [SerializeField]
        private TotalLosses playerLosses;
        [SerializeField]
        private TotalLosses enemyLosses;
        public override void Show()
        {
            this.commanderName.text = PlayerController.instance.CommanderName;
            this.InitLosses(this.playerLosses, RuntimeVars.playerSide);
            this.InitLosses(this.enemyLosses, RuntimeVars.playerSide.Opposite());
            base.Show();
        }
        private void InitLosses(TotalLosses losses, ESide side)
        {
            losses.Init(this.Losses(side, EUnitKind.Infantry), this.Losses(side, EUnitKind.Skirmish), this.Losses(side, EUnitKind.Artillery), this.Losses(side, EUnitKind.Cavalry));
        }
        private int Losses(ESide side, EUnitKind kind)
        {
            // For example, one stage with secondary losses of 30 and 20 and a main loss of 50 for
            // this side and kind gives 100; battles with null stats add nothing.
            int losses = 0;
            Campaign.Stage[] stages = CampaignController.instance.Stages;
            for (int i = stages.Length - 1; i >= 0; i--)
            {
                Campaign.Stage stage = stages[i];
                // Battles that were never fought have no stats.
                for (int j = stage.secondaryBattles.Length - 1; j >= 0; j--)
                {
                    if (stage.secondaryBattles[j].stats != null)
                    {
                        losses += stage.secondaryBattles[j].stats.HpLosses(side, kind);
                    }
                }
                if (stage.mainBattle.stats != null)
                {
                    losses += stage.mainBattle.stats.HpLosses(side, kind);
                }
            }
            return losses;
        }
        public void OnMainMenuClick()
        {
            LevelManager.LoadMainMenu();
        }
        public void Destroy()
        {
        }
    }
}
