/*
 * Prompts at the console for a server address until one is both well formed and answers a query
 * for its security working mode, or until the user declines to retry. The two checks run in order:
 * CmConnection validates the text, then the server is contacted. Each failure prints a localized
 * error and asks whether to retry, defaulting to yes.
 */
using Codice.CM.Common;
using Codice.CM.ConfigureHelper;
using Codice.Client.Commands;
using Codice.Client.Common;
using PlasticPipe;

namespace Codice.Client.BaseCommands
{
    public static class TryGetRepositoryServerFromCli
    {
        public static bool TryGet(
            ICmdNotifier notifier,
            PlasticServer suggestedServer,
            IConsoleReader consoleReader,
            out PlasticServer plasticServer,
            out SEIDWorkingMode seidWorkingMode)
        {
            // These values are returned when the user gives up before any server is parsed: an
            // Invalid server and NameWorkingMode.
            plasticServer = PlasticServer.Invalid;
            seidWorkingMode = SEIDWorkingMode.NameWorkingMode;

            while (true)
            {
                // With a valid suggestion, the prompt shows its URL as a hint.
                string prompt = (suggestedServer != PlasticServer.Invalid) ?
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdProfileEnterServerAddressHint,
                        suggestedServer.OriginalUrl) :
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdProfileEnterServerAddress);

                string serverAsTyped = ConfigureHelper.GetValue(
                    prompt,
                    suggestedServer != PlasticServer.Invalid,
                    false,
                    consoleReader);

                serverAsTyped = serverAsTyped.Trim();

                // Input is trimmed first, and empty input takes the suggested server's URL.
                if (string.IsNullOrEmpty(serverAsTyped))
                    serverAsTyped = suggestedServer.OriginalUrl;

                if (!CmConnection.Get().IsValidServer(serverAsTyped))
                {
                    string error = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdProfileServerFormatNotValid,
                        serverAsTyped);

                    string retry = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdProfileRetry);

                    notifier.NotifyError(error);

                    if (!ConfigureHelper.GetYesOrNoAnswer(retry, true, consoleReader))
                        return false;

                    continue;
                }

                plasticServer = CmConnection.Get().GetBuildPlasticServer().FromString(serverAsTyped);

                // If the user stops after this failure, plasticServer keeps the parsed value while
                // the method returns false.
                if (!TryGetSEIDWorkingMode(plasticServer, out seidWorkingMode))
                {
                    string error = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ConfigureClientErrorServerNotAvailable,
                        serverAsTyped);

                    string retry = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdProfileRetry);

                    notifier.NotifyError(error);

                    if (!ConfigureHelper.GetYesOrNoAnswer(retry, true, consoleReader))
                        return false;

                    continue;
                }

                return true;
            }
        }

        /// <summary>
        /// Any exception from the working mode query counts as an unavailable server and sets
        /// NameWorkingMode.
        /// </summary>
        static bool TryGetSEIDWorkingMode(
            PlasticServer plasticServer,
            out SEIDWorkingMode workingMode)
        {
            try
            {
                workingMode = CmConnection.Get().GetServerSecurityWorkingMode(plasticServer.OriginalUrl);
                return true;
            }
            catch
            {
                workingMode = SEIDWorkingMode.NameWorkingMode;
                return false;
            }
        }
    }
}
