/*
 * Builds a RevSpec for a server path at a branch, label or changeset, taking the repository from
 * the separate repository text or the default.
 */
using Codice.CM.Common;
using Codice.Client.Common.Specs;

namespace Codice.Client.Common.Specs.Generators
{
    internal static class RevServerPathSpecGenerator
    {
        internal static RevSpec Gen(
            string body,
            string brName,
            string lbName,
            string csNumber,
            string repSpec,
            RepositorySpec defaultRepSpec,
            string defaultServer)
        {
            // serverpath:/src/file.txt gives /src/file.txt, cut at the first '@'.
            string strServerPath =
                ExtractSpecString.Extract(body, "serverpath:");

            if (string.IsNullOrEmpty(strServerPath))
                return null;

            // Missing revision info returns null before the path is checked, so no exception is
            // thrown in that case.
            if (!HasEspecificRevisionInfo.Check(brName, lbName, csNumber))
                return null;

            // A path that does not start with '/' throws CmException NOT_VALID_CM_PATH instead of
            // returning null.
            if (IsValidServerPath(strServerPath))
                throw new CmException("NOT_VALID_CM_PATH", strServerPath);

            RevSpec retSpec = new RevSpec();

            retSpec.cmPath = strServerPath;
            retSpec.brName = brName;
            retSpec.lbName = lbName;

            if (!IdParser.TryParse(csNumber, out retSpec.changesetNumber))
                return null;

            if (string.IsNullOrEmpty(repSpec))
            {
                retSpec.repSpec = defaultRepSpec;
                return retSpec;
            }

            retSpec.repSpec = RepositorySpecGenerator.Gen(
                false, repSpec, defaultServer);

            return retSpec;
        }

        /// <summary>
        /// Returns true when the path does not start with '/'; the caller has already checked that
        /// it is non-empty.
        /// </summary>
        static bool IsValidServerPath(string path)
        {
            return path[0] != '/';
        }
    }
}
