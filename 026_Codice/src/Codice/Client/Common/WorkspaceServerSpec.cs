/*
 * Object spec naming a workspace server, filled by the wkserver: spec parser.
 */
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class WorkspaceServerSpec : ObjectSpec
    {
        public string ServerName;
    }
}
