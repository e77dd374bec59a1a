/*
 * Shows the commander's name through a localized format string and the current reputation, colored
 * by a threshold table. Start subscribes to PlayerController's reputation event and draws the
 * current value once. Destroy must be called to unsubscribe.
 */
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.UI;
namespace UI.Camp2D.Career
{
    public class Header : MonoBehaviour
    {
        [Serializable]
        private struct ColorIndication
        {
            public float value;
            public Color color;
        }
        [SerializeField]
        private ColorIndication[] colorIndication;
        [SerializeField]
        private Text genName;
        [SerializeField]
        private Text reputationValue;
        private void Start()
        {
            this.genName.text = string.Format(ScriptLocalization.Get("Camp/Career/Header"), PlayerController.instance.CommanderName);
            PlayerController.instance.OnReputationChanged += new Action<int>(this.OnReputationChanged);
            this.OnReputationChanged(PlayerController.instance.Reputation);
        }
        /// <summary>
        /// The color of the last entry whose value is above the reputation wins, so array order
        /// matters: with [100 red, 50 yellow], reputation 30 gives yellow and 70 gives red. If no
        /// entry is above it, the color stays default(Color), all components zero. An empty table
        /// leaves the color untouched.
        /// </summary>
        private void OnReputationChanged(int reputation)
        {
            int num = this.colorIndication.Length;
            if (num > 0)
            {
                Color color = default(Color);
                for (int i = 0; i < num; i++)
                {
                    Header.ColorIndication colorIndication = this.colorIndication[i];
                    if (colorIndication.value > reputation)
                    {
                        color = colorIndication.color;
                    }
                }
                this.reputationValue.color = color;
            }
            this.reputationValue.text = reputation.ToString();
        }
        public void Destroy()
        {
            // Removing a new delegate for the same method and target removes the earlier
            // subscription, since delegates compare by method and target.
            PlayerController.instance.OnReputationChanged -= new Action<int>(this.OnReputationChanged);
        }
    }
}
