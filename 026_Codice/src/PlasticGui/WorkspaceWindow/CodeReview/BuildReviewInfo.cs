/*
 * Builds a new ReviewInfo for a changeset or a branch, with status id 0. The title is a localized
 * "review of" text, followed by " - " and the object's comment when there is one. The assignee is
 * the user connected to the given server, unless that user owns the target, in which case it is
 * left null.
 */
using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.CodeReview
{
    public static class BuildReviewInfo
    {
        public static ReviewInfo FromChangeset(ChangesetInfo changeset, string server)
        {
            return new ReviewInfo()
            {
                RepId = changeset.RepId,
                Title = GetTitle.FromChangeset(changeset),
                StatusId = 0,
                TargetId = changeset.ChangesetId,
                TargetType = ObjectType.ChangeSet,
                Assignee = GetAssignee(changeset.Owner, server)
            };
        }

        public static ReviewInfo FromBranch(BranchInfo branch, string server)
        {
            return new ReviewInfo()
            {
                RepId = branch.RepId,
                Title = GetTitle.FromBranch(branch),
                StatusId = 0,
                TargetId = branch.Id,
                TargetType = ObjectType.Branch,
                Assignee = GetAssignee(branch.Owner, server)
            };
        }

        /// <summary>
        /// Compares the connected user's SEID on the server with the owner. If you own the target,
        /// the review has no assignee; otherwise you become the assignee.
        /// </summary>
        static SEID GetAssignee(SEID targetOwner, string server)
        {
            SEID remoteSEIDInfo = CmConnection.Get().GetRemoteSEIDForServer(server);

            if (remoteSEIDInfo.Equals(targetOwner))
                return null;

            return remoteSEIDInfo;
        }

        static class GetTitle
        {
            internal static string FromChangeset(ChangesetInfo changeset)
            {
                string result = PlasticLocalization.GetString(
                    PlasticLocalization.Name.ReviewOfChangesetTitle,
                    changeset.ChangesetId);

                // With no comment, the localized title stands alone. A comment such as "Fix crash"
                // gives "<title> - Fix crash".
                if (string.IsNullOrEmpty(changeset.Comment))
                    return result;

                return string.Format("{0} - {1}", result, changeset.Comment);
            }

            internal static string FromBranch(BranchInfo branch)
            {
                string result = PlasticLocalization.GetString(
                    PlasticLocalization.Name.ReviewOfBranchTitle,
                    branch.BranchName);

                if (string.IsNullOrEmpty(branch.Comment))
                    return result;

                return string.Format("{0} - {1}", result, branch.Comment);
            }
        }
    }
}
