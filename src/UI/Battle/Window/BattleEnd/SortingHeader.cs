/*
 * Shows a sort arrow for a column header that cycles through none, ascending and descending. When
 * the direction is none the arrow image is hidden; otherwise the image's vertical scale is set to
 * 1 or −1 to point it up or down. NextDirection advances the cycle through the Direction setter,
 * which redraws only when the value really changes. Start draws the initial state once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.Window.BattleEnd {
    public class SortingHeader : MonoBehaviour {
        [SerializeField] private Image graphic;

        private EDirection direction;

        public EDirection Direction {
            get {
                return direction;
            }
            set {
                // Setting the same value returns early, so no redraw is done. This is why Start
                // calls UpdateDirection directly for the initial value.
                if(direction == value) {
                    return;
                }
                direction = value;
                UpdateDirection();
            }
        }

        private void UpdateDirection() {
            switch (direction) {
                case EDirection.None:
                    graphic.enabled = false;
                    break;
                case EDirection.Positive:
                    graphic.enabled = true;
                    // Only the y scale is touched, so any x or z scale set in the scene is kept.
                    // Negative mirrors the same sprite instead of swapping images.
                    var pos = graphic.rectTransform.localScale;
                    pos.y = 1f;
                    graphic.rectTransform.localScale = pos;
                    break;
                case EDirection.Negative:
                    graphic.enabled = true;
                    pos = graphic.rectTransform.localScale;
                    pos.y = -1f;
                    graphic.rectTransform.localScale = pos;
                    break;
                default:
                    throw new Exception("Unknown direction: " + direction);
            }
        }

        /// <summary>
        /// Cycles None → Positive → Negative → None, so a third click clears the sort.
        /// </summary>
        public void NextDirection() {
            switch (direction) {
                case EDirection.None:
                    Direction = EDirection.Positive;
                    break;
                case EDirection.Positive:
                    Direction = EDirection.Negative;
                    break;
                case EDirection.Negative:
                    Direction = EDirection.None;
                    break;
                default:
                    throw new Exception("Unknown direction: " + direction);
            }
        }

        private void Start() {
            UpdateDirection();
        }


        /// <summary>
        /// None is 0, so a header that has never been set starts unsorted and hidden.
        /// </summary>
        public enum EDirection {
            None = 0,
            Positive,
            Negative
        }
    }
}
