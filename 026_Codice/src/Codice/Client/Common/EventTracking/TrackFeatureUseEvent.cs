/*
 * Records that a named feature was used by passing two deferred lambdas to TrackEvent.Async. One
 * lambda supplies the cloud organization info and the other builds an EventWithExtraInfo of type
 * EventName.PlasticFeatureUse, whose extra info is "feature=" followed by the given name. Callers
 * choose the name from the nested Features class or its PriveTix subclass and pass it to one of
 * the two For overloads. The overloads differ only in how the organization info is obtained. The
 * class keeps no state, so calls need no particular order, and only the string values of the
 * constants are sent, never their identifiers.
 */
using CodiceApp.EventTracking.Plastic;
using Codice.Client.Common.EventTracking;
using CodiceApp.EventTracking;
using Codice.CM.Common;
using Codice.Utils;

namespace Codice.Client.Common.EventTracking
{
    /// <summary>
    /// Nothing here is instantiated; the two public For overloads are the entry points, and
    /// GetFeatureUseEvent is the private helper both of them use.
    /// </summary>
    public static class TrackFeatureUseEvent
    {
        /// <summary>
        /// Gets the organization from a repository spec. The lookup is wrapped in a lambda, so
        /// GetCloudOrganization.FromRepSpec runs only when TrackEvent.Async invokes it, not during
        /// this call.
        /// </summary>
        public static void For(RepositorySpec repSpec, string featureName)
        {
            // A null spec leaves nothing to look the organization up from, so the call returns
            // without recording any event instead of passing null into the lookup.
            if (repSpec == null)
                return;

            // Both arguments are lambdas that capture repSpec and featureName, and the event
            // object is built only when the second one is invoked. For example, For(spec,
            // Features.Checkin) ends up with extra info "feature=checkin".
            TrackEvent.Async(
                () => GetCloudOrganization.FromRepSpec(repSpec),
                () => GetFeatureUseEvent(featureName)
            );
        }

        /// <summary>
        /// For callers that already hold the organization info, so no lookup is needed. There is no
        /// early return here, so the first lambda hands back the given value unchanged, null
        /// included.
        /// </summary>
        public static void For(EventCloudOrganizationInfo eventCloudOrganizationInfo, string featureName)
        {
            TrackEvent.Async(
                () => eventCloudOrganizationInfo,
                () => GetFeatureUseEvent(featureName)
            );
        }

        /// <summary>
        /// Both overloads share this helper, so every feature event has the same event name and the
        /// same "feature=" prefix.
        /// </summary>
        static EventWithExtraInfo GetFeatureUseEvent(
            string featureName)
        {
            // In C#, concatenating a null featureName gives just "feature=", and an empty name
            // gives the same result. No trimming or escaping is applied, so spaces and capitals in
            // the constant values pass through as written, e.g. "feature=undo unchanged".
            string extraInfo = "feature=" + featureName;
    
            // The event type is fixed to PlasticFeatureUse; only the extra info changes from one
            // feature to the next.
            return new EventWithExtraInfo(
                EventName.PlasticFeatureUse,
                extraInfo);
        }

        /// <summary>
        /// Defines the feature strings as compile-time constants, so all call sites share one
        /// spelling per feature. Only a constant's value is sent: renaming a constant changes
        /// nothing that is recorded, but editing its value changes the text after "feature=".
        /// </summary>
        public static class Features
        {
            /// <summary>
            /// Core operations, each a single lowercase word, giving extra info such as
            /// "feature=replicate".
            /// </summary>
            public const string Checkin = "checkin";
            public const string Checkout = "checkout";
            public const string Update = "update";
            public const string Replicate = "replicate";

            /// <summary>
            /// UndoUnchanged, Undo and UndoCheckoutsKeepingChanges each send their own value, so
            /// the three can be told apart in the recorded extra info.
            /// </summary>
            public const string UndoUnchanged = "undo unchanged";
            public const string Undo = "undo";
            public const string UndoCheckoutsKeepingChanges = "undo checkouts keeping changes";

            /// <summary>
            /// CodeReview2 here and CodeReview1 further down carry their numbers in their values,
            /// "code review 2" and "code review 1", so the two are recorded under different
            /// strings.
            /// </summary>
            public const string CodeReview2 = "code review 2";

