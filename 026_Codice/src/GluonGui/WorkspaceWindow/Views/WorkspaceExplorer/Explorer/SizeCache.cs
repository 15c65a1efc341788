/*
 * Keeps two lookup tables of sizes, one for directories and one for files, keyed by configuration
 * tree node. Both tables compare keys with the mount-item equality comparer rather than by
 * reference, so separate node objects that the comparer treats as equal share one entry.
 */
using System.Collections.Generic;

using Codice.Client.Common.GameUI;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    internal class SizeCache
    {
        internal int DirectorySizesCount
        {
            get { return mDirectorySizeCache.Count; }
        }

        /// <summary>
        /// In the code here these counts only feed the timing log lines.
        /// </summary>
        internal int FileSizesCount
        {
            get { return mFileSizeCache.Count; }
        }

        internal SizeCache()
        {
            ConfigurationTreeNodeMountItemEqualityComparer comparer =
                new ConfigurationTreeNodeMountItemEqualityComparer();

            mDirectorySizeCache = new Dictionary<ConfigurationTreeNode, long>(comparer);
            mFileSizeCache = new Dictionary<ConfigurationTreeNode, long>(comparer);
        }

        internal bool TryGetDirectorySize(ConfigurationTreeNode cfgNode, out long size)
        {
            return mDirectorySizeCache.TryGetValue(cfgNode, out size);
        }

        internal bool TryGetFileSize(ConfigurationTreeNode cfgNode, out long size)
        {
            return mFileSizeCache.TryGetValue(cfgNode, out size);
        }

        internal void SaveDirectorySize(ConfigurationTreeNode cfgNode, long size)
        {
            // Saving under an existing key overwrites the old size instead of throwing, unlike
            // Dictionary.Add.
            mDirectorySizeCache[cfgNode] = size;
        }

        internal void SaveFileSize(ConfigurationTreeNode cfgNode, long size)
        {
            mFileSizeCache[cfgNode] = size;
        }

        Dictionary<ConfigurationTreeNode, long> mDirectorySizeCache;
        Dictionary<ConfigurationTreeNode, long> mFileSizeCache;
    }
}
