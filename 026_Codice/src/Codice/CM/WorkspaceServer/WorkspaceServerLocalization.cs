/*
 * Supplies localized workspace server messages for the Name keys. Translations are loaded from the
 * workspaceserver file through one shared translator, and the enum name is the fallback when no
 * translation exists.
 */
using System.Reflection;

using Codice.Utils;

namespace Codice.CM.WorkspaceServer
{
    public class WorkspaceServerLocalization
    {
        [Obfuscation(Exclude=true)]
        public enum Name
        {
            NotChange,
            CannotMergeMergeInProgress,
            CannotUndoAdded,
            CannotUndoCopied,
        }

        public static void SetLanguage(string language)
        {
            mLanguage = language;
        }

        public static string GetString(Name name, params object[] args)
        {
            // Formatting also applies to the fallback name, which holds no placeholders, so the
            // args are then ignored.
            return string.Format(GetString(name), args);
        }

        public static string GetString(Name name)
        {
            string translation = GetTranslation(name);

            return string.IsNullOrEmpty(translation) ?
                name.ToString() : translation;
        }

        static string GetTranslation(Name name)
        {
            return GetTranslator(FILE_NAME, mLanguage).Translate(name);
        }

        static LocalizationTranslator<Name> GetTranslator(string fileName, string culture)
        {
            // The translator is built on first use with the language set at that time and reused
            // afterwards, so SetLanguage must run before the first lookup to take effect.
            if (mTranslator == null)
            {
                mTranslator = new LocalizationTranslator<Name>(fileName, culture);
            }

            return mTranslator;
        }

        static string mLanguage;
        static LocalizationTranslator<Name> mTranslator;

        const string FILE_NAME = "workspaceserver";
    }
}
