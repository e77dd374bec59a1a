/*
 * Action-bar button for choosing how AI controls the selected units. Hovering opens a dropdown
 * with manual, attack and defend options, highlighting the current one. Leaving the button or
 * re-enabling it closes the dropdown. Each option sends its AI settings to the action buttons
 * panel.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.Battle.General.Actions
{
    public class AiButton : HighlightButton, IPointerEnterHandler, IPointerExitHandler
    {
        public GameObject dropDownGO;
        public HighlightButton manualButton;
        public HighlightButton attackButton;
        public HighlightButton defendButton;

        /// <summary>
        /// Highlights are refreshed before the dropdown opens, so it shows the current mode.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            UpdateContent();
            dropDownGO.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            dropDownGO.SetActive(false);
        }

        /// <summary>
        /// Clears all three highlights, then looks up the commander for the action panel's AI root
        /// id. With no commander, manual is highlighted. Otherwise attack or defend is highlighted
        /// when the commander's settings are the configured player attacker or defender settings;
        /// any other settings leave nothing highlighted.
        /// </summary>
        public void UpdateContent()
        {
            manualButton.Highlight = attackButton.Highlight = defendButton.Highlight = false;

            var c = GOAP.AI.CommanderManager.instance.GetCommander(BattleUIController.instance.pages.general.unitActionsPanel.actionButtons.AiRootId);
            if (c == null)
            {
                manualButton.Highlight = true;
                return;
            }

            var s = c.Settings;
            if (s == Config.gameSettings.ai.playerAttacker)
            {
                attackButton.Highlight = true;
            }
            else if (s == Config.gameSettings.ai.playerDefender)
            {
                defendButton.Highlight = true;
            }
        }

        protected void OnEnable()
        {
            dropDownGO.SetActive(false);
        }

        /// <summary>
        /// Passes null settings for manual control; a commander lookup that then finds none
        /// highlights manual.
        /// </summary>
        public void OnManualClick()
        {
            BattleUIController.instance.pages.general.unitActionsPanel.actionButtons.SetAiSettings(null);
        }

        public void OnAttackClick()
        {
            BattleUIController.instance.pages.general.unitActionsPanel.actionButtons.SetAiSettings(Config.gameSettings.ai.playerAttacker);
        }

        public void OnDefendClick()
        {
            BattleUIController.instance.pages.general.unitActionsPanel.actionButtons.SetAiSettings(Config.gameSettings.ai.playerDefender);
        }
    }
}
