/*
 * Returns a merge difference's changeset as text. It uses the revision's changeset when revision
 * info exists; otherwise, for an xlink difference, the resolved changeset id, or the xlink's
 * changeset GUID if resolving throws. Any other difference yields an empty string.
 */
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Merge.ApplyMergeOperations
{
    internal static class GetDiffChangeset
    {
        internal static string Get(Difference diff, RepositorySpec repSpec)
        {
            if (diff.RevInfo != null)
                return diff.RevInfo.Changeset.ToString();

            return GetXlinkChangeset(diff as DiffXlinkChanged, repSpec);
        }

        static string GetXlinkChangeset(DiffXlinkChanged diff, RepositorySpec repSpec)
        {
            if (diff == null)
                return string.Empty;

            try
            {
                return
                    Client.Common.Xlinks.XlinkResolver.Get().
                    GetChangesetId(diff.Xlink, repSpec).ToString();
            }
            catch
            {
                return diff.Xlink.ChangesetGuid.ToString();
            }
        }
    }
}
