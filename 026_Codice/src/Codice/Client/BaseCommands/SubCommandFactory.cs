/*
 * Builds a sub-command through a delegate the caller supplies and, when one results, gives it the
 * parent's console printer and reader, so its output and prompts go through the same console. A
 * null argument set, or a null from the delegate, yields null.
 */
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    internal static class SubCommandFactory
    {
        internal delegate BaseConsoleCmd CreateSubCommand(
            CommandLineArguments cla);

        internal static BaseConsoleCmd GetSubCommand(
            CommandLineArguments cla,
            BaseConsoleCmd parentCommand,
            CreateSubCommand createSubCommand)
        {
            if (cla == null)
                return null;

            BaseConsoleCmd result = createSubCommand(cla);

            if (result == null)
                return null;

            result.CopyConsolePrinter(parentCommand);
            result.CopyConsoleReader(parentCommand);
            return result;
        }
    }
}
