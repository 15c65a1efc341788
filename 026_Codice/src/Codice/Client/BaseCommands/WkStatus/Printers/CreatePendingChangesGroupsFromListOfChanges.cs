/*
 * Splits a flat list of changes into the four printable groups, always in the order modified,
 * removed, moved, added. Each group is built from its own filtered and path-sorted copy of the
 * input. A change matching several categories lands in every matching group, a change matching
 * none is dropped, and groups are created even when empty.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    internal static class CreatePendingChangesGroupsFromListOfChanges
    {
        internal static List<IPrintablePendingChangesGroup> Create(
            IList<ChangeInfo> changes)
        {
            return new List<IPrintablePendingChangesGroup> {
                new ModifiedGroup(FilterByChangeType(
                    changes, delegate(ChangeInfo change) {
                        return ChangeTypesClassifier.IsInModifiedCategory(change.ChangeTypes);
                    })
                ),
                new RemovedGroup(FilterByChangeType(
                    changes, delegate(ChangeInfo change) {
                        return ChangeTypesClassifier.IsInDeletedCategory(change.ChangeTypes);
                    })
                ),
                new MovedGroup(FilterByChangeType(
                    changes, delegate(ChangeInfo change) {
                        return ChangeTypesClassifier.IsInMovedCategory(change.ChangeTypes);
                    })
                ),
                new AddedGroup(FilterByChangeType(
                    changes, delegate(ChangeInfo change) {
                        return ChangeTypesClassifier.IsInAddedCategory(change.ChangeTypes);
                    })
                )
            };
        }

        /// <summary>
        /// Keeps the changes the predicate accepts, in input order until the sort; an empty input
        /// yields an empty list.
        /// </summary>
        static List<ChangeInfo> FilterByChangeType(
            IList<ChangeInfo> changes,
            Func<ChangeInfo, bool> IsChangeOfThisGroupFunc)
        {
            List<ChangeInfo> filteredChanges = new List<ChangeInfo>();

            foreach (ChangeInfo change in changes)
            {
                if (!IsChangeOfThisGroupFunc(change))
                    continue;

                filteredChanges.Add(change);
            }

            // Sorting here gives every printer its rows in path-sorter order; List.Sort is
            // unstable, so entries with equal paths may swap.
            filteredChanges.Sort(new ChangePathComparer());
            return filteredChanges;
        }
    }
}
