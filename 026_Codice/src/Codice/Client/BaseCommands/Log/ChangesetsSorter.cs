/*
 * Orders changesets newest first by UTC timestamp, and breaks ties by putting the higher changeset
 * id first; the same instance, or an equal timestamp with an equal id, compares as 0.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Log
{
    internal class ChangesetsSorter : IComparer<ChangesetExtendedInfo>
    {
        public int Compare(ChangesetExtendedInfo csX, ChangesetExtendedInfo csY)
        {
            if (object.ReferenceEquals(csX, csY))
                return 0;

            int dateCompare = DateTime.Compare(csX.UtcTimeStamp, csY.UtcTimeStamp);    

            // Negated so that later timestamps sort first.
            if (dateCompare != 0)
                return -dateCompare;

            if (csX.ChangesetId == csY.ChangesetId)
                return 0;

            return csX.ChangesetId > csY.ChangesetId ? -1 : 1;
        }
    }
}
