/*
 * Gives the size to show for each node of a workspace explorer tree, taking it from a shared size
 * cache, from the node's own revision data, or from the node itself when it is a private file.
 * GetSizeStr wraps GetSize, and the error message fixed at construction takes priority over any
 * size. The value -1 means "no size known" and always shows as an empty string.
 */
using Codice.Client.Common;
using Codice.Client.Common.GameUI;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public class CalculatedSizes
    {
        internal CalculatedSizes(
            SizeCache cache,
            string errorMessage)
        {
            mSizeCache = cache;
            mErrorMessage = errorMessage;
        }

        /// <summary>
        /// Private files answer first, even when an error message is set. After that, the order is:
        /// error, then directory (cache only), then file (cache, then revision size). A directory
        /// with no cache or a cache miss gives -1.
        /// </summary>
        public long GetSize(ConfigurationTreeNode cfgNode)
        {
            if (!cfgNode.IsDirectory)
            {
                PrivateConfigurationTreeNode privateCfgNode =
                    cfgNode as PrivateConfigurationTreeNode;

                if (privateCfgNode != null)
                    return privateCfgNode.GetSize();
            }

            if (mErrorMessage != null)
                return -1;

            if (mSizeCache == null && cfgNode.IsDirectory)
                return -1;

            long size;

            if (cfgNode.IsDirectory)
            {
                if (!mSizeCache.TryGetDirectorySize(cfgNode, out size))
                    return -1;

                return size;
            }

            if (mSizeCache.TryGetFileSize(cfgNode, out size))
                return size;

            // Fallback for a file missing from the cache: the size recorded in its revision, or -1
            // when it has none.
            return cfgNode.RevInfo == null ? -1 : cfgNode.RevInfo.Size;
        }

        public string GetSizeStr(ConfigurationTreeNode cfgNode)
        {
            // When an error message is set, every node shows that message, including private files
            // whose GetSize would succeed.
            if (mErrorMessage != null)
                return mErrorMessage;

            long size = GetSize(cfgNode);
            if (size == -1)
                return string.Empty;

            return GetNodeSizeStr(size);
        }

        static string GetNodeSizeStr(long size)
        {
            if (size == -1)
                return string.Empty;

            return SizeConverter.ConvertToSizeString(size);
        }

        readonly SizeCache mSizeCache;
        readonly string mErrorMessage;
    }
}
