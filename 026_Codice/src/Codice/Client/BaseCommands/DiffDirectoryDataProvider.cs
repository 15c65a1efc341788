using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// The entries of a directory side of a diff, which the diff tool gets as a listing of names:
    /// a directory revision's children as the server gives them, or, for a local directory (the
    /// workspace copy), the files and directories on disk. With bSortByName the entries come in
    /// ordinal name order, so two listings line up for the comparison. A side with neither a
    /// revision nor a local directory has no entries.
    /// </summary>
    public class DiffDirectoryDataProvider
    {
        DiffDirectoryDataProvider(IItemHandler itemHandler)
        {
            mItemHandler = itemHandler;
        }

        public static DiffDirectoryDataProvider Build(string server)
        {
            return new DiffDirectoryDataProvider(CmConnection.Get().GetItemHandler(server));
        }

        public ChildItem[] GetChildren(DiffMember member, bool bSortByName)
        {
            ChildItem[] result = GetUnsortedChildren(member);

            if (bSortByName)
                Array.Sort(result, (x, y) => string.CompareOrdinal(x.Name, y.Name));

            return result;
        }

        ChildItem[] GetUnsortedChildren(DiffMember member)
        {
            if (member.bLocal && !string.IsNullOrEmpty(member.path) &&
                Directory.Exists(member.path))
                return GetDiskChildren(member.path);

            if (member.revInfo == null || member.repInfo == null)
                return new ChildItem[0];

            ChildItem[] children = mItemHandler.GetRevisionChildren(
                member.repInfo.Id, member.revInfo.Id);

            return children == null ? new ChildItem[0] : children;
        }

        static ChildItem[] GetDiskChildren(string path)
        {
            List<ChildItem> result = new List<ChildItem>();

            foreach (string entry in Directory.GetFileSystemEntries(path))
            {
                ChildItem child = new ChildItem();
                child.Name = Path.GetFileName(entry);
                child.IsDirectory = Directory.Exists(entry);
                result.Add(child);
            }

            return result.ToArray();
        }

        readonly IItemHandler mItemHandler;
    }
}
