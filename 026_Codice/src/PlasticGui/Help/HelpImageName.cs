/*
 * Maps a help entry to the name of its illustration and varies that name by date and, for one
 * image, at random. FromHelpEntry first uses Get, a switch that sorts entries into image groups
 * and falls back to GenericBuho. The result then goes to FromHelpImage, which appends "she" on odd
 * days of the month in UTC and "christmas" from 1 December to 6 January in local time. For
 * GenericBuho only, it also appends a random number from 1 to 3. The same entry can therefore give
 * different names on different days, or on different calls.
 */
using System;

namespace PlasticGui.Help
{
    public static class HelpImageName
    {
        /// <summary>
        /// Composes the two steps; the result depends on the clock and on chance as well as on the
        /// entry.
        /// </summary>
        public static string FromHelpEntry(HelpEntry helpEntry)
        {
            return FromHelpImage(Get(helpEntry));
        }

        /// <summary>
        /// Suffixes are appended in a fixed order: "she", then "christmas", then the number. For
        /// example, on an odd UTC day in December, GenericBuho gives its own text followed by
        /// "shechristmas" and then 1, 2 or 3. Any other image on an even day in July gives only its
        /// own text.
        /// </summary>
        public static string FromHelpImage(HelpImage helpImage)
        {
            // A new Random is created on every call and used only for the GenericBuho suffix.
            Random mine = new Random();
            // The name starts from helpImage's ToString() text, so any rename there changes the
            // name produced.
            string result = helpImage.ToString();
            // Uses the UTC day of the month, while the holiday check below uses local time. Near
            // midnight the two can refer to different calendar days.
            if (IsOddNumber(DateTime.UtcNow.Day))
                result += "she";
            if (IsChristmasTime(DateTime.Now))
                result += "christmas";

            // Random.Next excludes its upper bound, so the suffix is 1, 2 or 3.
            return (helpImage == HelpImage.GenericBuho) ?
                result + mine.Next(1, 4) : result;
        }

