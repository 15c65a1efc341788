/*
 * Takes a list of changes and returns a filtered list.
 */
using System.Collections;

namespace Codice.Client.Commands
{
    public interface ICommitFilter
    {
        IList FilterChanges(IList originalList);
    }
}
