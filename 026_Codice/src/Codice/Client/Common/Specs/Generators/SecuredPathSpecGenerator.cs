/*
 * Builds a SecuredPathSpec from path:/p[#tag]@repspec, splitting an optional tag off the path at
 * the first '#'.
 */
using System;

using Codice.CM.Common;

namespace Codice.Client.Common.Specs.Generators
{
    internal static class SecuredPathSpecGenerator
    {
        internal static SecuredPathSpec Gen(
            string spec,
            RepositorySpec defaultRepSpec,
            string defaultServer)
        {
            if (!spec.StartsWith("path:"))
                return null;

            SecuredPathSpec retSpec = new SecuredPathSpec();
            // The tag stays empty when the path has no '#'.
            retSpec.tag = string.Empty;

            retSpec.repSpec = ExtractRepSpecFromSpec.Extract(
                spec, defaultRepSpec, defaultServer);

            retSpec.path = ExtractSpecString.Extract(spec, "path:");

            // /main/Security#t1 splits into the path /main/Security and the tag t1.
            int positionSeparatorIndex = retSpec.path.IndexOf("#");

            if (positionSeparatorIndex == -1)
                return retSpec;

            if (!IsValidPositionSeparator(retSpec.path, positionSeparatorIndex))
                return null;

            retSpec.tag = retSpec.path.Substring(positionSeparatorIndex + 1);
            retSpec.path = retSpec.path.Substring(0, positionSeparatorIndex);
            return retSpec;
        }

        /// <summary>
        /// Rejects a '#' that is the first or last character, as in #t1 or /main#, since that
        /// leaves an empty path or an empty tag.
        /// </summary>
        static bool IsValidPositionSeparator(
            string path, int positionSeparatorIndex)
        {
            if (positionSeparatorIndex == 0)
                return false;

            if (positionSeparatorIndex == path.Length - 1)
                return false;

            return true;
        }
    }
}
