/*
 * Sorts a goal's sortedByTimeAllies array in place, ascending by each unit's
 * aiData.currentGoalTime, over its first sortedByTimeAlliesCount entries. Sort sets a recursion
 * depth budget and hands the range to IntroSort. IntroSort partitions around a median-of-three
 * pivot from PickPivotAndPartition. Ranges of at most 16 go to small compare-swap networks or
 * InsertionSort. When the depth budget reaches zero the range goes to Heapsort, which orders by
 * aiData.CompareTo rather than by currentGoalTime directly.
 */
using System;
using UnityEngine;
using GOAP.AI;
using GOAP;



internal class UnitSortHelper
{
    public UnitSortHelper() { }

    public static void Sort(GOAP.AI.Goal goal)
    {
        if (goal.sortedByTimeAlliesCount < 2)
            return;
        // depthLimit counts the bits in the count, then is doubled; for 10 allies the loop visits
        // 10, 5, 2, 1, giving 4, so IntroSort may partition 8 levels deep before switching to
        // Heapsort.
        int depthLimit = 0;
        for (int i = goal.sortedByTimeAlliesCount; i >= 1; i >>= 1)
            ++depthLimit;
        UnitSortHelper.IntroSort(goal.sortedByTimeAllies, 0, goal.sortedByTimeAlliesCount - 1, depthLimit << 1);
    }

    private static void IntroSort(UnitModel[] keys, int lo, int hi, int depthLimit)
    {
        // Only the right part of each partition is sorted recursively; the left part is handled by
        // shrinking hi and looping, which keeps the recursion depth down.
        while (hi > lo)
        {
            int num1 = hi - lo + 1;
            if (num1 <= 16)
            {
                switch (num1)
                {
                    case 1:
                        return;
                    case 2:
                        int num2 = lo;
                        int num3 = hi;
                        if (num2 != num3 && keys[num2].aiData.currentGoalTime > keys[num3].aiData.currentGoalTime)
                        {
                            UnitModel unitModel = keys[num2];
                            keys[num2] = keys[num3];
                            keys[num3] = unitModel;
                        }
                        return;
                    // Three compare-swaps on (lo, mid), (lo, hi), (mid, hi) fully order three
                    // items; for times 5, 3, 1 they give 3, 5, 1, then 1, 5, 3, then 1, 3, 5.
                    case 3:
                        int unitModel1 = lo;
                        int unitModel2 = hi - 1;

                        if (unitModel1 != unitModel2 && keys[unitModel1].aiData.currentGoalTime > keys[unitModel2].aiData.currentGoalTime)
                        {
                            UnitModel unitModel = keys[unitModel1];
                            keys[unitModel1] = keys[unitModel2];
                            keys[unitModel2] = unitModel;
                        }

                        unitModel1 = lo;
                        unitModel2 = hi;

                        if (unitModel1 != unitModel2 && keys[unitModel1].aiData.currentGoalTime > keys[unitModel2].aiData.currentGoalTime)
                        {
                            UnitModel unitModel = keys[unitModel1];
                            keys[unitModel1] = keys[unitModel2];
                            keys[unitModel2] = unitModel;
                        }

                        unitModel1 = hi - 1;
                        unitModel2 = hi;

                        if (unitModel1 != unitModel2 && keys[unitModel1].aiData.currentGoalTime > keys[unitModel2].aiData.currentGoalTime)
                        {
                            UnitModel unitModel = keys[unitModel1];
                            keys[unitModel1] = keys[unitModel2];
                            keys[unitModel2] = unitModel;
                        }
                        return;
                    default:
                        UnitSortHelper.InsertionSort(keys, lo, hi);
                        return;
                }
            }
            // Once the budget is used up, the remaining range is heap-sorted, so badly balanced
            // partitions cannot keep deepening the recursion.
            if (depthLimit == 0)
            {
                UnitSortHelper.Heapsort(keys, lo, hi);
                return;
            }
            --depthLimit;
            int num4 = UnitSortHelper.PickPivotAndPartition(keys, lo, hi);
            UnitSortHelper.IntroSort(keys, num4 + 1, hi, depthLimit);
            hi = num4 - 1;
        }
    }

