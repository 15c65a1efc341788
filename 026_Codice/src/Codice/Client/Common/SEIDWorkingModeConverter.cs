/*
 * Parses a working mode name into SEIDWorkingMode, ignoring case. When parsing throws, as for
 * null, empty or unknown text, it falls back to NameWorkingMode.
 */
using System;

using Codice.CM.Common;

namespace Codice.Client.Common
{
    public static class SEIDWorkingModeConverter
    {
        public static SEIDWorkingMode GetEnumWorkingMode(string mode)
        {
            try
            {
                return (SEIDWorkingMode)Enum.Parse(typeof(SEIDWorkingMode), mode, true);
            }
            catch
            {
                return SEIDWorkingMode.NameWorkingMode;
            }
        }
    }
}
