/*
 * Holds the current list of transformer rules and finds the rule that applies to a transformed
 * tree node, matching the node's transformed mount id and then its item id. UptdateTransfomerRules
 * can replace the list at any time. WorkspaceNodeSearcher uses GetNodeTransformerRule to trace
 * moved and make-root nodes.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Common;
using Codice.Client.Common.WkTree;

namespace Codice.CM.WorkspaceServer.Tree
{
    internal class WorkspaceTransformerRulesFinder
    {
        internal WorkspaceTransformerRulesFinder(
            WorkspaceInfo wkInfo, IList<ExtendedTransformerRule> rules, char pathSeparator)
        {
            mWkInfo = wkInfo;
            mTransformerRules = rules;
            mPathSeparator = pathSeparator;
        }

        internal void UptdateTransfomerRules(IList<ExtendedTransformerRule> transformerRules)
        {
            mTransformerRules = transformerRules;
        }

        internal IList<ExtendedTransformerRule> GetTransformerRules()
        {
            return mTransformerRules;
        }

        /// <summary>
        /// Returns the first rule whose MountId and ItemId both match the node. With no match, it
        /// raises an assertion whose message includes the node's path, built from the workspace
        /// client path and the separator.
        /// </summary>
        internal ExtendedTransformerRule GetNodeTransformerRule(TransformedWorkspaceTreeNode node)
        {
            CmAssert.AssertIsNotNull(mTransformerRules,
                "Trasnformer rules cannot be null with a transformed node");

            foreach (ExtendedTransformerRule rule in mTransformerRules)
            {
                if (!rule.MountId.Equals(node.TransformedMountId))
                    continue;

                if (rule.ItemId.Equals(node.ItemId))
                    return rule;
            }

            CmAssert.AssertIsNotNull(null,
                string.Format("Transformer rule for transformed node '{0}' cannot be null",
                    WorkspaceNodeOperations.GetPath(node, mWkInfo.ClientPath, mPathSeparator)));

            return null;
        }

        readonly WorkspaceInfo mWkInfo;
        readonly char mPathSeparator;

        IList<ExtendedTransformerRule> mTransformerRules;
    }
}
