/*
 * Builds a sync view linking one source repository to one destination and saves it through
 * SyncViewDataStore. The string overload parses both specs as non-local repository specs and
 * defers to the RepositorySpec overload, which builds the view with BuildSyncView and then stores
 * it.
 */
using PlasticGui.WorkspaceWindow.Sync;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.Utils;
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.BaseCommands;

namespace PlasticGui
{
    public static class SyncViewActions
    {
        public static void CreateaSyncView(
            string syncViewName, string sourceRepSpec, string destinationRepSpec)
        {
            SpecGenerator specGenerator = new SpecGenerator();

            CreateaSyncView(syncViewName,
                specGenerator.GenRepositorySpec(false /*isLocal*/, sourceRepSpec),
                specGenerator.GenRepositorySpec(false /*isLocal*/, destinationRepSpec));
        }

        public static void CreateaSyncView(
            string syncViewName, RepositorySpec sourceRepSpec, RepositorySpec destinationRepSpec)
        {
            SyncView syncView = BuildSyncView(syncViewName, sourceRepSpec, destinationRepSpec);

            PlasticGui.WorkspaceWindow.Sync.SyncViewDataStore.SaveSyncView(syncView);
        }

        public static SyncView BuildSyncView(string syncViewName,
            RepositorySpec srcRepository, RepositorySpec targetRepository)
        {
            // The tree is linked both ways: each child gets its parent in its constructor and is
            // also added to the parent's collection, so the view holds exactly one source with
            // exactly one target.
            SyncView syncViewNode = new SyncView(syncViewName);

            SyncReplicationSource srcRepSyncViewNode =
                new SyncReplicationSource(syncViewNode, srcRepository);

            SyncReplicationTarget dstRepSyncViewNode =
                new SyncReplicationTarget(srcRepSyncViewNode, targetRepository);

            srcRepSyncViewNode.Targets.Add(dstRepSyncViewNode);

            syncViewNode.ReplicationSources.Add(srcRepSyncViewNode);

            return syncViewNode;
        }
    }
}
