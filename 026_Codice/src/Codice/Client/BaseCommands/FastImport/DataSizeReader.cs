/*
 * Parses a "data <size>" header; for example, "data 23" stores 23 for GetSize. It returns false
 * when the current line is not a data command or the size fails to parse, logging the parse
 * failure and keeping the previously stored size, and it does not read the bytes that follow.
 */
using System;


using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.FastImport
{
    internal class DataSizeReader
    {
        internal bool Process(ImportFileReader reader)
        {
            if (!reader.GetCurrentLine().StartsWith("data"))
                return false;

            string strGitCommand = reader.GetCurrentLine();

            //data 9\n
            //data <size>\n
            //<size bytes>\n

            string strSize =
                strGitCommand.Substring("data ".Length);

            int iSize = 0;

            try
            {
                // Surrounding whitespace is trimmed, so "data  9 " still yields 9.
                iSize = int.Parse(strSize.Trim());
            }
            catch (Exception)
            {
                mLog.ErrorFormat(
                    "Error parsing data size. Command is: {0}",
                    strGitCommand);

                return false;
            }

            mLastSizeRead = iSize;

            return true;
        }

        internal int GetSize()
        {
            return mLastSizeRead;
        }

        int mLastSizeRead;
        static readonly ILog mLog = LogManager.GetLogger("fast-import");
    }
}
