/*
 * Orders branch explorer changesets by timestamp, breaking ties by Id, and treats two changesets
 * with the same timestamp and Guid as equal. Example: equal timestamps with Ids 4 and 9 give -1.
 */
using System;
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.BranchExplorer
{
    public class BrExChangesetDateComparer : IComparer<BrExChangeset>
    {
        int IComparer<BrExChangeset>.Compare(BrExChangeset cx, BrExChangeset cy)
        {
            if (cx.TimeStamp == cy.TimeStamp)
            {
                if (cx.Guid == cy.Guid)
                    return 0;

                return cx.Id < cy.Id ? -1 : 1;
            }

            return DateTime.Compare(cx.TimeStamp, cy.TimeStamp);
        }
    }
}
