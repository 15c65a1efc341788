/*
 * Splits a tool command line into a program and its argument string, honoring an optional leading
 * /nowindow or /window switch that overrides the no-window flag passed in. The constructor calls
 * Parse once for the first token and, when that token was a switch, once more on the remainder.
 */
namespace Codice.Client.BaseCommands
{
    public class ArgsParser
    {
        bool mNoWindow;
        string mProgram = string.Empty;
        string mArgs = string.Empty;

        public ArgsParser(string args, bool bNoWindow)
        {
            mNoWindow = bNoWindow;

            // Null or blank input leaves Program and Args empty and NoWindow as passed in.
            if (args == null || args.Trim() == string.Empty)
                return;

            string parsedArguments;
            string remainingString;

            Parse(args, out parsedArguments, out remainingString);

            // The switch match ignores case; any other first token is the program and the rest its
            // arguments.
            switch (parsedArguments.ToLower())
            {
                case "/nowindow":
                    mNoWindow = true;
                    break;
                case "/window":
                    mNoWindow = false;
                    break;
                default:
                    mProgram = parsedArguments;
                    mArgs = remainingString;
                    return;
            }

            if (remainingString.Trim() == string.Empty)
                return;

            Parse(remainingString, out parsedArguments, out remainingString);

            mProgram = parsedArguments;
            mArgs = remainingString;
        }

        /// <summary>
        /// Splits off the first token after trimming. When input starts with a double or single
        /// quote, the token runs to the next matching quote and the quotes are dropped: "C:\My
        /// Tool\x.exe" -a gives program C:\My Tool\x.exe and args -a. Unquoted, it ends at the
        /// first space: merge.exe a b gives merge.exe and a b.
        /// </summary>
        internal static void Parse(
            string input,
            out string program,
            out string args)
        {
            input = input.Trim();

            char sep = Separator;

            int iStart = 0;
            char currentChar = GetStartChar(input);
            if (Escaped(currentChar))
            {
                sep = currentChar;
                iStart = 1;
            }

            int idx = input.IndexOf(sep, 1);

            // With no separator after the first character, the whole trimmed input becomes the
            // program and args is empty.
            if (idx == -1)
            {
                program = input.ToString();
                args = string.Empty;
                return;
            }

            program = input.Substring(iStart, idx - iStart).Trim();
            args = input.Substring(idx + 1).Trim();
        }

        public string Program { get { return mProgram; } }

        public string Args { get { return mArgs; } }

        public bool NoWindow { get { return mNoWindow; } }

        static char GetStartChar(string args)
        {
            return args[0];
        }

        static bool Escaped(char c)
        {
            return (c == DoubleQuote || c == SingleQuote);
        }

        static char Separator = ' ';
        static char DoubleQuote = '\"';
        static char SingleQuote = '\'';
    }
}
