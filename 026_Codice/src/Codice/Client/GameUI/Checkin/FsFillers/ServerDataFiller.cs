/*
 * Prepares and uploads file contents for a check-in tree. It walks the tree breadth-first from its
 * head node, attaches to each node the check-in data the changes finder holds for it, collects the
 * files that still need uploading and sums their sizes. If any were found, it asks the server for
 * one new repository id per file and adds the summed size to the progress totals. It then uploads
 * the files, resolving their paths through LocalPathResolver, and reports that same size as
 * uploaded.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.Client.BaseCommands.CheckIn;
using Codice.Client.Common;
using Codice.Client.Common.GameUI.Checkin;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Tree;
using Codice.CM.Common;

namespace Codice.Client.GameUI.Checkin.FsFillers
{
    public class ServerDataFiller
    {
        public ServerDataFiller(
            WorkspaceInfo wkInfo,
            CheckinChangesFinder localChgFinder,
            CheckinProgress progress)
        {
            mWkInfo = wkInfo;
            mLocalChgFinder = localChgFinder;
            mProgress = progress;
        }

        /// <summary>
        /// Ids are assigned before UploadData runs, so each uploaded node already carries its
        /// NewId. For files of 10, 20 and 30 bytes, the progress total grows by 60 and the same 60
        /// is reported once the upload ends.
        /// </summary>
        public void FillServerData(CheckinTree ciTree)
        {
            List<TreeChangedNode> filesToUpload = new List<TreeChangedNode>();

            long compressedDataLength =
                FillServerData(ciTree, filesToUpload);

            if (filesToUpload == null || filesToUpload.Count == 0)
                return;

            SetNewIds(ciTree, filesToUpload);
            mProgress.UploadInfo.AddTotalSize(compressedDataLength);

            UploadData(ciTree, filesToUpload);

            mProgress.UploadInfo.CompleteRepositoryUploaded(compressedDataLength);
        }

        /// <summary>
        /// Copies the upload info's current block into the progress object.
        /// </summary>
        internal void UpdateCurrentUploadBlock()
        {
            mProgress.CurrentCheckinBlock =
                mProgress.UploadInfo.GetCurrentUploadBlock();
        }

        /// <summary>
        /// Visits every node, including the head node, and returns the sum of the sizes that
        /// UpdateCiData reports.
        /// </summary>
        long FillServerData(
            CheckinTree ciTree, IList<TreeChangedNode> filesToUpload)
        {
            long length = 0;

            Queue<TreeChangedNode> queue = new Queue<TreeChangedNode>();

            queue.Enqueue(ciTree.HeadChgTree);

            while (queue.Count > 0)
            {
                TreeChangedNode chg = queue.Dequeue();

                length += UpdateCiData(
                    ciTree.Mount.Id, chg, filesToUpload);

                if (!chg.HasChildren)
                    continue;

                foreach (TreeChangedNode child in chg.Children)
                    queue.Enqueue(child);
            }

            return length;
        }

        /// <summary>
        /// Returns the bytes a node adds to the upload; this is zero unless the node is added to
        /// filesToUpload.
        /// </summary>
        long UpdateCiData(
            MountPointId mountId,
            TreeChangedNode chgNode,
            IList<TreeChangedNode> filesToUpload)
        {
            if (chgNode.MovedSrc || chgNode.Deleted)
                return 0;

            GameUICheckinItemData ciData =
                mLocalChgFinder.GetCiData(mountId, chgNode.ItemId);

            if (ciData == null)
                return 0;

            chgNode.CheckinData = ciData;

            // A node with a positive NewId already has its id and is not uploaded again. Nodes
            // that are not checked out, are xlinked or are directories add nothing either, though
            // they still get their data attached above.
            if (ciData.NewId > 0)
                return 0;

            if (!chgNode.CheckedOut)
                return 0;

            if (chgNode.Xlinked)
                return 0;

            if (chgNode.IsDirectory())
                return 0;

            filesToUpload.Add(chgNode);

            return ciData.Size;
        }

        void SetNewIds(
            CheckinTree ciTree, List<TreeChangedNode> filesToUpload)
        {
            // One server call returns as many ids as there are files. The ids are assigned in list
            // order, so the i-th id goes to the i-th file.
            IList newIds = CmConnection.Get().GetItemHandler(ciTree.RepInfo.Server).
                GetNewRepositoryIds(
                    ciTree.RepInfo.Id, filesToUpload.Count);

            int i = 0;
            foreach (TreeChangedNode chgNode in filesToUpload)
                chgNode.CheckinData.NewId = (long)newIds[i++];
        }

        void UploadData(
            CheckinTree ciTree,
            List<TreeChangedNode> filesToUpload)
        {
            ICheckinChangedPathResolver pathResolver =
                new LocalPathResolver(
                    mWkInfo, ciTree.Mount.Id, mLocalChgFinder);

            CheckInFileUploader uploader = new CheckInFileUploader(
                mProgress.UploadInfo,
                pathResolver,
                null,
                mWkInfo.ClientPath);

            uploader.UploadData(filesToUpload, ciTree.RepInfo);
        }

        CheckinProgress mProgress;

        CheckinChangesFinder mLocalChgFinder;
        WorkspaceInfo mWkInfo;
    }
}
