/*
 * Reports whether a server-side entry's revision is large enough to count as a big-file diff;
 * local data, entries without a revision, and binary types that cannot be previewed as images all
 * return false before the size check.
 */
using Codice.CM.Client.Differences;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Differences
{
    public static class IsDiffBigFile
    {
        public static bool Check(
            CodeReviewData entryData,
            string extension,
            IBigFileChecker bigFileChecker,
            IPreviewGeneratorFactory previewGeneratorFactory)
        {
            if (entryData.bLocalData)
                return false;

            if (entryData.Revision == null)
                return false;

            if (IsDiffUnsuportedBinType.Check(
                    previewGeneratorFactory, entryData.DataType, extension))
                return false;

            return bigFileChecker.IsBigFile(entryData.Revision.Size);
        }
    }
}
