/*
 * Declares a single hidden-changed check on a full path.
 */
using Codice.CM.Common;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.Config
{
    public interface IHiddenChangesFilter
    {
        bool IsHiddenChanged(string fullPath);
    }
}
