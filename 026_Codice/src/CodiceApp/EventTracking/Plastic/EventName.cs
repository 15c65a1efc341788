/*
 * Names of tracked events, stored as a short with explicit numbers from 0 to 43. Comments group
 * them into users, downloads, licenses, UI and migration.
 */
namespace CodiceApp.EventTracking.Plastic
{
    /// <summary>
    /// The numbers are explicit and run in sequence. Recorded events carry these values, so
    /// renumbering a member changes what older records mean, and each new name needs an unused
    /// number.
    /// </summary>
    public enum EventName : short
    {
        /// <summary>
        /// Zero, the default of an unset short, maps to the unknown event.
        /// </summary>
        PlasticUnknown = 0,

        // Users
        PlasticSignUp = 1,
        PlasticUserActivate = 2,
        PlasticLogin = 3,
        PlasticLogout = 4,

        // Downloads
        PlasticUnityGetInstaller = 5,
        PlasticDownloadStart = 6,

        // Licenses
        PlasticLicensePurchase = 7,
        PlasticLicensePay = 8,
        PlasticPendingEcheckPurchase = 9,
        PlasticTrialGenerate = 10,
        PlasticCloudUse = 11,
        PlasticLicenseCancel = 12,
        PlasticContentDownload = 13,
        PlasticLicenseCancelInvalidate = 14,

        // UI
        PlasticTextFileDiff = 15,
        PlasticSemanticFileDiff = 16,
        PlasticImageDiff = 17,
        PlasticBinaryFileDiff = 18,
        PlasticSemanticMultifileDiff = 19,
        PlasticTextFileConflict = 20,
        PlasticBinaryFileConflict = 21,
        PlasticSemanticFileConflict = 22,
        PlasticDirectoryConflict = 23,
        PlasticConfigureIssueTracker = 24,
        PlasticCheckin = 25,
        PlasticCreateCodeReview = 26,
        PlasticDeleteChangeset = 27,
        PlasticWelcomeToolSelection = 28,
        PlasticDashboardRedirect = 29,
        PlasticContactSupport = 30,

        /// <summary>
        /// These three come right after the UI group in number but sit outside any commented group.
        /// </summary>
        PlasticPing = 31,
        PlasticFeatureUse = 32,
        PlasticCloudEditionPurchase = 33,

        // Migration collab to cloud
        PlasticCollabMigrationStart = 34,
        PlasticCollabMigrationLogin = 35,
        PlasticCollabMigrationOrganizationCreate = 36,
        PlasticCollabMigrationProjectsSelect = 37,
        PlasticCollabMigrationUsersInvite = 38,
        PlasticCollabMigrationConfirm = 39,
        PlasticCollabMigrationProjectMigrate = 40,
        PlasticCollabMigrationUserMigrate = 41,
        PlasticCollabMigrationFinishedSuccess = 42,
        PlasticCollabMigrationFinishedFailure = 43
    }
}
