/*
 * Supplies localized texts for the diff viewer, keyed by the Name enum. GetString asks a
 * translator loaded from the xdiff resource for the key's text and falls back to the enum member's
 * name when none is found. The overload with arguments then passes that text to string.Format. The
 * translator is created on the first lookup with the language set at that moment and is reused
 * afterwards.
 */
namespace XDiffGui
{
    public static class XDiffLocalization
    {
        public enum Name
        {
            //Semantic outline
            SemanticOutline,
            ExpandSemanticOutlineTooltip,
            CollapseSemanticOutlineTooltip,
            MacSemanticOutlineToggleButtonTooltip,

            //Files list
            NoDifferences,
            DifferencesTreeViewCategoryHeader,
            DifferencesTreeViewCategoryAdded,
            DifferencesTreeViewCategoryMultifileMoved,
            DifferencesTreeViewCategoryMoved,
            DifferencesTreeViewCategoryChanged,
            DifferencesTreeViewCategoryDeleted,
            DifferencesTreeViewCategoryRenamed,

            //Semantic diffs
            SemanticDiffsNotEditable,

            UnableCalculateSemanticDiffs,

            //Button's toolbar
            SemanticDiffButton,
            SemanticDiffButtonTooltip,
            VisualDiffButton,
            VisualDiffButtonTooltip,
            SkipFormatChangesButton,
            SkipFormatChangesButtonTooltip,
            ReformatButton,
            ReformatButtonTooltip,
            TextDiffButton,
            TextDiffButtonTooltip,
            CopyToClipboard,
            FileEditedSaveChanges,

            Days,
            Hours,
            Minutes,
            Seconds,

            ToggleOutlineButton,
        }

        /// <summary>
        /// This takes effect only before the first lookup, because the cached translator keeps the
        /// language it was built with.
        /// </summary>
        public static void SetLanguage(string language)
        {
            mLanguage = language;
        }

        public static string GetString(Name name, params object[] args)
        {
            // Each placeholder index in the text must be below the number of arguments, or
            // string.Format throws a FormatException.
            return string.Format(GetString(name), args);
        }

        public static string GetString(Name name)
        {
            string localizedMessage = GetTranslator(
                "xdiff", mLanguage).Translate(name);

            // An empty or missing translation shows the key name, such as NoDifferences, instead
            // of a blank.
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
