using System;
using System.Diagnostics;
using System.IO;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Lets the user edit a text file in the editor an environment variable names (vi, or
    /// notepad on Windows, when it is not set) and reads the result back.
    /// </summary>
    internal abstract class ExternalEditor
    {
        protected ExternalEditor(ICmdNotifier notifier)
        {
            mCmdNotifier = notifier;
        }

        protected abstract string ProcessFileContent(string path);

        /// <summary>
        /// Returns null when bNullIfUnchanged is set and the user saved no changes.
        /// </summary>
        protected string GetFromExternalProgram(
            string editorVariable, string file, bool bNullIfUnchanged)
        {
            string before = File.ReadAllText(file);

            using (Process editor = Process.Start(GetEditor(editorVariable), "\"" + file + "\""))
                editor.WaitForExit();

            if (bNullIfUnchanged && File.ReadAllText(file) == before)
                return null;

            return ProcessFileContent(file);
        }

        static string GetEditor(string editorVariable)
        {
            string editor = Environment.GetEnvironmentVariable(editorVariable);

            if (!string.IsNullOrEmpty(editor))
                return editor;

            return Path.DirectorySeparatorChar == '\\' ? "notepad" : "vi";
        }

        protected readonly ICmdNotifier mCmdNotifier;
    }
}
