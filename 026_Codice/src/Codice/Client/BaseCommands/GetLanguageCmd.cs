/*
 * Console command that prints the language from GetClientLanguage.ToUse in angle brackets, applies
 * it to BaseCommandsLocalization and returns 0.
 */
using Codice.Client.Common;

using Codice.CM.Common;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    public class GetLanguageCmd : BaseConsoleCmd
    {
        /// <summary>
        /// Description, usage and help are all empty, so this command supplies no help text.
        /// </summary>
        protected override string DoGetDescription()
        {
            return string.Empty;
        }

        protected override string DoGetUsage()
        {
            return string.Empty;
        }

        protected override string DoGetHelp()
        {
            return string.Empty;
        }

        public override int Execute(CommandLineArguments cla)
        {
            try
            {
                NotifyMessage(string.Format("<{0}>",
                    GetClientLanguage.ToUse()));
                BaseCommandsLocalization.SetLanguage(GetClientLanguage.ToUse());
                return 0;
            }
            catch (System.Exception e)
            {
                // On any exception, the localized exception message is printed and the exit code
                // is 1.
                NotifyMessage(string.Format("{0}",
                    Localization.GetCorrectExceptionMessage(e.Message)));
                return 1;
            }
        }
    }
}
