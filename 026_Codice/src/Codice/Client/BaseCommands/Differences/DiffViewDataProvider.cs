/*
 * Fetches and caches, per repository, the file contents and child listings of revisions so a diff
 * view can show them. DownloadFile either writes a metadata file at once for binary types the
 * preview factory cannot diff, or queues a download in the shared FileDownloader. DownloadAll then
 * runs the queued downloads and records each result (path, purge or error) in that repository's
 * RepDownloadedInfo. GetDownloadedFile, IsPurgedFile and GetChildren read from those caches, so a
 * queued revision's file is only available after DownloadAll. Temp files made through GetTmpFile
 * are tracked in one list that Clear deletes along with the caches.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;
using Codice.Client.BaseCommands.Download;
using Codice.Utils;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Differences
{
    public class DiffViewDataProvider : IDiffViewDataProvider
    {
        /// <summary>
        /// State for one repository, keyed by revision id: downloaded file path, download error
        /// text, purged ids and cached children. Every member takes mSyncLock, so recording
        /// download results and reading them from different threads never touch the collections at
        /// the same time.
        /// </summary>
        class RepDownloadedInfo
        {
            internal bool IsFileContentAvailable(long revId)
            {
                lock (mSyncLock)
                {
                    return mFilePathsByRevId.ContainsKey(revId);
                }
            }

            internal bool IsPurgedFileContent(long revId)
            {
                lock (mSyncLock)
                {
                    return mPurgedFiles.Contains(revId);
                }
            }

            /// <summary>
            /// Storing a path also drops any earlier error for the same revision, so GetFile
            /// returns the path instead of throwing the old error.
            /// </summary>
            internal void AddFileContent(long revId, string file)
            {
                lock (mSyncLock)
                {
                    mFilePathsByRevId[revId] = file;

                    mDownloadedFileErrorByRevId.Remove(revId);
                }
            }

            internal void AddDownloadedFile(DownloadFileInfo fileInfo)
            {
                string errorMessage;

                lock (mSyncLock)
                {
                    // Results are classified in order: success, then purged, then error. A purged
                    // revision gets neither a path nor an error, so GetFile on it throws the
                    // generic not-downloaded message while IsPurgedFileContent reports true.
                    if (fileInfo.IsCorrect)
                    {
                        mFilePathsByRevId[fileInfo.RevInfo.Id] = fileInfo.outputfile;

                        mDownloadedFileErrorByRevId.Remove(fileInfo.RevInfo.Id);
                        return;
                    }

                    if (fileInfo.bIsPurged)
                    {
                        mPurgedFiles.Add(fileInfo.RevInfo.Id);
                        return;
                    }

                    errorMessage = BuildErrorMessage(fileInfo);
                    mDownloadedFileErrorByRevId[fileInfo.RevInfo.Id] = errorMessage;
                }

                // Reached only on the error path, because both other branches return; the log call
                // runs after the lock is released.
                mLog.ErrorFormat(errorMessage);
            }

            internal bool TryGetChildren(long revId, out ChildItem[] children)
            {
                lock (mSyncLock)
                {
                    return mChildrenByRevId.TryGetValue(revId, out children);
                }
            }

            internal void SetChildren(long revId, ChildItem[] children)
            {
                lock (mSyncLock)
                {
                    mChildrenByRevId[revId] = children;
                }
            }

            /// <summary>
            /// Returns the recorded path if there is one, throws the stored download error if the
            /// download failed, and otherwise throws a not-downloaded message with the id, e.g. for
            /// a revision that was never queued, is still waiting for DownloadAll, or was purged.
            /// </summary>
            internal string GetFile(long revId)
            {
                lock (mSyncLock)
                {
                    string file;

                    if (mFilePathsByRevId.TryGetValue(revId, out file))
                        return file;

                    string error;
                    if (mDownloadedFileErrorByRevId.TryGetValue(revId, out error))
                        throw new Exception(error);
                }

                throw new Exception(string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DiffNotDownloadedRevision), revId));
            }

            static string BuildErrorMessage(DownloadFileInfo fileInfo)
            {
                return string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CannotDownloadRevision),
                    fileInfo.RevIdToDownload, fileInfo.error);
            }

            readonly Dictionary<long, string> mFilePathsByRevId = new Dictionary<long,string>();
            readonly Dictionary<long, string> mDownloadedFileErrorByRevId = new Dictionary<long,string>();
            readonly Dictionary<long, ChildItem[]> mChildrenByRevId =
                new Dictionary<long, ChildItem[]>();
            readonly List<long> mPurgedFiles = new List<long>();
            readonly object mSyncLock = new object();
        }

        /// <summary>
        /// Null revisions and revisions whose content is already recorded are skipped, so calling
        /// this again after a completed download does nothing.
        /// </summary>
        public void DownloadFile(
            IPreviewGeneratorFactory previewGeneratorFactory,
            RepositorySpec repSpec, 
            RevisionInfo rev, 
            EnumRevisionType dataType, 
            string ext)
        {
            if (rev == null)
                return;

            RepDownloadedInfo repDownloadedInfo = GetRepDownloadedInfo(repSpec, mDownloadedInfoByRep);

            if (repDownloadedInfo.IsFileContentAvailable(rev.Id))
                return;

            // For binary types the preview factory cannot diff, no content is fetched: a temp file
            // with changeset, size, owner name and timestamp is written and registered
            // immediately, so it is readable without DownloadAll.
            if (IsDiffUnsuportedBinType.Check(previewGeneratorFactory, dataType, ext))
            {
                string result = GetTmpFile(ext, mTmpFiles);
                WriteBinaryProperties(repSpec.Server, rev, result);
                repDownloadedInfo.AddFileContent(rev.Id, result);
                return;
            }

            // Otherwise the download is only queued; its path is recorded by DownloadAll.
            DownloadFileContent(repSpec, rev, ext);
        }

        /// <summary>
        /// Runs every queued download, then takes the finished results from the downloader and
        /// files each one under its own repository, which may differ between results.
        /// </summary>
        public void DownloadAll()
        {
            mDownloader.DownloadAll();

            ProcessDownloads(mDownloader, mDownloadedInfoByRep);
        }

        /// <summary>
        /// The temp list is copied and emptied under its lock, and the files are deleted only after
        /// all locks are released. The item handler cache and the shared empty file are kept.
        /// </summary>
        public void Clear()
        {
            List<string> tmpFilesToDel;
            lock (mTmpFiles)
            {
                tmpFilesToDel = new List<string>(mTmpFiles);
                mTmpFiles.Clear();
            }

            lock (mDownloadedInfoByRep)
            {
                mDownloadedInfoByRep.Clear();
            }

            lock (mXlinkDataFileByData)
            {
                mXlinkDataFileByData.Clear();
            }

            BaseServices.DeleteTmpFiles(tmpFilesToDel);
        }

        /// <summary>
        /// A null revision maps to one shared zero-length file, so a side with no revision is
        /// diffed as empty content.
        /// </summary>
        public string GetDownloadedFile(RepositorySpec repSpec, RevisionInfo rev)
        {
            if (rev == null)
                return GetEmptyFile();

            RepDownloadedInfo repDownloadedInfo = GetRepDownloadedInfo(repSpec, mDownloadedInfoByRep);

            return repDownloadedInfo.GetFile(rev.Id);
        }

        /// <summary>
        /// Children are cached per revision; on a miss they are fetched from the server using the
        /// resolved repository id and the revision id, then stored. Two concurrent misses both
        /// query the server and the later store wins.
        /// </summary>
        internal ChildItem[] GetChildren(
            RepositorySpec repSpec,
            RevisionInfo rev)
        {
            if (rev == null)
                return mEmptyChildrenItems;

            RepDownloadedInfo repDownloadedInfo = GetRepDownloadedInfo(repSpec, mDownloadedInfoByRep);

            ChildItem[] children;
            if (repDownloadedInfo.TryGetChildren(rev.Id, out children))
                return children;

            RepositoryInfo repInfo =
                RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);

            children = CmConnection.Get().GetItemHandler(repSpec.Server).
                GetRevisionChildren(repInfo.Id, rev.Id);

            repDownloadedInfo.SetChildren(rev.Id, children);

            return children;
        }

        /// <summary>
        /// Writes the xlink text as UTF-16 to an .xlink temp file and reuses that file for
        /// identical text. The lock is not held while writing, so two callers with the same new
        /// text each write a file; the later mapping wins and both files stay tracked for Clear.
        /// </summary>
        internal string GetXlinkData(string xlinkData)
        {
            string xlinkDataFile;
            lock (mXlinkDataFileByData)
            {
                if (mXlinkDataFileByData.TryGetValue(xlinkData, out xlinkDataFile))
                    return xlinkDataFile;
            }

            xlinkDataFile = GetTmpFile(".xlink", mTmpFiles);
            using (StreamWriter writer = new StreamWriter(
                xlinkDataFile, false, System.Text.Encoding.Unicode))
            {
                writer.Write(xlinkData);
            }

            lock (mXlinkDataFileByData)
            {
                mXlinkDataFileByData[xlinkData] = xlinkDataFile;
            }

            return xlinkDataFile;
        }

        internal void DownloadFileContent(RepositorySpec repSpec, RevisionInfo rev, string extension)
        {
            // Each download writes to its own tracked temp file with the requested extension, so
            // Clear removes it later.
            DownloadFileInfo inf = new DownloadFileInfo(repSpec, rev, false, GetTmpFile(extension, mTmpFiles), false);
            inf.bWriteSymlinkContentToFile = true;
            mDownloader.Download(GetItemHandler(repSpec), repSpec, inf);
        }

        internal bool IsPurgedFile(RepositorySpec repSpec, RevisionInfo revision)
        {
            if (revision == null)
                return false;

            RepDownloadedInfo repDownloadedInfo = GetRepDownloadedInfo(repSpec, mDownloadedInfoByRep);

            return repDownloadedInfo.IsPurgedFileContent(revision.Id);
        }

        /// <summary>
        /// One handler is cached per server name, compared ignoring case, so "Host:8087" and
        /// "host:8087" share a handler.
        /// </summary>
        IItemHandler GetItemHandler(RepositorySpec repSpec)
        {
            IItemHandler handler;

            if (mItemHandlers.TryGetValue(repSpec.Server, out handler))
                return handler;

            handler = CmConnection.Get().GetItemHandler(repSpec.Server);
            mItemHandlers.Add(repSpec.Server, handler);
            return handler;
        }

        /// <summary>
        /// Created lazily the first time it is needed and reused afterwards; it is not added to
        /// mTmpFiles, so Clear neither deletes it nor resets the path.
        /// </summary>
        string GetEmptyFile()
        {
            if (mEmptyFilePath != null)
                return mEmptyFilePath;

            mEmptyFilePath = BaseServices.GetTmpFilePath();
            using (File.Create(mEmptyFilePath)) { }
            return mEmptyFilePath;
        }

        static void ProcessDownloads(
            FileDownloader downloader,
            Dictionary<RepositorySpec, RepDownloadedInfo> downloadedInfoByRep)
        {
            List<DownloadFileInfo> downloadedFilesInfos =
                downloader.GetAndClearDownloadedFileInfos();

            foreach (DownloadFileInfo fileInfo in downloadedFilesInfos)
            {
                RepDownloadedInfo repDownloadedInfo =
                    GetRepDownloadedInfo(fileInfo.RepSpec, downloadedInfoByRep);

                repDownloadedInfo.AddDownloadedFile(fileInfo);
            }
        }

        /// <summary>
        /// The owner SEID is resolved to a user name on the revision's server before being written.
        /// </summary>
        static void WriteBinaryProperties(string server, RevisionInfo rev, string result)
        {
            DiffViewLocalBinaryMetadataProvider.WriteBinaryProperties(
                rev.Changeset.ToString(),
                rev.Size,
                UserInfo.Get().GetNameFromSeidOnServer(server, rev.Owner),
                rev.LocalTimeStamp,
                result);
        }

        /// <summary>
        /// The path is registered under the list's lock so that Clear deletes it later.
        /// </summary>
        static string GetTmpFile(string extension, List<string> tmpFiles)
        {
            string result = BaseServices.GetTmpFilePathWithExtension(extension);

            lock (tmpFiles)
            {
                tmpFiles.Add(result);
            }

            return result;
        }

        /// <summary>
        /// Get-or-create under the dictionary's lock, so concurrent callers for the same repository
        /// always receive the same instance.
        /// </summary>
        static RepDownloadedInfo GetRepDownloadedInfo(
            RepositorySpec repSpec,
            Dictionary<RepositorySpec, RepDownloadedInfo> downloadedInfoByRep)
        {
            RepDownloadedInfo result;

            lock (downloadedInfoByRep)
            {
                if (downloadedInfoByRep.TryGetValue(repSpec, out result))
                    return result;

                result = new RepDownloadedInfo();
                downloadedInfoByRep.Add(repSpec, result);
                return result;
            }
        }

        /// <summary>
        /// Two specs are equal when their names match exactly and their servers match ignoring
        /// case, e.g. "code@Srv:8087" and "code@srv:8087" share one cache. Hashing uses only Name,
        /// which stays consistent because equal specs always have equal names.
        /// </summary>
        class RepSpecEqualityComparer : IEqualityComparer<RepositorySpec>
        {
            #region IEqualityComparer<RepositorySpec> Members

            bool IEqualityComparer<RepositorySpec>.Equals(RepositorySpec x, RepositorySpec y)
            {
                if (x.Name != y.Name)
                    return false;

                return x.Server.Equals(y.Server, StringComparison.OrdinalIgnoreCase);
            }

            int IEqualityComparer<RepositorySpec>.GetHashCode(RepositorySpec spec)
            {
                return spec.Name.GetHashCode();
            }

            #endregion
        }

        readonly List<string> mTmpFiles = new List<string>();
        readonly Dictionary<string, IItemHandler> mItemHandlers =
            new Dictionary<string, IItemHandler>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<RepositorySpec, RepDownloadedInfo> mDownloadedInfoByRep =
                new Dictionary<RepositorySpec, RepDownloadedInfo>(new RepSpecEqualityComparer());

        /// <summary>
        /// Maps xlink text to the temp file that holds it, so GetXlinkData writes each distinct
        /// text only once.
        /// </summary>
        readonly Dictionary<string, string> mXlinkDataFileByData = new Dictionary<string, string>();

        string mEmptyFilePath = null;

        readonly FileDownloader mDownloader = new FileDownloader();

        static ChildItem[] mEmptyChildrenItems = new ChildItem[0];

        static ILog mLog = LogManager.GetLogger("DiffViewDataProvider");
    }
}
