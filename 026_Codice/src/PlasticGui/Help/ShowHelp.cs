/*
 * Decides which help entry, if any, a view's help panel shows, and drives that panel. Each public
 * For* method wraps its view's condition calculation in a lambda. It passes that lambda, the view
 * type and the text parameters to ForView, which checks the global switch and then calls
 * ShowHelpEntryForView. That method evaluates the conditions through a ThreadWaiter. Unless the
 * user pressed the help button, it drops entries marked don't-show-again or already seen today. It
 * then hides the panel or fills and shows it. Panels opened automatically are registered with
 * AutomaticallyCloseHelpPanel, which hides them once their deadline passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.Utils;
using PlasticGui.Help.Conditions;
using PlasticGui.WorkspaceWindow.CodeReview.Summary;
using PlasticGui.WorkspaceWindow.Merge;
using Codice.Client.BaseCommands.BranchExplorer.ExplorerTree;
using Codice.Client.Commands;
using Codice.Client.BaseCommands;
using Codice.CM.Common.Merge;
using PlasticGui.Gluon.Help.Conditions;

namespace PlasticGui.Help
{
    public static class ShowHelp
    {
        /// <summary>
        /// Process-wide switch set by Disable and Enable. Only ForView reads it, so turning it off
        /// stops new help from being computed but leaves an open panel as it is.
        /// </summary>
        static bool SHOULD_SHOW_HELP = true;
        /// <summary>
        /// Every For* method passes this as the auto-close delay, so help shown without the button
        /// closes itself after 300 seconds.
        /// </summary>
        static int SecondsToCloseHelpPanel = 300;

        /// <summary>
        /// When ShowHelpEntryForView has an entry, it calls InitForView, then UpdateHelp, then
        /// Show. When it finds none, it calls Hide. AutomaticallyCloseHelpPanel also calls Hide and
        /// uses the panel as a dictionary key.
        /// </summary>
        public interface IHelpPanel
        {
            void InitForView(
                ViewType viewType,
                Dictionary<string, string> parameters);

            void UpdateHelp(HelpEntry entry);
            void Show();
            void Hide();
        }

        /// <summary>
        /// The only wrapper that forwards an AfterCalculateGuiHelp callback; the others pass null.
        /// It passes false to HelpTextParameters.ForWorkspaceExplorer where
        /// ForGluonWorkspaceExplorer passes true.
        /// </summary>
        public static void ForWorkspaceExplorer(
            GuiHelpEvents events,
            GuiHelp guiHelp,
            WorkspaceInfo wkInfo,
            IHelpPanel helpPanel,
            bool bFromHelpButton,
            Action AfterCalculateGuiHelp)
        {
            ForView(
                guiHelp,
                ViewType.WorkspaceExplorerView,
                () => PlasticGui.Help.Conditions.WorkspaceExplorerConditions.Get(
                    events,
                    wkInfo,
                    Plastic.API),
                HelpTextParameters.ForWorkspaceExplorer(wkInfo, false),
                helpPanel, bFromHelpButton,
                AfterCalculateGuiHelp,
                SecondsToCloseHelpPanel);
        }

        /// <summary>
        /// Uses the same HelpTextParameters.ForPendingChanges builder as ForCheckinView, but passes
        /// this view type and the in-progress merge link where the checkin view passes null.
        /// </summary>
        public static void ForPendingChanges(
            GuiHelpEvents events,
            GuiHelp guiHelp,
            WorkspaceInfo wkInfo,
            WorkspaceStatusResult status,
            IDictionary<MountPoint, IList<PendingMergeLink>> pendingMergeLinks,
            bool hasAllMergeChangesRequiredError,
            WorkspaceStatusOptions options,
            PendingMergeLink inProgressMergeLink,
            string currentFilter,
            int viewFilterItemsCount,
            IHelpPanel helpPanel,
            bool bFromHelpButton)
        {
            ForView(
                guiHelp,
                ViewType.PendingChangesView,
                () => PendingChangesConditions.Get(
                    events,
                    wkInfo,
                    status,
                    pendingMergeLinks,
                    inProgressMergeLink,
                    hasAllMergeChangesRequiredError,
                    options,
                    currentFilter,
                    viewFilterItemsCount,
                    Plastic.API),
                HelpTextParameters.ForPendingChanges(
                    ViewType.PendingChangesView,
                    status,
                    inProgressMergeLink),
                helpPanel,
                bFromHelpButton,
                null,
                SecondsToCloseHelpPanel);
        }

        public static void ForBranchExplorer(
            GuiHelpEvents events,
            GuiHelp guiHelp,
            BrExTree brExTree,
            DateTime filterDateTime,
            int brExCalculationTime,
            bool bOnlyRelevantsButtonEnabled,
            IHelpPanel helpPanel,
            bool bFromHelpButton)
        {
            ForView(
                guiHelp,
                ViewType.BranchExplorerView,
                () => BranchExplorerConditions.Get(
                    events,
                    brExTree,
                    filterDateTime,
                    brExCalculationTime,
                    bOnlyRelevantsButtonEnabled,
                    Plastic.API),
                HelpTextParameters.ForBranchExplorer(filterDateTime),
                helpPanel,
                bFromHelpButton,
                null,
                SecondsToCloseHelpPanel);
        }

        /// <summary>
        /// The view type comes from the caller, so this one method serves several query-based
        /// views. No text parameters are passed.
        /// </summary>
        public static void ForQueryView(
            WorkspaceInfo workspaceInfo,
            GuiHelp guiHelp,
            ViewType viewType,
            int itemsCount,
            string currentFilter,
            string currentQuery,
            IHelpPanel helpPanel,
            bool bFromHelpButton)
        {
            ForView(
                guiHelp,
                viewType,
                () => QueryViewConditions.Get(
                    workspaceInfo,
                    viewType,
                    itemsCount,
                    currentFilter,
                    currentQuery),
                null,
                helpPanel,
                bFromHelpButton,
                null,
                SecondsToCloseHelpPanel);
        }

        public static void ForSyncRepositories(
            GuiHelpEvents events,
            GuiHelp guiHelp,
            IHelpPanel helpPanel,
            bool bFromHelpButton)
        {
            ForView(
                guiHelp,
                ViewType.SyncView,
                () => SyncConditions.Get(events),
                HelpTextParameters.ForSyncView(),
                helpPanel,
                bFromHelpButton,
                null,
                SecondsToCloseHelpPanel);
        }

        public static void ForCloud(
            GuiHelp guiHelp,
            int itemsCount,
            string currentFilter,
            string defaultServer,
            string organizationName,
            IHelpPanel helpPanel,
            bool bFromHelpButton)
        {
            ForView(
                guiHelp,
                ViewType.CloudView,
                () => CloudConditions.Get(
                    itemsCount,
                    currentFilter,
                    defaultServer,
                    organizationName,
                    Plastic.API),
                null,
                helpPanel,
                bFromHelpButton,
                null,
                SecondsToCloseHelpPanel);
        }

        /// <summary>
        /// Conditions here depend only on the item count and the current filter, with no text
        /// parameters.
        /// </summary>
        public static void ForWorkspaces(
            GuiHelp guiHelp,
            int itemsCount,
            string currentFilter,
            IHelpPanel helpPanel,
            bool bFromHelpButton)
        {
            ForView(
                guiHelp,
                ViewType.WorkspacesView,
                () => WorkspacesConditions.Get(
                    itemsCount,
                    currentFilter),
                null,
                helpPanel,
                bFromHelpButton,
                null,
                SecondsToCloseHelpPanel);
        }

        public static void ForRepositories(
            GuiHelp guiHelp,
            int itemsCount,
            string currentFilter,
            IHelpPanel helpPanel,
            bool bFromHelpButton)
        {
            ForView(
                guiHelp,
                ViewType.RepositoriesView,
                () => RepositoriesConditions.Get(
                    itemsCount,
                    currentFilter),
                null,
                helpPanel,
                bFromHelpButton,
                null,
                SecondsToCloseHelpPanel);
        }

        public static void ForMerge(
            GuiHelp guiHelp,
            EnumMergeType mergeType,
            MergeResult mergeResult,
            ShowIncomingChangesFrom from,
            bool mergeHasFinished,
            bool explainMergeAvailable,
            IHelpPanel helpPanel,
            bool bFromHelpButton)
        {
            ForView(
                guiHelp,
                ViewType.MergeView,
                () => MergeConditions.Get(
                    mergeType,
                    mergeResult,
                    from,
                    mergeHasFinished,
                    explainMergeAvailable),
                null,
                helpPanel,
                bFromHelpButton,
                null,
                SecondsToCloseHelpPanel);
        }

        public static void ForCodeReview(
            GuiHelpEvents events,
            GuiHelp guiHelp,
            CommentSummaryData comments,
            SEID currentSEID,
            SEID reviewer,
            IHelpPanel helpPanel,
            bool bFromHelpButton)
        {
            ForView(
                guiHelp,
                ViewType.CodeReviewWindow,
                () => CodeReviewConditions.Get(
                    events,
                    comments,
                    currentSEID,
                    reviewer),
                null,
                helpPanel,
                bFromHelpButton,
                null,
                SecondsToCloseHelpPanel);
        }


        /// <summary>
        /// Uses the WorkspaceExplorerConditions class from the PlasticGui.Gluon.Help.Conditions
        /// namespace and passes true for the text parameters.
        /// </summary>
        public static void ForGluonWorkspaceExplorer(
           GuiHelpEvents events,
           GuiHelp guiHelp,
           WorkspaceInfo wkInfo,
           IHelpPanel helpPanel,
           bool bFromHelpButton)
        {
            ForView(
                guiHelp,
                ViewType.WorkspaceExplorerView,
                () => PlasticGui.Gluon.Help.Conditions.WorkspaceExplorerConditions.Get(
                    events,
                    wkInfo,
                    Plastic.API),
                HelpTextParameters.ForWorkspaceExplorer(wkInfo, true),
                helpPanel,
                bFromHelpButton,
                null,
                SecondsToCloseHelpPanel);
        }

        public static void ForGluonWorkspaceConfiguration(
           GuiHelp guiHelp,
           WorkspaceInfo wkInfo,
           IHelpPanel helpPanel,
           bool bFromHelpButton)
        {
            ForView(
                guiHelp,
                ViewType.WorkspaceConfigurationView,
                () => WorkspaceConfigurationConditions.Get(
                    wkInfo,
                    Plastic.API),
                null,
                helpPanel,
                bFromHelpButton,
                null,
                SecondsToCloseHelpPanel);
        }

        public static void ForCheckinView(
            GuiHelpEvents events,
            GuiHelp guiHelp,
            WorkspaceInfo wkInfo,
            WorkspaceStatusResult status,
            WorkspaceStatusOptions options,
            string currentFilter,
            int viewFilterItemsCount,
            IHelpPanel helpPanel,
            bool bFromHelpButton)
        {
            ForView(
                guiHelp,
                ViewType.CheckinView,
                () => CheckinViewConditions.Get(
                    events,
                    wkInfo,
                    status,
                    options,
                    currentFilter,
                    viewFilterItemsCount),
                HelpTextParameters.ForPendingChanges(
                    ViewType.CheckinView,
                    status,
                    null),
                helpPanel,
                bFromHelpButton,
                null,
                SecondsToCloseHelpPanel);
        }

        /// <summary>
        /// Passes an empty condition list, so the entry depends only on what GuiHelp returns for
        /// the locks view with no conditions. The text parameters vary with whether the server is a
        /// cloud server.
        /// </summary>
        public static void ForLocks(
            GuiHelp guiHelp,
            IHelpPanel helpPanel,
            bool isCloudServer,
            bool bFromHelpButton)
        {
            ForView(
                guiHelp,
                ViewType.LocksView,
                () => new List<Condition>(),
                HelpTextParameters.ForLocksView(isCloudServer),
                helpPanel,
                bFromHelpButton,
                null,
                SecondsToCloseHelpPanel);
        }

        public static void Disable()
        {
            SHOULD_SHOW_HELP = false;
        }

        public static void Enable()
        {
            SHOULD_SHOW_HELP = true;
        }

        /// <summary>
        /// Does nothing when the help data or the panel is missing, or when Disable has been
        /// called. Being public, it also serves callers that supply their own conditions and close
        /// delay.
        /// </summary>
        public static void ForView(
            GuiHelp guiHelp,
            ViewType view,
            Func<List<Condition>> GetConditions,
            Dictionary<string, string> textParameters,
            IHelpPanel helpPanel,
            bool bFromHelpButton,
            Action AfterCalculateGuiHelp,
            int secondsToAutomaticallyClose)
        {
            if (guiHelp == null || helpPanel == null)
                return;

            if (!SHOULD_SHOW_HELP)
                return;

            ShowHelpEntryForView(
                guiHelp,
                view,
                GetConditions,
                textParameters,
                helpPanel,
                bFromHelpButton,
                AfterCalculateGuiHelp,
                secondsToAutomaticallyClose);
        }

        static void ShowHelpEntryForView(
            GuiHelp guiHelp,
            ViewType view,
            Func<List<Condition>> GetConditions,
            Dictionary<string, string> textParameters,
            IHelpPanel helpPanel,
            bool bFromHelpButton,
            Action AfterCalculateGuiHelp,
            int secondsToAutomaticallyClose)
        {
            // Starts empty and is replaced only on the automatic path. The completion delegate
            // reads it, which is why it is declared outside both delegates.
            HashSet<HelpEntry> alreadyShown = new HashSet<HelpEntry>();

            // Stays None when the work delegate returns early because all help is disabled in the
            // configuration, and the completion delegate then hides the panel.
            HelpEntry helpEntry = HelpEntry.None;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);

            // Execute takes a work delegate and a completion delegate. The two share helpEntry and
            // alreadyShown through their closures.
            waiter.Execute(

                delegate ()
                {
                    List<Condition> conditions = GetConditions();

                    // The user has explicitly asked us to open the help with the button. We don't need
                    // to check whether dont_show_again or already_shown.
                    if (bFromHelpButton)
                    {
                        helpEntry = guiHelp.GetEntryFromHelpButton(
                            view,
                            conditions,
                            DateTime.UtcNow);

                        return;
                    }

                    // Configuration-level switch, separate from SHOULD_SHOW_HELP. It suppresses
                    // only automatic help, because the button path has already returned above.
                    if (PlasticGuiConfig.Get().Configuration.DisableAllHelp)
                        return;

                    HashSet<HelpEntry> dontShowAgainKeys = HelpViewStatusStorage.GetDontShowAgainKeys();

                    // Only keys seen on today's UTC date are loaded, so an entry shown on an
                    // earlier day can be shown again automatically.
                    alreadyShown = HelpViewStatusStorage.GetAlreadySeenKeysInDate(DateTime.UtcNow.Date);

                    // GetEntryFromView receives both exclusion sets, so it can skip entries the
                    // user dismissed or has already seen today.
                    helpEntry = guiHelp.GetEntryFromView(
                        view,
                        conditions,
                        DateTime.UtcNow,
                        dontShowAgainKeys,
                        alreadyShown);
                },

                delegate ()
                {

                    // The callback runs before any other check, even when the work delegate
                    // failed, so the caller hears about the end of the calculation in every case.
                    if (AfterCalculateGuiHelp != null)
                        AfterCalculateGuiHelp();

                    // After a failure the panel is left untouched: it is neither hidden nor
                    // updated.
                    if (waiter.Exception != null)
                        return;

                    // No entry applies, so a panel still showing earlier help is hidden.
                    if (helpEntry == HelpEntry.None)
                    {
                        helpPanel.Hide();
                        return;
                    }

                    // If the user has not manually asked to see the help, we only show if it's not alreadyShown, or if it's
                    // in "frustration" (ie: the user has seen it more than once in the past and clicked the button more than
                    // once)
                    if (
                        !bFromHelpButton
                        && alreadyShown.Contains(helpEntry)
                        && !helpEntry.IsFrustration()
                       )
                    {
                        return;
                    }

                    // Every entry that reaches the panel is recorded as seen, including ones
                    // opened with the help button.
                    HelpViewStatusStorage.AddAlreadySeen(helpEntry.ToString(), DateTime.Now);

                    // The panel is set up for the view and its text parameters before the entry is
                    // handed to it, and only then shown.
                    helpPanel.InitForView(
                        view,
                        textParameters);
                    helpPanel.UpdateHelp(helpEntry);

                    helpPanel.Show();

                    // Only automatic help gets a deadline. Help the user asked for stays open
                    // until something else hides it.
                    if (!bFromHelpButton)
                    {
                        AutomaticallyCloseHelpPanel.AfterSeconds(helpPanel, secondsToAutomaticallyClose);
                    }
                });
        }

        /// <summary>
        /// Tracks a close deadline for each open panel and checks them with one shared timer. That
        /// timer exists only while at least one panel is waiting.
        /// </summary>
        public static class AutomaticallyCloseHelpPanel
        {
            /// <summary>
            /// Drops the panel's deadline so it will not be hidden automatically. The timer keeps
            /// running until its next tick finds the dictionary empty.
            /// </summary>
            public static void Remove(IHelpPanel helpPanel)
            {
                mPanelsToClose.Remove(helpPanel);
            }

            internal static void AfterSeconds(IHelpPanel helpPanel, int seconds)
            {
                // Assigning by key replaces any earlier deadline, so showing help again on the
                // same panel restarts its countdown; with 300 seconds, the deadline becomes now
                // plus five minutes.
                mPanelsToClose[helpPanel] = DateTime.Now.AddSeconds(seconds);

                // The timer is created on the first registration and reused for as long as it
                // exists.
                if (mPlasticTimer == null)
                {
                    mPlasticTimer = ThreadWaiter.GetTimer(TIMER_INTERVAL, UpdateHelpPanels);
                    mPlasticTimer.Start();
                }
            }

            static void UpdateHelpPanels()
            {
                // Loops over a copy of the keys because entries are removed inside the loop.
                foreach (IHelpPanel helpPanel in new List<IHelpPanel>(mPanelsToClose.Keys))
                {
                    // A panel is closed on the first tick after its deadline, so it can stay open
                    // up to one timer interval longer than requested.
                    if (DateTime.Now <= mPanelsToClose[helpPanel])
                        continue;

                    try
                    {
                        helpPanel.Hide();
                    }
                    catch (Exception ex)
                    {
                        ExceptionsHandler.LogException("AutomaticallyCloseHelpPanel", ex);
                    }
                    finally
                    {
                        // Removed in the finally block so that a panel whose Hide throws is not
                        // tried again on every tick.
                        mPanelsToClose.Remove(helpPanel);
                    }
                }

                // With nothing left to watch, the timer is stopped and discarded, and the next
                // AfterSeconds call creates a new one.
                if (mPanelsToClose.Count == 0)
                {
                    mPlasticTimer.Stop();
                    mPlasticTimer = null;
                }
            }

            /// <summary>
            /// Interval passed to ThreadWaiter.GetTimer for checking deadlines.
            /// </summary>
            const int TIMER_INTERVAL = 500;
            static IPlasticTimer mPlasticTimer;
            /// <summary>
            /// Maps each panel to the local time after which UpdateHelpPanels hides it.
            /// </summary>
            static readonly Dictionary<IHelpPanel, DateTime> mPanelsToClose = new Dictionary<IHelpPanel, DateTime>();
        }
    }
}
