/*
 * Parses parts of a fast-import stream and maps its branches onto server branches. CommandReader
 * keeps a static queue of the last 30 command lines, shared by every reader instance, and converts
 * raw git times. BlobReader reads a blob, mark and data-size sequence, records the mark and size,
 * and adds the blob to a BlobCollection. BranchOperations resolves a commit's branch name to a
 * branch id in this order: its own cache, an existing server branch, or a newly created one.
 * CommentReader reads a "data <size>" header and then that many bytes as UTF-8.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.Client.Common;
using Codice.Client.BaseCommands.Import;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.FastImport
{
    /// <summary>
    /// Base class for specific import commit components (mark, branch, author...)
    /// </summary>
    internal abstract class CommandReader
    {
        /// <summary>
        /// Processes a command
        /// </summary>
        internal abstract bool Process(ImportFileReader reader);

        /// <summary>
        /// Returns the last 30 processed commands
        /// </summary>
        internal static Array GetLastProcessedCommands()
        {
            // Queue.ToArray returns the entries oldest first, as the raw lines passed to
            // CommandProcessed.
            return mProcessedCommands.ToArray();
        }

        protected void CommandProcessed(string command)
        {
            // The queue is static, so every reader adds to the same history; removing one entry
            // each time the count passes 30 keeps at most 30.
            mProcessedCommands.Enqueue(command);

            // Allow 30 processed commands only
            if (mProcessedCommands.Count > 30)
                mProcessedCommands.Dequeue();
        }

        /// <summary>
        /// Takes the seconds since 1970-01-01 as an Int32, so "86400" gives 1970-01-02 00:00. Text
        /// that is not a number, or that does not fit in an Int32, gives DateTime.Now instead.
        /// </summary>
        protected DateTime GetDateTimeFromGitRawTime(string rawtime, string offset)
        {
            try
            {
                int seconds;

                if (!Int32.TryParse(rawtime, out seconds))
                    return DateTime.Now;

                DateTime utc = new DateTime(1970, 1, 1).AddSeconds(seconds);

                return utc;
            }
            catch { return DateTime.Now; }
        }

        /// <summary>
        /// The starting capacity matches the 30-entry limit that CommandProcessed enforces.
        /// </summary>
        static Queue mProcessedCommands = new Queue(30);
    }

    /// <summary>
    /// Reads blob command, assigning an id that can be used to request changesets/blobs later
    /// </summary>
    internal class BlobReader : CommandReader
    {
        internal BlobReader(MarkReader markReader, DataSizeReader dataSizeReader, BlobCollection blobCollection)
        {
            mMarkReader = markReader;
            mDataSizeReader = dataSizeReader;
            mBlobCollection = blobCollection;
        }

        /// <summary>
        /// Returns false without moving the reader when the current line is not "blob", so the
        /// caller can try another reader. Otherwise the stream must continue with a mark line and a
        /// data line, or the method throws.
        /// </summary>
        internal override bool Process(ImportFileReader reader)
        {
            if (!reader.GetCurrentLine().StartsWith("blob"))
                return false;

            CommandProcessed(reader.GetCurrentLine());

            Blob blob = new Blob();

            // Moves the reader to the mark line before MarkReader runs; nextLine is kept only for
            // the error message.
            string nextLine = reader.GetNextLine();

            if (!mMarkReader.ProcessMark(reader))
            {
                throw new Exception(string.Format("Error processing blob reading mark: [{0}]",
                    nextLine));
            }

            blob.Mark = mMarkReader.GetLastMark();

            // Records the mark line, which is now the current line.
            CommandProcessed(reader.GetCurrentLine());

            nextLine = reader.GetNextLine();

            if (!mDataSizeReader.Process(reader))
            {
                throw new Exception(string.Format("Error processing blob data size: [{0}]",
                    nextLine));
            }

            blob.Size = mDataSizeReader.GetSize();
            // Runs only after the size is known, so the blob is located with its mark and size set
            // before it is added to the collection.
            reader.LocateBlob(blob);
            mBlobCollection.AddBlob(blob);

            return true;
        }

        MarkReader mMarkReader;
        DataSizeReader mDataSizeReader;
        BlobCollection mBlobCollection;
    }

    /// <summary>
    /// Manages branches creation, transforming branches as //main@main10 to //main/main10 for example
    /// </summary>
    internal class BranchOperations
    {
        /// <summary>
        /// The branch handler is fetched from the server connection here, so a connection must
        /// already be available.
        /// </summary>
        internal BranchOperations(RepositoryInfo repInfo, String branchSeparator)
        {
            mBranches = new Dictionary<string, long>();
            mServerBranches = new Dictionary<string, BranchInfo>();
            mBranchSeparator = branchSeparator;
            mRepInfo = repInfo;
            mBrHandler = CmConnection.Get().GetBranchHandler(mRepInfo.Server);
        }

        /// <summary>
        /// Handles the case of recently exported bundles, which are using the name convention compatible with exported repos
        /// //mainXXX//dev/br
        /// As each "revision" has no ID but the name, we need to interpret that from the last bundle comment
        /// //mainXXX//dev/1.1.1/br + Parent: "//mainXXX/dev"
        /// </summary>
        internal long GetBranch(Commit c)
        {
            // Check first if branch has already been created and just return its brId
            long branchId = GetBranchId(c);

            // A result of -1 means this raw branch name from the stream has not been resolved yet.
            if (branchId != -1L)
                return branchId;

            // For example, with separator "-", "main-dev" contains "main-", so every "-" becomes
            // "/" and the result is "/main/dev"; without "main<sep>" only a leading slash is
            // added.
            string brName = TranlateExportedBranchName(c.BranchName);
            // Can turn slashes back into the separator when no parent branch exists at that level.
            brName = GetBranchNameBasedOnExistingParents(brName);
            BranchInfo brInfo = GetBranchInfo(brName);

            if (brInfo != null)
            {
                CacheCommitBranch(c, brInfo.Id);
                return brInfo.Id;
            }

            brInfo = new BranchInfo();
            brInfo.RepId = mRepInfo.Id;
            brInfo.Comment = ExtractBranchComment(c);
            brInfo.IsSmart = true;
            FillBranchParentAndName(brName, brInfo);

            // A top-level name reuses "/Name" if it already exists on the server instead of
            // creating a duplicate.
            if (brInfo.ParentBranch == -1L)
            {
                BranchInfo mainBranchInfo = GetBranchInfo("/" + brInfo.Name);

                if (mainBranchInfo != null)
                {
                    CacheCommitBranch(c, mainBranchInfo.Id);
                    return mainBranchInfo.Id;
                }
            }

            brInfo.BranchName = GetMaxLengthFullBranchName(brInfo.BranchName);
            // The new branch uses the commit's UTC ticks as its creation time.
            brInfo = mBrHandler.CreateBranch(brInfo, (ulong)c.UtcTicks);
            // The cache key is the raw name from the stream, not the translated one, so later
            // commits on this branch skip the server lookups.
            CacheCommitBranch(c, brInfo.Id);
            return brInfo.Id;
        }

        string TranlateExportedBranchName(string branch)
        {
            if (branch.IndexOf(string.Format("main{0}", mBranchSeparator)) >= 0)
                branch = branch.Replace(mBranchSeparator, "/");

            if (!branch.StartsWith("/"))
                branch = "/" + branch;

            return branch;
        }

        string GetMaxLengthFullBranchName(string branch)
        {
            // Names longer than 100 characters are cut to their first 100.
            if (branch.Length > BRANCH_NAME_MAX_LENGTH)
            {
                branch = branch.Substring(0, BRANCH_NAME_MAX_LENGTH);
            }

            return branch;
        }

        string GetBranchNameBasedOnExistingParents(string fullBranchName)
        {
            string result = fullBranchName;

            TryToFindParent(ref result);

            return result;
        }

        void FillBranchParentAndName(string fullBrName, BranchInfo brInfo)
        {
            // TryToFindParent can rewrite fullBrName, so Name is taken from the rewritten form;
            // "/main/dev/br" gives "br".
            BranchInfo parent = TryToFindParent(ref fullBrName);

            brInfo.Name = fullBrName.Substring(fullBrName.LastIndexOf('/') + 1);

            if (parent == null)
            {
                brInfo.ParentBranch = -1L;
                mLog.InfoFormat("Going to create branch {0}", brInfo.Name);
                return;
            }

            brInfo.ParentBranch = parent.Id;
            mLog.InfoFormat("Going to create branch {0} child of {1}", brInfo.Name, parent.Name);
        }

        /// <summary>
        /// Walks up the path and returns null at the root or an empty parent. For example, with
        /// separator "-", "/main/a/b" has no "/main/a", so it becomes "/main/a-b" and the search
        /// moves on to "/main". Each recursion removes one slash, so the walk ends.
        /// </summary>
        BranchInfo TryToFindParent(ref string fullBrName)
        {
            string parentBrName = Codice.Client.Common.WorkspacePath.GetParentDirectory(fullBrName, '/');

            BranchInfo parentBranchInfo = null;

            if (parentBrName == string.Empty || parentBrName == "/")
                return parentBranchInfo;

            parentBranchInfo = GetBranchInfo(parentBrName);

            // No parent found, interpret last / occurrence as the branch separator
            if (parentBranchInfo == null)
            {
                fullBrName = ReplaceLastOccurrence(fullBrName, "/", mBranchSeparator);
                return TryToFindParent(ref fullBrName);
            }

            return parentBranchInfo;
        }

        BranchInfo GetBranchInfo(string fullBrName)
        {
            BranchInfo brInfo = null;

            // Only branches that are found get cached, so a name that is not found is queried on
            // the server again each time.
            if (mServerBranches.TryGetValue(fullBrName, out brInfo))
                return brInfo;

            brInfo = mBrHandler.GetBranchInfoByName(mRepInfo.Id, fullBrName);

            if (brInfo == null)
                return null;

            mServerBranches.Add(fullBrName, brInfo);
            return brInfo;
        }

        static string ReplaceLastOccurrence(string source, string find, string replace)
        {
            int place = source.LastIndexOf(find);
            return source.Remove(place, find.Length).Insert(place, replace);
        }

        void CacheCommitBranch(Commit c, long brId)
        {
            // Dictionary.Add throws on a duplicate key, but GetBranch calls this only after
            // GetBranchId has missed.
            mBranches.Add(c.BranchName, brId);
        }

        long GetBranchId(Commit c)
        {
            long brId;

            if (mBranches.TryGetValue(c.BranchName, out brId))
                return brId;

            return -1L;
        }

        string ExtractBranchComment(Commit c)
        {
            // Extracts the "Branch comment: [text]" added by fast-export and removes it from the
            // commit. For example, "Changeset: 5 Branch comment: [feature] fix" returns "feature"
            // and leaves "Changeset: 5 fix".
            int idxBranchComment = c.Comment.IndexOf(BRANCH_COMMENT_HEADER);

            if (idxBranchComment < 0)
                return string.Empty;

            int idxBrCommentEnds = c.Comment.IndexOf("]", idxBranchComment);

            int brCommentStarts = idxBranchComment + BRANCH_COMMENT_HEADER.Length;

            string branchComment = c.Comment.Substring(
                brCommentStarts, idxBrCommentEnds - brCommentStarts);

            c.Comment = c.Comment.Replace(BRANCH_COMMENT_HEADER + branchComment + "] ", "");

            return branchComment;
        }

        const string BRANCH_COMMENT_HEADER = "Branch comment: [";
        const int BRANCH_NAME_MAX_LENGTH = 100;

        string mBranchSeparator;
        Dictionary<string, long> mBranches;
        Dictionary<string, BranchInfo> mServerBranches;
        RepositoryInfo mRepInfo;
        IBranchHandler mBrHandler;

        private static readonly ILog mLog = LogManager.GetLogger("fast-import");
    }

    internal class CommentReader
    {
        internal CommentReader(DataSizeReader sizeReader)
        {
            mSizeReader = sizeReader;
        }

        /// <summary>
        /// Returns false when the current line is not "data". Otherwise it reads exactly the
        /// declared number of bytes, so a size of 0 gives an empty string. A trailing NUL written
        /// by the exporter on label comments stays in the decoded text.
        /// </summary>
        internal bool Process(ImportFileReader reader)
        {
            if (!reader.GetCurrentLine().StartsWith("data"))
                return false;

            string cmd = reader.GetCurrentLine();

            if (!mSizeReader.Process(reader))
            {
                throw new Exception(string.Format("Error parsing data size. Command is: {0}", cmd));
            }

            int size = mSizeReader.GetSize();
            byte[] data = new byte[size];
            reader.Read(data, 0, size);
            mLastProcessedString = Encoding.UTF8.GetString(data, 0, data.Length);
            mLog.DebugFormat("Read comment [{0}]", mLastProcessedString);

            return true;
        }

        internal string GetComment()
        {
            return mLastProcessedString;
        }

        DataSizeReader mSizeReader;
        /// <summary>
        /// Holds only the most recent comment; each successful Process call overwrites it.
        /// </summary>
        string mLastProcessedString;

        private static readonly ILog mLog = LogManager.GetLogger("fast-import");
    }
}
