/*
 * Reads a whole file or a given number of bytes from a stream into a pooled buffer and returns
 * them as a Base64 string.
 */
using System;
using System.IO;

using Codice.Utils.Buffers;

namespace Codice.Utils
{
    public static class ReadAsBase64String
    {
        public static string FromFile(string filePath)
        {
            using (FileStream fileStream = new FileStream(
                filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return FromStream(fileStream, (int)fileStream.Length);
            }
        }

        public static string FromStream(Stream stream, int bytes)
        {
            byte[] buffer = FlexibleBufferPool.Shared.TakeBufferUsingConfiguredWaitTime(bytes);
            try
            {
                // Only one Read call is made, so the stream must deliver every requested byte at
                // once; a shorter read throws.
                int bytesRead = stream.Read(buffer, 0, bytes);
                if (bytesRead < bytes)
                    throw new InvalidOperationException("Read less bytes than expected");

                // Only the first bytes entries are encoded, so any extra length in the pooled
                // buffer never reaches the output.
                return Convert.ToBase64String(buffer, 0, bytes);
            }
            finally
            {
                // The buffer goes back to the pool even when reading or encoding throws.
                FlexibleBufferPool.Shared.ReturnBuffer(buffer);
            }
        }
    }
}
