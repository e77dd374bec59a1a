/*
 * Base action-bar button driven through a CanvasGroup: locking makes it non-interactive and fades
 * it, and Visible switches its GameObject on or off.
 */
using UnityEngine;

namespace UI.Battle.General.Actions
{
    public class Button : MonoBehaviour
    {
        public CanvasGroup canvasGroup;
        bool locked;

        public virtual bool Locked
        {
            get { return locked; }
            set
            {
                // Setting the same value again does nothing, so an Interactable value set directly
                // is kept.
                if (locked == value) return;
                locked = value;
                Interactable = !locked;
            }
        }

        public bool Interactable
        {
            get { return canvasGroup.interactable; }
            set
            {
                canvasGroup.interactable = value;
                // Non-interactive buttons are drawn at 30% opacity.
                canvasGroup.alpha = value ? 1f : 0.3f;
            }
        }

        public bool Visible
        {
            get { return gameObject.activeSelf; }
            set { gameObject.SetActive(value); }
        }
    }
}
