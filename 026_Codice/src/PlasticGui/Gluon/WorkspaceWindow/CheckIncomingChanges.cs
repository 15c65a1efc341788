/*
 * Checks a workspace for incoming changes and shows or hides a notification with the result.
 * ForWorkspace hands a calculation delegate and a completion delegate to a thread waiter, and the
 * two share captured flags. The completion releases the IsRunningToken, handles failure through
 * IDisableAutoUpdateIfExceptionHappens, and then updates the notification through
 * IUpdateIncomingChanges. The nested interfaces let callers supply the calculation, the
 * notification and the view refresh, with CalculateIncomingChanges as the default calculation.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Common.Threading;
using Codice.Client.GameUI.Update;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace PlasticGui.Gluon.WorkspaceWindow
{
    public static class CheckIncomingChanges
    {
        public static void ForWorkspace(
            WorkspaceInfo wkInfo,
            ICalculateIncomingChanges calculateIncomingChanges,
            IUpdateIncomingChanges updateIncomingChanges,
            IAutoRefreshIncomingChangesView autoRefreshIncomingChangesView,
            IDisableAutoUpdateIfExceptionHappens disableAutoUpdateIfExceptionHappens,
            IsRunningToken isRunningToken)
        {
            // Captured by both delegates: written by the calculation and read by the completion.
            bool areNewChangesAvailable = false;
            bool areConflictsInvolved = false;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            waiter.Execute(() =>
            {
                OutOfDateItems outOfDateItems = calculateIncomingChanges.CalculateOutOfDateItems(wkInfo);
                areNewChangesAvailable = AreNewChangesAvailable(outOfDateItems);
                areConflictsInvolved = outOfDateItems.HasConflicts();
            },
            () =>
            {
                // Released first so that the token is free on every path below, including failure.
                isRunningToken.SetCompleted();
                if (waiter.Exception != null)
                {
                    // On failure the notification is hidden and the caller is told to pause
                    // automatic checks.
                    disableAutoUpdateIfExceptionHappens.Disable();
                    updateIncomingChanges.Hide();
                    return;
                }

                // The incoming changes view is asked to refresh whether or not the notification is
                // shown.
                autoRefreshIncomingChangesView.IfVisible();

                if (!areNewChangesAvailable)
                {
                    updateIncomingChanges.Hide();
                    return;
                }

                // Conflicts raise the severity to Warning and select the conflict wording for both
                // the text and the tooltip.
                UpdateNotification(updateIncomingChanges, areConflictsInvolved);
            });
        }

        public static void UpdateNotification(
            IUpdateIncomingChanges updateIncomingChanges, 
            bool areConflictsInvolved)
        {
            // The action label is the same localized View text in both cases.
            updateIncomingChanges.Show(
                    GetInfoText(areConflictsInvolved),
                    PlasticLocalization.GetString(PlasticLocalization.Name.ViewButton),
                    GetTooltipText(areConflictsInvolved),
                    GetSeverity(areConflictsInvolved));
        }

        static Severity GetSeverity(bool areConflictsInvolved)
        {
            return areConflictsInvolved
                ? Severity.Warning
                : Severity.Info;
        }

        /// <summary>
        /// The text and the tooltip use separate message ids, chosen by the same conflicts flag.
        /// </summary>
        static string GetInfoText(bool areConflictsInvolved)
        {
            PlasticLocalization.Name messageId = areConflictsInvolved
                ? PlasticLocalization.Name.NewIncomingChangesAndConflictsDetected
                : PlasticLocalization.Name.NewIncomingChangesDetected;

            return PlasticLocalization.GetString(messageId);
        }

        static string GetTooltipText(bool areConflictsInvolved)
        {
            PlasticLocalization.Name messageId = areConflictsInvolved
                ? PlasticLocalization.Name.NewIncomingChangesAndConflictsDetectedToolTip
                : PlasticLocalization.Name.NewIncomingChangesDetectedToolTip;

            return PlasticLocalization.GetString(messageId);
        }

        /// <summary>
        /// Conflicts alone count as new changes. Otherwise, any added, moved or deleted item in any
        /// mount counts, as does any changed item that is not an xlink change. A mount whose only
        /// change is a DiffXlinkChanged yields false.
        /// </summary>
        static bool AreNewChangesAvailable(OutOfDateItems outOfDateItems)
        {
            if (outOfDateItems.HasConflicts())
                return true;

            List<OutOfDateItemsByMount> outOfDateItemsByMountList = outOfDateItems.GetOutOfDateItemsByMountList();

            foreach (OutOfDateItemsByMount outOfDateItemsByMount in outOfDateItemsByMountList)
            {
                if (outOfDateItemsByMount.Added.Count > 0)
                    return true;

                if (outOfDateItemsByMount.Moved.Count > 0)
                    return true;

                if (outOfDateItemsByMount.Deleted.Count > 0)
                    return true;

                foreach (Difference changed in outOfDateItemsByMount.Changed)
                {
                    // skip xlink changes
                    if (changed is DiffXlinkChanged)
                        continue;

                    return true;
                }
            }

            return false;
        }

        public class IsRunningToken
        {
            /// <summary>
            /// Atomic test-and-set under the lock: only the caller that finds the flag clear gets
            /// true, so at most one check runs per token until SetCompleted.
            /// </summary>
            public bool TrySetRunning()
            {
                lock (mLock)
                {
                    if (mbIsRunning)
                        return false;

                    mbIsRunning = true;
                    return true;
                }
            }

            public void SetCompleted()
            {
                lock (mLock)
                {
                    mbIsRunning = false;
                }
            }

            bool mbIsRunning = false;
            object mLock = new object();
        }

        public enum Severity
        {
            Info,
            Warning
        }

        public interface IAutoRefreshIncomingChangesView
        {
            void IfVisible();
        }

        public interface ICalculateIncomingChanges
        {
            OutOfDateItems CalculateOutOfDateItems(WorkspaceInfo wkInfo);
        }

        public interface IDisableAutoUpdateIfExceptionHappens
        {
            void Disable();
        }

        public interface IUpdateIncomingChanges
        {
            void Show(
                string infoText,
                string actionText,
                string tooltipText,
                Severity severity);

            void Hide();
        }

        public class CalculateIncomingChanges : ICalculateIncomingChanges
        {
            /// <summary>
            /// Adds StopIfConflictsFound to the workspace's own options. The error list passed in
            /// is a fresh one that is not read afterwards.
            /// </summary>
            OutOfDateItems ICalculateIncomingChanges.CalculateOutOfDateItems(WorkspaceInfo wkInfo)
            {
                OutOfDateCalculator.Options opts = OutOfDateCalculator.GetOptionsForWorkspace(wkInfo);
                opts |= OutOfDateCalculator.Options.StopIfConflictsFound;

                return GluonGui.WorkspaceWindow.Views.OutOfDateUpdater.CalculateOutOfDateItems(
                    wkInfo,
                    new List<ErrorMessage>(),
                    opts);
            }
        }
    }
}
