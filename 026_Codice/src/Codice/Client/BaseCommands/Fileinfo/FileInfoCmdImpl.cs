/*
 * Computes FileInfo records for workspace paths in two passes. The first pass resolves each path's
 * tree node and fills revision, status, xlink, changelist and optional head revision data, and it
 * registers each controlled revision for lock checking. The second pass then fills lock data for
 * all results. Paths without a tree node are reported as deleted or private. Status, changelist,
 * lock and head resolvers are created lazily, shared across all paths of one call and discarded in
 * a finally block.
 */
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.BaseCommands.Config;
using Codice.CM.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Xlinks;
using GluonCm = Codice.Client.Commands;

namespace Codice.Client.BaseCommands.Fileinfo
{
    public class FileInfoCmdImpl : CmdImpl
    {
        public FileInfoCmdImpl(WorkspaceInfo wkInfo, FileInfoFlags flags, ICmdNotifier notifier)
            : base(notifier)
        {
            mWkInfo = wkInfo;
            mItemTypeResolver = new ItemTypeResolver(GlobalConfig.Instance, mWkInfo, true);
            mCalculationFlags = flags;
        }

        public IList<FileInfo> GetFileInfos(IList<string> paths)
        {
            var results = new List<FileInfo>();

            try
            {
                foreach (string path in paths)
                {
                    FileInfo result = CalculateFileInfo(path);
                    results.Add(result);
                }

                // Lock data is requested only after every path has registered its revision with
                // the lock resolver in the first pass.
                foreach (FileInfo result in results)
                {
                    FillLockInfo(result.WkTreeNode, result);
                }
            }
            finally
            {
                // Runs even when a path throws, so the status resolver is closed. The next call
                // builds fresh resolvers.
                ClearResolvers();
            }

            return results;
        }

        FileInfo CalculateFileInfo(string path)
        {
            FileInfo result = new FileInfo();
            result.ClientPath = path;
            // ServerPath starts equal to the workspace-relative path and is rewritten only for
            // items under an xlink.
            result.RelativePath = WorkspacePath.CmPathFromWorkspacePath(path, mWkInfo.ClientPath);
            result.ServerPath = result.RelativePath;

            WorkspaceTreeNode wkTreeNode = GetWorkspaceTreeNode(mWkInfo, path);

            // No tree node (or no workspace) means the item is not controlled in the loaded tree,
            // so it is classified as deleted or private.
            if (wkTreeNode == null)
            {
                FillInfoForPrivateOrDelete(result);
                return result;
            }

            result.WkTreeNode = wkTreeNode;
            result.RepSpec = wkTreeNode.RepSpec.ToString();

            // Must run before the lock pass in GetFileInfos, which reads only revisions registered
            // here.
            AddRevisionToCheckLocking(wkTreeNode);
            FillRevisionInfo(wkTreeNode.RevInfo, result);

            FillStatusInfo(result);

            // The mount point found here is shared by the xlink, changelist and head revision
            // steps.
            MountPointWithPath mountPoint = mTreeHandler.GetMountPointFromPath(path);

            FillXlinkInfo(wkTreeNode, result);
            FillUnderXlinkInfo(mWkInfo, mountPoint, result);

            FillChangelistInfo(mountPoint, wkTreeNode.RevInfo, result);

            FillRevisionHeadInfo(mountPoint, wkTreeNode.RevInfo, result);

            return result;
        }

        void FillStatusInfo(FileInfo result)
        {
            if (mStatusResolver == null)
                mStatusResolver = new StatusResolver(mWkInfo);

            result.Status = mStatusResolver.GetStatusForControlledItem(result.RelativePath);
        }

        void FillRevisionInfo(RevisionInfo revInfo, FileInfo fileInfo)
        {
            // A null revision is treated as a private item: the type and size come from the file
            // on disk.
            if (revInfo == null)
            {
                fileInfo.Type = mItemTypeResolver.GetTypeFromPrivateItem(fileInfo.ClientPath);
                fileInfo.Size = BaseServices.CalcFileSize(fileInfo.ClientPath, true);
                return;
            }

            fileInfo.Owner = UserInfo.Get().GetNameFromSeidOnDefaultServer(revInfo.Owner);
            fileInfo.Size = revInfo.Size;
            fileInfo.Hash = revInfo.Hash;

            // Keeps Hash non-null for the printers.
            if (fileInfo.Hash == null)
                fileInfo.Hash = string.Empty;

            fileInfo.Type = mItemTypeResolver.GetTypeFromRevisionType(revInfo.Type);
            fileInfo.RevisionChangeset = revInfo.Changeset;
        }

