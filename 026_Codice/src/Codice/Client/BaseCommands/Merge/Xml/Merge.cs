/*
 * XML output model of a merge result, shaped for XmlSerializer. Merge holds one list per kind of
 * change, warning or conflict. Items are built from revision info, and a null revision info means
 * the item is an xlink. The ShouldSerializeX methods follow the XmlSerializer convention of
 * omitting member X when they return false, so each item type writes only its relevant fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.Merge.Xml
{
    /// <summary>
    /// Lists start empty rather than null, so callers can add to them directly and empty sections
    /// serialize as empty elements.
    /// </summary>
    public class Merge
    {
        public List<MergeItem> Added = new List<MergeItem>();

        public List<MergeItem> Deleted = new List<MergeItem>();

        public List<MergeItem> Changed = new List<MergeItem>();

        public List<MovedMergeItem> Moved = new List<MovedMergeItem>();

        public List<MergeItem> PermissionsChanged = new List<MergeItem>();

        public List<Warning> Warnings = new List<Warning>();

        public List<ConflictedItem> DirConflicts = new List<ConflictedItem>();

        public List<ConflictedItem> FileConflicts = new List<ConflictedItem>();
    }

    public class MergeItem
    {
        public ItemType ItemType;
        public string Path;
        public long Size;
        public string User;
        public string Date;
        public RepositorySpec Spec;

        internal MergeItem() { }

        internal static MergeItem BuildForFile(
            string path, string server, RevisionInfo revInfo)
        {
            return new MergeItem(path, server, revInfo, null);
        }

        internal static MergeItem BuildForXlink(string path, RepositorySpec repSpec)
        {
            return new MergeItem(path, null, null, repSpec);
        }

        /// <summary>
        /// A null revInfo makes the item an xlink, which keeps only the path and spec. Any other
        /// item needs a non-null revInfo, because its size, owner and time stamp are read from it.
        /// </summary>
        MergeItem(string path, string server, RevisionInfo revInfo, RepositorySpec spec)
        {
            ItemType = GetFromRevInfo.GetItemTyoe(revInfo);

            Path = path;

            if (ItemType == Xml.ItemType.Xlink)
            {
                Spec = spec;
                return;
            }

            Size = revInfo.Size;
            User = GetFromRevInfo.GetOwner(server, revInfo);
            Date = XmlOutputSerializer.DateToString(revInfo.LocalTimeStamp);
        }

        /// <summary>
        /// Size is written only for files. User and Date are written for everything except xlinks,
        /// and Spec only for xlinks.
        /// </summary>
        public bool ShouldSerializeSize()
        {
            return ItemType == Xml.ItemType.File;
        }

        public bool ShouldSerializeUser()
        {
            return ItemType != Xml.ItemType.Xlink;
        }

        public bool ShouldSerializeDate()
        {
            return ItemType != Xml.ItemType.Xlink;
        }

        public bool ShouldSerializeSpec()
        {
            return ItemType == Xml.ItemType.Xlink;
        }
    }

    public class MovedMergeItem
    {
        public ItemType ItemType;
        public string SrcPath;
        public string DstPath;
        public long Size;
        public string User;
        public string Date;

        internal MovedMergeItem() { }

        /// <summary>
        /// dstRevInfo must be non-null, because its size, owner and time stamp are read without a
        /// check.
        /// </summary>
        internal MovedMergeItem(string srcPath, string dstPath,
            string server, RevisionInfo dstRevInfo)
        {
            ItemType = GetFromRevInfo.GetItemTyoe(dstRevInfo);

            SrcPath = srcPath;
            DstPath = dstPath;
            Size = dstRevInfo.Size;
            User = GetFromRevInfo.GetOwner(server, dstRevInfo);
            Date = XmlOutputSerializer.DateToString(dstRevInfo.LocalTimeStamp);
        }

        public bool ShouldSerializeSize()
        {
            return ItemType == Xml.ItemType.File;
        }
    }

    /// <summary>
    /// A warning is written with Path alone when it has no source path (Build), or with SrcPath and
    /// DstPath when it has one (BuildForMoved). Example: BuildForMoved("k", "/a", "/b") writes
    /// SrcPath /a and DstPath /b and omits Path.
    /// </summary>
    public class Warning
    {
        public string Key;
        string mDstPath;
        string mSrcPath;

        internal Warning() { }

        internal static Warning Build(string key, string path)
        {
            return new Warning(key, path, null);
        }

        internal static Warning BuildForMoved(string key, string srcPath, string dstPath)
        {
            // The argument order is swapped on purpose: the destination goes into the path slot
            // and the source into srcPath.
            return new Warning(key, dstPath, srcPath);
        }

        Warning(string key, string path, string srcPath)
        {
            Key = key;
            mDstPath = path;
            mSrcPath = srcPath;
        }

        public bool ShouldSerializeDstPath()
        {
            return !string.IsNullOrEmpty(mSrcPath);
        }

        public bool ShouldSerializeSrcPath()
        {
            return !string.IsNullOrEmpty(mSrcPath);
        }

        public bool ShouldSerializePath()
        {
            return string.IsNullOrEmpty(mSrcPath);
        }

        /// <summary>
        /// Path and DstPath both expose the same field. The empty setters make the properties
        /// read/write, which XmlSerializer needs before it will write them, and values read back
        /// are discarded.
        /// </summary>
        public string Path { get { return mDstPath; } set { } }
        public string DstPath { get { return mDstPath; } set { } }
        public string SrcPath { get { return mSrcPath; } set { } }
    }

    public class ConflictedItem
    {
        public string ConflictType;
        public ConflictDifference SourceDiff;
        public ConflictDifference DestinationDiff;

        internal ConflictedItem() { }

        /// <summary>
        /// The same mount turns both sides' relative paths into full repository paths.
        /// </summary>
        internal static ConflictedItem Build(
            string conflictType, Difference sourceDiff,
            Difference destinationDiff, MountPointWithPath mount)
        {
            return new ConflictedItem(
                conflictType, new ConflictDifference(sourceDiff, mount),
                new ConflictDifference(destinationDiff, mount));
        }

        ConflictedItem(
            string conflictType,
            ConflictDifference sourceDiff,
            ConflictDifference destinationDiff)
        {
            ConflictType = conflictType;
            SourceDiff = sourceDiff;
            DestinationDiff = destinationDiff;
        }
    }

    public class ConflictDifference
    {
        public ChangeType ChangeType;
        public ItemType ItemType;
        public string Path;
        public string SrcPath;
        public string DstPath;

        internal ConflictDifference() { }

        internal ConflictDifference(Difference difference, MountPointWithPath mount)
        {
            ChangeType = GetChangeType(difference);
            ItemType = GetFromRevInfo.GetItemTyoe(difference.RevInfo);

            DiffMoved moved = difference as DiffMoved;
            // A moved difference fills SrcPath and DstPath and leaves Path null; any other fills
            // only Path. The ShouldSerialize methods below then write only the non-null ones.
            if (moved == null)
            {
                Path = mount.GetFullCmPath(difference.Path);
            }
            else
            {
                SrcPath = mount.GetFullCmPath(moved.SrcPath);
                DstPath = mount.GetFullCmPath(moved.DstPath);
            }
        }

        public bool ShouldSerializePath()
        {
            return Path != null;
        }

        public bool ShouldSerializeSrcPath()
        {
            return SrcPath != null;
        }

        public bool ShouldSerializeDstPath()
        {
            return DstPath != null;
        }

        /// <summary>
        /// Added, Deleted and Moved map directly, and every other status is reported as Changed.
        /// </summary>
        ChangeType GetChangeType(Difference difference)
        {
            switch(difference.Status)
            {
                case Difference.DiffNodeStatus.Added:
                    return ChangeType.Added;
                case Difference.DiffNodeStatus.Deleted:
                    return ChangeType.Deleted;
                case Difference.DiffNodeStatus.Moved:
                    return ChangeType.Moved;
                default:
                    return ChangeType.Changed;
            }
        }
    }

    static class GetFromRevInfo
    {
        internal static ItemType GetItemTyoe(RevisionInfo revInfo)
        {
            // A null revision info is how xlink items are recognised.
            if (revInfo == null)
                return ItemType.Xlink;

            switch (revInfo.Type)
            {
                case EnumRevisionType.enDirectory:
                    return ItemType.Directory;
                case EnumRevisionType.enSymLink:
                    return ItemType.Symlink;
                // Every type other than directory and symlink, including text and binary files, is
                // reported as File.
                default:
                    return ItemType.File;
            }
        }

        internal static string GetOwner(string server, RevisionInfo revInfo)
        {
            // Turns the revision's owner id into a user name resolved on the given server.
            return Common.UserInfo.Get().GetNameFromSeidOnServer(server, revInfo.Owner);
        }
    }
}