            /// <summary>
            /// Creating a label or an attribute is recorded separately from applying one, which
            /// uses the ApplyLabel and ApplyAttribute values further down.
            /// </summary>
            public const string CreateLabel = "create label";
            public const string CreateAttribute = "create attribute";

            /// <summary>
            /// Diff and merge entries. Values with a hyphen or several words are sent as written,
            /// e.g. NonDynamicDiff sends "feature=non-dynamic diff".
            /// </summary>
            public const string Diff = "diff";
            public const string NonDynamicDiff = "non-dynamic diff";
            public const string PendingToIntegrateDiff = "pending to integrate diff";
            public const string Merge = "merge";

            /// <summary>
            /// Shelveset actions, including opening and closing the shelves view and diffing a
            /// shelve in an embedded or a separate window. Each action and each window choice has
            /// its own value.
            /// </summary>
            public const string ApplyShelveset = "apply shelveset";
            public const string ApplyFilteredShelveset = "apply filtered shelveset";
            public const string ApplyPartialShelveset = "apply partial shelveset";
            public const string CreateShelveset = "create shelveset";
            public const string CreatePartialShelveset = "create partial shelveset";
            public const string OpenShelvesView = "open shelves view";
            public const string CloseShelvesView = "close shelves view";
            public const string DeleteShelveset = "delete shelveset";
            public const string DiffShelveInEmbeddedWindow = "diff shelve in embedded window";
            public const string DiffShelveInSeparateWindow = "diff shelve in separate window";

            /// <summary>
            /// Applying an attribute is recorded separately from CreateAttribute.
            /// </summary>
            public const string ApplyAttribute = "apply attribute";

            public const string ApplyLabel = "apply label";

            /// <summary>
            /// LegacyHistory and History are distinct strings, as are MethodHistory, Annotate and
            /// FindInFiles, so each view is counted on its own.
            /// </summary>
            public const string LegacyHistory = "legacy history";
            public const string History = "history";
            public const string MethodHistory = "method history";
            public const string Annotate = "annotate";
            public const string FindInFiles = "find in files";

            /// <summary>
            /// Lock entries. Opening and closing the locks view each come in two forms, the plain
            /// one and a "from home view" one, and the two forms send different values.
            /// </summary>
            public const string Lock = "lock";
            public const string AddLockRule = "add lock rule";
            public const string LockAndCheckout = "lock and checkout";
            public const string OpenLocksView = "open locks view";
            public const string CloseLocksView = "close locks view";
            public const string OpenLocksViewFromHome = "open locks view from home view";
            public const string CloseLocksViewFromHome = "close locks view from home view";
            public const string ReleaseLock = "release lock";
            public const string RemoveLock = "remove lock";
            /// <summary>
            /// The identifier mentions a documentation website, but the recorded value is "open
            /// smart locks documentation".
            /// </summary>
            public const string OpenSmartLocksInDocumentationWebsite = "open smart locks documentation";

            public const string CodeReview1 = "code review 1";

            /// <summary>
            /// Branch explorer options: the since filter and two changeset coloring modes, by user
            /// or by replication source.
            /// </summary>
            public const string BranchExplorerSinceFilter = "branch explorer since filter";
            public const string BranchExplorerChangesetColorByUser = "branch explorer changeset color by user";
            public const string BranchExplorerChangesetColorByReplicationSource = "branch explorer changeset color by replication source";

            /// <summary>
            /// Incoming changes, alone or with the place it was reached from (notification, checkin
            /// or update). That suffix is part of the value, e.g. "feature=incoming changes from
            /// update".
            /// </summary>
            public const string IncomingChanges = "incoming changes";
            public const string IncomingChangesFromNotification = "incoming changes from notification";
            public const string IncomingChangesFromCheckin = "incoming changes from checkin";
            public const string IncomingChangesFromUpdate = "incoming changes from update";

            /// <summary>
            /// The values read "changesets search box used" and "changesets diff search box used",
            /// which differs from the identifier wording.
            /// </summary>
            public const string ChangesetsViewChangesetsSearchBox = "changesets search box used";
            public const string ChangesetViewDiffSearchBox = "changesets diff search box used";

