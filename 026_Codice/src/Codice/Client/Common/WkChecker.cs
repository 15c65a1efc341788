namespace Codice.Client.Common
{
    /// <summary>
    /// Tells the workspace configuration directory (.plastic by default) from the user's items.
    /// </summary>
    public static class WkChecker
    {
        public static bool IsWkConfigDir(string name)
        {
            return PathHelper.IsSameName(name, ClientConfig.Get().GetWkConfigDir());
        }
    }
}
