using System;
using System.Collections.Generic;
using System.Text;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Interfaces;
using Codice.Utils;
using Codice.LogWrapper;

using Codice.Client.Common;
using Codice.Client.BaseCommands.FastCommon;
using Codice.Client.BaseCommands.Download;
using Codice.Client.BaseCommands.Import;

using GluonCommands = Codice.Client.BaseCommands;

namespace Codice.Client.BaseCommands.FastExport
{
    /// <summary>
    /// Prints a changeset (metadata and diffs) in fast-export format
    /// </summary>
    internal class FastExportPrinter : Printer
    {
        internal FastExportPrinter(RepositoryInfo repInfo, FileWriter writer, MarkCsetMap csetMap, bool bCreateEmptyData, List<BranchInfo> branches, string branchSeparator)
        {
            mRepInfo = repInfo;
            mWriter = writer;
            // Marks share one counter for changesets and blobs, seeded from the highest mark
            // already in csetMap so that new marks never collide with earlier ones.
            mMarks = new Marks(csetMap);
            mCsetMap = csetMap;
            mbCreateEmptyData = bCreateEmptyData;
            mBranches = branches;
            mBranchSeparator = branchSeparator;
        }

        /// <summary>
        /// Prints a Changeset and the related Diffs in a format that can be interpreted by fast-export
        /// </summary>
        /// <param name="csInfo">Changeset metadata information</param>
        /// <param name="parentCsInfo">Parent changeset to price</param>
        /// <param name="merges">Related Merges in changeset</param>
        /// <param name="diffs">Changeset associated diffs</param>
        public override void Print(
            FastExportCmdImpl.FastExportChangeset csInfo,
            FastExportCmdImpl.FastExportChangeset parentCsInfo,
            List<FastExportCmdImpl.Merge> merges,
            List<Difference> diffs)
        {
            // Blobs are written before the commit that references them, because each "M" line
            // points to a blob mark that must already exist in the stream.
            if (diffs.Count > 0)
            {
                // Write blobs when we know they are needed
                WriteBlobs(diffs);
            }

            PrintChangesetHeader(csInfo, parentCsInfo, merges);

            PrintDiffs(csInfo, diffs);

            // The branch ref is reset to this changeset's mark after every commit, so the last
            // changeset printed for a branch becomes its head.
            mWriter.WriteLineFormatted("reset refs/heads/{0}", GetBranchName(csInfo.BranchName));
            mWriter.WriteLineFormatted("from :{0}", mMarks.GetCsetMark(csInfo));
        }

        /// <summary>
        /// Prints a label
        /// </summary>
        /// <param name="label">Plastic SCM label</param>
        /// <param name="changesets">Associated changesets list</param>
        public override void PrintLabelHeader(MarkerInfo label, FastExportCmdImpl.ChangesetList changesets)
        {
            FastExportCmdImpl.FastExportChangeset changeset = changesets.FindChangeset(label.Changeset);
            if (changeset == null)
            {
                mLog.WarnFormat("Discarding label {0} because cs:{1} can't be found", label.Name, label.Changeset);
                return;
            }

            // Git uses a very strict approach covering all kind of cases that can repeat on a daily basis in any
            // repository using labels. It enforces a label to be exported only if there's a changeset associated that
            // he can link to. Failed to do so, the label will be discarded. Not being able to find the changeset means
            // it has been discarded because it was empty and thus the tag will be as well
            long csetMark = GetExistingCsetMark(changeset);
            // A mark of -1 means the changeset has no mark in the map.
            if (csetMark == -1L)
            {
                mLog.WarnFormat(
                    "Discarding label {0} because cs:{1}@{2} wasn't processed",
                    label.Name, changeset.ChangesetId, changeset.BranchName);
                return;
            }

            mWriter.WriteUTF8(string.Format("tag {0}", label.Name));
            mWriter.WriteEOL();
            mWriter.WriteLineFormatted("from :{0}", csetMark.ToString());

            string time = GetGitRawTime(label.UtcTimeStamp);
            string name = UserInfo.Get().GetNameFromSeidOnServer(mRepInfo.Server, label.Owner);

            mWriter.WriteLineFormatted("tagger {0} <{1}> {2}", name, name, time);

            string comment = label.Comment;
            if (comment == null)
                comment = string.Empty;

            // Always add <END> char to comment. This solves side effects like always printing "data 0" when
            // comment is empty, causing the fast-import read to interpret that data is completed and 
            // continue reading the next command. Particularly useful on labels since comment can be empty or null
            // but cannot enqueue the size (data 0) and the contents at the same time when empty.
            if (comment.Length > 0)
            {
                // A label comment that is empty is still written as "data 0".
                comment += '\0';
            }

            WriteComment(comment);
        }

