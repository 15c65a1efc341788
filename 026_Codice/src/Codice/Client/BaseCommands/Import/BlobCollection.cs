/*
 * Indexes blobs by their mark. The constructor always registers a zero-size placeholder under
 * NO_DATA_BLOB (-1), so that mark exists before any real blob is added. Adding a blob whose mark
 * is already present logs a warning and keeps the first blob.
 */
using System.Collections.Generic;

using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Import
{
    class BlobCollection
    {
        internal const int NO_DATA_BLOB = -1;

        internal BlobCollection()
        {
            mBlobs = new Dictionary<long, Blob>();
            AddEmptyBlob();
        }

        internal void AddBlob(Blob b)
        {
            if (mBlobs.ContainsKey(b.Mark))
            {
                mLog.WarnFormat("Blob {0} was already added", b.Mark);
                return;
            }

            mBlobs.Add(b.Mark, b);
        }

        internal bool Exists(long blobMark)
        {
            return mBlobs.ContainsKey(blobMark);
        }

        internal Blob GetBlob(long blobMark)
        {
            // An unknown mark yields null rather than throwing.
            if (!mBlobs.ContainsKey(blobMark))
                return null;

            return mBlobs[blobMark];
        }

        internal List<Blob> GetBlobs()
        {
            // A new list is returned, so callers can add or remove entries without touching the
            // collection, though the Blob objects themselves are the same ones.
            return new List<Blob>(mBlobs.Values);
        }

        private void AddEmptyBlob()
        {
            Blob b = new Blob();
            b.Size = 0;
            b.Mark = NO_DATA_BLOB;
            b.Position = 0;
            mBlobs.Add(NO_DATA_BLOB, b);
        }

        Dictionary<long, Blob> mBlobs;

        static readonly ILog mLog = LogManager.GetLogger("fast-import");
    }
}
