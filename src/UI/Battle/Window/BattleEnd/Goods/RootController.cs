/*
 * Keeps the rows of the end-of-battle goods list and orders them on screen. AddWeapon merges
 * counts into an existing row for the same weapon or clones the weapon prefab, while AddSupply
 * always clones the supply prefab. UpdateList copies every row into visibleElements and
 * UpdateSibling sorts that copy by the column and direction read from the Sorting component. It
 * then writes the sorted positions into the transforms' sibling indices so the layout shows them
 * in that order. Sorting calls UpdateList whenever the user changes the column or direction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UI.Battle.Window.BattleEnd.Goods
{
    public class RootController : MonoBehaviour
    {
        [SerializeField] RectTransform weaponElementPrefab;
        [SerializeField] RectTransform supplyElementPrefab;

        [SerializeField] Sorting sorting;

        /// <summary>
        /// elements keeps insertion order; visibleElements is a copy rebuilt on each UpdateList and
        /// then reordered, so sorting never changes elements.
        /// </summary>
        List<Element> elements = new List<Element>();
        List<Element> visibleElements = new List<Element>();

        /// <summary>
        /// Adds the counts to the row already showing this weapon, or creates a new row; for
        /// example, adding the same weapon with (2, 1) and then (3, 0) leaves one row showing 5
        /// rescued and 1 captured.
        /// </summary>
        public WeaponElement AddWeapon(global::WeaponTemplate weapon, int rescued, int captured)
        {
            WeaponElement element;
            for (int i = elements.Count - 1; i >= 0; --i)
            {
                Element el = elements[i];
                if (!(el is WeaponElement))
                    continue;
                element = (WeaponElement) el;
                if (element.Weapon != weapon)
                    continue;
                element.Rescued += rescued;
                element.Captured += captured;
                return element;
            }

            // Each new row is a clone of the prefab placed under the prefab's own parent with
            // worldPositionStays false, so it takes the parent's layout, and it is activated only
            // after its fields are set.
            RectTransform newElement = Instantiate(weaponElementPrefab);
            newElement.SetParent(weaponElementPrefab.parent, false);
            element = newElement.GetComponent<WeaponElement>();
            element.Weapon = weapon;
            element.ElementName = weapon.Name;
            element.Rescued = rescued;
            element.Captured = captured;
            elements.Add(element);
            newElement.gameObject.SetActive(true);
            return element;
        }

        /// <summary>
        /// Unlike AddWeapon, supplies are never merged: two calls with the same name give two rows.
        /// </summary>
        public SupplyElement AddSupply(string supplyName, int rescued, int captured)
        {
            RectTransform newElement = Instantiate(supplyElementPrefab);
            newElement.SetParent(supplyElementPrefab.parent, false);
            SupplyElement element = newElement.GetComponent<SupplyElement>();
            element.ElementName = supplyName;
            element.Rescued = rescued;
            element.Captured = captured;
            elements.Add(element);
            newElement.gameObject.SetActive(true);
            return element;
        }

        /// <summary>
        /// New rows only appear in sorted order after this is called; AddWeapon and AddSupply do
        /// not call it.
        /// </summary>
        public void UpdateList()
        {
            visibleElements.Clear();
            visibleElements.AddRange(elements);
            UpdateSibling();
        }

        /// <summary>
        /// For each position i, every later row j is compared with the row currently at i and
        /// swapped in when out of order, an O(n²) selection-style sort. With Rescued and Positive
        /// and counts [5, 2, 7], i = 0 swaps 5 with 2, giving [2, 5, 7], and nothing else moves.
        /// Equal values never swap, so ties keep insertion order. When the type or direction is
        /// None, the rows keep insertion order.
        /// </summary>
        void UpdateSibling()
        {
            int count = visibleElements.Count;
            Sorting.EType type = sorting.Type;
            SortingHeader.EDirection direction = sorting.Direction;
            if (type != Sorting.EType.None && direction != SortingHeader.EDirection.None)
            {
                for (int i = 0; i < count; ++i)
                {
                    Element el = visibleElements[i];
                    for (int j = i + 1; j < count; ++j)
                    {
                        int cmp;
                        switch (type)
                        {
                        case Sorting.EType.Name:
                            // String.Compare uses the current culture's rules for name order.
                            cmp = String.Compare(el.ElementName, visibleElements[j].ElementName);
                            break;
                        case Sorting.EType.Rescued:
                            cmp = el.Rescued.CompareTo(visibleElements[j].Rescued);
                            break;
                        case Sorting.EType.Captured:
                            cmp = el.Captured.CompareTo(visibleElements[j].Captured);
                            break;
                        default:
                            throw new Exception("Unknown sorting type: " + type);
                        }

                        bool change;
                        switch (direction)
                        {
                            case SortingHeader.EDirection.Positive:
                                // Positive swaps when the row at i is greater, giving ascending
                                // order; Negative swaps when it is smaller, giving descending
                                // order.
                                change = (cmp > 0);
                                break;
                            case SortingHeader.EDirection.Negative:
                                change = ( cmp < 0 );
                                break;
                            default:
                                throw new Exception( "Unknown sorting direction: " + direction );
                        }
                        
                        if (change)
                        {
                            visibleElements[i] = visibleElements[j];
                            visibleElements[j] = el;
                            // el is reset to the row now at position i so the rest of the inner
                            // loop compares against it.
                            el = visibleElements[i];
                        }
                    }
                }
            }
            // Rows get sibling indices 0 to count minus 1 in sorted order, which places them
            // before any other children of the same parent.
            for (int i = 0; i < count; ++i)
            {
                visibleElements[i].transform.SetSiblingIndex(i);
            }
        }
    }
}
