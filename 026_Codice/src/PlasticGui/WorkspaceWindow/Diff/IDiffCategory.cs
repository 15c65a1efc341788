using System.Collections.Generic;

namespace PlasticGui.WorkspaceWindow.Diff
{
    /// <summary>
    /// A top-level node of the diff tree: a change category, or a group of categories.
    /// </summary>
    public interface IDiffCategory
    {
        int GetChildrenCount();

        void SortChildren(IComparer<ClientDiffInfo> comparer);

        void ApplyFilter(Filter filter, List<string> columnNames);

        string GetHeaderText();
    }
}
