/*
 * Picks help text for a command that has sub-commands. A resolved sub-command answers for itself;
 * otherwise the parent's defaults are joined by plain concatenation with no separator, so usage is
 * description plus usage, and help is description plus usage plus help.
 */
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    class SubCommandHelpBuilder
    {
        internal static string GetDescription(
            BaseConsoleCmd subCommand, CommandLineArguments cla,
            string defaultDescription)
        {
            if (subCommand != null)
                return subCommand.GetDescription(cla);

            return defaultDescription;
        }

        internal static string GetUsage(
            BaseConsoleCmd subCommand, CommandLineArguments cla,
            string defaultDescription, string defaultUsage)
        {
            if (subCommand != null)
                return subCommand.GetUsage(cla);

            return defaultDescription + defaultUsage;
        }

        internal static string GetHelp(
            BaseConsoleCmd subCommand, CommandLineArguments cla,
            string defaultDescription, string defaultUsage, string defaultHelp)
        {
            if (subCommand != null)
                return subCommand.GetHelp(cla);

            // Each fallback level extends the one before it, so the fallback help always begins
            // with the same text as the fallback usage.
            return defaultDescription + defaultUsage + defaultHelp;
        }
    }
}