            /// <summary>
            /// The value describes a button click: "skip merge tracking button click".
            /// </summary>
            public const string ChangesetViewSkipMergeTrackingButton = "skip merge tracking button click";

            /// <summary>
            /// Undeleting from diffs, reverting from diffs and reverting from file history are
            /// three separate values.
            /// </summary>
            public const string UndeleteFromDiffs = "undelete from diffs";
            public const string RevertFromDiffs = "revert from diffs";
            public const string RevertFromFileHistory = "revert from file history";

            /// <summary>
            /// Copy and click pairs for three link kinds: diff, Gluon file and code review. Copying
            /// and clicking a link of the same kind are recorded separately.
            /// </summary>
            public const string CopyDiffPlasticLink = "copy diff plastic link";
            public const string ClickDiffPlasticLink = "click diff plastic link";

            public const string CopyGluonFilePlasticLink = "copy gluon file plastic link";
            public const string ClickGluonFilePlasticLink = "click gluon file plastic link";

            public const string CopyCodeReviewPlasticLink = "copy code review plastic link";
            public const string ClickCodeReviewPlasticLink = "click code review plastic link";

            /// <summary>
            /// Launching the plastic tool, the gluon tool and the branch explorer, one value each.
            /// </summary>
            public const string LaunchPlasticTool = "launch plastic tool";
            public const string LaunchGluonTool = "launch gluon tool";
            public const string LaunchBranchExplorer = "launch branch explorer";

            /// <summary>
            /// Partial configure, partial checkin and checkin dialog entries. The dialog button
            /// values keep the button captions capitalized, e.g. "context menu checkin dialog
            /// Cancel button".
            /// </summary>
            public const string LaunchPartialConfigure = "launch partial configure";
            public const string PartialCheckin = "partial checkin";
            public const string ContextMenuCheckinOption = "context menu checkin option";
            public const string ContextMenuCheckinDialogCheckin = "context menu checkin dialog Checkin button";
            public const string ContextMenuCheckinDialogCancel = "context menu checkin dialog Cancel button";
            public const string PendingChangesCheckinDialogCheckinAnyway = "pending changes checkin dialog Checkin Anyway button";
            public const string PendingChangesCheckinDialogCancel = "pending changes checkin dialog  Cancel button";
            public const string PendingChangesCheckinDialogDoNotShowMessageAgain = "pending changes checkin dialog checkbox";

            /// <summary>
            /// Partial undo plus two undo buttons, icon or text, each ending in "button click" in
            /// its value.
            /// </summary>
            public const string PartialUndo = "partial undo";
            public const string UndoIconButton = "undo icon button click";
            public const string UndoTextButton = "undo text button click";

            /// <summary>
            /// Branches view actions, plus saving a revision from file history or from a diff.
            /// </summary>
            public const string OpenBranchesView = "open branches view";
            public const string CreateBranch = "create branch";
            public const string CreateTopLevelBranch = "create top level branch";
            public const string SwitchBranch = "switch branch";
            public const string SaveRevisionFromFileHistory = "save revision from file history";
            public const string SaveRevisionFromDiff = "save revision from diff";
            public const string RenameBranch = "rename branch";
            public const string DeleteBranch = "delete branch";

            /// <summary>
            /// The value is "switch to " with a trailing space, so any text a caller appends will
            /// follow after that space.
            /// </summary>
            public const string SwitchView = "switch to ";

