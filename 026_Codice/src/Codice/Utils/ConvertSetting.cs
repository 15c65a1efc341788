using System;
using System.Collections.Generic;

namespace Codice.Utils
{
    /// <summary>
    /// Stores a list setting as one string joined by a separator and reads it back.
    /// </summary>
    public static class ConvertSetting
    {
        public static List<string> ToList(string value, string separator)
        {
            if (string.IsNullOrEmpty(value))
                return new List<string>();

            return new List<string>(value.Split(
                new string[] { separator }, StringSplitOptions.RemoveEmptyEntries));
        }

        public static string ToString(List<string> values, string separator)
        {
            if (values == null)
                return string.Empty;

            return string.Join(separator, values);
        }
    }
}
