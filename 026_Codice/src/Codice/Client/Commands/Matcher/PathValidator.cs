/*
 * Checks whether a slice of a rule string is free of characters that would stop it being a literal
 * path, name or extension, which lets the rule extractor tell plain text from wildcard patterns.
 * Each check runs String.IndexOfAny against one of three character sets. The sets are built on
 * first use and cached in fields, and the extension set is derived from the name set.
 */
using System.Collections.Generic;
using System.IO;

namespace Codice.Client.Commands.Matcher
{
    public class PathValidator
    {
        public bool IsValidPath(string rule, int start)
        {
            return IsValidPath(rule, start, rule.Length - start);
        }

        public bool IsValidName(string rule, int start)
        {
            return IsValidName(rule, start, rule.Length - start);
        }

        internal bool IsValidPath(string rule, int start, int count)
        {
            return rule.IndexOfAny(GetInvalidPathChars(), start, count) == -1;
        }

        internal bool IsValidName(string rule, int start, int count)
        {
            return rule.IndexOfAny(GetInvalidNameChars(), start, count) == -1;
        }

        /// <summary>
        /// Scans from start to the end of the string. The set also rejects '.', so for "*.cs"
        /// checked from 2 the text "cs" passes, but "*.tar.gz" fails because of its second dot.
        /// </summary>
        internal bool IsValidExtension(string rule, int start)
        {
            return rule.IndexOfAny(GetInvalidExtensionChars(), start) == -1;
        }

        /// <summary>
        /// Holds the platform's invalid file name characters plus '*', '?' and '/', so a valid name
        /// has no wildcard and no directory separator. Reverse only reorders the array and cannot
        /// change any check, because each caller only compares the result with -1.
        /// </summary>
        char[] GetInvalidNameChars()
        {
            if (mInvalidNameChars == null)
            {
                List<char> invalidNameChars = new List<char>(Path.GetInvalidFileNameChars());

                if (!invalidNameChars.Contains('*'))
                    invalidNameChars.Add('*');

                if (!invalidNameChars.Contains('?'))
                    invalidNameChars.Add('?');

                if (!invalidNameChars.Contains(DIR_SEPARATOR))
                    invalidNameChars.Add(DIR_SEPARATOR);

                invalidNameChars.Reverse();

                mInvalidNameChars = invalidNameChars.ToArray();
            }

            return mInvalidNameChars;
        }

        /// <summary>
        /// Unlike the name set, this one adds only the wildcards, so '/' stays allowed inside a
        /// path.
        /// </summary>
        char[] GetInvalidPathChars()
        {
            if (mInvalidPathChars == null)
            {
                List<char> invalidPathChars = new List<char>(Path.GetInvalidPathChars());

                if (!invalidPathChars.Contains('*'))
                    invalidPathChars.Add('*');

                if (!invalidPathChars.Contains('?'))
                    invalidPathChars.Add('?');

                invalidPathChars.Reverse();

                mInvalidPathChars = invalidPathChars.ToArray();
            }

            return mInvalidPathChars;
        }

        char[] GetInvalidExtensionChars()
        {
            if (mInvalidExtensionChars == null)
            {
                char[] invalidNameChars = GetInvalidNameChars();

                mInvalidExtensionChars = new char[invalidNameChars.Length + 1];

                mInvalidExtensionChars[0] = '.';

                System.Array.Copy(invalidNameChars, 0, mInvalidExtensionChars, 1, invalidNameChars.Length);
            }

            return mInvalidExtensionChars;
        }

        char[] mInvalidPathChars = null;
        char[] mInvalidNameChars = null;
        char[] mInvalidExtensionChars = null;

        const char DIR_SEPARATOR = '/';
    }
}
