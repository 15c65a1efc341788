/*
 * Presents added and private items as one group of the workspace status output, with its own
 * title, short label, green console colour and set of accepted change types. The group keeps the
 * caller's change list itself rather than a copy, so GetChanges and IsEmpty reflect any later
 * edits to that list. The column headers and the field-length delegates line up by position
 * (status, size, last modified and path), so a printer can pair header i with delegate i to size
 * each column.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    internal class AddedGroup : IPrintablePendingChangesGroup
    {
        internal AddedGroup(List<ChangeInfo> changes)
        {
            // Only the reference is stored, so the group and its creator share one list.
            mChanges = changes;
        }

        List<ChangeInfo> IPrintablePendingChangesGroup.GetChanges()
        {
            return mChanges;
        }

        string IPrintablePendingChangesGroup.GetGroupDescription()
        {
            return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.WorkspacestatusAddGrp);
        }

        string IPrintablePendingChangesGroup.GetShortGroupDescription()
        {
            return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Added);
        }

        ConsoleColor IPrintablePendingChangesGroup.GetConsoleColor()
        {
            return ConsoleColor.Green;
        }

        ChangeTypes IPrintablePendingChangesGroup.GetAllowedChangeTypesInThisGroup()
        {
            // The flags are combined with bitwise OR, so the group also accepts private, copied
            // and ignored items as well as plainly added ones.
            return ChangeTypes.Private | ChangeTypes.Added | ChangeTypes.Copied | ChangeTypes.Ignored;
        }

        string[] IPrintablePendingChangesGroup.GetHeaders() { return headers; }
        /// <summary>
        /// Built once per instance when the object is created; its order must stay matched to the
        /// delegates in GetFieldLengths.
        /// </summary>
        string[] headers = new string[]
        {
            BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.StatColStatus),
            BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.StatColSize),
            BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.StatColLastmod),
            BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.StatColPath)
        };

        IList<StatusChangeInfo.GetFieldLength> IPrintablePendingChangesGroup.GetFieldLengths() {
            IList<StatusChangeInfo.GetFieldLength> d = new List<StatusChangeInfo.GetFieldLength>();
            // Each delegate returns the text length of one column for a change, in the same order
            // as the headers, so widths can be measured per column.
            d.Add(delegate (StatusChangeInfo change) { return change.TypeVerbose.Length; });
            d.Add(delegate (StatusChangeInfo change) { return change.PrintableSize.Length; });
            d.Add(delegate (StatusChangeInfo change) { return change.PrintableLastModified.Length; });
            d.Add(delegate (StatusChangeInfo change) { return change.Path.Length; });
            return d;
        }

        bool IPrintablePendingChangesGroup.IsEmpty()
        {
            return mChanges.Count == 0;
        }

        List<ChangeInfo> mChanges;
    }
}
