using System.IO;
using System.Text;

namespace Codice.Client.BaseCommands.BranchExplorer.Layout
{
    /// <summary>
    /// Writes a branch explorer layout to a text file, one line at a time.
    /// </summary>
    public class LayoutPrinter
    {
        public LayoutPrinter(string filename)
        {
            mWriter = new StreamWriter(filename, false, Encoding.UTF8);
        }

        public void WriteLine(string line)
        {
            mWriter.WriteLine(line);
        }

        public void Close()
        {
            mWriter.Close();
        }

        readonly StreamWriter mWriter;
    }
}
