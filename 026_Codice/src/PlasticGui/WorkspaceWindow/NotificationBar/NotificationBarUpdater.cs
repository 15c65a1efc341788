/*
 * Keeps a notification bar in step with the cloud organization behind the current workspace.
 * SetWorkspace and the timer built by Start both run DoUpdate. DoUpdate resolves the workspace's
 * cloud server and profile, sets a web API token and fetches the organization's help actions on a
 * modal waiter. When that finishes, it hands the subscription and contact data to the bar or
 * clears the bar. mLock guards the workspace and timer fields, which both the caller and the timer
 * callback touch. Every non-null response, even one that carries an error, also queues a ping
 * event with OS, screen and configuration details.
 */
using System;
using System.Diagnostics;
using System.Timers;

using Codice.LogWrapper;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using CodiceApp.EventTracking.Plastic;
using PlasticGui.Configuration.CloudEdition;
using PlasticGui.Configuration.CloudEdition.Welcome;
using PlasticGui.WebApi.Responses;
using PlasticGui.WorkspaceWindow.NotificationBar;
using Codice.Client.Common.EventTracking;
using PlasticGui.WebApi;
using PlasticGui.WorkspaceWindow.Home.Organizations;
using Codice.Utils;
using Codice.Client.Common.GameUI;

namespace PlasticGui.WorkspaceWindow.NotificationBar
{
    public class NotificationBarUpdater
    {
        /// <summary>
        /// Default INotificationBarConfig that reads the default cloud server, the default profile
        /// and per-server profiles from the global GUI, client and connection configuration. The
        /// constructor accepts any other implementation in its place.
        /// </summary>
        public class NotificationBarConfig : INotificationBarConfig
        {
            string INotificationBarConfig.GetDefaultCloudServer()
            {
                return PlasticGuiConfig.Get().Configuration.DefaultCloudServer;
            }

            ServerProfile INotificationBarConfig.GetDefaultProfile()
            {
                return ClientConfig.Get().GetDefaultProfile();
            }

            ServerProfile INotificationBarConfig.GetProfileForServer(string server)
            {
                return CmConnection.Get().GetProfileManager().GetProfileForServer(server);
            }
        }

        /// <summary>
        /// Only stores its collaborators. Nothing is fetched until SetWorkspace or the timer from
        /// Start triggers DoUpdate.
        /// </summary>
        public NotificationBarUpdater(
            INotificationBar notificationBar,
            IPlasticWebRestApi api,
            IPlasticTimerBuilder timerBuilder,
            INotificationBarConfig config,
            string screenResolution)
        {
            mNotificationBar = notificationBar;
            mApi = api;
            mTimerBuilder = timerBuilder;
            mConfig = config;
            mScreenResolution = screenResolution;
        }

        /// <summary>
        /// Swaps the workspace under the lock, then refreshes at once, so a new workspace is
        /// reflected without waiting for the next timer period.
        /// </summary>
        public void SetWorkspace(WorkspaceInfo wkInfo)
        {
            lock (mLock)
            {
                mWkInfo = wkInfo;
            }

            DoUpdate();
        }

        public void Start()
        {
            lock (mLock)
            {
                // A second Start while a timer exists does nothing, so repeated calls never stack
                // timers.
                if (mTimer != null)
                    return;

                // The timer is built with NOTIFICATION_PERIOD_MS and DoUpdate as its callback.
                mTimer = mTimerBuilder.Get(
                    false, NOTIFICATION_PERIOD_MS, DoUpdate);

                mTimer.Start();
            }
        }

        public void Dispose()
        {
            // Dispose only stops the timer. An update already running on the waiter still
            // completes.
            Stop();
        }

        void Timer_Tick(object sender, ElapsedEventArgs e)
        {
            DoUpdate();
        }

        void Stop()
        {
            lock (mLock)
            {
                // Stop with no timer is a no-op. Clearing mTimer afterwards lets a later Start
                // build a fresh timer.
                if (mTimer == null)
                    return;

                mTimer.Stop();
                mTimer = null;
            }
        }

        void DoUpdate()
        {
            // Snapshotting mWkInfo under the lock gives the background delegate a fixed workspace
            // even if SetWorkspace runs meanwhile.
            WorkspaceInfo currentWkInfo = null;

            lock (mLock)
            {
                currentWkInfo = mWkInfo;
            }

            CloudServerInfo cloudServerInfo = null;
            CloudOrganizationHelpActionsResponse response = null;

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            waiter.Execute(
                delegate
                {
                    cloudServerInfo = GetCloudServerInfoFromWorkspace(currentWkInfo, mConfig);

                    // A null server info leaves response null, and the completion delegate then
                    // clears the bar.
                    if (cloudServerInfo == null)
                        return;

                    response = GetResponse(cloudServerInfo, mApi);
                },
                delegate
                {
                    lock (mLock)
                    {
                        // Reference comparison. If SetWorkspace replaced the workspace while this
                        // request ran, this result belongs to the old workspace and is dropped.
                        // The newer call's own DoUpdate sets the bar.
                        if (currentWkInfo != mWkInfo)
                            return;
                    }

                    // On an exception the bar keeps whatever it showed before, unlike the
                    // null-response and error-response paths, which clear it.
                    if (waiter.Exception != null)
                    {
                        mLog.ErrorFormat(
                            "Error updating notification bar: {0}", waiter.Exception);
                        mLog.DebugFormat(
                            "Stack trace: {0}", waiter.Exception.StackTrace);
                        return;
                    }

                    if (response == null)
                    {
                        ClearNotification(mNotificationBar);
                        return;
                    }

                    // The ping is sent before response.Error is checked, so a server-side error
                    // still produces a ping for the resolved organization.
                    TrackEvent.Async(
                        () => GetCloudOrganization.FromOrganizationInfo(
                            CloudOrganizationName.GetFromCloudServer(cloudServerInfo.CloudServer),
                            cloudServerInfo.ServerProfile,
                            cloudServerInfo.IsCloudServer),
                        () => GetPingEvent());

                    if (response.Error != null)
                    {
                        ClearNotification(mNotificationBar);
                        mLog.ErrorFormat(
                            "Error updating notification bar: {0}", response.Error.Message);
                        return;
                    }

                    // Reached only with a non-null response and no Error.
                    mNotificationBar.SetActions(
                        cloudServerInfo, response.Subscription, response.Contact);
                });
        }

