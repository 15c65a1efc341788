/*
 * Plain data holders for purge history. Each entry records a repository, a status, an owner, three
 * UTC timestamps and a size and revision count per extension. The result wraps a list of entries
 * together with Start, Limit and Total integers.
 */
using System;
using System.Collections.Generic;


namespace Codice.CM.Common.Purge
{
    public class PurgeHistoryEntry
    {
        public class FileType
        {
            public string Extension;
            public long StorageSizeInBytes;
            public int NumRevisions;
        }

        public Guid Id;
        public string RepositoryName;

        public PurgeStatus Status;
        public SEID Owner;
        public DateTime CalculationUtcTimeStamp;
        public DateTime StartUtcTimeStamp;
        public DateTime EndUtcTimeStamp;
        public List<FileType> FileTypes;
    }

    public class PurgeHistoryResult
    {
        public int Start;
        public int Limit;
        public int Total;
        public List<PurgeHistoryEntry> History;
    }
}
