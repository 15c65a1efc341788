namespace Codice.Client.Common
{
    /// <summary>
    /// This interface defines a way to read from the console. Should
    /// eventually be the place to differentiate between a custom cli console
    /// or maybe a gui console, if ever. Also allows to supply a custom console to 
    /// any command module as we're not using the console reads/writes directly.
    /// </summary>
    public interface IConsoleReader
    {
        string ReadLine();

        /// <summary>
        /// Lets an implementation check whether every supplied input has been read.
        /// </summary>
        void CheckInputsConsumed();

        void Close();
    }
}
