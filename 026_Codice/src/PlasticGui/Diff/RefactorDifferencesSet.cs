/*
 * Diff entries for one refactor group, split into five kinds of change, each list created empty
 * when the object is built.
 */
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.Diff
{
    public class RefactorDifferencesSet
    {
        public List<DiffViewEntry> Merged = new List<DiffViewEntry>();
        public List<DiffViewEntry> Changed = new List<DiffViewEntry>();
        public List<DiffViewEntry> Added = new List<DiffViewEntry>();
        public List<DiffViewEntry> Moved = new List<DiffViewEntry>();
        public List<DiffViewEntry> Deleted = new List<DiffViewEntry>();
    }
}
