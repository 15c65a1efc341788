/*
 * Applies a shelve to a partial workspace. Apply first calculates the diffs per mount and returns
 * early when there are none. Otherwise it takes a merge lock on the whole workspace, checks
 * applicability and file conflicts under a tree reader lock, checks out the conflicting files,
 * applies the shelve and finally resolves the remaining conflicts. Every error found along the way
 * is appended to the list created by the diff calculation, and that list is the result. Checkout
 * failures also remove entries from the conflict list, so files that could not be checked out are
 * never offered for resolution.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.WorkspaceServer;

using Codice.Client.BaseCommands.Config;
using Codice.Client.BaseCommands.Merge;

using Codice.Client.Commands;
using Codice.Client.Common;

using Codice.Client.GameUI;
using Codice.Client.GameUI.Checkin;
using Codice.Client.GameUI.Explorer;
using Codice.Client.GameUI.Shelve;

using Codice.Client.GameUI.Update;

namespace Codice.Client.BaseCommands
{
    public class PartialShelvesetApplyCmdImpl : CmdImpl
    {
        public PartialShelvesetApplyCmdImpl(ICmdNotifier notifier)
            : base(notifier)
        {
        }

        public List<ErrorMessage> Apply(
            WorkspaceInfo wkInfo,
            ChangesetInfo shelveInfo,
            MergeResolutionOptions mergeOptions,
            IToolLauncher xMergeLauncher,
            UpdateProgress updateProgress)
        {
            // This check runs first, so the workspace type is verified before any diff is
            // calculated.
            ApplicableWorkspaceCommandsChecker.CheckCommand(
                wkInfo, WorkspaceCommandType.Partial);

            IWorkspaceTreeHandler tree = CmConnection.Get().GetWorkspaceTreeHandler();

            List<ErrorMessage> errors;
            var diffsByMount = CalculateDiffsByMount.Calculate(
                wkInfo, shelveInfo, tree, out errors);

            // errors may already hold messages from the diff calculation; no lock has been taken
            // yet, so nothing needs releasing.
            if (diffsByMount.Count == 0)
                return errors;

            // The shelve apply locks the whole workspace in status and update
            TransactionManager.Get().LockWorkspace(
                wkInfo, LockingOperationType.Merge);

            List<GluonFileConflict> fileConflicts =
                new List<GluonFileConflict>();
            List<string> errorPathsNotToBeCheckedOut = new List<string>();

            try
            {
                // The reader lock covers only the analysis that reads the internal changes tree.
                // The inner finally releases it even if building the cache or computing conflicts
                // throws, and it is always released before checkout and apply run.
                tree.AcquireReaderLock(wkInfo);

                TreeChangedNodeCache changesTreeCache;
                List<ErrorMessage> errorsApplicability;
                try
                {
                    // Index 0 is in range because an empty diffsByMount returned above; the cache
                    // is keyed on the first mount's id.
                    changesTreeCache = TreeChangedNodeCache.Build(
                        diffsByMount[0].Mount.Id,
                        tree.UnsafeGetInternalChangesTree(wkInfo));

                    errorsApplicability = FilterNonApplicableChanges.Filter(
                        wkInfo, diffsByMount, changesTreeCache, tree);

                    errors.AddRange(errorsApplicability);

                    foreach (var diffs in diffsByMount)
                    {
                        List<string> errorPaths;
                        fileConflicts.AddRange(
                            ShelveFileConflicts.CalculateAndFilterFileConflicts(
                                diffs.Mount,
                                wkInfo,
                                diffs.Diffs,
                                changesTreeCache,
                                tree,
                                out errorPaths));

                        // The paths reported for each mount are gathered for a single checkout
                        // call, made after the reader lock is released.
                        errorPathsNotToBeCheckedOut.AddRange(errorPaths);
                    }
                }
                finally
                {
                    tree.ReleaseReaderLock(wkInfo);
                }

                IOperationsHandler opsHandler =
                    CmConnection.Get().GetOperationsHandler();

                List<ItemError> checkoutErrors =
                    ShelveFileConflicts.CheckOutFileConflicts(
                        errorPathsNotToBeCheckedOut, opsHandler);

                // This must run before ResolveFileConflicts, because it removes from fileConflicts
                // the entries whose checkout failed.
                ProcessAndFilterCheckoutErrors(
                    wkInfo, checkoutErrors, errors, fileConflicts);

                List<ErrorMessage> applyErrors = ApplyPartialShelve.Apply(
                    wkInfo, diffsByMount, updateProgress, tree, opsHandler);

                errors.AddRange(applyErrors);

                var fileTypeChecker =
                    new FileTypeChecker(GlobalConfig.Instance, wkInfo, true);

                // Conflict resolution adds nothing to the returned list; only the errors gathered
                // earlier are reported.
                ShelveFileConflicts.ResolveFileConflicts(
                    wkInfo, fileConflicts, fileTypeChecker, xMergeLauncher, mergeOptions);

                return errors;
            }
            finally
            {
                // Unlock the status and update
                TransactionManager.Get().UnlockWorkspace(wkInfo);
            }
        }

        /// <summary>
        /// Turns each checkout failure into an ErrorMessage with a workspace-relative path and
        /// drops the matching conflicts. The failure paths are client paths, so they are converted
        /// to CM paths before being compared with GluonFileConflict.CmPath.
        /// </summary>
        static void ProcessAndFilterCheckoutErrors(
            WorkspaceInfo wkInfo,
            List<ItemError> checkoutErrors,
            List<ErrorMessage> errors,
            List<GluonFileConflict> fileConflicts)
        {
            // With no checkout failures, neither errors nor fileConflicts changes.
            if (checkoutErrors.Count == 0)
                return;

            HashSet<string> processedPaths = new HashSet<string>();
            foreach (ItemError checkoutError in checkoutErrors)
            {
                errors.Add(new ErrorMessage(
                    WorkspacePath.GetWorkspaceRelativePath(
                        wkInfo.ClientPath, checkoutError.Path),
                    checkoutError.Error.Message));

                processedPaths.Add(
                    WorkspacePath.ClientToCM(
                        checkoutError.Path, wkInfo.ClientPath));
            }

            // We need to remove from conflicts the items that needed
            // a checkout so users can't choose to resolve, otherwise we'll
            // see a signature error exception.
            for (int i = fileConflicts.Count - 1; i >= 0; i--)
            {
                // The loop runs backwards so that RemoveAt never shifts an entry not yet visited.
                // With conflicts a, b and c where b failed, i=2 keeps c, i=1 removes b and i=0
                // keeps a.
                if (processedPaths.Contains(
                    fileConflicts[i].CmPath))
                    fileConflicts.RemoveAt(i);
            }
        }
    }
}
