/*
 * Writes a changelist header through the notifier: a readable "Changelist: name:description" line
 * plus a CHLIST key with the name and description as separate values.
 */
namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    internal static class PrintChangeListHeader
    {
        internal static void Print(
            Changelist.ChangeList changelist, Commands.ICmdNotifier notifier)
        {
            string changeListInfo = 
                "Changelist: " + changelist.ChangeListInfo.Name + ":" + changelist.ChangeListInfo.Description;
            notifier.NotifyRawMessage(
                changeListInfo, 
                "CHLIST", changelist.ChangeListInfo.Name, changelist.ChangeListInfo.Description);
        }
    }
}
