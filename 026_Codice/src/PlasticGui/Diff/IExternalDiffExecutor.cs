/*
 * Contract that runs an external diff for one DiffViewEntry, returning nothing.
 */
using Codice.CM.Common;

namespace PlasticGui.Diff
{
    public interface IExternalDiffExecutor
    {
        void Diff(DiffViewEntry entry);
    }
}
