/*
 * Progress record for one update, shared between the thread that does the work and the threads
 * that read it. It holds byte, file and operation counters, the current file and size, and the
 * calculating, paused and canceled flags, and one lock object guards the reads and writes of
 * these. SetTotals ends the calculating phase and sets the targets, and later calls move the
 * counters toward those targets. Lists of added, changed, deleted and moved paths and of error
 * messages are public fields that callers fill through the Add methods.
 */
using System.Collections.Generic;

using Codice.Client.Commands;


namespace Codice.Client.BaseCommands
{
    public class UpdateProgress
    {
        /// <summary>
        /// Set by SetTotals and lowered by SetFileUneededToDownload.
        /// </summary>
        public long SizeToDownload
        {
            get
            {
                lock (mLock)
                {
                    return mSizeToDownload;
                }
            }
        }

        public long DownloadedSize
        {
            get
            {
                lock (mLock)
                {
                    return mDownloadedSize;
                }
            }
        }

        /// <summary>
        /// Set by SetTotals, raised by AddMissingFilesToDownload and lowered by
        /// SetFileUneededToDownload.
        /// </summary>
        public long FilesToDownload
        {
            get
            {
                lock (mLock)
                {
                    return mFilesToDownload;
                }
            }
        }

        public long DownloadedFiles
        {
            get
            {
                lock (mLock)
                {
                    return mDownloadedFiles;
                }
            }
        }

        /// <summary>
        /// Only SetTotals writes this value.
        /// </summary>
        public long OperationsToApply
        {
            get
            {
                lock (mLock)
                {
                    return mOperationsToApply;
                }
            }
        }

        /// <summary>
        /// Raised by AddDownloadedFile, AddAppliedOperation and SetFileUneededToDownload, so a
        /// downloaded file counts both as a file and as an operation.
        /// </summary>
        public long AppliedOperations
        {
            get
            {
                lock (mLock)
                {
                    return mAppliedOperations;
                }
            }
        }

        public string CurrentFile
        {
            get
            {
                lock (mLock)
                {
                    return mCurrentFile;
                }
            }
        }

        public long CurrentSize
        {
            get
            {
                lock (mLock)
                {
                    return mCurrentSize;
                }
            }
        }

        /// <summary>
        /// True from construction until SetTotals runs, and nothing in the class sets it back.
        /// </summary>
        public bool IsCalculating
        {
            get
            {
                lock (mLock)
                {
                    return mbIsCalculating;
                }
            }
        }

        public bool IsPaused
        {
            get
            {
                lock (mLock)
                {
                    return mbIsPaused;
                }
            }
        }

        /// <summary>
        /// Once Cancel sets this, nothing in the class clears it; the class only records the flag,
        /// and acting on it is left to whoever reads it.
        /// </summary>
        public bool IsCanceled
        {
            get
            {
                lock (mLock)
                {
                    return mbIsCanceled;
                }
            }
        }

        /// <summary>
        /// Only the exception's message is kept, and ex must not be null.
        /// </summary>
        public void AddErrorMessage(string path, System.Exception ex)
        {
            AddErrorMessage(path, ex.Message);
        }

        public void AddErrorMessage(string path, string error)
        {
            lock (mLock)
            {
                ErrorMessages.Add(new ErrorMessage(path, error));
            }
        }

        /// <summary>
        /// The amount is not checked against SizeToDownload, so the downloaded size can go past it.
        /// </summary>
        public void AddDownloadedSize(long size)
        {
            lock (mLock)
            {
                mDownloadedSize += size;
            }
        }

        /// <summary>
        /// This also counts one applied operation, so a caller should not call AddAppliedOperation
        /// again for the same file.
        /// </summary>
        public void AddDownloadedFile()
        {
            lock (mLock)
            {
                mDownloadedFiles++;
                mAppliedOperations++;
            }
        }

        public void AddAppliedOperation()
        {
            lock (mLock)
            {
                mAppliedOperations++;
            }
        }

        public void SetCurrentFile(string path)
        {
            lock (mLock)
            {
                mCurrentFile = path;
            }
        }

        public void SetCurrentSize(long size)
        {
            lock (mLock)
            {
                mCurrentSize = size;
            }
        }

        public void Cancel()
        {
            lock (mLock)
            {
                mbIsCanceled = true;
            }
        }

        public void Pause()
        {
            lock (mLock)
            {
                mbIsPaused = true;
            }
        }

        public void Resume()
        {
            lock (mLock)
            {
                mbIsPaused = false;
            }
        }

        /// <summary>
        /// File and operation totals come in as int and are widened to long; calling this again
        /// replaces the earlier totals.
        /// </summary>
        public void SetTotals(long totalSizeToDownload, int totalFilesToDownload, int totalOpsToApply)
        {
            lock (mLock)
            {
                mSizeToDownload = totalSizeToDownload;
                mOperationsToApply = totalOpsToApply;
                mFilesToDownload = totalFilesToDownload;

                mbIsCalculating = false;
            }
        }

        /// <summary>
        /// Adds to the file count that SetTotals set; a negative number lowers it.
        /// </summary>
        public void AddMissingFilesToDownload(int numMissingFilesToDownload)
        {
            lock (mLock)
            {
                mFilesToDownload += numMissingFilesToDownload;
            }
        }

        /// <summary>
        /// Example: with totals of 100 bytes and 4 files, a 30-byte file that is not needed leaves
        /// 70 bytes and 3 files, and counts one more applied operation.
        /// </summary>
        public void SetFileUneededToDownload(long fileSize)
        {
            mSizeToDownload -= fileSize;
            mFilesToDownload--;
            mAppliedOperations++;
        }

        /// <summary>
        /// The path lists are kept apart from the counters and do not change any total.
        /// </summary>
        public void AddAddedPath(string path)
        {
            AddedPaths.Add(path);
        }

        public void AddChangedPath(string path)
        {
            ChangedPaths.Add(path);
        }

        public void AddDeletedPath(string path)
        {
            DeletedPaths.Add(path);
        }

        public void AddMovedPath(string sourcePath, string destinationPath)
        {
            // MovedPaths is keyed by the source path, so adding the same source twice makes
            // Dictionary.Add throw ArgumentException.
            MovedPaths.Add(sourcePath, destinationPath);
        }

        public readonly List<ErrorMessage> ErrorMessages = new List<ErrorMessage>();

        public readonly List<string> AddedPaths = new List<string>();
        public readonly List<string> ChangedPaths = new List<string>();
        public readonly List<string> DeletedPaths = new List<string>();
        public readonly Dictionary<string, string> MovedPaths = new Dictionary<string, string>();

        long mSizeToDownload = 0;
        long mDownloadedSize = 0;
        long mFilesToDownload = 0;
        long mDownloadedFiles = 0;
        long mOperationsToApply = 0;
        long mAppliedOperations = 0;
        bool mbIsCalculating = true;
        bool mbIsPaused = false;
        bool mbIsCanceled = false;
        string mCurrentFile = string.Empty;
        long mCurrentSize = 0;
        /// <summary>
        /// Guards every m-prefixed counter and flag that the properties above read.
        /// </summary>
        object mLock = new object();
    }
}
