/*
 * Declares three checks on ChangeInfo values: whether a candidate is a dependency of a change, and
 * whether a change allows dependencies or indirect ones.
 */
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public interface IChangesDependenciesChecker
    {
        bool IsDependency(ChangeInfo change, ChangeInfo candidate);
        bool AllowsIndirectDependencies(ChangeInfo dependency);
        bool AllowsDependencies(ChangeInfo change);
    }
}
