/*
 * Resolves the local disk path of a changed node by asking the check-in changes finder with the
 * workspace root, the mount and the item id. A null or empty answer becomes a
 * NotSupportedException naming the node's repository path and item id, so a caller never receives
 * an empty path.
 */
using Codice.Client.BaseCommands.CheckIn;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.CM.Common;

namespace Codice.Client.GameUI.Checkin.FsFillers
{
    internal class LocalPathResolver : ICheckinChangedPathResolver
    {
        internal LocalPathResolver(
            WorkspaceInfo wkInfo,
            MountPointId mountId,
            CheckinChangesFinder localChgFinder)
        {
            mWkInfo = wkInfo;
            mMountId = mountId;
            mLocalChgFinder = localChgFinder;
        }

        public string GetClientPath(TreeChangedNode chg)
        {
            string chgPath = mLocalChgFinder.GetChangePath(
                mWkInfo.ClientPath,
                mMountId,
                chg.ItemId);

            if (string.IsNullOrEmpty(chgPath))
                throw new System.NotSupportedException(
                    string.Format(
                        "The local path cannot be found for {0} ({1})",
                        chg.GetCmPath(),
                        chg.ItemId));

            return chgPath;
        }

        /// <summary>
        /// These are fixed at construction, so every lookup uses the same workspace, mount and
        /// finder.
        /// </summary>
        WorkspaceInfo mWkInfo;
        MountPointId mMountId;
        CheckinChangesFinder mLocalChgFinder;
    }
}
