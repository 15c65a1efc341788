/*
 * Turns merge spec text into spec objects through a SpecGenerator built with the given repository.
 * ResolveMergeSourceSpec chooses the kind of spec from the prefix or from a # separator.
 * GetAncestorSpec resolves only changeset specs and GetDestinationSpec only branch specs.
 */
using System;
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public static class MergeSpecResolver
    {
        public static RepObjectSpec ResolveMergeSourceSpec(
            string spec, RepositoryInfo defaultRepInfo)
        {
            // Null or empty text means there is no spec, so null is returned instead of an error.
            if (string.IsNullOrEmpty(spec))
                return null;

            SpecGenerator specGenerator = new SpecGenerator(defaultRepInfo);

            // The prefixes are tested in this order and are case-sensitive; these three cases pass
            // true to the generator, while the plain branch case below passes false.
            if (spec.StartsWith("cs:"))
                return specGenerator.GenChangesetSpec(true, spec);

            if (spec.StartsWith("lb:"))
                return specGenerator.GenMarkerSpec(true, spec);

            if (spec.StartsWith("sh:"))
                return specGenerator.GenShelveSpec(true, spec);

            // Text with no # becomes a branch spec; otherwise everything up to and including the
            // first # is dropped, so "main#BL1" is resolved as the marker spec "BL1".
            int separatorPos = spec.IndexOf("#");

            if (separatorPos == -1)
                return specGenerator.GenBranchSpec(false, spec);

            string afterMarkerSpec = spec.Substring(
                separatorPos + 1, spec.Length - separatorPos - 1);

            return specGenerator.GenMarkerSpec(true, afterMarkerSpec);
        }

        public static ChangesetSpec GetAncestorSpec(
            string ancestorSpec, RepositoryInfo repInfo)
        {
            if (string.IsNullOrEmpty(ancestorSpec))
                return null;

            SpecGenerator specGenerator = new SpecGenerator(repInfo);

            ChangesetSpec result = specGenerator.GenChangesetSpec(false, ancestorSpec);

            // When the generator returns null, ExceptIncorrectSpec is called with the text; if
            // that call returns normally, null is still returned.
            if (result == null)
                specGenerator.ExceptIncorrectSpec(ancestorSpec);

            return result;
        }

        public static BranchSpec GetDestinationSpec(
            string destinationSpec, RepositoryInfo repInfo)
        {
            if (string.IsNullOrEmpty(destinationSpec))
                return null;

            SpecGenerator specGenerator = new SpecGenerator(repInfo);

            BranchSpec result = specGenerator.GenBranchSpec(false, destinationSpec);

            // An unresolved destination fails with INVALID_MERGE_DST_BR_SPEC instead of returning
            // null.
            if (result == null)
                throw new CmClientException("INVALID_MERGE_DST_BR_SPEC");

            return result;
        }
    }
}
