/*
 * Reports whether any diff in a list has related merges and stops at the first one; an empty list
 * gives false and a null list throws.
 */
using System.Collections.Generic;

namespace Codice.Client.Commands
{
    public static class ClientDiffList
    {
        public static bool HasMerges(List<ClientDiff> diffs)
        {
            foreach (ClientDiff diff in diffs)
            {
                if (diff.HasRelatedMerges())
                    return true;
            }

            return false;
        }
    }
}