        /// <summary>
        /// Resolves the server and profile in two ways. A cloud repository server is used as is,
        /// with its own profile or else the default one, and IsCloudServer is true. A server named
        /// exactly "local" borrows the configured default cloud server and the default profile, and
        /// IsCloudServer is false. Example: a repository on "local" with DefaultCloudServer
        /// "org@cloud" gives CloudServer "org@cloud" and IsCloudServer false. Any other server
        /// gives null, as does an empty server name or a missing profile.
        /// </summary>
        public static CloudServerInfo GetCloudServerInfoFromWorkspace(
            WorkspaceInfo wkInfo, INotificationBarConfig config)
        {
            CloudServerInfo result = new CloudServerInfo();
            RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);

            if (!CmConnection.Get().IsCloud(repSpec.Server))
            {
                if (!IsLocalServer(repSpec.Server))
                    return null;

                result.CloudServer = config.GetDefaultCloudServer();
                if (String.IsNullOrEmpty(result.CloudServer))
                    return null;

                result.ServerProfile = config.GetDefaultProfile();
                if (result.ServerProfile == null)
                    return null;

                result.IsCloudServer = false;

                return result;
            }

            result.CloudServer = repSpec.Server;
            if (String.IsNullOrEmpty(result.CloudServer))
                return null;

            // Falls back to the default profile when no profile is registered for this cloud
            // server. Only if both are missing is null returned.
            result.ServerProfile = config.GetProfileForServer(repSpec.Server);
            if (result.ServerProfile == null)
                result.ServerProfile = config.GetDefaultProfile();

            if (result.ServerProfile == null)
                return null;

            result.IsCloudServer = true;
            return result;
        }

        /// <summary>
        /// The token is set on the shared api instance before the request. The order matters,
        /// because GetCloudOrganizationHelpActions then runs with the token built from this
        /// profile's server, working mode and security config.
        /// </summary>
        static CloudOrganizationHelpActionsResponse GetResponse(
            CloudServerInfo cloudServerInfo,
            IPlasticWebRestApi api)
        {
            string wkToken = CmConnection.Get().BuildWebApiTokenForCloudEditionForUser(
                cloudServerInfo.ServerProfile.Server,
                cloudServerInfo.ServerProfile.GetSEIDWorkingMode(),
                cloudServerInfo.ServerProfile.SecurityConfig);

            api.SetToken(wkToken);

            return api.GetCloudOrganizationHelpActions(
                cloudServerInfo.CloudServer);
        }

        /// <summary>
        /// Builds colon-separated key=value pairs. Example:
        /// "osversion=X:screenresolution=1920x1080:theme=dark:changelistsenabled=True:helpdisabled=False".
        /// The theme pair is left out entirely when no color theme is configured.
        /// </summary>
        EventWithExtraInfo GetPingEvent()
        {
            string extraData = string.Format("osversion={0}:screenresolution={1}{2}{3}",
                OSVersionName.GetOSVersionName(),
                mScreenResolution,
                GetTheme(PlasticGuiConfig.GetConfigFile()),
                GetConfigurationProperties(PlasticGuiConfig.Get().Configuration));

            return new EventWithExtraInfo(EventName.PlasticPing, extraData);
        }

        static string GetTheme(string configFile)
        {
            string colorTheme = GeneralSettings.GetColorTheme(configFile);
            if (string.IsNullOrEmpty(colorTheme))
                return string.Empty;
            return string.Format(":theme={0}", colorTheme);
        }

        static string GetConfigurationProperties(PlasticGuiConfigData configData)
        {
            // The booleans format as "True"/"False".
            return string.Format(":changelistsenabled={0}:helpdisabled={1}",
                configData.CommitUseChangeLists, configData.DisableAllHelp);
        }

        void ClearNotification(INotificationBar notificationBar)
        {
            notificationBar.SetActions(null, null, null);
        }

        static bool IsLocalServer(string server)
        {
            // Exact, case-sensitive match: "Local" or "LOCAL" does not count as the local server.
            return server.Equals("local", StringComparison.InvariantCulture);
        }

        const int NOTIFICATION_PERIOD_MS = 3600000; // 1 hour

        INotificationBar mNotificationBar;
        IPlasticWebRestApi mApi;
        IPlasticTimerBuilder mTimerBuilder;
        IPlasticTimer mTimer;
        INotificationBarConfig mConfig;
        readonly string mScreenResolution;

        /// <summary>
        /// Guards mWkInfo and mTimer. Calls on mNotificationBar happen outside it.
        /// </summary>
        readonly object mLock = new object();

        /// <summary>
        /// Null until the first SetWorkspace.
        /// </summary>
        WorkspaceInfo mWkInfo;

        static readonly ILog mLog = LogManager.GetLogger("NotificationBarUpdater");

        public interface INotificationBarConfig
        {
            string GetDefaultCloudServer();
            ServerProfile GetDefaultProfile();
            ServerProfile GetProfileForServer(string server);
        }
    }
}
