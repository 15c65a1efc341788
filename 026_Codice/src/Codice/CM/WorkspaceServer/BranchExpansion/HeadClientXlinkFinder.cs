/*
 * Finds the client xlink for a mount point. It first looks in a dictionary of xlinks built once
 * from the head tree content, then falls back to xlinks added in the workspace's pending changes
 * tree. It throws CmClientException when neither source has the xlink, or when the xlink found in
 * head is unresolved. The dictionary is filled on the first call and never refreshed, so one
 * instance keeps seeing the head it first loaded.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.WorkspaceServer.Tree;
using Codice.CM.WorkspaceServer.Tree.GameUI;

namespace Codice.CM.WorkspaceServer.BranchExpansion
{
    internal class HeadClientXlinkFinder :
        CheckoutBranchSolver.IClientXlinkFinder
    {
        internal HeadClientXlinkFinder(
            WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        public Codice.Client.Commands.Xlinks.ClientXlink GetClientXlink(
            MountPointWithPath mount)
        {
            if (!IsInitialized())
                BuildXlinksCache();

            return GetClientXlinkFromCache(mount);
        }

        Codice.Client.Commands.Xlinks.ClientXlink GetClientXlinkFromCache(
            MountPointWithPath mount)
        {
            XlinkInfo xlinkInfo;
            // Keys are MountPoint values built from the head xlink's mount id and repository spec,
            // so the lookup only hits when mount.Mount compares equal to such a pair.
            if (!mHeadXlinksCache.TryGetValue(
                    mount.Mount, out xlinkInfo))
            {
                // Xlinks that exist only as local additions are not in head, so they are looked
                // for in the changes tree before failing.
                ClientXlink addedXlink = GetAddedXlink(mWkInfo, mount);
                if (addedXlink != null)
                    return addedXlink;

                throw new CmClientException(
                    "GAMEUI_CO_BR_MISSING_XLINK",
                    mount.MountPath);
            }

            if (!xlinkInfo.Xlink.IsUnresolved)
                return xlinkInfo.Xlink;

            // An unresolved xlink with no recorded error gets an empty message argument; otherwise
            // the error is passed along as the exception's cause and its message fills the text.
            if (xlinkInfo.ResolutionError == null)
            {
                throw new CmClientException(
                    "GAMEUI_CO_BR_UNRESOLVED_XLINK",
                    mount.MountPath, string.Empty);
            }

            throw new CmClientException(
                xlinkInfo.ResolutionError,
                "GAMEUI_CO_BR_UNRESOLVED_XLINK",
                mount.MountPath, xlinkInfo.ResolutionError.Message);
        }
        bool IsInitialized()
        {
            return mHeadXlinksCache != null;
        }

        void BuildXlinksCache()
        {
            // The dictionary is assigned before loading, so a null head content leaves an empty
            // but initialized cache, and later calls never retry the load.
            mHeadXlinksCache = new Dictionary<MountPoint, XlinkInfo>();

            HeadTreeContent<TreeNode> content =
                HeadTreeSolver.GetHeadTreeContent(mWkInfo);

            if (content == null)
                return;

            foreach (XlinkInfo xlinkInfo in content.Xlinks)
            {
                MountPoint mount = new MountPoint(
                    xlinkInfo.MountId, xlinkInfo.Xlink.RepSpec);

                // The indexer assignment lets a later xlink with the same mount key replace an
                // earlier one instead of throwing.
                mHeadXlinksCache[mount] = xlinkInfo;
            }
        }

        static Codice.Client.Commands.Xlinks.ClientXlink GetAddedXlink(WorkspaceInfo wkInfo, MountPointWithPath mount)
        {
            Codice.CM.WorkspaceServer.Tree.WorkspaceTree wkTree =
                Codice.CM.WorkspaceServer.Tree.WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

            if (wkTree == null)
                return null;

            // The reader lock covers the whole walk of the changes tree and is released in finally
            // on every early return.
            wkTree.AcquireReaderLock();
            try
            {
                TreeChangedNode changesRootNode =
                    wkTree.UnsafeGetInternalChangesTree(false);

                if (changesRootNode == null)
                    return null;

                TreeChangedNode treeNode = TreeWalker.GetNodeForPath(
                    mount.MountPath, changesRootNode) as TreeChangedNode;

                if (treeNode == null)
                    return null;

                // Only nodes that are both added and xlinked count, so a modified or plain added
                // directory yields null.
                if (!treeNode.Added || !treeNode.Xlinked)
                    return null;

                return treeNode.ClientXLink;
            }
            finally
            {
                wkTree.ReleaseReaderLock();
            }
        }

        WorkspaceInfo mWkInfo;

        Dictionary<MountPoint, XlinkInfo> mHeadXlinksCache;
    }
}
