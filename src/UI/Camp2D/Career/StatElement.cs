/*
 * Draws one commander stat as a number, a row of pips and +/- buttons.
 */
using UnityEngine;
using UnityEngine.UI;
namespace UI.Camp2D.Career
{
    public class StatElement : MonoBehaviour
    {
        [SerializeField]
        private Text valueText;
        [SerializeField]
        private GameObject[] valueGO;
        [SerializeField]
        private Button incButton;
        [SerializeField]
        private Button decButton;
        public void Init(int value, bool canDec, bool canInc)
        {
            // Pip i is lit when i < value, so value 3 lights pips 0 to 2.
            for (int i = this.valueGO.Length - 1; i >= 0; i--)
            {
                this.valueGO[i].SetActive(i < value);
            }
            // Dec needs the caller's permission and a positive value; Inc needs permission and a
            // value below 10.
            this.decButton.interactable = (canDec && value > 0);
            this.incButton.interactable = (canInc && value < 10);
            this.valueText.text = value.ToString();
        }
    }
}
