using System;

namespace Codice.Utils
{
    /// <summary>
    /// The PLASTIC_HOME environment variable, which points the user config folder elsewhere.
    /// </summary>
    public static class PlasticHomeEnvironmentVariable
    {
        public static string GetValue()
        {
            return Environment.GetEnvironmentVariable(NAME);
        }

        const string NAME = "PLASTIC_HOME";
    }
}
