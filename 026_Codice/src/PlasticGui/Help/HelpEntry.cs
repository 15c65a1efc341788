/*
 * Names the help entries, grouped by area under Plastic, BrEx, CodeReviewWindow and Gluon
 * prefixes; many Gluon members mirror a Plastic one with the same suffix, such as the pending
 * changes Slow and Frustration entries. Members take implicit values from declaration order
 * starting at zero, so inserting one shifts the numeric value of each member after it.
 */
namespace PlasticGui.Help
{
    public enum HelpEntry
    {
        /// <summary>
        /// None comes first, so it has value zero and is what a default HelpEntry holds.
        /// </summary>
        None,
        PlasticWkExplGeneralHelp,
        PlasticWkExplFullEmpty,
        PlasticWkExplRunUpdate,
        PlasticWkExplExplainSearch,
        PlasticWkExplWorkingOnChangeset,

        /// <summary>
        /// Pending changes entries: empty state, onboarding, warnings, moved and added items, and
        /// the Slow ones for too many privates, move calculation and finding changes.
        /// </summary>
        PlasticPendingChangesEmptyState,
        PlasticPendingChangesOnboarding,
        PlasticPendingChangesOptionWarningCheckouts,
        PlasticPendingChangesFrustrationFilter,
        PlasticPendingChangesFrustrationRefreshNoFilter,
        PlasticPendingChangesWithAdded,
        PlasticPendingChangesDotPrivate,
        PlasticPendingChangesMovedOnlyFiles,
        PlasticPendingChangesMovedOnlyDirectories,
        PlasticPendingChangesMovedFilesAndDirectories,
        PlasticPendingChangesAddedDeleted,
        PlasticPendingChangesSlowTooManyPrivates,
        PlasticPendingChangesSlowMoveCalculation,
        PlasticPendingChangesSlowFindChanges,
        PlasticPendingChangesMergeInProgress,

        /// <summary>
        /// Branch explorer entries: no data, empty repository, a range too big, five tips and a
        /// general introduction.
        /// </summary>
        BrExNoDataFound,
        BrExEmptyRepo,
        BrExSlowRangeTooBig,
        BrExTipUseContextMenu,
        BrExTipOnlyRelevant,
        BrExTipFilterBranches,
        BrExTipCustomColors,
        BrExTipUseTheSearch,
        BrExGeneralIntro,

        PlasticLabelsEmptyState,

        PlasticBranchesEmptyState,

        PlasticChangesetsEmptyState,
        PlasticAttributesEmptyState,
        PlasticShelvesEmptyState,

        PlasticSmartLocksGeneralHelp,

        PlasticReposExplained,
        PlasticWorkspacesExplained,

        PlasticCloudEditionGeneralHelp,
        PlasticCloudExplained,
        PlasticCloudEmptyOrganization,

        /// <summary>
        /// Merge entries for no conflicts, incoming changes from update or checkin, file and
        /// directory conflicts, recursive merges and a finished server-side merge.
        /// </summary>
        PlasticMergeGeneralHelp,
        PlasticMergeNoConflicts,
        PlasticMergeIncomingFromUpdate,
        PlasticMergeIncomingFromCheckin,
        PlasticMergeWithConflicts,
        PlasticMergeWithDirectoryConflicts,
        PlasticMergeRecursiveMergeDetected,
        PlasticMergeServerSideMergeFinished,

        PlasticSyncViewGeneralHelp,
        PlasticSyncDistributedCloudProject,

        PlasticPendingChangesMerge,
        PlasticPendingChangesMergeEmpty,
        PlasticPendingChangesAllMergeChangesRequired,
        PlasticPendingChangesMergeSingleBranch,

        CodeReviewWindowGeneralHelp,
        CodeReviewWindowNewComment,
        CodeReviewWindowWithPendingComments,

        PlasticWkExplPendingChangesUnityFirstTime,
        PlasticWkExplPendingChangesVisualStudioFirstTime,

        PlasticQueryViewsExplainFilterAndAdvanced,
        PlasticQueryViewsFrustrationCustomQuery,
        PlasticFrustrationFilterEnabled,

        /// <summary>
        /// Gluon entries start here and run to GluonWkExplTipHowToLockFiles; only the two new
        /// version entries come after them.
        /// </summary>
        GluonWkExplGeneralHelp,
        GluonWkExplFullEmpty,
        GluonWkExplSuggestConfigure,
        GluonWkExplTipUseHistory,
        GluonWkExplTipUseContextMenu,
        GluonWkExplExplainSearch,
        GluonWkExplExplainUpdate,
        GluonWkExplNewAddedFilesInRepo,

        GluonConfigureNoPreviousConfig,
        GluonConfigureEmpty,
        GluonConfigurePreviousConfig,

        GluonPendingChangesSlowTooManyPrivates,
        GluonPendingChangesSlowMoveCalculation,
        GluonPendingChangesSlowFindChanges,
        GluonPendingChangesFrustrationFilter,
        GluonPendingChangesFrustrationRefreshNoFilter,
        GluonPendingChangesOnboarding,
        GluonPendingChangesOptionWarningCheckouts,
        GluonPendingChangesEmptyState,
        GluonPendingChangesWithAdded,
        GluonPendingChangesMovedOnlyFiles,
        GluonPendingChangesMovedOnlyDirectories,
        GluonPendingChangesMovedFilesAndDirectories,

        GluonChangesetsEmptyState,
        GluonChangesetsExplainFilterAndAdvanced,

        GluonReposExplained,
        GluonWorkspacesExplained,

        GluonFrustrationFilterEnabled,
        GluonQueryViewsFrustrationCustomQuery,

        GluonWkExplTipHowToLockFiles,

        /// <summary>
        /// Two new version entries, the second adding a download action.
        /// </summary>
        PlasticNewVersionAvailable,
        PlasticNewVersionAvailableWithDownloadAction,
    }
}
