/*
 * Exposes a wide set of version-control client operations (checkout, checkin, shelve, update,
 * branch switching, diff, annotate, history, repositories, branches, labels, attributes, triggers,
 * secured paths, code reviews) behind one class. Each call either builds a short-lived command
 * object, handing it the notifier stored by SetNotifier, or goes straight to a server-side handler
 * from CmConnection.Get(). The notifier is the state these calls share, and each command reads it
 * when it is constructed, so SetNotifier has to run before the calls whose output it should
 * receive. Private helpers assemble item histories, decide whether an update-to-latest must become
 * a branch switch, and walk trees to collect xlinks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Selectors;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;
using Codice.CM.Client.Differences;

using Codice.Client.Common;
using Codice.Client.Common.Connection;
using Codice.Client.Common.Specs.Generators;

using Codice.Client.BaseCommands.Acl;
using Codice.Client.BaseCommands.CheckIn;
using Codice.Client.BaseCommands.Config;
using Codice.Client.BaseCommands.Download;
using Codice.Client.BaseCommands.Ls;
using Codice.Client.BaseCommands.Merge;

using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.GameUI.Update;

using Codice.CM.WorkspaceServer;

using Codice.LogWrapper;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Implements IBaseCommands on top of CmdImpl. Each method resolves its own handlers or command
    /// objects per call rather than caching them, so the only per-instance input to commands is the
    /// inherited mCmdNotifier.
    /// </summary>
    public class BaseCommandsImpl : CmdImpl, IBaseCommands
    {
        /// <summary>
        /// Starts with a null notifier passed to the base; commands built before SetNotifier is
        /// called receive that null value.
        /// </summary>
        public BaseCommandsImpl() : base(null)
        {
        }

        /// <summary>
        /// Stores the notifier that every later command object created here is constructed with;
        /// commands already created keep whatever notifier they were given.
        /// </summary>
        public void SetNotifier(ICmdNotifier notifier)
        {
            mCmdNotifier = notifier;
        }

        /// <summary>
        /// Resolves the client language and applies it to the command localization; any exception
        /// from either step is caught, so startup continues with whatever language was already in
        /// effect.
        /// </summary>
        public void InitLocalization()
        {
            string sGUILanguage = null;
            try
            {
                sGUILanguage = GetClientLanguage.ToUse();

                BaseCommandsLocalization.SetLanguage(sGUILanguage);
            }
            catch (Exception)
            {
                sGUILanguage = string.Empty;
            }
        }

        /// <summary>
        /// Registers the client handlers through ClientHandlers.Register; this is a setup step
        /// meant to run before commands that depend on those handlers.
        /// </summary>
        public void InitClientHandlers()
        {
            ClientHandlers.Register();
        }

        /// <summary>
        /// Switches on the assembly resolver; like the other Init methods this is a one-time setup
        /// call with no result.
        /// </summary>
        public void InitAssemblyResolver()
        {
            AssemblyResolver.Enabled();
        }

        /// <summary>
        /// Shortest checkout overload: no explicit author, and the symlink flag is forwarded to the
        /// next overload to be turned into CheckoutModifiers.
        /// </summary>
        public WkCheckoutResult CheckOut(string[] paths, bool processSymlinks)
        {
            return CheckOut(paths, null, processSymlinks);
        }

        /// <summary>
        /// Maps the boolean to modifiers: true gives CheckoutModifiers.ProcessSymlinks, false gives
        /// CheckoutModifiers.None, then delegates to the modifiers overload.
        /// </summary>
        public WkCheckoutResult CheckOut(
            string[] paths, SEID author, bool bProcessSymlinks)
        {
            CheckoutModifiers checkoutModifiers = bProcessSymlinks ?
                CheckoutModifiers.ProcessSymlinks : CheckoutModifiers.None;

            return CheckOut(paths, author, checkoutModifiers);
        }

        /// <summary>
        /// Checkout with explicit modifiers but a null author, for callers that do not name one.
        /// </summary>
        public WkCheckoutResult CheckOut(
            string[] paths, CheckoutModifiers options)
        {
            return CheckOut(paths, null, options);
        }

        /// <summary>
        /// All checkout overloads end here; a new CheckoutCmdImpl is built per call with the
        /// current notifier and receives paths, author and modifiers unchanged.
        /// </summary>
        public WkCheckoutResult CheckOut(
            string[] paths, SEID author, CheckoutModifiers options)
        {
            CheckoutCmdImpl checkoutCmd = new CheckoutCmdImpl(
                mCmdNotifier);

            return checkoutCmd.CheckOut(
                paths, author, options);
        }

        /// <summary>
        /// Runs a full checkin through a fresh CheckinOperation; the result object reports the
        /// outcome rather than this method interpreting it.
        /// </summary>
        public CheckinResult CheckIn(
            CheckinParams checkInParams)
        {
            CheckinOperation checkInOperation = new CheckinOperation(
                mCmdNotifier);

            return checkInOperation.Run(checkInParams);
        }

        /// <summary>
        /// Returns an unstarted CheckinOperation bound to the current notifier, so the caller can
        /// drive it in steps instead of using the one-shot CheckIn.
        /// </summary>
        public ICheckinOperation CreateCheckInOperation()
        {
            return new CheckinOperation(mCmdNotifier);
        }

        /// <summary>
        /// Shelving reuses CheckinParams; ShelvesetCommon performs the operation with the current
        /// notifier.
        /// </summary>
        public CheckinResult Shelve(CheckinParams checkInParams)
        {
            return ShelvesetCommon.RunShelveOperation(checkInParams, mCmdNotifier);
        }

        /// <summary>
        /// Deletes the shelve with the given id in the repository; the boolean from
        /// ShelvesetCommon.Delete is returned unchanged.
        /// </summary>
        public bool DeleteShelve(
            RepositoryInfo repInfo,
            long shelveId)
        {
            return ShelvesetCommon.Delete(repInfo, shelveId);
        }

        /// <summary>
        /// Writes the revision's data to the file named by path itself. When repSpec is null it is
        /// derived from the repository that owns that path; if no repository owns it, repSpec stays
        /// null and is still passed on.
        /// </summary>
        public void GetRevision(
            RepositorySpec repSpec, string path, RevisionInfo revInfo)
        {
            IWorkspaceTreeHandler wkTreeHandler =
                CmConnection.Get().GetWorkspaceTreeHandler();

            // Only a missing repSpec triggers the path lookup; a supplied one is trusted as is.
            if (repSpec == null)
            {
                RepositoryInfo repInfo =
                    wkTreeHandler.GetRepositoryFromPath(
                        Platform.GetPath(path));

                // A path outside any repository yields a null repInfo, and the conditional keeps
                // that from dereferencing it.
                repSpec = repInfo == null ? null : repInfo.GetRepSpec();
            }

            GetRevisionDataToFile(repSpec, revInfo, path);
        }

        /// <summary>
        /// Returns null instead of calling the server when repInfo is null or revId is negative;
        /// zero is still sent as a valid id.
        /// </summary>
        public RevisionInfo GetRevision(RepositoryInfo repInfo, long revId)
        {
            if (repInfo == null || revId < 0)
                return null;

            // The item handler is picked by the repository's server, and the lookup uses the
            // repository id plus revision id.
            return CmConnection.Get().GetItemHandler(repInfo.Server).GetRevisionInfo(
                repInfo.Id, revId);
        }

        /// <summary>
        /// Delegates to RevertCmdImpl with both the workspace-side and repository-side revision
        /// info and the spec text, unchanged.
        /// </summary>
        public void Revert(
            string path,
            WorkspaceInfo wkInfo,
            RevisionInfo wkRevInfo,
            RevisionInfo cmRevInfo,
            string spec)
        {
            RevertCmdImpl revertCmd = new RevertCmdImpl(mCmdNotifier);
            revertCmd.Revert(path, wkInfo, wkRevInfo, cmRevInfo, spec);
        }

        /// <summary>
        /// Finds the workspace that contains restorePath (resolving symlinks through the default
        /// GetWorkspaceFromPath) and undeletes the revision into it.
        /// </summary>
        public void UndeleteRevision(RepositorySpec repSpec, RevSpec revSpec, string restorePath)
        {
            WorkspaceInfo wkInfo = GetWorkspaceFromPath(restorePath);
            UndeleteCmdImpl undeleteCmd = new UndeleteCmdImpl(mCmdNotifier);
            undeleteCmd.Undelete(repSpec, wkInfo, revSpec, restorePath);
        }

        /// <summary>
        /// Decides whether an update may proceed with pending changes. The questioners and shelve
        /// operations let the pending-changes helper ask the user or shelve first; the string key
        /// names the message used when the update is refused.
        /// </summary>
        public bool PendingChangesAllowsUpdate(
            WorkspaceInfo wkInfo,
            UpdateFlags updFlags,
            IContinueWithPendingChangesQuestioner questioner,
            IShelvePendingChangesQuestioner shelveQuestioner,
            IShelveBeforeSwitchOperations shelveOperations,
            IProgressNotifier progressNotifier)
        {
            PendingChangesBeforeSwitch pendingChangesBeforeSwitch =
                PendingChangesBeforeSwitch.Instance(
                    "CANNOT_UPDATE_WITH_PENDING_CHANGES",
                    updFlags,
                    questioner,
                    shelveQuestioner,
                    shelveOperations,
                    progressNotifier,
                    mCmdNotifier);

            return pendingChangesBeforeSwitch.AllowOperation(wkInfo);
        }

        /// <summary>
        /// Simple update of a path; returns only the message list from the update result,
        /// discarding the rest of it.
        /// </summary>
        public IList Update(string path, UpdateFlags flags)
        {
            UpdateCmdImpl update = new UpdateCmdImpl(mCmdNotifier);
            return update.Update(path, flags).GetMessages();
        }

        /// <summary>
        /// Update driven through UpdateLauncher for the workspace that owns path. No XML output
        /// configuration and no selector are passed, unlike UpdateToLatest.
        /// </summary>
        public IUpdateResult Update(
            string path,
            string formatString,
            UpdateFlags flags,
            IRunMergeDuringUpdate controller)
        {
            WorkspaceInfo wkInfo = GetWorkspaceFromPath(path);

            UpdateLauncher updateLauncher = new UpdateLauncher(
                wkInfo,
                flags,
                mCmdNotifier);

            // The two nulls are the XML output config and the workspace selector; the controller
            // is kept so merges during update can be handled.
            return updateLauncher.Launch(
                path, formatString, null, controller, null);
        }

        /// <summary>
        /// Brings the workspace to the latest state. When the workspace selector targets the same
        /// repository as the root mount and pins a label, a changeset on a branch, or a shelve, a
        /// plain update would stay pinned, so the call becomes a switch to the branch instead;
        /// otherwise it runs a normal update.
        /// </summary>
        public IUpdateResult UpdateToLatest(
            WorkspaceInfo wkInfo,
            string formatString,
            XmlOutputConfig xmlConfig,
            UpdateFlags flags,
            IRunMergeDuringUpdate controller,
            ICmdNotifier updateNotifier)
        {
            IWorkspaceTreeHandler wt = CmConnection.Get().GetWorkspaceTreeHandler();
            // The mount point for the workspace root "/" gives the repository the workspace is
            // rooted in, used to compare with the selector's target repository.
            MountPointWithPath mount = wt.GetMountPointFromCmPath(wkInfo, "/");

            // SWITCH TO A BRANCH IN THE INVOLVED REPOSITORY IF THE SELECTOR POINTS
            // TO THE SAME REPOSITORY AND CONTAINS SPECIFIC ITEM OR BRANCH SELECTORS
            ISelectorHandler sh = CmConnection.Get().GetSelectorHandler();

            // A null selector leaves repSpec null below and skips the branch-switch path.
            WorkspaceSelector selector =
                sh.GetSelector(wkInfo, false);

            RepositorySpec repSpec =
                selector == null ? null : sh.GetTargetRepSpec(selector);

            // The && order means SwitchToBranchRequired only sees the selector once the repository
            // check has passed; with a null repSpec that check is expected to fail, so a null
            // selector never reaches the loop.
            if (mount.RepSpec.Equals(repSpec) && SwitchToBranchRequired(selector))
            {
                // Prefers the branch named in the selector; if the selector does not yield one,
                // the working branch is computed from the workspace and its root mount.
                BranchInfo branch = sh.GetTargetBranchInfo(selector);

                if (branch == null)
                    branch = WorkingBranchCalculator.GetWorkingBranch(
                        wkInfo, mount);

                // Without any branch to switch to, update-to-latest cannot continue and raises the
                // localized error.
                if (branch == null)
                    throw new CmException("UPDATE_TO_LATEST_NOT_VALID_CURRENT_BRANCH");

                // SkipCheckChanges is passed because this path was entered as an update, and the
                // questioner arguments are null, so no pending-changes prompts are raised from
                // here; both notifiers are handed over.
                SwitchToBranchCmdImpl switchToBranch = SwitchToBranchCmdImpl.Build(
                    wkInfo,
                    formatString,
                    xmlConfig,
                    flags,
                    SetSelectorFlags.SkipCheckChanges,
                    null,
                    null,
                    null,
                    null,
                    mCmdNotifier,
                    updateNotifier,
                    controller);

                // The repository info is resolved from the selector's repSpec, which equals the
                // root mount's repository at this point.
                return switchToBranch.SwitchToBranch(
                    RepositorySpecResolverProvider.Get().GetRepInfo(repSpec),
                    branch);
            }

            // Uses the update-specific notifier when given and falls back to the instance
            // notifier, so progress still reaches someone when the caller passes null.
            UpdateLauncher updateLauncher = new UpdateLauncher(
               wkInfo,
               flags,
               updateNotifier != null ? updateNotifier : mCmdNotifier);

            // The update runs from the workspace root with the selector already read, so the
            // launcher does not need to fetch it again.
            return updateLauncher.Launch(
                wkInfo.ClientPath, formatString, xmlConfig, controller, selector);
        }

        /// <summary>
        /// Scans every item selector of every repository selector and returns true at the first one
        /// that pins the workspace: a label, a branch selector with a non-empty changeset, or a
        /// shelve. For example, a branch selector naming only a branch, with empty changeset, and
        /// no label or shelve gives false.
        /// </summary>
        static bool SwitchToBranchRequired(WorkspaceSelector selector)
        {
            foreach (RepositorySelector repSelector in selector.Selectors)
            {
                foreach (ItemSelector itemSel in repSelector.items)
                {
                    if (itemSel.label != null)
                        return true;

                    // A branch selector alone does not pin; only one carrying a changeset value
                    // does.
                    if (itemSel.branch != null &&
                        !string.IsNullOrEmpty(itemSel.branch.changeset))
                        return true;

                    if (itemSel.shelve != null)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Updates only the listed paths. The UpdateProgress instance is created here and handed to
        /// the command so the errors it records can be returned after the run.
        /// </summary>
        public List<ErrorMessage> PartialUpdate(
            WorkspaceInfo wkInfo, List<string> pathsToUpdate)
        {
            UpdateProgress updateProgress = new UpdateProgress();
            PartialUpdateCmdImpl partialUpdateCmd = new PartialUpdateCmdImpl(
                mCmdNotifier, updateProgress);

            // The third argument is passed as true on every call from here.
            partialUpdateCmd.PartialUpdate(wkInfo, pathsToUpdate, true);
            return updateProgress.ErrorMessages;
        }

        /// <summary>
        /// Checks in only the given paths with the comment; the three false flags are fixed for
        /// this entry point and the out error list is filled by the command.
        /// </summary>
        public void PartialCheckin(
            WorkspaceInfo wkInfo, List<string> paths, string comment)
        {
            PartialCheckinCmdImpl partialCheckinCmd = new PartialCheckinCmdImpl(
                mCmdNotifier, wkInfo);

            List<ItemError> errorList;
            partialCheckinCmd.PartialCheckin(paths, comment, false, false, false, out errorList);
        }

        /// <summary>
        /// Computes which items are out of date without updating anything; the null second argument
        /// leaves the scope to the command's default.
        /// </summary>
        public OutOfDateItems PartialCalulateOutOfDateItems(WorkspaceInfo wkInfo)
        {
            PartialUpdateCmdImpl partialUpdateCmd = new PartialUpdateCmdImpl(
                mCmdNotifier);
            return partialUpdateCmd.GetOutOfDateItems(wkInfo, null);
        }

        /// <summary>
        /// Default form resolves symlinks in the path before looking up the tree node.
        /// </summary>
        public WorkspaceTreeNode GetWorkspaceTreeNodeFromPath(string path)
        {
            return GetWorkspaceTreeNodeFromPath(path, true);
        }

        /// <summary>
        /// When asked, the path is first resolved through Platform.GetSymLinkPath; otherwise it is
        /// passed to the tree handler as given.
        /// </summary>
        public WorkspaceTreeNode GetWorkspaceTreeNodeFromPath(string path, bool doPlatformGetSymlinkPath)
        {
            if (doPlatformGetSymlinkPath)
                path = Platform.GetSymLinkPath(path);

            return CmConnection.Get().GetWorkspaceTreeHandler().
                WkGetWorkspaceTreeNode(path);
        }

        /// <summary>
        /// Adds items through AddCmdImpl; the format strings must be set before Add runs so its
        /// output uses them, and the items checked out along the way come back in checkouts.
        /// </summary>
        public WkAddResult Add(
            string[] paths, AddOptions options,
            string outputFormat, string resultFormat,
            out IList checkouts)
        {
            AddCmdImpl add = new AddCmdImpl(mCmdNotifier);
            add.SetFormatStrings(outputFormat, resultFormat);
            return add.Add(paths, options, out checkouts);
        }

        /// <summary>
        /// Makes sure the parent directory of path is checked out before something is placed under
        /// it. For a path like /wk/src/a.cs the parent is /wk/src; if that node exists and is not
        /// checked out, it is checked out with no options. The parent path is returned in both
        /// cases.
        /// </summary>
        internal static string CheckOutParent(string path)
        {
            // Platform.GetPath normalizes the directory name before it is used as a tree lookup
            // key and as the return value.
            string parent = Platform.GetPath(Path.GetDirectoryName(path));

            WorkspaceTreeNode parentNode =
                CmConnection.Get().GetWorkspaceTreeHandler().
                    WkGetWorkspaceTreeNode(parent);

            // we assume "not checked out" <==> "private"
            if (parentNode != null && !parentNode.RevInfo.CheckedOut)
            {
                // Checks out only the parent, not recursively; OpCheckoutOptions.None is the only
                // option passed.
                WkCheckoutResult checkoutResult =
                    CmConnection.Get().GetOperationsHandler().OpCheckout(
                        new string[] { parent }, OpCheckoutOptions.None);

                // A failed after-trigger is surfaced by rethrowing the exception carried in the
                // checkout result.
                if (checkoutResult.HasTriggerFailed)
                    throw checkoutResult.AfterTriggerException;

                return parent;
            }

            return parent;
        }

        /// <summary>
        /// Returns the xlinks of the workspace as reported by the workspace tree handler.
        /// </summary>
        internal static WorkspaceXlinkList GetXLinks(WorkspaceInfo wkInfo)
        {
            return CmConnection.Get().GetWorkspaceTreeHandler().
                GetWorkspaceXlinks(wkInfo);
        }

        /// <summary>
        /// Returns the tree of controlled changes for the workspace, which HasControlledChanges
        /// treats as empty when null.
        /// </summary>
        public static TreeChangedNode GetChangesTree(WorkspaceInfo wkInfo)
        {
            return CmConnection.Get().GetWorkspaceTreeHandler().
                GetChangesTree(wkInfo);
        }

        /// <summary>
        /// Builds the changes tree for a checkin. repInfo is always set from the workspace root
        /// path first. With the Full flag the whole workspace changes tree is returned; otherwise
        /// only the checkin paths are used, recursing when the Recurse flag is set.
        /// </summary>
        public static TreeChangedNode GetChangesTree(
            WorkspaceInfo wkInfo, CheckinParams checkinParams,
            out RepositoryInfo repInfo)
        {
            bool bCheckinFull =
                CheckinGenericOperation.IsFlagActive(
                    checkinParams.flags, CheckinFlags.Full);

            IWorkspaceTreeHandler tree = CmConnection.Get().
                GetWorkspaceTreeHandler();

            repInfo = tree.GetRepositoryFromPath(wkInfo.ClientPath);

            if (bCheckinFull)
                return tree.GetChangesTree(wkInfo);

            bool bRecurse = CheckinGenericOperation.IsFlagActive(
                checkinParams.flags, CheckinFlags.Recurse);

            List<ItemError> errors;
            // The false argument is fixed here, and the per-path errors come back through the out
            // parameter.
            return tree.GetChangesTreeForPaths(
                wkInfo, checkinParams.paths, bRecurse,
                false, out errors);
        }

        /// <summary>
        /// History of an item on disk. The path is resolved through symlinks or just normalized,
        /// must exist as a file or directory, and must map to a controlled item; non-CmException
        /// failures are rewrapped with a localized message.
        /// </summary>
        public ItemHistory GetRevisionHistory(string path, bool processSymlinks)
        {
            path = processSymlinks ? Platform.GetSymLinkPath(path) : Platform.GetPath(path);
            bool bIsDir = System.IO.Directory.Exists(path);
            bool bIsFile = System.IO.File.Exists(path);

            // If the item doesn't exist on disk...
            if (!bIsDir && !bIsFile)
                throw new CmException("CMD_GENERIC_ITEMDOESNOTEXIST", path);

            try
            {
                RepositorySpec repSpec;

                // OpGetRevisionHistory also fills repSpec from the item's tree node, so the
                // history can be tied to its repository.
                HistoryBase[] histories = OpGetRevisionHistory(path, out repSpec);

                // A null history from the server is reported as a private item, the same error
                // used when no tree node exists.
                if (histories == null)
                    throw new CmException(
                        "CMD_ERROR_PRIVATE_ITEM", path);

                return RevisionHistoryImpl(histories, repSpec);
            }
            catch (Exception e)
            {
                // CmException passes through as is; any other exception becomes a plain Exception
                // whose text goes through GetCorrectExceptionMessage.
                if (e is CmException)
                    throw (CmException)e;

                throw new Exception(
                    Codice.CM.Common.Localization.GetCorrectExceptionMessage(e.Message));
            }
        }

        /// <summary>
        /// History by item id instead of path; the server is chosen from repInfo, and a null answer
        /// is reported as item not found with the id.
        /// </summary>
        public ItemHistory GetRevisionHistory(
            RepositoryInfo repInfo, long itemId)
        {
            try
            {
                HistoryBase[] histories = CmConnection.Get().
                    GetItemHandler(repInfo.Server).GetRevisionHistory(
                        repInfo.Id, itemId);

                if (histories == null)
                {
                    throw new CmException("ITEM_NOT_FOUND",
                        itemId);
                }

                return RevisionHistoryImpl(
                    histories, repInfo.GetRepSpec());
            }
            catch (Exception e)
            {
                if (e is CmException)
                    throw (CmException)e;

                throw new Exception(
                    Codice.CM.Common.Localization.GetCorrectExceptionMessage(e.Message));
            }
        }

        /// <summary>
        /// Annotation that may use a local file path and extension; all arguments are forwarded in
        /// order to a fresh AnnotateCmdImpl.
        /// </summary>
        public List<AnnotatedLine> AnnotateWithExtendedInfo(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            String extension,
            String localPath,
            String comparisonMethod,
            String encodingMethod)
        {
            AnnotateCmdImpl annotateCmd = new AnnotateCmdImpl(mCmdNotifier);

            return annotateCmd.AnnotateWithExtendedInfo(repSpec,
                revInfo,
                extension,
                localPath,
                comparisonMethod,
                encodingMethod);
        }

        /// <summary>
        /// Annotation variant with a decryptor for the content. Note the command overload takes
        /// revInfo before repSpec, the reverse of this method's parameter order.
        /// </summary>
        public List<AnnotatedLine> AnnotateWithExtendedInfo(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            String comparisonMethod,
            String encodingMethod,
            IDataDecryptor decryptor)
        {
            AnnotateCmdImpl annotateCmd = new AnnotateCmdImpl(mCmdNotifier);

            return annotateCmd.AnnotateWithExtendedInfo(revInfo,
                repSpec,
                comparisonMethod,
                encodingMethod,
                decryptor);
        }

        /// <summary>
        /// Annotation from a revision spec string; the second argument to the command is null
        /// because no RevisionInfo is available here.
        /// </summary>
        public IList AnnotateWithExtendedInfo(
            String revSpec,
            String localPath,
            bool bEnableStats,
            String comparisonMethod,
            String encodingMethod)
        {
            AnnotateCmdImpl annotateCmd = new AnnotateCmdImpl(mCmdNotifier);
            return annotateCmd.AnnotateWithExtendedInfo(
                revSpec, null, localPath, bEnableStats, comparisonMethod, encodingMethod);
        }

        /// <summary>
        /// Plain annotation returning AnnotateInfo entries; stats, comparison method and encoding
        /// are forwarded unchanged.
        /// </summary>
        public List<AnnotateInfo> Annotate(
            RevisionInfo revInfo, RepositorySpec repSpec,
            bool bEnableStats, string comparisonMethod, string encodingMethod)
        {
            AnnotateCmdImpl annotateCmd = new AnnotateCmdImpl(mCmdNotifier);

            return annotateCmd.Annotate(revInfo, repSpec,
                bEnableStats, comparisonMethod, encodingMethod);
        }

        /// <summary>
        /// Diffs two changesets by id with ExtendedMergeInfo, so merge-tracking data is included in
        /// the result.
        /// </summary>
        public List<ClientDiff> DiffChangeset(RepositoryInfo repInfo, long src, long dst)
        {
            DiffChangesetCmdImpl diffCmd = new DiffChangesetCmdImpl(mCmdNotifier);
            return diffCmd.Diff(repInfo, src, dst,
                DiffModifiers.ExtendedMergeInfo);
        }

        /// <summary>
        /// Same changeset diff but with DiffModifiers.None, leaving out merge tracking.
        /// </summary>
        public List<ClientDiff> DiffChangesetWithoutMergeTracking(
            RepositoryInfo repInfo, long src, long dst)
        {
            DiffChangesetCmdImpl diffCmd = new DiffChangesetCmdImpl(mCmdNotifier);
            return diffCmd.Diff(repInfo, src, dst, DiffModifiers.None);
        }

        /// <summary>
        /// Changeset diff scoped to a mount point instead of a whole repository, again with
        /// ExtendedMergeInfo.
        /// </summary>
        public List<ClientDiff> DiffChangeset(MountPointWithPath mount,
            long src, long dst)
        {
            DiffChangesetCmdImpl diffCmd = new DiffChangesetCmdImpl(mCmdNotifier);
            return diffCmd.Diff(mount, src, dst,
                DiffModifiers.ExtendedMergeInfo);
        }

        /// <summary>
        /// Diff driven by a spec string through the command's WebDiff path.
        /// </summary>
        public List<ClientDiff> WebDiff(RepositorySpec repSpec, string spec)
        {
            DiffChangesetCmdImpl diffCmd = new DiffChangesetCmdImpl(mCmdNotifier);
            return diffCmd.WebDiff(repSpec, spec);
        }

        /// <summary>
        /// Checks the server connection through ConnectionChecker.
        /// </summary>
        public void CheckConnection()
        {
            ConnectionChecker.CheckConnection();
        }

        /// <summary>
        /// Undoes changes for the given paths with a fresh UndoChangeCmdImpl.
        /// </summary>
        public void UndoChange(string[] paths)
        {
            UndoChangeCmdImpl undocmd = new UndoChangeCmdImpl(mCmdNotifier);
            undocmd.UndoChange(paths);
        }

        /// <summary>
        /// Undoes checkouts in one workspace; skippedLocks and flags go to the command, and a null
        /// progressNotifier is accepted by the shorter overload below.
        /// </summary>
        public void UndoCheckout(
            WorkspaceInfo wkInfo,
            IList<string> paths, IList<string> skippedLocks,
            UndoCheckoutModifiers flags,
            IProgressNotifier progressNotifier)
        {
            UndoCheckoutCmdImpl undocmd = new UndoCheckoutCmdImpl(
                wkInfo, mCmdNotifier, progressNotifier);

            undocmd.UndoCheckout(paths, skippedLocks, flags);
        }

        /// <summary>
        /// Same as above without progress reporting, passing a null progress notifier.
        /// </summary>
        public void UndoCheckout(
            WorkspaceInfo wkInfo,
            IList<string> paths, IList<string> skippedLocks,
            UndoCheckoutModifiers flags)
        {
            UndoCheckout(wkInfo, paths, skippedLocks, flags, null);
        }

        /// <summary>
        /// Moves or renames one item; options go unchanged to MoveCmdImpl.
        /// </summary>
        public void Move(string source, string destination, MoveModifiers options)
        {
            MoveCmdImpl move = new MoveCmdImpl(mCmdNotifier);
            move.Move(source, destination, options);
        }

        /// <summary>
        /// Deletes one item; the return value tells whether the item was a directory, not whether
        /// the delete succeeded.
        /// </summary>
        public bool Delete(string path, DeleteModifiers flags)
        {
            bool bWasDirectory;
            RmControlledCmdImpl.DeleteSingleItem(
                path, flags, out bWasDirectory);
            return bWasDirectory;
        }

        /// <summary>
        /// Deletes several items and returns the per-item errors collected by the command instead
        /// of stopping at the first.
        /// </summary>
        public List<ItemError> Delete(string[] paths, DeleteModifiers flags)
        {
            return RmControlledCmdImpl.Delete(paths, flags);
        }

        /// <summary>
        /// Looks for changed items under path; results reach the caller through the notifier, since
        /// nothing is returned.
        /// </summary>
        public void FindChanged(string path, FindChangedModifiers flags)
        {
            FindChangedCmdImpl findChanged = new FindChangedCmdImpl(mCmdNotifier);
            findChanged.FindChanged(path, flags);
        }

        /// <summary>
        /// Lists private items under path. The recurse flags control descent into controlled and
        /// private directories, and bCheckExcluded is passed through for the command to apply.
        /// </summary>
        public IList FindPrivate(
            string path, bool bRecurse, bool bCheckExcluded, bool bRecusePrivates)
        {
            FindPrivateCmdImpl findPrivate = new FindPrivateCmdImpl(mCmdNotifier);

            return findPrivate.FindPrivate(
                path, bRecurse, bCheckExcluded, bRecusePrivates);
        }

        /// <summary>
        /// Runs one query with workspace context and a date format for the results.
        /// </summary>
        public QueryResult FindQuery(
            WorkspaceInfo currentWk, string query, string dateformat)
        {
            FindQueryCmdImpl findQuery = new FindQueryCmdImpl(
                currentWk, mCmdNotifier, dateformat);

            return findQuery.FindQuery(query);
        }

        /// <summary>
        /// Runs a query against a repository only; workspace and date format are null.
        /// </summary>
        public QueryResult FindQuery(RepositoryInfo repInfo, string query)
        {
            FindQueryCmdImpl findQuery = new FindQueryCmdImpl(
                null, mCmdNotifier, null);

            return findQuery.FindQuery(repInfo, query);
        }

        /// <summary>
        /// Runs several queries with workspace context in one command object and returns their
        /// results as an array.
        /// </summary>
        public QueryResult[] FindQuery(WorkspaceInfo currentWk, string[] queries)
        {
            FindQueryCmdImpl findQuery = new FindQueryCmdImpl(
                currentWk, mCmdNotifier, null);

            return findQuery.FindQuery(queries);
        }

        /// <summary>
        /// Diffs a revision against its previous one by passing only the second spec, name and
        /// default path to Diff and leaving the first side null.
        /// </summary>
        public void DiffWithPrevious(string spec, string symbolicName, string defaultPath,
                                     string comparisonMethod, string textEncoding, string fileExt,
                                     RepositoryInfo currentRepInfo, WorkspaceInfo currentWkInfo,
                                     IToolLauncher xDiffLauncher, bool ShowDialog)
        {
            this.Diff(null, spec,
                      null, symbolicName,
                      null, defaultPath,
                      comparisonMethod, textEncoding, fileExt,
                      currentRepInfo, currentWkInfo, xDiffLauncher, false);
        }

        /// <summary>
        /// Turns the comparison method and encoding names into their types, then computes diff
        /// metrics between two file specs.
        /// </summary>
        public DiffMetricsData ObtainDiffMetrics(
            string filespec1, string filespec2,
            string comparisonMethod, string encoding)
        {
            ComparisonMethodTypes cmType;
            ComparisonMethod.TryGetTypeFromString(comparisonMethod, out cmType);

            System.Text.Encoding encoding2 = EncodingManager.GetEncodingFromType(encoding);

            DiffMetricsCmdImpl diffMetricsCmd = new DiffMetricsCmdImpl(mCmdNotifier);

            return diffMetricsCmd.ObtainDiffMetricsFromSpecs(
                filespec1, filespec2,
                cmType, encoding2);
        }

        /// <summary>
        /// Downloads several revisions to files. The three arrays are read together by index, so
        /// they should have the same length. Symlink content is not written as file content. After
        /// the batch, the first result with an error text is thrown as a plain Exception, so
        /// earlier files may already be written.
        /// </summary>
        public void GetRevisionDatasToFiles(
            RepositorySpec[] repSpecs, RevisionInfo[] revInfos, string[] fileNames)
        {
            GetFileCmdImpl getFileCmd = new GetFileCmdImpl(mCmdNotifier);
            getFileCmd.SetSaveSymlinkContentToFile(false);

            IList fileResults = getFileCmd.DownloadRevisionDatas(
                repSpecs, revInfos, fileNames);

            foreach (DownloadFileInfo info in fileResults)
            {
                if (!string.IsNullOrEmpty(info.error))
                {
                    throw new Exception(info.error);
                }
            }
        }

        /// <summary>
        /// Wraps a single revision into one-element arrays and reuses the batch download, including
        /// its error check.
        /// </summary>
        public void GetRevisionDataToFile(
            RepositorySpec repSpec, RevisionInfo revInfo, string fileName)
        {
            RepositorySpec[] repSpecs = new RepositorySpec[] { repSpec, };
            RevisionInfo[] revInfos = new RevisionInfo[] { revInfo, };

            GetRevisionDatasToFiles(repSpecs, revInfos, new string[]{fileName});
        }

        /// <summary>
        /// Resolves a revision spec string to RevisionInfo and downloads it to outputfile. A spec
        /// that does not resolve to a revision is handed to ExceptIncorrectSpec before the download
        /// is attempted.
        /// </summary>
        public void GetRevisionDataToFile(
            string revspec, string outputfile)
        {
            SpecGenerator specGenerator = new SpecGenerator();
            BaseRevSpec revSpec = specGenerator.GenRevSpec(false, revspec);

            SpecResolver specResolver = new SpecResolver();
            RevisionInfo revInfo = specResolver.GetObjectInfoFromSpec(
                revSpec) as RevisionInfo;

            if (revInfo == null)
                specGenerator.ExceptIncorrectSpec(revspec);

            GetRevisionDataToFile(revSpec.repSpec, revInfo, outputfile);
        }

        /// <summary>
        /// Downloads a revision using the given item handler. The command only queues the file on
        /// the downloader; DownloadAll performs the transfers, and only after it are the per-file
        /// errors known, so the error loop must come after it.
        /// </summary>
        public void DownloadRevisionToFile(
            IItemHandler itemHandler,
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string outputFilePath)
        {
            FileDownloader downloader = new FileDownloader();

            GetFileCmdImpl getFileCmd = new GetFileCmdImpl(mCmdNotifier);
            getFileCmd.SetSaveSymlinkContentToFile(false);

            getFileCmd.DownloadRevisionToFile(
                downloader, itemHandler, repSpec, revInfo, outputFilePath);

            downloader.DownloadAll();

            foreach (DownloadFileInfo info in downloader.GetDownloadedFileInfos())
            {
                if (!string.IsNullOrEmpty(info.error))
                {
                    throw new Exception(info.error);
                }
            }
        }

        /// <summary>
        /// Labels a changeset through Labeler with the current notifier; the label is identified by
        /// mkId and the changeset by csetId.
        /// </summary>
        public bool LabelChangeset(
            RepositorySpec repSpec, WorkspaceInfo wkInfo, long mkId, long csetId)
        {
            return Labeler.LabelChangeset(
                mCmdNotifier, repSpec, wkInfo, mkId, csetId);
        }

        /// <summary>
        /// Shows a diff between two revision specs. Symbolic names and default paths describe each
        /// side, and the external tool launcher and dialog flag go to DiffCmdImpl unchanged.
        /// </summary>
        public void Diff(
            string revspec1, string revspec2,
            string symbolicName1, string symbolicName2,
            string defaultPath1, string defaultPath2,
            string comparisonMethod, string textEncoding, string fileExt,
            RepositoryInfo currentRepInfo, WorkspaceInfo currentWkInfo,
            IToolLauncher xDiffLauncher, bool showDialog)
        {
            DiffCmdImpl diffCmd = new DiffCmdImpl(mCmdNotifier);
            diffCmd.DiffBySpec(revspec1, revspec2, symbolicName1, symbolicName2,
                defaultPath1, defaultPath2, comparisonMethod, textEncoding, fileExt,
                currentRepInfo, currentWkInfo, xDiffLauncher, showDialog);
        }

        /// <summary>
        /// Same inputs as Diff but returns the DiffInfo instead of launching a tool, so a caller
        /// can launch it later with LaunchDifferences.
        /// </summary>
        public DiffInfo GetDiffInfo(
            string revspec1, string revspec2,
            string symbolicName1, string symbolicName2,
            string defaultPath1, string defaultPath2,
            string comparisonMethod, string textEncoding, string fileExt,
            RepositoryInfo currentRepInfo, WorkspaceInfo currentWkInfo)
        {
            DiffCmdImpl diffCmd = new DiffCmdImpl(mCmdNotifier);
            return diffCmd.GetDiffInfo(revspec1, revspec2, symbolicName1, symbolicName2,
                defaultPath1, defaultPath2, comparisonMethod, textEncoding, fileExt,
                currentRepInfo, currentWkInfo);
        }

        /// <summary>
        /// DiffInfo for an added item, so only the second side is given.
        /// </summary>
        public DiffInfo GetAddedDiffInfo(
            string revspec2,
            string symbolicName2,
            string defaultPath2,
            string comparisonMethod, string textEncoding, string fileExt,
            RepositoryInfo currentRepInfo, WorkspaceInfo currentWkInfo)
        {
            DiffCmdImpl diffCmd = new DiffCmdImpl(mCmdNotifier);

            return diffCmd.GetAddedDiffInfo(revspec2, symbolicName2,
                defaultPath2, comparisonMethod, textEncoding, fileExt,
                currentRepInfo, currentWkInfo);
        }

        /// <summary>
        /// DiffInfo for a deleted item, so only the first side is given.
        /// </summary>
        public DiffInfo GetDeletedDiffInfo(
            string revspec1,
            string symbolicName1,
            string defaultPath1,
            string comparisonMethod, string textEncoding, string fileExt,
            RepositoryInfo currentRepInfo, WorkspaceInfo currentWkInfo)
        {
            DiffCmdImpl diffCmd = new DiffCmdImpl(mCmdNotifier);

            return diffCmd.GetDeletedDiffInfo(revspec1, symbolicName1,
                defaultPath1, comparisonMethod, textEncoding, fileExt,
                currentRepInfo, currentWkInfo);
        }

        /// <summary>
        /// DiffInfo built from a diff view entry instead of separate specs.
        /// </summary>
        public DiffInfo GetDiffInfo(
            DiffViewEntry entry,
            string comparisonMethod, string textEncoding, string fileExt)
        {
            DiffCmdImpl diffCmd = new DiffCmdImpl(mCmdNotifier);
            return diffCmd.GetDiffInfo(
                entry, comparisonMethod, textEncoding, fileExt);
        }

        /// <summary>
        /// Added-item DiffInfo from a diff view entry.
        /// </summary>
        public DiffInfo GetAddedDiffInfo(
            DiffViewEntry entry,
            string comparisonMethod, string textEncoding, string fileExt)
        {
            DiffCmdImpl diffCmd = new DiffCmdImpl(mCmdNotifier);

            return diffCmd.GetAddedDiffInfo(
                entry, comparisonMethod, textEncoding, fileExt);
        }

        /// <summary>
        /// Deleted-item DiffInfo from a diff view entry.
        /// </summary>
        public DiffInfo GetDeletedDiffInfo(
            DiffViewEntry entry,
            string comparisonMethod, string textEncoding, string fileExt)
        {
            DiffCmdImpl diffCmd = new DiffCmdImpl(mCmdNotifier);

            return diffCmd.GetDeletedDiffInfo(
                entry, comparisonMethod, textEncoding, fileExt);
        }

        /// <summary>
        /// Launches the diff tool for a DiffInfo obtained from one of the GetDiffInfo methods.
        /// </summary>
        public void LaunchDifferences(
            DiffInfo info, IToolLauncher xDiffLauncher, bool bShowDialog)
        {
            DiffCmdImpl diffCmd = new DiffCmdImpl(mCmdNotifier);
            diffCmd.LaunchDifferences(info, xDiffLauncher, bShowDialog);
        }

        /// <summary>
        /// Asks the repository handler of the given server whether a repository with that name
        /// exists.
        /// </summary>
        public bool CheckRepositoryExists(string repositoryServer, string repositoryName)
        {
            return CmConnection.Get().
                GetRepositoryHandler(repositoryServer).CheckRepositoryExists(repositoryName);
        }

        /// <summary>
        /// Creates a repository on the given server and returns its info.
        /// </summary>
        public RepositoryInfo MkRepository(
            string repositoryServer, string repositoryName)
        {
            RepositoryCmdImpl repCmd = new RepositoryCmdImpl(mCmdNotifier);
            return repCmd.CreateRepository(repositoryServer, repositoryName);
        }

        /// <summary>
        /// Renames a repository and returns the updated info from the command.
        /// </summary>
        public RepositoryInfo RenameRepository(
            RepositoryInfo repInfo, string newName)
        {
            RepositoryCmdImpl repCmd = new RepositoryCmdImpl(mCmdNotifier);
            return repCmd.RenameRepository(repInfo, newName);
        }

        /// <summary>
        /// Creates a workspace whose initial selector is the sample selector built for repName.
        /// </summary>
        public WorkspaceInfo MkWorkspace(
            string wkPath, string wkName, string repName)
        {
            MkWkCmdImpl mkWkCmd = new MkWkCmdImpl(mCmdNotifier);
            string selector = SelectorBuilder.GetSampleSelector(repName);
            return mkWkCmd.MkWorkspace(wkPath, wkName, selector);
        }

        /// <summary>
        /// Creates a dynamic workspace set to the repository's main branch. The repository name is
        /// turned into a spec, resolved to RepositoryInfo, the main branch is fetched from that
        /// server, and the branch's spec text becomes the selector.
        /// </summary>
        public WorkspaceInfo MkDynamicWorkspace(
            string wkPath, string wkName, string repName)
        {
            SpecGenerator gen = new SpecGenerator();

            RepositorySpec repSpec = gen.GenRepositorySpec(false, repName);

            RepositoryInfo repInfo =
                RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);

            BranchInfo mainbr = CmConnection.Get().GetBranchHandler(repInfo.Server)
                .GetMainBranch(repInfo.Id);

            string selector = gen.GetSpecFromObjectInfo(
                mainbr, repSpec.Server, null);

            MkWkCmdImpl mkWkCmd = new MkWkCmdImpl(mCmdNotifier);
            // The two false arguments are fixed for this entry point.
            return mkWkCmd.MkDynamicWorkspace(wkPath, wkName, selector, false, false);
        }

        /// <summary>
        /// Creates a temporary workspace on br:/main of the given repository; the repository spec
        /// is passed as text.
        /// </summary>
        public WorkspaceInfo MkTemporaryWorkspace(RepositorySpec repSpec)
        {
            MkWkCmdImpl mkWkCmd = new MkWkCmdImpl(mCmdNotifier);
            string selector = SelectorBuilder.GetSelectorFromSmartBranch(
                repSpec, "br:/main");

            return mkWkCmd.MkTemporaryWorkspace(repSpec.ToString(), selector);
        }

        /// <summary>
        /// Deletes the workspace; bKeepMetadata is forwarded to the workspace handler.
        /// </summary>
        public void RmWorkspace(WorkspaceInfo wkInfo, bool bKeepMetadata)
        {
            CmConnection.Get().GetWorkspaceHandler().
                DeleteWorkspace(wkInfo, bKeepMetadata);
        }

        public bool HasControlledChanges(WorkspaceInfo wkInfo)
        {
            // this call checks changes in the controlled tree and it is still faster than
            // executing WorkspaceStatus. Similarly, checking changes in the checkin tree might
            // be faster than doing the complete WorkspaceStatus (private files aren't included there).
            return GetChangesTree(wkInfo) != null;
        }

        /// <summary>
        /// Chooses the cheap or full check: when the status options do not need local changes, only
        /// the controlled changes tree is checked; otherwise a full workspace status runs and any
        /// non-empty change list counts as a change.
        /// </summary>
        public bool HasChanges(WorkspaceInfo wkInfo, WorkspaceStatusOptions options, MovedMatchingOptions matchingOptions)
        {
            if (!WorkspaceStatusCmdImpl.NeedProcessLocalChanges(options))
            {
                return HasControlledChanges(wkInfo);
            }

            // A null list and an empty list both mean no changes.
            IList changes = GetWorkspaceChanges(wkInfo, options, matchingOptions);
            return changes != null && changes.Count > 0;
        }

        /// <summary>
        /// Runs a workspace status with the given options and move matching and returns only the
        /// change list.
        /// </summary>
        public IList GetWorkspaceChanges(WorkspaceInfo wkInfo, WorkspaceStatusOptions options, MovedMatchingOptions matchingOptions)
        {
            WorkspaceStatusCmdImpl wkStatus = new WorkspaceStatusCmdImpl(mCmdNotifier);
            WorkspaceStatusResult result = wkStatus.GetChanges(wkInfo, options, matchingOptions);
            return result.Changes;
        }

        /// <summary>
        /// Switches the workspace to a branch. The build is shared with the other Switch methods:
        /// no format string, no XML config, SetSelectorFlags.None, and no merge controller; only
        /// the final call differs.
        /// </summary>
        public IUpdateResult SwitchToBranch(
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            BranchInfo brInfo,
            UpdateFlags updFlags,
            IContinueWithPendingChangesQuestioner questioner,
            IShelvePendingChangesQuestioner shelveQuestioner,
            IShelveBeforeSwitchOperations shelveOperations,
            IProgressNotifier progressNotifier,
            ICmdNotifier updateNotifier)
        {
            SwitchToBranchCmdImpl switchToBranch = SwitchToBranchCmdImpl.Build(
                wkInfo,
                null,
                null,
                updFlags,
                SetSelectorFlags.None,
                questioner,
                shelveQuestioner,
                shelveOperations,
                progressNotifier,
                mCmdNotifier,
                updateNotifier,
                null);

            return switchToBranch.SwitchToBranch(repInfo, brInfo);
        }

        /// <summary>
        /// Switches to a label, built the same way as SwitchToBranch.
        /// </summary>
        public IUpdateResult SwitchToLabel(
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            MarkerInfo mkInfo,
            UpdateFlags updFlags,
            IContinueWithPendingChangesQuestioner questioner,
            IShelvePendingChangesQuestioner shelveQuestioner,
            IShelveBeforeSwitchOperations shelveOperations,
            IProgressNotifier progressNotifier,
            ICmdNotifier updateNotifier)
        {
            SwitchToBranchCmdImpl switchToBranch = SwitchToBranchCmdImpl.Build(
                wkInfo,
                null,
                null,
                updFlags,
                SetSelectorFlags.None,
                questioner,
                shelveQuestioner,
                shelveOperations,
                progressNotifier,
                mCmdNotifier,
                updateNotifier,
                null);

            return switchToBranch.SwitchToLabel(repInfo, mkInfo);
        }

        /// <summary>
        /// Switches to a shelve, given as a ChangesetInfo.
        /// </summary>
        public IUpdateResult SwitchToShelve(
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            ChangesetInfo shInfo,
            UpdateFlags updFlags,
            IContinueWithPendingChangesQuestioner questioner,
            IShelvePendingChangesQuestioner shelveQuestioner,
            IShelveBeforeSwitchOperations shelveOperations,
            IProgressNotifier progressNotifier,
            ICmdNotifier updateNotifier)
        {
            SwitchToBranchCmdImpl switchToBranch = SwitchToBranchCmdImpl.Build(
                wkInfo,
                null,
                null,
                updFlags,
                SetSelectorFlags.None,
                questioner,
                shelveQuestioner,
                shelveOperations,
                progressNotifier,
                mCmdNotifier,
                updateNotifier,
                null);

            return switchToBranch.SwitchToShelve(repInfo, shInfo);
        }

        /// <summary>
        /// Switches to a changeset; the branch info is passed along with the changeset.
        /// </summary>
        public IUpdateResult SwitchToChangeset(
            WorkspaceInfo wkInfo, RepositoryInfo repInfo, BranchInfo brInfo,
            ChangesetInfo csInfo, UpdateFlags updFlags,
            IContinueWithPendingChangesQuestioner questioner,
            IShelvePendingChangesQuestioner shelveQuestioner,
            IShelveBeforeSwitchOperations shelveOperations,
            IProgressNotifier progressNotifier,
            ICmdNotifier updateNotifier)
        {
            SwitchToBranchCmdImpl switchToBranch = SwitchToBranchCmdImpl.Build(
                wkInfo,
                null,
                null,
                updFlags,
                SetSelectorFlags.None,
                questioner,
                shelveQuestioner,
                shelveOperations,
                progressNotifier,
                mCmdNotifier,
                updateNotifier,
                null);

            return switchToBranch.SwitchToChangeset(repInfo, brInfo, csInfo);
        }

        /// <summary>
        /// Sets a selector from text and updates. The pending-changes check object is built by the
        /// SwitchToBranchCmdImpl helper from the same questioners, so the checks match those used
        /// by the Switch methods.
        /// </summary>
        public IUpdateResult SetSelectorAndUpdate(
            WorkspaceInfo wkInfo,
            string selector,
            UpdateFlags updFlags,
            IContinueWithPendingChangesQuestioner questioner,
            IShelvePendingChangesQuestioner shelveQuestioner,
            IShelveBeforeSwitchOperations shelveOperations,
            IProgressNotifier progressNotifier,
            ICmdNotifier updateNotifier)
        {
            SetSelectorCmdImpl setSelector =
                new SetSelectorCmdImpl(
                    mCmdNotifier, progressNotifier);

            PendingChangesBeforeSwitch pendChanges =
                SwitchToBranchCmdImpl.BuildPendingChangesBeforeSwitch(
                    updFlags,
                    questioner,
                    shelveQuestioner,
                    shelveOperations,
                    progressNotifier,
                    mCmdNotifier);

            // The two nulls and the trailing null are the optional inputs this entry point does
            // not supply; SetSelectorFlags.None keeps the change check on.
            return setSelector.SetSelectorAndUpdate(
                wkInfo, null, null, selector, updFlags,
                SetSelectorFlags.None, pendChanges, updateNotifier, null);
        }

        /// <summary>
        /// Parses the selector text and discards the result; any failure the parse raises reaches
        /// the caller, which is what this method is for.
        /// </summary>
        public void CheckSelector(string selector)
        {
            CmConnection.Get().GetSelectorHandler().GetSelectorFromText(
                selector, false);
        }

        /// <summary>
        /// Sets the selector text without running an update; no progress notifier is given.
        /// </summary>
        public WorkspaceSelector SetSelector(
            WorkspaceInfo wkInfo, string strSelector, SetSelectorFlags flags)
        {
            SetSelectorCmdImpl setSelector = new SetSelectorCmdImpl(mCmdNotifier, null);
            return setSelector.SetSelector(wkInfo, strSelector, flags);
        }

        /// <summary>
        /// Looks up a changeset by id on the repository's server.
        /// </summary>
        public ChangesetInfo GetChangeset(long changesetId, RepositoryInfo repInfo)
        {
            return CmConnection.Get().GetItemHandler(repInfo.Server).
                GetChangesetInfo(repInfo.Id, changesetId);
        }

        /// <summary>
        /// Looks up a branch by numeric id.
        /// </summary>
        public BranchInfo GetBranch(long branchId, RepositoryInfo repInfo)
        {
            return CmConnection.Get().GetBranchHandler(repInfo.Server).
                GetBranchInfo(repInfo.Id, branchId);
        }

        /// <summary>
        /// Looks up a branch by its full name.
        /// </summary>
        public BranchInfo GetBranch(string fullBranchName, RepositoryInfo repInfo)
        {
            return CmConnection.Get().GetBranchHandler(repInfo.Server).
                GetBranchInfoByName(repInfo.Id, fullBranchName);
        }

        /// <summary>
        /// Returns the changeset a branch starts from, by branch id.
        /// </summary>
        public ChangesetInfo GetBranchParentChangeset(
            long branchId, RepositoryInfo repInfo)
        {
            return CmConnection.Get().GetItemHandler(repInfo.Server).
                GetParentChangesetForBranch(repInfo.Id, branchId);
        }

        /// <summary>
        /// Looks up a label by name through the marker handler.
        /// </summary>
        public MarkerInfo GetLabel(string labelName, RepositoryInfo repInfo)
        {
            return CmConnection.Get().GetMarkerHandler(repInfo.Server).
                GetMarkerInfoByName(repInfo.Id, labelName);
        }

        /// <summary>
        /// Reads the workspace's selector object; the false argument matches the other GetSelector
        /// call in this class.
        /// </summary>
        public WorkspaceSelector GetWorkspaceSelector(WorkspaceInfo wkInfo)
        {
            return CmConnection.Get().GetSelectorHandler().GetSelector(
                wkInfo, false);
        }

        /// <summary>
        /// Reads the workspace's selector as text.
        /// </summary>
        public string GetWorkspaceSelectorText(WorkspaceInfo wkInfo)
        {
            return CmConnection.Get().GetSelectorHandler().GetSelectorText(
                wkInfo);
        }

        /// <summary>
        /// Extracts repository, branch, label, changeset and shelve text from a selector into the
        /// ref strings. SelectorBuilder takes them in a different order (branch, label, changeset,
        /// repository, shelve), so the arguments are reordered here.
        /// </summary>
        public void GetSelectorUserInformation(
            WorkspaceSelector selector,
            ref string selectedRepository,
            ref string selectedBranch,
            ref string selectedLabel,
            ref string selectedChangeset,
            ref string selectedShelve,
            bool bMachineReadable)
        {
            SelectorBuilder.GetRepositoryBranchLabelAndChangesetFromSelector(
                selector,
                ref selectedBranch,
                ref selectedLabel,
                ref selectedChangeset,
                ref selectedRepository,
                ref selectedShelve,
                bMachineReadable);
        }

        public string GetDefaultOrFirstSelector()
        {
            return SelectorBuilder.GetDefaultOrFirstSelector();
        }

        /// <summary>
        /// A null workspace counts as not locked; otherwise the workspace is locked when a global
        /// workspace transaction exists for it.
        /// </summary>
        public bool IsWorkspaceLocked(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return false;

            return TransactionManager.Get().ExistsGlobalWorkspaceTransaction(
                wkInfo);
        }

        /// <summary>
        /// Creates an attribute in the repository with a name and comment.
        /// </summary>
        public AttributeInfo MkAttribute(
            RepositoryInfo repInfo, string attributeName, string comment)
        {
            return Attribute.Create(repInfo, attributeName, comment);
        }

        /// <summary>
        /// Sets an attribute value on an object, both given by id.
        /// </summary>
        public void SetAttribute(
            RepositoryInfo repInfo, long attId, long objId, string attributeValue)
        {
            Attribute.Set(repInfo, attId, objId, attributeValue);
        }

        public void RenameAttribute(
            RepositoryInfo repInfo, long attId, string newName)
        {
            Attribute.Rename(repInfo, attId, newName);
        }

        public void DeleteAttribute(
            RepositoryInfo repInfo, long attId)
        {
            Attribute.Delete(repInfo, attId);
        }

        /// <summary>
        /// Creates a label on a changeset in one repository.
        /// </summary>
        public MarkerInfo MkLabel(
            RepositoryInfo repInfo, string labelName,
            long changeset, string comment)
        {
            return LabelCreator.MkLabel(repInfo, labelName, changeset, comment);
        }

        /// <summary>
        /// Creates the same label in each xlinked repository in the list and returns what
        /// LabelCreator reports.
        /// </summary>
        public IList MkLabelInAllXlinkedRepositories(
            string labelName, string comment, IList<ClientXlink> xlinks)
        {
            return LabelCreator.MkLabelInAllXlinkedRepositories(labelName, comment, xlinks);
        }

        /// <summary>
        /// Creates a branch by full name from a changeset. The elapsed time is logged in finally,
        /// so it is written whether creation succeeds or throws; the TickCount difference stays
        /// right across the counter's wrap as long as the call takes less than about 24 days.
        /// </summary>
        public BranchInfo CreateBranch(
            RepositoryInfo repInfo, string fullBranchName,
            long changeset, string comment)
        {
            BranchCmdImpl branchCmd = new BranchCmdImpl(mCmdNotifier);

            int t0 = Environment.TickCount;

            try
            {
                return branchCmd.CreateBranch(
                    repInfo, fullBranchName, changeset, comment);
            }
            finally
            {
                branchLog.DebugFormat("MkBranch time {0} ms",
                    Environment.TickCount - t0);
            }
        }

        /// <summary>
        /// Creates a branch by short name under a parent branch id, with the same timing log as the
        /// other overload.
        /// </summary>
        public BranchInfo CreateBranch(
            RepositoryInfo repInfo, string branchName, long parentBranch,
            long changeset, string comment)
        {
            BranchCmdImpl branchCmd = new BranchCmdImpl(mCmdNotifier);

            int t0 = Environment.TickCount;

            try
            {
                return branchCmd.CreateBranch(
                    repInfo, branchName, parentBranch, changeset, comment);
            }
            finally
            {
                branchLog.DebugFormat("MkBranch time {0} ms",
                    Environment.TickCount - t0);
            }
        }

        /// <summary>
        /// Renames the branch named by branchSpec and returns the updated info.
        /// </summary>
        public BranchInfo RenameBranch(
            WorkspaceInfo wkInfo, RepositoryInfo repInfo, string branchSpec, string newName)
        {
            BranchCmdImpl branchCmd = new BranchCmdImpl(mCmdNotifier);
            return branchCmd.RenameBranch(wkInfo, repInfo, branchSpec, newName);
        }

        /// <summary>
        /// Deletes the branch named by branchSpec.
        /// </summary>
        public void RemoveBranch(
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            string branchSpec)
        {
            BranchCmdImpl branchCmd = new BranchCmdImpl(mCmdNotifier);
            branchCmd.DeleteBranch(wkInfo, repInfo, branchSpec);
        }

        /// <summary>
        /// Looks up a branch by its Guid.
        /// </summary>
        public BranchInfo GetBranchInfo(RepositoryInfo repInfo, Guid br)
        {
            return CmConnection.Get().GetBranchHandler(repInfo.Server).
                GetBranchInfo(repInfo.Id, br);
        }

        public BranchInfo GetBranchInfo(RepositoryInfo repInfo, long brId)
        {
            return CmConnection.Get().GetBranchHandler(repInfo.Server).
                GetBranchInfo(repInfo.Id, brId);
        }

        /// <summary>
        /// Looks up a label by numeric id.
        /// </summary>
        public MarkerInfo GetMarkerInfo(RepositoryInfo repInfo, long markerId)
        {
            return CmConnection.Get().GetMarkerHandler(repInfo.Server).
                GetMarkerInfo(repInfo.Id, markerId);
        }

        public MarkerInfo GetMarkerInfoByName(RepositoryInfo repInfo, string markerName)
        {
            return CmConnection.Get().GetMarkerHandler(repInfo.Server).
                GetMarkerInfoByName(repInfo.Id, markerName);
        }

        /// <summary>
        /// Looks up a changeset by its Guid.
        /// </summary>
        public ChangesetInfo GetChangesetInfo(RepositoryInfo repInfo, Guid csetId)
        {
            return CmConnection.Get().GetItemHandler(repInfo.Server).
                GetChangesetInfo(repInfo.Id, csetId);
        }

        /// <summary>
        /// Changes the revision type of the item at path and returns the resulting type.
        /// </summary>
        public EnumRevisionType ChangeRevisionType(string path, EnumRevisionType type)
        {
            ChangeRevisionTypeCmdImpl changeRevCmd =
                new ChangeRevisionTypeCmdImpl(mCmdNotifier);

            return changeRevCmd.ChangeType(path, type);
        }

        /// <summary>
        /// Applies part of a shelveset to the workspace with the given merge options and tool; the
        /// caller owns the UpdateProgress passed in and the command returns its error messages.
        /// </summary>
        public List<ErrorMessage> ApplyPartialShelveset(
          WorkspaceInfo wkInfo,
          ChangesetInfo shelveInfo,
          MergeResolutionOptions mergeOptions,
          IToolLauncher xMergeLauncher,
          UpdateProgress updateProgress)
        {
            PartialShelvesetApplyCmdImpl cmd = new PartialShelvesetApplyCmdImpl(mCmdNotifier);

            return cmd.Apply(wkInfo, shelveInfo, mergeOptions, xMergeLauncher, updateProgress);
        }

        /// <summary>
        /// Type change variant taking the target type as text.
        /// </summary>
        public EnumRevisionType ChangeRevisionType(string path, string targetType)
        {
            ChangeRevisionTypeCmdImpl changeRevCmd =
                new ChangeRevisionTypeCmdImpl(mCmdNotifier);

            return changeRevCmd.ChangeType(path, targetType);
        }

        public string GetPath(string path)
        {
            return Platform.GetPath(path);
        }

        /// <summary>
        /// Invalidates the repository spec resolver provider before deleting, so it is not left
        /// holding the repository being removed.
        /// </summary>
        public void RemoveRepository(RepositoryInfo repInfo)
        {
            RepositorySpecResolverProvider.Invalidate();
            CmConnection.Get().GetRepositoryHandler(repInfo.Server).DeleteRepository(repInfo.Id);
        }

        /// <summary>
        /// Registers an existing repository database under an alias on a server.
        /// </summary>
        public void AddRepository(string repdbname, string repalias, string repServer)
        {
            RepositoryCmdImpl repCmd = new RepositoryCmdImpl(mCmdNotifier);
            repCmd.AddRepository(repdbname, repalias, repServer);
        }

        /// <summary>
        /// Lists the direct children of a workspace directory as it is in the selector, returning
        /// full local paths and, through the out list, their revision infos in the same order. For
        /// path c:\wk\src and a child a.cs the name is c:\wk\src\a.cs.
        /// </summary>
        public string [] GetContent(string path, out IList revisionInfos)
        {
            path = Platform.GetPath(path);

            WorkspaceInfo wkInfo =
                CmConnection.Get().GetWorkspaceHandler().GetWorkspaceFromPath(path);

            if (wkInfo == null)
            {
                throw new CmException("ISNOT_WK", path);
            }

            ISelectorHandler wsHandler = CmConnection.Get().GetSelectorHandler();

            // The local path is turned into a repository path relative to the workspace root
            // before asking for the selector content.
            TreeContent contents = wsHandler.
                GetWorkspaceSelectorContent(
                    wkInfo,
                    WorkspacePath.ClientToCM(path, wkInfo.ClientPath),
                    SelectorFlags.None);

            // A missing tree or root revision means the path has no item in the selector.
            if (contents == null || contents.Tree == null ||
                contents.Tree.RevInfo == null)
            {
                throw new CmException("ITEM_NOT_FOUND", path);
            }

            // A childless node returns empty arrays rather than null, so callers can iterate
            // without checks.
            if (!contents.Tree.HasChildren)
            {
                revisionInfos = new RevisionInfo[0];
                return new string[0];
            }

            // Both arrays are sized by ChildrenCount and filled by the same index, so names[i] and
            // revisionInfos[i] describe the same child.
            string[] names = new string[contents.Tree.ChildrenCount];
            revisionInfos = new RevisionInfo[contents.Tree.ChildrenCount];
            int i = 0;

            foreach (Codice.CM.Common.Tree.TreeNode child
                     in contents.Tree.Children)
            {
                names[i] = Path.Combine(path, child.Name);
                revisionInfos[i] = child.RevInfo;
                i++;
            }

            return names;
        }

        /// <summary>
        /// Returns the merge links for an object; only the Data part of the server result is kept.
        /// </summary>
        public RevisionMerge[] GetRevisionMerges(
            string serverName,
            RepId repId,
            long objId,
            ObjectType type,
            MergeChangeType changeType)
        {
            return CmConnection.Get().GetItemHandler(serverName).GetRevisionMerges(
                repId, objId, type, changeType).Data;
        }

        /// <summary>
        /// Runs a query on the server and returns it as a DataSet; the as cast gives null if the
        /// result is some other type.
        /// </summary>
        public System.Data.DataSet ExecuteRepositoryQuery(
            string serverName, RepId repId, string query)
        {
            return CmConnection.Get().GetItemHandler(serverName).ExecuteQuery(repId, query) as System.Data.DataSet;
        }

        /// <summary>
        /// Convenience overload taking server and id from repInfo.
        /// </summary>
        public System.Data.DataSet ExecuteRepositoryQuery(
            RepositoryInfo repInfo, string query)
        {
            return this.ExecuteRepositoryQuery(repInfo.Server, repInfo.Id, query);
        }

        public string GetCurrentUserName()
        {
            return UserInfo.Get().GetCurrentUserName();
        }

        public SEID GetCurrentSeid()
        {
            return UserInfo.Get().GetCurrentSEID();
        }

        /// <summary>
        /// An empty or null path returns null without contacting the workspace handler; otherwise
        /// symlinks are resolved first when asked.
        /// </summary>
        public WorkspaceInfo GetWorkspaceFromPath(string path, bool doPlatformGetSymLinkPath)
        {
            if (string.IsNullOrEmpty(path))
                return null;

            if (doPlatformGetSymLinkPath)
                path = Platform.GetSymLinkPath(path);

            return CmConnection.Get().GetWorkspaceHandler().
                GetWorkspaceFromPath(path);
        }

        /// <summary>
        /// Default form resolves symlinks before the lookup.
        /// </summary>
        public WorkspaceInfo GetWorkspaceFromPath(string path)
        {
            return GetWorkspaceFromPath(path, true);
        }

        public WorkspaceInfo GetWorkspaceFromId(Guid wkId)
        {
            return CmConnection.Get().GetWorkspaceHandler().
                GetWorkspaceInfo(wkId);
        }

        public string GetParentPath(string path)
        {
            return PathHelper.GetParentPath(path);
        }

        public string GetRootFolderFromFileListOnDisk(string[] fileNames)
        {
            return PathHelper.GetRootFolderFromFileListOnDisk(fileNames);
        }

        /// <summary>
        /// Links tasks to a changeset; only this method passes GlobalConfig.Instance to the
        /// command.
        /// </summary>
        public void LinkTask(
            WorkspaceInfo currentWkInfo,
            RepositoryInfo currentRepInfo,
            string changesetspec,
            IList tasks,
            string attpreffix,
            bool updateExtension)
        {
            LinkTaskCmdImpl cmd = new LinkTaskCmdImpl(mCmdNotifier);
            cmd.LinkTask(GlobalConfig.Instance,
            currentWkInfo,
            currentRepInfo,
            changesetspec,
            tasks,
            attpreffix,
            updateExtension);
        }

        /// <summary>
        /// Removes task links from a changeset with the same inputs as LinkTask, minus the global
        /// config.
        /// </summary>
        public void UnlinkTask(
            WorkspaceInfo currentWkInfo,
            RepositoryInfo currentRepInfo,
            string changesetspec,
            IList tasks,
            string attpreffix,
            bool updateExtension)
        {
            LinkTaskCmdImpl cmd = new LinkTaskCmdImpl(mCmdNotifier);
            cmd.UnlinkTask(
            currentWkInfo,
            currentRepInfo,
            changesetspec,
            tasks,
            attpreffix,
            updateExtension);
        }

        /// <summary>
        /// Lists the tasks linked to a changeset.
        /// </summary>
        public IList GetTaskList(
            WorkspaceInfo currentWkInfo,
            RepositoryInfo currentRepInfo,
            string changesetspec,
            string attpreffix)
        {
            LinkTaskCmdImpl cmd = new LinkTaskCmdImpl(mCmdNotifier);
            return cmd.GetTaskList(
                currentWkInfo, currentRepInfo, changesetspec, attpreffix);
        }

        /// <summary>
        /// Lists the changesets linked to a task id.
        /// </summary>
        public IList GetChangesetList(
            WorkspaceInfo currentWkInfo,
            RepositoryInfo repInfo,
            string taskid,
            string attpreffix)
        {
            LinkTaskCmdImpl cmd = new LinkTaskCmdImpl(mCmdNotifier);

            return cmd.GetChangesetList(currentWkInfo, repInfo, taskid, attpreffix);
        }

        /// <summary>
        /// Lists selector content at a repository path; the false argument to LsCmdImpl is fixed
        /// for both listing calls.
        /// </summary>
        public TreeContent GetSelectorContent(
            string selector, string cmPath, bool bRecurse)
        {
            LsCmdImpl ls = new LsCmdImpl(mCmdNotifier, false);
            return ls.LsFromSelector(selector, cmPath, bRecurse);
        }

        /// <summary>
        /// Lists the tree of a changeset at a repository path, optionally recursive.
        /// </summary>
        public TreeContent GetSelectorContent(
            RepositoryInfo repInfo, long changesetId, string cmPath, bool recurse)
        {
            LsCmdImpl ls = new LsCmdImpl(mCmdNotifier, false);
            return ls.LsFromChangeset(repInfo, changesetId, cmPath, recurse);
        }

        /// <summary>
        /// Resolves the repository spec to RepositoryInfo and collects the changeset's xlinks.
        /// </summary>
        public List<ClientXlink> GetXlinksInChangesetTree(
            RepositorySpec repSpec, long changesetId)
        {
            return GetXlinksInChangesetTree(
                RepositorySpecResolverProvider.Get().GetRepInfo(repSpec), changesetId);
        }

        /// <summary>
        /// Lists the whole changeset tree recursively from the root "/" and walks it for xlink
        /// nodes.
        /// </summary>
        public List<ClientXlink> GetXlinksInChangesetTree(
            RepositoryInfo repInfo, long changesetId)
        {
            string cmRootPath = "/";

            TreeContent contents = this.GetSelectorContent(
                repInfo, changesetId, cmRootPath, true);

            return GetXlinksInTree(contents.Tree);
        }

        /// <summary>
        /// Fetches server info and stamps it with the server string the caller used, which is what
        /// later calls for this server would pass.
        /// </summary>
        public RepositoryServerInfo GetRepositoryServerInfo(string server)
        {
            RepositoryServerInfo repServerInfo =
                CmConnection.Get().GetRepositoryHandler(server).GetRepositoryServerInfo();

            repServerInfo.ServerName = server;

            return repServerInfo;
        }

        /// <summary>
        /// Resolves a repository from text. A spec that does not parse is an error. If it names a
        /// server, SpecResolver resolves it; otherwise all repositories, with deleted ones filtered
        /// out, are searched for the first one with the same name, and no match is an error.
        /// </summary>
        public RepositoryInfo GetRepositoryInfo(string repository)
        {
            RepositorySpec repSpec = RepositorySpecGenerator.Gen(false, repository, null);

            if (repSpec == null)
                throw new CmException(
                    "INCORRECT_REP_CLIENT_SPEC", repository);

            if (repSpec.Server != null)
            {
                SpecResolver specResolver = new SpecResolver();
                return (RepositoryInfo)specResolver.GetObjectInfoFromSpec(repSpec);
            }

            IList repositories = GetAllRepositories(true);

            foreach (RepositoryInfo repInfo in repositories)
            {
                if (repInfo.Name == repSpec.Name)
                    return repInfo;
            }

            throw new CmException("REP_NOT_FOUND", repository);
        }

        /// <summary>
        /// Looks up a repository by name on a server.
        /// </summary>
        public RepositoryInfo GetRepositoryInfo(
            string repName, string server)
        {
            return CmConnection.Get().GetRepositoryHandler(server).GetRepositoryInfo(repName);
        }

        /// <summary>
        /// Looks up a repository by id on a server.
        /// </summary>
        public RepositoryInfo GetRepositoryInfo(
            RepId repId, string server)
        {
            return CmConnection.Get().GetRepositoryHandler(server).GetRepositoryInfo(repId);
        }

        /// <summary>
        /// Goes through WorkspaceTreeHandler.Get() directly instead of the connection's tree
        /// handler used elsewhere in this class.
        /// </summary>
        public RepositoryInfo GetRepositoryInfoFromPath(string path)
        {
            return WorkspaceTreeHandler.Get().GetRepositoryFromPath(path);
        }

        /// <summary>
        /// Creates a trigger on the server and returns the created trigger info.
        /// </summary>
        public TriggerInfo MkTrigger(TriggerInfo info, string server)
        {
            return Trigger.Create(info, server);
        }

        public void RemoveTrigger(TriggerInfo info, string server)
        {
            CmConnection.Get().GetTriggerHandler(server).DeleteTrigger(info);
        }

        /// <summary>
        /// Resolves an object spec to its id, using defaultRep for specs that do not name a
        /// repository.
        /// </summary>
        public long GetObjectIdFromSpec(RepositoryInfo defaultRep, ObjectSpec spec)
        {
            return new SpecResolver(defaultRep).
                GetObjectIdFromSpec(spec);
        }

        /// <summary>
        /// Switch the workspace to one ore several selectors.
        /// </summary>
        /// <returns>Empty on success; the error otherwise.</returns>
        public string SwitchWorkspaceSelector(
            WorkspaceInfo wkInfo, SwitchToSelectorEntry [] entries)
        {
            return CmConnection.Get().GetSelectorHandler().SwitchWorkspaceSelector(
                wkInfo, entries);
        }

        /// <summary>
        /// Returns a new move and rename detector built from the two callbacks; no state is kept
        /// here.
        /// </summary>
        public IMoveRenameDetector GetMoveRenameDetector(
            IsControlledDelegate isControlledDelegate,
            DirectoryExistsDelegate directoryExistDelegate)
        {
            return new MoveRenameDetector(isControlledDelegate, directoryExistDelegate);
        }

        public void UpdateTrigger(TriggerInfo info, string server)
        {
            Trigger.Edit(info, server);
        }

        /// <summary>
        /// Lists the triggers of one type and event subtype.
        /// </summary>
        public TriggerInfo[] QueryTrigger(
            EnumTriggerType type, EnumTriggerEventType subtype, string server)
        {
            return CmConnection.Get().GetTriggerHandler(server).
                GetTriggerList(type, subtype);
        }

        /// <summary>
        /// Lists all triggers on the server.
        /// </summary>
        public TriggerInfo[] QueryTrigger(string server)
        {
            return CmConnection.Get().GetTriggerHandler(server).
                GetFullTriggerList();
        }

        /// <summary>
        /// Gets the workspace tree at path. When path is the workspace root itself, the root node's
        /// name is cleared to an empty string; a null tree is returned as null before that step.
        /// </summary>
        public WorkspaceTreeNode GetWorkspaceTree(
            WorkspaceInfo wkInfo, string path, bool bRecurse)
        {
            WorkspaceTreeNode root = CmConnection.Get().
                GetWorkspaceTreeHandler().GetWorkspaceTree(wkInfo, path, bRecurse);

            if (root == null)
                return null;

            if (PathHelper.IsSamePath(wkInfo.ClientPath, path))
                WorkspaceTreeNode.Raw.SetName(root, string.Empty);

            return root;
        }

        /// <summary>
        /// Moves a changeset to another branch.
        /// </summary>
        public void MoveChangeset(
            RepositoryInfo repInfo,
            ChangesetInfo cset,
            BranchInfo dstBranch)
        {
            ChangesetMoveCmdImpl changesetMoveCmd = new ChangesetMoveCmdImpl(mCmdNotifier);
            changesetMoveCmd.MoveChangeset(repInfo, cset, dstBranch);
        }

        /// <summary>
        /// Replaces a changeset's comment.
        /// </summary>
        public void EditChangesetComment(
            RepositoryInfo repInfo, ChangesetInfo cset, string newComment)
        {
            ChangesetEditCommentCmdImpl comment = new ChangesetEditCommentCmdImpl(mCmdNotifier);
            comment.EditChangesetComment(repInfo, cset, newComment);
        }

        public bool IsParentOf(string basePath, string childPath)
        {
            return PathHelper.IsParentOf(basePath, childPath);
        }

        public bool IsSamePath(string path1, string path2)
        {
            return PathHelper.IsSamePath(path1, path2);
        }

        /// <summary>
        /// Checks whether the file at path differs from the local info stored on the tree node;
        /// forceToCheckContent asks for a content check.
        /// </summary>
        public bool IsChanged(string path, WorkspaceTreeNode node, bool forceToCheckContent)
        {
            return ChangedFileChecker.IsChanged(
                node.LocalInfo, path, forceToCheckContent);
        }

        /// <summary>
        /// An item is on the changed tree exactly when the handler returns a changed node for it.
        /// </summary>
        public bool IsOnChangedTree(string path, WorkspaceInfo wkInfo)
        {
            TreeChangedNode node = CmConnection.Get().
                GetWorkspaceTreeHandler().GetChangedNodeForPath(
                    wkInfo, path);

            return node != null;
        }

        /// <summary>
        /// Reports whether the item was copied, and through bReplaced whether it was replaced.
        /// bReplaced is set false first so every early return leaves it assigned: a path outside a
        /// workspace or with no changed node gives false and false.
        /// </summary>
        public bool IsCopied(string path, out bool bReplaced)
        {
            bReplaced = false;

            WorkspaceInfo wkInfo = CmConnection.Get().
                GetWorkspaceHandler().GetWorkspaceFromPath(path);

            if (wkInfo == null)
                return false;

            TreeChangedNode node =
                CmConnection.Get().GetWorkspaceTreeHandler().
                GetChangedNodeForPath(wkInfo, path);

            if (node == null)
                return false;

            bReplaced = node.Replaced;
            return node.Copied;
        }

        /// <summary>
        /// Lists the repositories on a server.
        /// </summary>
        public RepositoryInfo[] GetRepositoryList(string servername)
        {
            return CmConnection.Get().GetRepositoryHandler(servername).GetRepositoryList();
        }

        /// <summary>
        /// Runs the integrity check for the server's database and returns the reported list.
        /// </summary>
        public IList CheckRepositoryServerDBIntegrity(string repServer)
        {
            return CmConnection.Get().GetRepositoryHandler(repServer).CheckRepositoryServerDB();
        }

        /// <summary>
        /// Runs the integrity check for one repository's database.
        /// </summary>
        public IList CheckRepositoryDBIntegrity(string repServer, RepId repId)
        {
            return CmConnection.Get().GetRepositoryHandler(repServer).CheckRepositoryDB(repId);
        }

        /// <summary>
        /// Lists users matching the filter from the server's security handler.
        /// </summary>
        public SecurityMember[] GetUsers(string servername, string filter)
        {
            return CmConnection.Get().GetSecurityHandler(servername).GetUsers(filter);
        }

        public SecurityMember[] GetGroups(string servername, string filter)
        {
            return CmConnection.Get().GetSecurityHandler(servername).GetGroups(filter);
        }

        public SecurityMember[] GetSecurityMembers(string servername, string filter)
        {
            return CmConnection.Get().GetSecurityHandler(servername).GetSecurityMembers(filter);
        }

        /// <summary>
        /// Undoes checkouts of the given paths that have no changes and returns the list the
        /// command produces.
        /// </summary>
        public List<string> UncoUnchanged(
            WorkspaceInfo wkInfo, List<string> paths,
            UncoUnchangedModifiers flags)
        {
            UncoUnchangedCmdImpl uncoUnchangedCmd =
                new UncoUnchangedCmdImpl(mCmdNotifier);

            return uncoUnchangedCmd.UncoUnchanged(wkInfo, paths, flags);
        }

        /// <summary>
        /// Groups paths under the workspace each belongs to, using only the workspaces given.
        /// </summary>
        public Dictionary<WorkspaceInfo, List<string>> GroupPathsByWorkspace(
            List<string> paths, WorkspaceInfo[] wkInfos)
        {
            return PathHelper.GroupByWorkspaceInfo(paths, wkInfos);
        }

        public WorkspaceTreeNode[] GetWorkspaceTreeNodes(string[] paths)
        {
            return CmConnection.Get().GetWorkspaceTreeHandler().WkGetWorkspaceTreeNodes(paths);
        }

        public RevisionInfo GetSelectorRevisionInfo(string path)
        {
            return CmConnection.Get().GetSelectorHandler().WkGetSelectorRevisionInfo(path);
        }

        public string[] GetItemLastPath(RepositoryInfo repInfo, WorkspaceInfo wkInfo, long[] itemIds)
        {
            return CmConnection.Get().GetWorkspaceTreeHandler().GetItemLastPath(
                repInfo, wkInfo, itemIds);
        }

        /// <summary>
        /// Renames the workspace and returns the updated info.
        /// </summary>
        public WorkspaceInfo RenameWorkspace(WorkspaceInfo wkInfo, string newName)
        {
            RenameWorkspaceCmdImpl renameWkCmd = new RenameWorkspaceCmdImpl(mCmdNotifier);
            return renameWkCmd.RenameWorkspace(wkInfo, newName);
        }

        public MarkerInfo RenameLabel(RepositoryInfo lbSpecRepInfo, long lbID, string newName)
        {
            return Labeler.RenameLabel(lbSpecRepInfo, lbID, newName);
        }

        /// <summary>
        /// Deletes a label by id through the marker handler.
        /// </summary>
        public void RemoveLabel(RepositoryInfo repInfo, long lbID)
        {
            CmConnection.Get().GetMarkerHandler(repInfo.Server).DeleteMarker(repInfo.Id, lbID);
        }

        public WorkspaceInfo[] GetWorkspaceList()
        {
            return CmConnection.Get().GetWorkspaceHandler().GetWorkspaceList();
        }

        public IList GetRepositoriesFromWorkspace(WorkspaceInfo wkInfo)
        {
            return CmConnection.Get().GetWorkspaceTreeHandler().GetRepositoriesFromWorkspace(wkInfo);
        }

        /// <summary>
        /// Returns the owning repository as name@server text, or null when the path is not in a
        /// repository.
        /// </summary>
        public string GetRepostoryForPath(string path)
        {
            RepositoryInfo repInfo = CmConnection.Get().GetWorkspaceTreeHandler().GetRepositoryFromPath(path);

            if (repInfo == null)
                return null;

            return string.Format("{0}@{1}", repInfo.Name, repInfo.Server);
        }

        /// <summary>
        /// Lists repositories across servers; bFilterDeleted leaves deleted ones out.
        /// </summary>
        public IList GetAllRepositories(bool bFilterDeleted)
        {
            return CmConnection.Get().GetServerHandler().GetAllRepositories(bFilterDeleted);
        }

        /// <summary>
        /// Splits raw history entries into revision entries, kept in the server's order, and branch
        /// entries, keyed by branch id. Null entries and other history types are skipped, and a
        /// null array yields an empty history. Two branch entries with the same id would make
        /// Dictionary.Add throw.
        /// </summary>
        private ItemHistory RevisionHistoryImpl(
            HistoryBase [] histories, RepositorySpec repSpec)
        {
            List<HistoryRevision> changesets = new List<HistoryRevision>();
            Dictionary<long, HistoryBranch> branches = new Dictionary<long, HistoryBranch>();

            if (histories == null)
                return new ItemHistory(changesets, branches, repSpec);

            for (int i = 0; i < histories.Length; i++)
            {
                if (histories[i] == null)
                    continue;

                if (histories[i] is HistoryRevision)
                {
                    changesets.Add((HistoryRevision)histories[i]);
                    continue;
                }

                if (histories[i] is HistoryBranch)
                {
                    branches.Add(histories[i].Id, (HistoryBranch)histories[i]);
                    continue;
                }
            }

            return new ItemHistory(changesets, branches, repSpec);
        }

        /// <summary>
        /// Finds the tree node for path and asks that repository's server for the item's history. A
        /// path with no node is reported as a private item. repSpec is only assigned after the null
        /// check, so it is set whenever the method returns.
        /// </summary>
        private HistoryBase[] OpGetRevisionHistory(
            string path, out RepositorySpec repSpec)
        {
            WorkspaceTreeNode node =
                CmConnection.Get().GetWorkspaceTreeHandler().
                WkGetWorkspaceTreeNode(path);

            if (node == null)
                throw new CmException("CMD_ERROR_PRIVATE_ITEM",
                    path);

            repSpec = node.RepSpec;

            return CmConnection.Get().GetItemHandler(node.RepSpec.Server).GetRevisionHistory(
                node.RevInfo.RepId, node.RevInfo.ItemId);
        }

        /// <summary>
        /// Updates only the selected files and directories in two passes over the same command. The
        /// file pass clears the directory filter and sets the file filter; the directory pass does
        /// the reverse. Each filter has to be reset before the other pass, or it would limit that
        /// pass too. The messages of both passes are returned in one list.
        /// </summary>
        public IList SelectiveUpdate(
            UpdateFlags flags,
            IList dirsSelected, 
            IList filesSelected,
            WorkspaceInfo wkInfo)
        {
            IList returnList = new List<ReportLine>();
            IList partialList;

            UpdateCmdImpl update = new UpdateCmdImpl(mCmdNotifier);

            // With no files selected, returnList stays the empty list created above, and the
            // directory results are added to it.
            if (filesSelected.Count > 0)
            {
                update.SetAllowedDirs(null);
                update.SetAllowedFiles(filesSelected);
                returnList = update.Update(
                    wkInfo.ClientPath, flags).GetMessages();
            }

            if (dirsSelected.Count > 0)
            {
                update.SetAllowedFiles(null);
                update.SetAllowedDirs(dirsSelected);

                partialList =  update.Update(
                    wkInfo.ClientPath, flags).GetMessages();

                // Directory messages are appended after the file messages.
                foreach (ReportLine line in partialList)
                {
                    returnList.Add(line);
                }
            }
            
            return returnList;
        }

        /// <summary>
        /// Returns a new PathResolver, which CreateWorkspaceResolver can then take.
        /// </summary>
        public IPathResolver CreatePathResolver()
        {
            return new PathResolver();
        }

        public IWorkspaceResolver CreateWorkspaceResolver(IPathResolver pathResolver)
        {
            return new WorkspaceResolver(pathResolver);
        }

        /// <summary>
        /// Builds the history of a branch through BranchCmdImpl.
        /// </summary>
        public BranchHistory DescribeBranchHistory(BranchInfo branchInfo, RepositoryInfo repInfo)
        {
            BranchCmdImpl branchCmd = new BranchCmdImpl(mCmdNotifier);
            return branchCmd.GetBranchHistory(repInfo, branchInfo);
        }

        /// <summary>
        /// Creates a secured path for the given branches with the ACL parameters.
        /// </summary>
        public SecuredPathInfo CreateSecuredPath(
            RepositoryInfo repInfo,
            string path,
            string tag,
            long[] brIds,
            AclParams aclParams)
        {
            SecuredPathCmdImpl securedPathCmd =
                new SecuredPathCmdImpl(mCmdNotifier);

            return securedPathCmd.CreateSecuredPath(
                repInfo, path, tag, brIds, aclParams);
        }

        public void DeleteSecuredPath(
            RepositoryInfo repInfo,
            SecuredPathInfo secPathInfo)
        {
            SecuredPathCmdImpl securedPathCmd =
                new SecuredPathCmdImpl(mCmdNotifier);

            securedPathCmd.DeleteSecuredPath(repInfo, secPathInfo);
        }

        /// <summary>
        /// Replaces a secured path's branch list and ACL parameters and returns the result.
        /// </summary>
        public SecuredPathInfo UpdateSecuredPath(
            RepositoryInfo repInfo,
            SecuredPathInfo secPathInfo,
            long[] newBrIds,
            AclParams aclParams)
        {
            SecuredPathCmdImpl securedPathCmd =
                new SecuredPathCmdImpl(mCmdNotifier);

            return securedPathCmd.UpdateSecuredPath(
                repInfo, secPathInfo, newBrIds, aclParams);
        }

        /// <summary>
        /// Lists every secured path in the repository.
        /// </summary>
        public IList<SecuredPathInfo> GetAllSecuredPaths(RepositoryInfo repInfo)
        {
            SecuredPathCmdImpl securedPathCmd = new SecuredPathCmdImpl(mCmdNotifier);
            return securedPathCmd.GetAllSecuredPaths(repInfo);
        }

        /// <summary>
        /// Lists the secured paths that match the given path.
        /// </summary>
        public IList<SecuredPathInfo> GetSecuredPaths(RepositoryInfo repInfo, string path)
        {
            SecuredPathCmdImpl securedPathCmd = new SecuredPathCmdImpl(mCmdNotifier);
            return securedPathCmd.GetSecuredPaths(repInfo, path);
        }

        /// <summary>
        /// Creates a code review for a changeset with a title, numeric status and assignee.
        /// </summary>
        public ReviewInfo CreateCodeReviewForChangeset(
            RepositoryInfo repInfo,
            ChangesetInfo csInfo,
            string title,
            int status,
            SEID assignee)
        {
            CodeReviewCmdImpl codeReviewCmd = new CodeReviewCmdImpl(mCmdNotifier);
            return codeReviewCmd.CreateCodeReviewForChangeset(repInfo, csInfo, title, status, assignee);
        }

        /// <summary>
        /// Creates a code review for a branch, with the same inputs as for a changeset.
        /// </summary>
        public ReviewInfo CreateCodeReviewForBranch(
            RepositoryInfo repInfo,
            BranchInfo brInfo,
            string title,
            int status,
            SEID assignee)
        {
            CodeReviewCmdImpl codeReviewCmd = new CodeReviewCmdImpl(mCmdNotifier);
            return codeReviewCmd.CreateCodeReviewForBranch(repInfo, brInfo, title, status, assignee);
        }

        /// <summary>
        /// This instance is passed to the command so it can make further calls through these base
        /// commands.
        /// </summary>
        public ReviewInfo GetCodeReviewInfo(RepositoryInfo repInfo, long reviewId)
        {
            CodeReviewCmdImpl codeReviewCmd = new CodeReviewCmdImpl(mCmdNotifier);
            return codeReviewCmd.GetCodeReviewInfo(this, repInfo, reviewId);
        }

        public void EditCodeReview(
            RepositoryInfo repInfo,
            ReviewInfo editedReview)
        {
            CodeReviewCmdImpl codeReviewCmd = new CodeReviewCmdImpl(mCmdNotifier);
            codeReviewCmd.EditCodeReview(repInfo, editedReview);
        }

        public void DeleteCodeReview(
            RepositoryInfo repInfo,
            long reviewId)
        {
            CodeReviewCmdImpl codeReviewCmd = new CodeReviewCmdImpl(mCmdNotifier);
            codeReviewCmd.DeleteCodeReview(repInfo, reviewId);
        }

        /// <summary>
        /// Walks the tree depth-first with an explicit stack instead of recursion, so deep trees
        /// cannot overflow the call stack. Null nodes are skipped, and the children of xlink nodes
        /// are still visited. Siblings are pushed in order and popped in reverse, so xlinks come
        /// back in reverse sibling order.
        /// </summary>
        static List<ClientXlink> GetXlinksInTree(TreeNode root)
        {
            List<ClientXlink> xlinks = new List<ClientXlink>();
            var pending = new Stack<TreeNode>();

            pending.Push(root);

            while (pending.Count > 0)
            {
                TreeNode node = pending.Pop();

                if (node == null)
                    continue;

                if (XlinkTreeNode.IsXlinkNode(node))
                {
                    // The as cast adds null to the list if the xlink is not a ClientXlink.
                    xlinks.Add(XlinkTreeNode.GetXlink(node) as ClientXlink);
                }

                if (!node.HasChildren)
                    continue;

                foreach (TreeNode node2 in node.Children)
                    pending.Push(node2);
            }

            return xlinks;
        }

        /// <summary>
        /// Logger for branch creation timing, shared by all instances.
        /// </summary>
        static readonly ILog branchLog = LogManager.GetLogger("Branch");
    }
}
