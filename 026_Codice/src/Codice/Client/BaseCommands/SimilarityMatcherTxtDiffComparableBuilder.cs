/*
 * Creates TextFile comparables for the similarity matcher, fixing the comparison method once per
 * builder and picking an encoding for each path.
 */
using Codice.CM.Client.Differences;

namespace Codice.Client.BaseCommands
{
    internal class SimilarityMatcherTxtDiffComparableBuilder
    {
        Codice.CM.Client.Differences.ComparisonMethodTypes mComparisonMethod;
        /// <summary>
        /// A single provider instance serves every BuildDiffComparable call made on this builder.
        /// </summary>
        CachedEncodingProvider mEncodingProvider = new CachedEncodingProvider();

        internal SimilarityMatcherTxtDiffComparableBuilder(bool bIgnoreEolAndWhitespaces)
        {
            // When true, the IgnoreEolWhiteSpaces method is used; otherwise the comparison is plain
            // text.
            mComparisonMethod = bIgnoreEolAndWhitespaces ? 
                    Codice.CM.Client.Differences.ComparisonMethodTypes.IgnoreEolWhiteSpaces : 
                    Codice.CM.Client.Differences.ComparisonMethodTypes.NotIgnore;
        }

        /// <summary>
        /// Each call wraps the given path and hash with the builder's comparison method and the
        /// encoding the shared provider returns for that path.
        /// </summary>
        internal TextFile BuildDiffComparable(
            string path, byte[] hash)
        {
            return new TextFile(
                path, 
                hash, 
                mComparisonMethod, 
                mEncodingProvider.GetEncoding(path));         
        }
    }
}
