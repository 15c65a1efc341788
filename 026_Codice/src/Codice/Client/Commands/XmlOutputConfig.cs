/*
 * Output settings for XML: an encoding and an optional file path.
 */
using System.Text;

namespace Codice.Client.Commands
{
    public class XmlOutputConfig
    {
        public Encoding Encoding;
        public string OutputFile;

        /// <summary>
        /// True only when a non-empty output file path is set.
        /// </summary>
        public bool FlushToFile()
        {
            return !string.IsNullOrEmpty(OutputFile);
        }
    }
}
