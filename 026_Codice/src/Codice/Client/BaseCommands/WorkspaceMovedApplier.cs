/*
 * Turns a file or directory move reported by the change tracker into a version-controlled move in
 * the workspace. HandleMoved acts only when the source path is controlled and both paths fall
 * under the same mount point. If the destination's directory is not controlled, it is added first.
 * The move then runs inside a workspace transaction, which is committed on success and rolled back
 * on any exception. The connection handlers and the add options are set up once in the constructor
 * and reused for every move.
 */
using System;
using System.Collections;

using Codice.CM.Common;
using Codice.CM.WorkspaceServer;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.FsNodeReaders.ChangeTrackerService;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands
{
    public class WorkspaceMovedApplier : WorkspaceChangeTracker.IWkMovedApplier
    {
        static ILog mLog = LogManager.GetLogger("ChangeTrackerService");

        WorkspaceInfo mWkInfo;
        IOperationsHandler mOpHandler;
        IWorkspaceTreeHandler mWkTreeHandler;
        AddOptions mAddOptions;
        AddCmdImpl mAddCmdImpl;

        public WorkspaceMovedApplier(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
            mOpHandler = CmConnection.Get().GetOperationsHandler();
            mWkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            mAddCmdImpl = new AddCmdImpl(null);
            mAddOptions = new AddOptions();
            // The destination directory is added on its own, without recursion, together with any
            // private ancestors and a checkout of its parent, so that the move has a controlled
            // target.
            mAddOptions.AddPrivateParents = true;
            mAddOptions.CheckoutParent = true;
            mAddOptions.NeedCheckPlatformPath = false;
            mAddOptions.Recurse = false;
            mAddOptions.SkipUnderModifiableXlinkCheck = false;
        }

        void WorkspaceChangeTracker.IWkMovedApplier.HandleMoved(string srcPath, string dstPath)
        {
            if (!IsControlled(mWkInfo, srcPath, mWkTreeHandler))
                return;

            // A move that crosses a mount point is ignored here and produces no version-controlled
            // move.
            if (!IsUnderSameSameMount(srcPath, dstPath, mWkTreeHandler))
                return;

            string dstParentPath = System.IO.Path.GetDirectoryName(dstPath);

            // The destination's parent must be controlled before OpMove. AddParent throws if a
            // trigger fails, and that aborts the move.
            if (!IsControlled(mWkInfo, dstParentPath, mWkTreeHandler))
                AddParent(dstParentPath, mAddCmdImpl, mAddOptions);

            MovePath(srcPath, dstPath, mWkInfo, mOpHandler);
        }

        static bool IsUnderSameSameMount(
            string srcPath, string dstPath, IWorkspaceTreeHandler wkTreeHandler)
        {
            MountPointWithPath srcMount = wkTreeHandler.GetMountPointFromPath(srcPath);
            MountPointWithPath dstMount = wkTreeHandler.GetMountPointFromPath(dstPath);

            return srcMount.Equals(dstMount);
        }

        internal static void MovePath(
            string srcPath, string dstPath, WorkspaceInfo wkInfo, IOperationsHandler opHandler)
        {
            // The transaction is opened before the try, so a failure to create it is not followed
            // by a rollback. The catch rolls back and rethrows, passing the error to HandleMoved's
            // caller.
            TransactionManager.Get().CreateWorkspaceTransaction(
                wkInfo, LockingOperationType.Move);
            try
            {
                opHandler.OpMove(srcPath, dstPath, OpMoveOptions.None);
                TransactionManager.Get().CommitWorkspaceTransaction(wkInfo);
                mLog.DebugFormat("Apply local move from '{0}' to '{1}'", srcPath, dstPath);
            }
            catch
            {
                TransactionManager.Get().RollbackWorkspaceTransaction(wkInfo);
                throw;
            }
        }

        static bool IsControlled(
            WorkspaceInfo wkInfo, string path, IWorkspaceTreeHandler wkTreeHandler)
        {
            // A path counts as controlled when the workspace tree lookup returns a non-null node.
            return wkTreeHandler.GetWorkspaceTree(
                wkInfo, path, false) != null;
        }

        static void AddParent(string parentPath, AddCmdImpl addCmdImpl, AddOptions addOptions)
        {
            IList processedPaths;
            WkAddResult addCmdResult = addCmdImpl.Add(
                new string[] { parentPath }, addOptions, out processedPaths);
            // Only a failed trigger is turned into an exception. Other result details and
            // processedPaths are not examined.
            if (addCmdResult.HasTriggerFailed)
                throw addCmdResult.AfterTriggerException;
        }
    }
}