            /// <summary>
            /// Seventeen starting places, each with three values in the same order: install plastic
            /// cloud, install plastic enterprise, then cancel plastic installation, each followed
            /// by "from" and the place. The values sometimes differ from the identifiers, e.g.
            /// InstallPlasticCloudFromOpenChangesetDiffs sends "feature=install plastic cloud from
            /// open changeset diff".
            /// </summary>
            public const string InstallPlasticCloudFromOpenBranchExplorer = "install plastic cloud from open branch explorer";
            public const string InstallPlasticEnterpriseFromOpenBranchExplorer = "install plastic enterprise from open branch explorer";
            public const string CancelPlasticInstallationFromOpenBranchExplorer = "cancel plastic installation from open branch explorer";
            public const string InstallPlasticCloudFromMergeSelectedFiles = "install plastic cloud from merge selected files";
            public const string InstallPlasticEnterpriseFromMergeSelectedFiles = "install plastic enterprise from merge selected files";
            public const string CancelPlasticInstallationFromMergeSelectedFiles = "cancel plastic installation from merge selected files";
            public const string InstallPlasticCloudFromShowDiff = "install plastic cloud from show diff";
            public const string InstallPlasticEnterpriseFromFromShowDiff = "install plastic enterprise from show diff";
            public const string CancelPlasticInstallationFromFromShowDiff = "cancel plastic installation from show diff";
            public const string InstallPlasticCloudFromShowHistory = "install plastic cloud from show history";
            public const string InstallPlasticEnterpriseFromShowHistory = "install plastic enterprise from show history";
            public const string CancelPlasticInstallationFromShowHistory = "cancel plastic installation from show history";
            public const string InstallPlasticCloudFromDiffWorkspaceContent = "install plastic cloud from diff workspace content";
            public const string InstallPlasticEnterpriseFromDiffWorkspaceContent = "install plastic enterprise from diff workspace content";
            public const string CancelPlasticInstallationFromDiffWorkspaceContent = "cancel plastic installation from diff workspace content";
            public const string InstallPlasticCloudFromOpenGUI = "install plastic cloud from open gui";
            public const string InstallPlasticEnterpriseFromOpenGUI = "install plastic enterprise from open gui";
            public const string CancelPlasticInstallationFromOpenGUI = "cancel plastic installation from open gui";
            public const string InstallPlasticCloudFromOpenChangesetDiffs = "install plastic cloud from open changeset diff";
            public const string InstallPlasticEnterpriseFromOpenChangesetDiffs = "install plastic enterprise from open changeset diff";
            public const string CancelPlasticInstallationFromOpenChangesetDiffs = "cancel plastic installation from open changeset diff";
            public const string InstallPlasticCloudFromOpenSelectedChangesetsDiffs = "install plastic cloud from open selected changesets diff";
            public const string InstallPlasticEnterpriseFromOpenSelectedChangesetsDiffs = "install plastic enterprise from open selected changesets diff";
            public const string CancelPlasticInstallationFromOpenSelectedChangesetsDiffs = "cancel plastic installation from open selected changesets diff";
            public const string InstallPlasticCloudFromOpenBranchDiff = "install plastic cloud from open branch diff";
            public const string InstallPlasticEnterpriseFromOpenBranchDiff = "install plastic enterprise from open branch diff";
            public const string CancelPlasticInstallationFromOpenBranchDiff = "cancel plastic installation from open branch diff";
            public const string InstallPlasticCloudFromOpenWorkspaceConfiguration = "install plastic cloud from open workspace configuration";
            public const string InstallPlasticEnterpriseFromOpenWorkspaceConfiguration = "install plastic enterprise from open workspace configuration";
            public const string CancelPlasticInstallationFromOpenWorkspaceConfiguration = "cancel plastic installation from open workspace configuration";
            public const string InstallPlasticCloudFromOpenMerge = "install plastic cloud from open merge";
            public const string InstallPlasticEnterpriseFromOpenMerge = "install plastic enterprise from open merge";
            public const string CancelPlasticInstallationFromOpenMerge = "cancel plastic installation from open merge";
            public const string InstallPlasticCloudFromDiffChangeset = "install plastic cloud from diff changeset";
            public const string InstallPlasticEnterpriseFromDiffChangeset = "install plastic enterprise from diff changeset";
            public const string CancelPlasticInstallationFromDiffChangeset = "cancel plastic installation from diff changeset";
            public const string InstallPlasticCloudFromDiffSelectedChangesets = "install plastic cloud from diff selected changesets";
            public const string InstallPlasticEnterpriseFromDiffSelectedChangesets = "install plastic enterprise from diff selected changesets";
            public const string CancelPlasticInstallationFromDiffSelectedChangesets = "cancel plastic installation from diff selected changesets";
            public const string InstallPlasticCloudFromDiffSelectedRevisions = "install plastic cloud from diff selected revisions";
            public const string InstallPlasticEnterpriseFromDiffSelectedRevisions = "install plastic enterprise from diff selected revisions";
            public const string CancelPlasticInstallationFromDiffSelectedRevisions = "cancel plastic installation from diff selected revisions";
            /// <summary>
            /// These three values say "diffs yours with incoming", with a plural, while the
            /// identifiers say Diff.
            /// </summary>
            public const string InstallPlasticCloudFromDiffYoursWithIncoming = "install plastic cloud from diffs yours with incoming";
            public const string InstallPlasticEnterpriseFromDiffYoursWithIncoming = "install plastic enterprise from diffs yours with incoming";
            public const string CancelPlasticInstallationFromDiffYoursWithIncoming = "cancel plastic installation from diffs yours with incoming";
            public const string InstallPlasticCloudFromDiffIncomingChanges = "install plastic cloud from diff incoming changes";
            public const string InstallPlasticEnterpriseFromDiffIncomingChanges = "install plastic enterprise from diff incoming changes";
            public const string CancelPlasticInstallationFromDiffIncomingChanges = "cancel plastic installation from diff incoming changes";
            public const string InstallPlasticCloudFromDiffRevision = "install plastic cloud from diff revision";
            public const string InstallPlasticEnterpriseFromDiffRevision = "install plastic enterprise from diff revision";
            public const string CancelPlasticInstallationFromDiffRevision = "cancel plastic installation from diff revision";

