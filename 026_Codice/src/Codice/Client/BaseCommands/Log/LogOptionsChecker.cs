/*
 * Returns true only when every bit of option is set; a zero option always passes.
 */
namespace Codice.Client.BaseCommands.Log
{
    internal static class LogOptionsChecker
    {
        internal static bool IsOptionEnabled(LogOptions option, LogOptions options)
        {
            return (options & option) == option;
        }
    }
}
