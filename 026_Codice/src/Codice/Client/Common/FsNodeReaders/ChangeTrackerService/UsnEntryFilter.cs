/*
 * Thins a journal entry list in place by dropping entries whose information another entry for the
 * same file already covers. The list is walked from the end. A dictionary keyed by file reference
 * holds the nearest later entry kept so far for each file.
 */
using System;
using System.Collections.Generic;

using Codice.Client.ChangeTrackerService.Win32Api;

namespace Codice.Client.Common.FsNodeReaders.ChangeTrackerService
{
    public static class UsnEntryFilter
    {
        public static void FilterIrrelevantEntries(List<UsnEntry> usnEntries)
        {
            // With zero or one entry there is nothing to compare.
            if (usnEntries == null || usnEntries.Count <= 1)
                return;

            // We need dictionary because the overhead of a list is much
            // higher with a huge number of changes

            Dictionary<ulong, UsnEntry> filteredEntries = new Dictionary<ulong, UsnEntry>();
            UsnEntry currentEntry = usnEntries[usnEntries.Count - 1];

            filteredEntries[currentEntry.FileReferenceNumber] = currentEntry;

            for (int i = usnEntries.Count - 2; i >= 0; i--)
            {
                currentEntry = usnEntries[i];
                UsnEntry otherEntry;
                // The last occurrence of a file in the list is always kept as its first comparison
                // point.
                if (!filteredEntries.TryGetValue(currentEntry.FileReferenceNumber, out otherEntry))
                {
                    filteredEntries[currentEntry.FileReferenceNumber] = currentEntry;
                    continue;
                }

                // The earlier entry is dropped when the later one has the same parent, name and
                // old name and a reason containing all of its bits.
                if (!IsUsnEntryRelevant(currentEntry, otherEntry))
                {
                    // Ex: <create,write> + <close> = <create,write>
                    usnEntries.RemoveAt(i);
                    continue;
                }

                // Ex: <write> + <close> = <write>

                if (!IsUsnEntryRelevant(otherEntry, currentEntry))
                    usnEntries.Remove(otherEntry);

                // The earlier entry becomes the comparison point for entries further back, whether
                // or not the later one was removed.
                filteredEntries[currentEntry.FileReferenceNumber] = currentEntry;
            }
        }

        /// <summary>
        /// Returns false only when both entries share file, parent, name and old name and
        /// entryToCheck's reason bits are a subset of entryToCompare's. Example: checking 0x100
        /// against 0x300 gives 0x100 &amp; 0x300 = 0x100, so it is not relevant. Checking 0x300
        /// against 0x100 gives 0x100, which differs from 0x300, so it is relevant.
        /// </summary>
        public static bool IsUsnEntryRelevant(UsnEntry entryToCheck, UsnEntry entryToCompare)
        {
            if (entryToCheck.FileReferenceNumber !=
                entryToCompare.FileReferenceNumber)
                return true;

            if (entryToCheck.ParentFileReferenceNumber !=
                entryToCompare.ParentFileReferenceNumber)
                return true;

            if (entryToCheck.Name != entryToCompare.Name)
                return true;

            if (entryToCheck.OldName != entryToCompare.OldName)
                return true;

            if (entryToCheck.Reason == entryToCompare.Reason)
                return false;

            // It is importante to keep the order of the flags
            return (entryToCheck.Reason & entryToCompare.Reason) != entryToCheck.Reason;
        }
    }
}