            /// <summary>
            /// Workspace migration: the choice to migrate or not, what happens after the migration
            /// dialog, and whether the migration finished with success or failure, each as its own
            /// value.
            /// </summary>
            public const string MigrateWorkspace = "migrate workspace";
            public const string DoNotMigrateWorkspace = "do not migrate workspace";
            public const string OpenPlasticAfterWorkspaceMigration = "open plastic after workspace migration";
            public const string CloseDialogAfterWorkspaceMigration = "close dialog after workspace migration";
            public const string WorkspaceMigrationFinishedSuccess = "workspace migration finished success";
            public const string WorkspaceMigrationFinishedFailure = "workspace migration finished failure";


            /// <summary>
            /// GUI switching values keep product names capitalized, e.g. "switch to legacy Plastic
            /// GUI", and they begin with the same text as SwitchView's value.
            /// </summary>
            public const string SwitchToLegacyGui = "switch to legacy Plastic GUI";
            public const string SwitchToNewGui = "switch to new Plastic GUI";
            public const string CancelSwitchToNewGui = "cancel switch to new Plastic GUI";
            public const string SwitchToGluon = "switch to Gluon";
            public const string SwitchToPlastic = "switch to Plastic SCM";

            public const string CodeLensRevisionsHistoryPopup = "codelens revisions history popup";

            /// <summary>
            /// Home view repository tree actions: getting the tree, getting it recursively,
            /// expanding a node and searching.
            /// </summary>
            public const string HomeViewRepositoryGetTree = "home view get repository tree";
            public const string HomeViewRepositoryGetTreeRecursively = "home view get repository tree recursively";
            public const string HomeViewRepositoryExpandNode = "home view expand repository tree node";
            public const string HomeViewRepositorySearch = "home view search in repository tree";

            /// <summary>
            /// Home panel navigation and account actions: the panel button, the back button, and
            /// saving, adding, deleting, editing or selecting an account.
            /// </summary>
            public const string HomePanelButton = "home panel button";
            public const string HomePanelBackButton = "home panel back button";
            public const string HomePanelSaveAccount = "home panel save account";
            public const string HomePanelAddNewAccount = "home panel add new account";
            public const string HomePanelDeleteAccount = "home panel delete account";
            public const string HomePanelEditAccount = "home panel edit account";
            public const string HomePanelSelectAccount = "home panel select account";

            public const string HomePanelSelectOrganization = "home panel select organization";

            public const string HomePanelSelectLocalServer = "home panel select local server";

            /// <summary>
            /// Creating an organization, either by opening Unity Dashboard or directly from the
            /// home panel.
            /// </summary>
            public const string HomePanelOpenUnityDashboardToCreateOrganization = "home panel open Unity Dashboard to create organization";
            public const string HomePanelCreateOrganization = "home panel create organization";

