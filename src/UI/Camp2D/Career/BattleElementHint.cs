/*
 * Fills a battle's hint panel: the strength and casualty widgets get the stats. The date is shown
 * as day, full month name and four-digit year, upper-cased, with the month name taken from the
 * current culture.
 */
using UI.Battle.Window.BattleEnd.Stats;
using UnityEngine;
using UnityEngine.UI;
namespace UI.Camp2D.Career
{
    public class BattleElementHint : MonoBehaviour
    {
        [SerializeField]
        private Strength strength;
        [SerializeField]
        private CasualtiesAndLosses casualtiesAndLosses;
        [SerializeField]
        private Text lblDate;
        public void Init(Campaign.BattleStats stats, InputDateTime date)
        {
            strength.Init(stats);
            casualtiesAndLosses.Init(stats);
            lblDate.text = date.GetDateTime.ToString("dd MMMM yyyy").ToUpper();
        }
    }
}
