/*
 * Names a workspace and the client machine it belongs to.
 */
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class WorkspaceSpec : ObjectSpec
    {
        public string ClientMachine;
        public string WorkspaceName;
    }
}
