/*
 * Extends a path search hit with the configuration tree node it came from and the icon flags used
 * to show it, both settable after construction.
 */
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.ThemeImages;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Search
{
    public class ConfigurationTreeSearchResult : PathSearchResult
    {
        internal ConfigurationTreeSearchResult(
            string name,
            string[] parameters,
            string fullPath,
            bool isDirectory,
            ConfigurationTreeNode node) :
            base(name, parameters, fullPath, isDirectory)
        {
            mNode = node;
        }

        public ConfigurationTreeNode Node
        {
            get { return mNode; }
            set { mNode = value; }
        }

        /// <summary>
        /// Stays at its default until the searcher assigns flags computed from the node and full
        /// path.
        /// </summary>
        public ItemIconImageType IconImageFlags
        {
            get { return mImageFlags; }
            set { mImageFlags = value; }
        }

        ItemIconImageType mImageFlags;
        ConfigurationTreeNode mNode;
    }
}
