/*
 * Builds the list of played battles once, in Awake, from the stages in CampaignController. Stages
 * are walked in order, and each contributes its played secondary battles first, then its main
 * battle. Battles whose result is None are skipped. Each listed battle gets a clone of the row
 * prefab, and the empty-state object is shown only if nothing was listed.
 */
using UnityEngine;
using UnityEngine.UI;
namespace UI.Camp2D.Career
{
    public class BattleStats : MonoBehaviour
    {
        [SerializeField]
        private RectTransform elementPrefab;
        [SerializeField]
        private GameObject emptyGo;
        private void Awake()
        {
            Campaign.Stage[] stages = CampaignController.instance.Stages;
            int num = stages.Length;
            bool flag = false;
            for (int i = 0; i < num; i++)
            {
                Campaign.Stage stage = stages[i];
                int num2 = stage.secondaryBattles.Length;
                for (int j = 0; j < num2; j++)
                {
                    Campaign.Battle battle = stage.secondaryBattles[j];
                    if (battle.result != EBattleResult.None)
                    {
                        flag = true;
                        this.AddElement(battle);
                    }
                }
                Campaign.Battle mainBattle = stage.mainBattle;
                if (mainBattle.result != EBattleResult.None)
                {
                    flag = true;
                    this.AddElement(mainBattle);
                }
            }
            this.emptyGo.SetActive(!flag);
        }
        /// <summary>
        /// Clones go under the prefab's own parent with worldPositionStays false so they take the
        /// layout's local placement, and each clone is activated explicitly here.
        /// </summary>
        private void AddElement(Campaign.Battle battle)
        {
            RectTransform rectTransform = Object.Instantiate<RectTransform>(this.elementPrefab);
            rectTransform.SetParent(this.elementPrefab.parent, false);
            BattleElement component = rectTransform.GetComponent<BattleElement>();
            component.Battle = battle;
            component.gameObject.SetActive(true);
        }
    }
}
