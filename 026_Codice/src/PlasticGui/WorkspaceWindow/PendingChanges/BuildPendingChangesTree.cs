/*
 * Builds the pending changes tree either from changelists or from a flat list of changes,
 * depending on the CommitUseChangeLists setting. With changelists on, it groups the changes using
 * the workspace's stored changelists and a merges finder for changed items. It writes the
 * resulting lists back to storage before building the tree, so storage matches what the tree
 * shows.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.WorkspaceServer.DataStore.ChangeList;
using Codice.CM.WorkspaceServer.DataStore.Merge;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Changelist;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public static class BuildPendingChangesTree
    {
        public static PendingChangesTree FromChanges(
            WorkspaceInfo wkInfo,
            List<ChangeInfo> changes,
            PendingChangesViewCheckedStateManager checkedStateManager)
        {
            if (PlasticGuiConfig.Get().Configuration.CommitUseChangeLists)
            {
                ChangeListStorage changeListStorage = ChangeListStorage.CreateFromWorkspace(wkInfo);

                ChangeListBuilder changeListBuilder = new ChangeListBuilder(
                    MergeDataStoreFactory.BuildChangedItemsMergesFinder(wkInfo));

                List<ChangeList> changeLists = changeListBuilder.BuildChangeLists(changes, changeListStorage);

                // The storage contents are replaced wholesale with the freshly built lists, so
                // stored changelists absent from changeLists are discarded.
                UpdateChangeListsStorage.ReplaceAll(changeLists, changeListStorage);

                return new PendingChangesTree(
                    wkInfo.ClientPath, changeLists, checkedStateManager);
            }
            else
            {
                return new PendingChangesTree(
                    wkInfo.ClientPath, changes, checkedStateManager);
            }
        }
    }
}
