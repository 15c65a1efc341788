/*
 * Caches file system nodes by full path and fills the cache a whole directory at a time. GetFsNode
 * answers from the dictionary; on a miss it reads every node of the requested path's parent
 * directory through the reader, stores each under its combined path, and looks again, so siblings
 * of the path are then answered without reading. InvalidateFSEntry removes a cached path and, when
 * that path is a directory, every cached path beneath it. Keys compare with the path comparer from
 * PathHelper.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common;

namespace Codice.Client.GameUI.Update
{
    internal class FsNodesCache
    {
        internal FsNode GetFsNode(string path)
        {
            FsNode result;

            if (mFsNodesCache.TryGetValue(path, out result))
                return result;

            string parentDir = WorkspacePath.GetParentDirectory(
                path, Path.DirectorySeparatorChar);

            IList<FsNode> fsNodes = mFSReader.GetNodes(parentDir);

            // A null or empty listing stores nothing, so a later call for any path in that
            // directory reads it again.
            if (fsNodes == null || fsNodes.Count == 0)
                return FsNode.Missing;

            foreach (FsNode fsNode in fsNodes)
                mFsNodesCache[Path.Combine(parentDir, fsNode.Name)] = fsNode;

            if (mFsNodesCache.TryGetValue(path, out result))
                return result;

            return FsNode.Missing;
        }

        internal void InvalidateFSEntry(string wkPath)
        {
            if (String.IsNullOrEmpty(wkPath))
                return;

            FsNode node;

            if (!mFsNodesCache.TryGetValue(wkPath, out node))
                return;

            mFsNodesCache.Remove(wkPath);

            if (!node.IsDir)
                return;

            // Adding the separator keeps the prefix test below from also matching siblings that
            // share the name's start, such as "src2" for "src".
            wkPath = PathHelper.GetPathWithSlash(
                wkPath, Path.DirectorySeparatorChar);

            System.StringComparison comparison = PathHelper.GetPathComparison();

            // Matching keys are collected first because removing from the dictionary while
            // enumerating its Keys would throw.
            List<string> pathsToRemove = new List<string>();

            foreach (string path in mFsNodesCache.Keys)
            {
                if (!path.StartsWith(wkPath, comparison))
                    continue;

                pathsToRemove.Add(path);
            }

            if (pathsToRemove.Count == 0)
                return;

            foreach (string path in pathsToRemove)
            {
                mFsNodesCache.Remove(path);
            }
        }

        FsReader mFSReader = new FsReader();
        Dictionary<string, FsNode> mFsNodesCache = 
            new Dictionary<string, FsNode>(PathHelper.GetPathComparer());
    }
}
