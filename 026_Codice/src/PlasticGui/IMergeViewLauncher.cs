/*
 * Starts a merge from an object with a merge type, optionally with a ShowIncomingChangesFrom
 * setting. It can also merge an interval, bounded by an object and an ancestor changeset.
 */
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Merge;

namespace PlasticGui
{
    public interface IMergeViewLauncher
    {
        void MergeFrom(
            ObjectInfo objectInfo,
            EnumMergeType mergeType);

        void MergeFrom(
            ObjectInfo objectInfo,
            EnumMergeType mergeType,
            ShowIncomingChangesFrom from);

        void MergeFromInterval(
            ObjectInfo objectInfo,
            ObjectInfo ancestorChangesetInfo,
            EnumMergeType mergeType);
    }
}
