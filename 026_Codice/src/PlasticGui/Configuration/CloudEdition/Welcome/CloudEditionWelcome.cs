/*
 * Handles the welcome step where the user picks which client to continue with. ContinueWith
 * records the choice as a tracking event. It then either opens the first-steps window in the
 * current process or starts the process for the chosen flavor, and falls back to the window if
 * that start throws. IsLaunchedFromUnity inspects the process tree, and WriteToTokensConf stores
 * an access token only when both a user and a token are given.
 */
using System;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.ProcessTree;
using Codice.Client.Common.Threading;
using Codice.LogWrapper;

using CodiceApp.EventTracking;
using CodiceApp.EventTracking.Plastic;

using PlasticGui.EventTracking;

namespace PlasticGui.Configuration.CloudEdition.Welcome
{
    public static class CloudEditionWelcome
    {
        public interface IWindowHandler
        {
            void LaunchCloudEditionFirstStepsWindow();
            void UnregisterCloudEditionWelcomeWindow();
        }

        /// <summary>
        /// True when any process in the tree from ProcessTree.Get is named Unity, compared
        /// case-insensitively; errors while reading the tree are logged and give false.
        /// </summary>
        public static bool IsLaunchedFromUnity()
        {
            try
            {
                foreach (var node in ProcessTree.Get())
                {
                    if (node.ProcessName.Equals("Unity", StringComparison.InvariantCultureIgnoreCase))
                        return true;
                }
            }
            catch (Exception e)
            {
                mLog.ErrorFormat("Error determining the application identifier: {0}", e.Message);
                mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, e.StackTrace);
            }
            return false;
        }

        public static void ContinueWith(
            IWindowHandler windowHandler,
            PlasticFlavor currentFlavor,
            PlasticFlavor desiredFlavor)
        {
            // Both the organization and the event are built by lambdas handed to TrackEvent.Async
            // rather than computed here.
            TrackEvent.Async(
                () => GetEventCloudOrganization.Default(),
                () => GetContinueWithEvent(desiredFlavor));

            // With the same flavor there is nothing to start. Otherwise the window opens only if
            // starting the other process throws.
            if (currentFlavor == desiredFlavor)
            {
                LaunchFirstStepsWindowIfNeeded(windowHandler);
                return;
            }

            string processName = GetProcessName(currentFlavor, desiredFlavor);

            try
            {
                ProcessExecutor.Execute(processName, string.Empty, false, false);
            }
            catch(Exception ex)
            {
                ExceptionsHandler.HandleException("CloudEditionWelcome", ex);
                LaunchFirstStepsWindowIfNeeded(windowHandler);
            }
        }

        public static void WriteToTokensConf(
            string cloudServer, string user, string accessToken)
        {
            // Nothing is saved without both a user and a token; cloudServer itself is not checked.
            if (string.IsNullOrEmpty(user) ||
                string.IsNullOrEmpty(accessToken))
                return;

            Plastic.API.SaveToken(cloudServer, user, accessToken);
        }

        static void LaunchFirstStepsWindowIfNeeded(
            IWindowHandler windowHandler)
        {
            // A null handler means there is no window to open.
            if (windowHandler == null)
                return;

            windowHandler.LaunchCloudEditionFirstStepsWindow();
        }

        static string GetProcessName(PlasticFlavor currentFlavor, PlasticFlavor desiredFlavor)
        {
            if (desiredFlavor == PlasticFlavor.Plastic)
                return PlasticGui.GetProcessName.ForPlastic();

            // Any non-Plastic choice picks ForGluon only when the desired flavor is Gluon, and
            // ForGluonX otherwise.
            return desiredFlavor == PlasticFlavor.Gluon ?
                PlasticGui.GetProcessName.ForGluon() : PlasticGui.GetProcessName.ForGluonX();
        }

        static EventWithExtraInfo GetContinueWithEvent(PlasticFlavor flavor)
        {
            // For example, choosing Gluon gives "startupWith=Gluon", taken from the enum name.
            string extraInfo = "startupWith=" + flavor;
            return new EventWithExtraInfo(
                EventName.PlasticWelcomeToolSelection, extraInfo);
        }

        static readonly ILog mLog = LogManager.GetLogger("CloudEditionWelcome");
    }
}
