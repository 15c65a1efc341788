/*
 * Chooses the client's language from its configured value and the current culture, falling back
 * for invalid settings and saving an upgrade for one configured value.
 */
using System;

namespace Codice.Client.Common
{
    public static class GetClientLanguage
    {
        public static string ToUse()
        {
            return ToUseFromConfigAndCulture(
                ClientConfig.Get().GetLanguage(),
                Codice.CM.Common.GetLanguage.FromCurrentCulture());
        }

        /// <summary>
        /// Checks run in this order. A non-empty value that IsValidLanguage rejects yields "en"
        /// without touching the saved configuration. An empty or null value yields the culture
        /// language. A value needing override is replaced in the saved configuration by the culture
        /// language, which is then returned. Otherwise the configured value wins over the culture.
        /// </summary>
        public static string ToUseFromConfigAndCulture(
            string clientConfLanguage,
            string currentCultureLanguage)
        {
            if (!string.IsNullOrEmpty(clientConfLanguage) &&
                !Codice.CM.Common.GetLanguage.IsValidLanguage(clientConfLanguage))
            {
                return "en";
            }

            if (string.IsNullOrEmpty(clientConfLanguage))
                return currentCultureLanguage;

            if (OverrideRequired(clientConfLanguage, currentCultureLanguage))
            {
                ClientConfigData clientConfigData = ClientConfig.Get().GetClientConfigData();
                clientConfigData.Language = currentCultureLanguage;
                ClientConfig.Get().Save(clientConfigData);
                return currentCultureLanguage;
            }

            return clientConfLanguage;
        }

        public static bool OverrideRequired(
            string clientConfLanguage,
            string currentCultureLanguage)
        {
            // hotfix: As of Windows 10 and Plastic for Windows 5.x, there are explicit options
            // for Traditional and Simplified Chinese. Plastic should manage the upgrade transparently to users.
            if (clientConfLanguage.Equals("zh") &&
                Codice.CM.Common.GetLanguage.IsChinese(currentCultureLanguage))
                return true;

            return false;
        }
    }
}
