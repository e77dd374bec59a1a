/*
 * Fills a losses panel from four counts. Infantry and skirmishers share one label, so Init(1200,
 * 300, 40, 90) shows 1500, 40 and 90.
 */
using UI.Battle.Window.BattleEnd.Stats;
using UnityEngine;
using UnityEngine.UI;
namespace UI.Camp2D.CampaignWin
{
    public class TotalLosses : MonoBehaviour
    {
        [SerializeField]
        private Text infantryCount;
        [SerializeField]
        private Text artilleryCount;
        [SerializeField]
        private Text cavalryCount;
        internal void Init(int infantryCount, int skirmishCount, int artilleryCount, int cavalryCount)
        {
            this.infantryCount.text = (infantryCount + skirmishCount).ToString();
            this.artilleryCount.text = artilleryCount.ToString();
            this.cavalryCount.text = cavalryCount.ToString();
        }
    }
}
