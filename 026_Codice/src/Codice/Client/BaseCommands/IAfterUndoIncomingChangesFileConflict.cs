/*
 * Declares a single method, RemoveFileConflict. It takes a workspace, a mount point id and a long
 * item id, and returns nothing.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.WorkspaceServer.DataStore.IncomingChanges;
using Codice.Client.BaseCommands.Download;
using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Mount;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public interface IAfterUndoIncomingChangesFileConflict
    {
        void RemoveFileConflict(WorkspaceInfo wkInfo, MountPointId mountId, long itemId);
    }
}
