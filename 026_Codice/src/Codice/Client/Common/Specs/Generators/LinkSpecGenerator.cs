/*
 * Parses lnk:name#src##dst into a UserLinkSpec, handing the source and destination texts to a
 * caller-supplied resolver and returning null when either cannot be resolved.
 */
using System;

using Codice.CM.Common;

namespace Codice.Client.Common.Specs.Generators
{
    internal static class LinkSpecGenerator
    {
        /// <summary>
        /// Resolver that returns null for text it cannot turn into an object spec.
        /// </summary>
        internal delegate RepObjectSpec GetRepObjectSpec(string spec);

        internal static UserLinkSpec Gen(
            bool bForcePreffix,
            string spec,
            RepositorySpec defaultRepSpec,
            string defaultServer,
            GetRepObjectSpec getRepObjectSpec)
        {
            if (!SpecPreffixChecker.Check(bForcePreffix, "lnk:", ref spec))
                return null;

            // lnk:linkName#srcobj##dstobj@repspec (as user type to know if the objects are folders and files...)
            // separator required #
            // separator required ##

            int binarySep2Pos = spec.IndexOf("##");

            if (binarySep2Pos == -1)
                return null;

            int binarySepPos = spec.IndexOf("#");

            // The first '#' must come before the "##"; lnk:a##b has only the double one and is
            // rejected.
            if (binarySepPos == binarySep2Pos)
                return null;

            // For lnk:parent#23##37, '#' is at 10 and "##" at 13, giving name parent, source 23
            // and destination 37.
            string lnkName = spec.Substring("lnk:".Length, binarySepPos - "lnk:".Length);
            string srcObj = spec.Substring(binarySepPos+1, binarySep2Pos-binarySepPos-1);
            // The destination takes everything after "##", including any '@' suffix.
            string dstObj = spec.Substring(binarySep2Pos + 2, spec.Length-binarySep2Pos-2);

            RepObjectSpec srcRepObjSpec = getRepObjectSpec(srcObj);

            if (srcRepObjSpec == null)
                return null;

            RepObjectSpec dstRepObjSpec = getRepObjectSpec(dstObj);

            if (dstRepObjSpec == null)
                return null;

            return new UserLinkSpec()
            {
                lnkName = lnkName,
                srcObj = srcRepObjSpec,
                dstObj = dstRepObjSpec,
            };
        }
    }
}
