using System;
using System.Text;

namespace Codice.Utils
{
    /// <summary>
    /// Console input and layout helpers for the command line.
    /// </summary>
    public static class ConsoleUtils
    {
        /// <summary>
        /// Reads a line without echoing it; Backspace removes the last character. When the input
        /// is redirected, the line is read as it comes.
        /// </summary>
        public static string ReadPassword()
        {
            if (Console.IsInputRedirected)
                return Console.ReadLine();

            StringBuilder password = new StringBuilder();

            while (true)
            {
                ConsoleKeyInfo key = Console.ReadKey(true);

                if (key.Key == ConsoleKey.Enter)
                    break;

                if (key.Key == ConsoleKey.Backspace)
                {
                    if (password.Length > 0)
                        password.Length--;
                    continue;
                }

                if (key.KeyChar != '\0')
                    password.Append(key.KeyChar);
            }

            Console.WriteLine();
            return password.ToString();
        }

        /// <summary>
        /// The console width less the given margin; DEFAULT_WIDTH less the margin when there is
        /// no console window (output redirected).
        /// </summary>
        public static int GetMaxConsoleWidth(int margin)
        {
            int width = DEFAULT_WIDTH;

            try
            {
                if (!Console.IsOutputRedirected && Console.WindowWidth > 0)
                    width = Console.WindowWidth;
            }
            catch (System.IO.IOException)
            {
            }

            return Math.Max(1, width - margin);
        }

        const int DEFAULT_WIDTH = 80;
    }
}
