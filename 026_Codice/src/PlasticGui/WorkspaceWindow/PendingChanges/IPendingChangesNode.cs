using System.Collections.Generic;

using Codice.Client.BaseCommands;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    /// <summary>
    /// A top-level node of the pending changes tree: a change category, or a changelist that
    /// groups categories.
    /// </summary>
    public interface IPendingChangesNode
    {
        int GetChildrenCount();

        void SortChildren(IComparer<PendingChangeInfo> comparer);

        void ApplyFilter(Filter filter, List<string> columnNames);

        List<PendingChangeInfo> GetCurrentChanges();

        /// <summary>
        /// The changes that are not among selectedChanges, which may turn out to be their
        /// dependencies.
        /// </summary>
        List<ChangeInfo> GetDependenciesCandidates(
            List<ChangeInfo> selectedChanges, bool bExcludePrivates);

        /// <summary>
        /// The checked changes, and the unchecked ones as dependencies candidates.
        /// </summary>
        void GetCheckedChanges(
            bool bExcludePrivates,
            out List<ChangeInfo> changes,
            out List<ChangeInfo> dependenciesCandidates);
    }
}
