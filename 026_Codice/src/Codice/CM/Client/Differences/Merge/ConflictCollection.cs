/*
 * Holds a merge's conflicts in an untyped list alongside a count of those needing manual
 * resolution.
 */
using System.Collections;

namespace Codice.CM.Client.Differences.Merge
{
    public class ConflictCollection
    {
        public ArrayList Conflicts; // conflict files
        public int NumNotAutomaticConflicts;

        public ConflictCollection()
        {
            Conflicts = new ArrayList();
            NumNotAutomaticConflicts = 0;
        }
    }
}
