/*
 * Sends a list of changes to Plastic.API.ApplyLocalChanges, with an applier mode and a set of
 * change types chosen from the operation. A null or empty list returns an empty result without
 * calling the API.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public static class LocalChangesApplier
    {
        public enum Operation { Checkin, UndoCheckout, ApplyLocalChanges }

        public static LocalChangesApplierResult ApplyLocalChanges(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            List<ChangeInfo> changes,
            Operation operation)
        {
            if (changes == null || changes.Count == 0)
                return new LocalChangesApplierResult();

            // Only UndoCheckout uses TmChangesToUndo; Checkin and ApplyLocalChanges both use
            // Standard.
            LocalChangesApplierMode applierMode = operation == Operation.UndoCheckout ?
                LocalChangesApplierMode.TmChangesToUndo : LocalChangesApplierMode.Standard;

            ChangeTypes typesToApply = GetTypesToApply(operation);

            return Plastic.API.ApplyLocalChanges(wkInfo, changes, applierMode, typesToApply);
        }

        /// <summary>
        /// Starts from locally deleted, changed, and locally moved. Every operation except
        /// UndoCheckout also gets Private, so Checkin applies four types and UndoCheckout applies
        /// three.
        /// </summary>
        static ChangeTypes GetTypesToApply(Operation operation)
        {
            ChangeTypes typesToApply = ChangeTypes.LocallyDeleted |
                ChangeTypes.Changed | ChangeTypes.LocallyMoved;

            if (operation == Operation.UndoCheckout)
                return typesToApply;

            return typesToApply | ChangeTypes.Private;
        }
    }
}