            /// <summary>
            /// Creating a repository from either of two buttons, and with or without a workspace,
            /// each as a separate value.
            /// </summary>
            public const string HomePanelCreateRepositoryFromAddButton = "home panel create repository from add button";
            public const string HomePanelCreateRepositoryFromEmptyButton = "home panel create repository from empty button";
            public const string HomePanelCreateRepositoryWithWorkspace = "home panel create repository with workspace";
            public const string HomePanelCreateRepositoryWithoutWorkspace = "home panel create repository without workspace";

            /// <summary>
            /// Repository actions (open, download, rename, delete, options), each recorded per
            /// starting place: list button, context menu or details button. Not every action has
            /// every starting place.
            /// </summary>
            public const string HomePanelOpenRepositoryFromListButton = "home panel open repository from list button";
            public const string HomePanelDownloadRepositoryFromListButton = "home panel download repository from list button";
            public const string HomePanelOpenRepositoryFromContextMenu = "home panel open repository from context menu";
            public const string HomePanelDownloadRepositoryFromContextMenu = "home panel download repository from context menu";
            public const string HomePanelDownloadRepositoryFromDetailsButton = "home panel download repository from details button";
            public const string HomePanelOpenRepositoryFromDetailsButton = "home panel open repository from details button";
            public const string HomePanelRenameRepositoryFromListButton = "home panel rename repository from list button";
            public const string HomePanelRenameRepositoryFromContextMenu = "home panel rename repository from context menu";
            public const string HomePanelRenameRepositoryFromDetailsButton = "home panel rename repository from details button";
            public const string HomePanelDeleteRepositoryFromListButton = "home panel delete repository from list button";
            public const string HomePanelDeleteRepositoryFromContextMenu = "home panel delete repository from context menu";
            public const string HomePanelDeleteRepositoryFromDetailsButton = "home panel delete repository from details button";
            public const string HomePanelRepositoryOptionsFromListButton = "home panel repository options from list button";
            public const string HomePanelRepositoryOptionsFromDetailsButton = "home panel repository options from details button";

            /// <summary>
            /// Workspace actions are recorded per starting place in the same way, with extra places
            /// such as double tap and the details top or center button.
            /// </summary>
            public const string HomePanelOpenWorkspaceFromListButton = "home panel open workspace from list button";
            public const string HomePanelOpenWorkspaceFromListDoubleTap = "home panel open workspace from double tap";
            public const string HomePanelOpenRepositoryFromListDoubleTap = "home panel open repository from double tap";
            public const string HomePanelOpenWorkspaceFromContextMenu = "home panel open workspace from context menu";
            public const string HomePanelOpenWorkspaceFromDetailsTopButton = "home panel open workspace from details top button";
            public const string HomePanelOpenWorkspaceFromDetailsCenterButton = "home panel open workspace from details center button";
            public const string HomePanelRenameWorkspaceFromListButton = "home panel rename workspace from list button";
            public const string HomePanelRenameWorkspaceFromContextMenu = "home panel rename workspace from context menu";
            public const string HomePanelRenameWorkspaceFromDetailsButton = "home panel from details button";
            public const string HomePanelDeleteWorkspaceFromListButton = "home panel delete workspace from list button";
            public const string HomePanelDeleteWorkspaceFromContextMenu = "home panel delete workspace from context menu";
            public const string HomePanelDeleteWorkspaceFromDetailsButton = "home panel delete workspace from details button";
            public const string HomePanelWorkspaceOptionsFromListButton = "home panel workspace options from list button";
            public const string HomePanelWorkspaceOptionsFromDetailsButton = "home panel workspace options from details button";

            public const string HomePanelSearchRepositoriesWorkspaces = "home panel search repositories workspaces";
            public const string HomePanelOpenWorkspaceInANewWindowFromContextMenu = "home panel open workspace in a new window from context menu";
            public const string HomePanelDoubleTapRepositoryItemFromDetails = "home panel double tap repository item from details";

