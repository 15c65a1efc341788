/*
 * Maps the revisions that contribute to a file merge onto local files. Repository revisions get
 * temp files with the given extension, and download requests for them are handed to a shared
 * FileDownloader. A mapped file is only filled once DownloadPendingFiles runs
 * FileDownloader.DownloadAll. Workspace files are used in place, except for symlinks, which are
 * swapped for temp files that hold their target. CleanTmpFiles deletes every temp file not passed
 * to PreserveTmpFile and empties the revision-to-file cache.
 */
using System.IO;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Interfaces;

using Codice.Client.BaseCommands.Download;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Merge
{
    internal class ContributorFileDownloader
    {
        internal ContributorFileDownloader(
            IItemHandler itemHandler,
            RepositorySpec repSpec,
            string fileExtension)
        {
            mItemHandler = itemHandler;
            mRepSpec = repSpec;
            mFileExtension = fileExtension;
        }

        /// <summary>
        /// Returns the cached file when the revision, matched by Id and ItemId, was mapped before.
        /// Otherwise it maps a new temp file and requests its download.
        /// </summary>
        internal string GetContributorFile(RevisionInfo revInfo)
        {
            string result;

            if (mContributorsFiles.TryGetValue(revInfo, out result))
                return result;

            return AddContributorFile(revInfo);
        }

        /// <summary>
        /// A plain conflict gets a fresh, empty temp file for the merge result. An intermediate
        /// conflict reuses the contributor file of its ResultRevision, which is asserted to be
        /// non-null.
        /// </summary>
        internal string GetResultFile(FileConflict conflict)
        {
            IntermediateFileConflict intermediateConflict =
                conflict as IntermediateFileConflict;

            if (intermediateConflict == null)
                return GetTmpFile();

            CmAssert.AssertIsNotNull(intermediateConflict.ResultRevision);
            return GetContributorFile(intermediateConflict.ResultRevision);
        }

        internal void DownloadPendingFiles()
        {
            mFileDownloader.DownloadAll();
        }

        /// <summary>
        /// Removes the file from the cleanup list so CleanTmpFiles leaves it on disk.
        /// </summary>
        internal void PreserveTmpFile(string file)
        {
            mTempFiles.Remove(file);
        }

        internal void CleanTmpFiles()
        {
            foreach (string tmpFile in mTempFiles)
                BaseServices.DeleteTmpFile(tmpFile);

            mContributorsFiles.Clear();
        }

        /// <summary>
        /// Uses the workspace path as the contributor. If nothing exists there, neither a file nor
        /// a symlink, the revision is downloaded to that very path. The call uses Dictionary.Add,
        /// so mapping a revision that is already cached throws.
        /// </summary>
        internal void AddWorkspaceFileContributor(RevisionInfo revInfo, string path)
        {
            if (!File.Exists(path) &&
                !Codice.Client.Common.Platform.IsSymlink(path))
            {
                mFileDownloader.Download(
                    mItemHandler,
                    mRepSpec,
                    BuildDownloadFileInfo(mRepSpec, revInfo, path));
            }

            string contributorFile = path;
            // For a symlink where links are supported, the merge compares a temp file holding the
            // link target rather than the link itself. That temp file is registered for cleanup.
            if (NeedReplaceLinks(revInfo.Type))
            {
                contributorFile = BaseServices.Symlink.WriteTargetToTmpFile(path);
                mTempFiles.Add(contributorFile);
            }

            mContributorsFiles.Add(revInfo, contributorFile);
        }

        private string AddContributorFile(RevisionInfo revInfo)
        {
            string result;

            if (mContributorsFiles.TryGetValue(revInfo, out result))
                return result;

            // The revision is cached before the download is requested, so later requests for the
            // same revision return this same path.
            result = GetTmpFile();
            mContributorsFiles.Add(revInfo, result);

            // A virtual contributor, whose Id is negative, gets an empty temp path and no
            // download.
            if (IsVirtualContributor(revInfo))
                return result;

            mFileDownloader.Download(
                mItemHandler,
                mRepSpec,
                BuildDownloadFileInfo(mRepSpec, revInfo, result));

            return result;
        }

        internal string GetTmpFile()
        {
            string result = BaseServices.GetTmpFilePathWithExtension(mFileExtension);
            mTempFiles.Add(result);
            return result;
        }

        static DownloadFileInfo BuildDownloadFileInfo(
            RepositorySpec repSpec, RevisionInfo revInfo, string outputfile)
        {
            // Asks for symlink revisions to be written as their content into a regular file.
            return new DownloadFileInfo(repSpec, revInfo, false, outputfile, false)
                { bWriteSymlinkContentToFile = true };
        }

        static bool IsVirtualContributor(RevisionInfo revInfo)
        {
            return revInfo.Id < 0;
        }

        static bool NeedReplaceLinks(EnumRevisionType type)
        {
            return type == EnumRevisionType.enSymLink &&
                SymlinkSupport.IsUnixOrEnabled();
        }

        /// <summary>
        /// Two revisions are equal when both Id and ItemId match. The hash uses Id only, so
        /// revisions that share an Id but differ in ItemId land in the same bucket yet remain
        /// distinct keys.
        /// </summary>
        private class ContributorKeyEqualitComparer : IEqualityComparer<RevisionInfo>
        {
            bool IEqualityComparer<RevisionInfo>.Equals(RevisionInfo x, RevisionInfo y)
            {
                if (x.Id != y.Id) return false;
                return x.ItemId == y.ItemId;
            }

            int IEqualityComparer<RevisionInfo>.GetHashCode(RevisionInfo rev)
            {
                return rev.Id.GetHashCode();
            }
        }

        Dictionary<RevisionInfo, string> mContributorsFiles =
            new Dictionary<RevisionInfo, string>(new ContributorKeyEqualitComparer());

        string mFileExtension;
        RepositorySpec mRepSpec;
        IItemHandler mItemHandler;
        FileDownloader mFileDownloader = new FileDownloader();

        List<string> mTempFiles = new List<string>();
    }
}
