/*
 * Maps each security working mode to its localized display name, as an extension method on
 * SEIDWorkingMode. Each of the eight listed modes reads its own localization key. The result is
 * text only and does not affect how the mode itself behaves.
 */
using Codice.CM.Common;

namespace PlasticGui
{
    public static class EnumWorkingModeExtensions
    {
        public static string GetWorkingMode(this SEIDWorkingMode value)
        {
            switch (value)
            {
                case SEIDWorkingMode.NameWorkingMode:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.NameWorkingMode);
                case SEIDWorkingMode.NameIDWorkingMode:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.NameIdWorkingMode);
                case SEIDWorkingMode.ADWorkingMode:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.ADWorkingMode);
                case SEIDWorkingMode.LDAPWorkingMode:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.LDAPWorkingMode);
                case SEIDWorkingMode.UPWorkingMode:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.UPWorkingMode);
                case SEIDWorkingMode.TubeWorkingMode:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.TubeWorkingMode);
                case SEIDWorkingMode.SSOWorkingMode:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.SSOWorkingMode);
                case SEIDWorkingMode.OIDCWorkingMode:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.OIDCWorkingMode);
            }

            // Any mode without a case above yields an empty string rather than an exception, so
            // callers get a blank label for it.
            return string.Empty;
        }
    }
}
