using System;

using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Download
{
    public class DownloadFileInfo
    {
        public DownloadFileInfo(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            bool bCalculateFileInfo,
            string outputfile,
            bool bFileExist)
        {
            RepSpec = repSpec;
            RevInfo = revInfo;
            this.bCalculateFileInfo = bCalculateFileInfo;
            this.outputfile = outputfile;
            this.bFileExist = bFileExist;
            RevIdToDownload = GetDefaultRevIdToDownload(revInfo);

            // The data written is the revision's unless a conversion changes it.
            mLocalSize = revInfo.Size;
            mLocalHash = revInfo.Hash;
        }

        public static long GetDefaultRevIdToDownload(RevisionInfo revInfo)
        {
            return revInfo.Id;
        }

        /// <summary>
        /// A file bigger than one fragment is downloaded segment by segment, each written at its
        /// own offset; any other file comes whole in one packet and is appended.
        /// </summary>
        public bool IsBigFile
        {
            get { return RevInfo.Size > BaseServices.MAX_FRAGMET_SIZE; }
        }

        public bool IsRawMode
        {
            get { return !IsBigFile; }
        }

        public bool IsCorrect
        {
            get { return string.IsNullOrEmpty(error); }
        }

        /// <summary>
        /// True once the id to download was redirected to the data of another repository, which
        /// happens when the data of the revision was missing.
        /// </summary>
        public bool IsRestoringMissingData()
        {
            return RevIdToDownload != GetDefaultRevIdToDownload(RevInfo);
        }

        public void SetLocalFileTimestamp(DateTime timestamp)
        {
            mLocalTimestamp = timestamp;
        }

        public void SetLocalFileSize(long size)
        {
            mLocalSize = size;
        }

        public void SetLocalFileHash(string hash)
        {
            mLocalHash = hash;
        }

        public FileLocalInfo GetCalculatedLocalFileInfo()
        {
            return new FileLocalInfo(mLocalTimestamp, mLocalSize, mLocalHash);
        }

        public readonly RepositorySpec RepSpec;
        public readonly RevisionInfo RevInfo;
        public long RevIdToDownload;
        public string outputfile;
        public string error;
        public bool bCalculateFileInfo;
        public bool bFileExist;
        public bool bWritten;
        public bool bIsPurged;
        public bool bWriteEmptyData = true;
        public bool bWriteSymlinkContentToFile;

        DateTime mLocalTimestamp;
        long mLocalSize;
        string mLocalHash;
    }
}
