/*
 * Shows the battle's brigades in a scrollable list that can be filtered by side and unit kind and
 * sorted by a chosen column. AddElement only creates rows. UpdateList hides rows that fail the
 * filters, collects the visible ones and calls UpdateSibling, which sorts them in place and writes
 * that order into the sibling indices. Only the side toggles are subscribed here, so any other
 * change must come through a call to UpdateList.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UI.Battle.Window.BattleEnd.Stats;
using UnityEngine.UI;

namespace UI.Battle.Window.BattleEnd.Units {
    public class RootController : MonoBehaviour {
        [SerializeField] private RectTransform elementPrefab;
        [SerializeField] private Toggle anyToggle;
        [SerializeField] private Toggle northToggle;
        [SerializeField] private Toggle southToggle;
        [SerializeField] private Toggle infantryToggle;
        [SerializeField] private Toggle skirmishToggle;
        [SerializeField] private Toggle artilleryToggle;
        [SerializeField] private Toggle cavalryToggle;
        [SerializeField] private ScrollRect scroll;
        [SerializeField] private Sorting sorting;

        /// <summary>
        /// All rows ever added, in the order they were added. visibleElements is rebuilt from these
        /// on every UpdateList.
        /// </summary>
        private List<UnitElement> elements = new List<UnitElement>();
        private List<UnitElement> visibleElements = new List<UnitElement>();

        /// <summary>
        /// Listeners are attached only to the three side toggles. The kind toggles and the sorting
        /// do not refresh the list through this class.
        /// </summary>
        private void Awake() {
            anyToggle.onValueChanged.AddListener(OnSideValueChanged);
            northToggle.onValueChanged.AddListener(OnSideValueChanged);
            southToggle.onValueChanged.AddListener(OnSideValueChanged);
        }

        /// <summary>
        /// The clone is not activated here. Its visibility is left to the next UpdateList call.
        /// </summary>
        public UnitElement AddElement(BrigadeModelInitData brigade) {
            var go = Instantiate(elementPrefab);
            go.SetParent(elementPrefab.parent, false);
            var element = go.GetComponent<UnitElement>();
            element.Init(brigade);
            elements.Add(element);
            return element;
        }

        private void OnSideValueChanged(bool value) {
            // A toggle switching off is ignored, so a side change refreshes the list once, from
            // the toggle that turned on.
            if (value == false) {
                return;
            }
            UpdateList();
        }

        public void UpdateList() {
            scroll.verticalNormalizedPosition = 1;
            visibleElements.Clear();
            ESide side;
            // North takes precedence over South. If neither is on, the filter falls back to Any.
            if (northToggle.isOn) {
                side = ESide.North;
            } else if (southToggle.isOn) {
                side = ESide.South;
            } else {
                side = ESide.Any;
            }
            // The loop runs backwards, so before sorting the visible rows are in reverse order of
            // addition. That is the order shown when sorting is off.
            for (var i = elements.Count - 1; i >= 0; i--) {
                var element = elements[i];
                if (!side.Contains(element.Side)) {
                    element.gameObject.SetActive(false);
                    continue;
                }
                switch (element.Kind) {
                    case EUnitKind.Infantry:
                        if (infantryToggle.isOn == false) {
                            element.gameObject.SetActive(false);
                            continue;
                        }
                        break;
                    case EUnitKind.Skirmish:
                        if (skirmishToggle.isOn == false) {
                            element.gameObject.SetActive(false);
                            continue;
                        }
                        break;
                    case EUnitKind.Cavalry:
                        if (cavalryToggle.isOn == false) {
                            element.gameObject.SetActive(false);
                            continue;
                        }
                        break;
                    case EUnitKind.Artillery:
                        if (artilleryToggle.isOn == false) {
                            element.gameObject.SetActive(false);
                            continue;
                        }
                        break;
                    // Kinds with no matching toggle are always hidden.
                    default:
                        element.gameObject.SetActive(false);
                        continue;
                }
                visibleElements.Add(element);
                element.gameObject.SetActive(true);
            }

            UpdateSibling();
        }

        /// <summary>
        /// Sorts the visible rows with a pairwise exchange sort when both a sort type and a
        /// direction are set, and then writes their order into the sibling indices. With either one
        /// set to None, the order stays as collected.
        /// </summary>
        private void UpdateSibling() {
            var count = visibleElements.Count;
            var type = sorting.Type;
            if (type != Sorting.EType.None) {
                var direction = sorting.Direction;
                if (direction != SortingHeader.EDirection.None) {
                    for (var i = 0; i < count; i++) {
                        var element = visibleElements[i];
                        for (var j = i + 1; j < count; j++) {
                            int val;
                            switch (type) {
                                case Sorting.EType.Name:
                                    // The names are compared with String.Compare's
                                    // culture-sensitive default.
                                    val = String.Compare(element.BrigadeName, visibleElements[j].BrigadeName);
                                    break;
                                case Sorting.EType.Soldiers:
                                    val = element.CurrentSoldiers.CompareTo(visibleElements[j].CurrentSoldiers);
                                    // When current soldier counts are equal, the maximum soldier
                                    // count breaks the tie.
                                    if (val == 0) {
                                        val = element.MaxSoldiers.CompareTo(visibleElements[j].MaxSoldiers);
                                    }
                                    break;
                                case Sorting.EType.Kills:
                                    val = element.Kills.CompareTo(visibleElements[j].Kills);
                                    break;
                                case Sorting.EType.Losses:
                                    val = element.Losses.CompareTo(visibleElements[j].Losses);
                                    break;
                                default:
                                    throw new Exception("Unknown sorting type: " + type);
                            }

                            bool swap;
                            switch (direction) {
                                case SortingHeader.EDirection.Positive:
                                    // Positive swaps when the front row is greater, giving
                                    // ascending order; Negative gives descending.
                                    swap = val > 0;
                                    break;
                                case SortingHeader.EDirection.Negative:
                                    swap = val < 0;
                                    break;
                                default:
                                    throw new Exception("Unknown sorting direction: " + direction);
                            }
                            
                            // element is reloaded after a swap, so later comparisons use the new
                            // front value. With Positive and values [3, 1, 2], i = 0 gives [1, 3,
                            // 2] and i = 1 gives [1, 2, 3].
                            if (swap) {
                                visibleElements[i] = visibleElements[j];
                                visibleElements[j] = element;
                                element = visibleElements[i];
                            }
                        }
                    }
                }
            }

            // Visible rows take indices 0 to count − 1, which pushes the hidden rows after them
            // under the same parent.
            for (int i = 0; i < count; i++) {
                visibleElements[i].transform.SetSiblingIndex(i);
            }
        }
    }
}
