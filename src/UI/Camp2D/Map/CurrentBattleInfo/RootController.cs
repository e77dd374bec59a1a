/*
 * Drives the panel for the battle selected on the map. UpdateContent is called by the map page
 * whenever a marker is selected. It refreshes the header, the cross-battle effect slots, the
 * description and the three reward rows, all from the map page's CurrentMarker. OnBattleClick
 * starts that marker's battle through CampaignController.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
namespace UI.Camp2D.Map.CurrentBattleInfo
{
    public class RootController : MonoBehaviour
    {
        [SerializeField]
        private Header header;
        [SerializeField]
        private Text descriptionText;
        [SerializeField]
        private ScrollRect descriptionScroll;
        [SerializeField]
        private StandardReward victoryReward;
        [SerializeField]
        private StandardReward drawReward;
        [SerializeField]
        private StandardReward defeatReward;
        [SerializeField]
        private CrossBattleRewardElement[] crossBattleElements;
        [SerializeField]
        private Recon recon;
        public void OnBattleClick()
        {
            int questions = PlayerPrefs.GetInt("questions");
            questions = 1;
            if (questions == 1 || CampaignController.instance.passQuestionnary)
            {
                CampaignController.instance.StartBattle(MonoBehaviourSingleton<Camp2DUIController>.instance.pages.map.CurrentMarker.Battle);
                CampaignController.instance.passQuestionnary = false;
            }
            else
            {
                QuestionnaireController questionnaireController = UnityEngine.Object.FindObjectOfType<QuestionnaireController>();
                if (questionnaireController != null)
                {
                    questionnaireController.Show();
                }
            }
        }
        public void UpdateContent()
        {
            this.header.UpdateContent();
            GlobalMap.BattleMarker currentMarker = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.map.CurrentMarker;
            Campaign.Battle battle = currentMarker.Battle;
            CrossBattleBonuses(battle);
            this.descriptionText.text = battle.battleSettings.BattleDescription;
            // 1 is the top of a ScrollRect, so a new description always opens scrolled to its
            // start.
            this.descriptionScroll.verticalNormalizedPosition = 1f;
            // Each reward row filters the same battle's rewards by its own result.
            this.victoryReward.UpdateContent(EBattleResult.Victory);
            this.drawReward.UpdateContent(EBattleResult.Draw);
            this.defeatReward.UpdateContent(EBattleResult.Defeat);
        }
        /// <summary>
        /// Slots are filled in the order of the effects. With 3 slots and 5 effects only the first
        /// 3 are shown, and with null settings all slots stay hidden.
        /// </summary>
        private void CrossBattleBonuses(Campaign.Battle battle)
        {
            CrossBattleSettings crossBattleSettings = battle.battleSettings.crossBattleSettings;
            int num = this.crossBattleElements.Length;
            // All slots are hidden first so that slots used by a previously selected battle don't
            // stay visible. Init re-activates only the ones filled now.
            for (int i = 0; i < num; i++)
            {
                this.crossBattleElements[i].gameObject.SetActive(false);
            }
            if (crossBattleSettings != null)
            {
                Campaign.CrossBattleEffect[] effects = crossBattleSettings.effects;
                int num2 = effects.Length;
                int num3 = 0;
                for (int j = 0; j < num2; j++)
                {
                    if (num3 >= num)
                    {
                        break;
                    }
                    Campaign.CrossBattleEffect effect = effects[j];
                    this.crossBattleElements[num3].Init(effect);
                    num3++;
                }
            }
        }
    }
}
