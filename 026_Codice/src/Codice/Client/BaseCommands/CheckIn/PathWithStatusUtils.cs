namespace Codice.Client.BaseCommands.CheckIn
{
    /// <summary>
    /// One input line of a checkin trigger: the status of the item, its path and its kind
    /// (FILE, DIR or XLINK).
    /// </summary>
    internal static class PathWithStatusUtils
    {
        internal static string PathWithStatus(
            string status, string path, bool bIsDirectory, bool bIsXlink)
        {
            string kind = bIsXlink ? "XLINK" : bIsDirectory ? "DIR" : "FILE";

            return string.Format("{0} {1} {2}", status, path, kind);
        }
    }
}
