/*
 * Stable top-down merge sort that returns a sorted copy and leaves the source array untouched. The
 * recursive split and merge steps alternate which of two equal copies they read from and write to,
 * so the finished order lands in the copy MergeSort returns.
 */
using System;
using System.Collections.Generic;

namespace PlasticGui
{
    internal static class Sorter
    {
        /// <summary>
        /// Top-down variant
        /// </summary>
        internal static TItem[] MergeSort<TItem>(
            TItem[] source, IComparer<TItem> comparison)
        {
            TItem[] sortedArray = new TItem[source.Length];

            // An empty source returns at once without calling the comparer.
            if (sortedArray.Length == 0)
                return sortedArray;

            source.CopyTo(sortedArray, 0);

            TopDownMergeSort<TItem>(sortedArray, comparison);
            return sortedArray;
        }

        static void TopDownMergeSort<TItem>(
            TItem[] input, IComparer<TItem> comparison)
        {
            int size = input.Length;
            TItem[] workArray = new TItem[size];

            // Both arrays must start identical, since one-element ranges are never copied between
            // them.
            Array.Copy(input, workArray, size);

            TopDownSplitMerge<TItem>(
                workArray, 0, size, input, comparison);
        }

        /// <summary>
        /// Split iBegin..iEnd in halves, and merge
        /// </summary>
        static void TopDownSplitMerge<TItem>(
            TItem[] workArray, int iBegin, int iEnd, TItem[] input,
            IComparer<TItem> comparison)
        {
            if ((iEnd - iBegin) < 2)                               // terminate recursion.
                return;

            int middle = (iEnd + iBegin) / 2;                      // find midpoint

            // The swapped arguments sort each half into this call's first array, so the merge can
            // read both halves from it and write the whole range into the last array parameter.
            // Example [3,1,2]: middle is 1, [3] and [1,2] are each sorted, then merged into
            // [1,2,3].
            TopDownSplitMerge<TItem>(input, iBegin, middle, workArray, comparison);
            TopDownSplitMerge<TItem>(input, middle, iEnd, workArray, comparison);
            TopDownMerge<TItem>(workArray, iBegin, middle, iEnd, input, comparison);
        }

        /// <summary>
        /// Left source half is Inputarray[iBegin:middle - 1].
        /// Right source half is Inputarray[middle:iEnd - 1].
        /// Result is Workarray[iBegin:iEnd - 1].
        /// </summary>
        static void TopDownMerge<TItem>(
            TItem[] input, int iBegin, int iMiddle, int iEnd, TItem[] workArray,
            IComparer<TItem> comparison)
        {
            int i = iBegin;
            int j = iMiddle;

            // While there are elements in the left or right runs
            for (int k = iBegin; k < iEnd; k++)
            {
                // Ties take the left element, so equal items keep their original order.
                if ((i < iMiddle)
                    && ((j >= iEnd) || (comparison.Compare(input[i], input[j]) <= 0)))
                {
                    workArray[k] = input[i];
                    i++;
                }
                else
                {
                    workArray[k] = input[j];
                    j++;
                }
            }
        }
    }
}
