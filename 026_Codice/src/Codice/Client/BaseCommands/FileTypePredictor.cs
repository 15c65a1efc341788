/*
 * Guesses whether a file's content is binary by opening it and passing the stream and a pooled
 * 8192-byte buffer to BinaryStreamDetector. The buffer is returned to the pool and the elapsed
 * time is recorded on every path, including failures.
 */
using System;
using System.IO;

using Codice.Utils;
using Codice.Utils.Buffers;

namespace Codice.Client.BaseCommands
{
    static class FileTypePredictor
    {
        internal static bool IsBinary(string filePath)
        {
            int startMilliseconds = Environment.TickCount;
            byte[] bufferTaken = FlexibleBufferPool.Shared.TakeBufferUsingConfiguredWaitTime(BUFFER_SIZE);

            try
            {
                // FileShare.ReadWrite lets the file be read while other handles still have it open
                // for reading or writing.
                using (FileStream fileStream = File.Open(
                    filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return BinaryStreamDetector.IsBinary(fileStream, bufferTaken);
                }
            }
            catch
            {
                // Any exception while opening or reading, such as a missing file or a denied
                // access, makes the file count as binary.
                return true;
            }
            finally
            {
                FlexibleBufferPool.Shared.ReturnBuffer(bufferTaken);
                StatTimer.UpdateTimer(StatTimer.KnownTimers.timerIsBinaryTypePredictor,
                    startMilliseconds);
            }
        }

        const int BUFFER_SIZE = 8192;
    }
}
