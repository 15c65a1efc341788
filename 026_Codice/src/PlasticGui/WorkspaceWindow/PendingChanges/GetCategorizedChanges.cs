/*
 * Sorts changes into Added, Deleted, Changed and Moved lists. Each change lands in the first
 * category whose classifier check matches, tested in that order, so it appears in at most one
 * list. A change that matches none of the four is dropped.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class CategorizedChanges
    {
        public readonly List<ChangeInfo> Added = new List<ChangeInfo>();
        public readonly List<ChangeInfo> Deleted = new List<ChangeInfo>();
        public readonly List<ChangeInfo> Changed = new List<ChangeInfo>();
        public readonly List<ChangeInfo> Moved = new List<ChangeInfo>();
    }

    public class GetCategorizedChanges
    {
        public static CategorizedChanges ForChanges(List<ChangeInfo> changes)
        {
            CategorizedChanges result = new CategorizedChanges();

            foreach (ChangeInfo change in changes)
            {
                // The order of these checks decides the category. For example, a change whose
                // types match both the modified and the moved checks goes only into Changed.
                if (ChangeTypesClassifier.IsInAddedCategory(change.ChangeTypes))
                {
                    result.Added.Add(change);
                    continue;
                }

                if (ChangeTypesClassifier.IsInDeletedCategory(change.ChangeTypes))
                {
                    result.Deleted.Add(change);
                    continue;
                }

                if (ChangeTypesClassifier.IsInModifiedCategory(change.ChangeTypes))
                {
                    result.Changed.Add(change);
                    continue;
                }

                if (ChangeTypesClassifier.IsInMovedCategory(change.ChangeTypes))
                {
                    result.Moved.Add(change);
                    continue;
                }
            }

            return result;
        }
    }
}
