/*
 * Sends output straight to the process console, with the error variants going to standard error.
 * Nothing is buffered, so Close has nothing to do.
 */
using System;
using System.Text;

namespace Codice.Client.Common
{
    public class ShellConsolePrinter : IConsolePrinter
    {
        public void SetEncoding(Encoding encoding)
        {
            if (mEncoding == encoding)
                return;

            mEncoding = encoding;
            // A null encoding restores the console encoding captured when this printer was
            // created.
            Console.OutputEncoding = mEncoding ?? mInitialConsoleEncoding;
        }

        public void Write(string msg)
        {
            Console.Write(msg);
        }

        public void WriteLine(string msg)
        {
            Console.WriteLine(msg);
        }

        public void WriteError(string msg)
        {
            Console.Error.Write(msg);
        }

        public void WriteErrorLine(string msg)
        {
            Console.Error.WriteLine(msg);
        }

        public void Close()
        {
        }

        Encoding mEncoding;
        readonly Encoding mInitialConsoleEncoding = Console.OutputEncoding;
    }
}