        /// <summary>
        /// Prints a moved diff
        /// </summary>
        /// <param name="moved"></param>
        protected override void PrintMoved(DiffMoved moved)
        {
            mWriter.Write("R \"");
            mWriter.WriteUTF8(GetPath(moved.SrcPath));
            mWriter.Write("\" \"");
            mWriter.WriteUTF8(GetPath(moved.DstPath));
            mWriter.WriteLine("\"");
        }

        /// <summary>
        /// Prints a deleted diff
        /// </summary>
        /// <param name="delete"></param>
        protected override void PrintDeleted(Difference delete)
        {
            mWriter.Write("D ");
            mWriter.WriteUTF8(GetPath(delete.Path));
            mWriter.WriteEOL();
        }

        /// <summary>
        /// Prints an added diff
        /// </summary>
        /// <param name="diff"></param>
        protected override void PrintAdded(Difference diff)
        {
            DoPrintChanged(diff);
        }

        /// <summary>
        /// Prints a loaded diff
        /// </summary>
        /// <param name="diff"></param>
        protected override void PrintLoaded(Difference diff)
        {
            DoPrintChanged(diff);
        }

        /// <summary>
        /// Prints a changed diff
        /// </summary>
        /// <param name="diff"></param>
        protected override void PrintChanged(Difference diff)
        {
            DoPrintChanged(diff);
        }

        private void DoPrintChanged(Difference diff)
        {
            if (diff.IsDirectory)
                return;

            string fsProtection = GluonCommands.Import.FSProtectionConverter.GetOctalStringFromDecimalValue(
                diff.ItemFSProtection, diff.RevInfo.Type == EnumRevisionType.enSymLink);

            // GetExistingRevMark returns -1 when WriteBlobs registered no blob for this revision.
            mWriter.Write(string.Format("M {0} :{1} ",
                fsProtection, mMarks.GetExistingRevMark(diff.RevInfo.Id)));

            mWriter.WriteUTF8(GetPath(diff.Path));
            mWriter.WriteEOL();
        }

        private void WriteBlobs(List<Difference> diffs)
        {
            List<Blob> blobs = new List<Blob>();

            List<Difference> diffsToDownload = GetAddedAndModified(diffs);

            FastExportDownloader downloader = new FastExportDownloader();
            List<Blob> symlinks = new List<Blob>();

            // Only Added and Changed diffs reach this loop, so every element is expected to be a
            // DiffChanged; any other subtype would throw an InvalidCastException here.
            foreach (DiffChanged node in diffsToDownload)
            {
                if (node.IsDirectory)
                    continue;

                // Revision already processed (eg. replaced and not enough data)?
                if (mMarks.RevMarkExists(node))
                    continue;

                Blob blob = new Blob();
                blob.Mark = mMarks.GetNewRevMark(node);
                blob.Path = BaseServices.GetTmpFilePathWithExtension(".export");

                // With empty data, blobs only get marks and temporary paths, and nothing is
                // downloaded.
                if (!mbCreateEmptyData)
                {
                    if (mItemHandler == null)
                        mItemHandler = CmConnection.Get().GetItemHandler(mRepInfo.Server);

                    // This call only enqueues the request; files are fetched by DownloadAll below,
                    // so blob.Path is not filled yet at this point.
                    downloader.Download(mItemHandler, mRepInfo.GetRepSpec(), node.RevInfo, blob.Path);

                    // Remember for future patch later
                    // Not really useful anymore with MINGW-git because it has a git-fast-import patch that unpacks symlinks as files
                    if (node.RevInfo.Type == EnumRevisionType.enSymLink)
                        symlinks.Add(blob);
                }

                blobs.Add(blob);
            }

            if (!mbCreateEmptyData)
            {
                // Download all at once to take advantage of concurrency
                downloader.DownloadAll();

                // Wait until all download finishes and then fix symlinks and copy blobs at once
                // Git needs a \0 terminated string else a bug occur when the symlink ends with ~ character
                foreach (Blob blob in symlinks)
                    AdjustSymlinkBlob(blob);
            }

            // Blobs are written in the order they were marked, and each temporary file is deleted
            // once it has been copied.
            CopyBlobs(blobs);
        }

        private List<Difference> GetAddedAndModified(List<Difference> diffs)
        {
            List<Difference> result = new List<Difference>();

            foreach (Difference diff in diffs)
            {
                if (diff.Status != Difference.DiffNodeStatus.Added &&
                    diff.Status != Difference.DiffNodeStatus.Changed)
                    continue;

                result.Add(diff);
            }

            return result;
        }

