/*
 * Gets a comment from the user through an external editor. CreateComment writes the localized
 * explanation into a temporary file and lets the base class open it with the program keyed by
 * EDITOR. It deletes the file afterwards, even when that step fails. ProcessFileContent turns an
 * edited file into the comment text by dropping the '#' lines.
 */
using System.IO;
using System.Text;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    internal class CommentEditor : ExternalEditor
    {
        internal CommentEditor(ICmdNotifier notifier)
            : base(notifier)
        {
        }

        internal string CreateComment()
        {
            string file = Path.GetTempFileName();

            try
            {
                using (StreamWriter writer = new StreamWriter(file))
                {
                    writer.Write(
                        string.Format(BaseCommandsLocalization.GetString(
                           BaseCommandsLocalization.Name.CommentExplanation)));
                }

                return GetFromExternalProgram(EDITOR, file, false);
            }
            finally
            {
                BaseServices.DeleteTmpFile(file);
            }
        }

        protected override string ProcessFileContent(string commentsFile)
        {
            using (StreamReader file = new StreamReader(commentsFile))
            {
                StringBuilder result = new StringBuilder();

                string line = file.ReadLine();

                while (line != null)
                {
                    // Every line starting with '#' is skipped. AppendLine re-terminates each kept
                    // line, so a non-empty result ends with a newline.
                    if (!line.StartsWith("#"))
                        result.AppendLine(line);

                    line = file.ReadLine();
                }

                return result.ToString();
            }
        }

        /// <summary>
        /// This is the key passed to GetFromExternalProgram. It is a public, mutable static, so
        /// changing it affects every CommentEditor.
        /// </summary>
        public static string EDITOR = "PLASTICEDITOR";
    }
}
