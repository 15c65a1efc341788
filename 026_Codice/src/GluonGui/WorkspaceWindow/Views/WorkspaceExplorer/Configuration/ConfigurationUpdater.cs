/*
 * Holds the inputs of one configuration run and executes it. SetReconfigurationResult stores the
 * filtered tree and fully checked directories and starts a fresh UpdateProgress. Execute then
 * builds a workspace downloader reporting into that progress and runs a ConfigurationUpdate on the
 * tree.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.GameUI.Explorer;
using Codice.Client.GameUI.Update;
using Codice.CM.Common;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    class ConfigurationUpdater
    {
        internal UpdateProgress Progress { get { return mProgress; } }

        internal ConfigurationUpdater(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        internal void SetReconfigurationResult(ReconfigurationTreeBuilder.Result reconfigurationResult)
        {
            mReconfigurationTree = reconfigurationResult.Tree;
            mFullyCheckedDirs = reconfigurationResult.FullyCheckedDirectories;
            // A new progress per run; Progress is null until this is first called, and Execute
            // must come after it.
            mProgress = new UpdateProgress();
        }

        internal ConfigurationUpdatedItems Execute()
        {
            IUpdateDownloader downloader = BuildUpdateDownloader.ForWorkspace(
                mWkInfo, CmConnection.Get().GetWorkspaceTreeHandler(), mProgress);

            var update = new ConfigurationUpdate(
                mWkInfo, downloader, mFullyCheckedDirs, mProgress);

            return update.Run(mReconfigurationTree);
        }

        ConfigurationTreeNode mReconfigurationTree;
        List<FullyCheckedDirectory> mFullyCheckedDirs;

        UpdateProgress mProgress;
        WorkspaceInfo mWkInfo;
    }
}
