/*
 * Supplies the console's shelve-before-switch steps for a workspace. ApplyLocalChanges folds local
 * changes into the pending set, ShelvePendingChanges saves those changes into a shelve, and
 * UndoPendingChanges reverts them from the workspace root. The caller runs the steps in that
 * order, so the undo only discards what was just shelved. A workspace that IsGameUIWorkspace
 * accepts is shelved through the partial checkin command with its own comment; any other workspace
 * goes through Shelveset.Create. Every step reports through the command notifier given at
 * construction.
 */
using System.Collections.Generic;

namespace Codice.Client.BaseCommands
{
    public class CliShelveBeforeSwitchOperations : Codice.Client.Commands.IShelveBeforeSwitchOperations
    {
        public CliShelveBeforeSwitchOperations(Codice.Client.Commands.ICmdNotifier cmdNotifier)
        {
            mCmdNotifier = cmdNotifier;
        }

        /// <summary>
        /// Runs ApplyWorkspaceLocalChanges with the moved-matching options for incoming changes, so
        /// that local changes are among the pending ones before the shelve step runs.
        /// </summary>
        void Codice.Client.Commands.IShelveBeforeSwitchOperations.ApplyLocalChanges(Codice.CM.Common.WorkspaceInfo wkInfo)
        {
            Codice.Client.BaseCommands.Merge.ApplyWorkspaceLocalChanges.Apply(
                wkInfo, BuildMovedMatchingOptions.ForIncomingChanges(), false);
        }

        void Codice.Client.Commands.IShelveBeforeSwitchOperations.ShelvePendingChanges(Codice.CM.Common.WorkspaceInfo wkInfo)
        {
            // The workspace root is the only path, so every pending change under it is included.
            List<string> paths = new List<string>(){ wkInfo.ClientPath };
            string comment;

            // Workspaces that IsGameUIWorkspace accepts take the partial checkin route with the
            // partial-workspace comment and return early, never reaching Shelveset.Create.
            if (Codice.Client.Common.CmConnection.Get()
                .GetWorkspaceTreeHandler().IsGameUIWorkspace(wkInfo))
            {
                comment = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ShelvePendingChangesShelvesetCommentPartialWorkspace);
                PartialCheckinCmdImpl partialCheckin =
                    new PartialCheckinCmdImpl(mCmdNotifier, wkInfo);

                List<Codice.Client.Commands.ItemError> errors;
                partialCheckin.PartialCheckin(paths, comment,
                    true, false, true, out errors);

                // Per-item errors are joined into one exception with one "path: message" line
                // each, so the caller stops before the undo step could discard changes that were
                // not saved.
                if (errors != null && errors.Count > 0)
                    throw new System.Exception(
                        string.Join(System.Environment.NewLine, errors.ConvertAll(
                            error => error.Path + ": " + error.Error.Message)));

                return;
            }

            // The regular comment is formatted with the changeset the workspace has loaded.
            comment = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.ShelvePendingChangesShelvesetComment,
                Codice.Client.Common.CmConnection.Get().GetWorkspaceTreeHandler().
                    GetLoadedChangeset(wkInfo));

            // The Full, Recurse and Shelve flags together with the root path shelve the whole tree
            // recursively.
            Shelveset.Create(new Codice.Client.Commands.CheckIn.CheckinParams()
            {
                comment = comment,
                time = System.DateTime.MinValue,
                flags = Codice.Client.Commands.CheckIn.CheckinFlags.Full |
                        Codice.Client.Commands.CheckIn.CheckinFlags.Recurse |
                        Codice.Client.Commands.CheckIn.CheckinFlags.Shelve,
                paths = paths.ToArray()
            }, mCmdNotifier, false);
        }

        void Codice.Client.Commands.IShelveBeforeSwitchOperations.UndoPendingChanges(Codice.CM.Common.WorkspaceInfo wkInfo)
        {
            // Undoes recursively from the workspace root with an empty second list, clearing the
            // pending changes that were just shelved.
            UndoCheckoutCmdImpl undoCheckout = new UndoCheckoutCmdImpl(
                wkInfo, mCmdNotifier, null);

            undoCheckout.UndoCheckout(new List<string>() { wkInfo.ClientPath },
                new List<string>(), Codice.Client.Commands.UndoCheckoutModifiers.Recurse);
        }

        Codice.Client.Commands.ICmdNotifier mCmdNotifier;
    }
}
