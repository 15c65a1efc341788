using Codice.Utils;

namespace Codice.CM.Common
{
    /// <summary>
    /// Texts of the message keys a server sends, from the "server" translation file; a key with
    /// no text gives the key itself.
    /// </summary>
    public static class ServerLocalization
    {
        public static void SetLanguage(string language)
        {
            mLanguage = language;
        }

        public static string GetString(string key)
        {
            if (mTranslator == null)
                mTranslator = new LocalizationTranslator<string>(FILE_NAME, mLanguage);

            string translation = mTranslator.Translate(key);

            return string.IsNullOrEmpty(translation) ? key : translation;
        }

        const string FILE_NAME = "server";

        static string mLanguage;
        static LocalizationTranslator<string> mTranslator;
    }
}
