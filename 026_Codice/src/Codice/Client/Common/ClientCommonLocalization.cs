/*
 * Provides display text for the client-common messages named by the Name enum. GetString asks one
 * lazily created LocalizationTranslator, built from the "clientcommon" file name and the language
 * stored by SetLanguage, for a translation, and falls back to the member's own name when the
 * result is null or empty; the params overload then feeds that text to string.Format.
 * ConvertLegacyResxKeyToName turns underscore-separated keys into member names. All state is
 * static, the language string and the cached translator, so the language in effect is whatever was
 * set before the first lookup.
 */
using Codice.Utils;

namespace Codice.Client.Common
{
    public class ClientCommonLocalization
    {
        /// <summary>
        /// Each member is both the key handed to the translator and, through ToString, the text
        /// returned when no translation comes back, so renaming a member changes both. Members
        /// carry implicit values starting at zero in declaration order; adding at the end keeps
        /// earlier values, while inserting or reordering shifts every later one, which also changes
        /// what a numeric string passed to ConvertLegacyResxKeyToName parses to.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public enum Name
        {
            AddNotAllowedPathIsFreeByTransformerRule,
            AddedItemCannotBeLocked,
            AdminReadonlyNotSupported,
            AttNameField,
            BisyncMissingChangesPull,
            BisyncMissingSubmoduleConfiguration,
            BisyncMissingSubmoduleTarget,
            BisyncMissingXlinkedCset,
            BothDirectoriesMustBeOnSameMountToMove,
            BrNameField,
            BranchDoesnotexist,
            BranchOrMarkerChangesetDoesntexist,
            BranchParentDoesnotexist,
            BusyWorkspace,
            CannotDoChangeEditedXlink,
            CannotDoChangeReadonlyXlink,
            CannotDoChangeUnresolvedXlink,
            CannotEditXlinkRoot,
            CannotIncomingChangesMergeInProgress,
            CannotIncomingChangesMergePendingToConfirm,
            CannotMergeIncomingChangesInProgress,
            CannotMergeMergeInProgress,
            CannotMergetoWithConflicts,
            CannotPerformPartialCheckin,
            CannotPerformPartialUndo,
            CannotSwitchWithPendingChanges,
            CannotUndoAdded,
            CannotUndoCopied,
            CannotUndoMoved,
            CannotUpdateWithPendingChanges,
            CannotUpdateWorkspaceContainsChanges,
            CantArchiveAnAlreadyArchivedRevision,
            CantArchiveCheckedoutrev,
            CantArchiveDirectory,
            CantArchiveFromDifferentRepositories,
            CantDiffBranchNoParent,
            CantDiffCsetNoParent,
            CantEditAndDeleteReview,
            CantFindDataForArchived,
            CantRenameElementAlreadyExist,
            CantRestoreNonArchivedData,
            CantRevertToDifferentItem,
            CantSetAclOnChangesets,
            CantSetAclOnItems,
            CantSetAclOnRevisions,
            CantSetAclOnShelvesets,
            CantSetAclOnWorkspaces,
            CantUpdateBaseChangesetBranchWithRevisions,
            ChangeMustBeSelected,
            ChangelistAddtoBuiltinmergeEx,
            ChangelistAlreadyExist,
            ChangelistCannotDeleteBuiltinEx,
            ChangelistCannotEditBuiltinEx,
            ChangelistCannotShowBuiltinEx,
            ChangelistCorruptedStorageFile,
            ChangelistDeletefromBuiltinEx,
            ChangelistInvalidName,
            ChangelistNotFound,
            ChangesetMoveRepositoryMismatch,
            ChangetNotLoadOnConf,
            CheckinTooManyIgnoredErrors,
            CherryPick,
            ClientconfWithErrors,
            CloakedCannotBeDeleted,
            CloakedDstCannotBeMoved,
            CloakedSrcCannotBeMoved,
            CloudEditionInvalidCredentials,
            CmdBadPosition,
            CmdErrorInvalidWebtriggerUri,
            CmdErrorNoSuchChangeset,
            CommentField,
            CompMethodError,
            ContentMustBeUndoCheckedout,
            CorruptConfigurationFile,
            CsetTreeCannotBeLoaded,
            DaysAgo,
            /// <summary>
            /// Singular and plural wording are separate members, such as OneDayAgo beside DaysAgo;
            /// this class does no pluralization, so the caller chooses which one to request.
            /// </summary>
            OneDayAgo,
            DeleteNotAllowedTransfomerRuleInside,
            DestinationField,
            DestinationMustBeCheckedin,
            DifferentRepositoryBrSpecs,
            DifferentRepositoryCsSpecs,
            DifftoolsUncorrectDefined,
            SpreadsheetcompareFailed,
            DirConflictsCannotBeApplied,
            DiscardedDeletedWithDiscardedMoved,
            DmnotavailableWithDir,
            DuplicatedBrSpecified,
            DuplicatedItemOnWk,
            EncodingError,
            ErrorAclNoPermissions,
            ErrorAclNoSuchPermission,
            ErrorAclNoSuchUserOrGroup,
            ErrorAclNoSuchUserOrGroupSpecified,
            ErrorAclWrongBranchesArg,
            ErrorArchiveCantRetrieveData,
            ErrorArchiveCantRetrievePurgedData,
            ErrorCannotRenameDynamicWk,
            ErrorCantImportInvalidPackage,
            ErrorClientconfignotfound,
            ErrorDiffType,
            ErrorEmptySelector,
            ErrorInvalidPath,
            ErrorMoveSrcDstEqual,
            ErrorNoRepositoriesFound,
            ErrorPartialConfigureChangeCannotApply,
            ErrorPartialConfigurePathNotFound,
            ErrorPartialConfigureWrongFormat,
            ErrorReplicatePackageDoesntExist,
            ErrorSyncNoAuthorPermission,
            ErrorTwoCsetWithPathDiff,
            ErrorUpdateTrailingDots,
            ExpansionRulesHeader,
            FailConnectionServer,
            FastChgRepNotAllowedOnTransWk,
            FastNotAllowedRuleRestricion,
            FastUpdCloakedError,
            FastUpdConflictsError,
            FastUpdPendingChangesError,
            FastUpdPendingMergesError,
            FastUpdateApplyChangesError,
            FieldTooLong,
            FieldEmpty,
            FileTypesFileNotFound,
            FindNeedRepositories,
            FormatterError,
            GameUiCiHeadOutOfDateError,
            GameuiCiInsideUnresolvedXlinkNotAllowed,
            GameuiCoBrMissingXlink,
            GameuiCoBrUnresolvedXlink,
            GenericError,
            GetRevisionDirectoryNotSupported,
            GluonPartialUpdateToDifferentBranch,
            HoursAgo,
            OneHourAgo,
            IncomingChangesCannotCalculateMerge,
            IncomingChangesCloakedCheckoutsNotSupported,
            IncomingChangesDontMerge,
            IncomingChangesNotSupported,
            IncomingChangesReadonlyXlinksNotSupported,
            IncomingTansformerRulesNotSupported,
            IncomingWxlinkBackwardEditionNotSupported,
            IncomingChangesSubbranchesNotSupported,
            IncompatibleCmdOptions,
            IncorrecBrspec,
            IncorrectCiDateFormat,
            IncorrectExtensionConfiguration,
            IncorrectExtensionConfigurationParameter,
            IncorrectSelector,
            IncorrectSelectorErrorMultiplePathsForRep,
            IncorrectSelectorMultipleRules,
            IncorrectSelectorNoRule,
            IncorrectSelectorParamInvalidMountPoint,
            IncorrectSelectorParamRepDoesntexist,
            IncorrectSelectorParamRepServerCannotBeReached,
            IncorrectSelectorParamRepnameCantBeEmpty,
            Incorrectspec,
            InsensitiveDuplicatedItem,
            IntervalMerge,
            InvalidCharsInName,
            InvalidExpansionRule,
            InvalidExpansionRuleRepNotMatch,
            InvalidFieldError,
            InvalidFormatString,
            InvalidMergeDstBrSpec,
            InvalidMergeDstSpec,
            InvalidMergespec,
            InvalidMountPoint,
            InvalidMoveDstPriv,
            InvalidWorkingMode,
            IsNotAnXlink,
            ItemAlreadyExistsOnWkWithDifferentTypeDir,
            ItemAlreadyExistsOnWkWithDifferentTypeFile,
            ItemAlreadyLocked,
            ItemAlreadyLockedOnMergeFromHead,
            ItemCannotBeFoundOnRep,
            ItemLockOutOfDateOnMergeFromHead,
            ItemMustBeUndoCheckedout,
            ItemNameField,
            ItemPathField,
            JustNow,
            LockCopiedItemsNotSupported,
            LogOnPrivateNotCsRep,
            LsItemNotFound,
            LsItemNotFoundSelector,
            MainBranchesNotAllowed,
            Merge,
            MergeAddNotAllowedPathFreeByRule,
            MergeDeleteNotAllowedRuleInside,
            MergeMoveNotAllowedPathFreeByRule,
            MergeMoveNotAllowedTransformedItem,
            MergeNeeded,
            MergeRestorerDeletedPathInUse,
            MergeRestorerRmRuleCannotBeLoaded,
            MergeRestorerRmRuleMountMissing,
            MergeRestorerRmRuleParentMissing,
            MergeToPendingDirectoryConflicts,
            MergeToPendingFileConflicts,
            MergeWithChgInsideMissingNotAllowed,
            MergetoolsUncorrectDefined,
            MinutesAgo,
            OneMinuteAgo,
            MissingUserOrPassword,
            MissingUserOrToken,
            MkNameField,
            MkbranchParentnotfound,
            Months,
            MonthsAgo,
            OneMonthAgo,
            MoveNotAllowedForTransformedItem,
            MoveNotAllowedPathIsFreeByTransformerRule,
            MultipleWorkspaceNotAllowed,
            MustBeOnSameRep,
            NewerWorkspaceVersion,
            NoContentToCompare,
            NoDifftoolDefined,
            NoElementFound,
            NoMergesInProgress,
            NoMergetoolDefined,
            NoMountPointForMultirepQuery,
            NoPathBetweenCsets,
            NoSuchCodeReview,
            NoSuchCodeReviewStatus,
            NotChange,
            NotValidCmPath,
            ObjectNameField,
            OnlyOneRepRuleByRep,
            ParentRevisionNotFound,
            PartialSwitchToLabelErrorNotSupported,
            PartialWkWxlinkCannotBeEditedTargetOnExpandedBr,
            PartialWkWxlinkCannotBeEditedTargetOnSameBr,
            PendingDirectoryConflict,
            PendingDirectoryConflicts,
            PrivDirDiff,
            ProfileNameAlreadyExists,
            RepCannotBeLoadedInsideItself,
            RepNameField,
            RepSpecField,
            RepositoryLoadedTwiceOnWk,
            RestorePathShouldNotExist,
            RevdatanotfoundForSpec,
            RevertToCurrentRev,
            ReviewNameField,
            RevisionCannotBeFoundOnRep,
            SecondsAgo,
            SecuredPathField,
            SecuredPathTagField,
            SelectorCsetZeroRootCannotBeLoaded,
            SelectorRepNotFound,
            SelectorTreeContentCannotBeLoaded,
            ShelveIdGreaterThanZero,
            SubtractiveIntervalMerge,
            SubtractiveMerge,
            SupportBundleAdding,
            SwitchOperationNotSupported,
            SwitchSelectorErrorMultiplePathsInRule,
            SwitchSelectorErrorNoRepFound,
            SwitchSelectorErrorNoRepFoundOnlyOneRule,
            SwitchSelectorErrorObjectsOnSameRep,
            SyncBranchWithMultipleHeads,
            SyncBranchesWithMultipleHeads,
            TransformedItemAlreadyApplied,
            TransformerMvRuleDstInUseError,
            TransformerMvRuleDstInsideSrcError,
            TransformerMvRuleModifiesAppliedRule,
            TransformerRmRuleMvInsideError,
            TransformerRuleDeleteRootError,
            TransformerRuleMissingPathError,
            TriggerNameField,
            TwoRulesForSameBranchError,
            UnableToOpen,
            UndeleteNotSupported,
            UnexpectedError,
            UnexpectedErrorOnServer,
            UnreachableServer,
            UnrecognizedLanguage,
            UnsupportedMergeType,
            UnsupportedWorkingModeArgument,
            UpPasswordCorrupt,
            UpdateWkContentError,
            UserDefinedExpansionRuleSuffix,
            UsingDefaultConfiguration,
            WkConfigurationDirAlreadyChanged,
            WkConfigurationFileAlreadyChanged,
            WkConfigurationItemAlreadyLoaded,
            WkConfigurationPathAlreadyInUse,
            WkConfigurationRootAlreadyChanged,
            WkNameField,
            WkPathField,
            WktreeCorrupt,
            WorkspacePathNotResolved,
            WorkspaceWithChangesApplingLabel,
            WrongConflictToResolve,
            WrongPercentValue,
            WrongResolutionInfo,
            WrongResolutionOption,
            XlinkCsetNotFound,
            XlinkRootNotFound,
            Years,
            YearsAgo,
            OneYearAgo,
            RevisionToReloadNotFound,
            InvalidEncryptionMethod,
            MissingEncryptionPassword,
            EmptyEncryptionPassword,
            MissingEncryptionServer,
            EmptyEncryptionServer,
            MkworkspaceDynamicIncorrectTreespec,
            MkworkspaceDynamicTreespecNotfound,
            MkworkspaceDynamicAlreadyExists,
            WkDynamicSingleNotMountedYet,
            WkDynamicMultipleNotMountedYet,
            ExceptionMessage,
            IsNotWk,
            CmdPatchFileNotFound,
            GameUiCheckinConflictsError,
            /// <summary>
            /// Members with a Key_ prefix keep their underscore, so ConvertLegacyResxKeyToName
            /// cannot reach them by name: key_attr_not_exist is title-cased to Key_Attr_Not_Exist,
            /// stripped to KeyAttrNotExist, and Enum.Parse then throws because no such member
            /// exists.
            /// </summary>
            Key_AttrNotExist,
            Key_AttrTypeWrong,
            Key_AttrTypeWrongValue,
            Key_Unrecognized,
            Seconds,
            Minutes,
            Hours,
            /// <summary>
            /// All-caps underscore members cannot come out of ConvertLegacyResxKeyToName by name
            /// either: the key invalid_working_mode becomes Invalid_Working_Mode, then
            /// InvalidWorkingMode, which parses to the InvalidWorkingMode member declared earlier
            /// rather than this one.
            /// </summary>
            INVALID_WORKING_MODE,
            UNSATISFIED_CREDENTIALS_FOR_WORKING_MODE,
            UNSATISFIED_TOKEN_FOR_WORKING_MODE,
            WORKING_MODE_NOT_ALLOWED,
        }

