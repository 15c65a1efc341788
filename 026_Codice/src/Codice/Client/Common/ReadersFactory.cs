/*
 * Supplies line readers for command input: ReadersFactory picks a console reader or a file reader,
 * and each reader offers ReadLine, CheckInputsConsumed and Close. In shell mode on Windows, input
 * comes from the native standard input handle through a FileStream. Elsewhere ShellConsoleReader
 * uses Console.ReadLine, or its own StreamReader over standard input when an encoding is given.
 * FileConsoleReader returns answers from a file one line at a time, supports a persistent answer
 * that repeats from then on, and can check that the file held no unread input.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using Codice.Utils;
using Microsoft.Win32.SafeHandles;

namespace Codice.Client.Common
{
    public class ReadersFactory
    {
        public static IConsoleReader GetConsoleReaderForShellMode(Encoding encoding)
        {
            if (PlatformIdentifier.IsWindows())
                return new Win32NativeConsoleReader(encoding);

            return GetConsoleReader(encoding);
        }

        public static IConsoleReader GetConsoleReader(Encoding encoding)
        {
            return new ShellConsoleReader(encoding);
        }

        public static IConsoleReader GetFileInputReader(string inputFile, Encoding encoding)
        {
            return new FileConsoleReader(inputFile, encoding);
        }
    }

    public class Win32NativeConsoleReader : IConsoleReader
    {
        public Win32NativeConsoleReader(Encoding encoding)
        {
            // A null encoding leaves Console.InputEncoding as it is, and BuildReader then lets
            // StreamReader use its default encoding.
            if (encoding != null)
                Console.InputEncoding = encoding;

            // Passing false means the SafeFileHandle does not own the handle, so closing the
            // reader does not release the process's standard input handle.
            SafeFileHandle stdin_handle = new SafeFileHandle(GetStdHandle(STD_INPUT_HANDLE), false);
            FileStream nativeConsole = new FileStream(stdin_handle, FileAccess.Read);

            mReader = BuildReader(nativeConsole, encoding);
        }

        public string ReadLine()
        {
            return mReader.ReadLine();
        }

        public void CheckInputsConsumed()
        {
        }

        public void Close()
        {
            mReader.Close();
        }
    
        StreamReader BuildReader(FileStream nativeConsoleStream, Encoding encoding)
        {
            if (encoding == null)
                return new StreamReader(nativeConsoleStream);
            return new StreamReader(nativeConsoleStream, encoding);
        }

        const int STD_INPUT_HANDLE = -10;
        StreamReader mReader;

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr GetStdHandle(int nStdHandle);
    }

    public class ShellConsoleReader : IConsoleReader
    {
        public ShellConsoleReader(Encoding encoding)
        {
            mEncoding = encoding;
            if (mEncoding != null)
                Console.InputEncoding = mEncoding;
        }

        public string ReadLine()
        {
            // Without an encoding, Console.ReadLine is used directly. With one, a StreamReader is
            // created on the first read and reused, so text it has already buffered is not lost
            // between calls.
            if (mEncoding == null)
                return Console.ReadLine();

            if (mReader == null)
                 mReader = new StreamReader(Console.OpenStandardInput(), mEncoding);

            return mReader.ReadLine();
        }

        public void CheckInputsConsumed()
        {
        }

        /// <summary>
        /// Close does nothing here, so any standard input stream opened in ReadLine stays open.
        /// </summary>
        public void Close()
        {
        }

        Encoding mEncoding;
        TextReader mReader;
    }

    public class FileConsoleReader : IConsoleReader
    {
        internal FileConsoleReader(
            string inputFile, Encoding encoding)
        {
            mInputFile = inputFile;
            mEncoding = encoding;
        }

        public void CheckInputsConsumed()
        {
            // If nothing has been read yet and the file is absent, there is nothing to check; if
            // the file exists, it is opened now and its whole content counts as unread.
            if (mReader == null)
            {
                if (!File.Exists(mInputFile))
                    return;

                mReader = OpenStreamReader();
            }

            string remaining = mReader.ReadToEnd();

            // Only an empty rest passes: a file "a\n\n" read once leaves "\n" and throws.
            if (string.IsNullOrEmpty(remaining))
                return;

            throw new System.Exception(
                string.Format("The following input was not consumed: '{0}'.",
                              remaining));
        }

        public void Close()
        {
            // If no line was ever read, no file was opened, so there is nothing to close.
            if (mReader == null)
                return;

            mReader.Close();
        }

        public string ReadLine()
        {
            // Once a persistent line has been seen, every later call returns its value without
            // reading the file again.
            if (mPersistentInput != null)
                return mPersistentInput;

            if (mReader == null)
            {
                mReader = OpenStreamReader();
            }

            string line = mReader.ReadLine();

            // Running out of lines is an error rather than a null return.
            if (line == null)
            {
                throw new Exception("More inputs than the expected ones are required.");
            }

            // The key must start the line exactly: "@PERSISTENT_INPUT=yes" returns "yes" now and
            // on every later call.
            if (!line.StartsWith(PERSISTENT_INPUT_KEY))
                return line;

            mPersistentInput = line.Substring(PERSISTENT_INPUT_KEY.Length);

            return mPersistentInput;
        }

        TextReader OpenStreamReader()
        {
            if (mEncoding == null)
            {
                return new StreamReader(mInputFile);
            }

            return new StreamReader(mInputFile, mEncoding);
        }

        const string PERSISTENT_INPUT_KEY = "@PERSISTENT_INPUT=";
        string mInputFile;
        Encoding mEncoding;
        TextReader mReader = null;
        string mPersistentInput = null;
    }
}
