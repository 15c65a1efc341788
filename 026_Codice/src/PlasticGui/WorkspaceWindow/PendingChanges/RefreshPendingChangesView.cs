/*
 * Refreshes the pending changes view, first writing any missing ignore rules once for workspaces
 * that pass the workspace condition check. Rule writing runs on a background waiter and the
 * refresh runs in its completion delegate, whether or not writing failed, with failures only
 * logged.
 */
using System;
using PlasticGui.Help.Actions;
using PlasticGui.Help.Conditions;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.CM.Client.Gui;
using Codice.LogWrapper;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class RefreshPendingChangesView
    {
        public void InitIgnoredRulesAndRefreshView(
            string wkPath,
            Action refreshAction)
        {
            // The flag is set before the background work starts, so later calls refresh at once
            // even if writing the rules failed.
            if (mAreUnityIgnoredRulesInitialized)
            {
                refreshAction.Invoke();
                return;
            }

            // A workspace failing this check leaves the flag unset, so the check repeats on every
            // call.
            if (!UnityConditions.IsUnityWorkspaceUsingFastCheck(
                    wkPath,
                    PlasticHelpEvents.Get(),
                    DateTime.UtcNow))
            {
                refreshAction.Invoke();
                return;
            }

            mAreUnityIgnoredRulesInitialized = true;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // An existing ignore configuration is left untouched.
                    if (IsIgnoreConfigDefined.For(wkPath))
                        return;

                    AddIgnoreRules.WriteRules(wkPath,
                        UnityConditions.GetMissingIgnoredRules(wkPath));
                },
                /*afterOperationDelegate*/ delegate
                {
                    refreshAction.Invoke();

                    if (waiter.Exception == null)
                        return;

                    mLog.ErrorFormat("Error adding ignore rules for workspace: {0}", waiter.Exception);
                    mLog.DebugFormat("Stack trace: {0}", waiter.Exception.StackTrace);
                });
        }

        bool mAreUnityIgnoredRulesInitialized = false;

        static readonly ILog mLog = LogManager.GetLogger("RefreshPendingChangesView");
    }
}
