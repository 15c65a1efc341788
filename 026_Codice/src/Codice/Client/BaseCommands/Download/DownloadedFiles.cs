/*
 * Collects, under one lock, the outcome of downloads that may be reported from several threads:
 * infos reported downloaded, the output paths of those actually written, and infos reported
 * missing. The Get methods return copies. The GetAndClear methods hand over the live list and
 * start a new one, so later additions go to the next batch.
 */
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.Download
{
    public class DownloadedFiles
    {
        /// <summary>
        /// Every info is recorded, but only infos with bWritten set contribute a path; an empty
        /// list returns without taking the lock.
        /// </summary>
        internal void AddDownloadRange(IList<DownloadFileInfo> files)
        {
            if (files.Count == 0)
                return;

            lock (mLock)
            {
                mDownloadedFileInfos.AddRange(files);

                foreach (DownloadFileInfo info in files)
                {
                    if (!info.bWritten)
                        continue;

                    mDownloadedFiles.Add(info.outputfile);
                }
            }
        }

        internal void AddDownloaded(DownloadFileInfo file)
        {
            lock (mLock)
            {
                mDownloadedFileInfos.Add(file);

                if (!file.bWritten)
                    return;

                mDownloadedFiles.Add(file.outputfile);
            }
        }

        internal void AddMissingRange(IList<DownloadFileInfo> files)
        {
            if (files.Count == 0)
                return;

            lock (mLock)
            {
                mMissingFileInfos.AddRange(files);
            }
        }

        internal void AddMissing(DownloadFileInfo file)
        {
            lock (mLock)
            {
                mMissingFileInfos.Add(file);
            }
        }

        internal List<string> GetDownloadedFiles()
        {
            lock (mLock)
            {
                return new List<string>(mDownloadedFiles);
            }
        }

        internal List<DownloadFileInfo> GetDownloadedFileInfos()
        {
            lock (mLock)
            {
                return new List<DownloadFileInfo>(mDownloadedFileInfos);
            }
        }

        /// <summary>
        /// Swaps the list instead of copying it, so the caller owns the returned list; the path
        /// list is cleared too, keeping the two in step.
        /// </summary>
        internal List<DownloadFileInfo> GetAndClearDownloadedFileInfos()
        {
            List<DownloadFileInfo> result;

            lock (mLock)
            {
                result = mDownloadedFileInfos;

                mDownloadedFileInfos = new List<DownloadFileInfo>();
                mDownloadedFiles.Clear();
            }

            return result;
        }

        /// <summary>
        /// Leaves the downloaded infos and paths untouched.
        /// </summary>
        internal List<DownloadFileInfo> GetAndClearMissingFiles()
        {
            List<DownloadFileInfo> result;

            lock (mLock)
            {
                result = mMissingFileInfos;

                mMissingFileInfos = new List<DownloadFileInfo>();
            }

            return result;
        }

        List<string> mDownloadedFiles = new List<string>();
        List<DownloadFileInfo> mDownloadedFileInfos = new List<DownloadFileInfo>();
        List<DownloadFileInfo> mMissingFileInfos = new List<DownloadFileInfo>();
        /// <summary>
        /// Guards all three lists; every member takes it before touching them.
        /// </summary>
        object mLock = new object();
    }
}
