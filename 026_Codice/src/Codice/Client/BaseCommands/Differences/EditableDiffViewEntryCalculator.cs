/*
 * Decides whether the right side of a diff entry can be edited in place and, if so, which path
 * edits go to. Only right sides that are non-purged text revisions qualify. Local data is editable
 * at once. A repository revision is editable only when the workspace holds that same revision of
 * the item, unchanged on disk. Finding the workspace node maps the entry's xlink mount chain onto
 * a workspace mount, and any failure while doing so counts as not editable.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.WkTree;

using Codice.CM.Common;
using Codice.CM.Common.Merge;

using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Differences
{
    public static class EditableDiffViewEntryCalculator
    {
        public static bool IsEditableEntry(
            WorkspaceInfo wkInfo, DiffViewEntry entry,
            out string pathForEdition)
        {
            pathForEdition = null;

            if (entry.Right == null ||
                entry.Right.Revision == null)
                return false;

            if (entry.Right.DataType != EnumRevisionType.enTextFile)
                return false;

            if (entry.Right.bIsPurged)
                return false;

            // Local data returns true with pathForEdition still null.
            // DiffViewReviewDiffInfoFactory then falls back to the right-side file.
            if (entry.Right.bLocalData)
                return true;

            if (wkInfo == null)
                return false;

            return IsEditableWorkspaceRevision(
                wkInfo, entry.Right, out pathForEdition);
        }

        public static bool IsEditableWorkspaceRevision(
            WorkspaceInfo wkInfo,
            CodeReviewData rightData,
            out string pathForEdition)
        {
            WorkspaceTreeNode wkNode = null;

            // Any exception leaves wkNode null, and IsEditableWorkspaceTreeNode then returns
            // false.
            try
            {
                MountPointWithPath mountWithPath = GetMountPointWithPath(
                    wkInfo, rightData);
                wkNode = CmConnection.Get().GetWorkspaceTreeHandler()
                    .GetWorkspaceContentForItem(
                        wkInfo,
                        mountWithPath,
                        rightData.Revision.ItemId);
            }
            catch
            {
                /* UnMounted mount id (NOt_LOADED) or renamed path case */
            }

            return IsEditableWorkspaceTreeNode(rightData, wkNode, out pathForEdition);
        }

        public static bool IsEditableWorkspaceTreeNode(
            CodeReviewData rightData,
            WorkspaceTreeNode wkNode,
            out string pathForEdition)
        {
            pathForEdition = null;

            if (wkNode == null)
                return false;

            // The workspace must hold exactly the revision shown on the right side.
            if (!wkNode.RevInfo.Equals(rightData.Revision))
                return false;

            // A file that changed on disk compared with its loaded revision is rejected.
            if (ChangedFileChecker.IsChanged(
                    wkNode.LocalInfo, wkNode.Name, false))
                return false;

            // The workspace node's Name is used as the path for edits.
            pathForEdition = wkNode.Name;
            return true;
        }

        static MountPointWithPath GetMountPointWithPath(
            WorkspaceInfo wkInfo,
            CodeReviewData rightData)
        {
            // A not-loaded root mount falls back to the workspace root mount for the entry's
            // repository.
            if (rightData.Mount.IsNotLoadedRoot)
            {
                return MountPointWithPath.BuildWorkspaceRootMountPoint(rightData.RepositorySpec);
            }

            return CmConnection.Get().GetWorkspaceTreeHandler()
                .GetMountPointFromId(
                     wkInfo, GetWorkspaceRootXlinkMountPoint(rightData.Mount.Id), true);
        }

        /// <summary>
        /// Rebuilds a mount id chain so it is rooted at WORKSPACE_ROOT. Walking Parent pushes ids
        /// from the leaf up to the root, and the first Pop discards the original root. Each
        /// remaining id is then rebuilt as an xlink under the result so far. Example: the chain
        /// root, A, B is pushed as B, A, root; root is dropped, then BuildForXlink(A.Id,
        /// WORKSPACE_ROOT) is built, then BuildForXlink(B.Id, that result).
        /// </summary>
        static MountPointId GetWorkspaceRootXlinkMountPoint(MountPointId mountId)
        {
            var mountPointStack = new Stack<MountPointId>();

            while (mountId != null)
            {
                mountPointStack.Push(mountId);
                mountId = mountId.Parent;
            }

            mountPointStack.Pop();

            var result = MountPointId.WORKSPACE_ROOT;

            while (mountPointStack.Count > 0)
            {
                result = MountPointId.BuildForXlink(
                    mountPointStack.Pop().Id, result);
            }

            return result;
        }
    }
}
