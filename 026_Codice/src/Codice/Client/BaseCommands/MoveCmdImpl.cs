using System.IO;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Moves a workspace item. A destination that is an existing directory receives the item
    /// under its own name. The workspace records the move (unless told not to create changes)
    /// in a workspace transaction, which saves it, and, when asked, the item is moved on disk too.
    /// </summary>
    public class MoveCmdImpl : CmdImpl
    {
        public MoveCmdImpl(ICmdNotifier notifier) : base(notifier) { }

        public void Move(string src, string dst, MoveModifiers modifiers)
        {
            src = Path.GetFullPath(src);
            dst = Path.GetFullPath(dst);

            bool bMoveOnDisk = IsSet(modifiers, MoveModifiers.MoveOnDisk);

            PrepareMoveOnDisk(src, ref dst, IsSet(modifiers, MoveModifiers.ThrowExOnPrivateDst));

            IOperationsHandler handler = CmConnection.Get().GetOperationsHandler();

            if (IsSet(modifiers, MoveModifiers.DontCreateChanges))
                handler.OpMoveWithoutCreatingChanges(src, dst);
            else
                WorkspaceMovedApplier.MovePath(src, dst, GetWorkspace(src), handler);

            if (bMoveOnDisk)
                MoveOnDisk(src, dst);

            if (!IsSet(modifiers, MoveModifiers.Silent))
                NotifyMessage(string.Format("{0} -> {1}", src, dst));
        }

        static WorkspaceInfo GetWorkspace(string path)
        {
            WorkspaceInfo wkInfo = CmConnection.Get().GetWorkspaceHandler().GetWorkspaceFromPath(path);
            CmAssert.CheckCmNull(wkInfo, "ISNOT_WK", path);
            return wkInfo;
        }

        /// <summary>
        /// A destination that is an existing directory becomes the path of the item inside it.
        /// When both the item and something else at the destination are on disk, the move fails
        /// if bThrowExOnPrivateDst is set.
        /// </summary>
        public static void PrepareMoveOnDisk(string src, ref string dst, bool bThrowExOnPrivateDst)
        {
            if (Directory.Exists(dst) && !PathHelper.IsSamePath(src, dst))
                dst = Path.Combine(dst, Path.GetFileName(src.TrimEnd(Path.DirectorySeparatorChar)));

            if (bThrowExOnPrivateDst && BaseServices.IsOnDisk(src) && BaseServices.IsOnDisk(dst) &&
                !PathHelper.IsSamePath(src, dst))
                throw new CmClientException("CMD_MOVE_DESTINATION_EXISTS", dst);
        }

        /// <summary>
        /// Moves the item on disk when it is there and the destination is free; otherwise the
        /// disk is left as it is (the user may have moved it already).
        /// </summary>
        public static void MoveOnDisk(string src, string dst)
        {
            if (!BaseServices.IsOnDisk(src) || BaseServices.IsOnDisk(dst))
                return;

            string dstParent = Path.GetDirectoryName(dst);
            if (!string.IsNullOrEmpty(dstParent) && !Directory.Exists(dstParent))
                Directory.CreateDirectory(dstParent);

            BaseServices.MoveOnDisk(src, dst);
        }

        static bool IsSet(MoveModifiers modifiers, MoveModifiers modifier)
        {
            return (modifiers & modifier) == modifier;
        }
    }
}
