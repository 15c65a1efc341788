/*
 * One group of pending changes for printing: its changes, long and short titles, color, allowed
 * change types, column headers and widths.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    public interface IPrintablePendingChangesGroup
    {
        List<ChangeInfo> GetChanges();
        string GetGroupDescription();
        string GetShortGroupDescription();
        ConsoleColor GetConsoleColor();
        ChangeTypes GetAllowedChangeTypesInThisGroup();
        string[] GetHeaders();
        IList<StatusChangeInfo.GetFieldLength> GetFieldLengths();
        bool IsEmpty();
    }
}
