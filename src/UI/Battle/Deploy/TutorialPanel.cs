/*
 * Hides the tutorial panel in historical battles and shows it in every other start mode.
 */
using UnityEngine;

namespace UI.Battle.Deploy
{
    public class TutorialPanel : MonoBehaviour
    {
        public void Start()
        {
            gameObject.SetActive(RuntimeVars.startMode != EStartMode.HistoricalBattle);
        }
    }
}
