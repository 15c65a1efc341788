/*
 * Opens files either with their default application or with a chosen executable, with separate
 * handling per platform. Windows uses shell execute. macOS runs the open command with quoted
 * arguments. Other platforms call Process.Start. Setting IsUnitTesting makes every open a no-op.
 * GetOpenFileWithProcessInfo builds the program name and argument string that OpenFileWith
 * launches.
 */
using System;
using System.Diagnostics;
using System.IO;

using Codice.Utils;
using Codice.Client.Common;

namespace PlasticGui.WorkspaceWindow.Items
{
    public class OpenOperation
    {
        /// <summary>
        /// When true, OpenFile and OpenFileWith return before any process is started.
        /// </summary>
        public static bool IsUnitTesting { get; set; }

        public static void Open(System.Collections.Generic.List<string> files)
        {
            foreach (string path in files)
                OpenFile(path);
        }

        public static void OpenWith(string exePath, System.Collections.Generic.List<string> files)
        {
            // A null or empty executable opens nothing, even when files are given.
            if (string.IsNullOrEmpty(exePath))
                return;

            foreach (string path in files)
                OpenFileWith(exePath, path);
        }

        public static void OpenFile(string path)
        {
            if (path == null)
                return;

            if (IsUnitTesting)
                return;

            if (PlatformIdentifier.IsWindows())
            {
                // A network path is converted to a local one before launching on Windows.
                path = Codice.Client.BaseCommands.ConvertNetworkPathToLocalPath.
                   ConvertIfNeeded(path);

                Process process = new Process();
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(path);
                process.StartInfo.FileName = path;
                process.StartInfo.UseShellExecute = true;
                process.Start();

                return;
            }

            // Platforms other than Windows and macOS start the path directly.
            if (!PlatformIdentifier.IsMac())
            {
                Process.Start(path);
                return;
            }

            Process proc = new Process ();
            proc.StartInfo.WorkingDirectory = Path.GetDirectoryName(path);
            proc.StartInfo.FileName = FILE_NAME;
            // Quotes inside the path are escaped so the path stays a single quoted argument.
            proc.StartInfo.Arguments = string.Format(OPEN_FILE_FORMAT, EscapeQuotes(path));
            proc.StartInfo.RedirectStandardError = true;
            proc.StartInfo.UseShellExecute = false;
            // MONO_PATH is set to empty in the child's environment only, so the launched program
            // does not inherit this process's value.
            proc.StartInfo.EnvironmentVariables["MONO_PATH"] = string.Empty;
            proc.Start();

            // Standard error is read to the end before WaitForExit, so a full pipe cannot block
            // the child while this thread waits. Any error output is shown as a warning.
            string stdError = proc.StandardError.ReadToEnd();
            proc.WaitForExit();

            if (!string.IsNullOrEmpty(stdError))
                GuiMessage.ShowWarning(stdError);
        }

        internal static void OpenFileWith(string exePath, string path)
        {
            if (exePath == null ||
                path == null)
                return;

            if (IsUnitTesting)
                return;

            string processFileName;
            string processArguments;

            // For example, on macOS with exe "/Apps/X.app" and path "/a/b.txt", this gives the
            // program "open" and the arguments -a "/Apps/X.app" "/a/b.txt". Elsewhere it gives the
            // exe and the argument "/a/b.txt" in quotes.
            GetOpenFileWithProcessInfo(exePath, path,
                out processFileName, out processArguments);

            if (PlatformIdentifier.IsWindows())
            {
                Process process = new Process();
                process.StartInfo.FileName = processFileName;
                process.StartInfo.Arguments = processArguments;
                process.StartInfo.UseShellExecute = true;
                process.Start();
                return;
            }

            // On non-Windows platforms the program and arguments from GetOpenFileWithProcessInfo
            // are passed straight to Process.Start.
            Process.Start(processFileName, processArguments);
        }

        public static void GetOpenFileWithProcessInfo(
            string exePath, string path,
            out string processFileName, out string processArguments)
        {
            // On macOS the executable becomes an -a argument to open, not the program that is
            // launched.
            if (PlatformIdentifier.IsMac())
            {
                processFileName = FILE_NAME;
                processArguments = string.Format(
                    OPEN_FILE_WITH_FORMAT_MACOS, EscapeQuotes(exePath), EscapeQuotes(path));
                return;
            }

            processFileName = exePath;
            processArguments = string.Format(OPEN_FILE_FORMAT, EscapeQuotes(path));
        }

        static string EscapeQuotes(string value)
        {
            if (value == null)
                return value;

            // Each double quote is prefixed with a backslash, so a"b becomes a\"b. A null value is
            // returned unchanged.
            return value.Replace("\"", "\\\"");
        }

        const string FILE_NAME = "open";
        const string OPEN_FILE_FORMAT = "\"{0}\"";
        const string OPEN_FILE_WITH_FORMAT_MACOS = "-a \"{0}\" \"{1}\"";
    }
}
