/*
 * Lays out a grid of slot markers and sizes its own RectTransform to fit them. UpdateContent
 * computes columns and rows from totalCount and maxColumns, sets width and height from padding,
 * cell size and spacing, then places one slot per count. Slots are pooled: existing ones are
 * reused in order, new ones are created through AddElement only when needed, and extras are hidden
 * rather than destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI.Battle.HUD.ManualSpawnArea
{
    public class SlotContainer : MonoBehaviour
    {
        [SerializeField] private RectTransform slotPrefab = null;

        [SerializeField] private RectOffset padding;
        [SerializeField] private Vector2 cellSize;
        [SerializeField] private Vector2 spacing;
        [SerializeField] private int maxColumns;

        private int activeSlots;
        private List<Slot> slots = new List<Slot>();

        public void UpdateContent(int totalCount, int filledCount)
        {
            var columnsCount = Mathf.Min(totalCount, maxColumns);
            // For totalCount 7 and maxColumns 3 this gives 3 columns and 3 rows; a totalCount of 0
            // gives 0 rows, leaving only the padding as size and hiding every slot.
            var rowsCount = Mathf.CeilToInt((float)totalCount / maxColumns);

            var root = GetComponent<RectTransform>();
            float width = padding.left + padding.right;
            width += Mathf.Min(totalCount, maxColumns) * cellSize.x;
            if (columnsCount > 1)
            {
                // Spacing is added only between cells, so 3 columns add two gaps of spacing.x.
                width += spacing.x * (columnsCount - 1);
            }
            root.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);

            float height = padding.top + padding.bottom;
            height += rowsCount * cellSize.y;
            if (rowsCount > 1)
            {
                height += spacing.y * (rowsCount - 1);
            }
            root.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

            activeSlots = 0;
            while (activeSlots < totalCount)
            {
                Slot slot;
                if (activeSlots < slots.Count)
                {
                    slot = slots[activeSlots];
                }
                else
                {
                    slot = AddElement();
                }

                // The first filledCount slots are marked filled and the rest empty.
                slot.Filled = filledCount > activeSlots;
                slot.gameObject.SetActive(true);

                // Integer division already floors, so slot index 4 with 3 columns lands at row 1,
                // column 1; positions are measured from the left and bottom padding.
                int row = Mathf.FloorToInt(activeSlots / maxColumns);
                int colomn = activeSlots % maxColumns;

                slot.rectTransform.localPosition = new Vector3(padding.left + colomn * (cellSize.x + spacing.x),
                    padding.bottom + row * (cellSize.y + spacing.y), 0);

                activeSlots++;
            }

            // Unused slots are kept in the list for reuse by later calls.
            for (int i = activeSlots; i < slots.Count; i++)
            {
                slots[i].gameObject.SetActive(false);
            }
        }

        private Slot AddElement()
        {
            // Each clone is sized to one cell and placed under the prefab's parent, so slotPrefab
            // serves as a template in that container.
            var obj = Instantiate(slotPrefab);
            obj.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, cellSize.x);
            obj.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, cellSize.y);
            obj.SetParent(slotPrefab.parent, false);

            var slot = obj.GetComponent<Slot>();
            slots.Add(slot);

            return slot;
        }
    }
}
