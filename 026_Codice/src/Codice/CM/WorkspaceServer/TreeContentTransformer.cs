/*
 * Applies an ordered list of transformer rules (delete, make-root and move) to a
 * SelectorSolverContent, rewriting its tree, mount point list and unresolved xlink map in place.
 * Transform resets content.TransformerRules and, in list order, dispatches each rule to its Apply
 * method. That method finds the nodes involved, resolves the owning mount point, wraps the rule in
 * an ExtendedTransformerRule and checks it against the rules already applied. It then changes the
 * tree and rebases or drops the mount paths and xlink keys that it affects. Each rule sees the
 * content as left by the rules before it, and a rule that throws leaves earlier changes in place.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Common;
using Codice.CM.Common.Tree;

namespace Codice.CM.WorkspaceServer
{
    public class TreeContentTransformer
    {
        /// <summary>
        /// Uses the resolver from RepositorySpecResolverProvider, so callers only pass the rules.
        /// </summary>
        internal TreeContentTransformer(
            IList<TransformerRule> transformerRules) :
            this(transformerRules, RepositorySpecResolverProvider.Get()) { }

        public TreeContentTransformer(
            IList<TransformerRule> transformerRules,
            IRepositorySpecResolver repSpecResolver)
        {
            // Rules are applied in this list's order, so reordering them can change the result or
            // which restriction fires.
            mTansformerRules = transformerRules;
            mRepSpecResolver = repSpecResolver;
        }

        public void Transform(SelectorSolverContent content)
        {
            // Starts empty because the restriction checks and the mount point resolver read this
            // list as "rules already applied". A rule is added only after its Apply method
            // returns, so it is never checked against itself.
            content.TransformerRules = new List<ExtendedTransformerRule>();

            foreach (TransformerRule rule in mTansformerRules)
                content.TransformerRules.Add(ApplyRule(rule, content));
        }

        ExtendedTransformerRule ApplyRule(
            TransformerRule rule, SelectorSolverContent content)
        {
            // Each case casts to the rule subtype matching Transformation; a rule whose runtime
            // type disagrees with its Transformation fails with InvalidCastException.
            switch (rule.Transformation)
            {
                case Transformations.Delete:
                    return ApplyDeleteRule((TransformerDeleteRule)rule, content);
                case Transformations.MakeRoot:
                    return ApplyMakeRootRule((TransformerMakeRootRule)rule, content);
                case Transformations.Move:
                    return ApplyMoveRule((TransformerMoveRule)rule, content);
                default:
                    throw new NotSupportedException(string.Format(
                        "The rule {0} is not supported.", rule));
            }
        }

        ExtendedTransformerRule ApplyDeleteRule(
            TransformerDeleteRule rule, SelectorSolverContent content)
        {
            // Exact string comparison, so only the literal "/" is caught here.
            if (rule.Path == "/")
                throw new CmClientException("TRANSFORMER_RULE_DELETE_ROOT_ERROR", rule);

            // Looks up the parent and then the child by name, because the parent node is what
            // RemoveChild is called on.
            TreeNode parentNode = TreeWalker.GetNodeForPath(
                WorkspacePath.GetParentDirectory(rule.Path), content.Tree);

            if (parentNode == null)
                throw BuildMissingNodeError(rule.Path, rule);

            TreeNode nodeToRemove = parentNode.GetChildByName(
                WorkspacePath.GetItemName(rule.Path));

            if (nodeToRemove == null)
                throw BuildMissingNodeError(rule.Path, rule);

            // Resolved before the mount points are pruned below, since pruning could remove the
            // very mount point that owns this path.
            MountPointWithPath ruleMount = GetMountPoint(rule.Path, content);

            ExtendedTransformerRule extendedRule = new ExtendedTransformerRule(
                ruleMount.Id, nodeToRemove.ItemId, rule);

            // All checks run before any change, so a rejected delete leaves the tree, mounts and
            // xlinks untouched for this rule.
            CheckDeleteRestrictions(extendedRule, content);

            parentNode.RemoveChild(nodeToRemove);

            // Mount points and unresolved xlinks under the deleted path no longer have a node, so
            // they are dropped.
            RemoveMountPointsUnderDeleteRule(rule, content);
            RemoveUnresolvedXlinksUnderDeleteRule(rule, content);

            return extendedRule;
        }

        void CheckDeleteRestrictions(
            ExtendedTransformerRule rmRule, SelectorSolverContent content)
        {
            // A delete is checked only against earlier move rules; earlier deletes and make-roots
            // are skipped.
            foreach (ExtendedTransformerRule appliedRule in content.TransformerRules)
            {
                if (appliedRule.Rule.Transformation != Transformations.Move)
                    continue;

                CheckSameItemRestriction(rmRule, appliedRule);
                CheckMoveInsideRestriction(rmRule, appliedRule);
            }
        }

        void CheckMoveInsideRestriction(
            ExtendedTransformerRule rmRule, ExtendedTransformerRule appliedRule)
        {
            // Rejects the delete when InCmPath places the earlier move's source path within the
            // deleted path; the next check does the same for the move's destination.
            if (WorkspacePath.InCmPath(appliedRule.Rule.Path, rmRule.Rule.Path))
                throw new CmClientException("TRANSFORMER_RM_RULE_MV_INSIDE_ERROR",
                    rmRule.Rule, appliedRule.Rule);

            if (WorkspacePath.InCmPath(
                ((TransformerMoveRule)appliedRule.Rule).Destination, rmRule.Rule.Path))
                throw new CmClientException("TRANSFORMER_RM_RULE_MV_INSIDE_ERROR",
                    rmRule.Rule, appliedRule.Rule);
        }

        void RemoveMountPointsUnderDeleteRule(
            TransformerDeleteRule rule, SelectorSolverContent content)
        {
            // Walks backwards so RemoveAt only shifts entries already visited; with 4 entries,
            // removing index 2 moves only the old index 3, which was checked first.
            for (int i = content.MountPoints.Count - 1; i >= 0; i--)
            {
                if (!PathHelper.IsContainedOn(
                        content.MountPoints[i].MountPath, rule.Path))
                    continue;

                content.MountPoints.RemoveAt(i);
            }
        }

        void RemoveUnresolvedXlinksUnderDeleteRule(
            TransformerDeleteRule rule, SelectorSolverContent content)
        {
            if (content.UnresolvedXlinks.Count == 0)
                return;

            // Copies the keys because entries are removed from UnresolvedXlinks while looping.
            IList<string> linkPaths = new List<string>(content.UnresolvedXlinks.Keys);
            foreach (string linkPath in linkPaths)
            {
                if (!PathHelper.IsContainedOn(linkPath, rule.Path))
                    continue;

                content.UnresolvedXlinks.Remove(linkPath);
            }
        }

        ExtendedTransformerRule ApplyMakeRootRule(
            TransformerMakeRootRule rule, SelectorSolverContent content)
        {
            TreeNode nodeToMakeRoot = TreeWalker.GetNodeForPath(
                rule.Path, content.Tree);

            if (nodeToMakeRoot == null)
                throw BuildMissingNodeError(rule.Path, rule);

            // Xlink nodes cannot become the root; the whole rule is refused.
            if (XlinkTreeNode.IsXlinkNode(nodeToMakeRoot))
                throw new NotSupportedException(
                    string.Format("The rule {0} is not supported for xlinks.", rule));

            MountPointWithPath ruleMount = GetMountPoint(rule.Path, content);

            ExtendedTransformerRule extendedRule = new ExtendedTransformerRule(
                ruleMount.Id, nodeToMakeRoot.ItemId, rule);

            // Only earlier move rules on the same mount and item block a make-root.
            CheckSameItemRestriction(extendedRule, content);

            // The new root is wrapped with the owning mount id and its name cleared, because the
            // root node carries an empty name.
            nodeToMakeRoot = new TransformedTreeNode(ruleMount.Id, nodeToMakeRoot);
            nodeToMakeRoot.Name = string.Empty;

            // Replaces the whole tree, so everything outside rule.Path disappears; the two updates
            // below drop or rebase mounts and xlinks to match.
            content.Tree = nodeToMakeRoot;
            UpdateMountPointsUnderMakeRootRule(rule, ruleMount, content);
            UpdateUnresolvedXlinksUnderMakeRootRule(rule, ruleMount, content);

            return extendedRule;
        }

        void UpdateMountPointsUnderMakeRootRule(
            TransformerMakeRootRule rule,
            MountPointWithPath ruleMount,
            SelectorSolverContent content)
        {
            for (int i = content.MountPoints.Count - 1; i >= 0; i--)
            {
                MountPointWithPath mount = content.MountPoints[i];

                // The mount owning the rule becomes "/" unless it is the workspace root mount,
                // which is left as it was.
                if (mount.Id.Equals(ruleMount.Id))
                {
                    if (mount.IsWorkspaceRoot)
                        continue;

                    content.MountPoints[i] = new MountPointWithPath(mount.Id,
                        mount.RepSpec, "/");
                    continue;
                }

                // Mounts outside the new root are removed; those inside are rebased, e.g.
                // rule.Path "/src" and mount "/src/lib" give "/lib".
                if (!PathHelper.IsContainedOn(mount.MountPath, rule.Path))
                {
                    content.MountPoints.RemoveAt(i);
                    continue;
                }

                string newPath = GetNewPath(
                    mount.MountPath, rule.Path, "/");

                content.MountPoints[i] = new MountPointWithPath(
                    mount.Id, mount.RepSpec, newPath);
            }
        }

        void UpdateUnresolvedXlinksUnderMakeRootRule(
            TransformerMakeRootRule rule,
            MountPointWithPath ruleMount,
            SelectorSolverContent content)
        {
            if (content.UnresolvedXlinks.Count == 0)
                return;

            IList<string> linkPaths = new List<string>(content.UnresolvedXlinks.Keys);
            foreach (string linkPath in linkPaths)
            {
                if (!PathHelper.IsContainedOn(linkPath, rule.Path))
                {
                    // An xlink keyed by the owning mount's path is kept under its old key even
                    // though it is outside rule.Path.
                    if (PathHelper.IsSameCleanPath(linkPath, ruleMount.MountPath))
                        continue;

                    content.UnresolvedXlinks.Remove(linkPath);
                    continue;
                }

                Exception exception;
                // Skips keys that are no longer present in the map.
                if (!content.UnresolvedXlinks.TryGetValue(linkPath, out exception))
                    continue;

                string newPath = GetNewPath(
                    linkPath, rule.Path, "/");

                // The key is the path, so rebasing means removing the old entry and adding the
                // same exception under the new path.
                content.UnresolvedXlinks.Remove(linkPath);
                content.UnresolvedXlinks.Add(newPath, exception);
            }
        }

        ExtendedTransformerRule ApplyMoveRule(
            TransformerMoveRule rule, SelectorSolverContent content)
        {
            // Locates the node to move through its parent, since the node must be detached from
            // that parent.
            string srcParentDirectory = WorkspacePath.GetParentDirectory(rule.Path);

            TreeNode srcParentNode = TreeWalker.GetNodeForPath(
                srcParentDirectory, content.Tree);

            if (srcParentNode == null)
                throw BuildMissingNodeError(rule.Path, rule);

            TreeNode nodeToMove = srcParentNode.GetChildByName(
                WorkspacePath.GetItemName(rule.Path));

            if (nodeToMove == null)
                throw BuildMissingNodeError(rule.Path, rule);

            if (XlinkTreeNode.IsXlinkNode(nodeToMove))
                throw new NotSupportedException(
                    string.Format("The rule {0} is not supported for xlinks.", rule));

            string dstParentDirectory = WorkspacePath.GetParentDirectory(
                rule.Destination);

            // When source and destination share a parent (a rename), the source parent is reused
            // and no second lookup is made.
            TreeNode dstParentNode = srcParentNode;

            if (!PathHelper.IsSameCleanPath(srcParentDirectory, dstParentDirectory))
            {
                dstParentNode = TreeWalker.GetNodeForPath(
                    dstParentDirectory, content.Tree);

                if (dstParentNode == null)
                    throw BuildMissingNodeError(dstParentDirectory, rule);
            }

            string dstName = WorkspacePath.GetItemName(rule.Destination);
            TreeNode nodeToCheck = dstParentNode.GetChildByName(dstName);

            // The destination name must be free in the destination parent; a move never overwrites
            // an existing node.
            if (nodeToCheck != null)
                throw new CmClientException(
                    "TRANSFORMER_MV_RULE_DST_IN_USE_ERROR", rule);

            // A node cannot be moved into its own subtree, e.g. "/a" to "/a/b".
            if (WorkspacePath.InCmPath(rule.Destination, rule.Path))
                throw new CmClientException(
                    "TRANSFORMER_MV_RULE_DST_INSIDE_SRC_ERROR", rule);

            MountPointWithPath ruleMount = GetMountPoint(rule.Path, content);

            ExtendedTransformerRule extendedRule = new ExtendedTransformerRule(
                ruleMount.Id, nodeToMove.ItemId, rule);

            // Checks run before any change, so a rejected move leaves this rule's nodes in place.
            CheckMoveRestrictions(extendedRule, content);

            srcParentNode.RemoveChild(nodeToMove);

            // The moved node is wrapped with the owning mount id and takes the destination's item
            // name.
            nodeToCheck = new TransformedTreeNode(ruleMount.Id, nodeToMove);
            nodeToCheck.Name = dstName;
            dstParentNode.AddChild(nodeToCheck);

            // Mounts and xlinks under the source follow the node, e.g. rule "/a" to "/b/c" turns
            // mount "/a/x" into "/b/c/x".
            UpdateMountPointsUnderMoveRule(rule, content);
            UpdateUnresolvedXlinksUnderMoveRule(rule, content);

            return extendedRule;
        }

        void CheckMoveRestrictions(
            ExtendedTransformerRule rule, SelectorSolverContent content)
        {
            foreach (ExtendedTransformerRule appliedRule in content.TransformerRules)
            {
                // The same-item check applies only against earlier moves;
                // CheckMoveModifiesPreviousRule runs against every earlier rule.
                if (appliedRule.Rule.Transformation == Transformations.Move)
                    CheckSameItemRestriction(rule, appliedRule);

                CheckMoveModifiesPreviousRule(rule, appliedRule);
            }
        }

        void CheckMoveModifiesPreviousRule(
            ExtendedTransformerRule rule, ExtendedTransformerRule appliedRule)
        {
            // A move may not carry along the path of any earlier rule, nor, for earlier moves,
            // their destination.
            if (WorkspacePath.InCmPath(appliedRule.Rule.Path, rule.Rule.Path))
                throw new CmClientException(
                    "TRANSFORMER_MV_RULE_MODIFIES_APPLIED_RULE", rule.Rule, appliedRule.Rule);

            if (appliedRule.Rule.Transformation != Transformations.Move)
                return;

            TransformerMoveRule appliedMoveRule = (TransformerMoveRule)appliedRule.Rule;

            if (!WorkspacePath.InCmPath(appliedMoveRule.Destination, rule.Rule.Path))
                return;

            throw new CmClientException(
                "TRANSFORMER_MV_RULE_MODIFIES_APPLIED_RULE", rule.Rule, appliedRule.Rule);
        }

        void CheckSameItemRestriction(
            ExtendedTransformerRule rule, SelectorSolverContent content)
        {
            foreach (ExtendedTransformerRule appliedRule in content.TransformerRules)
            {
                if (appliedRule.Rule.Transformation != Transformations.Move)
                    continue;

                CheckSameItemRestriction(rule, appliedRule);
            }
        }

        void CheckSameItemRestriction(
            ExtendedTransformerRule rule, ExtendedTransformerRule appliedRule)
        {
            // Two rules hit the same item only when both mount id and item id match.
            if (!rule.MountId.Equals(appliedRule.MountId))
                return;

            if (!rule.ItemId.Equals(appliedRule.ItemId))
                return;

            throw new CmClientException("TRANSFORMED_ITEM_ALREADY_APPLIED",
                rule.Rule, appliedRule.Rule);
        }

        void UpdateMountPointsUnderMoveRule(
            TransformerMoveRule rule, SelectorSolverContent content)
        {
            // Loops forward because entries are only replaced, never removed.
            for (int i = 0; i < content.MountPoints.Count; i++)
            {
                MountPointWithPath mount = content.MountPoints[i];

                if (!PathHelper.IsContainedOn(mount.MountPath, rule.Path))
                    continue;

                string newPath = GetNewPath(
                    mount.MountPath, rule.Path, rule.Destination);

                content.MountPoints[i] = new MountPointWithPath(
                    mount.Id, mount.RepSpec, newPath);
            }
        }

        void UpdateUnresolvedXlinksUnderMoveRule(
            TransformerMoveRule rule, SelectorSolverContent content)
        {
            if (content.UnresolvedXlinks.Count == 0)
                return;

            IList<string> linkPaths = new List<string>(content.UnresolvedXlinks.Keys);
            foreach (string linkPath in linkPaths)
            {
                if (!PathHelper.IsContainedOn(linkPath, rule.Path))
                    continue;

                Exception exception;
                if (!content.UnresolvedXlinks.TryGetValue(linkPath, out exception))
                    continue;

                string newPath = GetNewPath(
                    linkPath, rule.Path, rule.Destination);

                content.UnresolvedXlinks.Remove(linkPath);
                content.UnresolvedXlinks.Add(newPath, exception);
            }
        }

        /// <summary>
        /// Drops oldPath's length from the front of cmPath and prefixes newPath; callers pass only
        /// paths that IsContainedOn puts under oldPath. A newPath of "/" adds nothing, so
        /// "/src/lib" rebased from "/src" becomes "/lib", not "//lib".
        /// </summary>
        string GetNewPath(string cmPath, string oldPath, string newPath)
        {
            if (newPath == "/")
                return cmPath.Substring(oldPath.Length);

            return newPath + cmPath.Substring(oldPath.Length);
        }

        MountPointWithPath GetMountPoint(string path, SelectorSolverContent content)
        {
            // A new resolver is built for each lookup, so it always reads the current mount points
            // and applied rules.
            return GetMountPointResolver(content).GetMountPointFromPath(path);
        }

        CmClientException BuildMissingNodeError(
            string path, TransformerRule rule)
        {
            return new CmClientException("TRANSFORMER_RULE_MISSING_PATH_ERROR",
                rule, path);
        }

        IMountPointResolver GetMountPointResolver(SelectorSolverContent content)
        {
            // Gets the content's live lists, so it reflects every change made by rules already
            // applied.
            return new MountPointResolver(
                content.MountPoints, content.TransformerRules, mRepSpecResolver);
        }

        /// <summary>
        /// Set once in the constructor and only read afterwards.
        /// </summary>
        IList<TransformerRule> mTansformerRules;
        IRepositorySpecResolver mRepSpecResolver;
    }
}
