/*
 * Contract for the actions a diff view runs on its entries: branch and changeset diffs, opening
 * with default or custom tools, saving a revision, annotate and both history views. Every member
 * returns void, so results surface only through the implementer.
 */
using Codice.CM.Common;

namespace PlasticGui.Diff
{
    public interface IDiffActionsExecutor
    {
        void DiffSrcBranch(DiffViewEntry entry);
        void DiffSrcChangeset(DiffViewEntry entry);
        void DiffBranch(DiffViewEntry entry);
        void DiffChangeset(DiffViewEntry entry);
        void Open(DiffViewEntry entry);
        void OpenWith(DiffViewEntry entry);
        void OpenWithCustom(DiffViewEntry entry, string executable, string arguments);
        void SaveRevisionAs(DiffViewEntry entry);
        /// <summary>
        /// Annotate is the only member that also needs the global configuration, named here by its
        /// full namespace because that namespace is not imported.
        /// </summary>
        void Annotate(Codice.Client.BaseCommands.Config.IGlobalConfig globalConfig, DiffViewEntry entry);
        void History(DiffViewEntry entry);
        void History2D(DiffViewEntry entry);
        /// <summary>
        /// The last two members take a cm path string instead of a DiffViewEntry.
        /// </summary>
        void FocusInItemsView(string cmPath);
        void CopyPathToClipboard(string cmPath);
    }
}
