/*
 * Builds a bucketed index of rule strings, so a path lookup only scans the rules that share its
 * key, and nests buckets that grow large. Initialize sorts the rules longest first and sets the
 * top-level key size to the shortest rule's length. It then fills SimpleList buckets, and
 * SplitBigValues turns any bucket of 50 or more rules into a nested DistributedList keyed by that
 * bucket's own shortest length. Lookups descend the nesting with the same IKeyGenerator and
 * comparer at every level.
 */
using System;
using System.Collections.Generic;

namespace Codice.Client.Commands.Matcher
{
    /// <summary>
    /// Splits a huge list of strings in a distributed structure (a dictionary) with several
    /// smaller string lists. Each list in the dictionary is stored by a key.
    /// To avoid overfeeding the dictionary with too many keys, a keySize parameter is used.
    /// To be able to choose the correct list for each string we just need to calculate
    /// the key for the given path and using TryGetValue to obtain the smaller list.
    /// </summary>
    internal class DistributedStringRuleList
    {
        private DistributedStringRuleList()
        {
        }

        internal static DistributedStringRuleList Build(
            List<string> rules, IKeyGenerator keyGenerator, IEqualityComparer<string> pathComparer)
        {
            DistributedStringRuleList result = new DistributedStringRuleList();
            result.Initialize(rules, keyGenerator, pathComparer);
            return result;
        }

        /// <summary>
        /// Returns null both when no rules were given and when no bucket matches the path's key;
        /// callers treat both as no match.
        /// </summary>
        internal IList<string> GetRulesForPath(string path)
        {
            if (mDistributedRules == null)
                return null;

            return mDistributedRules.GetRules(path);
        }

        void Initialize(List<string> rules, IKeyGenerator keyGenerator, IEqualityComparer<string> pathComparer)
        {
            // With no rules mDistributedRules stays null, which GetRulesForPath reports as null.
            if (rules.Count == 0)
                return;

            if (rules.Count > 1)
            {
                // Sorts the caller's list in place. Longest first puts the shortest rule last,
                // where it sets the key size, and keeps every bucket in longest-first order for
                // the prefix search.
                IComparer<string> comparer = new ReverseLengthComparer();
                rules.Sort(comparer);
            }

            // Using the shortest length makes every rule at least keySize long: rules "/a/b/c",
            // "/a/x" and "/q" give keySize 2 and buckets "/a" (two rules) and "/q".
            int keySize = rules[rules.Count - 1].Length;
            mDistributedRules = new DistributedList(keyGenerator, keySize, pathComparer);

            foreach (string rule in rules)
                mDistributedRules.AddRule(rule);

            mDistributedRules.SplitBigValues(pathComparer);
        }

        DistributedList mDistributedRules;

        class ReverseLengthComparer : IComparer<string>
        {
            /// <summary>
            /// Longer strings sort first; equal lengths compare as equal, so their order after Sort
            /// is unspecified.
            /// </summary>
            public int Compare(string x, string y)
            {
                if (x.Length == y.Length)
                    return 0;

                return x.Length < y.Length ? 1 : -1;
            }
        }

        interface IPartialList
        {
            IList<string> GetRules(string path);

            void AddRule(string rule);
        }

        /// <summary>
        /// Leaf bucket whose GetRules ignores the path and returns every added rule, which lets
        /// SplitBigValues call it with null.
        /// </summary>
        class SimpleList : IPartialList
        {
            internal static bool IsSimpleList(IPartialList partialList)
            {
                return partialList is SimpleList;
            }

            public IList<string> GetRules(string path)
            {
                return mRules;
            }

            public void AddRule(string rule)
            {
                mRules.Add(rule);
            }

            IList<string> mRules = new List<string>();
        }

        class DistributedList : IPartialList
        {
            internal DistributedList(
                IKeyGenerator keyGenerator, int keySize, IEqualityComparer<string> pathComparer)
            {
                mKeyGenerator = keyGenerator;
                mRules = new Dictionary<string, IPartialList>(pathComparer);
                mKeySize = keySize;
            }

            public IList<string> GetRules(string path)
            {
                string key = GetKey(path);

                IPartialList partialList;
                if (!mRules.TryGetValue(key, out partialList))
                    return null;

                return partialList.GetRules(path);
            }

            public void AddRule(string rule)
            {
                string key = GetKey(rule);
                IPartialList partialList;
                if (!mRules.TryGetValue(key, out partialList))
                {
                    partialList = new SimpleList();
                    mRules[key] = partialList;
                }

                partialList.AddRule(rule);
            }

            /// <summary>
            /// Iterates over a copy of the keys because buckets are reassigned inside the loop.
            /// </summary>
            internal void SplitBigValues(IEqualityComparer<string> pathComparer)
            {
                IList< string > keys = new List<string>(mRules.Keys);
                foreach (string key in keys)
                {
                    IPartialList partialList;

                    if (!mRules.TryGetValue(key, out partialList))
                        continue;

                    if (!SimpleList.IsSimpleList(partialList))
                        continue;

                    IList<string> partialRules = partialList.GetRules(null);
                    if (partialRules.Count < SIZE_TO_SPLIT)
                        continue;

                    // The bucket is longest first, so its last rule is its shortest. If that
                    // equals the current key size, a nested level could not use a longer key, so
                    // the bucket stays flat. Otherwise a bucket of 60 rules with a shortest length
                    // of 5 is re-keyed on 5 characters.
                    int keySize = partialRules[partialRules.Count - 1].Length;
                    if (keySize == mKeySize)
                        continue;

                    DistributedList distributedList = ConverToDistributed(
                        keySize, partialRules, pathComparer);

                    // A nested list with a single key would add a level without narrowing the
                    // search, so the flat bucket is kept.
                    if (distributedList.mRules.Count == 1)
                        continue;

                    mRules[key] = distributedList;
                }
            }

            DistributedList ConverToDistributed(
                int keySize, IList<string> rules, IEqualityComparer<string> pathComparer)
            {
                DistributedList result = new DistributedList(mKeyGenerator, keySize, pathComparer);

                foreach (string rule in rules)
                    result.AddRule(rule);

                // Recursion ends because each nested level uses a key size strictly greater than
                // its parent's, and rule lengths bound it.
                result.SplitBigValues(pathComparer);

                return result;
            }

            /// <summary>
            /// Returns the path whole when it is shorter than the key size, so CalculateKey never
            /// gets a size beyond the string's length.
            /// </summary>
            string GetKey(string path)
            {
                if (path.Length < mKeySize)
                    return path;
                return mKeyGenerator.CalculateKey(path, mKeySize);
            }

            readonly Dictionary<string, IPartialList> mRules;
            readonly IKeyGenerator mKeyGenerator;

            /// <summary>
            /// Always overwritten by the constructor; the -1 initializer is never read.
            /// </summary>
            int mKeySize = -1;

            private const int SIZE_TO_SPLIT = 50;
        }
    }
}
