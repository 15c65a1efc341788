/*
 * Splits a configured tool command line into a program and its arguments, and joins them back with
 * the program quoted. It also checks whether a tool path exists, falling back to /usr/bin except
 * on macOS. File existence goes through IExistFile, which ExistFile implements with File.Exists,
 * so the check can be replaced.
 */
using System;
using System.IO;

using Codice.Utils;

namespace PlasticGui.PreferencesWindow
{
    public class ToolCommand
    {
        public string Program
        {
            get { return mProgram; }
            set { mProgram = value; }
        }

        public string Arguments
        {
            get { return mArguments; }
            set { mArguments = value; }
        }

        public ToolCommand()
        {
            mProgram = string.Empty;
            mArguments = string.Empty;
        }

        string mProgram;
        string mArguments;
    }

    public static class ToolCommandParser
    {
        /// <summary>
        /// If the trimmed text starts with a double or single quote, the program ends at the
        /// matching quote; otherwise it ends at the first space. For example, '"C:\Tools\diff.exe"
        /// -a b' gives the program C:\Tools\diff.exe and the arguments "-a b".
        /// </summary>
        public static ToolCommand GetToolCommand(string args)
        {
            ToolCommand result = new ToolCommand();

            if (string.IsNullOrEmpty(args))
                return result;

            args = args.Trim();

            if (args.Length == 0)
                return result;

            char separator = ' ';
            int startIndex = 0;

            char startChar = GetStartChar(args);
            if (Escaped(startChar))
            {
                separator = startChar;
                startIndex = 1;
            }

            // The search starts at index 1 so that an opening quote is not taken as its own
            // closing quote.
            int sepIndex = args.IndexOf(separator, 1);

            // With no separator, the whole trimmed text becomes the program, including any
            // unmatched opening quote.
            if (sepIndex == -1)
            {
                result.Program = args;
                return result;
            }

            result.Program = args.Substring(startIndex, sepIndex - startIndex).Trim();
            result.Arguments = args.Substring(sepIndex + 1).Trim();

            return result;
        }

        /// <summary>
        /// The reverse of the parser. When options are empty, Trim drops the trailing space, so
        /// ("meld", "") gives "meld" in quotes.
        /// </summary>
        public static string GetToolCommand(string command, string options)
        {
            if (string.IsNullOrEmpty(command))
                return string.Empty;

            return string.Format("\"{0}\" {1}", command, options).Trim();
        }

        public static bool IsValidToolPath(IExistFile existFile, string command)
        {
            // check the plain first command.
            if (existFile.ForPath(command))
                return true;

            if (PlatformIdentifier.IsMac())
                return false;

            // try prefixing with the standard unix path for executables.
            return existFile.ForPath(Path.Combine(USR_BIN_DIR, command));
        }

        static char GetStartChar(string args)
        {
            return args[0];
        }

        static bool Escaped(char c)
        {
            return c == '\"' || c == '\'';
        }

        const string USR_BIN_DIR = "/usr/bin";

        public interface IExistFile
        {
            bool ForPath(string path);
        }
    }

    public class ExistFile : ToolCommandParser.IExistFile
    {
        bool ToolCommandParser.IExistFile.ForPath(string filePath)
        {
            return File.Exists(filePath);
        }
    }
}
