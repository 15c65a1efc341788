using System.Collections.Generic;
using Codice.LogWrapper;
using Codice.Client.BaseCommands;
using Codice.CM.Common;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Merge
{
    /// <summary>
    /// Adds the two encoding option names to a list of option names, and copies their parsed values
    /// into merge resolution options. Concat adds the default encoding name, then the result
    /// encoding name. It creates the list when passed null.
    /// </summary>
    internal static class MergeEncodingOptions
    {
        internal static List<string> Concat(List<string> options)
        {
            if (options == null)
                options = new List<string>();

            options.Add(ENCODING);
            options.Add(RESULT_ENCODING);

            return options;
        }

        internal static void Read(
            MergeResolutionOptions options, CommandLineArguments cla)
        {
            // Both encodings are always assigned, so a missing argument overwrites any earlier
            // value with an empty string rather than leaving it unchanged.
            options.DefaultEncoding = Equals(cla[ENCODING], null) ?
                string.Empty : cla[ENCODING];

            options.ResultEncoding = Equals(cla[RESULT_ENCODING], null) ?
                string.Empty : cla[RESULT_ENCODING];
        }

        const string ENCODING = "--encoding";
        const string RESULT_ENCODING = "--resultencoding";
    }
}
