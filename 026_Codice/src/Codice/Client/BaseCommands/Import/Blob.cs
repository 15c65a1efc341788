/*
 * Describes one data blob of the import stream and records the ids of the revisions that reference
 * it. The id list is searched linearly, and AddRevInfo skips ids already present, so each id
 * appears at most once.
 */
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Import
{
    class Blob
    {
        internal long Mark;
        internal long Size;
        internal long Position;
        internal string TmpFile;
        internal string Hash;

        internal void AddRevInfo(RevisionInfo revInfo)
        {
            foreach (long revId in mRevIds)
            {
                if (revId == revInfo.Id)
                    return;
            }
            mRevIds.Add(revInfo.Id);
        }

        internal bool HasRevInfo(RevisionInfo revInfo)
        {
            foreach (long revId in mRevIds)
            {
                if (revId == revInfo.Id)
                    return true;
            }
            return false;
        }

        List<long> mRevIds = new List<long>();
    }
}
