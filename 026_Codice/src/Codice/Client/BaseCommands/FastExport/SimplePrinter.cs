/*
 * Writes a plain-text listing of changesets and their diffs through a FileWriter. Print writes one
 * "cs:" line per changeset and then passes the diffs to the inherited PrintDiffs. Each per-status
 * override writes a single line: a letter code (D, R, A, C or L) followed by the path with any
 * leading slash removed. Labels produce no output.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.BaseCommands.FastCommon;

namespace Codice.Client.BaseCommands.FastExport
{
    /// <summary>
    /// Simple text printer to check that diffs and merges are being properly calculated
    /// </summary>
    internal class SimplePrinter : Printer
    {
        internal SimplePrinter(FileWriter writer)
        {
            mWriter = writer;
        }

        public override void Print(
            FastExportCmdImpl.FastExportChangeset csInfo,
            FastExportCmdImpl.FastExportChangeset parentCsInfo,
            List<FastExportCmdImpl.Merge> merges,
            List<Difference> diffs)
        {
            // Changes the caller's changeset object, so the new comment stays after Print returns;
            // for example, id 12 with comment "fix" becomes "Changeset: 12 fix".
            csInfo.Comment = "Changeset: " + csInfo.ChangesetId + " " + csInfo.Comment;

            mWriter.WriteLineFormatted("cs: [{0}] [{1}] [{2}]",
                csInfo.Comment, csInfo.LocalTimeStamp.ToString(), csInfo.BranchName);

            PrintDiffs(csInfo, diffs);

            mExported.Add(csInfo.ChangesetId);
        }

        protected override void PrintDeleted(Difference delete)
        {
            // Only file deletions are listed; a deleted directory writes nothing.
            if (delete.IsDirectory)
                return;

            mWriter.WriteLineFormatted("D {0}", GetPath(delete.Path));
        }

        protected override void PrintMoved(DiffMoved moved)
        {
            // Both paths are quoted so that a path containing spaces stays a single field.
            mWriter.WriteLineFormatted("R \"{0}\" \"{1}\"",
                GetPath(moved.SrcPath), GetPath(moved.DstPath));
        }

        protected override void PrintAdded(Difference node)
        {
            mWriter.WriteLineFormatted("A {0}", GetPath(node.Path));
        }

        protected override void PrintChanged(Difference node)
        {
            mWriter.WriteLineFormatted("C {0}", GetPath(node.Path));
        }

        protected override void PrintLoaded(Difference node)
        {
            mWriter.WriteLineFormatted("L {0}", GetPath(node.Path));
        }

        /// <summary>
        /// Left empty on purpose: this listing has no label output.
        /// </summary>
        public override void PrintLabelHeader(MarkerInfo label, FastExportCmdImpl.ChangesetList changesets)
        {
        }

        /// <summary>
        /// Removes only one leading slash: "/src/a.cs" becomes "src/a.cs" and "//x" becomes "/x".
        /// </summary>
        private string GetPath(string path)
        {
            // Fast-import must not start with a /
            if (path.StartsWith("/"))
                path = path.Substring(1);

            return path;
        }

        FileWriter mWriter;
        List<long> mExported = new List<long>();
    }
}
