/*
 * Scores how far apart two file versions are as changes per unit, with PositiveInfinity standing
 * for a pair past the allowed limit. Binary scoring uses only sizes; text scoring first screens
 * sizes against a looser limit and only then builds diff comparables through an
 * ITxtContentInfoProvider and asks FileDiff for the score. Two helpers cache per path: one keeps
 * diff comparables of added files in an LRU cache, the other keeps file encodings.
 */
namespace Codice.Client.BaseCommands
{
    internal static class FileSimilarityCalculator
    {
        internal interface IEncodingProvider
        {
            System.Text.Encoding GetEncoding(string path);
        }

        internal interface ITxtContentInfoProvider<T>
        {
            long GetSize(T candidate);
            Codice.CM.Client.Differences.IDiffComparable GetDiffComparable(T candidate);
        }

        internal static double GetBinChangesPerUnit(
            long deletedSize,
            long addedSize,
            double maxAllowedChangesPerUnit)
        {
            // An empty deleted side avoids dividing by zero: two empty files score 0, while an
            // empty one against a non-empty one is infinite.
            if (deletedSize == 0)
                return addedSize == 0 ? 0.0 : double.PositiveInfinity;

            // For example, deleted 1000 and added 1300 bytes give 300 / 1000 = 0.3; with a limit
            // of 0.25 that becomes PositiveInfinity.
            double changesPerUnit = (double)(System.Math.Abs(addedSize - deletedSize)) / deletedSize;
            return changesPerUnit > maxAllowedChangesPerUnit ? double.PositiveInfinity : changesPerUnit;
        }

        internal static double GetTxtChangesPerUnit<T, U>(
            T deletedInfo,
            U addedInfo,
            double maxAllowedChangesPerUnit,
            ITxtContentInfoProvider<T> deletedInfoProvider,
            ITxtContentInfoProvider<U> addedInfoProvider)
        {
            // The size screen runs before GetDiffComparable, so pairs whose sizes already differ
            // too much never have comparables built.
            if (!HasValidSizeForTxtChanges(
                    deletedInfoProvider.GetSize(deletedInfo),
                    addedInfoProvider.GetSize(addedInfo),
                    maxAllowedChangesPerUnit))
                return double.PositiveInfinity;

            double changesPerUnit = Codice.CM.Client.Differences.FileDiff.GetChangesPerUnit(
                deletedInfoProvider.GetDiffComparable(deletedInfo),
                addedInfoProvider.GetDiffComparable(addedInfo),
                maxAllowedChangesPerUnit);

            // A negative result from FileDiff is mapped to PositiveInfinity, so callers only see
            // non-negative scores or infinity.
            return changesPerUnit < 0 ? double.PositiveInfinity : changesPerUnit;
        }

        static bool HasValidSizeForTxtChanges(
            long deletedSize,
            long addedSize,
            double maxAllowedChangesPerUnit)
        {
            // For minimum text files we allow more tolerance as empty lines or braces
            // can generate huge changes per unit
            double maxChangesPerUnit = deletedSize < 300
                ? 3 * maxAllowedChangesPerUnit : 2 * maxAllowedChangesPerUnit;

            // With a limit of 0.5 a 200-byte deleted file allows 1.5, so a 450-byte added file
            // passes (250 / 200 = 1.25); a 1000-byte deleted file allows only 1.0. Over the limit
            // GetBinChangesPerUnit returns infinity, which fails the check below.
            double changesPerUnit = GetBinChangesPerUnit(
                deletedSize, addedSize, maxChangesPerUnit);

            return changesPerUnit <= maxChangesPerUnit;
        }
    }

    internal class AddedChangedDiffContentInfoProvider : FileSimilarityCalculator.ITxtContentInfoProvider<ChangeInfo>
    {
        internal AddedChangedDiffContentInfoProvider(SimilarityMatcherTxtDiffComparableBuilder diffComparableBuilder)
        {
            mDiffComparableBuilder = diffComparableBuilder;
            mCache = new CandidateTextFileLruCache(100 * 1024, 10 * 1024 * 1024);
        }

        public long GetSize(ChangeInfo addedInfo)
        {
            return addedInfo.LocalInfo.Size;
        }

        public Codice.CM.Client.Differences.IDiffComparable GetDiffComparable(ChangeInfo addedInfo)
        {
            // Keyed by path alone, so later calls for the same path return the comparable first
            // built for it.
            if (mCache.TryGetTextFile(addedInfo.Path, out Codice.CM.Client.Differences.IFileDiffComparable fileContent))
                return fileContent;

            fileContent = mDiffComparableBuilder.BuildDiffComparable(
                addedInfo.Path, Codice.CM.Client.Differences.FileDiff.CHANGES_PER_UNIT_MOCK_HASH);

            mCache.SetTextFile(addedInfo.Path, fileContent);

            return fileContent;
        }

        CandidateTextFileLruCache mCache;
        SimilarityMatcherTxtDiffComparableBuilder mDiffComparableBuilder;
    }

    internal class CachedEncodingProvider : FileSimilarityCalculator.IEncodingProvider
    {
        public System.Text.Encoding GetEncoding(string path)
        {
            System.Text.Encoding encoding;

            if (!mCachedEncodingTypes.TryGetValue(path, out encoding))
            {
                encoding = Codice.Client.Common.EncodingManager.GetEncoding(path);
                // The first request for a path asks EncodingManager; later ones for the same path,
                // matched by the dictionary's default case-sensitive comparison, reuse the stored
                // value.
                mCachedEncodingTypes.Add(path, encoding);
            }

            return encoding;
        }

        System.Collections.Generic.Dictionary<string, System.Text.Encoding> mCachedEncodingTypes =
            new System.Collections.Generic.Dictionary<string, System.Text.Encoding>();
    }
}
