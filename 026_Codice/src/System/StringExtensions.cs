namespace System
{
    public static class StringExtensions
    {
        /// <summary>
        /// String Extension method, do a Contains operation using InvariantCultureIgnoreCase
        /// </summary>
        /// <param name="sourceString">Source string</param>
        /// <param name="toCheck">String to check</param>
        public static bool ContainsInvariantCultureIgnoreCase(this String sourceString, String toCheck)
        {
            // A null source yields false instead of throwing. An empty toCheck yields true for any
            // non-null source.
            return sourceString != null ? sourceString.IndexOf(toCheck, StringComparison.InvariantCultureIgnoreCase) >= 0 : false;
        }
    }
}
