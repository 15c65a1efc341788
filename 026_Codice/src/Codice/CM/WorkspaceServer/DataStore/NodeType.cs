namespace Codice.CM.WorkspaceServer.DataStore
{
    /// <summary>
    /// Kind of a stored workspace tree node, told by the prefix of its stored name.
    /// </summary>
    public enum NodeType : byte
    {
        Normal,
        ReadonlyXlink,
        WritableXlink,
        Transformed
    }
}
