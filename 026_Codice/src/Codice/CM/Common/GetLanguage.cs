/*
 * Maps the thread's UI culture, then its formatting culture, to a short language code, accepting
 * only English, Spanish, Korean, Japanese or Chinese. Chinese is split into "-Hans" or "-Hant"
 * from the culture's display name, and an unsupported culture gives an empty string.
 */
using System.Globalization;
using System.Threading;

using Codice.LogWrapper;

namespace Codice.CM.Common
{
    public static class GetLanguage
    {
        public static string FromCurrentCulture()
        {
            string result;

            //The CurrentCulture is read as a fallback value.
            result = FromCultureInfo(
                Thread.CurrentThread.CurrentUICulture);

            if (IsValidLanguage(result))
                return result;

            result = FromCultureInfo(
                Thread.CurrentThread.CurrentCulture);

            if (IsValidLanguage(result))
                return result;

            // Neither culture is supported, so callers get an empty string, not null.
            return string.Empty;
        }

        public static string FromCultureInfo(CultureInfo cultureInfo)
        {
            var language = cultureInfo.TwoLetterISOLanguageName;

            // Other cultures return the bare two-letter code, e.g. "de", which FromCurrentCulture
            // then rejects.
            if (language != "zh")
                return language;

            if (cultureInfo.DisplayName.Contains("Traditional"))
                return language + "-Hant";

            // Any Chinese culture whose display name lacks "Traditional" counts as Simplified.
            return language + "-Hans";
        }

        public static bool IsEastAsian(string language)
        {
            return language.Equals("ko") || language.Equals("ja") || IsChinese(language);
        }

        public static bool IsChinese(string language)
        {
            return language.Equals("zh-Hans") || language.Equals("zh-Hant");
        }

        public static bool IsValidLanguage(string language)
        {
            return language.Equals("en") || language.Equals("es") || IsEastAsian(language);
        }

        static readonly ILog mLog = LogManager.GetLogger("GetLanguage");
    }
}
