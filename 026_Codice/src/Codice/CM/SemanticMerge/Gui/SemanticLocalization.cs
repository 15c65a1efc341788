/*
 * Maps each Name key to user-facing text in the configured language through one translator, which
 * reads the "semantic" resource for the culture given to SetLanguage. Callers use the extension
 * methods, as in Name.CloseButton.GetString(). The overload with arguments passes the looked-up
 * text to String.Format. The language is read only when the translator is first built, so
 * SetLanguage must run before the first GetString call to take effect. When the translator returns
 * null or an empty string, the member's own name is returned instead. A missing entry therefore
 * shows as text like "CloseButton" rather than as blank text or an exception.
 */
using System;

namespace Codice.CM.SemanticMerge.Gui
{
    public static class SemanticLocalization
    {
        /// <summary>
        /// Every member is a lookup key handed to the translator, and its identifier doubles as the
        /// fallback text, so renaming a member changes what is shown whenever its translation is
        /// missing.
        /// </summary>
        public enum Name
        {
            Base,
            ChangedResultFile,
            ChangedDestinationFile,
            CloseButton,
            ConfiguredStatus,
            NotConfigureStatus,
            Destination,
            ErrorAutomaticOptionNeeded,
            ErrorComparisonMethod,
            ErrorConflictCanNotBeApplied,
            ErrorContributorsMustBeSpecified,
            ErrorEncoding,
            ErrorExecutingExternalDiffTool,
            ErrorExecutingExternalMergeTool,
            ErrorExecutingExternal2WayMergeTool,
            ErrorFileTitleType,
            ErrorFileType,
            ErrorJVMNotAvailable,
            ErrorJVMNotAvailableTitle,
            ErrorNumberOfContributorsDoesNotMatch,
            ErrorTabSpaces,
            ErrorVersionControl,
            OpenDialogFilterForExecutableFile,
            OpenDialogTitleForConfigFile,
            OpenDialogTitleForExecutableFile,
            PlasticSCMConfigurationNotification,
            RestartMergeWithConfigChangesMessage,
            RestartMergeQuestion,
            RestartDiffWithConfigChangesMessage,
            ResultNeeded,
            Source,
            UnsolvedPendingConflicts,
            UnexpectedError,
            Usage,
            UsageAvalonia,
            UsageCaption,
            UsageDescription,
            WarningNoExternalDiffTool,
            WarningNoExternal2MergeTool,
            WarningNoExternalMergeTool,
            WarningExternalToolNotFound,
            WarningSemanticToolNotFound,
            WarningConfigFileNotFound,
            WarningInvalidJavaVirtualMachinePath,
            WarningInvalidTabSize,
            RenameWindowTitle,
            RenameWindowLabel,
            RenameButton,
            CancelButton,
            PendingConflictsToSolve,
            NextConflictButtonTooltip,
            PreviousConflictButtonTooltip,
            SaveAndExitButton,
            SaveAndExitExplanation,
            MergeWaitingAnimation,
            SyncDeclarationMenuItem,
            OptionsButton,
            FindMenuItem,
            OptionsMenuItem,
            ConfigureFontsAndColorsMenuItem,
            DisplayInfoAboutThisMerge,
            SkipFormatChangesMenuItem,
            ReformatSourceCode,
            LeftEncodingMenuItem,
            RightEncodingMenuItem,
            ConfigurationMenuItem,
            OpenSamplesDirectoryMenuItem,
            GetLicense,
            ShowUserGuideMenuItem,
            /// <summary>
            /// This is looked up like any other text, so a missing entry yields the literal
            /// fallback "UserGuideURL" rather than a usable address; ReleaseNotesBaseUrl behaves
            /// the same way.
            /// </summary>
            UserGuideURL,
            ShowIntroGuideMenuItem,
            FollowSemanticmergeMenuItem,
            AboutSemanticmergeMenuItem,
            VisualDiffWindowTitle,
            VisualDiffExplanation,
            VisualDiffOptionExplanation,
            VisualDiffControlExplanation,
            VisualMergeWindowTitle,
            VisualMerge,
            VisualMergeExplanation,
            RunTextMerge,
            RunTextMergeExplanation,
            RestartMerge,
            RestartMergeExplanation,
            ProcessAllMerges,
            ProcessAllMergesExplanation,
            VisualDiffButton,
            RestartDiffButton,
            RestartDiffExplanation,
            RunTextDiffButton,
            RunTextDiffExplanation,
            OutlinePanelVisualDiffButton,
            OutlinePanelRunTextDiffButton,
            DivergentMoveDetails,
            ShowMergeInfoExplanation,
            MergeInfoResultFile,
            MergeInfoLanguage,
            MergeInfoBaseFile,
            MergeInfoSourceFile,
            MergeInfoDestinationFile,
            MergeInfoFileName,
            MergeInfoFilePath,
            MergeInfoExtraInfo,
            SemanticOutline,
            ExpandSemanticOutlineTooltip,
            CollapseSemanticOutlineTooltip,
            PendingConflicts,
            PendingConflictsExplanation,
            DiffExplanation,
            SourceDifferences,
            SourceDifferencesExplanation,
            DestinationDifferences,
            DestinationDifferencesExplanation,
            NoConflictMessageText,
            NoConflictMessageDetail,
            MaximizeButtonLeftTooltip,
            RestoreButtonLeftTooltip,
            BackButtonTooltip,
            FindMatchesButton,
            DiffMatchButton,
            MatchButton,
            UnMatchButton,
            SelectElementToMatch,
            EditResultExplanation,
            KeepSourceExplanation,
            KeepDestinationExplanation,
            KeepBothExplanation,
            RenameExplanation,
            MergeExplanation,
            TwoWayMergeExplanation,
            DisplayConfigurationWindowExplanation,
            DisplayAboutWindowExplanation,
            ZoomInExplanation,
            ZoomOutExplanation,
            HideUnchangedSelectionExplanation,
            ShowUnchangedSelectionExplanation,
            GroupUnchangedSelectionExplanation,
            ExplainMoveMoveExplanation,
            SourceFileExplanation,
            BaseFileExplanation,
            DestinationFileExplanation,
            FindMatchesExplanation,
            UnmatchExplanation,
            MatchExplanation,
            InvalidEmail,
            InvalidReport,
            EnterValidEmailAndReport,
            EnterValidEmailAddress,
            MaximizeButtonSrcTooltip,
            RestoreButtonSrcTooltip,
            MaximizeButtonDstTooltip,
            RestoreButtonDstTooltip,
            MaximizeButtonBaseTooltip,
            RestoreButtonBaseTooltip,
            MaximizeButtonResultTooltip,
            RestoreButtonResultTooltip,
            CopyToClipboard,
            ErrorReadingSampleTitle,
            ErrorReadingSampleDescription,
            SamplesWindowExplanation,
            ShowIntroGuideButton,
            RunTextMergetoolButton,
            RunSemanticMergetoolButton,
            WelcomeSemantic20,
            WelcomeExplanation1,
            WelcomeExplanation2,
            ExploreTheSamplesButton,
            ReadTheIntroGuideLinkText1,
            ReadTheIntroGuideLinkText2,
            ReadTheIntroGuideLinkText3,
            DontShowThisDialogOnStartup,
            RunTheToolButton,
            ReleaseNotesBaseUrl,
            ParsingErrorsLabel,
            ShowParsingErrorsButton,
            MultifileCurrentFile,
            MultifileCurrentFileExplanation,
            Ready,
            ExitWithoutSavingButton,
            SelectTwoDeclarationsToSeeDifferences,
            /// <summary>
            /// These keys are separate from FindMatchesButton, UnMatchButton, MatchButton and
            /// DiffMatchButton, so each of the pair is translated, and falls back to its own name,
            /// independently.
            /// </summary>
            FindMatchesButtonNoUnderscore,
            UnMatchButtonNoUnderscore,
            MatchButtonNoUnderscore,
            DiffMatchButtonNoUnderscore,
            UnparsedFilesError,
            UnrebuiltFilesError,
            ParsingErrorsDescription,
            ConfirmRestartMergeTitle,
            AndText,
            Automatic,
            AutomaticallySolvedConflictSemanticMerge,
            ManuallySolvedConflictSemanticMerge,
            SolvedConflictSemanticMerge,
            KeepSourceActionText,
            KeepDestinationActionText,
            KeepBothActionText,
            RenameActionText,
            MergeActionText,
            TwoWayMergeActionText,
            ChangePositionActionText,
            DiffConflictButton,
            KeepDstChangesButton,
            KeepSrcChangesButton,
            MergeButton,
            TwoWayMergeButton,
            ExplainMoveButton,
            ViewMoveSrcOnResultButton,
            ViewMoveDstOnResultButton,
            ViewConflictOnResultButton,
            ChangePositionButton,
            AddedDifferenceName,
            MovedDifferenceName,
            DeletedDifferenceName,
            ChangedDifferenceName,
            RenamedTo,
            MovedTo,
            MovedFrom,
            MovedFromOtherElement,
            MovedFromFirstLevel,
            MovedPosition,
            MovedPositions,
            MoveDown,
            MoveUp,
            XAndY,
            HideUnchanged,
            ShowUnchanged,
            GroupUnchanged,
            HideUnchangedTooltip,
            ShowUnchangedTooltip,
            GroupUnchangedTooltip,
            ZoomIn,
            ZoomInTooltip,
            ZoomOut,
            ZoomOutTooltip,
            DiffButton,
            SrcLabel,
            SrcTooltip,
            DstLabel,
            DstTooltip,
            BaseLabel,
            BaseTooltip,
            NotResolved,
            EditorOptions,
            ChangeEditorFont,
            Options,
            ConfigurationDialogHeader,
            JvmPathLabel,
            ExternalParserLabel,
            AutomaticCheckBox,
            MergeDeclCheckBox,
            IncludeFormatChangeCheckBox,
            ProcessAllMergesCheckBox,
            NoLangWarnCheckBox,
            NoStructureWarnCheckBox,
            NoJvmWarnCheckBox,
            ConfigurationDialogTitle,
            ConfigurationDialogExplanation,
            BrowseJvmPath,
            ExternalToolsAreaTitle,
            PathNotFound,
        }

