/*
 * Immutable pair of a file extension and a UTC cutoff date, both set once in the constructor and
 * exposed as readonly fields.
 */
using System;

namespace Codice.CM.Common.Purge
{
    public struct PurgeFileTypeRequest
    {
        public readonly string Extension;
        public readonly DateTime BeforeDateUtc;

        public PurgeFileTypeRequest(string extension, DateTime beforeDateUtc)
        {
            Extension = extension;
            BeforeDateUtc = beforeDateUtc;
        }
    }
}
