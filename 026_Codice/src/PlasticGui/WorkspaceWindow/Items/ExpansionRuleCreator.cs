/*
 * Builds the default expansion rule for a changeset. It finds the branch being worked on at the
 * mount point covering a path, looks up the changeset's branch, and pairs the two as source and
 * destination. When the changeset's branch is the main branch of its repository, the rule instead
 * pairs the main branches of the two repositories and flags that case. ExpansionRuleData carries
 * the result.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Items
{
    public class ExpansionRuleData
    {
        public BranchInfo SourceBranch;
        public BranchInfo DestinationBranch;
        public bool IsUserDefined;
        public bool IsMainMainRuleCreated;
    }

    public static class ExpansionRuleCreator
    {
        public static ExpansionRuleData CreateDefaultRule(
            WorkspaceInfo wkInfo,
            RepositoryInfo targetRepInfo,
            ChangesetInfo changeset,
            string parentPath)
        {
            RepositoryInfo workingRepInfo;
            BranchInfo workingBranch = WorkingBranch.GetWorkingBranch(
                wkInfo, parentPath, out workingRepInfo);

            // No mount point, no resolvable repository or no working branch yields no rule.
            if (workingBranch == null)
                return null;

            BranchInfo targetBranch = BranchCache.GetBranch(
                targetRepInfo, changeset.BranchId);

            return CreateDefaultRule(
                targetRepInfo,
                workingRepInfo,
                targetBranch,
                workingBranch);
        }

        static ExpansionRuleData CreateDefaultRule(
            RepositoryInfo targetRepInfo,
            RepositoryInfo workingRepInfo,
            BranchInfo targetBranch,
            BranchInfo workingBranch)
        {
            BranchInfo targetBranchMain = GetMainBranch(targetRepInfo);

            // Branches are compared by GUID. Off the target's main branch the rule runs from the
            // working branch to the changeset's branch; on it, the rule runs from the working
            // repository's main branch to the target main branch, with IsMainMainRuleCreated set.
            if (targetBranch.GUID != targetBranchMain.GUID)
            {
                return CreateRule(workingBranch, targetBranch, false);
            }

            return CreateRule(
                GetMainBranch(workingRepInfo), targetBranchMain, true);
        }

        static ExpansionRuleData CreateRule(BranchInfo source,
            BranchInfo destination, bool isMainMainRuleCreated)
        {
            // Every rule built here is marked as user defined.
            return new ExpansionRuleData()
            {
                SourceBranch = source,
                DestinationBranch = destination,
                IsMainMainRuleCreated = isMainMainRuleCreated,
                IsUserDefined = true
            };
        }

        static BranchInfo GetMainBranch(RepositoryInfo repInfo)
        {
            return Codice.Client.Common.CmConnection.Get().GetBranchHandler(repInfo.Server)
                .GetMainBranch(repInfo.Id);
        }

        static class WorkingBranch
        {
            internal static BranchInfo GetWorkingBranch(
                WorkspaceInfo wkInfo,
                string path,
                out RepositoryInfo workingRepInfo)
            {
                IWorkspaceTreeHandler wkTreeHandler =
                    Codice.Client.Common.CmConnection.Get().GetWorkspaceTreeHandler();

                MountPointWithPath mount =
                    wkTreeHandler.GetMountPointFromPath(path);

                // The out repository is set before each return, and it is null when no mount
                // covers the path.
                if (mount == null)
                {
                    workingRepInfo = null;
                    return null;
                }

                workingRepInfo = RepositorySpecResolverProvider.Get().GetRepInfo(mount.RepSpec);
                if (workingRepInfo == null)
                    return null;

                BranchInfo wkBranch =
                    wkTreeHandler.TryGetWorkingBranch(wkInfo, mount);

                // When the handler gives no working branch, the branch is taken from the changeset
                // loaded in the mount.
                if (wkBranch != null)
                    return wkBranch;

                return GetBranchFromWorkingLabel(wkInfo, workingRepInfo,
                    mount, wkTreeHandler);
            }

            static BranchInfo GetBranchFromWorkingLabel(
                WorkspaceInfo wkInfo,
                RepositoryInfo repInfo,
                MountPointWithPath mount,
                IWorkspaceTreeHandler wkTreeHandler)
            {
                // Reads the changeset loaded for the mount and resolves the branch it belongs to;
                // the result is null when that lookup fails.
                long loadedChangeset =
                    wkTreeHandler
                    .GetLoadedChangeset(
                        wkInfo, mount);

                BranchInfo workItemBranch =
                    ChangesetBranchResolver.GetChangesetBranchInfo(repInfo, loadedChangeset);

                if (workItemBranch == null)
                    return null;

                return workItemBranch;
            }
        }
    }
}
