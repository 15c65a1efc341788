namespace Codice.Client.Common
{
    /// <summary>
    /// Represents a command in the system. Commands can be built and instantiated
    /// through a <see cref="ICommandFactory"/>
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// Returns an int result code.
        /// </summary>
        int Execute(CommandLineArguments cla);
        string GetDescription(CommandLineArguments cla);
        string GetUsage(CommandLineArguments cla);
        string GetHelp(CommandLineArguments cla);
        /// <summary>
        /// Output and input are injected, so commands do not use the console directly.
        /// </summary>
        void SetConsolePrinter(IConsolePrinter printer);
        void SetConsoleReader(IConsoleReader reader);
    }
}
