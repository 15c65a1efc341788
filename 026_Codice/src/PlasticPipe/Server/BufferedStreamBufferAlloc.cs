/*
 * Allocates or releases the buffer of a PlasticBufferedStream found inside a StreamStack, so
 * callers can pass any Stream. When the stream is not a StreamStack, or the stack holds no
 * PlasticBufferedStream, EnsureAlloc and EnsureFree both return without doing anything.
 */
using System.IO;

using Codice.Utils;

namespace PlasticPipe.Server
{
    internal static class BufferedStreamBufferAlloc
    {
        internal static void EnsureAlloc(Stream st)
        {
            PlasticBufferedStream buffered = Get(st);
            if (buffered == null)
                return;

            buffered.EnsureBufferAllocated();
        }

        internal static void EnsureFree(Stream st)
        {
            PlasticBufferedStream buffered = Get(st);
            if (buffered == null)
                return;

            buffered.EnsureBufferReleased();
        }

        static PlasticBufferedStream Get(Stream st)
        {
            StreamStack stack = st as StreamStack;
            if (stack == null)
                return null;

            return stack.GetStream(typeof(PlasticBufferedStream)) as PlasticBufferedStream;
        }
    }
}
