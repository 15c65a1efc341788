/*
 * Output sink for commands, with normal and error writes, a settable Encoding, and Close.
 */
using System.Text;

namespace Codice.Client.Common
{
    public interface IConsolePrinter
    {
        void SetEncoding(Encoding encoding);

        void Write(string msg);

        void WriteLine(string msg);

        void WriteError(string msg);

        void WriteErrorLine(string msg);

        void Close();
    }
}
