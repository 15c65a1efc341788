/*
 * Runs an unattended three-way text merge of base, source and destination files into a result
 * path. BuildTxtMergeToolInfo describes each contributor with its detected encoding, marks the run
 * as automatic and forced, and picks a result encoding from the three. Merge then builds a
 * MergeInfo from that description. If any conflict needs manual resolution, Merge returns false
 * and writes nothing; otherwise it hands the files and conflicts to AutomaticMergeResultGenerator
 * and returns true.
 */
using System.Text;

using Codice.Utils;

namespace Codice.CM.Client.Differences.Merge
{
    public static class Automatic3WayMerge
    {
        public static bool Merge(
             string basePath, string srcPath, string dstPath, string resultPath,
             ComparisonMethodTypes comparisonMethod)
        {
            MergeToolInfo mergeToolInfo = BuildTxtMergeToolInfo(
                basePath, srcPath, dstPath, resultPath, comparisonMethod);

            MergeInfo mergeInfo = new MergeInfo(mergeToolInfo);

            if ((mergeInfo.Conflicts != null) && mergeInfo.Conflicts.NumNotAutomaticConflicts > 0)
                return false;

            AutomaticMergeResultGenerator.GenerateResultFile(
                mergeInfo.BaseFile, mergeInfo.SrcFile, mergeInfo.DstFile,
                mergeInfo.Conflicts, mergeToolInfo.ResultFile, mergeToolInfo.ResultEncoding);

            return true;
        }

        static MergeToolInfo BuildTxtMergeToolInfo(
             string basePath, string srcPath, string dstPath, string resultPath,
             ComparisonMethodTypes comparisonMethod)
        {
            MergeToolInfo result = new MergeToolInfo();
            result.Base = BuildTxtFileInfo(basePath, null);
            // Source becomes Left and destination becomes Right; each contributor's encoding
            // lookup gets a null default encoding.
            result.Left = BuildTxtFileInfo(srcPath, null);
            result.Right = BuildTxtFileInfo(dstPath, null);
            result.Automatic = true;
            result.ComparisonMethod = comparisonMethod;
            result.MergeResolutionType = MergeResolutionType.Forced;
            result.ResultFile = resultPath;
            result.ResultEncoding = MergeEncodingCalculator.CalculateResultEncoding(
                result.Base.Encoding, result.Left.Encoding, result.Right.Encoding);

            return result;
        }

        static MergeFileInfo BuildTxtFileInfo(string path, Encoding defaultEncoding)
        {
            return new MergeFileInfo()
            {
                FileName = path,
                Encoding = MergeEncodingCalculator.GetContributorEncoding(path, defaultEncoding)
            };
        }
    }
}
