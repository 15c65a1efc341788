/*
 * Models one commit read for import: branch, comment, time, author and committer, plus its file
 * changes and the marks linking it to its parent and merge sources. Changes form a small class
 * hierarchy of modified content, deletions and renames, and each prints as a letter code followed
 * by its paths. Marks and ids start at -1, and the change and merge lists stay null until set.
 */
using System;
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.Import
{
    public abstract class Commit
    {
        internal string BranchName;
        internal string Comment;
        internal long UtcTicks;
        internal string Author;
        internal string Committer;

        internal void AddChange(Change c)
        {
            // The list is created on first use, so a commit with no changes keeps Changes null and
            // readers must check for that.
            if (Changes == null)
                Changes = new List<Change>();

            Changes.Add(c);
        }

        internal int CsetMark = -1;
        internal long CsetId = -1;

        internal int FromMark = -1;
        internal List<MergeSource> MergeMarks = null;

        internal List<Change> Changes = null;

        internal enum MergeType
        {
            Normal,
            Interval
        }

        /// <summary>
        /// Describes one merge parent by mark. Type tells a normal merge from an interval merge,
        /// and Base stays -1 unless set.
        /// </summary>
        internal class MergeSource
        {
            internal MergeType Type;
            internal int Source = -1;
            internal int Base = -1;
        }

        protected Commit() { }

        public abstract class Change
        {
            protected Change() { }
        }

        public abstract class Modified : Change
        {
            protected Modified() { }

            public string Path;

            //in octal
            public int Chmod = -1;
        }

        public class ModifiedContent : Modified
        {
            public ModifiedContent() { }

            public override string ToString()
            {
                return string.Format("M {0}", Path);
            }
        }

        public class Deleted : Change
        {
            public Deleted() { }

            public string Path;

            public override string ToString()
            {
                return string.Format("D {0}", Path);
            }
        }

        public class Renamed : Change
        {
            public bool Repositioned = false;

            public Renamed() { }

            public string SrcPath;
            public string DstPath;

            public override string ToString()
            {
                // Both paths are quoted, so a path containing spaces stays unambiguous, e.g. R "a
                // b" "c".
                return string.Format(
                    "R \"{0}\" \"{1}\"", SrcPath, DstPath);
            }
        }
    }
}
