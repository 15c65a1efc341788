/*
 * Runs a console merge: it validates and reads the options, resolves the merge spec into a
 * MergeSource tied to a repository and optionally a workspace mount, and obtains a MergeResult
 * either from a stored file or by computing it. It then prints status, contributors and
 * operations, lets directory conflicts be resolved, and applies the merge to the workspace or,
 * when a destination is given, writes new changesets or shelves directly. Execute is the main
 * path; ApplyShelve and ResolveConflictsAndProcessMerges reuse the same steps with their own
 * inputs. The mUserOptions field is shared state that almost every method reads, including the
 * notification overrides, so it must be assigned before they run. Solved conflicts and the merge
 * result are persisted through MergeStorage under file names taken from those options, so a later
 * run can pick up stored results.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.Client.Common;
using Codice.Client.Common.ConsoleOutput;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.BaseCommands.CheckIn;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.BaseCommands.Merge.MergeTo;
using Codice.Client.BaseCommands.WkStatus.Printers;
using Codice.CM.Common.Merge;
using Codice.Client.Common.EventTracking;
using Codice.CM.Client.Differences.Merge;
using Codice.CM.WorkspaceServer;
using Codice.Utils;
using Codice.CM.Common.Replication;
using Codice.CM.Common.Purge;

namespace Codice.Client.BaseCommands
{
    public class MergeCmd : BaseConsoleCmd
    {
        /// <summary>
        /// The constants below are plain tokens grouped by kind: status results, contributor roles,
        /// directory conflict kinds, diff kinds, file conflict kinds, warnings and operation names.
        /// Being internal, they are visible only inside this assembly.
        /// </summary>
        internal const string STATUS_PREFIX = "STATUS";
        internal const string STATUS_NO_MERGES = "NO_MERGES_DETECTED"; //The server doesn't detect any merge.
        internal const string STATUS_ALREADY_CONNECTED = "ALREADY_CONNECTED"; //Merge already connected.
        internal const string STATUS_ALREADY_SUBTRACTED = "ALREADY_SUBTRACTED"; //Subtractive merge already done.
        internal const string STATUS_NOT_CONNECTED = "NOT_CONNECTED"; //Merge cannot be connected.
        internal const string STATUS_INVALID_INTERVAL = "INVALID_INTERVAL"; //Merge on the interval cannot be connected.

        internal const string CONTRIBUTORS_PREFIX = "CONTRIBUTOR"; // SRC|DST|BASE|<file>
        internal const string CONTRIBUTORS_SOURCE = "SRC";
        internal const string CONTRIBUTORS_DESTINATION = "DST";
        internal const string CONTRIBUTORS_ANCESTOR = "BASE";

        internal const string DIR_CONFLIT = "DIR_CONFLICT"; // Not more than one directory has been modified to have this path.
        internal const string ADD_MOVE_CONFLICT = "ADD_MV"; // Add against: remote move - local move.
        internal const string CHANGE_DELETE_CONFLICT = "CHG_RM"; // Change against: remote delete - local delete
        internal const string CYCLE_MOVE_CONFLICT = "CYCLE"; // Moved items form a cycle.
        internal const string DELETE_CHANGE_CONFLICT = "RM_CHG"; // Delete against: remote change - local change
        internal const string DELETE_MOVE_CONFLICT = "RM_MV"; // Delete against: remote move - local move
        internal const string DIVERGENT_MOVE_CONFLICT = "DIV_MV"; // Item has been moved to more than one parent.
        internal const string EVIL_TWIN_CONFLICT = "EVIL"; // Diverged branches.
        internal const string LOADED_TWICE_CONFLICT = "TWICE"; // Remotely created paths loaded twice in the workspace.
        internal const string MOVE_ADD_CONFLICT = "MV_ADD"; // Move against: remote add - local add
        internal const string MOVE_DELETE_CONFLICT = "MV_RM"; // Move against: remote delete - local delete
        internal const string MOVE_EVIL_TWIN_CONFLICT = "MV_EVIL"; // Move against: remote move - local move
        internal const string XLINK_CONFLICT = "XLINK"; // Cross link error.

        /// <summary>
        /// Short tokens naming each kind of difference.
        /// </summary>
        internal const string DIFF_FSPROT = "FSPROT";
        internal const string DIFF_ADDED = "ADD";
        internal const string DIFF_DELETED = "RM";
        internal const string DIFF_MOVED = "MV";
        internal const string DIFF_CHANGED = "CHG";

        internal const string FILE_CONFLICT = "FILE_CONFLICT"; // File conflicts.
        internal const string FILE_MODIFIED_ON_SOURCE = "FILE_SRC";

        internal const string TO_APPLY = "APPLY"; //KEYWORD PRESENT ON ALL OPERATIONS

        //KEYWORDS FOR DELETE-DELETE WARNINGS
        internal const string DELETE_DELETE_WARNING = "RM_RM_WARN";  // Delete against delete.
        internal const string PATH_IN_CONFLICT_WARNING = "PATH_CONFLICT_WARN";
        internal const string DISCARDED_OPERTAION_WARNING = "DIS_OP_WARN";

        /// <summary>
        /// Tokens naming the operations applied to an item.
        /// </summary>
        internal const string OP_MERGE = "DO_MERGE";
        internal const string OP_COPIED = "DO_COPIED";
        internal const string OP_MOVED = "DO_MOVED";
        internal const string OP_DELETED = "DO_DELETED";

        /// <summary>
        /// Applies a shelve to a workspace mount. The steps run in order: fill the destination
        /// changeset from the workspace, compute or reload the result, narrow it to pathsToApply,
        /// print, resolve directory conflicts under the same path filter, and then process the
        /// merges. When bPreviewOnly is true, it stops after printing, so nothing is checked for
        /// pending conflicts and nothing is applied.
        /// </summary>
        internal void ApplyShelve(
            WorkspaceInfo wkInfo, 
            MergeSource mergeSource,
            MountPointWithPath mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress, 
            MergeResolutionOptions resolutionOptions,
            bool bPreviewOnly,
            List<string> pathsToApply)
        {
            // A fresh MergeUserOptions replaces any options read by Execute, so the storage file
            // names and automatic resolution settings used below come from the defaults and not
            // from the command line.
            mUserOptions = new MergeUserOptions();

            MergeConflictArray solvedConflicts = GetSolvedConflicts();

            // Sets mergeSource.dstCsetId to the changeset loaded in the mount, so the merge is
            // computed against what the workspace actually has.
            FillMergeSourceWithWorkspaceInfo(wkInfo, mergeSource, mount);

            ApplyMerge applyMerge = BuildMerge.ApplyMergeImplForShelve(
                wkInfo, this, null);

            MergeResult mergeResult = GetMergeResult(
                wkInfo, mergeSource, mount.Mount, changedTree,
                storeMergeProgress, null, solvedConflicts);

            // Drops conflicts outside the requested paths before anything is printed, so the
            // preview shows only the selected part of the shelve.
            FilterShelveToApply.Filter(mount, mergeResult.ResultConflicts, pathsToApply);

            PrintOperations(mergeSource, mergeResult, mount);

            // The count is captured before interactive resolution so the operations are printed
            // again only if resolution changed the set of solved conflicts.
            int solvedConflictsCount = solvedConflicts.Count;

            // The same path filter goes to the resolver so it can narrow the result again when it
            // recalculates the merge after a conflict is solved.
            InteractiveDirConflictsResolver.IFilterMergeResult conflictFilter =
                new FilterShelveToApplyByPath(pathsToApply);

            mergeResult = InteractiveConflictResolution(
                wkInfo,
                mergeSource,
                mergeResult,
                mount,
                changedTree,
                storeMergeProgress,
                solvedConflicts,
                conflictFilter);

            if (solvedConflictsCount != solvedConflicts.Count)
                PrintOperations(mergeSource, mergeResult, mount);

            if (bPreviewOnly)
                return;

            // Throws if any directory conflict is still unsolved, so no files are touched while
            // directory conflicts remain.
            CheckPendingDirectoryConflicts(mergeResult);

            // An empty list is passed as the file conflicts to resolve here, while Execute passes
            // its positional paths.
            ProcessMerges(
                applyMerge, mergeSource, mergeResult, mount,
                solvedConflicts, resolutionOptions, new List<string>());
        }

        /// <summary>
        /// Takes a merge result already computed by the caller, starts from an empty solved list
        /// instead of the stored one, resolves directory conflicts without a filter and then
        /// processes the merges. Like ApplyShelve, it resets mUserOptions first, because
        /// InteractiveConflictResolution and SaveSolvedConflict read it.
        /// </summary>
        internal void ResolveConflictsAndProcessMerges(
            WorkspaceInfo wkInfo, 
            ApplyMerge applyMerge, 
            MergeSource mergeSource,
            MergeResult mergeResult,
            MountPointWithPath mount, 
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress, 
            MergeResolutionOptions resolutionOptions)
        {
            mUserOptions = new MergeUserOptions();

            MergeConflictArray solvedConflicts = new MergeConflictArray();

            mergeResult = InteractiveConflictResolution(
                wkInfo, mergeSource, mergeResult, mount,
                changedTree, storeMergeProgress, solvedConflicts, null);

            ProcessMerges(
                applyMerge, mergeSource, mergeResult, mount,
                solvedConflicts, resolutionOptions, null);
        }

        /// <summary>
        /// All three help texts come from localized resources looked up by fixed keys.
        /// </summary>
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_MERGE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_MERGE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_MERGE");
        }

        /// <summary>
        /// Checks run in a fixed order and each one returns early on failure. Option names are
        /// checked, then values. The completed-merge shortcut is handled next, then the spec is
        /// read and the shelve rules applied. The server-side XLink path comes after that, then the
        /// client-side merge-to path. Next come the pending-changes check and the merge
        /// calculation, then printing and plugin resolution. Finally the merge is applied to the
        /// workspace, or to a destination through MergeToApplier.
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            string error;
            // Rejects unknown option names, using the list built by GetMergeOptions, before any
            // value is parsed.
            if (!CheckCommandOptions.Check(cla, GetMergeOptions(), out error))
            {
                NotifyError(error);
                NotifyError(GetUsage(cla));
                return (int)ExitCodes.Error;
            }

            mUserOptions = MergeUserOptionsCla.Read(cla, GetXmlOutputConfig(cla));

            // A null return means the option values could not be read, so usage is shown and the
            // command fails.
            if (mUserOptions == null)
            {
                NotifyError(GetUsage(cla));
                return (int)ExitCodes.Error;
            }

            // Resolving a conflict for a plugin cannot be combined with XML output; the
            // combination is reported as a usage error.
            if (mUserOptions.bResolveConflictForPlugin &&
                mUserOptions.xmlConfig != null)
            {
                NotifyError(GetUsage(cla));
                return (int)ExitCodes.Error;
            }

            ReadMachineReadableOptions(cla);

            // The flag is true only when no destination was given, that is when the merge targets
            // the workspace. wkInfo may be null, and the changes-tree lookup below handles that
            // case.
            WorkspaceInfo wkInfo = GetCurrentWorkspace(string.IsNullOrEmpty(mUserOptions.destination));

            // Only marks the in-progress merge of the workspace as completed and exits. No spec is
            // read and nothing is merged.
            if (mUserOptions.bSetCurrentMergeAsCompleted)
            {
                StoreMergeProgress.SetMergeInProgressAsCompleted(
                    wkInfo, BuildMerge.ProgressForMerge(wkInfo));
                return (int)ExitCodes.Success;
            }

            RepositoryInfo repInfo = GetCurrentRepository();

            ObjectSpec mergeSpec = GetMergeSpec(cla, repInfo);

            // GetMergeSpec has already printed usage when it returns null.
            if (mergeSpec == null)
                return (int)ExitCodes.Error;

            // A MarkerSpec source never cherry-picks. A BranchSpec source that cherry-picks is
            // turned into an interval merge.
            if (mergeSpec is MarkerSpec)
                mUserOptions.bCherryPicking = false;

            if (mergeSpec is BranchSpec && mUserOptions.bCherryPicking)
                mUserOptions.bInterval = true;

            // A shelve source is always applied as a forced cherry-pick, and only when
            // IsValidShelveSpec accepts the options.
            if (mergeSpec is ShelveSpec)
            {
                if (!IsValidShelveSpec(mUserOptions))
                {
                    NotifyError(GetUsage(cla));
                    return (int)ExitCodes.Error;
                }

                mUserOptions.bCherryPicking = true;
                mUserOptions.bForced = true;
            }

            string argument;
            List<string> pathsToApply = new List<string>();
            // Every remaining positional argument is a path. It is passed to ProcessMerges as the
            // list of file conflicts to resolve.
            while((argument = cla.ReadArgument()) != null)
            {
                pathsToApply.Add(argument);
            }

            TreeChangedNode changedTree = wkInfo == null ? null :
                CmConnection.Get().GetWorkspaceTreeHandler().GetChangesTree(wkInfo);

            MountPointWithPath mountWithPath;
            MergeSource mergeSource = GetMergeSource(
                repInfo, wkInfo, mergeSpec, mUserOptions, out mountWithPath);

            // With server-side XLink resolution, the whole merge is delegated to the server, and
            // no local result, conflict resolution or workspace check runs.
            if (mUserOptions.bServerXlinkResolution)
            {
                return ExecuteInternalServerSideMergeTo(
                    mergeSource, GetComment(cla));
            }

            StoreMergeProgress storeMergeProgress;
            ApplyMerge applyMerge;
            // A negative source changeset id is handled as a shelve, so it gets shelve progress
            // storage and the shelve applier. Any other id gets the regular merge variants.
            if (mergeSource.srcCsetId < 0)
            {
                storeMergeProgress = BuildMerge.ProgressForShelve(wkInfo);
                applyMerge = BuildMerge.ApplyMergeForShelveWithMergeProgress(
                    wkInfo, this, storeMergeProgress);
            }
            else
            {
                storeMergeProgress = BuildMerge.ProgressForMerge(wkInfo);
                applyMerge = BuildMerge.ApplyMergeForRegularMergeWithMergeProgress(
                    wkInfo, this, storeMergeProgress);
            }

            // When server-side merge is disabled but a destination is given and the merge is
            // requested, the client performs MergeTo itself. It prints the operations and the
            // created changeset, then returns. Because of this, the destination branch further
            // down is reached only with server-side merge enabled or without bDoMerge.
            if (!ClientConfig.Get().GetClientConfigData().IsServerSideMergeEnabled() 
                && !string.IsNullOrEmpty(mUserOptions.destination)
                && mUserOptions.bDoMerge)
            {
                MergeToResult mergeToResult = applyMerge.MergeTo(mergeSource, GetComment(cla));
                
                PrintOperations(mergeSource, mergeToResult.MergeResult, mountWithPath);

                NotifyRawMessage(string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CreatedChangesetNumber),
                        mergeToResult.CreatedChangesetId),
                        EventTrackingTokens.CHANGESET,
                        mergeToResult.CreatedChangesetId
                );
                
                return (int)ExitCodes.Success;
            }            
            
            MergeConflictArray resolvedConflicts = GetSolvedConflicts();

            // Any stored solved conflict means this run continues an earlier merge rather than
            // starting one; see IsStartingMerge.
            bool bStartingMerge = IsStartingMerge(
                storeMergeProgress, mountWithPath.Mount, mergeSource, resolvedConflicts);

            // Pending workspace changes block a merge only when it is just starting, the
            // configuration disallows merging with pending changes, and the target is the
            // workspace. In that case the status is printed unless silent mode is on, and the
            // command fails.
            if (bStartingMerge &&
                !ClientConfig.Get().MergeWithPendingChanges() &&
                string.IsNullOrEmpty(mUserOptions.destination))
            {
                WorkspaceStatusResult statusResult = GetWorkspaceStatus(wkInfo);
                if (statusResult.Changes.Count > 0)
                {
                    NotifyError(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdErrorMergeWithModifiedItems));

                    if (!mUserOptions.bSilent)
                        PrintWorkspaceStatus(wkInfo, statusResult, this);

                    return (int)ExitCodes.Error;
                }
            }

            // The StartingMerge flag goes into the merge options so the calculation knows no
            // earlier progress applies.
            if (bStartingMerge)
                mergeSource.mergeOptions |= MergeOptions.StartingMerge;

            MergeResult merges = GetMergeResult(wkInfo, mergeSource, mountWithPath.Mount,
                changedTree, storeMergeProgress, null, resolvedConflicts);

            if (!mUserOptions.bNoTotalMode)
            {
                PrintMergeStatus(merges);
            }

            // A result status that IsValidMergeResultStatus rejects still ends with Success. It
            // prints only the contributors, when asked for, and nothing is applied.
            if (!BaseCommands.Merge.IsValidMergeResultStatus.Check(merges))
            {
                if (mUserOptions.bPrintContributors)
                    PrintContributors(mergeSource, merges);

                return (int)ExitCodes.Success;
            }

            // Resolves the one conflict named in the options and saves the state. The check below
            // then returns before anything is applied.
            if (mUserOptions.bResolveConflictForPlugin)
            {
                merges = ResolveConflictForPlugin(
                    wkInfo, mergeSource, merges, 
                    mountWithPath.Mount, changedTree, 
                    storeMergeProgress, resolvedConflicts);
            }

            if (mUserOptions.bPrintContributors)
            {
                PrintContributors(mergeSource, merges);
            }

            if (mUserOptions.bPrintOps)
            {
                PrintOperations(mergeSource, merges, mountWithPath);
            }

            if (!mUserOptions.bDoMerge || mUserOptions.bResolveConflictForPlugin)
                return (int)ExitCodes.Success;

            // Interactive resolution may return a recalculated result, which replaces merges for
            // all later steps.
            if (!mUserOptions.bIsInteractiveDirectoryConflictsResolutionDisabled)
            {
                merges = InteractiveConflictResolution(wkInfo, mergeSource, merges,
                    mountWithPath, changedTree,
                    storeMergeProgress, resolvedConflicts, null);
            }

            // Throws if directory conflicts remain, so neither the workspace nor a destination is
            // changed with them unsolved.
            CheckPendingDirectoryConflicts(merges);

            MergeResolutionOptions resolutionOptions = GetMergeResolutionOptions(cla);

            // With no destination, the merge is applied to the workspace mount.
            if (string.IsNullOrEmpty(mUserOptions.destination))
            {
                ProcessMerges(
                    applyMerge, mergeSource, merges, mountWithPath, 
                    resolvedConflicts, resolutionOptions, pathsToApply);

                return (int)ExitCodes.Success;
            }
        
            // For a destination, every file conflict must be solved up front. If any stays
            // pending, the local data gathered for the solved ones is deleted and an exception
            // stops the command before any changeset is created.
            MergeSolvedFileConflicts solvedFileConflicts = new MergeSolvedFileConflicts();

            if (!MergeToFileConflictResolver.TrySolveMergeToFileConflicts(
                mergeSource, merges, resolutionOptions, solvedFileConflicts, null,
                new MergeToFileTypeChecker(wkInfo, true), null))
            {
                MergeToFileConflictCleaner.DeleteMergeToFileConflictsLocalData(solvedFileConflicts);
                throw new CmClientException("MERGE_TO_PENDING_FILE_CONFLICTS");
            }

            // Creates the changesets, or shelves, on the destination. It also reports further
            // merges that are still needed, and both lists are printed next.
            ClientMergeToResult createdCsetMerge = MergeToApplier.ApplyMergeTo(
                mergeSource, 
                merges, 
                resolvedConflicts, 
                GetComment(cla), 
                solvedFileConflicts, 
                CmConnection.Get().GetOperationsHandler());

            PrintCreatedChangesets(createdCsetMerge.CreatedCsets, mUserOptions.bCreateShelve);
            PrintNeededMerges(createdCsetMerge.NeededMerges);

            return (int)ExitCodes.Success;
        }

        /// <summary>
        /// A new GUID is split into two longs that become the Id and ItemId of an otherwise empty
        /// revision. That revision roots an empty changes tree sent as wkChanges. The same GUID is
        /// then passed to ExecuteAfterTrigger on the same server, so the MergeTo call and the
        /// after-trigger share one transaction id.
        /// </summary>
        int ExecuteInternalServerSideMergeTo(
            MergeSource mergeSource, string comment)
        {
            System.Guid newTransactionId = System.Guid.NewGuid();

            RevisionInfo emptyTrigRevision = new RevisionInfo();
            ConfigurationSection.GuidToLongs(newTransactionId, out emptyTrigRevision.Id, out emptyTrigRevision.ItemId);

            mergeSource.wkChanges = new Codice.CM.Common.Serialization.SerializedTreeChangedNode(
                RepId.Invalid,
                new CM.Common.Tree.ChangedNode("", emptyTrigRevision, 0),
                false);
            string serverForMerge = mergeSource.repInfo.Server;

            MergeToResult mergeResult = CmConnection.Get().GetItemHandler(serverForMerge).MergeTo(mergeSource, comment);

            CmConnection.Get().GetTriggerHandler(serverForMerge).ExecuteAfterTrigger(newTransactionId);

            NotifyRawMessage(string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CreatedChangesetNumber),
                mergeResult.CreatedChangesetId),
                EventTrackingTokens.CHANGESET,
                mergeResult.CreatedChangesetId);

            return (int)ExitCodes.Success;
        }

        /// <summary>
        /// A shelve source is rejected when an ancestor is given or a shelve is to be created.
        /// Otherwise it is accepted when server-side XLink resolution is requested, or else only
        /// when server-side merge is enabled in the client configuration.
        /// </summary>
        static bool IsValidShelveSpec(MergeUserOptions userOptions)
        {
            if (!string.IsNullOrEmpty(userOptions.ancestor))
                return false;

            if (userOptions.bCreateShelve)
                return false;

            if (userOptions.bServerXlinkResolution)
                return true;

            return ClientConfig.Get().GetClientConfigData().IsServerSideMergeEnabled();
        }

        /// <summary>
        /// Prints one message per pending merge, naming the destination branch, repository, server,
        /// mount path and source changeset. The same values are passed as raw event fields.
        /// </summary>
        void PrintNeededMerges(List<ClientMergeToResult.MergeInfo> neededMerges)
        {
            foreach (ClientMergeToResult.MergeInfo neededMerge in neededMerges)
            {
                NotifyRawMessage(string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MergeToMergeNeeded),
                        neededMerge.DestinationBranchInfo.Name,
                        neededMerge.Mount.RepSpec.Name,
                        neededMerge.Mount.RepSpec.Server,
                        neededMerge.Mount.MountPath,
                        neededMerge.SourceChangesetId),
                        EventTrackingTokens.MERGE_NEEDED,
                        neededMerge.SourceChangesetId,
                        neededMerge.DestinationBranchInfo.Name,
                        neededMerge.Mount.RepSpec.Name,
                        neededMerge.Mount.RepSpec.Server);
            }
        }

        /// <summary>
        /// Does nothing for an empty list. Otherwise all specs go into a single message, joined by
        /// commas in machine-readable mode and by line breaks otherwise. The wording depends on
        /// whether shelves or changesets were created.
        /// </summary>
        void PrintCreatedChangesets(
            List<ClientMergeToResult.CreatedCsInfo> createdCsets, 
            bool bIsShelveResult)
        {
            if (createdCsets.Count == 0)
                return;

            string[] createdCsetSpecs = GetCreatedCsetSpecs(
                createdCsets, bIsShelveResult);

            string newLineValue = mbMachineReadable ? "," :
                Environment.NewLine;

            string createdCsetSpec = string.Join(newLineValue, createdCsetSpecs);

            if (bIsShelveResult)
            {
                NotifyRawMessage(string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CreatedShelveNumber),
                    createdCsetSpec),
                    EventTrackingTokens.SHELVE,
                    createdCsetSpec);
            }
            else
            {
                NotifyRawMessage(string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CreatedChangesetNumber),
                    createdCsetSpec),
                    EventTrackingTokens.CHANGESET,
                    createdCsetSpec);
            }
        }

        /// <summary>
        /// Builds one spec string per created item, in list order. For example, changeset 12 on
        /// branch /main of repository r at server s, mounted at /, gives "cs:12@/main@r@s
        /// (mount:'/')". Shelve ids are printed as absolute values, so an id of -5 gives "sh:5@r@s
        /// (mount:'/')" with no branch part.
        /// </summary>
        static string[] GetCreatedCsetSpecs(
            List<ClientMergeToResult.CreatedCsInfo> createdCsets, bool bIsShelveResult)
        {
            string[] createdCsetSpecs = new string[createdCsets.Count];

            for (int i = 0; i < createdCsets.Count; i++)
            {
                ClientMergeToResult.CreatedCsInfo createdCset = createdCsets[i];

                if (bIsShelveResult)
                {
                    createdCsetSpecs[i] = string.Format("sh:{0}@{1}@{2} (mount:'{3}')",
                        Math.Abs(createdCset.ChangesetId),
                        createdCset.Mount.RepSpec.Name,
                        createdCset.Mount.RepSpec.Server,
                        createdCset.Mount.MountPath);
                    continue;
                }

                createdCsetSpecs[i] = string.Format("cs:{0}@{1}@{2}@{3} (mount:'{4}')",
                    createdCset.ChangesetId,
                    createdCset.DestinationBranchInfo.Name,
                    createdCset.Mount.RepSpec.Name,
                    createdCset.Mount.RepSpec.Server,
                    createdCset.Mount.MountPath);
            }

            return createdCsetSpecs;
        }

        /// <summary>
        /// Stored solved conflicts always mean the merge is already under way, and a null list
        /// counts as empty. A nonzero destination branch id always counts as starting. Otherwise, a
        /// merge recorded in progress on the mount means continuing, and anything else counts as
        /// starting unless this same merge was recorded as completed.
        /// </summary>
        public static bool IsStartingMerge(
            StoreMergeProgress storeMergeProgress,
            MountPoint mount, MergeSource mergeSource, MergeConflictArray solvedConflicts)
        {
            if (solvedConflicts != null && solvedConflicts.Count > 0)
                return false;

            if (mergeSource.dstBrId != 0)
                return true;

            if (storeMergeProgress.IsMergeInProgress(mount))
                return false;

            return !storeMergeProgress.IsCurrentMergeCompleted(mount, mergeSource);
        }

        /// <summary>
        /// The resolution type, contributor and check flags come from the parsed user options.
        /// Encoding and comparison method are read directly from the command line.
        /// </summary>
        MergeResolutionOptions GetMergeResolutionOptions(
            Codice.Client.Common.CommandLineArguments cla)
        {
            MergeResolutionOptions options = new MergeResolutionOptions(
                mUserOptions.mergeResolutionType,
                mUserOptions.contributor,
                mUserOptions.bSkipPromotedCheck,
                mUserOptions.bInteractiveFileConflictsResolutionDisabled);

            KnownCommandOptions.MergeEncoding.Read(options, cla);
            options.ComparisonMethod = KnownCommandOptions.MergeComparison.Read(cla);

            return options;
        }

        /// <summary>
        /// A merge result stored in the options' result file wins. It is updated with the resolved
        /// conflicts and returned without being saved again. Only when nothing is stored is the
        /// merge computed, and then the result and the solved conflicts are both saved.
        /// mUserOptions may be null here, in which case no file name is used and nothing is saved.
        /// </summary>
        public MergeResult GetMergeResult(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            MountPoint mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            ICloakedRulesLoader cloakedRulesLoader,
            MergeConflictArray resolvedConflicts)
        {
            string mergeResultFile = mUserOptions == null ? null : mUserOptions.mergeResultFile;

            MergeResult result = MergeStorage.ReadMergeResult(mergeResultFile);

            if (result != null)
            {
                SolvedConflicts.Update(result, resolvedConflicts);

                return result;
            }

            result = FindMerge(
                wkInfo, mergeSource, mount,
                changedTree, storeMergeProgress,
                resolvedConflicts, cloakedRulesLoader);

            SaveSolvedConflict(result, resolvedConflicts);

            return result;
        }

        /// <summary>
        /// Does nothing without options. Otherwise it writes the solved conflicts and the result to
        /// their files, so a later call to GetMergeResult or GetSolvedConflicts reads them back.
        /// </summary>
        void SaveSolvedConflict(MergeResult result, IList solvedConflicts)
        {
            if (mUserOptions == null)
                return;

            MergeStorage.SaveSolvedConflicts(mUserOptions.solvedConflictsFile, solvedConflicts);
            MergeStorage.SaveMergeResult(mUserOptions.mergeResultFile, result);
        }

        /// <summary>
        /// Resolves only the conflict named in the options, with the option and extra info the
        /// options supply, then persists the new state so the plugin can call the command again.
        /// </summary>
        MergeResult ResolveConflictForPlugin(
            WorkspaceInfo wkInfo, MergeSource mergeSource,
            MergeResult mergeResult, MountPoint mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            MergeConflictArray solvedConflicts)
        {
            MergeResult result = DirConflictResolver.ResolveConflict(
                wkInfo, this,
                mergeSource, mergeResult, mount,
                changedTree, storeMergeProgress, null,
                solvedConflicts,
                mUserOptions.ConflictToResolve,
                mUserOptions.ResolutionOption,
                mUserOptions.ResolutionInfo);

            SaveSolvedConflict(result, solvedConflicts);
            return result;
        }

        /// <summary>
        /// Computes the merge from scratch, taking the already solved conflicts into account and
        /// using the operations and workspace tree handlers of the current connection.
        /// </summary>
        internal MergeResult FindMerge(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            MountPoint mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            MergeConflictArray resolvedConflicts,
            ICloakedRulesLoader cloakedRulesLoader)
        {
            return Merge.FindMerge.FindWithSolvedConflicts(
                wkInfo, mergeSource, mount, changedTree, storeMergeProgress,
                resolvedConflicts, false,
                CmConnection.Get().GetOperationsHandler(),
                CmConnection.Get().GetWorkspaceTreeHandler(),
                cloakedRulesLoader);
        }

        /// <summary>
        /// Without options, starts from an empty list. Otherwise the stored conflicts are copied
        /// into a new array, so later additions do not touch the sequence returned by storage.
        /// </summary>
        public MergeConflictArray GetSolvedConflicts()
        {
            if (mUserOptions == null)
                return new MergeConflictArray();

            return new MergeConflictArray(
                new ArrayList(
                    MergeStorage.ReadSolvedConflicts(mUserOptions.solvedConflictsFile)));
        }

        /// <summary>
        /// Automatic resolution rules come from the options, and answers are read from the console.
        /// The resolver fills solvedConflicts as it goes, and the state is saved afterwards so a
        /// later run can continue from it.
        /// </summary>
        MergeResult InteractiveConflictResolution(
            WorkspaceInfo wkInfo, MergeSource mergeSource,
            MergeResult mergeResult, MountPointWithPath mount,
            TreeChangedNode changedTree,
            StoreMergeProgress storeMergeProgress,
            MergeConflictArray solvedConflicts,
            InteractiveDirConflictsResolver.IFilterMergeResult filter)
        {
            AutomaticConflictConfigurator autoConflictConfigurator =
                new AutomaticConflictConfigurator(mUserOptions.AutomaticConflictResolution);

            InteractiveDirConflictsResolver conflictsResolver =
                new InteractiveDirConflictsResolver(
                    wkInfo, this, GetConsoleReader(), storeMergeProgress,
                    autoConflictConfigurator, filter);

            MergeResult result = conflictsResolver.ResolveConflicts(
                mergeSource, mergeResult, mount,
                solvedConflicts, changedTree, null);

            SaveSolvedConflict(result, solvedConflicts);
            return result;
        }

        /// <summary>
        /// The filter keeps only what is to be processed now, restricted to fileConflictsToResolve
        /// when given. Both the filtered result and the full result are handed to ApplyMerge, and
        /// each call gets a new, empty MergeSolvedFileConflicts.
        /// </summary>
        public void ProcessMerges(
            ApplyMerge applyMerge,
            MergeSource mergeSource, MergeResult mergeResult,
            MountPointWithPath mount, IList solvedConflicts,
            MergeResolutionOptions resolutionOptions,
            List<string> fileConflictsToResolve)
        {
            MergeResult mergeResultToProcess = MergeResultFilter.FilterChangedOnSourceAndDestination(
                mergeResult, mount, fileConflictsToResolve, true);

            applyMerge.ProcessMerges(
                mergeSource, mergeResultToProcess, mergeResult, mount,
                new MergeSolvedFileConflicts(), null,
                solvedConflicts, resolutionOptions);
        }

        /// <summary>
        /// Returns quietly when no directory conflicts are pending. One conflict raises the
        /// singular error; two or more raise the plural error carrying the count.
        /// </summary>
        public static void CheckPendingDirectoryConflicts(
            MergeResult mergeResult)
        {
            int numConflicts = PendingDirectoryConflictCount.Get(mergeResult);
            if (numConflicts == 0)
                return;

            if (numConflicts == 1)
                throw new CmClientException("PENDING_DIRECTORY_CONFLICT");

            throw new CmClientException("PENDING_DIRECTORY_CONFLICTS", numConflicts);
        }

        /// <summary>
        /// The destination is resolved as a destination spec when the merge is to be done, and as a
        /// plain source spec otherwise. Any destination gives a not-loaded root mount of the source
        /// repository and leaves dstCsetId unfilled. Without one, the mount is looked up in the
        /// workspace for that repository and the loaded changeset is filled in.
        /// </summary>
        public static MergeSource GetMergeSource(
            RepositoryInfo repInfo, WorkspaceInfo wkInfo,
            ObjectSpec mergeSpec, MergeUserOptions userOptions,
            out MountPointWithPath mount)
        {
            ChangesetSpec ancestorSpec = Client.Common.MergeSpecResolver.GetAncestorSpec(
                userOptions.ancestor, repInfo);

            RepObjectSpec destinationRepObjectSpec = userOptions.bDoMerge ? 
                Client.Common.MergeSpecResolver.GetDestinationSpec(userOptions.destination, repInfo) :
                Client.Common.MergeSpecResolver.ResolveMergeSourceSpec(userOptions.destination, repInfo);

            MergeSource mergeSource = MergeSourceBuilder.BuildMergeSource(
                repInfo,
                ancestorSpec,
                mergeSpec,
                destinationRepObjectSpec,
                BuildMergeParameters(userOptions));

            if (userOptions.bServerXlinkResolution)
                mergeSource.mergeOptions |= CM.Common.MergeOptions.SolveConflictsInServer;

            if (destinationRepObjectSpec != null)
            {
                mount = MountPointWithPath.BuildNotLoadedRootMountPoint(
                    mergeSource.repInfo);
                return mergeSource;
            }

            mount = GetMountPointForRep.Get(
                wkInfo, mergeSource.repInfo,
                userOptions.MountCmPath,
                CmConnection.Get().GetWorkspaceTreeHandler());

            FillMergeSourceWithWorkspaceInfo(wkInfo, mergeSource, mount);

            return mergeSource;
        }

        /// <summary>
        /// Reads the changeset currently loaded in the given mount and stores it as the merge
        /// destination changeset.
        /// </summary>
        public static void FillMergeSourceWithWorkspaceInfo(
            WorkspaceInfo wkInfo, MergeSource mergeSource, MountPointWithPath mount)
        {
            IWorkspaceLoadedChangesetFinder loadedChStateCalc = CmConnection.Get().GetWorkspaceTreeHandler();

            mergeSource.dstCsetId = loadedChStateCalc.
                GetLoadedChangeset(wkInfo, mount);
        }

        /// <summary>
        /// Copies the merge flags and strategy from the user options, one to one.
        /// </summary>
        static MergeParameters BuildMergeParameters(MergeUserOptions userOptions)
        {
            return new MergeParameters
            {
                CherryPicking = userOptions.bCherryPicking,
                Subtractive = userOptions.bSubtractive,
                Forced = userOptions.bForced,
                Strategy = userOptions.strategy,
                Interval = userOptions.bInterval,
                CreateShelve = userOptions.bCreateShelve,
                EnsureNoDstChanges = userOptions.bEnsureNoDstChanges
            };
        }

#region printers
        /// <summary>
        /// Silent mode suppresses the contributors and the status. PrintOperations has no such
        /// check and forwards the XML output configuration.
        /// </summary>
        void PrintContributors(MergeSource source, MergeResult merges)
        {
            if (mUserOptions.bSilent) return;
            
            MergePrinter printer = new MergePrinter(this);
            printer.PrintContributors(source, merges);
        }

        void PrintOperations(
            MergeSource source, 
            MergeResult merges,
            MountPointWithPath mount)
        {
            MergePrinter printer = new MergePrinter(this);
            printer.PrintOperations(source, merges, mount, mUserOptions.xmlConfig);
        }
 
        void PrintMergeStatus(MergeResult merges)
        {
            if (mUserOptions.bSilent) return;
            
            MergePrinter printer = new MergePrinter(this);
            printer.PrintStatus(merges); 
        }

        /// <summary>
        /// Silent mode drops every message. In machine-readable mode, only messages marked
        /// machine-readable pass through.
        /// </summary>
        public override void NotifyMessage(string msg, bool isMachineReadable)
        {
            //implements silent mode of notification msgs
            if (mUserOptions.bSilent)
                return;

            if (mbMachineReadable)
            {
                if (!isMachineReadable)
                    return;
            }

            base.NotifyMessage(msg, isMachineReadable);
        }

        /// <summary>
        /// Raw messages, such as the created changeset notices, are dropped only in silent mode.
        /// </summary>
        public override void NotifyRawMessage(string msg, params object[] rawFields)
        {
            //implements silent mode of notification msgs
            if (mUserOptions.bSilent)
                return;

            base.NotifyRawMessage(msg, rawFields);
        }

        /// <summary>
        /// Errors are never silenced. In machine-readable mode, only those marked machine-readable
        /// are shown.
        /// </summary>
        public override void NotifyError(string msg, bool isMachineReadable)
        {
            if (mbMachineReadable)
            {
                if (!isMachineReadable)
                    return;
            }

            base.NotifyError(msg, isMachineReadable);
        }
#endregion
        /// <summary>
        /// The accepted option names are those of MergeUserOptionsCla plus encoding, comparison and
        /// machine-readable.
        /// </summary>
        static IList<string> GetMergeOptions()
        {
            List<string> options = MergeUserOptionsCla.GetOptions();

            KnownCommandOptions.MergeEncoding.Add(options);
            KnownCommandOptions.MergeComparison.Add(options);
            KnownCommandOptions.MachineReadable.Add(options);

            return options;
        }

        /// <summary>
        /// Consumes the first positional argument. If none was read, usage is printed and null is
        /// returned. A spec that cannot be resolved throws, and so does one without its own
        /// repository when there is no current repository to fall back on.
        /// </summary>
        ObjectSpec GetMergeSpec(
            Codice.Client.Common.CommandLineArguments cla,
            RepositoryInfo repInfo)
        {
            string strMergeSpec = cla.ReadArgument();
            if (cla.ArgumentReadCount() < 1)
            {
                NotifyError(GetUsage(cla));
                return null;
            }

            RepObjectSpec mergeSourceSpec = MergeSpecResolver.ResolveMergeSourceSpec(
                strMergeSpec, repInfo);

            if (mergeSourceSpec == null)
                throw new CmClientException("INVALID_MERGESPEC", strMergeSpec);

            if (repInfo == null && mergeSourceSpec.repSpec == null)
                throw new CmClientException("INVALID_MERGESPEC", strMergeSpec);

            return mergeSourceSpec;
        }

        /// <summary>
        /// Collects changed, checked-out, added, deleted, moved, copied and replaced items. Execute
        /// treats any change found as blocking a starting merge.
        /// </summary>
        public static WorkspaceStatusResult GetWorkspaceStatus(WorkspaceInfo wkInfo)
        {
            WorkspaceStatusOptions statusOptions = WorkspaceStatusOptions.FindChanged |
                    WorkspaceStatusOptions.FindCheckouts |
                    WorkspaceStatusOptions.FindAdded |
                    WorkspaceStatusOptions.FindDeleted |
                    WorkspaceStatusOptions.FindLocallyDeleted |
                    WorkspaceStatusOptions.FindMoved |
                    WorkspaceStatusOptions.CalculateLocalMoves |
                    WorkspaceStatusOptions.FindCopied |
                    WorkspaceStatusOptions.FindReplaced;

            WorkspaceStatusCmdImpl cmdImpl = new WorkspaceStatusCmdImpl(null);

            WorkspaceStatusResult status = cmdImpl.GetChanges(
                wkInfo,
                statusOptions,
                GetDefaultMovedMatchingOptions());

            return status;
        }

        /// <summary>
        /// Binary files are matched as moves only within the same extension, while text files may
        /// match across extensions.
        /// </summary>
        static MovedMatchingOptions GetDefaultMovedMatchingOptions()
        {
            return new MovedMatchingOptions()
            {
                AllowedChangesPerUnit = 0.2,
                bBinMatchingOnlySameExtension = true,
                bTxtMatchingOnlySameExtension = false
            };
        }

        /// <summary>
        /// Prints the status with the default printer, so paths are shown relative to the workspace
        /// root.
        /// </summary>
        static void PrintWorkspaceStatus(
            WorkspaceInfo wkInfo,
            WorkspaceStatusResult status,
            ICmdNotifier cmdNotifier)
        {
            WorkspaceStatusOutput output = new WorkspaceStatusOutput();
            output.SetStatusResult(status);

            IWorkspaceStatusPrinter statusPrinter =
                GetDefaultStatusPrinter(wkInfo.ClientPath, cmdNotifier);

            statusPrinter.PrintOutput(output);
        }

        /// <summary>
        /// Uses a fixed human-readable layout with legacy headers and workspace-root-relative
        /// paths, whatever the machine-readable setting of the command.
        /// </summary>
        static IWorkspaceStatusPrinter GetDefaultStatusPrinter(
            string clientPath, ICmdNotifier cmdNotifier)
        {
            WorkspaceStatusPrinterParams printerParams = 
                new WorkspaceStatusPrinterParams();

            printerParams.IsMachineReadable = false;
            printerParams.HasToPrintHeadersInLegacyFormat = true;
            printerParams.IsShortOutputFormat = false;
            printerParams.HasToForcePrintWkRootRelativePaths = true;
            printerParams.CheckedForChanged = true;
            return new WorkspaceStatusPrinter(
                clientPath, printerParams, cmdNotifier);
        }

        /// <summary>
        /// Set by Execute, ApplyShelve or ResolveConflictsAndProcessMerges. The notification
        /// overrides read it without a null check.
        /// </summary>
        MergeUserOptions mUserOptions;

        /// <summary>
        /// Adapts FilterShelveToApply to the resolver's filter interface, so conflicts are narrowed
        /// to the same path list whenever the resolver filters a result.
        /// </summary>
        class FilterShelveToApplyByPath : InteractiveDirConflictsResolver.IFilterMergeResult
        {
            internal FilterShelveToApplyByPath(List<string> paths)
            {
                mPaths = paths;
            }

            void InteractiveDirConflictsResolver.IFilterMergeResult.Filter(
                MountPointWithPath mount,
                MergeResult mergeResult)
            {
                FilterShelveToApply.Filter(
                    mount, mergeResult.ResultConflicts, mPaths);
            }

            readonly List<string> mPaths;
        }
    }
}
