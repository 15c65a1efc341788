/*
 * Describes the group of moved changes for the status printers. It mirrors the modified group but
 * replaces the last-modified column with similarity and shows old and new locations together in
 * the path column. The legacy and table printers test for this exact type to choose the moved row
 * layout.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    internal class MovedGroup : IPrintablePendingChangesGroup
    {
        public MovedGroup(
            List<ChangeInfo> changes)
        {
            mChanges = changes;
        }

        bool IPrintablePendingChangesGroup.IsEmpty()
        {
            return mChanges.Count == 0;
        }

        List<ChangeInfo> IPrintablePendingChangesGroup.GetChanges()
        {
            return mChanges;
        }

        string IPrintablePendingChangesGroup.GetGroupDescription()
        {
            return BaseCommandsLocalization.
                GetString(BaseCommandsLocalization.Name.WorkspacestatusMvGrp);
        }

        string IPrintablePendingChangesGroup.GetShortGroupDescription()
        {
            return BaseCommandsLocalization.
                GetString(BaseCommandsLocalization.Name.Moved);
        }

        ConsoleColor IPrintablePendingChangesGroup.GetConsoleColor()
        {
            return ConsoleColor.Magenta;
        }

        ChangeTypes IPrintablePendingChangesGroup.GetAllowedChangeTypesInThisGroup()
        {
            return
                ChangeTypes.LocallyMoved |
                ChangeTypes.Moved;
        }

        /// <summary>
        /// Builds a fresh array on each call, so callers may change it without affecting later
        /// calls.
        /// </summary>
        string[] IPrintablePendingChangesGroup.GetHeaders()
        {
            return new string[] { 
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.StatColStatus),
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.StatColSize),
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.StatColSimilarity),
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.StatColPath)
            };
        }

        /// <summary>
        /// The order must match the moved row in the table printer: type text, size, similarity,
        /// moved path.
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
                    // Similarity is empty unless the change type is exactly LocallyMoved, so this
                    // column can be as narrow as its header.
                    return change.Similarity.Length;
                });

            fieldLengths.Add(
                delegate(StatusChangeInfo change)
                {
                    // Measures the combined old-to-new string with any merge text, since that is
                    // what the path column prints.
                    return change.PrintableMovedPath.Length;
                });

            return fieldLengths;
        }

        List<ChangeInfo> mChanges;
    }
}
