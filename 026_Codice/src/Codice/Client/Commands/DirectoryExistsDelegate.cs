namespace Codice.Client.Commands
{
    /// <summary>
    /// Returns whether a directory exists at path.
    /// </summary>
    public delegate bool DirectoryExistsDelegate(string path);
}
