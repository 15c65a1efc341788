/*
 * Every temporary file goes through NewTempFile, which records it in mTempFiles, and that one list
 * is what Clear deletes; this includes the big revisions that the nested BigFiles downloads later.
 * Big revisions take their own path: IsBigFileEntry flags a downloadable revision above
 * BIG_FILE_SIZE, and AddBigFileEntry registers it by its viewer EntryData. The IBigFileDownloader
 * exposed as BigFileDownloader then checks, sizes and downloads those registrations on request,
 * setting each entry's File. The temp file list and the big file registrations are each read or
 * changed only inside their own lock.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.Client.Common;
using Codice.Utils;

namespace Codice.Client.BaseCommands.Differences
{
    /// <summary>
    /// Gets the files that a diff view compares: local data is read where it is, revisions are
    /// downloaded to temporary files, and big revisions are only registered so the viewer
    /// downloads them when the user asks. Clear deletes the temporary files.
    /// </summary>
    public class DiffViewManager
    {
        public DiffViewManager()
        {
            mBigFiles = new BigFiles(this);
        }

        public IBigFileDownloader BigFileDownloader { get { return mBigFiles; } }

        /// <summary>
        /// Picks the name shown for a side: its revision spec when one is set, otherwise the path.
        /// A null side gives the empty string.
        /// </summary>
        public string GetSymbolicRevInfo(CodeReviewData data, string path)
        {
            if (data == null)
                return string.Empty;

            if (!string.IsNullOrEmpty(data.RevSpec))
                return data.RevSpec;

            return path;
        }

        /// <summary>
        /// Only a right side that is local data on disk can be edited; pathForEdition is that
        /// file.
        /// </summary>
        public bool IsEditableEntry(DiffViewEntry entry, out string pathForEdition)
        {
            pathForEdition = null;

            if (entry.Right == null || !entry.Right.bLocalData)
                return false;

            // The right side can be marked as local data while its file is gone from disk; such an
            // entry is not editable, and pathForEdition stays null on every false return.
            if (!File.Exists(entry.Path))
                return false;

            pathForEdition = entry.Path;
            return true;
        }

        public bool IsBigFileEntry(CodeReviewData data, string extension)
        {
            // Local data is never big because nothing is downloaded for it, and a side without
            // revision has nothing to download. The test is strictly greater: a revision of
            // exactly 20,971,520 bytes is not big, one byte more is.
            if (data == null || data.bLocalData || data.Revision == null)
                return false;

            return data.Revision.Size > BIG_FILE_SIZE;
        }

        public void AddBigFileEntry(
            EntryData entry, RepositorySpec repSpec, RevisionInfo revision, string path)
        {
            // The extension is taken from the path so the later download keeps it; registering the
            // same entry again replaces the earlier registration.
            mBigFiles.Add(entry, repSpec, revision, Path.GetExtension(path));
        }

        public string GetLeftRevisionData(DiffViewEntry entry)
        {
            return GetRevisionData(entry.Left, entry.Path);
        }

        public string GetRightRevisionData(DiffViewEntry entry)
        {
            return GetRevisionData(entry.Right, entry.Path);
        }

        public void GetEntryRevisionsData(
            DiffViewEntry entry, out string leftFile, out string rightFile)
        {
            leftFile = GetLeftRevisionData(entry);
            rightFile = GetRightRevisionData(entry);
        }

        /// <summary>
        /// Local data is the file at path itself. A side without revision (an added or deleted
        /// item) is an empty file.
        /// </summary>
        public string GetRevisionData(CodeReviewData data, string path)
        {
            if (data != null && data.bLocalData)
                return path;

            // The temp file is registered before the null checks, so the empty file written for a
            // missing side is deleted by Clear like any download.
            string tmpFile = NewTempFile(Path.GetExtension(path));

            if (data == null || data.Revision == null)
            {
                File.WriteAllBytes(tmpFile, new byte[0]);
                return tmpFile;
            }

            DownloadRevision(data.RepositorySpec, data.Revision, tmpFile);
            return tmpFile;
        }

        /// <summary>
        /// The repository link description, written as UTF-16 text.
        /// </summary>
        public string GetXlinkData(CodeReviewXlinkData data)
        {
            string tmpFile = NewTempFile(".txt");
            // A null link description gives an empty text file; File.WriteAllText with
            // Encoding.Unicode writes a byte order mark before the text.
            File.WriteAllText(tmpFile, data == null ? string.Empty : data.XlinkData, Encoding.Unicode);
            return tmpFile;
        }

        public ChildItem[] GetChildren(RepositorySpec repSpec, RevisionInfo revInfo)
        {
            // Either argument null gives null, not an empty array. Otherwise the spec is resolved
            // to its repository id, and the server named in the spec is asked for the children of
            // that revision id.
            if (repSpec == null || revInfo == null)
                return null;

            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repSpec.Server);

            return itemHandler.GetRevisionChildren(repInfo.Id, revInfo.Id);
        }

        public void Clear()
        {
            // Big file downloads also go through NewTempFile, so this deletes them too. The
            // registrations are dropped afterwards, so a later DownloadFiles finds nothing to
            // download.
            lock (mTempFiles)
            {
                BaseServices.DeleteTmpFiles(mTempFiles);
                mTempFiles.Clear();
            }

            mBigFiles.Clear();
        }

        string NewTempFile(string extension)
        {
            string tmpFile = TempPath.GetTempFilePathWithExtension(extension);

            // GetRevisionData, GetXlinkData and big file downloads all add here, hence the lock.
            lock (mTempFiles)
            {
                mTempFiles.Add(tmpFile);
            }

            return tmpFile;
        }

        static void DownloadRevision(RepositorySpec repSpec, RevisionInfo revision, string file)
        {
            new BaseCommandsImpl().GetRevisionDataToFile(repSpec, revision, file);
        }

        /// <summary>
        /// Maps a viewer EntryData to the repository, revision and extension to fetch. A download
        /// leaves the registration in place, so asking again downloads again into a new temp file.
        /// </summary>
        class BigFiles : IBigFileDownloader
        {
            internal BigFiles(DiffViewManager manager)
            {
                mManager = manager;
            }

            internal void Add(
                EntryData entry, RepositorySpec repSpec, RevisionInfo revision, string extension)
            {
                lock (mEntries)
                {
                    mEntries[entry] = new BigFile(repSpec, revision, extension);
                }
            }

            internal void Clear()
            {
                lock (mEntries)
                {
                    mEntries.Clear();
                }
            }

            void IBigFileDownloader.DownloadFiles(DiffViewerData data)
            {
                // A side that is null or not registered is left as it is.
                Download(data.Left);
                Download(data.Right);
            }

            bool IBigFileDownloader.ContainsPath(EntryData entry)
            {
                lock (mEntries)
                {
                    return entry != null && mEntries.ContainsKey(entry);
                }
            }

            bool IBigFileDownloader.TryGetDownloadSize(EntryData entry, out long size)
            {
                // size stays 0 when the entry is not registered; otherwise it is the revision's
                // full size.
                size = 0;

                BigFile bigFile;
                if (!TryGet(entry, out bigFile))
                    return false;

                size = bigFile.Revision.Size;
                return true;
            }

            void Download(EntryData entry)
            {
                BigFile bigFile;
                if (!TryGet(entry, out bigFile))
                    return;

                string tmpFile = mManager.NewTempFile(bigFile.Extension);
                DownloadRevision(bigFile.RepSpec, bigFile.Revision, tmpFile);
                entry.File = tmpFile;
            }

            bool TryGet(EntryData entry, out BigFile bigFile)
            {
                bigFile = null;

                // A null entry is answered before the lookup because Dictionary.TryGetValue throws
                // on a null key; ContainsPath makes the same check.
                if (entry == null)
                    return false;

                lock (mEntries)
                {
                    return mEntries.TryGetValue(entry, out bigFile);
                }
            }

            readonly Dictionary<EntryData, BigFile> mEntries = new Dictionary<EntryData, BigFile>();
            readonly DiffViewManager mManager;
        }

        class BigFile
        {
            internal readonly RepositorySpec RepSpec;
            internal readonly RevisionInfo Revision;
            internal readonly string Extension;

            internal BigFile(RepositorySpec repSpec, RevisionInfo revision, string extension)
            {
                RepSpec = repSpec;
                Revision = revision;
                Extension = extension;
            }
        }

        readonly List<string> mTempFiles = new List<string>();
        readonly BigFiles mBigFiles;

        /// <summary>
        /// 20 * 1024 * 1024 = 20,971,520 bytes.
        /// </summary>
        const long BIG_FILE_SIZE = 20 * 1024 * 1024;
    }
}
