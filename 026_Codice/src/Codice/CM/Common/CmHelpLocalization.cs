/*
 * Looks up localized help text by name. SetLanguage stores a culture in shared static state, and
 * GetString loads the named key from a cm-help.<culture>.txt file in the localization directory,
 * falling back to the "en" file. The params overload then runs the loaded text through
 * string.Format with the caller's arguments.
 */
using System;
using System.Security.Cryptography;
using System.IO;

using Codice.Utils;

namespace Codice.CM.Common
{
    public class CmHelpLocalization
    {
        public static void SetLanguage(string language)
        {
            // The value goes into a static field, so it applies to every later GetString call in
            // the process rather than to a single caller.
            mLanguage = language;
        }

        public static string GetString(string name, params Object[] args)
        {
            return string.Format(
                GetString(name),
                args);
        }

        public static string GetString(string name)
        {
            return HelpFromTxt.Load(name, mLanguage);
        }

        static string mLanguage;

        static class HelpFromTxt
        {
            internal static string Load(
                string name,
                string culture)
            {
                string locFile = GetLocalizationFile(name, culture);

                if (!File.Exists(locFile))
                {
                    // If the English file is also missing, the method returns an error text naming
                    // that file's path and the requested key instead of throwing.
                    locFile = GetLocalizationFile(name, "en");

                    if (!File.Exists(locFile))
                        return string.Format(
                            "Can't find the expected localization file {0} to load [{1}]" + Environment.NewLine,
                            locFile, name);
                }

                return HelpKeyLoader.LoadKey(locFile, name);
            }

            static string GetLocalizationFile(string name, string culture)
            {
                return Path.Combine(
                    LocalizationDirectory.Get(),
                    "cm-help." + culture + ".txt");
            }
        }
    }
}
