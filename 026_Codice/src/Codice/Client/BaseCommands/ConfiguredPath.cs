namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// A path of a partial workspace configuration and whether it is checked (loaded).
    /// </summary>
    public class ConfiguredPath
    {
        public ConfiguredPath(string path, bool bIsChecked)
        {
            Path = path;
            IsChecked = bIsChecked;
        }

        public readonly string Path;
        public readonly bool IsChecked;
    }
}