        /// <summary>
        /// Several separate case groups return the same image, for example
        /// FrustrationDetectionBuho, TipBuho and GenericBuho. Any entry not listed, including a new
        /// HelpEntry value, falls to the default and gets GenericBuho.
        /// </summary>
        static HelpImage Get(HelpEntry helpEntry)
        {
            switch (helpEntry)
            {
                case HelpEntry.PlasticWkExplGeneralHelp:
                case HelpEntry.PlasticWkExplFullEmpty:
                case HelpEntry.PlasticWkExplRunUpdate:
                case HelpEntry.PlasticPendingChangesEmptyState:
                case HelpEntry.PlasticPendingChangesOnboarding:
                case HelpEntry.PlasticPendingChangesDotPrivate:
                case HelpEntry.BrExNoDataFound:
                case HelpEntry.BrExEmptyRepo:
                case HelpEntry.BrExGeneralIntro:
                case HelpEntry.PlasticLabelsEmptyState:
                case HelpEntry.PlasticBranchesEmptyState:
                case HelpEntry.PlasticChangesetsEmptyState:
                case HelpEntry.PlasticAttributesEmptyState:
                case HelpEntry.PlasticShelvesEmptyState:
                case HelpEntry.PlasticCloudEditionGeneralHelp:
                case HelpEntry.PlasticMergeGeneralHelp:
                case HelpEntry.PlasticMergeServerSideMergeFinished:
                case HelpEntry.PlasticSyncViewGeneralHelp:
                case HelpEntry.PlasticPendingChangesMerge:
                    return HelpImage.GenericBuho;

                case HelpEntry.PlasticWkExplExplainSearch:
                case HelpEntry.BrExTipUseTheSearch:
                case HelpEntry.PlasticQueryViewsExplainFilterAndAdvanced:
                    return HelpImage.FindBuho;

                case HelpEntry.PlasticPendingChangesOptionWarningCheckouts:
                case HelpEntry.PlasticPendingChangesWithAdded:
                case HelpEntry.BrExTipFilterBranches:
                case HelpEntry.PlasticCloudEmptyOrganization:
                case HelpEntry.PlasticSyncDistributedCloudProject:
                case HelpEntry.PlasticWkExplPendingChangesUnityFirstTime:
                case HelpEntry.PlasticWkExplPendingChangesVisualStudioFirstTime:
                    return HelpImage.TipBuho;

                case HelpEntry.PlasticWkExplWorkingOnChangeset:
                case HelpEntry.PlasticPendingChangesFrustrationFilter:
                case HelpEntry.PlasticPendingChangesFrustrationRefreshNoFilter:
                    return HelpImage.FrustrationDetectionBuho;

                case HelpEntry.PlasticPendingChangesMovedOnlyFiles:
                case HelpEntry.PlasticPendingChangesMovedOnlyDirectories:
                case HelpEntry.PlasticPendingChangesMovedFilesAndDirectories:
                case HelpEntry.PlasticPendingChangesMergeInProgress:
                case HelpEntry.PlasticMergeIncomingFromUpdate:
                case HelpEntry.PlasticMergeIncomingFromCheckin:
                case HelpEntry.PlasticMergeWithConflicts:
                case HelpEntry.PlasticMergeWithDirectoryConflicts:
                case HelpEntry.PlasticPendingChangesMergeEmpty:
                case HelpEntry.PlasticPendingChangesAllMergeChangesRequired:
                    return HelpImage.ExpertBuho;

                case HelpEntry.PlasticPendingChangesAddedDeleted:
                    return HelpImage.QuestionBuho;

                case HelpEntry.PlasticPendingChangesSlowTooManyPrivates:
                case HelpEntry.PlasticPendingChangesSlowMoveCalculation:
                case HelpEntry.PlasticPendingChangesSlowFindChanges:
                    return HelpImage.BadPerformanceBuho;

                case HelpEntry.BrExSlowRangeTooBig:
                    return HelpImage.PerformanceBuho;

                case HelpEntry.BrExTipUseContextMenu:
                    return HelpImage.YodaBuho;

                case HelpEntry.BrExTipOnlyRelevant:
                    return HelpImage.PsstBuho;

                case HelpEntry.BrExTipCustomColors:
                    return HelpImage.ColorBuho;

                case HelpEntry.PlasticReposExplained:
                    return HelpImage.RepoBuho;

                case HelpEntry.PlasticWorkspacesExplained:
                    return HelpImage.WorkspaceBuho;

                case HelpEntry.PlasticCloudExplained:
                    return HelpImage.CloudBuho;

                case HelpEntry.PlasticMergeNoConflicts:
                case HelpEntry.PlasticPendingChangesMergeSingleBranch:
                    return HelpImage.EasyBuho;

                case HelpEntry.PlasticMergeRecursiveMergeDetected:
                    return HelpImage.WelcomeToTheJungleBuho;

                // Gives the same result as the earlier FrustrationDetectionBuho group; it is
                // listed separately but behaves identically.
                case HelpEntry.PlasticQueryViewsFrustrationCustomQuery:
                case HelpEntry.PlasticFrustrationFilterEnabled:
                    return HelpImage.FrustrationDetectionBuho;

                case HelpEntry.GluonWkExplGeneralHelp:
                case HelpEntry.GluonWkExplFullEmpty:
                case HelpEntry.GluonWkExplSuggestConfigure:
                case HelpEntry.GluonWkExplExplainUpdate:
                case HelpEntry.GluonWkExplNewAddedFilesInRepo:
                case HelpEntry.GluonConfigureNoPreviousConfig:
                case HelpEntry.GluonConfigureEmpty:
                case HelpEntry.GluonConfigurePreviousConfig:
                case HelpEntry.GluonPendingChangesOnboarding:
                case HelpEntry.GluonPendingChangesEmptyState:
                case HelpEntry.GluonChangesetsEmptyState:
                    return HelpImage.GenericBuho;

                case HelpEntry.GluonWkExplExplainSearch:
                    return HelpImage.FindBuho;

                case HelpEntry.GluonWkExplTipUseContextMenu:
                    return HelpImage.YodaBuho;

                case HelpEntry.GluonWkExplTipUseHistory:
                case HelpEntry.GluonWkExplTipHowToLockFiles:
                case HelpEntry.GluonPendingChangesOptionWarningCheckouts:
                case HelpEntry.GluonPendingChangesWithAdded:
                    return HelpImage.TipBuho;

                case HelpEntry.GluonPendingChangesMovedOnlyFiles:
                case HelpEntry.GluonPendingChangesMovedOnlyDirectories:
                case HelpEntry.GluonPendingChangesMovedFilesAndDirectories:
                case HelpEntry.GluonChangesetsExplainFilterAndAdvanced:
                    return HelpImage.ExpertBuho;

                case HelpEntry.GluonPendingChangesFrustrationFilter:
                case HelpEntry.GluonPendingChangesFrustrationRefreshNoFilter:
                    return HelpImage.FrustrationDetectionBuho;

                case HelpEntry.GluonPendingChangesSlowTooManyPrivates:
                case HelpEntry.GluonPendingChangesSlowMoveCalculation:
                case HelpEntry.GluonPendingChangesSlowFindChanges:
                    return HelpImage.BadPerformanceBuho;

                case HelpEntry.GluonReposExplained:
                    return HelpImage.RepoBuho;

                case HelpEntry.GluonWorkspacesExplained:
                    return HelpImage.WorkspaceBuho;

                case HelpEntry.GluonFrustrationFilterEnabled:
                case HelpEntry.GluonQueryViewsFrustrationCustomQuery:
                    return HelpImage.FrustrationDetectionBuho;

                // Keeps unlisted entries valid: they get the generic image and, through
                // FromHelpImage, its random numeric suffix.
                default:
                    return HelpImage.GenericBuho;
            }
        }

        /// <summary>
        /// For day-of-month values 1 to 31: 15 gives true and 14 gives false.
        /// </summary>
        static bool IsOddNumber(int value)
        {
            return (value % 2 == 0) ? false : true;
        }

        /// <summary>
        /// True for every day of December and for 1 to 6 January. For example, 6 January gives true
        /// and 7 January gives false.
        /// </summary>
        static bool IsChristmasTime(DateTime date)
        {
            return (date.Month == 12) ||
                ((date.Month == 1) && (date.Day <= 6));
        }
    }
}