        private void PrintChangesetHeader(
            FastExportCmdImpl.FastExportChangeset csInfo,
            FastExportCmdImpl.FastExportChangeset csInfoParent,
            List<FastExportCmdImpl.Merge> merges)
        {
            mWriter.WriteUTF8(string.Format("commit refs/heads/{0}", GetBranchName(csInfo.BranchName)));
            mWriter.WriteEOL();

            mWriter.WriteLineFormatted("mark :{0}", mMarks.GetCsetMark(csInfo).ToString());

            string time = GetGitRawTime(csInfo.UtcTimeStamp);
            string name = UserInfo.Get().GetNameFromSeidOnServer(mRepInfo.Server, csInfo.Owner);

            mWriter.WriteUTF8(string.Format("author {0} <{1}> {2}", name, name, time));
            mWriter.WriteEOL();

            mWriter.WriteUTF8(string.Format("committer {0} <{1}> {2}", name, name, time));
            mWriter.WriteEOL();

            string originalComment = csInfo.Comment;
            // The comment is rewritten in place, e.g. "Changeset: 42 Branch comment: [x] fix".
            csInfo.Comment = "Changeset: " + csInfo.ChangesetId;

            if (csInfo.bFirstInBranch)
            {
                // The import side looks for "Branch comment: [" followed by the first "]" to
                // recover this text, so a branch comment that contains "]" is read back cut short.
                csInfo.Comment += string.Format(" Branch comment: [{0}]", GetBranchComment(csInfo.BranchId));
            }

            csInfo.Comment += " " + originalComment;

            WriteComment(csInfo.Comment);

            // Merges are relative to the changeset so print only if parent is valid
            if (csInfoParent != null &&
                !IsChangeset0(csInfoParent))
            {
                // Changeset 0 gets no "from" line, so its children are written as root commits.
                mWriter.WriteLineFormatted("from :{0}", mMarks.GetCsetMark(csInfoParent));
            }

            // And the merges after the parent... obviously...
            foreach (FastExportCmdImpl.Merge merge in merges)
            {
                // A source changeset with no mark in the map gives -1 and the merge is skipped.
                long markId = GetExistingCsetMark(merge.SrcCset);

                if (markId == -1L)
                {
                    FastExportCmdImpl.LogChangesetDiscarded(merge.SrcCset, csInfo);
                    continue;
                }

                mWriter.WriteLineFormatted("merge :{0}", markId.ToString());
            }
        }

        private bool IsChangeset0(FastExportCmdImpl.FastExportChangeset csInfoParent)
        {
            return FastExportCmdImpl.IsChangeset0(csInfoParent);
        }

        private long GetExistingCsetMark(FastExportCmdImpl.FastExportChangeset csInfo)
        {
            return mCsetMap.GetMarkFromCsetId(csInfo.ChangesetId);
        }

        private void WriteComment(string comment)
        {
            // WriteSizeUTF8 writes the "data <n>" header and then the content.
            mWriter.WriteSizeUTF8("data ", comment);

            if (comment.Length > 0)
                mWriter.WriteEOL();
        }

        private void CopyBlobs(List<Blob> blobs)
        {
            foreach(Blob blob in blobs)
            {
                // The empty string is passed only to satisfy the formatted overload; the line
                // written is just "blob".
                mWriter.WriteLineFormatted("blob", "");
                mWriter.WriteLineFormatted("mark :{0}", blob.Mark.ToString());

                if (mbCreateEmptyData)
                {
                    mWriter.WriteLineFormatted("data {0}", 0);
                }
                else
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(blob.Path);

                    mWriter.WriteLineFormatted("data {0}", fi.Length.ToString());
                    // Flushing before the raw copy keeps the "data" header ahead of the blob bytes
                    // in the output.
                    mWriter.Flush();

                    System.IO.Stream blobStream = fi.OpenRead();
                    mWriter.CopyStream(blobStream);
                    blobStream.Close();
                }

                mWriter.WriteLine("");

                BaseServices.DeleteTmpFile(blob.Path);
            }
        }

        private string GetBranchName(string brName)
        {
            // The first character of the branch name is dropped, and "/" is replaced by the
            // separator, e.g. "/main/dev" with "-" becomes "main-dev".
            return brName.Substring(1).Replace("/", mBranchSeparator);
        }

