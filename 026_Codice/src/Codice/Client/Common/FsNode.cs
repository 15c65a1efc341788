/*
 * An immutable snapshot of one file-system entry's attributes, plus a shared Missing sentinel that
 * lookups return instead of null. IsMissing checks by name rather than by reference, so any node
 * whose Name is null or equals the sentinel's name reads as missing.
 */
using System;

namespace Codice.Client.Common
{
    public sealed class FsNode
    {
        public bool IsMissing
        {
            get { return Name == null || Name == Missing.Name; }
        }

        public FsNode(bool bReadOnly, bool bIsDir, DateTime lastModifiedUtc, string name, long size, int protection, bool bIsSymlink)
        {
            ReadOnly = bReadOnly;
            IsDir = bIsDir;
            LastModifiedUtc = lastModifiedUtc;
            Name = name;
            Size = size;
            Protection = protection;
            IsSymlink = bIsSymlink;
        }

        public readonly bool ReadOnly;
        public readonly bool IsDir;
        public readonly DateTime LastModifiedUtc;
        public readonly string Name;
        public readonly long Size;
        public readonly int Protection;
        public readonly bool IsSymlink;

        /// <summary>
        /// LastModifiedUtc is captured once, when the type is first initialized, not at each
        /// lookup.
        /// </summary>
        public static readonly FsNode Missing = new FsNode(
            false, false, DateTime.UtcNow, string.Empty, 0, 0, false);
    }
}
