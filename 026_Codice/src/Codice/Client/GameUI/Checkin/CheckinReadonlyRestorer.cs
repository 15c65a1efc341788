/*
 * After a checkin, sets the read-only attribute again on the files confirmed in the given mounts,
 * through the ReadOnlySetter. Nothing happens when no setter is given or when the setter reports
 * the whole workspace as writable. Errors are logged and never thrown. A failure on one file is
 * logged and the loop goes on to the next file, while a failure gathering the paths ends the whole
 * pass.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Client.BaseCommands;

namespace Codice.Client.GameUI.Checkin
{
    internal static class CheckinReadonlyRestorer
    {
        internal static void RestoreReadOnly(
            WorkspaceInfo wkInfo,
            CheckinChangesFinder localChgFinder,
            ConfirmedMounts confirmedMounts,
            ReadOnlySetter readonlySetter)
        {
            // A null setter makes the call a no-op.
            if (readonlySetter == null)
                return;

            try
            {
                if (readonlySetter.IsAllWorkspaceWritable())
                    return;

                List<string> confirmedFiles = localChgFinder.GetConfirmedFilePaths(
                    wkInfo.ClientPath,
                    confirmedMounts);

                // Each file has its own try/catch, so one failing file does not stop the rest.
                foreach (string file in confirmedFiles)
                    TrySetReadonlyAttribute(file, readonlySetter);          
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("Error setting the read only protection. Error: {0}", ex.Message);
                mLog.DebugFormat("StackTrace: {0}", ex.StackTrace);
            }
        }

        static void TrySetReadonlyAttribute(
            string file, ReadOnlySetter readonlySetter)
        {
            try
            {
                readonlySetter.SetReadOnlyAttributes(file);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat(
                    "Error setting the read only protection to '{0}'. Error: {1}", 
                    file,
                    ex.Message);
                mLog.DebugFormat("StackTrace: {0}", ex.StackTrace);
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("Checkin");
    }
}
