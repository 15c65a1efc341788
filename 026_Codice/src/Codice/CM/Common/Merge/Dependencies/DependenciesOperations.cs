/*
 * Holds merge Difference items in a first-in-first-out queue plus a separate list of delayed ones.
 */
using System.Collections.Generic;

namespace Codice.CM.Common.Merge.Dependencies
{
    public class DependenciesOperations
    {
        public Queue<Difference> Operations = new Queue<Difference>();
        public List<Difference> DelayedOperations = new List<Difference>();
    }
}
