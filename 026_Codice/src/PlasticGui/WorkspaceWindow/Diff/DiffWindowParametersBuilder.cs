/*
 * Builds diff window parameters for a branch, a changeset, a shelve, a pair of changesets or a
 * pair of labels. Every overload formats a spec string such as "cs:12" for the title. Metadata and
 * comment are taken from the object shown (for pairs, the destination). Pairs are first put in
 * time order so the older object is always the source.
 */
using System;

using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public static class DiffWindowParametersBuilder
    {
        public static DiffWindowParameters Build(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            IRegisterDiffWindows workspaceWindow,
            BranchInfo branchInfo)
        {
            // The branch spec shown in the title, e.g. branch "/main" gives "br:/main".
            string spec = "br:" + branchInfo.BranchName;

            return new DiffWindowParameters(
                wkInfo, repSpec, workspaceWindow,
                branchInfo, null,
                GetTitle(spec),
                GetMetadata(repSpec.Server, branchInfo, spec),
                GetComment(branchInfo));
        }

        public static DiffWindowParameters Build(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            IRegisterDiffWindows workspaceWindow,
            ChangesetInfo csetInfo)
        {
            string spec = "cs:" + csetInfo.ChangesetId;

            return new DiffWindowParameters(
                wkInfo, repSpec, workspaceWindow,
                csetInfo, null,
                GetTitle(spec),
                GetMetadata(repSpec.Server, csetInfo, spec),
                GetComment(csetInfo));
        }

        public static DiffWindowParameters Build(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            IRegisterDiffWindows workspaceWindow,
            ChangesetInfo srcCsetInfo, ChangesetInfo dstCsetInfo)
        {
            // Swaps the pair when the first changeset is newer, so the older one becomes the
            // source and the title reads older to newer.
            if (NeedsToRevertChangesetDiffOrder(srcCsetInfo, dstCsetInfo))
            {
                ChangesetInfo temp = srcCsetInfo;
                srcCsetInfo = dstCsetInfo;
                dstCsetInfo = temp;
            }

            string spec1 = "cs:" + srcCsetInfo.ChangesetId;
            string spec2 = "cs:" + dstCsetInfo.ChangesetId;

            return new DiffWindowParameters(
                wkInfo, repSpec, workspaceWindow,
                srcCsetInfo, dstCsetInfo,
                GetTitle(spec1, spec2),
                GetMetadata(repSpec.Server, dstCsetInfo, spec2),
                GetComment(dstCsetInfo));
        }

        public static DiffWindowParameters BuildFromShelve(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            IRegisterDiffWindows workspaceWindow,
            ChangesetInfo shelveInfo)
        {
            // The shelve spec drops the sign of the id, so an id of -7 and an id of 7 both give
            // "sh:7".
            string spec = "sh:" + Math.Abs(shelveInfo.ChangesetId);

            return new DiffWindowParameters(
                wkInfo, repSpec, workspaceWindow,
                shelveInfo, null,
                GetTitle(spec),
                GetMetadata(repSpec.Server, shelveInfo, spec),
                GetComment(shelveInfo));
        }

        public static DiffWindowParameters Build(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            IRegisterDiffWindows workspaceWindow,
            MarkerInfo srcLbInfo, MarkerInfo dstLbInfo)
        {
            // Labels are put in time order the same way as changesets, with the label's changeset
            // number breaking ties.
            if (NeedsToRevertLabelDiffOrder(srcLbInfo, dstLbInfo))
            {
                MarkerInfo temp = srcLbInfo;
                srcLbInfo = dstLbInfo;
                dstLbInfo = temp;
            }

            string spec1 = "lb:" + srcLbInfo.Name;
            string spec2 = "lb:" + dstLbInfo.Name;

            // The labels are resolved to the changesets they point at, and those changesets become
            // the source and destination objects. If a spec does not resolve to a ChangesetInfo,
            // the cast leaves that object null.
            SpecResolver resolver = new SpecResolver();

            ChangesetSpec csetSpec1 = new ChangesetSpec();
            csetSpec1.csNumber = srcLbInfo.Changeset;
            csetSpec1.repSpec = repSpec;

            ChangesetSpec csetSpec2 = new ChangesetSpec();
            csetSpec2.csNumber = dstLbInfo.Changeset;
            csetSpec2.repSpec = repSpec;

            ChangesetInfo srcCsetInfo = resolver.GetObjectInfoFromSpec(csetSpec1)
                as ChangesetInfo;
            ChangesetInfo dstCsetInfo = resolver.GetObjectInfoFromSpec(csetSpec2)
                as ChangesetInfo;

            return new DiffWindowParameters(
                wkInfo, repSpec, workspaceWindow,
                srcCsetInfo, dstCsetInfo,
                GetTitle(spec1, spec2),
                GetMetadata(repSpec.Server, dstLbInfo, spec2),
                GetComment(dstLbInfo));
        }

        public static string GetTitle(string spec)
        {
            return string.Format(
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffWindowTitle),
                spec);
        }

        public static string GetTitle(string sourceSpec, string destinationSpec)
        {
            return string.Format(
                PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetsDiffWindowTitle),
                sourceSpec, destinationSpec);
        }

        /// <summary>
        /// Fills the localized details format with the owner's user name on the given server and
        /// the short date of the object's local timestamp.
        /// </summary>
        public static string GetMetadata(
            string server, RepObjectInfo info, string spec)
        {
            return string.Format(
                PlasticLocalization.GetString(PlasticLocalization.Name.BrExTooltipDetails),
                Plastic.API.GetUserName(server, info.Owner),
                info.LocalTimeStamp.ToShortDateString());
        }

        public static string GetComment(RepObjectInfo info)
        {
            // A missing comment becomes an empty string, so callers never receive null.
            return info.Comment ?? string.Empty;
        }

        /// <summary>
        /// Returns true when the first changeset is later than the second. On equal timestamps the
        /// higher id counts as later, e.g. ids 15 and 12 with the same time give true, so 12
        /// becomes the source.
        /// </summary>
        public static bool NeedsToRevertChangesetDiffOrder(
            ChangesetInfo cset1, ChangesetInfo cset2)
        {
            if (cset1.LocalTimeStamp > cset2.LocalTimeStamp)
                return true;

            if (cset1.LocalTimeStamp < cset2.LocalTimeStamp)
                return false;

            return cset1.ChangesetId > cset2.ChangesetId;
        }

        /// <summary>
        /// Same ordering rule for labels, with the label's changeset number breaking ties on equal
        /// timestamps.
        /// </summary>
        public static bool NeedsToRevertLabelDiffOrder(
            MarkerInfo lb1, MarkerInfo lb2)
        {
            if (lb1.LocalTimeStamp > lb2.LocalTimeStamp)
                return true;

            if (lb1.LocalTimeStamp < lb2.LocalTimeStamp)
                return false;

            return lb1.Changeset > lb2.Changeset;
        }
    }
}
