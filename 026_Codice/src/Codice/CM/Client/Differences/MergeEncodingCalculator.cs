/*
 * Picks the text encoding for a three-way merge result from the base, left and right encodings.
 * Each contributor's encoding is detected per file by EncodingManager, with a fallback default.
 */
using System.Text;

using Codice.Client.Common;

namespace Codice.CM.Client.Differences
{
    public static class MergeEncodingCalculator
    {
        public static Encoding GetContributorEncoding(
            string contributorPath,
            Encoding defaultEncoding)
        {
            return EncodingManager.CalcFileEncoding(
                contributorPath, defaultEncoding, false);
        }

        public static Encoding CalculateResultEncoding(
            Encoding baseEncoding, 
            Encoding leftEncoding, 
            Encoding rightEncoding)
        {
            // If one side is the very same instance as base, that side did not change its
            // encoding, so the other side's encoding wins.
            if (object.ReferenceEquals(baseEncoding, leftEncoding))
                return rightEncoding;

            if (object.ReferenceEquals(baseEncoding, rightEncoding))
                return leftEncoding;

            if (object.ReferenceEquals(leftEncoding, rightEncoding))
                return rightEncoding;

            // A missing contributor encoding loses to the one that is present.
            if (leftEncoding == null)
                return rightEncoding;

            if (rightEncoding == null)
                return leftEncoding;

            // Distinct instances can still mean the same encoding, so the code-page comparison
            // repeats the unchanged-side rule by value. A null base skips this step.
            if (baseEncoding != null)
            {
                if (baseEncoding.CodePage == leftEncoding.CodePage)
                    return rightEncoding;

                if (baseEncoding.CodePage == rightEncoding.CodePage)
                    return leftEncoding;
            }

            // With both sides changed, the priority is UTF-16 (right side first), then UTF-8, then
            // UTF-7, and finally null for the caller to resolve. Example: left UTF-8 against right
            // Windows-1252 with no base gives left. Between two UTF-8 encodings, the shared
            // BOM-less instance is preferred.
            if (rightEncoding is UnicodeEncoding)
                return rightEncoding;

            if (leftEncoding is UnicodeEncoding)
                return leftEncoding;

            if (rightEncoding is UTF8Encoding)
            {
                if (object.ReferenceEquals(
                        leftEncoding, EncodingManager.UTF8WithoutBOM))
                    return leftEncoding;

                return rightEncoding;
            }

            if (leftEncoding is UTF8Encoding)
            {
                if (object.ReferenceEquals(
                        rightEncoding, EncodingManager.UTF8WithoutBOM))
                    return rightEncoding;

                return leftEncoding;
            }

            if (rightEncoding is UTF7Encoding)
                return rightEncoding;

            if (leftEncoding is UTF7Encoding)
                return leftEncoding;

            return null;
        }
    }
}