        /// <summary>
        /// Only stores the culture string; it is read when GetTranslator builds the cached
        /// translator on the first lookup. Calling this after any GetString has run leaves
        /// translations in the first language, so it has to be called before the first lookup to
        /// take effect.
        /// </summary>
        public static void SetLanguage(string language)
        {
            mLanguage = language;
        }

        /// <summary>
        /// Formats the already-resolved text, so placeholders come from the translation. With the
        /// fallback the text is the bare member name, which has no braces, so args are ignored:
        /// GetString(Name.GenericError, "x") yields GenericError when untranslated. A translation
        /// whose placeholder index is at or beyond args.Length makes string.Format throw
        /// FormatException.
        /// </summary>
        public static string GetString(Name name, params object[] args)
        {
            return string.Format(GetString(name), args);
        }

        /// <summary>
        /// A null or empty result from the translator is replaced by the member name, so an
        /// untranslated Name.BusyWorkspace comes back as "BusyWorkspace" rather than blank.
        /// </summary>
        public static string GetString(Name name)
        {
            string translation = GetTranslation(name);
            return string.IsNullOrEmpty(translation) ? name.ToString() : translation;
        }

        /// <summary>
        /// Maps old underscore-separated keys onto members by case folding and stripping
        /// underscores. Trace: cannot_undo_added is lowercased, title-cased to Cannot_Undo_Added
        /// because the underscore counts as a word break, then joined to CannotUndoAdded. Since all
        /// letters but the first of each word end up lowercase, a member is reachable only if its
        /// capitals fall exactly at word starts; ChangelistAddtoBuiltinmergeEx needs the key
        /// changelist_addto_builtinmerge_ex.
        /// </summary>
        public static Name ConvertLegacyResxKeyToName(string oldKey)
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;
            // Lowercasing first matters because ToTitleCase leaves words that are entirely
            // uppercase unchanged, so BUSY_WORKSPACE would otherwise become BUSYWORKSPACE. The
            // invariant culture keeps the result the same on every machine, avoiding
            // culture-specific casing such as the Turkish dotted and dotless i.
            string formattedOldKey = culture.TextInfo.ToTitleCase(oldKey.ToLower(culture)).Replace("_", string.Empty);
            // Enum.Parse is case-sensitive here and throws ArgumentException when no member
            // matches; a null oldKey fails earlier at ToLower with NullReferenceException. A
            // purely numeric key such as 12 survives the casing steps and parses to value 12, even
            // if no member has that value.
            return (Name)System.Enum.Parse(typeof(Name), formattedOldKey);
        }

        /// <summary>
        /// Always asks for the clientcommon translator with the current mLanguage, though that
        /// language only counts if this is the first call.
        /// </summary>
        static string GetTranslation(ClientCommonLocalization.Name name)
        {
            return GetTranslator("clientcommon", mLanguage).Translate(name);
        }

        /// <summary>
        /// Creates the translator on first use and returns that same instance afterwards; fileName
        /// and culture are read only on the call that creates it, so later calls with a different
        /// culture get the original translator.
        /// </summary>
        static LocalizationTranslator<ClientCommonLocalization.Name> GetTranslator(string fileName, string culture)
        {
            if (mTranslator == null)
            {
                mTranslator = new LocalizationTranslator<ClientCommonLocalization.Name>(fileName, culture);
            }

            return mTranslator;
        }

        /// <summary>
        /// Null until SetLanguage runs; the value it holds at the first lookup is the one the
        /// translator is built with.
        /// </summary>
        static string mLanguage;
        /// <summary>
        /// Set once by GetTranslator and never reset or replaced in this class.
        /// </summary>
        static LocalizationTranslator<ClientCommonLocalization.Name> mTranslator;
    }
}
