/*
 * Runs a checkin over a tree of CheckinData nodes, where child nodes carry xlinks. The concrete
 * precondition, upload and confirm steps are left to subclasses through CheckinTree and the
 * abstract step methods. Run locks the workspace, generates the data, rejects a workspace with no
 * changes by throwing EmptyCheckinException, then calls CheckinTree; once the lock is taken it is
 * always released. The tree helpers visit children before their parent and skip discarded nodes,
 * and the confirm helper carries child changesets and new xlink targets upward. Status, upload
 * counters and the cancel token are shared instance state, so GetCheckinStatus and Cancel report
 * on, and act on, whichever upload is in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Commands.Tree;
using static Codice.Client.Commands.Status;

using Codice.Client.Common;

using Codice.Client.Commands.Xlinks;


using Codice.CM.Common;


using Codice.LogWrapper;
using Codice.CM.WorkspaceServer;

using Codice.Utils;

namespace Codice.Client.BaseCommands.CheckIn
{
    public abstract class CheckinGenericOperation : CmdImpl, ICheckinOperation
    {
        /// <summary>
        /// Starts in eciStarting with fresh upload counters and a cancel token; the same token and
        /// counters are later handed to each CheckInFileUploader created in UploadFiles.
        /// </summary>
        public CheckinGenericOperation(ICmdNotifier notifier)
            : base(notifier)
        {
            SetStatus(EnumCheckinStatus.eciStarting);
            mOpHandler = CmConnection.Get().GetOperationsHandler();
            mCancel = new CheckinCancellableOperation();
            mUploadInfo = new UploadInfo();
        }

        /// <summary>
        /// Marks the stage first, then signals the shared token that UploadFiles passes to each
        /// uploader, so a poller sees eciCancelling.
        /// </summary>
        public void Cancel()
        {
            SetStatus(EnumCheckinStatus.eciCancelling);
            mCancel.Cancel();
        }

        /// <summary>
        /// Builds a fresh localized snapshot from the current stage and the shared upload counters
        /// on each call. TotalSize grows as each UploadFiles call adds its byte count.
        /// </summary>
        public CheckinStatus GetCheckinStatus()
        {
            if (mUploadInfo == null)
                return null;

            CheckInStatusLocalized ciStatus = new CheckInStatusLocalized();
            ciStatus.Status = GetStatus();
            ciStatus.TotalSize = mUploadInfo.TotalSize;
            ciStatus.TransferredSize = mUploadInfo.GetTransferredSize();
            ciStatus.CurrentCheckinBlock = mUploadInfo.GetCurrentUploadBlock();
            return ciStatus;
        }

        /// <summary>
        /// Returns null without locking anything when no paths are given; the first path alone
        /// decides which workspace is locked.
        /// </summary>
        public CheckinResult Run(CheckinParams checkinParams)
        {
            if (checkinParams.paths == null ||
                checkinParams.paths.Length == 0)
                return null;

            mCiLog.Debug("__ Checkin begins ____________________________________");
            int time = Environment.TickCount;
            WorkspaceInfo wkInfo = CheckinData.TryToGetWorkspaceFromPath(checkinParams.paths[0]);
            // The lock is taken before the try block, so the unlock in finally runs only once
            // locking has succeeded.
            TransactionManager.Get().LockWorkspace(wkInfo, LockingOperationType.Checkin);
            try
            {
                mCheckinParams = checkinParams;

                // Timers are reset and enabled once per run; UploadFiles reads them after each
                // upload without resetting them.
                StatTimer.Reset();
                StatTimer.Enable();

                // eciPreStart has no localized text, so GetCheckinStatus reports an empty
                // StatusString while data is generated.
                SetStatus(EnumCheckinStatus.eciPreStart);

                int timeGenData = Environment.TickCount;

                mCiLog.Debug("Generating checkin data...");

                CheckinData ciData = CheckinData.GenerateCheckinData(checkinParams);

                SetStatus(EnumCheckinStatus.eciStarting);

                // The command check uses the WkInfo resolved by data generation and runs before
                // the emptiness test and any upload.
                ApplicableWorkspaceCommandsChecker.CheckCommand(ciData.WkInfo, WorkspaceCommandType.Standard);

                // Clears the paths on the stored parameters once generation is done; later steps
                // work from ciData.
                mCheckinParams.paths = null;

                int time2 = Environment.TickCount;
                mPerfLog.DebugFormat("Checkin - GenerateCheckinData: {0}ms", time2 - timeGenData);

                // A null changed tree means nothing to check in, and this is reported as an
                // exception rather than a null result.
                if (!HasChangesInWk(ciData))
                {
                    mCiLog.Debug("No changes in workspace");

                    string emptyWkMessage = String.Format(
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.NoChangesInWk),
                        ciData.WkInfo.ClientPath);

                    // Builds the spec of the loaded changeset: id 42 gives "cs:42@" followed by
                    // the repository spec. The mount spec is then appended, so the caller can tell
                    // where the workspace stays.
                    var fullChangesetSpec = String.Format("{0}{1}@{2}", "cs:",
                        ciData.LoadedChangesetId, ciData.RepInfo.GetRepSpec().ToString());
                    fullChangesetSpec = ChangesetMountSpec.AppendMountSpec(fullChangesetSpec, ciData.Mount);

                    throw new EmptyCheckinException(emptyWkMessage, fullChangesetSpec);
                }

                mCiLog.Debug("Traversing changes tree...");
                return CheckinTree(ciData);
            }
            catch (Exception e)
            {
                // The bare throw keeps the original stack trace after logging.
                mCiLog.Debug("Error: " + e.Message);
                throw;
            }
            finally
            {
                TransactionManager.Get().UnlockWorkspace(wkInfo);
                mPerfLog.InfoFormat("Checkin - TOTAL: {0}ms", Environment.TickCount - time);
                mCiLog.Debug("__ Checkin ends _______________________________");
            }
        }

        /// <summary>
        /// Carries the spec of the changeset the workspace is already on alongside the user
        /// message, for callers that report an empty checkin.
        /// </summary>
        internal class EmptyCheckinException : Exception
        {
            internal EmptyCheckinException(string msg, string currentCsetSpec)
            :base(msg)
            {
                CurrentCsetSpec = currentCsetSpec;
            }

            internal readonly string CurrentCsetSpec;
        }

        /// <summary>
        /// Implemented by subclasses to run the steps over the generated tree; its result is what
        /// Run returns.
        /// </summary>
        internal abstract CheckinResult CheckinTree(CheckinData ciData);

        protected delegate void CheckinWithoutResultStep(CheckinData ciData);

        /// <summary>
        /// Post-order walk: every child subtree runs before its parent. A discarded node skips only
        /// its own step, not its children. For root, then A (discarded), then B, the action runs on
        /// B, then on root.
        /// </summary>
        protected void ExecuteTreeCheckinStep(
            CheckinData ciData,
            CheckinWithoutResultStep stepAction)
        {
            foreach (CheckinData child in ciData.Children)
            {
                ExecuteTreeCheckinStep(child,  stepAction);
            }

            if (ciData.IsDiscarded)
                return;

            stepAction(ciData);
        }

        protected abstract void CheckCheckinPreconditionsStep(CheckinData ciData);
        protected abstract void UploadDataStep(CheckinData ciData);
        protected delegate void CheckinWithResultStep(CheckinData ciData, CheckinResult ciResult);

        /// <summary>
        /// Same post-order walk, passing one shared result object to every step.
        /// </summary>
        protected void ExecuteTreeCheckinStep(
            CheckinData ciData,
            CheckinResult ciResult,
            CheckinWithResultStep stepAction)
        {
            foreach (CheckinData child in ciData.Children)
            {
                ExecuteTreeCheckinStep(child, ciResult, stepAction);
            }

            if (ciData.IsDiscarded)
                return;

            stepAction(ciData, ciResult);
        }

        protected abstract CheckinResult ConfirmCheckinStep(CheckinData ciData);

        /// <summary>
        /// Confirms bottom-up and returns this node's result, or null when the node is discarded.
        /// </summary>
        protected CheckinResult ExecuteTreeConfirmCheckinStep(
            CheckinData ciData)
        {
            List<string> childrenCreatedChangesets = new List<string>();
            List<CheckinResult> childrenCiResults = new List<CheckinResult>();

            foreach (CheckinData child in ciData.Children)
            {
                CheckinResult childCiResult = ExecuteTreeConfirmCheckinStep(child);
                // A child with no result, or with LastCreatedChangesetId of -1, created no
                // changeset and is left out of Children and of the changeset list.
                if (childCiResult == null ||
                    childCiResult.LastCreatedChangesetId == -1)
                    continue;

                if (childrenCiResults == null)
                    childrenCiResults = new List<CheckinResult>();

                childrenCiResults.Add(childCiResult);
                childrenCreatedChangesets.AddRange(childCiResult.CreatedChangesets);

                // Points the child's xlink at the changeset just created in the child, before this
                // node's own ConfirmCheckinStep runs.
                UpdateXlinkInfoFromCheckinResult(
                        child.XlinkNode.ClientXLink, childCiResult.NewXlinkTarget);
            }

            if (ciData.IsDiscarded)
                return null;

            CheckinResult ciResult = ConfirmCheckinStep(ciData);

            // Child results are attached whether or not this node created a changeset.
            ciResult.Children = childrenCiResults;

            // Only this node's own changesets get this node's mount spec; child entries were
            // already qualified by their own recursive calls.
            ciResult.CreatedChangesets = AppendMountSpec(ciResult.CreatedChangesets, ciData.Mount);

            // Child changesets go first: a child returning ["c1"] and this node creating ["p1"]
            // yields ["c1", "p1"] after mount specs. If this node created none, the child entries
            // remain only inside Children.
            if (ciResult != null && ciResult.LastCreatedChangesetId != -1)
                ciResult.CreatedChangesets.InsertRange(0, childrenCreatedChangesets);

            return ciResult;
        }

        /// <summary>
        /// Subclasses may override this; by default any non-null changed tree counts as having
        /// changes.
        /// </summary>
        protected virtual bool HasChangesInWk(CheckinData ciData)
        {
            return ciData.ChangedTree != null;
        }

        /// <summary>
        /// Returns a new list with each entry passed through ChangesetMountSpec.AppendMountSpec;
        /// the input list is not modified.
        /// </summary>
        List<string> AppendMountSpec(List<string> changesets, MountPointWithPath mount)
        {
            List<string> result = new List<string>();

            foreach (string changeset in changesets)
                result.Add(ChangesetMountSpec.AppendMountSpec(changeset, mount));

            return result;
        }

        /// <summary>
        /// Copies both the GUID and the numeric id of the new target onto the existing xlink
        /// object.
        /// </summary>
        void UpdateXlinkInfoFromCheckinResult(
            ClientXlink xlink, ClientXlink newXlinkTarget)
        {
            xlink.SetNewChangeset(newXlinkTarget.ChangesetGuid);
            xlink.ChangesetId = newXlinkTarget.ChangesetId;
        }

        /// <summary>
        /// Does nothing without a notifier or a snapshot. Otherwise it sends the stage text as the
        /// message, plus raw arguments of a "STAGE" key and the same text.
        /// </summary>
        protected void NotifyStatus()
        {
            if (mCmdNotifier == null)
                return;

            CheckinStatus ciStatus = GetCheckinStatus();
            if (ciStatus == null)
                return;

            mCmdNotifier.NotifyRawMessage(ciStatus.StatusString,
                       new object[] { "STAGE", ciStatus.StatusString });
        }

        /// <summary>
        /// A new cached file-system reader is created on each call.
        /// </summary>
        protected void FillCheckinInfo(CheckinData ciData)
        {
            CheckinInfoFiller.FillCheckinInfo(
                ciData.WkInfo,
                ciData.ChangedTree,
                ciData.ChangedPathResolver,
                new FsReader(new Codice.Client.Common.FsNodeReaders.CachedFsNodeReader()),
                CmConnection.Get().GetWorkspaceTreeHandler());
        }

        /// <summary>
        /// Uploads one node's changed files. Returns early when there is nothing to upload, before
        /// reserving ids or touching the progress totals.
        /// </summary>
        protected void UploadFiles(CheckinData ciData)
        {
            int timeUploadStart = Environment.TickCount;

            long bytesToCheckin;
            List<TreeChangedNode> filesToCi =
                CheckinTreeWalker.GetCiItemsToUpload(
                    ciData.ChangedTree,
                    ciData.ChangedPathResolver,
                    out bytesToCheckin);

            if (filesToCi == null || filesToCi.Count == 0)
                return;

            // Revision ids are assigned to the nodes before the upload starts.
            FillNewRevisionIds(ciData, filesToCi);

            // Totals add up across calls, so with several nodes in one run the progress covers all
            // of them.
            mUploadInfo.AddTotalSize(bytesToCheckin);

            // The uploader shares mUploadInfo and mCancel, which is how GetCheckinStatus and
            // Cancel reach it.
            mCurrentFileUploader = new CheckInFileUploader(
                mUploadInfo, ciData.ChangedPathResolver, mCancel, ciData.WkInfo.ClientPath);

            mCurrentFileUploaderRepInfo = ciData.RepInfo;

            mCurrentFileUploader.UploadData(filesToCi, ciData.RepInfo);

            mUploadInfo.CompleteRepositoryUploaded(bytesToCheckin);

            mPerfLog.InfoFormat("Checkin - UploadData - ReadFileContent: {0} ms",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerReadFile));

            mPerfLog.InfoFormat("Checkin - UploadData - GetCompressType: {0} ms",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerGetCompressType));

            mPerfLog.InfoFormat("Checkin - UploadData - CompressFileContent: {0} ms",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerCompress));

            mPerfLog.InfoFormat("Checkin - UploadData - SetRevisionData: {0} ms",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerSetRevisionData));

            mPerfLog.InfoFormat("Checkin - UploadData - CalcHashCode: {0} ms",
                StatTimer.GetTimer(StatTimer.KnownTimers.timerCalcHash));

            mPerfLog.InfoFormat("Checkin - Total time uploading data {0} ms",
                Environment.TickCount - timeUploadStart);
        }

        /// <summary>
        /// Requests exactly as many new ids as there are nodes, in one call to the repository's
        /// server. They are assigned in list order, so the i-th node gets the i-th id, and each
        /// returned entry is unboxed as a long.
        /// </summary>
        void FillNewRevisionIds(CheckinData ciData, IList filesToCi)
        {
            if (filesToCi == null || filesToCi.Count == 0)
                return;

            IList newRevIds = CmConnection.Get().GetItemHandler(ciData.RepInfo.Server).GetNewRepositoryIds(
                     ciData.RepInfo.Id, filesToCi.Count);

            int iIndex = 0;
            foreach (TreeChangedNode node in filesToCi)
            {
                node.CheckinData.NewId = (long)newRevIds[iIndex];
                iIndex++;
            }
        }

        /// <summary>
        /// The lock lets the stage be written and read from different threads, e.g. by Cancel and
        /// GetCheckinStatus while Run is working.
        /// </summary>
        protected void SetStatus(EnumCheckinStatus status)
        {
            lock (mStatusLock)
            {
                mStatus = status;
            }
        }

        protected EnumCheckinStatus GetStatus()
        {
            lock (mStatusLock)
            {
                return mStatus;
            }
        }

        /// <summary>
        /// Depends on mCheckinParams set by Run. A time of DateTime.MinValue leaves UtcTimeTicks
        /// unset; any other time is converted to UTC before its ticks are taken.
        /// </summary>
        protected CheckinOperationData BuildCheckinOperationData(
            CheckinData ciData)
        {
            string comment = mCheckinParams.comment;

            DateTime time = mCheckinParams.time;

            CheckinOperationData ciOpData = new CheckinOperationData();
            ciOpData.Branch = ciData.WorkingBranch;
            ciOpData.ParentChangesetId = ciData.LoadedChangesetId;
            ciOpData.Comment = comment;
            ciOpData.RepInfo = ciData.RepInfo;
            ciOpData.WkInfo = ciData.WkInfo;
            ciOpData.bIsFullWorkspaceCheckin = ciData.IsFullCheckin;
            ciOpData.ChangedTree = ciData.ChangedTree;
            ciOpData.WorkspaceBasePath = ciData.WorkspaceBasePath;
            ciOpData.Mount = ciData.Mount;
            ciOpData.PendingMergeLinks = ciData.PendingMergeLinks;
            if (!time.Equals(DateTime.MinValue))
                ciOpData.UtcTimeTicks = (ulong)time.ToUniversalTime().Ticks;

            return ciOpData;
        }

        /// <summary>
        /// Removes uploaded data across the whole tree, children first, skipping discarded nodes; e
        /// is only logged and may be null.
        /// </summary>
        protected void CancelCheckinOperation(
            CheckinData ciData, Exception e)
        {
            SetStatus(EnumCheckinStatus.eciCancelling);

            ExecuteTreeCheckinStep(ciData,
                new CheckinWithoutResultStep(RemoveObjectsData));

            if (e == null)
                return;

            mPerfLog.ErrorFormat("{0} {1}", e.Message, e.StackTrace);
        }

        /// <summary>
        /// Checks against the flags of the parameters stored by Run.
        /// </summary>
        protected bool IsFlagActive(CheckinFlags flagToCheck)
        {
            return IsFlagActive(mCheckinParams.flags, flagToCheck);
        }

        protected void RemoveObjectsData(CheckinData ciData)
        {
            // Committed nodes keep their data; only the uploads of uncommitted nodes are removed.
            if (ciData.IsCommited)
                return;

            UploadedDataCleaner.RemoveUploadedFiles(
                ciData.RepInfo,
                UploadedDataCleaner.GetUploadedFilesData(ciData.ChangedTree));
        }

        internal static bool IsFlagActive(CheckinFlags flags, CheckinFlags flagToCheck)
        {
            // True only when every bit of flagToCheck is set. Flags A|B checked for A gives true,
            // and checked for A|C gives false; a zero flagToCheck always gives true.
            return (flags & flagToCheck) == flagToCheck;
        }

        /// <summary>
        /// Static, so all checkin operations write to the same two loggers.
        /// </summary>
        protected static readonly ILog mPerfLog = LogManager.GetLogger("Performance");
        protected static readonly ILog mCiLog = LogManager.GetLogger("Checkin");

        object mStatusLock = new object();
        /// <summary>
        /// One counter object for the whole run, added to by every UploadFiles call.
        /// </summary>
        protected UploadInfo mUploadInfo = null;
        protected EnumCheckinStatus mStatus = EnumCheckinStatus.eciStarting;

        /// <summary>
        /// Set in UploadFiles to the latest uploader and its repository.
        /// </summary>
        CheckInFileUploader mCurrentFileUploader;
        RepositoryInfo mCurrentFileUploaderRepInfo;

        protected ICancellableOperation mCancel;

        protected CheckinParams mCheckinParams;
        protected IOperationsHandler mOpHandler = CmConnection.Get().GetOperationsHandler();
    }
}
