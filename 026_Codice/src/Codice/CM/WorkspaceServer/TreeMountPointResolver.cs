using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Common;

namespace Codice.CM.WorkspaceServer
{
    /// <summary>
    /// Mount lookup over the mounts and rules of a loaded workspace tree, with the process's
    /// repository resolver.
    /// </summary>
    internal class TreeMountPointResolver : MountPointResolver
    {
        internal TreeMountPointResolver(
            IList<MountPointWithPath> mountPoints,
            IList<ExtendedTransformerRule> transformerRules)
            : base(mountPoints, transformerRules, RepositorySpecResolverProvider.Get())
        {
        }
    }
}
