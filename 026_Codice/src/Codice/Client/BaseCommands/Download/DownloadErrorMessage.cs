/*
 * Builds the error text stored on a download info: the localized exception message, followed by a
 * space and the stack trace when the client config asks for stack dumps.
 */
using Codice.CM.Common;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Download
{
    internal static class DownloadErrorMessage
    {
        internal static string GetFromException(System.Exception ex)
        {
            string errorMessage = Localization.GetCorrectExceptionMessage(ex.Message);

            if (!ClientConfig.Get().DumpStackTrace())
                return errorMessage;

            return errorMessage + " " + ex.StackTrace;
        }
    }
}
