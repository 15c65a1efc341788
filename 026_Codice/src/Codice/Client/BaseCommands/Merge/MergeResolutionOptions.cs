/*
 * Holds how file conflicts in a merge get resolved: a default resolution type, a default
 * contributor type, optional per-conflict overrides of each, a text comparison method, two
 * encodings and two switches. The shorter constructors all chain into the nine-argument one. They
 * fill absent overrides with null, an absent comparison method and encodings with empty strings,
 * and absent switches with false. Callers ask GetMergeResolutionType and GetMergeContributorType
 * for each FileConflict, and both fall back to the defaults whenever no override applies.
 */
using System.Collections.Generic;

using Codice.CM.Client.Differences.Merge;
using Codice.CM.Common.Merge;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.Merge
{
    public class MergeResolutionOptions
    {
        /// <summary>
        /// Used when only the switches matter: the comparison method and both encodings become
        /// empty strings and no overrides are kept.
        /// </summary>
        public MergeResolutionOptions(string resolutionType, MergeContributorType contributorType,
            bool bSkipPromotedCheck, bool bIsInteractiveFileConflictsResolutionDisabled) :
            this(resolutionType, contributorType, string.Empty, string.Empty, string.Empty,
                bSkipPromotedCheck, bIsInteractiveFileConflictsResolutionDisabled)
        {
        }

        /// <summary>
        /// Chains on with both switches false and no per-conflict overrides.
        /// </summary>
        public MergeResolutionOptions(string resolutionType,
            MergeContributorType contributorType,
            string comparisonMethod, string defaultEnconding, string resultEncoding) :
            this(resolutionType, contributorType, comparisonMethod, defaultEnconding, resultEncoding,
                false, false)
        {
        }

        /// <summary>
        /// Both override maps are passed as null, so every per-conflict lookup answers with the
        /// defaults.
        /// </summary>
        public MergeResolutionOptions(string resolutionType, MergeContributorType contributorType,
            string comparisonMethod, string defaultEnconding, string resultEncoding,
            bool bSkipPromotedCheck, bool bIsInteractiveFileConflictsResolutionDisabled) :
            this(resolutionType, null, contributorType, null,
                comparisonMethod, defaultEnconding, resultEncoding,
                bSkipPromotedCheck, bIsInteractiveFileConflictsResolutionDisabled)
        {
        }

        public MergeResolutionOptions(string resolutionType,
            Dictionary<FileConflict, string> resolutionTypeOverrides,
            MergeContributorType contributorType,
            Dictionary<FileConflict, MergeContributorType> contributorTypeOverrides,
            string comparisonMethod, string defaultEnconding, string resultEncoding) :
            this(resolutionType, resolutionTypeOverrides, contributorType, contributorTypeOverrides,
                comparisonMethod, defaultEnconding, resultEncoding, false, false)
        {
        }

        public MergeResolutionOptions(string resolutionType,
            Dictionary<FileConflict, string> resolutionTypeOverrides,
            MergeContributorType contributorType,
            Dictionary<FileConflict, MergeContributorType> contributorTypeOverrides,
            string comparisonMethod, string defaultEnconding, string resultEncoding,
            bool bSkipPromotedCheck, bool bIsInteractiveFileConflictsResolutionDisabled)
        {
            // A null or empty type falls back to the name that MergeResolutionType.Forced.ToString
            // gives, which is not lowercased. Any other type is lowercased, so "Forced" from the
            // caller is stored as "forced".
            mResolutionType = resolutionType != null && resolutionType != string.Empty ?
                resolutionType.ToLower() : MergeResolutionType.Forced.ToString();
            // The override maps are kept by reference and may be null; the lookups below test for
            // null before using them.
            mResolutionOverrides = resolutionTypeOverrides;
            mDefaultContributorType = contributorType;
            mContributorOverrides = contributorTypeOverrides;
            mComparisonMethod = comparisonMethod;
            mDefaultEncoding = defaultEnconding;
            mResultEncoding = resultEncoding;
            mbSkipPromotedCheck = bSkipPromotedCheck;
            mbIsInteractiveFileConflictsResolutionDisabled = bIsInteractiveFileConflictsResolutionDisabled;
        }

        /// <summary>
        /// The encodings and the comparison method stay settable after construction, unlike the
        /// readonly resolution fields.
        /// </summary>
        public string DefaultEncoding { get { return mDefaultEncoding; } set { mDefaultEncoding = value; } }
        public string ResultEncoding { get { return mResultEncoding; } set { mResultEncoding = value; } }
        public string ComparisonMethod { get { return mComparisonMethod; } set { mComparisonMethod = value; } }

        internal bool SkipPromotedCheck { get { return mbSkipPromotedCheck; } }
        internal MergeContributorType DefaultMergeContributorType { get { return mDefaultContributorType; } }
        internal string DefaultMergeResolutionType { get { return mResolutionType; } }
        internal bool IsInteractiveFileConflictsResolutionDisabled
        {
            get { return mbIsInteractiveFileConflictsResolutionDisabled; }
        }

        internal string GetMergeResolutionType(FileConflict fileConflict)
        {
            // A null map means no overrides at all, so the default is answered without a lookup.
            if (mResolutionOverrides == null)
                return mResolutionType;

            string resolutionType;

            // An override value is returned exactly as stored; it is not lowercased the way the
            // default is.
            if (mResolutionOverrides.TryGetValue(fileConflict, out resolutionType))
            {
                return resolutionType;
            }

            return mResolutionType;
        }

        /// <summary>
        /// Uses the same fallback scheme as GetMergeResolutionType: a null map, or no entry for the
        /// conflict, yields the default contributor type.
        /// </summary>
        internal MergeContributorType GetMergeContributorType(FileConflict fileConflict)
        {
            if (mContributorOverrides == null)
                return mDefaultContributorType;

            MergeContributorType resolutionType;
            if (mContributorOverrides.TryGetValue(fileConflict, out resolutionType))
                return resolutionType;

            return mDefaultContributorType;
        }

        /// <summary>
        /// After construction this is either the lowercased caller value or the Forced default, so
        /// it is never null or empty.
        /// </summary>
        readonly string mResolutionType;
        readonly Dictionary<FileConflict, string> mResolutionOverrides;

        readonly MergeContributorType mDefaultContributorType;
        readonly Dictionary<FileConflict, MergeContributorType> mContributorOverrides;

        readonly bool mbSkipPromotedCheck;
        readonly bool mbIsInteractiveFileConflictsResolutionDisabled;

        string mComparisonMethod;
        string mDefaultEncoding;
        string mResultEncoding;
    }
}
