using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// The edition a license grants, as the license information prints it: the name of its
    /// Edition value (Enterprise, Team, Cloud, Dvcs), or the number itself for a value that
    /// names no edition.
    /// </summary>
    internal static class LicenseEditionTypes
    {
        internal static string GetEditionString(LicenseData license)
        {
            if (!System.Enum.IsDefined(typeof(Edition), license.Edition))
                return license.Edition.ToString();

            return ((Edition)license.Edition).ToString();
        }
    }
}
