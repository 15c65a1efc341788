/*
 * Key names for saved window settings. LocationX and LocationY are stored under LEFT and TOP, not
 * under their own names.
 */
namespace Codice.Client.Common
{
    public static class WindowSettingsConstant
    {
        public const string Maximized = "MAXIMIZED";
        public const string Width = "WIDTH";
        public const string Height = "HEIGHT";
        public const string LocationX = "LEFT";
        public const string LocationY = "TOP";
    }
}
