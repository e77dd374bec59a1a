/*
 * Tracks which column of the goods list is sorted and in which direction, keeping three
 * SortingHeader components in step. Only the header of the current column holds a direction; the
 * other two are set to None. Each click handler either advances the current header's direction or
 * switches column, and any change asks the parent Goods RootController to rebuild its list, which
 * reads Type and Direction back from here.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.Window.BattleEnd.Goods
{
    public class Sorting : MonoBehaviour
    {
        public enum EType
        {
            None,
            Name,
            Rescued,
            Captured
        }

        [SerializeField] private EType defaultSorting;
        [SerializeField] private SortingHeader nameSorting;
        [SerializeField] private SortingHeader rescuedSorting;
        [SerializeField] private SortingHeader capturedSorting;

        private EType type;

        /// <summary>
        /// The type field starts as None, so if defaultSorting is also None the setter returns
        /// early and the headers and list are left untouched.
        /// </summary>
        private void Awake()
        {
            Type = defaultSorting;
        }

        public EType Type
        {
            get {
                return type;
            }
            // Switching column always resets the new column to Positive and clears the others to
            // None, then re-sorts the list.
            set
            {
                if (type == value)
                    return;
                type = value;
                nameSorting.Direction = type == EType.Name ? SortingHeader.EDirection.Positive : SortingHeader.EDirection.None;
                rescuedSorting.Direction = type == EType.Rescued ? SortingHeader.EDirection.Positive : SortingHeader.EDirection.None;
                capturedSorting.Direction = type == EType.Captured ? SortingHeader.EDirection.Positive : SortingHeader.EDirection.None;
                UpdateSorting();
            }
        }

        /// <summary>
        /// Returns null for None, which Direction treats as having no header.
        /// </summary>
        SortingHeader GetHeader(EType type)
        {
            switch (type)
            {
                case EType.Name:
                    return nameSorting;
                case EType.Rescued:
                    return rescuedSorting;
                case EType.Captured:
                    return capturedSorting;
                case EType.None:
                    return null;
                default:
                    throw new Exception("Unknown sorting type: " + type);
            }
        }

        /// <summary>
        /// Reads and writes the current column's header; with type None the getter returns None and
        /// the setter does nothing.
        /// </summary>
        public SortingHeader.EDirection Direction
        {
            get
            {
                SortingHeader header = GetHeader(type);
                return header != null ? header.Direction : SortingHeader.EDirection.None;
            }
            set
            {
                SortingHeader header = GetHeader(type);
                if (header != null &&
                        header.Direction != value)
                {
                    header.Direction = value;
                }
            }
        }

        /// <summary>
        /// Clicking the column already in use steps its direction with NextDirection and re-sorts;
        /// clicking another column switches to it through Type.
        /// </summary>
        public void OnNameClick()
        {
            if (type == EType.Name)
            {
                nameSorting.NextDirection();
                UpdateSorting();
            }
            else
            {
                Type = EType.Name;
            }
        }

        public void OnRescuedClick()
        {
            if (type == EType.Rescued)
            {
                rescuedSorting.NextDirection();
                UpdateSorting();
            }
            else
            {
                Type = EType.Rescued;
            }
        }

        public void OnCapturedClick()
        {
            if (type == EType.Captured)
            {
                capturedSorting.NextDirection();
                UpdateSorting();
            }
            else
            {
                Type = EType.Captured;
            }
        }

        /// <summary>
        /// Looks up the parent RootController on each call, so this component must sit below one.
        /// </summary>
        void UpdateSorting()
        {
            GetComponentInParent<RootController>().UpdateList();
        }
    }
}
