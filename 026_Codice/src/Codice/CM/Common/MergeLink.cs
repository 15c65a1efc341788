/*
 * Serializable merge link given by source and destination changeset ids.
 */
using System;

using Codice.CM.Common.Merge;

namespace Codice.CM.Common
{
    [Serializable]
    public class MergeLink
    {
        public long SrcCsetId;
        public long DstCsetId;
    }
}
