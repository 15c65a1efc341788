/*
 * Looks up localized text for the difference engine's messages by enum key, falling back to the
 * key's name when the translation is null or empty. One translator is created on the first lookup
 * with the language set at that moment and then reused, so SetLanguage only takes effect if called
 * before the first GetString.
 */
using Codice.Utils;

namespace Codice.CM.Client.Differences
{
    public static class DifferencesLocalization
	{
        public enum Name
        {
            Diff,
            BasePosition,
            CompPosition,
            OldData,
            NewData,
            Type,

            NullBaseFile,
            NullCompareFile,
            DiffNotSolutionFound,
            NotValidFileConflictType,
            NullFilePath,
            NullFileHash,
            InvalidDifferenceType,
            TooManyDifferences,

            NotDefinedFSProtection
        }

        public static void SetLanguage(string language)
        {
            mLanguage = language;
        }

        public static string GetString(
            DifferencesLocalization.Name name,
            params object[] args)
        {
            // Fills the placeholders of the translated text, or of the key name when untranslated,
            // with args.
            return string.Format(
                GetString (name), args);
        }

        public static string GetString(Name name)
        {
            string translated = GetTranslator(
                "differences", mLanguage).Translate(name);
            if (string.IsNullOrEmpty(translated))
                return name.ToString();

            return translated;
        }

        static LocalizationTranslator<Name> GetTranslator(
            string fileName, string culture)
        {
            if (mTranslator == null)
            {
                mTranslator = new LocalizationTranslator<Name>(
                    fileName, culture);
            }

            return mTranslator;
        }

        static string mLanguage;
        static LocalizationTranslator<Name> mTranslator = null;
    }
}