        private string GetGitRawTime(DateTime utc)
        {
            // The "zzzz" format gives "+01:00", which becomes "+0100", the git raw time zone form.
            // The offset comes from this machine's local zone, not from the changeset.
            string timeZone = utc.ToLocalTime().ToString("zzzz").Replace(":", "");
            return string.Format("{0} {1}", GetRawTime(utc), timeZone);
        }

        private int GetRawTime(DateTime utc)
        {
            // The seconds count is truncated to int, so dates after 2038 overflow.
            return (int)(utc - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        private string GetPath(string path)
        {
            // Fast-import must not start with a /
            if (path.StartsWith("/"))
                path = path.Substring(1);

            return path;
        }

        private string GetBranchComment(long brId)
        {
            if (mBranches == null)
                return string.Empty;

            foreach (BranchInfo brInfo in mBranches)
                if (brInfo.Id == brId)
                    return brInfo.Comment;

            return string.Empty;
        }

        private string ReadSymlinkBlob(Blob blob)
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(blob.Path);
            byte[] data = new byte[fileInfo.Length];

            using (System.IO.Stream fs = fileInfo.OpenRead())
            {
                fs.Read(data, 0, (int)fileInfo.Length);
            }

            // The downloaded symlink file is decoded as UTF-16.
            return Encoding.Unicode.GetString(data, 0, data.Length);
        }

        // Adjust symlink by rewriting it with a stream writer to avoid the 3 last characters (\r\n\0)
        // which will result in WriteFile crash having blob size 0 because of opening the file in one way (truncated CR LF)
        // and writing it in another way (cropped NULL data)
        // This crash happens only with symlinks with relative paths so we write a file with the exact minimum data using a stream
        private void AdjustSymlinkBlob(Blob blob)
        {
            string symlink = ReadSymlinkBlob(blob);

            using (System.IO.FileStream fs = new System.IO.FileStream(
                blob.Path, System.IO.FileMode.Create))
            {
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(
                    fs))
                {
                    // StreamWriter writes the text back as UTF-8 without a byte order mark, so the
                    // blob size matches the rewritten content.
                    sw.Write(symlink);
                }
            }
        }

        private static readonly ILog mLog = LogManager.GetLogger("fast-export");

        RepositoryInfo mRepInfo;
        // File writer to print the Changeset metadata and Diffs
        FileWriter mWriter;
        // Branch separator to keep results in files as "real" folders structure
        string mBranchSeparator;

        IItemHandler mItemHandler = null;
        bool mbCreateEmptyData;
        Marks mMarks;
        MarkCsetMap mCsetMap;
        List<BranchInfo> mBranches = null;

        class Marks
        {
            internal Marks(MarkCsetMap csetMap)
            {
                mCsetMap = csetMap;
                mMarkId = csetMap.GetMaxMarkValue();
            }

            internal bool RevMarkExists(DiffChanged node)
            {
                return mRevMarks.ContainsKey(node.RevInfo.Id);
            }

            internal long GetNewRevMark(DiffChanged node)
            {
                long mark;

                long nodeId = node.RevInfo.Id;

                if (!mRevMarks.ContainsKey(nodeId))
                {
                    mark = GetNextMark();
                    mRevMarks.Add(nodeId, mark);
                }
                else
                {
                    mark = mRevMarks[nodeId];
                }

                return mark;
            }

            internal long GetCsetMark(FastExportCmdImpl.FastExportChangeset csInfo)
            {
                long mark = mCsetMap.GetMarkFromCsetId(csInfo.ChangesetId);

                if (mark == -1L)
                {
                    mark = GetNextMark();
                    // The new changeset mark is stored in the shared map, so later parent, merge
                    // and label lookups find the same mark.
                    mCsetMap.Add(mark, csInfo.ChangesetId);
                }

                return mark;
            }

            internal long GetExistingRevMark(long objId)
            {
                if (mRevMarks.ContainsKey(objId))
                    return mRevMarks[objId];
                return -1L;
            }

            private long GetNextMark()
            {
                return ++mMarkId;
            }

            MarkCsetMap mCsetMap;

            long mMarkId;
            Dictionary<long, long> mRevMarks = new Dictionary<long, long>();
        }

        class Blob
        {
            public string Path;
            public long Mark;
        }

        class FastExportDownloader : GluonCommands.Download.FileDownloader
        {
            protected override DownloadQueue CreateQueue(IItemHandler itemHandler, RepositorySpec repSpec)
            {
                return DownloadQueueBuilder.BuildDownloadQueue(
                    repSpec,
                    itemHandler,
                    null,
                    false,
                    mDownloadThreadsCountPerRepository,
                    mRequestExternalDataPath);
            }
        }
    }
}
