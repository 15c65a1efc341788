/*
 * Orders SizeBufferPool instances by ascending Size; the shared Default instance sorts pool
 * listings for config and stats output.
 */
using System;

namespace Codice.Utils.Buffers
{
    public class SizeBufferPoolSizeSorter : System.Collections.Generic.IComparer<SizeBufferPool>
    {
        public int Compare(SizeBufferPool x, SizeBufferPool y)
        {
            return x.Size.CompareTo(y.Size);
        }

        public static SizeBufferPoolSizeSorter Default = new SizeBufferPoolSizeSorter();
    }
}
