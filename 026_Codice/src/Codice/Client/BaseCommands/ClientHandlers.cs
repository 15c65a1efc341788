/*
 * Registers the instances returned by each handler's Get() under their interface types in
 * CmConnection's local handler registry. This covers the workspace, operations, selector, server
 * and workspace-tree handlers.
 */
using Codice.CM.WorkspaceServer;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public static class ClientHandlers
    {
        public static void Register()
        {
            CmConnection.Get().LocalHandlers.RegisterHandler(typeof(IWorkspaceHandler),
                WorkspaceHandler.Get());

            CmConnection.Get().LocalHandlers.RegisterHandler(typeof(IOperationsHandler),
                OperationsHandler.Get());

            CmConnection.Get().LocalHandlers.RegisterHandler(typeof(ISelectorHandler),
                SelectorHandler.Get());

            CmConnection.Get().LocalHandlers.RegisterHandler(typeof(IServerHandler),
                ServerHandler.Get());

            CmConnection.Get().LocalHandlers.RegisterHandler(typeof(IWorkspaceTreeHandler),
                WorkspaceTreeHandler.Get());
        }
    }
}
