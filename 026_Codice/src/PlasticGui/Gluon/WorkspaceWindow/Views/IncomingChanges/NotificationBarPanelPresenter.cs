/*
 * Summarizes a selection of incoming changes for the notification bar. Each flag starts true and
 * any item that does not fit clears it, so a flag stays true only when it holds for every selected
 * item.
 */
using System.Collections.Generic;

namespace PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges
{
    public class SelectedIncomingChangesGroupInfo
    {
        public int SelectedItemsCount;
        public bool IsFileConflictsSelection;
        public bool IsChangesToApplySelection;
        public bool IsXlink;
        public bool IsChanged;
    }

    public static class GetSelectedIncomingChangesGroupInfo
    {
        public static SelectedIncomingChangesGroupInfo For(
            List<IncomingChangeInfo> incomingChanges)
        {
            if (incomingChanges.Count == 0)
            {
                // An empty selection clears every flag.
                return new SelectedIncomingChangesGroupInfo
                {
                    SelectedItemsCount = 0,
                    IsFileConflictsSelection = false,
                    IsChangesToApplySelection = false,
                    IsXlink = false,
                    IsChanged = false
                };
            }

            var info = new SelectedIncomingChangesGroupInfo
            {
                SelectedItemsCount = 0,
                IsFileConflictsSelection = true,
                IsChangesToApplySelection = true,
                IsXlink = true,
                IsChanged = true
            };

            foreach (IncomingChangeInfo incomingChange in incomingChanges)
            {
                info.SelectedItemsCount++;

                if (!incomingChange.IsXLink())
                {
                    info.IsXlink = false;
                }

                if (incomingChange.CategoryType ==
                    IncomingChangeCategory.Type.Conflicted)
                {
                    info.IsChangesToApplySelection = false;
                    info.IsChanged = false;
                    continue;
                }

                info.IsFileConflictsSelection = false;

                // IsChanged stays true only if every item is in the Changed category.
                if (incomingChange.CategoryType !=
                    IncomingChangeCategory.Type.Changed)
                    info.IsChanged = false;
            }

            return info;
        }
    }
}
