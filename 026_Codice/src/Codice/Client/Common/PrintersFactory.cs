/*
 * Chooses the console printer: a file printer when an output file is given, where the encoding
 * goes unused, otherwise a shell printer set to that encoding.
 */
namespace Codice.Client.Common
{
    public class PrintersFactory
    {
        public static IConsolePrinter GetConsolePrinter(
            string outputFile,
            System.Text.Encoding encoding)
        {
            if (outputFile != null)
                return new FileConsolePrinter(outputFile);

            ShellConsolePrinter printer = new ShellConsolePrinter();
            printer.SetEncoding(encoding);
            return printer;
        }
    }
}
