/*
 * Orders changeset paths by the timestamp of their connection changeset. When both paths share the
 * same connection changeset Guid, it compares root timestamps and then root Ids. A path without a
 * connection changeset compares as equal to any other path.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands.BranchExplorer.ExplorerTree;

namespace Codice.Client.BaseCommands.BranchExplorer
{
    internal class ChangesetPathDateComparer : IComparer<BrExChangesetPath>
    {
        public int Compare(BrExChangesetPath x, BrExChangesetPath y)
        {
            if (x.ConnectionChangeset == null)
                return 0;

            if (y.ConnectionChangeset == null)
                return 0;

            if (x.ConnectionChangeset.Guid != y.ConnectionChangeset.Guid)
            {
                return DateTime.Compare(
                    x.ConnectionChangeset.TimeStamp, 
                    y.ConnectionChangeset.TimeStamp);
            }

            if (x.Root.TimeStamp == y.Root.TimeStamp)
                return x.Root.Id < y.Root.Id ? -1 : 1;

            return DateTime.Compare(x.Root.TimeStamp, y.Root.TimeStamp);
        }
    }
}
