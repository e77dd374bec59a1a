/*
 * Abstract row for the end-of-battle goods list that shows a name and rescued and captured counts
 * in three Text fields, writing to a Text only when its value actually changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.Window.BattleEnd.Goods
{
    public abstract class Element : MonoBehaviour
    {
        [SerializeField] Text nameText;
        [SerializeField] Text rescuedText;
        [SerializeField] Text capturedText;

        private string elementName;
        /// <summary>
        /// Both counts start at -1 instead of 0, so the first assignment, even of 0, differs from
        /// the stored value and writes the text.
        /// </summary>
        private int rescuedCount = -1;
        private int capturedcount = -1;
        
        public string ElementName
        {
            get { return elementName; }
            set
            {
                // Unchanged values return early; elementName starts as null, so the first non-null
                // name is always written.
                if (elementName == value)
                    return;
                nameText.text = elementName = value;
            }
        }
        public int Rescued
        {
            get { return rescuedCount; }
            set
            {
                if (rescuedCount == value)
                    return;
                rescuedCount = value;
                rescuedText.text = rescuedCount.ToString();
            }
        }
        public int Captured
        {
            get { return capturedcount; }
            set
            {
                if (capturedcount == value)
                    return;
                capturedcount = value;
                capturedText.text = capturedcount.ToString();
            }
        }
    }
}
