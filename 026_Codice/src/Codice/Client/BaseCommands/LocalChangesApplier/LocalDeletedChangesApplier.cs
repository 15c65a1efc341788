/*
 * Removes from the workspace the items a list of deleted differences refers to. It converts each
 * difference's resolved path into a local path under wkPath and issues a single remove operation
 * for all of them.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.LocalChangesApplier
{
    public class LocalDeletedChangesApplier
    {
        internal LocalDeletedChangesApplier(bool bAreTmpChangesToUndo)
        {
            mOpHandler = CmConnection.Get().GetOperationsHandler();

            // When temporary changes are being undone, the remove skips the check for items under
            // a modifiable xlink.
            if (bAreTmpChangesToUndo)
                mRemoveOptions = mRemoveOptions | OpRemoveOptions.SkipUnderModifiableXlinkCheck;
        }

        internal void ApplyDeleted(
            string wkPath,
            List<Difference> deletedDiffs,
            MergePathResolver pathResolver)
        {
            // An empty list returns early, so no remove operation is issued at all.
            if (deletedDiffs.Count == 0)
                return;

            string[] paths = new string[deletedDiffs.Count];

            for (int i = 0; i < deletedDiffs.Count; i++)
            {
                // Paths come from the resolver rather than straight from the difference, joined
                // with the platform's directory separator.
                paths[i] = WorkspacePath.GetWorkspacePathFromCmPath(wkPath,
                    pathResolver.GetDifferencePath(deletedDiffs[i]), System.IO.Path.DirectorySeparatorChar);
            }

            mOpHandler.OpRemove(paths, mRemoveOptions);
        }

        private readonly OpRemoveOptions mRemoveOptions = OpRemoveOptions.None;
        private readonly IOperationsHandler mOpHandler;
    }
}
