/*
 * Applies one moved difference to the workspace. It resolves the source and destination to local
 * paths under wkPath and issues a move operation, and any failure is logged and rethrown.
 */
using Codice.CM.Common.Merge;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.LocalChangesApplier
{
    internal class LocalMovedChangesApplier
    {
        private readonly OpMoveOptions mMoveOptions = OpMoveOptions.None;
        private readonly IOperationsHandler mOpHandler;

        private static readonly ILog mLog = LogManager.GetLogger("ApplyLocal");

        internal LocalMovedChangesApplier(bool bAreTmpChangesToUndo)
        {
            mOpHandler = CmConnection.Get().GetOperationsHandler();

            // Undoing temporary changes adds the flag that skips the modifiable xlink check,
            // matching the delete applier.
            if (bAreTmpChangesToUndo)
                mMoveOptions = mMoveOptions | OpMoveOptions.SkipUnderModifiableXlinkCheck;
        }

        internal void ApplyMoved(
            string wkPath,
            DiffMoved moved,
            MergePathResolver pathResolver)
        {
            try
            {
                // Both ends go through the path resolver instead of moved.SrcPath and
                // moved.DstPath, converted with the platform's directory separator.
                string srcWkPath = WorkspacePath.GetWorkspacePathFromCmPath(wkPath,
                    pathResolver.GetMovedSrcPath(moved), System.IO.Path.DirectorySeparatorChar);

                string dstWkPath = WorkspacePath.GetWorkspacePathFromCmPath(wkPath,
                    pathResolver.GetMovedDstPath(moved), System.IO.Path.DirectorySeparatorChar);

                mOpHandler.OpMove(srcWkPath, dstWkPath, mMoveOptions);
            }
            catch (System.Exception e)
            {
                // The log shows the difference's own paths, not the resolved workspace paths; the
                // bare throw keeps the original stack trace for the caller.
                mLog.ErrorFormat("Locall move '{0}' to '{1}' cannot be applied. Error:{2}",
                    moved.SrcPath, moved.DstPath, e.Message);

                throw;
            }
        }
    }
}
