/*
 * Carries the settings shared by the ls printers: workspace info, name pattern and option flags,
 * with static helpers that test LsPrinterOptions bits. The workspace variant adds one path, and
 * the selector variant adds both a repository path and a workspace path.
 */
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Ls
{
    internal abstract class LsPrinterParams
    {
        internal WorkspaceInfo WkInfo;
        internal System.Text.RegularExpressions.Regex Pattern;
        internal LsPrinterOptions LsPrinterOptions;

        internal static bool ShowSymLinks(LsPrinterOptions options)
        {
            return IsOptionEnabled(options, LsPrinterOptions.ShowSymLinks);
        }

        internal static bool PrintRecursive(LsPrinterOptions options)
        {
            return IsOptionEnabled(options, LsPrinterOptions.PrintRecursive);
        }

        internal static bool PrintGuids(LsPrinterOptions options)
        {
            return IsOptionEnabled(options, LsPrinterOptions.PrintGuids);
        }

        internal static bool PrintPrivates(LsPrinterOptions options)
        {
            return IsOptionEnabled(options, LsPrinterOptions.PrintPrivates);
        }

        internal static bool PrintCmPathOnly(LsPrinterOptions options)
        {
            return IsOptionEnabled(options, LsPrinterOptions.PrintCmPathOnly);
        }

        static bool IsOptionEnabled(LsPrinterOptions options, LsPrinterOptions option)
        {
            // Every bit of option must be set: with options ShowSymLinks | PrintGuids, PrintGuids
            // is true and PrintPrivates is false.
            return (options & option) == option;
        }
    }

    internal class LsWorkspacePrinterParams : LsPrinterParams
    {
        internal string Path;
    }

    internal class LsSelectorPrinterParams : LsPrinterParams
    {
        /// <summary>
        /// The selector variant needs both paths because the selector printer gets the repository
        /// path and the workspace path of the root.
        /// </summary>
        internal string CmPath;
        internal string WkPath;
    }
}
