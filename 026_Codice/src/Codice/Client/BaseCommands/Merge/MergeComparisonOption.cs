/*
 * Adds the comparison-method option name to an option list and reads that option's value back from
 * parsed arguments. A missing value comes back as an empty string.
 */
using System.Collections.Generic;

using Codice.LogWrapper;
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Merge
{
    internal static class MergeComparisonOption
    {
        internal static List<string> Concat(List<string> options)
        {
            // A null list is replaced with a new one, so callers can start the list here.
            if (options == null)
                options = new List<string>();

            options.Add("--comparisonmethod");
            return options;
        }

        internal static string Read(CommandLineArguments cla)
        {
            return Equals(cla[COMPARISON_METHOD], null) ?
                string.Empty : cla[COMPARISON_METHOD];
        }

        internal const string COMPARISON_METHOD = "--comparisonMethod";
    }
}