    private static int PickPivotAndPartition(UnitModel[] keys, int lo, int hi)
    {
        // Median of three: after the three compare-swaps keys[lo] ≤ keys[mid] ≤ keys[hi]; for lo=0
        // and hi=20 the middle is index 10.
        int index1 = lo + (hi - lo) / 2;
        int index2 = lo;
        int index3 = index1;
        if (index2 != index3 && keys[index2].aiData.currentGoalTime > keys[index3].aiData.currentGoalTime)
        {
            UnitModel unitData1 = keys[index2];
            keys[index2] = keys[index3];
            keys[index3] = unitData1;
        }
        int index4 = lo;
        int index5 = hi;
        if (index4 != index5 && keys[index4].aiData.currentGoalTime > keys[index5].aiData.currentGoalTime)
        {
            UnitModel unitData2 = keys[index4];
            keys[index4] = keys[index5];
            keys[index5] = unitData2;
        }
        int index6 = index1;
        int index7 = hi;
        if (index6 != index7 && keys[index6].aiData.currentGoalTime > keys[index7].aiData.currentGoalTime)
        {
            UnitModel unitData3 = keys[index6];
            keys[index6] = keys[index7];
            keys[index7] = unitData3;
        }
        // The pivot is parked at hi-1; keys[lo] and keys[hi-1] then bound the scans from each
        // side, so the inner loops stop at them without index checks.
        UnitModel data = keys[index1];
        if (index1 != hi - 1)
        {
            UnitModel unitData4 = keys[index1];
            keys[index1] = keys[hi - 1];
            keys[hi - 1] = unitData4;
        }
        int index8 = lo;
        int index9 = hi - 1;
        while (index8 < index9)
        {
            if (data == null)
            {
                while (index8 < hi - 1 && keys[++index8] == null)
                    ;
                while (index9 > lo && keys[--index9] != null)
                    ;
            }
            else
            {
                // Scans stop on items not less than (from the left) or not greater than (from the
                // right) the pivot time; those pairs are swapped until the scans cross.
                while (data.aiData.currentGoalTime > keys[++index8].aiData.currentGoalTime)
                    ;
                while (data.aiData.currentGoalTime < keys[--index9].aiData.currentGoalTime)
                    ;
            }
            if (index8 < index9)
            {
                if (index8 != index9)
                {
                    UnitModel unitData1 = keys[index8];
                    keys[index8] = keys[index9];
                    keys[index9] = unitData1;
                }
            }
            else
                break;
        }
        // The pivot is swapped from hi-1 into the left scan's final position and that index is
        // returned; IntroSort then sorts lo..index-1 and index+1..hi separately.
        if (index8 != index9)
        {
            UnitModel unitData1 = keys[index8];
            keys[index8] = keys[hi - 1];
            keys[hi - 1] = unitData1;
        }
        return index8;
    }

    /// <summary>
    /// The heap uses 1-based node numbers offset by lo, so node i sits at keys[lo + i - 1]; the
    /// first loop builds the heap, the second moves the root to the end of the shrinking range each
    /// pass.
    /// </summary>
    private static void Heapsort(UnitModel[] keys, int lo, int hi)
    {
        int num1 = hi - lo + 1;
        for (int i = num1 / 2; i >= 1; --i)
            UnitSortHelper.DownHeap(keys, i, num1, lo);
        for (int i = num1; i > 1; --i)
        {
            if (lo != lo + i - 1)
            {
                UnitModel unitModel = keys[lo];
                keys[lo] = keys[lo + i - 1];
                keys[lo + i - 1] = unitModel;
            }
            UnitSortHelper.DownHeap(keys, 1, i - 1, lo);
        }
    }

    private static void DownHeap(UnitModel[] keys, int i, int n, int lo)
    {
        UnitModel unitModel = keys[lo + i - 1];
        int num;
        // Node i has children 2i and 2i+1; the held item sinks past children that compare at least
        // as large, and is written once into the slot where it stops.
        for (; i <= n / 2; i = num)
        {
            num = 2 * i;
            if (num < n && keys[lo + num - 1].aiData.CompareTo(keys[lo + num].aiData) < 0)
                ++num;
            if (keys[lo + num - 1].aiData.CompareTo(unitModel.aiData) >= 0)
                keys[lo + i - 1] = keys[lo + num - 1];
            else
                break;
        }
        keys[lo + i - 1] = unitModel;
    }

    private static void InsertionSort(UnitModel[] keys, int lo, int hi)
    {
        for (int index1 = lo; index1 < hi; ++index1)
        {
            int index2 = index1;
            UnitModel unitData;
            // Larger items are shifted right one slot until the insertion point is found; the
            // strict comparison leaves equal times in their existing order.
            for (unitData = keys[index1 + 1]; index2 >= lo && unitData.aiData.currentGoalTime < keys[index2].aiData.currentGoalTime; --index2)
                keys[index2 + 1] = keys[index2];
            keys[index2 + 1] = unitData;
        }
    }
}
