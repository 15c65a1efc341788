/*
 * Uploads a checkin's changed files through one FileUploader and then stores the hashes it
 * calculated. The uploader is registered with the upload info before any file is queued. After
 * every file is queued, Flush returns the hashes, which are matched back to the nodes by position.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.Client.Commands.Tree;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.CheckIn
{
    /// <summary>
    /// Uploads the data of the changed files of a checkin to their new revisions. The local path
    /// of each node comes from the path resolver; a node with no hash yet gets the hash
    /// calculated while uploading.
    /// </summary>
    internal class CheckInFileUploader
    {
        internal CheckInFileUploader(
            UploadInfo uploadInfo,
            ICheckinChangedPathResolver pathResolver,
            ICancellableOperation cancel,
            string wkPath)
        {
            mUploadInfo = uploadInfo;
            mPathResolver = pathResolver;
            mCancel = cancel;
            mWkPath = wkPath;
        }

        internal void UploadData(IList files, RepositoryInfo repInfo)
        {
            // An empty list returns before any uploader is created or registered.
            if (files.Count == 0)
                return;

            FileUploader uploader = new FileUploader(
                repInfo, CompressionFilter.BuildFromUserConfiguration(), mCancel);

            mUploadInfo.SetCurrentUploader(uploader.DataUploader);

            List<TreeChangedNode> nodesToHash = new List<TreeChangedNode>();

            foreach (TreeChangedNode node in files)
            {
                CheckinItemData data = node.CheckinData;
                bool bCalculateHash = string.IsNullOrEmpty(data.Hash);

                uploader.UploadFile(
                    repInfo,
                    mPathResolver.GetClientPath(node),
                    data.Size,
                    data.NewId,
                    data.Type,
                    bCalculateHash);

                // The null placeholder keeps nodesToHash in upload order, so index i lines up with
                // hashes[i] after Flush.
                nodesToHash.Add(bCalculateHash ? node : null);
            }

            List<string> hashes = uploader.Flush();

            for (int i = 0; i < nodesToHash.Count; i++)
            {
                // Only nodes queued without a hash receive one, and hashes that already existed
                // are left as they were.
                if (nodesToHash[i] != null)
                    nodesToHash[i].CheckinData.Hash = hashes[i];
            }
        }

        readonly UploadInfo mUploadInfo;
        readonly ICheckinChangedPathResolver mPathResolver;
        readonly ICancellableOperation mCancel;
        readonly string mWkPath;
    }
}
