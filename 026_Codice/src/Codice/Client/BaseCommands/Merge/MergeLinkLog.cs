/*
 * Builds a one-line log description of a pending merge link on a mount point. A null link gives
 * "No merge info".
 */
using Codice.Client.Commands;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Merge
{
    class MergeLinkLog
    {
        internal static string Get(MountPoint mount, PendingMergeLink mergeLink)
        {
            if (mergeLink == null)
            {
                return "No merge info";
            }

            // A base changeset id of -1 means no base is shown. For example, source 12 with base
            // -1 gives "type {MergeType} from 12 on rep:{RepSpec}", while base 7 adds " base 7"
            // after the 12.
            if (mergeLink.BaseChangesetId == -1)
            {
                return string.Format(
                    MERGELOG_FORMAT, mergeLink.MergeType,
                    mergeLink.SourceChangesetId, mount.RepSpec);
            }

            return string.Format(
                MERGEBASELOG_FORMAT, mergeLink.MergeType, mergeLink.SourceChangesetId,
                mergeLink.BaseChangesetId, mount.RepSpec);
        }

        const string MERGELOG_FORMAT = "type {0} from {1} on rep:{2}";
        const string MERGEBASELOG_FORMAT = "type {0} from {1} base {2} on rep:{3}";
    }
}
