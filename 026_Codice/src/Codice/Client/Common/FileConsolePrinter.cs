/*
 * Buffers everything written through IConsolePrinter in memory and touches the disk only in Close.
 * Close writes the whole buffer to a GUID-named temporary file beside the target, then moves that
 * file over the target. Normal and error output share the one buffer, so they end up interleaved
 * in a single file in call order. If writing or moving fails, the temporary file is removed and
 * the exception is rethrown.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

using Codice.LogWrapper;

namespace Codice.Client.Common
{
    public class FileConsolePrinter : IConsolePrinter
    {
        public FileConsolePrinter(string outputFile)
        {
            mOutputFile = outputFile;
        }

        public void SetEncoding(Encoding encoding)
        {
            mEncoding = encoding;
        }

        public void Write(string msg)
        {
            mLog.Debug("Write: " + msg);
            mOutput.Append(msg);
        }

        public void WriteLine(string msg)
        {
            // Lines always end in a bare line feed, whatever the platform.
            mLog.Debug("WriteLine: " + msg);
            mOutput.Append(msg + "\n");
        }

        public void WriteError(string msg)
        {
            Write(msg);
        }

        public void WriteErrorLine(string msg)
        {
            WriteLine(msg);
        }

        public void Close()
        {
            string tmpOutputFile = GetTmpOutputFile();

            try
            {
                WriteOutputToTmpFile(tmpOutputFile);

                MoveTmpToOutputFile(tmpOutputFile);
            }
            catch
            {
                DeleteTmpFile(tmpOutputFile);
                throw;
            }
        }

        void DeleteTmpFile(string tmpOutputFile)
        {
            try
            {
                if (!File.Exists(tmpOutputFile))
                    return;

                File.Delete(tmpOutputFile);
            }
            catch (Exception ex)
            {
                mLog.DebugFormat("The tmp file {0} cannot be deleted. Error:{1}", tmpOutputFile, ex.Message);
            }
        }

        string GetTmpOutputFile()
        {
            // For a bare file name GetDirectoryName gives an empty string, and Path.Combine then
            // yields only the temp name, which resolves against the working directory.
            return Path.Combine(
                Path.GetDirectoryName(mOutputFile),
                "printer_" + Guid.NewGuid().ToString("N") + ".tmp");
        }

        void WriteOutputToTmpFile(string tmpFile)
        {
            StreamWriter writer = null;

            try
            {
                // Append mode has no effect here because the GUID-named file does not exist yet; a
                // null encoding leaves the StreamWriter default.
                if (mEncoding == null)
                    writer = new StreamWriter(tmpFile, true);
                else
                    writer = new StreamWriter(tmpFile, true, mEncoding);

                writer.Write(mOutput.ToString());

                writer.Flush();
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        void MoveTmpToOutputFile(string tmpFile)
        {
            // Up to five attempts to replace the target, deleting an existing target first because
            // File.Move fails when the destination exists. Failures wait 100, 200, 300 and 400 ms,
            // one second in total, and the fifth failure is rethrown so Close removes the temp
            // file.
            for (int i = 1; i <= MAX_RETRIES_TO_CREATE_RESULT; i++)
            {
                try
                {
                    if (File.Exists(mOutputFile))
                        File.Delete(mOutputFile);

                    File.Move(tmpFile, mOutputFile);
                    break;
                }
                catch (Exception ex)
                {
                    if (i == MAX_RETRIES_TO_CREATE_RESULT)
                        throw;

                    mLog.DebugFormat("Attempt {0} to create the output failed: {1}", i, ex.Message);

                    Thread.Sleep(100 * i);
                }
            }
        }

        string mOutputFile;
        StringBuilder mOutput = new StringBuilder();
        Encoding mEncoding = null;

        int MAX_RETRIES_TO_CREATE_RESULT = 5;

        static ILog mLog = LogManager.GetLogger("Shell");
    }
}
