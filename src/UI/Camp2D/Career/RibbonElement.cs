/*
 * Shows a medal's ribbon sprite. Init stores the medal so that reading HintGO can fill the shared
 * medal hint from Camp2DUIController with it and return that hint's RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;
namespace UI.Camp2D.Career
{
    public class RibbonElement : MonoBehaviour, iMouseHint
    {
        [SerializeField]
        private Image medalSprite;
        private MedalTemplate medal;
        public RectTransform HintGO
        {
            get
            {
                MouseHint.MedalHint medalHint = MonoBehaviourSingleton<Camp2DUIController>.instance.mouseHint.medalHint;
                medalHint.UpdateHint(this.medal);
                return medalHint.rectTransform;
            }
        }
        public void Init(MedalTemplate medal)
        {
            this.medal = medal;
            this.medalSprite.sprite = medal.ribbonSprite;
        }
    }
}
