/*
 * Holds one lazily created instance carrying the ignored, cloaked and hidden-changes filters, all
 * built from GlobalConfig.Instance. Reload first asks GlobalConfig to download the global
 * configuration for the workspace's server when a repository spec resolves, then rebuilds all
 * three; ReloadWithoutDownloadingGlobalConfig only rebuilds.
 */
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow
{
    public class FilterManager
    {
        public static FilterManager Get()
        {
            if (mInstance == null)
            {
                mInstance = new FilterManager();
            }
            return mInstance;
        }

        public IgnoredFilesFilter GetIgnoredFilter()
        {
            return mIgnoredFilter;
        }

        public CloakedFilesFilter GetCloakedFilter()
        {
            return mCloakedFilter;
        }

        public HiddenChangesFilesFilter GetHiddenChangesFilter()
        {
            return mHiddenChangesFilter;
        }

        public void Reload(WorkspaceInfo wkInfo)
        {
            RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
            // A workspace with no resolvable spec skips the download, but its filters are still
            // rebuilt.
            if (repSpec != null)
                GlobalConfig.Instance.DownloadGlobalConfigIfNeeded(repSpec.Server);

            ReloadFilters();
        }

        public void ReloadWithoutDownloadingGlobalConfig()
        {
            ReloadFilters();
        }

        /// <summary>
        /// Each filter is replaced by a new object, so a caller that kept one from a getter still
        /// holds the filter built before the reload.
        /// </summary>
        private void ReloadFilters()
        {
            mIgnoredFilter = new IgnoredFilesFilter(
                GlobalConfig.Instance, false);

            mCloakedFilter = new CloakedFilesFilter(
                GlobalConfig.Instance, false);

            mHiddenChangesFilter = new HiddenChangesFilesFilter(
                GlobalConfig.Instance, false);
        }

        IgnoredFilesFilter mIgnoredFilter =
            new IgnoredFilesFilter(GlobalConfig.Instance, false);
        CloakedFilesFilter mCloakedFilter =
            new CloakedFilesFilter(GlobalConfig.Instance, false);
        HiddenChangesFilesFilter mHiddenChangesFilter =
            new HiddenChangesFilesFilter(GlobalConfig.Instance, false);

        FilterManager() { }

        static FilterManager mInstance = null;
    }
}