            /// <summary>
            /// Three permission actions started from the context menu: repository path, repository
            /// and repository server.
            /// </summary>
            public const string HomePanelRepositoryPathPermissionsFromContextMenu = "home panel repository path permissions from context menu";
            public const string HomePanelRepositoryPermissionsFromContextMenu = "home panel repository permissions from context menu";
            public const string HomePanelRepositoryServerPermissionsFromContextMenu = "home panel repository server permissions from context menu";

            /// <summary>
            /// The two choices offered by the switch workspace button.
            /// </summary>
            public const string SwitchWorkspaceButtonOpenOrCreateOtherWorkspace = "switch workspace button open or create other workspace";
            public const string SwitchWorkspaceButtonViewRepositories = "switch workspace button view repositories";

            /// <summary>
            /// Assorted view options and tools. Here the values often name the view as well as the
            /// option, e.g. ItemsListViewMode sends "feature=workspace explorer list view mode".
            /// </summary>
            public const string History2D = "history 2D";
            public const string AnalyzeDifferences = "differences view analyze differences";
            public const string PreviewTools = "preferences preview tools";
            public const string ItemsListViewMode = "workspace explorer list view mode";
            public const string RecentMenu = "workspace explorer recent used items";
            public const string RelayoutMode = "branch explorer relayout mode";
            public const string VisibilityMode = "branch explorer visibility mode";
            public const string ExportViewData = "query view export view data";
            public const string BranchesListViewMode = "branches view list view mode";
            public const string BranchProperties = "branch properties";
            public const string RepositoriesTreeViewMode = "repository view tree view mode";
            public const string BlogNews = "blog news";
            public const string AnnotateStatistics = "annotate view show statistics";
            public const string DiffStatistics = "diff view show statistics";
            public const string AnnotateOnRemote = "annotate on remote repository";
            public const string PendingChangesTreeMode = "pending changes view as a tree";
            public const string ShowLinkedTasks = "show linked tasks";
            /// <summary>
            /// Semanticmerge and xmerge: opening the window, and launching the tool in its current
            /// or legacy form.
            /// </summary>
            public const string SemanticMergeWindow = "semanticmerge window";
            public const string XMergeWindow = "xmerge window";
            public const string LaunchSemanticMergeTool = "launch semanticmerge tool";
            public const string LaunchXMergeTool = "launch xmerge tool";
            public const string LaunchLegacySemanticMergeTool = "launch legacy semanticmerge tool";
            public const string LaunchLegacyXMergeTool = "launch legacy xmerge tool";

            /// <summary>
            /// Update flow clicks. Note that InstallVersionClick sends "install new version click",
            /// which has an extra word.
            /// </summary>
            public const string UpdateVersionClick = "update version click";
            public const string DownloadVersionClick = "download version click";
            public const string CancelDownloadVersionClick = "cancel download version click";
            public const string InstallVersionClick = "install new version click";
            public const string RestartAndUpgradeClick = "restart and upgrade button click";
            public const string CheckForUpdatesClick = "check for updates click";
            public const string OpenCodeReviewsInUnityDashboard = "open code reviews in Unity Dashboard";
            /// <summary>
            /// Workspace-view searches have two values, under or over a hundred items. Which one
            /// applies is left to the caller.
            /// </summary>
            public const string SearchItemsInWorkspaceUnderHundred = "search items in workspace view under a hundred";
            public const string SearchItemsInWorkspaceOverHundred = "search items in workspace view over a hundred";
            public const string ShowDiffWithPurgedRevision = "show diff with purged revision";

            /// <summary>
            /// Reached as Features.PriveTix. Its values go through the same For overloads and get
            /// the same prefix, e.g. "feature=create workspace from hub".
            /// </summary>
            public static class PriveTix
            {
                public const string CreateWorkspaceFromHub = "create workspace from hub";

                /// <summary>
                /// Disable and enable each have an automatic value and a manual value.
                /// </summary>
                public const string DisableAutomatically = "disable automatically";
                public const string DisableManually = "disable manually";

                public const string EnableAutomatically = "enable automatically ";
                public const string EnableManually = "enable manually";

                public const string DownloadRepositoryFromHub = "download repository from hub";
            }
        }
    }
}
