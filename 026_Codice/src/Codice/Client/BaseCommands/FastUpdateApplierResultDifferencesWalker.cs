/*
 * Flattens a tree of FastUpdateApplierResult nodes into one list of differences. Each node's own
 * differences are added before its children are walked in order, giving a depth-first pre-order
 * result.
 */
using System.Collections.Generic;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands
{
    internal static class FastUpdateApplierResultDifferencesWalker
    {
        internal static List<Difference> GetAllDifferences(
            FastUpdateApplierResult applierResult)
        {
            List<Difference> result = new List<Difference>();

            FillDifferences(applierResult, result);

            return result;
        }

        static void FillDifferences(
            FastUpdateApplierResult result,
            List<Difference> differences)
        {
            // A null node adds nothing, so a null root makes GetAllDifferences return an empty
            // list rather than throw.
            if (result == null)
                return;

            if (result.HasDifferences)
            {
                foreach (Difference difference in result.Differences)
                    differences.Add(difference);
            }

            if (!result.HasChildren)
                return;

            foreach (FastUpdateApplierResult child in result.Children)
                FillDifferences(child, differences);
        }
    }
}
