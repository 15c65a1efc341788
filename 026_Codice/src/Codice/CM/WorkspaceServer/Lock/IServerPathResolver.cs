namespace Codice.CM.WorkspaceServer.Lock
{
    /// <summary>
    /// Turns a workspace cm path into the path the server knows the item by.
    /// </summary>
    internal interface IServerPathResolver
    {
        string GetServerCmPath(string cmPath);
    }
}
