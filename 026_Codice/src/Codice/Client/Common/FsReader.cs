/*
 * Lists directories through a pluggable IFsNodeReader and finds single entries by name.
 * GetFsNodeFromPath splits a path into parent and file name, lists the parent, then scans for a
 * match using PathHelper.IsSameName. A root path has no parent to list, so it is built from
 * DirectoryInfo instead. GetNodesHashed builds a dictionary with PathHelper's comparer for
 * repeated lookups through the dictionary overload of FindFsNode. Failed lookups return
 * FsNode.Missing.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common.FsNodeReaders;

namespace Codice.Client.Common
{
    public class FsReader : IFsReader
    {
        public FsReader()
            : this(DefaultFsNodeReader.GetDefaultReader())
        {
        }

        public FsReader(IFsNodeReader reader)
        {
            // Rejecting null here lets every later call use the reader without checking.
            if (reader == null)
                throw new ArgumentNullException("reader");
            mDirNodesReader = reader;
        }

        public List<FsNode> GetNodes(string directory)
        {
            return mDirNodesReader.GetDirectoryChildren(directory);
        }

        public FsNode GetFsNodeFromPath(string path)
        {
            string name = Path.GetFileName(path);

            string directory = Path.GetDirectoryName(path);
            // Path.GetDirectoryName returns null for a root such as "C:\", so there is no parent
            // listing to search.
            if (directory == null)
                return GetRootDirectoryNode(path);

            IList<FsNode> nodes = GetNodes(directory);

            return FindFsNode(nodes, name);
        }

        public FsNode FindFsNode(IList<FsNode> fsNodes, string name)
        {
            // A null listing is treated as not found rather than as an error.
            if (fsNodes == null)
                return FsNode.Missing;

            foreach (FsNode node in fsNodes)
            {
                // The scan is linear, and the first node that matches wins.
                if (PathHelper.IsSameName(node.Name, name))
                    return node;
            }

            return FsNode.Missing;
        }

        public FsNode FindFsNode(Dictionary<string, FsNode> fsNodes, string name)
        {
            if (fsNodes == null || fsNodes.Count == 0)
                return FsNode.Missing;

            FsNode result;
            // Matching follows the dictionary's own comparer, so case rules come from whoever
            // built it, such as GetNodesHashed.
            if (fsNodes.TryGetValue(name, out result))
                return result;

            return FsNode.Missing;
        }

        public Dictionary<string, FsNode> GetNodesHashed(string directory)
        {
            IList<FsNode> nodes = GetNodes(directory);

            // A null listing stays null, which callers can tell apart from an empty dictionary.
            if (nodes == null)
                return null;

            if (nodes.Count == 0)
                return new Dictionary<string, FsNode>(0);

            Dictionary<string, FsNode> result = new Dictionary<string, FsNode>(
                nodes.Count, PathHelper.GetPathComparer());

            foreach (FsNode node in nodes)
            {
                // The indexer overwrites instead of throwing, so names that the comparer treats as
                // equal keep the last node. The list overload of FindFsNode keeps the first.
                result[node.Name] = node;
            }

            return result;
        }

        static FsNode GetRootDirectoryNode(string directory)
        {
            var dirInfo = new DirectoryInfo(directory);

            if (!dirInfo.Exists)
                return FsNode.Missing;

            return new FsNode(
                (dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly,
                true,
                dirInfo.LastWriteTimeUtc,
                dirInfo.Name,
                0,
                -1,
                false);
        }

        public interface IFsNodeReader
        {
            List<FsNode> GetDirectoryChildren(string directory);
        }

        IFsNodeReader mDirNodesReader;
    }
}
