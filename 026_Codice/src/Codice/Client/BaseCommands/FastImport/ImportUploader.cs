/*
 * Uploads the contents of one commit's modified files and writes the resulting revision ids, sizes
 * and hashes into the shared pending change tree. It selects the changes to upload and reserves
 * one new revision id per change from the server. It then uploads each blob in order and matches
 * the flushed hashes to the blobs by index. The temp files of blobs whose data is not uploaded are
 * deleted afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Codice.CM.Interfaces;
using Codice.Client.BaseCommands.Import;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.FastImport
{
    class ImportUploader
    {
        internal ImportUploader(
            RepositoryInfo repInfo, IItemHandler itemHandler,
            BlobCollection blobCollection, ImportTreeOperations treeOps,
            ImportFileReader reader,
            bool madeUpData, string directoryData)
        {
            mRepInfo = repInfo;
            mBlobCollection = blobCollection;
            mTreeOps = treeOps;
            mReader = reader;

            mItemHandler = itemHandler;
            mbMadeUpData = madeUpData;
            mDirectoryData = directoryData;

            // The compression filter is read from user configuration once, when the object is
            // built.
            mCompressionFilter = CompressionFilter.BuildFromUserConfiguration();
        }

        internal void UploadData(Commit c)
        {
            DoUploadData(c);
        }

        void DoUploadData(Commit c)
        {
            if (c.Changes == null || c.Changes.Count == 0)
                return;

            // Collects temp files only for changes whose UploadData is false. They are deleted
            // after the uploads, even when nothing needed uploading.
            List<string> tmpFiles = new List<string>();
            List<Commit.Change> changesToUpload = GetChangesToUpload(c, tmpFiles);

            int t = Environment.TickCount;

            if (changesToUpload.Count > 0)
                UploadChanges(changesToUpload);

            ImportTimers.Get().UploadDataTimer += Environment.TickCount - t;

            BaseServices.DeleteTmpFiles(tmpFiles);
        }

        void UploadChanges(List<Commit.Change> changesToUpload)
        {
            List<Blob> blobs = new List<Blob>();

            // One id per change, used in the same index order as changesToUpload, blobs and the
            // flushed hashes.
            IList revisionIds = GetRevisionIds(changesToUpload.Count);

            ImportFileUploader uploader = new ImportFileUploader(
                mReader, mbMadeUpData, mDirectoryData,
                FileUploader.BuildImportUploader(mRepInfo, mCompressionFilter));

            int i = 0;

            for (; i < changesToUpload.Count; i++)
            {
                ImportCommit.ModifiedContent mod =
                    changesToUpload[i] as ImportCommit.ModifiedContent;

                Blob blob;

                // Same handling of made up or blob data.
                if (mbMadeUpData || (mDirectoryData != null && mDirectoryData != string.Empty))
                    blob = new Blob();
                else
                    blob = mBlobCollection.GetBlob(mod.Blob);

                // blobs is kept in upload order, so index i lines up with revisionIds and hashes
                // after Flush.
                blobs.Add(blob);

                // FSProtection.SYMLINK is the unix mode of a symbolic link (0120000)
                EnumRevisionType revType = mod.Chmod == FSProtection.SYMLINK ?
                    EnumRevisionType.enSymLink : EnumRevisionType.enTextFile;
                // The compression type is chosen by matching the path against the configured
                // filter.
                EnumCompressionType compressionType = mCompressionFilter.MatchedCompression(mod.Path);

                uploader.UploadBlob(mRepInfo, blob, (long)revisionIds[i], revType, compressionType);
            }

            // Expected to return one hash per uploaded blob, in upload order. An empty string
            // keeps the blob's existing hash.
            List<string> hashes = uploader.Flush();

            for (i = 0; i < blobs.Count; i++)
            {
                Blob blob = blobs[i];
                string hash = hashes[i];

                if (hash != string.Empty)
                    blob.Hash = hash;

                ImportCommit.ModifiedContent mod =
                    changesToUpload[i] as ImportCommit.ModifiedContent;

                // The size and hash come from the blob. For made-up or directory data, the file
                // uploader set the size earlier.
                mTreeOps.SetNewIdSizeAndHash(mod.Path,
                    (long)revisionIds[i], // revId
                    blob.Size, blob.Hash);
            }
        }

        IList GetRevisionIds(int count)
        {
            return mItemHandler.GetNewRepositoryIds(mRepInfo.Id, count);
        }

        /// <summary>
        /// Keeps only ModifiedContent changes. In made-up or directory mode a missing blob is
        /// allowed; otherwise it is logged and the change is skipped. Changes with UploadData false
        /// are dropped, but their blobs' temp files are queued for deletion.
        /// </summary>
        List<Commit.Change> GetChangesToUpload(Commit commit, List<string> tmpFiles)
        {
            List<Commit.Change> result = new List<Commit.Change>();

            foreach (Commit.Change change in commit.Changes)
            {
                if (!(change is ImportCommit.ModifiedContent))
                    continue;

                ImportCommit.ModifiedContent mod =
                    change as ImportCommit.ModifiedContent;

                Blob blob = mBlobCollection.GetBlob(mod.Blob);

                // This branch is empty because these modes don't need the blob from the
                // collection.
                if (mbMadeUpData || (mDirectoryData != null && mDirectoryData != string.Empty))
                {
                }
                else if (blob == null)
                {
                    mLog.WarnFormat("Can't find blob {0} for cset mark {1} (csId:{2}) path {3}",
                                mod.Blob, commit.CsetMark,
                                commit.CsetId, mod.Path);
                    continue;
                }

                if (!mod.UploadData)
                {
                    if (blob != null && blob.TmpFile != null) tmpFiles.Add(blob.TmpFile);
                    continue;
                }

                result.Add(change);
            }

            return result;
        }

        static readonly ILog mLog = LogManager.GetLogger("fast-import");
        BlobCollection mBlobCollection;
        ImportTreeOperations mTreeOps;
        ImportFileReader mReader;

        RepositoryInfo mRepInfo;
        IItemHandler mItemHandler;
        bool mbMadeUpData;
        string mDirectoryData;
        CompressionFilter mCompressionFilter;
    }
}