        void FillXlinkInfo(
            WorkspaceTreeNode wkTreeNode,
            FileInfo result)
        {
            // An xlink node whose xlink cannot be read keeps IsXlink true but has no xlink
            // details.
            if (!XlinkWorkspaceTreeNode.IsXlinkWkNode(wkTreeNode))
            {
                result.IsXlink = false;
                return;
            }

            result.IsXlink = true;

            ClientXlink xlink = XlinkWorkspaceTreeNode.GetXlink(wkTreeNode);

            if (xlink == null)
                return;

            result.XlinkName = xlink.Name;
            result.XlinkTarget = GetTargetSpecFromXlink(xlink, wkTreeNode.RepSpec);
            result.XlinkRelative = xlink.RelativeServer || xlink.RelativeRepository;
            result.XlinkWritable = xlink.Writable;
        }

        void FillUnderXlinkInfo(
            WorkspaceInfo wkInfo,
            MountPointWithPath mountPoint,
            FileInfo result)
        {
            //check if it is the workspace mount point
            if (mountPoint.IsWorkspaceRoot)
            {
                result.IsUnderXlink = false;
                return;
            }

            // For an xlink node, containment is decided by the mount point of its parent
            // directory, e.g. an xlink directly below the workspace root has a root parent mount
            // and so is not under an xlink.
            if (result.IsXlink)
            {
                // this means that there is an xlink node for this path
                MountPointWithPath mountOfPathContainer =
                    mTreeHandler.GetMountPointFromPath(Path.GetDirectoryName(result.ClientPath));

                if (mountOfPathContainer.IsWorkspaceRoot)
                {
                    result.IsUnderXlink = false;
                    return;
                }

                mountPoint = mountOfPathContainer;
            }

            // Under an xlink, the server path becomes relative to that mount point, not to the
            // workspace.
            result.ServerPath = mountPoint.GetRelativeCmPath(result.RelativePath);
            result.IsUnderXlink = true;
            result.UnderXlinkPath = mountPoint.MountPath;

            // The mount path is turned into a workspace path to look up the xlink that defines
            // this mount.
            string wkXlinkPath = WorkspacePath.GetWorkspacePathFromCmPath(
                wkInfo.ClientPath, mountPoint.MountPath, Path.DirectorySeparatorChar);

            // note that we need to find it from the parent's mount point
            ClientXlink xlinkUnderMount = mTreeHandler.GetXlinkForPath(wkXlinkPath);

            if (xlinkUnderMount == null)
                return;

            result.UnderXlinkTarget = GetTargetSpecFromXlink(xlinkUnderMount, mountPoint.RepSpec);
            result.UnderXlinkRelative = xlinkUnderMount.RelativeServer || xlinkUnderMount.RelativeRepository;
            result.UnderXlinkWritable = xlinkUnderMount.Writable;
        }

        void FillChangelistInfo(
            MountPointWithPath mountPoint,
            RevisionInfo revInfo,
            FileInfo result)
        {
            if (mChangelistResolver == null)
                mChangelistResolver = new ChangelistResolver(mWkInfo);

            GluonCm.ChangeListInfo changelist = mChangelistResolver.GetChangelist(mountPoint, revInfo);

            if (changelist == null)
                return;

            result.Changelist = changelist.Name;
        }

        void FillLockInfo(WorkspaceTreeNode wkTreeNode, FileInfo result)
        {
            // Lock data is filled only when the LockInfo flag is set, and private or deleted items
            // have no tree node and are skipped.
            if (!FileInfoFlagsOperator.IsLockInfoEnabled(mCalculationFlags))
                return;

            if (wkTreeNode == null)
                return;

            LockInfo lockInfo = mLockInfoResolver.GetLockInfo(wkTreeNode.RepSpec, wkTreeNode.RevInfo);

            if (lockInfo == null)
            {
                result.IsLocked = false;
                return;
            }

            result.IsLocked = true;

            result.LockStatus = lockInfo.Status.ToString();

            result.LockedWhere = LockWkInfo.GetWkCleanName(lockInfo);

            SEID lockSEID = new SEID(lockInfo.SEIDData, false);
            string owner = UserInfo.Get().GetNameFromSeidOnDefaultServer(lockSEID);

            // Only the Locked status fills LockedBy. Any other status reports the owner as
            // RetainedBy.
            if (lockInfo.Status == LockInfo.LockStatus.Locked)
            {
                result.LockedBy = owner;
            }
            else
                result.RetainedBy = owner;
        }

