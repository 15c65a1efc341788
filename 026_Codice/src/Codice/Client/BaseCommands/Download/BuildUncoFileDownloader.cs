/*
 * Picks the downloader used when undoing checkouts. A dynamic workspace gets a
 * DynamicUncoFileDownloader; any other workspace gets an UncoFileDownloader, which also takes the
 * read-only setter. Both receive one conflict remover, newly created on each call.
 */
using Codice.CM.Common;
using Codice.Client.BaseCommands.Download;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.Download
{
    static class BuildUncoFileDownloader
    {
        internal static IUncoFileDownloader ForWorkspace(
            WorkspaceInfo wkInfo,
            IWorkspaceTreeHandler wkTreeHandler,
            ReadOnlySetter readOnlySetter)
        {
            IAfterUndoIncomingChangesFileConflict incomingChangeFileConflict =
                new AfterUncoUncoIncomingChangesFileConflict();

            return Codice.CM.WorkspaceServer.IsDynamicWorkspace.Check(wkInfo) ?
                new DynamicUncoFileDownloader(wkTreeHandler, wkInfo, incomingChangeFileConflict) :
                new UncoFileDownloader(wkTreeHandler, wkInfo, readOnlySetter, incomingChangeFileConflict);
        }
    }
}
