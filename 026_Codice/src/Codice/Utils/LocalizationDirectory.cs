using System.IO;

namespace Codice.Utils
{
    /// <summary>
    /// The folder of the translation text files: "localization" next to the application.
    /// </summary>
    public static class LocalizationDirectory
    {
        public static string Get()
        {
            return Path.Combine(ApplicationLocation.GetAppPath(), "localization");
        }
    }
}
