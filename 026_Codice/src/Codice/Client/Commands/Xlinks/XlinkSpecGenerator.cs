/*
 * Builds the text spec of an xlink from its GUID, name, root, target changeset GUID and
 * repository, putting the relrepo or relserver keyword in place of a relative repository or
 * server.
 */
using Codice.CM.Common.Tree;

namespace Codice.Client.Commands.Xlinks
{
    public class XlinkSpecGenerator
    {
        public static string GetSpec(Xlink xlink)
        {
            string spec = xlink.Writable ?
                XlinkConstants.WRITABLE_XLINK :
                XlinkConstants.READONLY_XLINK;

            string repSpecName = xlink.RelativeRepository ?
                XlinkConstants.RELATIVE_REPO :
                xlink.RepSpec.Name;

            string repSpecServer = xlink.RelativeServer ?
                XlinkConstants.RELATIVE_SERVER :
                xlink.RepSpec.Server;

            // Layout is prefix, GUID, colon, name, colon, root, then changeset GUID, repository
            // and server joined by @; RepSpec is read only when the matching relative flag is off.
            return string.Format("{0}{1}:{2}:{3}@{4}@{5}@{6}",
                    spec,
                    xlink.GUID.ToString(),
                    xlink.Name,
                    xlink.Root,
                    xlink.ChangesetGuid.ToString(),
                    repSpecName,
                    repSpecServer
                );
        }
    }
}
