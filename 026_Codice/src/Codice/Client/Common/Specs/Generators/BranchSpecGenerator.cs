/*
 * Builds a BranchSpec from a "br:" spec, with its repository and a branch name that always starts
 * with '/'.
 */
using System;

using Codice.CM.Common;

namespace Codice.Client.Common.Specs.Generators
{
    internal static class BranchSpecGenerator
    {
        internal static BranchSpec Gen(
            bool bForcePreffix,
            string spec,
            RepositorySpec defaultRepSpec,
            string defaultServer)
        {
            if (!SpecPreffixChecker.Check(bForcePreffix, "br:", ref spec))
                return null;

            BranchSpec retSpec = new BranchSpec();
            retSpec.repSpec = ExtractRepSpecFromSpec.Extract(
                spec, defaultRepSpec, defaultServer);

            retSpec.brName = ExtractSpecString.Extract(spec, "br:");

            // With no text after "br:", as in br:@rep:r, there is no name and the spec is
            // rejected.
            if (retSpec.brName == null)
                return null;

            // br:main becomes /main; br:/main stays as it is.
            if (!retSpec.brName.StartsWith("/"))
                retSpec.brName = "/" + retSpec.brName;

            return retSpec;
        }
    }
}
