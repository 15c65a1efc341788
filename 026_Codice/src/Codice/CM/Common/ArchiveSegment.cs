/*
 * A serializable struct that pairs a RevId with a Segment number and a bLast flag.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public struct ArchiveSegment
    {
        public long RevId;
        public ulong Segment;
        public bool bLast;
    }
}
