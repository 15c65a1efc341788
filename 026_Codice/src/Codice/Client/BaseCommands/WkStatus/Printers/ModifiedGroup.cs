/*
 * Describes the group of modified changes for the status printers: its list, its long and short
 * titles, its color, the change types it accepts, and four table columns. The headers and width
 * measurers for those columns must stay in matching order. The constructor keeps the given list
 * itself, not a copy.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    internal class ModifiedGroup : IPrintablePendingChangesGroup
    {
        public ModifiedGroup(
            List<ChangeInfo> changes)
        {
            mChanges = changes;
        }

        List<ChangeInfo> IPrintablePendingChangesGroup.GetChanges()
        {
            return mChanges;
        }

        /// <summary>
        /// Long title, printed by the legacy printer above the group when headers are requested.
        /// </summary>
        string IPrintablePendingChangesGroup.GetGroupDescription()
        {
            return BaseCommandsLocalization.
                GetString(BaseCommandsLocalization.Name.WorkspacestatusChGrp);
        }

        /// <summary>
        /// Short title, printed in the group's color above the table.
        /// </summary>
        string IPrintablePendingChangesGroup.GetShortGroupDescription()
        {
            return BaseCommandsLocalization.
                GetString(BaseCommandsLocalization.Name.Changed);
        }

        ConsoleColor IPrintablePendingChangesGroup.GetConsoleColor()
        {
            return ConsoleColor.Cyan;
        }

        ChangeTypes IPrintablePendingChangesGroup.GetAllowedChangeTypesInThisGroup()
        {
            return
                ChangeTypes.Changed |
                ChangeTypes.CheckedOut |
                ChangeTypes.Replaced;
        }

        /// <summary>
        /// Returns the same array on each call, built once per instance from localized strings, so
        /// a caller writing into it changes later results.
        /// </summary>
        string[] IPrintablePendingChangesGroup.GetHeaders()
        {
            return headers;
        }

        /// <summary>
        /// Provides one measurer per header, in the same order as the table printer's row arguments
        /// for this group: type text, size, last-modified and path. GetRowStringFormat asserts that
        /// the counts match.
        /// </summary>
        IList<StatusChangeInfo.GetFieldLength> IPrintablePendingChangesGroup.GetFieldLengths()
        {
            IList<StatusChangeInfo.GetFieldLength> fieldLengths =
                new List<StatusChangeInfo.GetFieldLength>();

            fieldLengths.Add(
                delegate(StatusChangeInfo change)
                {
                    return change.TypeVerbose.Length;
                });

            fieldLengths.Add(
                delegate(StatusChangeInfo change)
                {
                    return change.PrintableSize.Length;
                });

            fieldLengths.Add(
                delegate(StatusChangeInfo change)
                {
                    // The table printer pads date strings before measuring, so this length
                    // includes that padding.
                    return change.PrintableLastModified.Length;
                });

            fieldLengths.Add(
                delegate(StatusChangeInfo change)
                {
                    return change.Path.Length;
                });

            return fieldLengths;
        }

        bool IPrintablePendingChangesGroup.IsEmpty()
        {
            return mChanges.Count == 0;
        }

        string[] headers = new string[] { 
            BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.StatColStatus),
            BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.StatColSize),
            BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.StatColLastmod),
            BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.StatColPath)
        };

        List<ChangeInfo> mChanges;
    }
}
