/*
 * Holds the data reported for one path. Strings default to empty and changeset numbers to -1, so
 * fields not filled for a path print as empty or -1.
 */
using System;

using Codice.Client.Commands.WkTree;

namespace Codice.Client.BaseCommands.Fileinfo
{
    public class FileInfo
    {
        public string ClientPath = string.Empty;
        public string RelativePath = string.Empty;
        public string ServerPath = string.Empty;

        public long Size = 0;
        public string Hash = string.Empty;
        public string Owner = string.Empty;

        /// <summary>
        /// Stays -1 unless head revision info was requested and resolved.
        /// </summary>
        public long RevisionHeadChangeset = -1;
        public long RevisionChangeset = -1;
        public string Status = string.Empty;
        public string Type = string.Empty;
        public string Changelist = string.Empty;

        public bool IsLocked;
        public string LockStatus = string.Empty;
        public string LockedBy = string.Empty;
        public string RetainedBy = string.Empty;
        public string LockedWhere = string.Empty;

        public bool IsUnderXlink;
        public string UnderXlinkTarget = string.Empty;
        public string UnderXlinkPath = string.Empty;
        public bool UnderXlinkWritable;
        public bool UnderXlinkRelative;

        public bool IsXlink;
        public string XlinkTarget = string.Empty;
        public string XlinkName = string.Empty;
        public bool XlinkWritable;
        public bool XlinkRelative;

        public string RepSpec = string.Empty;

        /// <summary>
        /// Carries the tree node from the first pass to the lock pass in FileInfoCmdImpl. It is
        /// internal and marked NonSerialized, which keeps it out of formatter serialization.
        /// </summary>
        [NonSerialized]
        internal WorkspaceTreeNode WkTreeNode;
    }
}
