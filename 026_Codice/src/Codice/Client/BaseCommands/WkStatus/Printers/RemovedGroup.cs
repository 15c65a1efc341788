/*
 * Represents the pending-changes group for removed items, meaning changes flagged as locally
 * deleted or deleted, as shown in status output. Its members are explicit implementations of
 * IPrintablePendingChangesGroup, so a printer reaches them only through that interface. Through
 * it, a printer reads the change list, the localized titles, the red console color, three column
 * headers and the matching field-length measurers.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    internal class RemovedGroup : IPrintablePendingChangesGroup
    {
        /// <summary>
        /// Localized once per instance. The order status, size, path must match the order of the
        /// delegates returned by GetFieldLengths.
        /// </summary>
        string[] headers = new string[] {
            BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.StatColStatus),
            BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.StatColSize),
            BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.StatColPath)
        };

        List<ChangeInfo> mChanges;

        internal RemovedGroup(
            List<ChangeInfo> changes)
        {
            // The list is kept by reference, so later additions or removals show up in GetChanges
            // and IsEmpty.
            mChanges = changes;
        }

        List<ChangeInfo> IPrintablePendingChangesGroup.GetChanges()
        {
            return mChanges;
        }

        string IPrintablePendingChangesGroup.GetGroupDescription()
        {
            return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.WorkspacestatusRmGrp);
        }

        string IPrintablePendingChangesGroup.GetShortGroupDescription()
        {
            return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Deleted);
        }

        ConsoleColor IPrintablePendingChangesGroup.GetConsoleColor()
        {
            return ConsoleColor.Red;
        }

        ChangeTypes IPrintablePendingChangesGroup.GetAllowedChangeTypesInThisGroup()
        {
            // Both the local deletion flag and the repository deletion flag belong to this group.
            return ChangeTypes.LocallyDeleted | ChangeTypes.Deleted;
        }

        string[] IPrintablePendingChangesGroup.GetHeaders()
        {
            return headers;
        }

        IList<StatusChangeInfo.GetFieldLength>
            IPrintablePendingChangesGroup.GetFieldLengths()
        {
            IList<StatusChangeInfo.GetFieldLength> fieldsLen =
                new List<StatusChangeInfo.GetFieldLength>();

            // Each delegate returns the character length of one column's text for a given change,
            // in the same order as the headers.
            fieldsLen.Add(delegate (StatusChangeInfo change)
            {
                return change.TypeVerbose.Length;
            });

            fieldsLen.Add(delegate (StatusChangeInfo change)
            {
                return change.PrintableSize.Length;
            });

            fieldsLen.Add(delegate (StatusChangeInfo change)
            {
                return change.Path.Length;
            });

            return fieldsLen;
        }

        bool IPrintablePendingChangesGroup.IsEmpty()
        {
            return mChanges.Count == 0;
        }
    }
}
