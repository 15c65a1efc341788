/*
 * Resolves merge tool texts through one translator built lazily from the "mergetool" file, falling
 * back to the key's name when no text is found.
 */
namespace MergetoolGui
{
    /// <summary>
    /// Interface texts for the merge tool; each Name member is the key looked up in the
    /// translation file.
    /// </summary>
    public static class MergetoolLocalization
    {
        public enum Name
        {
            UnexpectedError,
        }

        /// <summary>
        /// Takes effect only if called before the first GetString, since the translator is built
        /// once with the language set at that time and is then kept.
        /// </summary>
        public static void SetLanguage(string language)
        {
            mLanguage = language;
        }

        public static string GetString(Name name, params object[] args)
        {
            // The translated text is the format string, so its placeholders must match args; with
            // no text, the bare name such as "UnexpectedError" is used.
            return string.Format(GetString(name), args);
        }

        public static string GetString(Name name)
        {
            string localizedMessage = GetTranslator("mergetool", mLanguage).Translate(name);

            if (string.IsNullOrEmpty(localizedMessage))
                return name.ToString();

            return localizedMessage;
        }

        static Codice.Utils.LocalizationTranslator<Name> GetTranslator(
            string fileName, string culture)
        {
            if (mTranslator == null)
            {
                mTranslator = new Codice.Utils.LocalizationTranslator<Name>(
                    fileName, culture);
            }

            return mTranslator;
        }

        static string mLanguage;
        static Codice.Utils.LocalizationTranslator<Name> mTranslator;
    }
}
