/*
 * Resolves the repository, branch and changeset that a workspace root or an xlink points at. An
 * xlink's repository comes from its spec, and an unresolved changeset is looked up and written
 * back into the xlink. A writable xlink under a known parent branch gets an expansion branch, and
 * that branch's changeset overrides the xlink's fixed changeset. The root target comes from the
 * workspace selector.
 */
using Codice.Client.Common;
using Codice.Client.Common.Xlinks;
using Codice.Client.Commands;
using Codice.Client.Commands.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.CM.Common.Tree;

namespace Codice.CM.WorkspaceServer.Tree.GameUI.HeadTree
{
    /// <summary>
    /// A null Branch means the target is a fixed changeset and not a branch head.
    /// </summary>
    public class TargetInfo
    {
        internal RepositoryInfo Repository;
        public BranchInfo Branch;
        public long Changeset;
    }

    public static class TargetSolver
    {
        public static TargetInfo GetXlinkTargetInfo(
            ClientXlink xlink, BranchInfo rootBranch, BranchInfo parentBranch)
        {
            TargetInfo targetInfo = new TargetInfo();

            targetInfo.Repository = RepositorySpecResolverProvider.Get().GetRepInfo(xlink.RepSpec);

            // The resolved id is stored on the caller's ClientXlink object itself, not only in the
            // returned TargetInfo.
            if (xlink.IsUnresolved)
                xlink.ChangesetId = XlinkResolver.Get().GetChangesetId(xlink, targetInfo.Repository);

            targetInfo.Branch = GetTargetBranch(xlink, rootBranch, parentBranch);

            if (targetInfo.Branch != null)
            {
                targetInfo.Changeset = targetInfo.Branch.Changeset;
                return targetInfo;
            }

            targetInfo.Changeset = xlink.ChangesetId;
            return targetInfo;
        }

        public static TargetInfo GetRootTargetInfo(WorkspaceInfo wkInfo)
        {
            ISelectorHandler selectorHandler = CmConnection.Get().GetSelectorHandler();

            TargetInfo result = new TargetInfo();

            // A missing selector throws a CmException. A selector without a target repository
            // makes the method return null, which callers treat as no head tree.
            WorkspaceSelector selector = selectorHandler.GetSelector(wkInfo, true);

            if (selector == null)
                throw new CmException("MSG_NO_SELECTOR", wkInfo.ClientPath);

            result.Repository = selectorHandler.GetTargetRepInfo(selector);

            if (result.Repository == null)
                return null;

            result.Branch = selectorHandler.GetTargetBranchInfo(selector);
            // For a branch target the branch's Changeset is used; otherwise the selector's own
            // changeset is used.
            result.Changeset = result.Branch != null ?
                result.Branch.Changeset : selectorHandler.GetTargetChangeset(selector);
            return result;
        }

        static BranchInfo GetTargetBranch(ClientXlink xlink,
            BranchInfo rootBranch, BranchInfo parentBranch)
        {
            // A read-only xlink, or one whose parent branch is unknown, gets no branch, so its
            // target stays at the xlink's changeset.
            if (parentBranch == null || !xlink.Writable)
                return null;

            return ClientXlinkBranchExpander.GetXlinkExpansionBranchInfo(
                    null,
                    xlink,
                    rootBranch,
                    parentBranch,
                    false,
                    null);
        }
    }
}
