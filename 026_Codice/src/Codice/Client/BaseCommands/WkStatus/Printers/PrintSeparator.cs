/*
 * Emits an empty raw message to separate blocks of status output.
 */
namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    internal static class PrintSeparator
    {
        internal static void Print(Commands.ICmdNotifier notifier)
        {
            notifier.NotifyRawMessage(string.Empty);
        }
    }
}
