/*
 * Skips the rest of a request for an unsupported method by scanning the input for a marker byte
 * sequence followed by a 64-bit length. A sliding window holds the last marker-length bytes; when
 * it matches, the length that follows must equal the bytes consumed since the request began, minus
 * the marker and the length field, or the scan goes on. On a false match the length bytes are
 * queued and rescanned, and read buffering is stopped for the scan and restarted in a finally
 * block.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common.Serialization;
using Codice.LogWrapper;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public static class InputDiscarder
    {
        /// <summary>
        /// The marker searched for; its length sets the size of the sliding window.
        /// </summary>
        internal static byte[] DiscardSequence = new byte[] { 0x0A, 0x0D, 0x01, 0x00, 0x05, 0x0A, 0x0D, 0x01, 0x00, 0x05 };

        static readonly ILog mLog = LogManager.GetLogger("PlasticProto.ConnectionFromClient");

        public static void DiscardPending(
            PlasticBinaryReader reader, int requestStart)
        {
            try
            {
                StreamStack.StopReadBuffering(reader);

                Queue<byte> discardSeqRead = new Queue<byte>();

                // The window is primed with exactly one marker length of bytes before the first
                // comparison.
                for (int i = 0; i < DiscardSequence.Length; i++)
                    discardSeqRead.Enqueue(reader.ReadByte());

                Queue<byte> enqueuedRead = new Queue<byte>();

                while (true)
                {
                    if (SameSequence(DiscardSequence, discardSeqRead))
                    {
                        long bytesToDiscard = ReadInt64(reader, enqueuedRead);

                        // Example: requestStart 100 and 150 bytes read so far gives 150 - 100 - 10
                        // - 8 = 32, so a length field of 32 ends the scan.
                        long bytesToDiscardAbsolute = reader.GetReadBytes() - requestStart -
                            InputDiscarder.DiscardSequence.Length - sizeof(long);

                        if (bytesToDiscard == bytesToDiscardAbsolute)
                        {
                            mLog.InfoFormat(
                                "Discarded input from unsupported method call. Bytes to discard {0}",
                                bytesToDiscardAbsolute);
                            return;
                        }

                        // On a mismatch the eight length bytes are queued so the window slides
                        // over them too, since a real marker could begin inside them.
                        EnqueueBytes(enqueuedRead, bytesToDiscard);
                    }

                    // Slides the window by one byte, taking queued bytes before new bytes from the
                    // stream.
                    discardSeqRead.Dequeue();
                    discardSeqRead.Enqueue(ReadByte(reader, enqueuedRead));
                }
            }
            finally
            {
                StreamStack.StartReadBuffering(reader);
            }
        }

        /// <summary>
        /// Splits the value into its eight bytes in platform byte order, the same order ReadInt64
        /// uses to rebuild it.
        /// </summary>
        static void EnqueueBytes(Queue<byte> enqueuedRead, long bytesToEnqueue)
        {
            byte[] bytes = BitConverter.GetBytes(bytesToEnqueue);
            for (int i = 0; i < bytes.Length; i++)
                enqueuedRead.Enqueue(bytes[i]);
        }

        static byte ReadByte(PlasticBinaryReader reader, Queue<byte> queued)
        {
            if (queued.Count > 0)
            {
                return queued.Dequeue();
            }

            return reader.ReadByte();
        }

        /// <summary>
        /// Builds the length from queued bytes first and then stream bytes; with an empty queue it
        /// reads the value directly.
        /// </summary>
        static long ReadInt64(PlasticBinaryReader reader, Queue<byte> queued)
        {
            if (queued.Count == 0)
                return reader.ReadInt64();

            byte[] bytes = new byte[sizeof(long)];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (queued.Count > 0)
                {
                    bytes[i] = queued.Dequeue();
                    continue;
                }

                bytes[i] = reader.ReadByte();
            }
            return BitConverter.ToInt64(bytes, 0);
        }

        /// <summary>
        /// Compares position by position and returns at the first difference; the queue always
        /// holds as many bytes as the sequence.
        /// </summary>
        static bool SameSequence(byte[] sequence, Queue<byte> q)
        {
            byte[] qBytes = q.ToArray();

            bool bRes = true;
            for (int i = 0; i < sequence.Length; i++)
            {
                bRes &= (sequence[i] == qBytes[i]);

                if (!bRes)
                    return false;
            }

            return true;
        }
    }
}
