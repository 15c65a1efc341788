/*
 * Base progress data with a text and a Cancel flag; the parameterless constructor sets the text to
 * empty rather than null, while the other keeps whatever is passed.
 */
namespace Codice.Client.Commands
{
    public class ProgressEventArgs
    {
        public string ProgressText;
        public bool Cancel;

        public ProgressEventArgs()
        {
            ProgressText = string.Empty;
        }

        public ProgressEventArgs(string progressText)
        {
            ProgressText = progressText;
        }
    }
}
