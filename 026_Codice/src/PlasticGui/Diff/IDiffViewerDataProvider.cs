/*
 * Contract that supplies DiffViewerData to the diff viewer from four kinds of input: a change
 * paired with a moved change, a mount point with a difference, a diff view entry with a
 * moved-changed flag, or two history revisions with repository, path and item id.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace PlasticGui.Diff
{
    public interface IDiffViewerDataProvider
    {
        DiffViewerData GetDiffViewerInfo(
            ChangeInfo changeInfo, ChangeInfo changedForMoved);

        DiffViewerData GetDiffViewerInfo(
            MountPoint mount, Difference diff);

        DiffViewerData GetDiffViewerInfo(
            DiffViewEntry entry, bool bIsMovedChanged);

        DiffViewerData GetDiffViewerInfo(
            HistoryRevision leftRevision,
            HistoryRevision rightRevision,
            RepositorySpec repSpec,
            string cmPath,
            long itemId);

        /// <summary>
        /// Takes the same arguments as the mount-and-difference overload of GetDiffViewerInfo but
        /// returns the DiffViewEntry itself.
        /// </summary>
        DiffViewEntry GetCachedDiffViewEntry(
            MountPoint mount, Difference diff);

        /// <summary>
        /// Clear and SetClientDiffs take no result back, so they only change the provider's state.
        /// </summary>
        void Clear();
        void SetClientDiffs(List<ClientDiff> diffs);
    }
}
