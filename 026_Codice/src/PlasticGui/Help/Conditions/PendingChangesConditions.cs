/*
 * Builds the help conditions for the pending changes view from workspace state, the status scan,
 * pending merge links, GUI help events and view options. Get resolves the repository spec once and
 * shares it between the empty-repository and lock-rule checks. It then appends the status, merge
 * and event groups to the same list. The status and merge groups are skipped entirely when their
 * input is null. Among the pending merge links, only the one on the workspace or repository root
 * mount point is considered. A merge on a single branch is detected by comparing the branches of
 * each link's base and source changesets.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.BaseCommands;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace PlasticGui.Help.Conditions
{
    public static class PendingChangesConditions
    {
        public static List<Condition> Get(
            GuiHelpEvents events,
            WorkspaceInfo wkInfo,
            WorkspaceStatusResult status,
            IDictionary<MountPoint, IList<PendingMergeLink>> pendingMergeLinks,
            PendingMergeLink inProgressMergeLink,
            bool hasAllMergeChangesRequiredError,
            WorkspaceStatusOptions options,
            string currentFilter,
            int viewFilterItemsCount,
            IPlasticAPI api)
        {
            List<Condition> result = new List<Condition>();

            // Resolved eagerly, outside any condition delegate, so a failure here stops the whole
            // list from being built.
            RepositorySpec repSpec = api.GetRepositorySpec(wkInfo);

            SecureCondition.Add(
                "pendingchanges-merge-in-progress",
                () => MergeInProgressCondition.Evaluate(
                    inProgressMergeLink),
                result);

            SecureCondition.Add(
                "repository-empty",
                () => IsEmptyRepositoryCondition.Evaluate(
                    wkInfo,
                    repSpec,
                    api),
                result);

            SecureCondition.Add(
                "filter-enabled",
                () => !string.IsNullOrEmpty(currentFilter),
                result);

            SecureCondition.Add(
                "view-filter-items-count",
                () => viewFilterItemsCount,
                result);

            SecureCondition.Add(
                "pendingchanges-option-checkouts",
                () => AreFindCheckoutOptionsApplied(options),
                result);

            SecureCondition.Add(
                "pendingchanges-option-localchanges",
                () => AreFindLocalChangesOptionsApplied(options),
                result);

            SecureCondition.Add("lockrules",
                () => HasLockRulesCondition.Evaluate(
                    repSpec, api),
                result);

            // With a null status, none of the status-based conditions are added at all, instead of
            // being added as false or zero.
            AddConditionsFromStatus(
                status,
                result);

            AddConditionsFromMerge(
                wkInfo,
                pendingMergeLinks,
                hasAllMergeChangesRequiredError,
                result,
                api);

            // Captures the current UTC time once, so the Unity and Visual Studio checks all
            // evaluate against the same moment.
            AddConditionsFromEvents(
                events,
                wkInfo.ClientPath,
                DateTime.UtcNow,
                result);

            return result;
        }

        /// <summary>
        /// Files and directories are split by IsDirectory over the same locally-moved category, so
        /// a moved item is counted by exactly one of these two checks.
        /// </summary>
        internal static bool HasLocallyMovedFiles(
            List<ChangeInfo> changes)
        {
            return changes.Any(
                change => IsLocallyMovedFile(change));
        }

        internal static bool HasLocallyMovedDirectories(
            List<ChangeInfo> changes)
        {
            return changes.Any(
                change => IsLocallyMovedDirectory(change));
        }

        internal static bool HasLocallyDeletedItem(
            List<ChangeInfo> changes)
        {
            return changes.Any(change =>
                change.ChangeTypes.ContainsAny(ChangeTypes.LocallyDeleted));
        }

        /// <summary>
        /// An item flagged as either private or ignored is counted once, because ContainsAny
        /// matches any bit of the combined mask.
        /// </summary>
        internal static int GetPrivateItemsCount(
            List<ChangeInfo> changes)
        {
            return changes.Where(change =>
                change.ChangeTypes.ContainsAny(ChangeTypes.Private | ChangeTypes.Ignored))
                .Count();
        }

        static bool IsLocallyMovedDirectory(ChangeInfo change)
        {
            return ChangeTypesClassifier.IsInLocallyMovedCategory(
                change.ChangeTypes) && change.IsDirectory;
        }

        static void AddConditionsFromStatus(
            WorkspaceStatusResult status,
            List<Condition> result)
        {
            if (status == null)
                return;

            // Uses the full list of changes from the status scan, not the count after the view
            // filter, which is reported separately as view-filter-items-count.
            SecureCondition.Add(
                "view-items-count",
                () => status.Changes.Count, result);

            SecureCondition.Add(
                "pendingchanges-with-dotprivates",
                () => HasRenamedPrivateItemsCondition.Evaluate(status),
                result);

            SecureCondition.Add(
                "pendingchanges-with-locally-deleted-items",
                () => HasLocallyDeletedItem(status.Changes),
                result);

            SecureCondition.Add("pendingchanges-with-locally-moved-files",
                () => HasLocallyMovedFiles(status.Changes), result);

            SecureCondition.Add("pendingchanges-with-locally-moved-directories",
                () => HasLocallyMovedDirectories(status.Changes), result);

            SecureCondition.Add("pendingchanges-privates-count",
                () => GetPrivateItemsCount(status.Changes), result);

            SecureCondition.Add(
                "pendingchanges-time",
                () => status.ExecutionTimes.Total, result);

            SecureCondition.Add(
                "pendingchanges-moved-calculation-time",
                () => status.ExecutionTimes.ProcessingMoved, result);
        }

        /// <summary>
        /// A bit test on the options flags, true when the FindAllControlledChanges bit is set
        /// regardless of other options.
        /// </summary>
        internal static bool AreFindCheckoutOptionsApplied(
            WorkspaceStatusOptions options)
        {
            return (options & WorkspaceStatusOptions.FindAllControlledChanges) != 0;
        }

        static void AddConditionsFromMerge(
            WorkspaceInfo wkInfo,
            IDictionary<MountPoint, IList<PendingMergeLink>> pendingMergeLinks,
            bool hasAllMergeChangesRequiredError,
            List<Condition> result,
            IPlasticAPI api)
        {
            // Without a merge-link dictionary, no merge conditions are added.
            if (pendingMergeLinks == null)
                return;

            // Computed once. The three conditions below use && so that the API lookups only run
            // when a root merge is in progress.
            bool isMergeInProgress = IsMergeInProgress(pendingMergeLinks);

            SecureCondition.Add("pending-merge-links",
                () => isMergeInProgress, result);

            SecureCondition.Add("pendingchanges-with-merged-items",
                () => isMergeInProgress && api.HasWorkspaceMergeChanges(wkInfo), result);

            SecureCondition.Add("pendingchanges-allmergechanges-required",
                () => isMergeInProgress && hasAllMergeChangesRequiredError, result);

            SecureCondition.Add("merge-on-singlebranch",
                () => isMergeInProgress && HasMergeOnSingleBranch(pendingMergeLinks, api), result);
        }

        /// <summary>
        /// Same bit test as the checkout option, applied to the FindAllLocalChanges bit.
        /// </summary>
        internal static bool AreFindLocalChangesOptionsApplied(
            WorkspaceStatusOptions options)
        {
            return (options & WorkspaceStatusOptions.FindAllLocalChanges) != 0;
        }

        /// <summary>
        /// All five conditions read the same event store, workspace path and timestamp. The IDE
        /// checks are delegated to UnityConditions and VisualStudioConditions.
        /// </summary>
        static void AddConditionsFromEvents(
            GuiHelpEvents events,
            string wkPath,
            DateTime now,
            List<Condition> result)
        {
            SecureCondition.Add(
                "pendingchanges-checkins-count",
                () => events.GetEventCount("pendingchanges-checkin"),
                result);

            SecureCondition.Add(
                "workspace-unity",
                () => UnityConditions.IsUnityWorkspace(wkPath, events, now),
                result);

            SecureCondition.Add(
                "ignorerules-unity",
                () => UnityConditions.AreAllIgnoredRulesDefined(wkPath, events, now),
                result);

            SecureCondition.Add(
                "workspace-visualstudio",
                () => VisualStudioConditions.IsVisualStudioWorkspace(wkPath, events, now),
                result);

            SecureCondition.Add(
                "ignorerules-visualstudio",
                () => VisualStudioConditions.AreAllIgnoredRulesDefined(wkPath, events, now),
                result);
        }

        /// <summary>
        /// A merge counts as in progress only when a root mount point has at least one pending
        /// link. An entry with an empty list does not count.
        /// </summary>
        static bool IsMergeInProgress(IDictionary<MountPoint, IList<PendingMergeLink>> pendingMergeLinks)
        {
            RootPendingMergeLinks rootPendingMergeLinks = GetRootPendingMergeLinks(pendingMergeLinks);

            return rootPendingMergeLinks != null && rootPendingMergeLinks.Links.Count > 0;
        }

        static bool IsLocallyMovedFile(ChangeInfo change)
        {
            return ChangeTypesClassifier.IsInLocallyMovedCategory(
                change.ChangeTypes) && !change.IsDirectory;
        }

        /// <summary>
        /// Returns true as soon as any root link is a single-branch merge, and false when there are
        /// no root links.
        /// </summary>
        static bool HasMergeOnSingleBranch(
            IDictionary<MountPoint, IList<PendingMergeLink>> pendingMergeLinks,
            IPlasticAPI api)
        {
            RootPendingMergeLinks rootPendingMergeLinks = GetRootPendingMergeLinks(pendingMergeLinks);

            if (rootPendingMergeLinks == null || rootPendingMergeLinks.Links.Count == 0)
                return false;

            foreach(PendingMergeLink link in rootPendingMergeLinks.Links)
            {
                if (IsSingleBranchMerge(rootPendingMergeLinks.RepSpec, link, api))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Takes the first dictionary entry whose mount point is the workspace root or a root. With
        /// several matches, the dictionary's enumeration order decides which one is used, and with
        /// none the result is null.
        /// </summary>
        static RootPendingMergeLinks GetRootPendingMergeLinks(
            IDictionary<MountPoint, IList<PendingMergeLink>> pendingMergeLinks)
        {
            return pendingMergeLinks
                .Where(entry => entry.Key.Id.IsWorkspaceRoot || entry.Key.Id.IsRoot)
                .Select(entry => new RootPendingMergeLinks(entry.Key.RepSpec, entry.Value))
                .FirstOrDefault();
        }

        /// <summary>
        /// Pairs the root mount point's repository spec with its links, so later changeset lookups
        /// query the repository the links belong to.
        /// </summary>
        class RootPendingMergeLinks
        {
            internal readonly RepositorySpec RepSpec;
            internal readonly IList<PendingMergeLink> Links;

            internal RootPendingMergeLinks(RepositorySpec repSpec, IList<PendingMergeLink> links)
            {
                RepSpec = repSpec;
                Links = links;
            }
        }

        /// <summary>
        /// Looks up the base and source changesets in the root repository. If either is not found,
        /// the link is not treated as single-branch. When both are on the same branch id, the merge
        /// stays within one branch.
        /// </summary>
        static bool IsSingleBranchMerge(
            RepositorySpec repSpec, PendingMergeLink link, IPlasticAPI api)
        {
            ChangesetInfo baseChangesetBranch = api.GetChangesetInfoFromId(
                repSpec, link.BaseChangesetId);

            ChangesetInfo sourceChangesetBranch = api.GetChangesetInfoFromId(
                repSpec, link.SourceChangesetId);

            if (baseChangesetBranch == null || sourceChangesetBranch == null)
                return false;

            return baseChangesetBranch.BranchId == sourceChangesetBranch.BranchId;
        }
    }
}
