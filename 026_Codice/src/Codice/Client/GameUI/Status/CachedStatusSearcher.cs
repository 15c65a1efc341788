/*
 * Holds the local status of each configuration node. StatusCacheFiller fills the cache once when
 * Build runs, and after that it is only read. The private constructor makes Build the only way to
 * create an instance.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.FsNodeReaders;
using Codice.Client.Common.GameUI;
using Codice.Client.Commands.Mount;
using Codice.CM.Common;
using Codice.Utils;

namespace Codice.Client.GameUI.Status
{
    public class CachedStatusSearcher
    {
        public static CachedStatusSearcher Build(
            WorkspaceInfo wkInfo,
            ConfigurationTreeNode headTree, ConfigurationTreeNode localTree,
            StatusChangedCache changedCache,
            bool bSkipPrivate, FsReader fsReader, IIgnoredFilter ignoredFilter, CancelToken cancelToken)
        {
            CachedStatusSearcher searcher = new CachedStatusSearcher();
            StatusCacheFiller.FillStatusCache(
                wkInfo, headTree, localTree, changedCache, fsReader,
                ignoredFilter,bSkipPrivate,
                searcher.mCache, cancelToken);

            return searcher;
        }

        /// <summary>
        /// Returns null for nodes the fill did not record.
        /// </summary>
        public LocalConfigurationNodeStatus GetStatus(ConfigurationTreeNode node)
        {
            LocalConfigurationNodeStatus status;
            if (mCache.TryGetValue(node, out status))
                return status;

            return null;
        }

        CachedStatusSearcher()
        {
            // Keys are compared through ConfigurationTreeNodeMountItemEqualityComparer, so a
            // different node instance that the comparer treats as equal finds the same status.
            mCache = new Dictionary<ConfigurationTreeNode, LocalConfigurationNodeStatus>(
                new ConfigurationTreeNodeMountItemEqualityComparer());
        }

        Dictionary<ConfigurationTreeNode, LocalConfigurationNodeStatus> mCache;
    }
}