        /// <summary>
        /// Only stores the culture name; it reaches the translator only when GetTranslator first
        /// creates it, so a call made after any GetString leaves the cached translator, and the
        /// language of returned text, unchanged.
        /// </summary>
        public static void SetLanguage(string language)
        {
            mLanguage = language;
        }

        /// <summary>
        /// Looks up the text through the single-argument overload, then formats it: a translation
        /// "Path {0} not found" with args { "/src" } gives "Path /src not found". A placeholder
        /// index beyond args.Length makes String.Format throw FormatException, while the fallback
        /// enum name has no placeholders, so args are then ignored.
        /// </summary>
        public static string GetString(this Name name, params Object[] args)
        {
            return String.Format(GetString(name), args);
        }

        /// <summary>
        /// Each lookup asks the cached translator with the fixed resource name "semantic" and the
        /// stored language; a null or empty result becomes name.ToString(), so Name.Ready with no
        /// translation gives "Ready".
        /// </summary>
        public static string GetString(this Name name)
        {
            // The typed Name value itself is passed to Translate, not its string form.
            string result = GetTranslator("semantic", mLanguage).Translate(name);

            return string.IsNullOrEmpty(result) ? name.ToString() : result;
        }

        /// <summary>
        /// Creates the translator on the first call and returns that same instance afterwards, so
        /// fileName and culture only matter on the first call and later arguments are ignored.
        /// </summary>
        static Codice.Utils.LocalizationTranslator<Name> GetTranslator(string fileName, string culture)
        {
            if (mTranslator == null)
            {
                mTranslator = new Codice.Utils.LocalizationTranslator<Name>(
                    fileName, culture);
            }
            return mTranslator;
        }

        /// <summary>
        /// Null until SetLanguage is called; read on every GetString but used only when the
        /// translator is created.
        /// </summary>
        static string mLanguage = null;
        /// <summary>
        /// Shared by every lookup once built; nothing in this class resets it, so the culture
        /// chosen at creation stays for the rest of the process.
        /// </summary>
        static Codice.Utils.LocalizationTranslator<Name> mTranslator = null;
    }
}
