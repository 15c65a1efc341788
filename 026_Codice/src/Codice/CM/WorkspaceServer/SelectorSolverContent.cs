/*
 * Collects what selector solving produces: the mount points found so far, the transformer rules,
 * and the xlink paths that failed to resolve with their errors, keyed through PathHelper's path
 * comparer.
 */
using System;
using System.Collections.Generic;

using CmClient = Codice.Client.Common.CmConnection;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.Commands;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Common;
using Codice.Utils;

namespace Codice.CM.WorkspaceServer
{
    public class SelectorSolverContent : SelectorContent
    {
        public List<MountPointWithPath> MountPoints =
            new List<MountPointWithPath>();

        public IList<ExtendedTransformerRule> TransformerRules;

        public Dictionary<string, Exception> UnresolvedXlinks =
            new Dictionary<string, Exception>(PathHelper.GetPathComparer());
    }
}
