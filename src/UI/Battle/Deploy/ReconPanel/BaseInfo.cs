/*
 * Writes five army totals into their text fields as plain integers. It keeps no state, so each
 * Init overwrites the last values and the caller must pass totals that are already summed.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 649

namespace UI.Battle.Deploy.ReconPanel
{
    /// <summary>
    /// Totals of an army: corps, divisions, brigades, soldiers and guns.
    /// </summary>
    public class BaseInfo : MonoBehaviour
    {
        [SerializeField] Text corpsText;
        [SerializeField] Text divisionsText;
        [SerializeField] Text brigadesText;
        [SerializeField] Text hpText;
        [SerializeField] Text gunsText;

        public void Init(int corps, int divisions, int brigades, int hp, int guns)
        {
            corpsText.text = corps.ToString();
            divisionsText.text = divisions.ToString();
            brigadesText.text = brigades.ToString();
            hpText.text = hp.ToString();
            gunsText.text = guns.ToString();
        }
    }
}
