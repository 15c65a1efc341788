/*
 * Rewrites a list of workspace transformer rules so that each rule's paths are expressed as they
 * were before the rules listed ahead of it took effect. The list is walked from last to first:
 * each rule first rewrites the rules after it that were already collected, is then added itself,
 * and the result is reversed back into the original order. MakeRoot and Move rules map later paths
 * that InCmPath places inside their destination back onto their source path; Delete rules rewrite
 * nothing.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands.TransformerRule;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Update.Transformers
{
    public static class RulesNormalizer
    {
        public static IList<NormalizedRuleInfo> NormalizeRules(IList<ExtendedTransformerRule> rules)
        {
            // A null list gives null; an empty list gives an empty list.
            if (rules == null)
                return null;

            List<NormalizedRuleInfo> normalized = new List<NormalizedRuleInfo>();

            for (int i = rules.Count - 1; i >= 0; i--)
            {
                ExtendedTransformerRule rule = rules[i];
                // Runs before this rule is added, so it rewrites only the rules that follow it,
                // each of which may already have been rewritten by the rules in between.
                NormalizeRules(rule, normalized);
                normalized.Add(new NormalizedRuleInfo(rule));
            }

            normalized.Reverse();
            return normalized;
        }

        static void NormalizeRules(
            ExtendedTransformerRule wkRule,
            List<NormalizedRuleInfo> normalized)
        {
            switch (wkRule.Rule.Transformation)
            {
                case Transformations.MakeRoot:
                    // MakeRoot puts its path at the root, so later paths inside "/" are mapped
                    // back beneath that path; for example MakeRoot /src turns a later Delete /x
                    // into Delete /src/x.
                    NormalizeRules(wkRule.Rule.Path, "/", normalized);
                    break;

                case Transformations.Delete:
                    break;

                case Transformations.Move:
                    NormalizeRules(
                        wkRule.Rule.Path,
                        ((TransformerMoveRule)wkRule.Rule).Destination,
                        normalized);
                    break;

                default:
                    // Any other transformation throws, so a single unsupported rule stops
                    // normalization of the whole list.
                    throw new NotSupportedException(
                        string.Format("The rule {0} is not supported.", wkRule.Rule));
            }
        }

        static void NormalizeRules(
            string srcPath, string dstPath,
            List<NormalizedRuleInfo> normalized)
        {
            foreach (NormalizedRuleInfo ruleInfo in normalized)
            {
                // Dispatch uses each collected rule's current normalized form, which passes for
                // rules further down the list may already have replaced.
                switch (ruleInfo.NormalizedRule.Transformation)
                {
                    case Transformations.MakeRoot:
                        NormalizeMakeRootRule(srcPath, dstPath, ruleInfo);
                        break;

                    case Transformations.Delete:
                        NormalizeDeleteRule(srcPath, dstPath, ruleInfo);
                        break;

                    case Transformations.Move:
                        NormalizeMoveRule(srcPath, dstPath, ruleInfo);
                        break;

                    default:
                        throw new NotSupportedException(
                            string.Format("The rule {0} is not supported.", ruleInfo.WkRule.Rule));
                }
            }
        }

        static void NormalizeMakeRootRule(
            string srcPath,
            string dstPath,
            NormalizedRuleInfo rule)
        {
            if (!WorkspacePath.InCmPath(rule.NormalizedRule.Path, dstPath))
                return;

            rule.UpdateNormalizedRule(
                new TransformerMakeRootRule(
                    GetNormalizedPath(
                        rule.NormalizedRule.Path,
                        srcPath, dstPath)));
        }

        static void NormalizeDeleteRule(
            string srcPath,
            string dstPath,
            NormalizedRuleInfo rule)
        {
            if (!WorkspacePath.InCmPath(rule.NormalizedRule.Path, dstPath))
                return;

            rule.UpdateNormalizedRule(
                new TransformerDeleteRule(
                    GetNormalizedPath(
                        rule.NormalizedRule.Path,
                        srcPath, dstPath)));
        }

        static void NormalizeMoveRule(
            string srcPath,
            string dstPath,
            NormalizedRuleInfo rule)
        {
            TransformerMoveRule moveRule = (TransformerMoveRule)rule.NormalizedRule;

            // Source and destination are rewritten independently; a side outside dstPath keeps its
            // current value, and if neither side is inside, the rule is left unchanged.
            string normalizedSrc = null;
            if (WorkspacePath.InCmPath(moveRule.Path, dstPath))
                normalizedSrc = GetNormalizedPath(moveRule.Path, srcPath, dstPath);

            string normalizedDst = null;
            if (WorkspacePath.InCmPath(moveRule.Destination, dstPath))
                normalizedDst = GetNormalizedPath(moveRule.Destination, srcPath, dstPath);

            if (normalizedSrc == null
                && normalizedDst == null)
                return;

            rule.UpdateNormalizedRule(
                new TransformerMoveRule(
                    normalizedSrc ?? moveRule.Path,
                    normalizedDst ?? moveRule.Destination));
        }

        static string GetNormalizedPath(
            string path,
            string srcPath,
            string dstPath)
        {
            // path is relative to the server path that is going to be 
            // updated.
            // so first of all you must remove from the srcPath

            //first of all... you have to remove from the srcPath what is
            //outside the "scope" of the dstPath

            //example: dstPath /main/scm1065/src1

            //path to be transformed is /main/scm1065/src1/dev1/file.cs
            //(transformer rule is moving it into /main/scm1065/src1

            //you must rebase dev1/file.cs so it will be moved into a /dev1/file.cs
            //and to do so, srcPath you are going to relocate must be cut from /dev1/file.cs

            if (dstPath == "/")
                return srcPath + path;

            // Callers check InCmPath first, so path is expected to start with dstPath. The root
            // case above avoids Substring(1), which would drop the slash between srcPath and the
            // rest. Example: src /a, dst /b, path /b/x gives /a + /x = /a/x; a path equal to
            // dstPath gives srcPath.
            return srcPath + path.Substring(dstPath.Length);
        }
    }
}
