/*
 * Provides two shared string equality comparers, one exact and one case-insensitive, for
 * hash-based collections. Equals and GetHashCode use pointer loops over the chars while everything
 * seen is ASCII (at most 0x7F). Once a non-ASCII char matters, they fall back to culture-invariant
 * comparison or hashing of the whole string, since a culture comparison can treat different code
 * units as equal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Codice.Client.Common
{
    public class FastPathComparer
    {
        const char LAST_ASCII = '\x7F';

        /// <summary>
        /// These are shared instances that callers pass wherever an IEqualityComparer&lt;string&gt;
        /// is expected.
        /// </summary>
        public static IEqualityComparer<string> Fast = new InvariantComparer();
        public static IEqualityComparer<string> FastIgnoreCase = new IgnoreCaseInvariantComparer();

        class InvariantComparer : IEqualityComparer<string>
        {
            /// <summary>
            /// The loop compares two chars per step by reading them as one Int32. When the lengths
            /// differ, only the common prefix is compared, so a matching prefix still ends in false
            /// through sameStrLength.
            /// </summary>
            unsafe public bool Equals(string x, string y)
            {
                if ((object)x == (object)y)
                    return true;

                if ((object)x == null || (object)y == null)
                    return false;

                bool sameStrLength = x.Length == y.Length;
                int i, len = sameStrLength ? x.Length : Math.Min(x.Length, y.Length);

                fixed (char* fpX = x, fpY = y)
                {
                    for (i = 0; i < len; i += 2)
                    {
                        // If the pair differs and any of its four chars is non-ASCII, the answer
                        // comes from the invariant culture. If all four are ASCII, the strings are
                        // unequal. For example, "ab" against "aB" gives false here.
                        if (*(Int32*)(fpX + i) != *(Int32*)(fpY + i))
                        {
                            if (fpX[i] > LAST_ASCII || fpY[i] > LAST_ASCII ||
                                (fpX + i + 1)[0] > LAST_ASCII || (fpY + i + 1)[0] > LAST_ASCII)
                            {
                                return InvariantEquals(x, y);
                            }
                            return false;
                        }
                    }

                    return sameStrLength;
                }
            }

            /// <summary>
            /// Two running hashes take alternate Int32 words, four chars per pass, and are combined
            /// at the end. Null throws ArgumentNullException rather than hashing to a value.
            /// </summary>
            unsafe public int GetHashCode(string obj)
            {
                if (obj == null)
                    throw new ArgumentNullException("obj");

                fixed (char* fp = obj)
                {
                    Int32 hash1 = (5381 << 16) + 5381;
                    Int32 hash2 = hash1;
                    char* objPtr = fp;

                    Int32* intPtr = (Int32*)objPtr;
                    int len = obj.Length;

                    // Each pass consumes four chars (two Int32 reads) and checks all four for
                    // non-ASCII; it runs while len > 2, so a 3-char tail is read in the
                    // last pass.
                    while (len > 2)
                    {
                        if ((*objPtr++) > LAST_ASCII)
                            return StringComparer.InvariantCulture.GetHashCode(obj);

                        if ((*objPtr++) > LAST_ASCII)
                            return StringComparer.InvariantCulture.GetHashCode(obj);

                        if ((*objPtr++) > LAST_ASCII)
                            return StringComparer.InvariantCulture.GetHashCode(obj);

                        if ((*objPtr++) > LAST_ASCII)
                            return StringComparer.InvariantCulture.GetHashCode(obj);

                        hash1 = ((hash1 << 5) + hash1 + (hash1 >> 27)) ^ *intPtr;
                        hash2 = ((hash2 << 5) + hash2 + (hash2 >> 27)) ^ *(intPtr + 1);

                        intPtr += 2;
                        len -= 4;
                    }

                    // A two-char tail is folded into hash1 only. For example, "abcdef" hashes
                    // "abcd" in one pass, leaves len at 2, and folds "ef" here.
                    if (len > 0)
                    {
                        if ((*objPtr) > LAST_ASCII || objPtr[1] > LAST_ASCII)
                            return StringComparer.InvariantCulture.GetHashCode(obj);

                        hash1 = ((hash1 << 5) + hash1 + (hash1 >> 27)) ^ *intPtr;
                    }

                    return hash1 + (hash2 * 1566083941);
                }
            }

            static bool InvariantEquals(string x, string y)
            {
                return CultureInfo.InvariantCulture.CompareInfo.Compare(x, y, CompareOptions.None) == 0;
            }
        }

        class IgnoreCaseInvariantComparer : IEqualityComparer<string>
        {
            /// <summary>
            /// ASCII letters are matched without case one char at a time; any other difference ends
            /// the comparison at once.
            /// </summary>
            unsafe public bool Equals(string x, string y)
            {
                if ((object)x == (object)y)
                    return true;

                if ((object)x == null || (object)y == null)
                    return false;

                bool sameStrLength = x.Length == y.Length;
                int i, len = sameStrLength ? x.Length : Math.Min(x.Length, y.Length);

                fixed (char* fpX = x, fpY = y)
                {
                    for (i = 0; i < len; i++)
                    {
                        if (*(fpX + i) != *(fpY + i))
                        {
                            if (fpX[i] != fpY[i])
                            {
                                // Clearing bit 0x20 turns a lowercase ASCII letter into its
                                // uppercase form. For example, 'a' (0x61) becomes 'A' (0x41), so
                                // 'a' against 'A' continues. Two identical lowercase letters never
                                // reach here.
                                if ('a' <= fpX[i] && fpX[i] <= 'z')
                                {
                                    if ((fpX[i] & ~0x20) == fpY[i])
                                        continue;

                                    if (fpX[i] > LAST_ASCII || fpY[i] > LAST_ASCII)
                                        return InvariantEquals(x, y);

                                    return false;
                                }
                                else if ('a' <= fpY[i] && fpY[i] <= 'z')
                                {
                                    if (fpX[i] == (fpY[i] & ~0x20))
                                        continue;

                                    if (fpX[i] > LAST_ASCII || fpY[i] > LAST_ASCII)
                                        return InvariantEquals(x, y);

                                    return false;
                                }
                                else
                                {
                                    // Neither char is a lowercase ASCII letter, so an ASCII
                                    // difference means unequal and a non-ASCII one is left to the
                                    // culture.
                                    if (fpX[i] > LAST_ASCII || fpY[i] > LAST_ASCII)
                                        return InvariantEquals(x, y);

                                    return false;
                                }
                            }
                        }
                    }

                    return sameStrLength;
                }
            }

            /// <summary>
            /// Masking with 0x5f maps a to z onto A to Z, so "abc" and "ABC" hash the same. The
            /// first non-ASCII char drops the partial hash and uses the culture-invariant
            /// ignore-case hash of the whole string.
            /// </summary>
            unsafe public int GetHashCode(string obj)
            {
                if (obj == null)
                    throw new ArgumentNullException("obj");

                fixed (char* fp = obj)
                {
                    char* ptr = fp;
                    char* end = fp + obj.Length;
                    int hash = 5381;

                    while (ptr != end)
                    {
                        if ((*ptr) > LAST_ASCII)
                            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj);

                        if ('a' <= (*ptr) && (*ptr) <= 'z')
                            hash = ((hash << 5) + hash) ^ (*ptr++ & 0x5f);
                        else
                            hash = ((hash << 5) + hash) ^ (*ptr++);
                    }
                    return hash;
                }
            }

            static bool InvariantEquals(string x, string y)
            {
                return CultureInfo.InvariantCulture.CompareInfo.Compare(
                    x, y, CompareOptions.IgnoreCase) == 0;
            }
        }
    }
}
