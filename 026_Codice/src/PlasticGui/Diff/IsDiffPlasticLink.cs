/*
 * Decides whether a link string is a diff link for a given object kind, using only substring
 * tests. Every predicate first requires CheckIsDiffPlasticlink, meaning IsPlasticLink.Check must
 * pass and the string must end with "/diff". The kind word may appear anywhere in the string. The
 * changeset and label forms are split by the ".." separator: the single-object forms require it to
 * be absent and the two-object forms require it to be present. The branch and shelveset forms
 * ignore the separator.
 */
using System;
using Codice.CM.Common;

namespace PlasticGui.Diff
{
    public static class IsDiffPlasticLink
    {
        internal const string DIFF_TEXT = "/diff";
        internal const string BRANCHES_TEXT = "branches";
        internal const string CHANGESETS_TEXT = "changesets";
        internal const string LABELS_TEXT = "labels";
        internal const string SHELVESETS_TEXT = "shelvesets";
        /// <summary>
        /// The same ".." text is what GetDiffPlasticLinkSpec.GetTwoSpecs splits on, so "10..12"
        /// names two sides.
        /// </summary>
        internal const string TWO_SIDES_SEPARATOR = "..";

        public static bool ForBranch(string plasticlink)
        {
            return CheckIsDiffPlasticlink(plasticlink)
                && plasticlink.Contains(BRANCHES_TEXT);
        }

        public static bool ForChangeset(string plasticlink)
        {
            return CheckIsDiffPlasticlink(plasticlink)
                && plasticlink.Contains(CHANGESETS_TEXT)
                && !plasticlink.Contains(TWO_SIDES_SEPARATOR);
        }

        public static bool ForLabel(string plasticlink)
        {
            return CheckIsDiffPlasticlink(plasticlink)
                && plasticlink.Contains(LABELS_TEXT)
                && !plasticlink.Contains(TWO_SIDES_SEPARATOR);
        }

        public static bool ForShelveset(string plasticlink)
        {
            return CheckIsDiffPlasticlink(plasticlink)
                && plasticlink.Contains(SHELVESETS_TEXT);
        }

        public static bool ForTwoChangesets(string plasticlink)
        {
            return CheckIsDiffPlasticlink(plasticlink)
                && plasticlink.Contains(CHANGESETS_TEXT)
                && plasticlink.Contains(TWO_SIDES_SEPARATOR);
        }

        public static bool ForTwoLabels(string plasticlink)
        {
            return CheckIsDiffPlasticlink(plasticlink)
                && plasticlink.Contains(LABELS_TEXT)
                && plasticlink.Contains(TWO_SIDES_SEPARATOR);
        }

        /// <summary>
        /// The comparison is case-sensitive, so a link ending in "/Diff" is rejected.
        /// </summary>
        public static bool CheckIsDiffPlasticlink(string plasticlink)
        {
            return IsPlasticLink.Check(plasticlink)
                && plasticlink.EndsWith(DIFF_TEXT);
        }
    }
}
