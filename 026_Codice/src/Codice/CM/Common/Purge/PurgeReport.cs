/*
 * Plain data tree describing a purge. The report holds file types, each file type holds items by
 * path, and each item holds revisions, with every level carrying its own revision count and
 * storage size in bytes. Revisions also keep their changeset id, creation time, comment, branch
 * name and owner.
 */
using System;
using System.Collections.Generic;

namespace Codice.CM.Common.Purge
{
    public class PurgeReport
    {
        public class FileType
        {
            public string Extension;
            public int NumRevisions;
            public long StorageSizeInBytes;
            public List<Item> Items;
        }

        public class Item
        {
            public string Path;
            public int NumRevisions;
            public long StorageSizeInBytes;
            public List<Revision> Revisions;
        }

        public class Revision
        {
            public int Id;
            public long StorageSizeInBytes;

            public int ChangesetId;
            public DateTime CreationUtcTimeStamp;
            public string Comment;
            public string BranchName;
            public SEID Owner;
        }

        public Guid Id;
        public PurgeStatus Status;

        public string RepositoryName;
        public SEID Owner;
        public DateTime FinishedUtcTimeStamp;

        public List<FileType> FileTypes;
    }
}