        void FillRevisionHeadInfo(
            MountPointWithPath mountPoint,
            RevisionInfo revInfo,
            FileInfo result)
        {
            // Head revision data is computed only when its flag is set. Otherwise
            // RevisionHeadChangeset stays -1.
            if (!FileInfoFlagsOperator.IsHeadRevisionInfoEnabled(mCalculationFlags))
                return;

            if (mRevisionHeadResolver == null)
                mRevisionHeadResolver = GetRevisionHeadResolver();

            RevisionInfo headRevision = mRevisionHeadResolver.GetHeadRevision(mountPoint, revInfo);

            if (headRevision == null)
                return;

            result.RevisionHeadChangeset = headRevision.Changeset;
        }

        IRevisionHeadResolver GetRevisionHeadResolver()
        {
            // The workspace type picks the resolver: the partial-workspace resolver when the tree
            // handler reports a game UI workspace, the full-workspace one otherwise.
            if (CmConnection.Get().GetWorkspaceTreeHandler().IsGameUIWorkspace(mWkInfo))
                return new PartialWorkspaceRevisionHeadResolver(mWkInfo);
            else
                return new FullWorkspaceRevisionHeadResolver(mWkInfo);
        }

        void AddRevisionToCheckLocking(WorkspaceTreeNode wkTreeNode)
        {
            if (!FileInfoFlagsOperator.IsLockInfoEnabled(mCalculationFlags))
                return;

            if (mLockInfoResolver == null)
                mLockInfoResolver = new LockInfoResolver();

            mLockInfoResolver.AddRevisionToCheck(wkTreeNode.RepSpec, wkTreeNode.RevInfo);
        }

        string GetTargetSpecFromXlink(ClientXlink xlink, RepositorySpec repSpec)
        {
            // An unresolved xlink is identified by its changeset GUID, a resolved one by its
            // numeric changeset id, e.g. changeset 57 gives "57@" followed by the repository spec.
            string csObjSpec = xlink.IsUnresolved ? xlink.ChangesetGuid.ToString() : xlink.ChangesetId.ToString();
            return string.Format("{0}@{1}", csObjSpec, repSpec);
        }

        void FillInfoForPrivateOrDelete(FileInfo result)
        {
            if (mStatusResolver == null)
                mStatusResolver = new StatusResolver(mWkInfo);

            RevisionInfo deletedRevInfo;
            // Whatever revision IsDeleted returns is passed on, and a null one is filled as a
            // private item.
            if (mStatusResolver.IsDeleted(result.RelativePath, out deletedRevInfo))
                result.Status = "deleted";
            else
                result.Status = "private";

            FillRevisionInfo(deletedRevInfo, result);
        }

        void ClearResolvers()
        {
            if (mStatusResolver != null)
                mStatusResolver.Close();

            // Only the per-call resolvers are reset. mItemTypeResolver lives as long as the
            // instance.
            mStatusResolver = null;
            mChangelistResolver = null;
            mLockInfoResolver = null;
            mRevisionHeadResolver = null;
        }

        WorkspaceTreeNode GetWorkspaceTreeNode(WorkspaceInfo wkInfo, string path)
        {
            if (wkInfo == null)
                return null;

            return mTreeHandler.GetWorkspaceTree(wkInfo, path, false);
        }

        LockInfoResolver mLockInfoResolver;
        StatusResolver mStatusResolver;
        ChangelistResolver mChangelistResolver;
        IRevisionHeadResolver mRevisionHeadResolver;
        FileInfoFlags mCalculationFlags;
        WorkspaceInfo mWkInfo;
        ItemTypeResolver mItemTypeResolver;

        /// <summary>
        /// The tree handler is fetched once when the instance is created and reused for every path.
        /// </summary>
        IWorkspaceTreeHandler mTreeHandler =
            CmConnection.Get().GetWorkspaceTreeHandler();
    }
}
