/*
 * Extends IAnnotateLoader with FillXlinksTargets, which returns nothing, so its effect can only
 * show through the passed ClientDiff list or the implementer's state.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using System.Collections.Generic;

namespace PlasticGui.Diff.Annotate
{
    public interface IDiffAnnotateLoader<T> : IAnnotateLoader<T>
    {
        void FillXlinksTargets(
            List<ClientDiff> diffs);
    }
}
