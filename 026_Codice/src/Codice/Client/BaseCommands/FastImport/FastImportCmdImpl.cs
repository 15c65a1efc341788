/*
 * Runs a fast-import: it reads an import stream command by command and, for a full import, hands
 * each commit and tag to a FullImport instance. Four command readers are created up front at fixed
 * indices. For each line, the loop offers the reader to them in order until one accepts, and a
 * line that none accepts aborts the run. After the stream it resets the repository date to the
 * oldest commit and reports branch, file and blob statistics. In PrintStats mode it also checks
 * parent ordering over every commit read. The file reader, the marks map and the call context are
 * closed or restored in a finally block, even on failure.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands.FastCommon;
using Codice.Client.BaseCommands.Import;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.FastImport
{
    internal class FastImportCmdImpl : CmdImpl
    {
        /// <summary>
        /// Only FullImport creates an importer. PrintStats parses the whole stream without
        /// importing and then prints tree information.
        /// </summary>
        internal enum Options
        {
            FullImport = 0,
            PrintStats = 1,
        }

        public FastImportCmdImpl(ICmdNotifier notifier) : base(notifier)
        {
        }

        internal void Run(
            RepositoryInfo repInfo,
            string fileName,
            string branchSeparator,
            string importMarksFile,
            string exportMarksFile,
            Options importOptions,
            bool bImportData,
            bool bCheckTrees,
            bool bMadeUpData,
            string directoryData,
            bool bIgnoreMissingChangesets,
            bool bTransformMasterToMain)
        {
            // Readers must exist before this point, because the next steps fetch the commit reader
            // from the array to give it the marks map.
            InitializeReaders(bTransformMasterToMain, importOptions == Options.PrintStats);
            MarkCsetMap markCsetMap = new MarkCsetMap(importMarksFile, exportMarksFile);

            GetCommitReader().SetChangesetMarks(markCsetMap);

            ImportFileReader reader = new ImportFileReader();
            reader.Open(fileName);

            FullImport importer = null;

            if (importOptions == Options.FullImport)
            {
                importer = new FullImport(
                    repInfo,
                    mCmdNotifier,
                    mBlobCollection,
                    reader,
                    markCsetMap,
                    bImportData,
                    bCheckTrees,
                    bMadeUpData,
                    directoryData,
                    branchSeparator);
            }

            // InitializeReaders always puts the CommitReader at index 0, so this cast holds.
            CommitReader commitReader = (CommitReader)mCommandReaders[0];

            // With made-up data or a non-empty data directory, the commit reader is told to ignore
            // marks.
            if (bMadeUpData || (directoryData != null && directoryData != string.Empty))
            {
                commitReader.IgnoreMarks();
            }

            if (bIgnoreMissingChangesets)
            {
                commitReader.IgnoreMissingChangesets();
            }

            int startTime = Environment.TickCount;
            int csCountNotAdded = 0;
            Commit oldestCommit = null;

            CmConnection.Get().InitCallContextWithDefaultUser();
            // The import context stays set for the whole loop and is switched back to normal in
            // the finally block.
            CmCallContext.Current.SetImportCtx();

            try
            {
                while (!reader.Eof)
                {
                    string buffer = reader.GetCurrentLine();

                    // Blank lines are skipped without being offered to any reader.
                    if (buffer.Trim() == string.Empty)
                    {
                        reader.GetNextLine();
                        continue;
                    }

                    bool bFoundCmdReader = false;
                    // Readers are tried in array order: commit, reset, blob, tag. A reader returns
                    // false when the current command isn't its own, and true once it has consumed
                    // it. Null slots are skipped.
                    foreach (CommandReader cmdReader in mCommandReaders)
                    {
                        if (cmdReader == null)
                        {
                            continue;
                        }

                        if (!cmdReader.Process(reader))
                        {
                            continue;
                        }

                        bFoundCmdReader = true;

                        if (cmdReader is CommitReader)
                        {
                            ImportTimers.Get().ProcessedChangesetsCount++;
                            Commit newCommit = ((CommitReader)cmdReader).GetLastCommit();
                            // Keeps the commit with the smallest UtcTicks. On ties, the one seen
                            // first stays.
                            oldestCommit = GetOlderCommit(newCommit, oldestCommit);

                            int timeStartImport = Environment.TickCount;

                            if (importer != null)
                            {
                                importer.ImportCommit(newCommit);
                            }

                            int importCommitTime = Environment.TickCount - timeStartImport;
                            ImportTimers.Get().TotalTimer += importCommitTime;

                            // Only commits that take longer than LOG_MSEC_LIMIT (100 ms) are
                            // logged.
                            if (importCommitTime > LOG_MSEC_LIMIT)
                            {
                                int changes = newCommit.Changes == null
                                    ? 0 : newCommit.Changes.Count;
                                mLog.DebugFormat(
                                    "Importing the changeset cs:{0} (mark :{1}) took {2}ms with {3} changes",
                                    newCommit.CsetId, newCommit.CsetMark, importCommitTime, changes);
                            }

                            // Once imported, a commit keeps only what later steps read, such as
                            // branch name, marks and ticks. Its changes, comment and people are
                            // dropped while the commit collection keeps growing.
                            CleanUselessCommitInfo(newCommit);
                            LogProcess();
                            break;
                        }

                        if (cmdReader is BlobReader)
                        {
                            csCountNotAdded++;
                            break;
                        }

                        if (cmdReader is TagReader)
                        {
                            TagReader tagReader = (TagReader)cmdReader;
                            Tag tag = tagReader.GetLastTag();

                            if (importer != null)
                                importer.ImportTag(tag);

                            break;
                        }

                        if (cmdReader is ResetTagReader)
                        {
                            ResetTagReader tagReader = (ResetTagReader)cmdReader;
                            Tag tag = tagReader.GetLastTag();

                            // A reset may yield no tag, hence the extra null check that the tag
                            // command doesn't need.
                            if (importer != null && tag != null)
                                importer.ImportTag(tag);
                        }

                        // Whichever reader accepted the command ends the search for this line,
                        // whatever its type.
                        break;
                    }

                    if (!bFoundCmdReader)
                    {
                        throw new Exception(
                            string.Format("Couldn't process command [{0}]", buffer));
                    }
                }

                if (importer != null)
                {
                    if (oldestCommit != null)
                        importer.ResetRepositoryDate(oldestCommit.UtcTicks);
                }

                NotifyMessage(string.Format("{0} correctly parsed. {1} commits. {2} ms",
                    fileName,
                    ImportTimers.Get().ProcessedChangesetsCount,
                    Environment.TickCount - startTime));

                List<string> branches = new List<string>();

                // Builds the distinct branch names in first-seen order, then sorts them for the
                // report.
                foreach (Commit c in mCommitCollection.Commits)
                {
                    Commit commit = c;

                    if (branches.Contains(commit.BranchName))
                        continue;

                    branches.Add(commit.BranchName);
                }

                branches.Sort();

                foreach (string branch in branches)
                {
                    NotifyMessage(string.Format("\t {0}", branch));
                }

                NotifyMessage(
                    string.Format("{0} branches", branches.Count));

                NotifyMessage(
                    string.Format("{0} modified files found refering to an SHA instead of a mark",
                    mModifiedWithSHACount));

                NotifyMessage(
                    string.Format("{0} modified files",
                    mModifiedFilesCount));

                // Sizes are summed in bytes and shown in megabytes; 1048576 bytes prints as 1.0.
                uint blobSize = 0;
                foreach (Blob b in mBlobCollection.GetBlobs())
                    blobSize += (uint)b.Size;

                NotifyMessage(
                    string.Format("{0:0,0.0} Mb in blobs. {1} blobs",
                    blobSize / 1024f / 1024f, mBlobCollection.GetBlobs().Count));
            }
            catch (Exception e)
            {
                NotifyMessage(e.Message);

                // Besides the error message, the most recently processed commands are reported to
                // help locate the failing input. The exception is then rethrown unchanged.
                Array lastProcessedCommands = CommandReader.GetLastProcessedCommands();

                foreach (string command in lastProcessedCommands)
                {
                    NotifyMessage(command);
                }

                throw;
            }
            finally
            {
                reader.Close();
                markCsetMap.Close();
                CmCallContext.Current.SetNormalCtx();
            }

            // Runs only when the loop succeeded, after resources have already been closed.
            if (importOptions == Options.PrintStats)
                PrintTreeInfo();
        }

        CommitReader GetCommitReader()
        {
            foreach (CommandReader cmdReader in mCommandReaders)
            {
                if (cmdReader is CommitReader)
                    return cmdReader as CommitReader;
            }

            return null;
        }

        /// <summary>
        /// Walks the commits in collection order and looks each parent up among the marks already
        /// seen. A parent mark that appears later, or is missing, makes the dictionary lookup
        /// throw, and a repeated mark makes Add throw. It counts commits with no parent (FromMark
        /// -1) and commits whose parent has later ticks. Progress is reported every 200 changesets.
        /// </summary>
        void PrintTreeInfo()
        {
            int cs = 0;
            int commitsCount = mCommitCollection.Commits.Count;
            int parentOutOfOrder = 0;
            int withoutParent = 0;
            Dictionary<int, Commit> markMap = new Dictionary<int, Commit>();
            int msecs = Environment.TickCount;

            foreach (Commit c in mCommitCollection.Commits)
            {
                if (c.FromMark == -1)
                {
                    withoutParent++;
                }
                else
                {
                    Commit father = markMap[c.FromMark];

                    if (father.UtcTicks > c.UtcTicks)
                    {
                        parentOutOfOrder++;
                    }
                }

                markMap.Add(c.CsetMark, c);
                if (++cs % 200 == 0)
                {
                    NotifyMessage(
                        string.Format(
                        "{0}/{1} csets. {2} ms", cs, commitsCount, Environment.TickCount - msecs));
                }
            }

            NotifyMessage(
                string.Format("{0} parents out of order", parentOutOfOrder));

            NotifyMessage(
                string.Format("{0} csets without parent", withoutParent));
        }

        void CleanUselessCommitInfo(Commit c)
        {
            c.Changes = null;
            c.Comment = null;
            c.Author = null;
            c.Committer = null;
        }

        /// <summary>
        /// Returns the earlier of the two by UtcTicks, or c when there is no oldest yet.
        /// </summary>
        Commit GetOlderCommit(Commit c, Commit oldest)
        {
            if (oldest == null)
                return c;

            if (c.UtcTicks < oldest.UtcTicks)
                return c;

            return oldest;
        }

        /// <summary>
        /// The comment, mark and size readers are shared between the command readers. The array
        /// index fixes both each reader's precedence and the slot that other methods read.
        /// </summary>
        void InitializeReaders(bool bTransformMasterToMain, bool bStatsOnly)
        {
            DataSizeReader dataSizeReader = new DataSizeReader();
            CommentReader commentReader = new CommentReader(dataSizeReader);
            MarkReader markReader = new MarkReader();

            this.mCommandReaders[0] = new CommitReader(
                commentReader,
                markReader,
                mCommitCollection,
                mBlobCollection,
                mCmdNotifier,
                bTransformMasterToMain,
                bStatsOnly);
            this.mCommandReaders[1] = new ResetTagReader(markReader);
            this.mCommandReaders[2] = new BlobReader(
                markReader,
                dataSizeReader,
                mBlobCollection);
            this.mCommandReaders[3] = new TagReader(
                commentReader,
                markReader,
                mTagCollection);
        }

        /// <summary>
        /// Timer values are divided by 1000 for seconds. When DumpStackTrace is configured, more
        /// detailed timers are appended.
        /// </summary>
        void LogProcess()
        {
            string messaje = string.Format(
                "{0} csets. {1:0,0} sec importing. {2:0,0} sec reading file. {3:0,0} sec uploading. {4:0,0} sec checking in.",
                    ImportTimers.Get().ProcessedChangesetsCount,
                    ImportTimers.Get().TotalTimer / 1000,
                    ImportFileReader.TimeNextLine / 1000,
                    ImportTimers.Get().UploadDataTimer / 1000,
                    ImportTimers.Get().CheckinTimer / 1000);

            if (ClientConfig.Get().DumpStackTrace())
            {
                messaje += string.Format(
                    " {0:0,0}s proc changes. {1:0,0}s upd trees. {2:0,0}s get trees. {3:0,0}s calc hash.",
                    ImportTimers.Get().ProcessChangesTimer / 1000,
                    ImportTimers.Get().UpdatingResultTree / 1000,
                    ImportTimers.Get().GetTreeTimer / 1000,
                    ImportTimers.Get().CalcHashTimer / 1000);
            }

            mLog.Debug(messaje);
        }

        CommitCollection mCommitCollection = new CommitCollection();
        BlobCollection mBlobCollection = new BlobCollection();
        TagCollection mTagCollection = new TagCollection();
        CommandReader[] mCommandReaders = new CommandReader[4];

        /// <summary>
        /// These counters are static, so all instances share them and Run doesn't reset them.
        /// </summary>
        internal static int mModifiedWithSHACount = 0;
        internal static int mModifiedFilesCount = 0;

        static readonly ILog mLog = LogManager.GetLogger("fast-import");

        const int LOG_MSEC_LIMIT = 100;
    }
}
