/*
 * Keeps a configuration tree root and builds its node cache only when Cache is first read. That
 * same cache instance is then returned on every later read.
 */
using Codice.Client.Common.GameUI;
using Codice.Client.GameUI.Explorer;

namespace Codice.Client.GameUI.Update
{
    internal class LazyConfigurationTreeNodeCache
    {
        internal ConfigurationTreeNode Tree
        {
            get { return mConfigurationTree; }
        }

        internal ConfigurationTreeNodeCache Cache
        {
            get
            {
                // Nothing resets mCache, so changes to the tree after the first read are not
                // reflected in it.
                if (mCache == null)
                {
                    mCache = ConfigurationTreeNodeCache.Build(
                        mConfigurationTree, null);
                }
                return mCache;
            }
        }

        internal LazyConfigurationTreeNodeCache(ConfigurationTreeNode root)
        {
            mConfigurationTree = root;
        }

        ConfigurationTreeNodeCache mCache;
        ConfigurationTreeNode mConfigurationTree;
    }
}
