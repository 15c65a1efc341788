/*
 * Parses one commit block of a git fast-import stream into an ImportCommit, reading lines in a
 * fixed order: the commit ref, its mark, an optional author, the required committer, the comment,
 * an optional from, any merges, then the M/D/R/C file changes. MarkReader and CommentReader parse
 * the sub-commands. BlobCollection validates content marks. Parent and merge marks are checked
 * against MarkCsetMap or, in stats-only runs, against commits already collected. The finished
 * commit is added to CommitCollection and kept as the last commit, and lines are passed to
 * CommandProcessed as they are consumed.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands.Import;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.BaseCommands.FastCommon;

using Codice.CM.Common;
namespace Codice.Client.BaseCommands.FastImport
{
    internal class CommitReader : CommandReader
    {
        /// <summary>
        /// The two flags are fixed here; IgnoreMarks, IgnoreMissingChangesets and SetChangesetMarks
        /// adjust the rest after construction and must be called before Process to take effect.
        /// </summary>
        internal CommitReader(
            CommentReader commentReader,
            MarkReader markReader,
            CommitCollection commitCollection,
            BlobCollection blobCollection,
            ICmdNotifier notifier,
            bool bTransformMasterToMain,
            bool bStatsOnly)
        {
            mCommentReader = commentReader;
            mMarkReader = markReader;
            mCommitCollection = commitCollection;
            mBlobCollection = blobCollection;
            mNotifier = notifier;

            mbTransformMasterToMain = bTransformMasterToMain;
            mbStatsOnly = bStatsOnly;
        }

        /// <summary>
        /// Returns false without consuming anything when the current line is not a commit command;
        /// otherwise it consumes the whole block, leaves the reader on the first line after the
        /// file changes, and returns true or throws on malformed or unresolved input.
        /// </summary>
        internal override bool Process(ImportFileReader reader)
        {
            if (!reader.GetCurrentLine().StartsWith("commit"))
                return false;

            ImportCommit commit = new ImportCommit();

            ///
            /// commit refs/heads/master
            /// 

            if (reader.GetCurrentLine().StartsWith("commit refs/heads/"))
            {
                // For example, "commit refs/heads/feature/x" yields "feature/x".
                commit.BranchName = reader.GetCurrentLine().Substring("commit refs/heads/".Length);
            }
            else if (reader.GetCurrentLine().StartsWith("commit refs/tags/"))
            {
                commit.BranchName = reader.GetCurrentLine().Substring("commit refs/tags/".Length);
            }
            else if (reader.GetCurrentLine().StartsWith("commit refs/remotes/origin"))
            {
                // This prefix has no trailing slash, so "commit refs/remotes/origin/dev" yields
                // "/dev"; it has to be tested before the generic refs/remotes/ prefix, which would
                // otherwise match first.
                commit.BranchName = reader.GetCurrentLine().Substring("commit refs/remotes/origin".Length);
            }
            else if (reader.GetCurrentLine().StartsWith("commit refs/remotes/"))
            {
                commit.BranchName = reader.GetCurrentLine().Substring("commit refs/remotes/".Length);
            }
            else
            {
                // Any other ref keeps the whole line, including its "commit " prefix.
                commit.BranchName = reader.GetCurrentLine();
            }

            // Only an exact "master" is renamed; "x/master" or "master2" are left as they are.
            if (mbTransformMasterToMain && commit.BranchName == "master")
                commit.BranchName = "main";

            CommandProcessed(reader.GetCurrentLine());

            ///
            /// mark :103632
            /// 

            string currentLine = reader.GetNextLine();
            // The mark must directly follow the commit line; currentLine only feeds the error
            // message.
            if (!mMarkReader.ProcessMark(reader))
            {
                throw new Exception(string.Format(
                    "Error trying to read a mark on a cset block. [{0}]", currentLine));
            }

            commit.CsetMark = mMarkReader.GetLastMark();
            CommandProcessed(reader.GetCurrentLine());

            ///
            /// author
            /// committer
            /// 

            currentLine = reader.GetNextLine();

            commit.Author = string.Empty;

            // The author is optional and stays empty when absent; the line that follows is then
            // taken as the committer without checking its prefix.
            if (currentLine.Trim().StartsWith("author"))
            {
                commit.Author = ExtractName("author", currentLine);
                CommandProcessed(currentLine);
                currentLine = reader.GetNextLine();
            }

            commit.Committer = ExtractName("committer", currentLine);
            // The timestamp comes from the last two space-separated tokens, the epoch seconds and
            // zone offset of the raw date, e.g. "... 1500000000 +0200".
            string[] tokens = currentLine.Split(new char[] { ' ' });
            commit.UtcTicks = GetDateTimeFromGitRawTime(
                tokens[tokens.Length - 2],
                tokens[tokens.Length - 1]
                ).Ticks;

            CommandProcessed(currentLine);

            ///
            /// data 23
            /// 

            currentLine = reader.GetNextLine();
            // The comment must follow the committer line as a data block.
            if (!mCommentReader.Process(reader))
            {
                throw new Exception(string.Format(
                    "Error trying to read a comment but [{0}] found", currentLine));
            }

            commit.Comment = mCommentReader.GetComment();
            CommandProcessed(currentLine);

            ///
            /// from :103632
            /// 

            currentLine = reader.GetNextLine();
            // The from line is optional; when it is absent, the current line falls through
            // unchanged to the merge and change checks.
            if (mMarkReader.ProcessFrom(reader))
            {
                // A from that names the commit's own mark is ignored and leaves FromMark unset.
                if (mMarkReader.GetLastMark() != commit.CsetMark)
                {

                    if (!CommitWasProcessedForMark(mMarkReader.GetLastMark()))
                    {
                        string sMessage = string.Format(
                            "Can't add from {0} to commit {1} because it wasn't processed yet",
                            mMarkReader.GetLastMark(), commit.CsetMark);

                        // With IgnoreMissingChangesets the unknown parent is only notified, and
                        // the commit is recorded without FromMark.
                        if (!mbIgnoreMissingChangesets)
                        {
                            throw new Exception(sMessage);
                        }

                        mNotifier.NotifyMessage(sMessage);
                    }
                    else
                    {
                        commit.FromMark = mMarkReader.GetLastMark();
                    }
                }

                CommandProcessed(currentLine);

                currentLine = reader.GetNextLine();
            }

            // Each merge line adds at most one merge source, because unresolved marks are dropped
            // inside ProcessMerge.
            while (mMarkReader.IsMerge(reader))
            {
                ProcessMerge(reader, commit);

                CommandProcessed(reader.GetCurrentLine());

                currentLine = reader.GetNextLine();
            }

            /*
                M 755 :1256 diskcmds/TcMgrCmds.c
                M 755 :1256 diskcmds/VtMgrCmds.c
                M 755 :1256 diskcmds/functions.h
            */

            while (
                currentLine.StartsWith("M") ||
                currentLine.StartsWith("R") ||
                currentLine.StartsWith("C") ||
                currentLine.StartsWith("D"))
            {
                if (currentLine.StartsWith("M"))
                    ProcessModified(currentLine, commit);
                else if(currentLine.StartsWith("D"))
                    ProcessDeleted(currentLine, commit);
                else if (currentLine.StartsWith("R"))
                    ProcessRenamed(currentLine, commit);
                else if (currentLine.StartsWith("C"))
                    ProcessCopied(currentLine, commit);

                CommandProcessed(reader.GetCurrentLine());

                currentLine = reader.GetNextLine();
            }

            // The line that ended the change loop stays current for the next command reader.
            mCommitCollection.AddCommit(commit);

            // Set only after the commit has been added, so GetLastCommit still returns the
            // previous commit if Process throws.
            mLastCommit = commit;
            return true;
        }

        internal Commit GetLastCommit()
        {
            return mLastCommit;
        }

        /// <summary>
        /// Parses "M &lt;mode&gt; &lt;dataref&gt; &lt;path&gt;". For example, "M 100644 :5 a/b.txt"
        /// gives chmod 100644 (the octal text read as a decimal int), mark token ":5" and path
        /// "a/b.txt"; the path is everything after the second space, so it may contain spaces.
        /// </summary>
        void ProcessModified(string line, Commit c)
        {
            //M 100755 1310 Source/Microsoft.Xna.Framework.Game.Windows/Graphics/GraphicsSettingsComparer.cs
            line = line.Substring("M ".Length);

            int iAux = line.IndexOf(" ");
            int iChmod = int.Parse(line.Substring(0, iAux));

            line = line.Substring(iAux + 1);

            iAux = line.IndexOf(" ");
            string sMark = line.Substring(0, iAux);

            FastImportCmdImpl.mModifiedFilesCount++;
            int iMark;

            // Delta
            if (!mbIgnoreMarks && !mMarkReader.ProcessEmptyMark(sMark))
            {
                // SHA
                FastImportCmdImpl.mModifiedWithSHACount++;

                // A SHA data reference carries no blob mark, so the content is stored with blob
                // -1.
                iMark = -1;
            }
            else
            {
                // When marks are ignored, ProcessEmptyMark is not called and the blob is whatever
                // mark MarkReader read last.
                iMark = mMarkReader.GetLastMark();
            }

            // Skipped entirely when marks are ignored.
            if (!mbIgnoreMarks && !mBlobCollection.Exists(iMark))
            {
                throw new Exception(string.Format(
                    "Mark :{0} read for line {1} doesn't exist", iMark, line));
            }

            string sPath = PathReader.GetCleanPath(line.Substring(iAux + 1));

            ImportCommit.ModifiedContent content = new ImportCommit.ModifiedContent();
            content.Path = sPath;
            content.Chmod = iChmod;
            content.Blob = iMark;

            c.AddChange(content);
        }

        /// <summary>
        /// Needed before Process meets a from or merge line, since CommitWasProcessedForMark reads
        /// this map unless a stats-only run finds the mark among collected commits.
        /// </summary>
        internal void SetChangesetMarks(MarkCsetMap csetMap)
        {
            mCsetMap = csetMap;
        }

        internal void IgnoreMarks()
        {
            mbIgnoreMarks = true;
        }

        internal void IgnoreMissingChangesets()
        {
            mbIgnoreMissingChangesets = true;
        }

        void ProcessDeleted(string line, Commit c)
        {
            line = line.Substring("D ".Length);

            Commit.Deleted delete = new Commit.Deleted();
            delete.Path = PathReader.GetCleanPath(line);

            c.AddChange(delete);
        }

        void ProcessRenamed(string line, Commit c)
        {
            // PathReader.GetCleanPaths splits the text after "R "; the first two entries become
            // source and destination, and any further entries are ignored.
            line = line.Substring("R ".Length).Trim();

            Commit.Renamed delete = new Commit.Renamed();

            List<string> entries = PathReader.GetCleanPaths(line);

            delete.SrcPath = entries[0];
            delete.DstPath = entries[1];
            c.AddChange(delete);
        }

        void ProcessCopied(string line, Commit c)
        {
            line = line.Substring("C ".Length).Trim();

            ImportCommit.Copied delete = new ImportCommit.Copied();

            List<string> entries = PathReader.GetCleanPaths(line);

            delete.SrcPath = entries[0];
            delete.DstPath = entries[1];

            c.AddChange(delete);
        }

        string ExtractName(string start, string line)
        {
            line = line.Substring(start.Length);

            // if the name doesn't appear we assume the email is the same 
            // as the author
            int idxEmailstart = line.IndexOf("<");

            // Only reached when there is no "<" or it sits right at the start of the remaining
            // text.
            if (idxEmailstart <= 0)
                return string.Empty;

            string name = line.Substring(0, idxEmailstart).Trim().Replace('\'', '"');

            if (name == string.Empty)
            {
                int idxEmailEnd = line.IndexOf(">");
                name = line.Substring(idxEmailstart + 1, idxEmailEnd - (idxEmailstart + 1));
            }

            name = name.Replace('\\', ' ');
            name = name.Replace('"', ' ');

            return name.Trim();
        }

        /// <summary>
        /// Reads one merge line through MarkReader. An "interval :" value carries a base and a
        /// source mark separated by a comma; anything else is a single source mark.
        /// </summary>
        void ProcessMerge(ImportFileReader reader, Commit c)
        {
            string strMark = mMarkReader.ReadMerge(reader);

            Commit.MergeSource merge = new Commit.MergeSource();

            if (strMark.StartsWith(INTERVAL_MARK))
            {
                string strInterval = strMark.Substring(INTERVAL_MARK.Length);

                string[] strMarks = strInterval.Split(new char[] { ',' });
                merge.Type = Commit.MergeType.Interval;

                merge.Base = CheckCsetFromMark(strMarks[0], strMark, c);
                merge.Source = CheckCsetFromMark(strMarks[1], strMark, c);
            }
            else
            {
                merge.Type = Commit.MergeType.Normal;
                merge.Source = CheckCsetFromMark(strMark, strMark, c);
            }

            // -1 means the source or base was missing and was only notified; the merge is skipped
            // rather than recorded.
            if (merge.Source == -1)
                return;

            // An interval merge also needs its base; a normal merge leaves Base unchecked.
            if (merge.Type == Commit.MergeType.Interval && merge.Base == -1)
                return;

            AddMerge(c, merge);
        }

        /// <summary>
        /// Returns the parsed mark, or -1 when the mark is unknown and missing changesets are
        /// ignored; otherwise an unknown mark throws. Mark text that fails to parse becomes 0 and
        /// is looked up as 0.
        /// </summary>
        int CheckCsetFromMark(string strMark, string line, Commit c)
        { 
            int iMark;
            int.TryParse(strMark, out iMark);

            if (!CommitWasProcessedForMark(iMark))
            {
                string sMessage = string.Format(
                    "Can't add merge {0} to commit {1} because it wasn't processed yet",
                    strMark, c.CsetMark);

                if (!mbIgnoreMissingChangesets)
                {
                    throw new Exception(sMessage);
                }

                mNotifier.NotifyMessage(sMessage);
                return -1;
            }

            return iMark;
        }

        /// <summary>
        /// MergeMarks is created lazily, so it stays null on commits without a recorded merge.
        /// </summary>
        void AddMerge(Commit c, Commit.MergeSource merge)
        {
            if (c.MergeMarks == null)
                c.MergeMarks = new List<Commit.MergeSource>();

            c.MergeMarks.Add(merge);
        }

        /// <summary>
        /// In stats-only runs, a commit already collected from this stream counts as processed;
        /// otherwise the mark must map to a changeset id other than -1.
        /// </summary>
        bool CommitWasProcessedForMark(int mark)
        {
            if (mbStatsOnly && mCommitCollection.ContainsCommitWithGivenMark(mark))
                return true;

            return mCsetMap.GetCsetIdFromMark(mark) != -1L;
        }

        MarkReader mMarkReader;

        CommentReader mCommentReader;
        CommitCollection mCommitCollection;

        BlobCollection mBlobCollection;
        MarkCsetMap mCsetMap;

        Commit mLastCommit;

        ICmdNotifier mNotifier;

        /// <summary>
        /// Set by IgnoreMarks; it skips SHA detection and the blob existence check in
        /// ProcessModified.
        /// </summary>
        bool mbIgnoreMarks = false;
        /// <summary>
        /// Set by IgnoreMissingChangesets; unknown from or merge marks are then notified instead of
        /// thrown.
        /// </summary>
        bool mbIgnoreMissingChangesets = false;
        bool mbTransformMasterToMain = false;
        bool mbStatsOnly = false;

        const string INTERVAL_MARK = "interval :";
    }
}
