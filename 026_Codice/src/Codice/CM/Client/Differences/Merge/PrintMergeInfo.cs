using System.IO;

namespace Codice.CM.Client.Differences.Merge
{
    /// <summary>
    /// Writes what a merge found to the file the caller asked for, one "key=value" line each:
    /// the line counts of the contributors and the conflict counts. No file is asked for, nothing is written.
    /// </summary>
    public static class PrintMergeInfo
    {
        public static void ToFile(string outputFile, MergeInfo mergeInfo)
        {
            if (string.IsNullOrEmpty(outputFile))
                return;

            int conflicts = mergeInfo.Conflicts == null || mergeInfo.Conflicts.Conflicts == null ?
                0 : mergeInfo.Conflicts.Conflicts.Count;
            int notAutomaticConflicts = mergeInfo.Conflicts == null ?
                0 : mergeInfo.Conflicts.NumNotAutomaticConflicts;

            using (StreamWriter writer = new StreamWriter(outputFile))
            {
                writer.WriteLine("baselines={0}", mergeInfo.BaseFile.NumElements);
                writer.WriteLine("sourcelines={0}", mergeInfo.SrcFile.NumElements);
                writer.WriteLine("destinationlines={0}", mergeInfo.DstFile.NumElements);
                writer.WriteLine("conflicts={0}", conflicts);
                writer.WriteLine("automaticconflicts={0}", conflicts - notAutomaticConflicts);
                writer.WriteLine("nonautomaticconflicts={0}", notAutomaticConflicts);
            }
        }
    }
}
