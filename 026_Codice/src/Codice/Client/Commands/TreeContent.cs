/*
 * Declares what callers can ask of a solved tree with mounts: which repository serves a path, the
 * root repository spec, the mount points and the failed xlinks, plus shared transformer rules.
 */
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.Client.Commands
{
    public abstract class TreeContent : SelectorContent
    {
        public abstract RepositoryInfo GetRepositoryInfo(string cmPath);

        public abstract RepositorySpec GetRootRepSpec();

        public abstract System.Collections.Generic.IList<MountPointWithPath>
            GetMountPoints();

        public abstract
            System.Collections.Generic.Dictionary<string, System.Exception>
            GetUnresolvedXlinks();

        public abstract bool IsUnresolvedXlink(string cmPath);

        public System.Collections.Generic.IList<
            Codice.Client.Commands.TransformerRule.ExtendedTransformerRule>
            TransformerRules;
    }
}
