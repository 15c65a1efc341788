namespace Codice.CM.Client.Differences.Merge
{
    /// <summary>
    /// The three contributors of a text merge read from disk, and the conflicts between the
    /// source and destination changes over the base.
    /// </summary>
    public class MergeInfo
    {
        public readonly TextFile BaseFile;
        public readonly TextFile SrcFile;
        public readonly TextFile DstFile;
        public readonly ConflictCollection Conflicts;

        public MergeInfo(MergeToolInfo toolInfo)
        {
            BaseFile = new TextFile(
                toolInfo.Base.FileName, toolInfo.ComparisonMethod, toolInfo.Base.Encoding);
            SrcFile = new TextFile(
                toolInfo.Left.FileName, toolInfo.ComparisonMethod, toolInfo.Left.Encoding);
            DstFile = new TextFile(
                toolInfo.Right.FileName, toolInfo.ComparisonMethod, toolInfo.Right.Encoding);

            Conflicts = FileMerge.GenerateFileMerge(
                FileDiff.CalculateDifferences(BaseFile, SrcFile),
                FileDiff.CalculateDifferences(BaseFile, DstFile),
                toolInfo.MergeResolutionType,
                false);
        }
    }
}
