/*
 * Computes the total size of every directory in a configuration tree and returns the results
 * together with any error message. BuildSizeCache walks the tree by recursion through FillCache,
 * storing each directory's sum in a SizeCache and timing the walk for the log.
 */
using System;

using Codice.Client.Common.GameUI;
using Codice.Client.Common.Threading;
using Codice.LogWrapper;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public static class ConfigurationTreeSizeCalculator
    {
        public static CalculatedSizes CalculateSizeCacheForConfigureTree(
            ConfigurationTreeNode rootTreeNode)
        {
            string exceptionMessage = null;
            SizeCache sizeCache = new SizeCache();

            try
            {
                // If this throws, sizeCache keeps the empty instance made above, so sizes computed
                // before the failure are not returned.
                sizeCache = BuildSizeCache(rootTreeNode);
            }
            catch (Exception e)
            {
                exceptionMessage = ExceptionsHandler.GetCorrectExceptionMessage(e);
            }

            return new CalculatedSizes(sizeCache, exceptionMessage);
        }

        static long GetFileNodeSize(ConfigurationTreeNode node)
        {
            // Private nodes report their own size and other files use the revision size; a file
            // with neither yields -1, which is added to its directory's total as is.
            if (node is PrivateConfigurationTreeNode)
                return ((PrivateConfigurationTreeNode)node).GetSize();

            if (node.RevInfo != null)
                return node.RevInfo.Size;

            return -1;
        }

        internal static SizeCache BuildSizeCache(ConfigurationTreeNode rootNode)
        {
            SizeCache sizeCache = new SizeCache();

            long start = Environment.TickCount;

            FillCache(rootNode, sizeCache);

            mLog.DebugFormat("Retrieved the size for {0} directories in {1} ms.",
                sizeCache.DirectorySizesCount, Environment.TickCount - start);

            return sizeCache;
        }

        static long FillCache(
                ConfigurationTreeNode rootNode,
                SizeCache cache)
        {
            long size;

            // A directory already in the cache returns its stored total without walking its
            // children again.
            if (cache.TryGetDirectorySize(rootNode, out size))
                return size;

            size = 0;
            if (!rootNode.HasChildren)
            {
                cache.SaveDirectorySize(rootNode, size);
                return size;
            }

            foreach (ConfigurationTreeNode nodeParam in rootNode.Children)
            {
                if (!nodeParam.IsDirectory)
                {
                    size += GetFileNodeSize(nodeParam);
                    continue;
                }

                // The recursive call stores each subdirectory's sum before it is added here, so
                // the cache ends with one entry per directory reached.
                size += FillCache(nodeParam, cache);
            }

            cache.SaveDirectorySize(rootNode, size);
            return size;
        }

        static readonly ILog mLog = LogManager.GetLogger("SizeCalculator");
    }
}
