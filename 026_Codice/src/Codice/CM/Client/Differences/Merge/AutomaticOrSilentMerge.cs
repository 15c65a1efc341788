/*
 * Decides the outcome of a merge run. Merge information is always written to the configured output
 * first, and the result file is then generated when the run is automatic and no conflict needs
 * manual resolution. Otherwise the return value is the silent-mode flag.
 */
using Codice.Utils;

namespace Codice.CM.Client.Differences.Merge
{
    public static class AutomaticOrSilentMerge
    {
        public static bool Handle(MergeToolInfo toolInfo, MergeInfo mergeInfo)
        {
            PrintMergeInfo.ToFile(toolInfo.MergeInfoOutput, mergeInfo);

            if (IsAutomaticResult(toolInfo, mergeInfo))
            {
                AutomaticMergeResultGenerator.GenerateResultFile(mergeInfo.BaseFile, mergeInfo.SrcFile,
                    mergeInfo.DstFile, mergeInfo.Conflicts, toolInfo.ResultFile, toolInfo.ResultEncoding);
                return true;
            }

            return toolInfo.SilentMode;
        }

        static bool IsAutomaticResult(MergeToolInfo info, MergeInfo mergeInfo)
        {
            if (!info.Automatic)
                return false;

            return mergeInfo.Conflicts == null || (mergeInfo.Conflicts.NumNotAutomaticConflicts == 0);
        }
    }
}
