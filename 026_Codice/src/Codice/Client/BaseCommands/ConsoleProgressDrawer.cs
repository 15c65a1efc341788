using System;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Draws the progress of an update on one console line, overwriting it on each call; the
    /// last drawing ends the line.
    /// </summary>
    internal static class ConsoleProgressDrawer
    {
        internal static void UpdateProgress(string wkPath, UpdateNotifier updateNotifier)
        {
            string progress = UpdateProgressBuilder.GetProgress(wkPath, updateNotifier);

            if (string.IsNullOrEmpty(progress))
                return;

            Console.Write("\r" + progress);
        }

        internal static void EndProgress(string wkPath, UpdateNotifier updateNotifier)
        {
            UpdateProgress(wkPath, updateNotifier);
            Console.WriteLine();
        }
    }
}
