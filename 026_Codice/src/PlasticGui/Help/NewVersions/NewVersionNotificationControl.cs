/*
 * Decides when a new-version notice should be shown and, in auto-upgrade mode, drives downloading
 * and launching the installer through a progress bar supplied by the UI. SetNewVersion stores the
 * version under mLock. The two GetNewVersionFor methods then consult NewVersionNotificationStorage
 * to apply the dismissal and timing rules and to record each notification time. DownloadNewVersion
 * runs the download on a thread waiter, shares a Progress object and a cancellation token with it,
 * and writes mDownloadedInstallerPath, which RestartAndUpgrade runs once the application closer
 * agrees. The manual-upgrade instance has no bar or closer, and the download and restart members
 * dereference them, so they need the auto-upgrade instance that IsAutoUpgradeAvailable reports.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using Codice.Client.Common;
using PlasticGui.Help.Actions;

namespace PlasticGui.Help.NewVersions
{
    public class NewVersionNotificationControl
    {
        public static NewVersionNotificationControl CreateForManualUpgrade()
        {
            return new NewVersionNotificationControl(null, null);
        }

        public static NewVersionNotificationControl CreateForAutoUpgrade(
            IDownloadNewVersionBar downloadNewVersionBar,
            IApplicationCloser applicationCloser)
        {
            return new NewVersionNotificationControl(downloadNewVersionBar, applicationCloser);
        }

        NewVersionNotificationControl(
            IDownloadNewVersionBar downloadNewVersionBar,
            IApplicationCloser applicationCloser)
        {
            mDownloadNewVersionBar = downloadNewVersionBar;
            mApplicationCloser = applicationCloser;

            // Hands the bar a reference to this control; in manual mode there is no bar to wire.
            if (downloadNewVersionBar != null)
                downloadNewVersionBar.SetNewVersionNotificationControl(this);
        }

        /// <summary>
        /// Only closing one of the two new-version entries records the current version as viewed.
        /// GetNewVersionForManualUpgrade then treats that version as dismissed for good, while
        /// GetNewVersionForAutoUpgrade hides it until a day has passed since its last notification.
        /// </summary>
        public void HelpEntryClosed(HelpEntry helpEntry)
        {
            if (helpEntry != HelpEntry.PlasticNewVersionAvailable &&
                helpEntry != HelpEntry.PlasticNewVersionAvailableWithDownloadAction)
                return;

            lock (mLock)
            {
                if (mNewVersion == null)
                    return;

                NewVersionNotificationStorage.MarkAsViewed(mNewVersion.Version);
            }
        }

        public void SetNewVersion(NewVersionResponse newVersion)
        {
            lock (mLock)
            {
                mNewVersion = newVersion;
            }
        }

        public bool HasNewVersion()
        {
            lock (mLock)
            {
                return mNewVersion != null;
            }
        }

        /// <summary>
        /// Returns the version to show in manual mode, or null. The rules apply in order: no
        /// version; dismissed through dontShowAgain; already viewed; then a once-a-day limit.
        /// </summary>
        public NewVersionResponse GetNewVersionForManualUpgrade(
            HashSet<HelpEntry> dontShowAgain,
            DateTime now)
        {
            lock (mLock)
            {
                if (mNewVersion == null)
                    return null;

                // At MAX_VERSIONS_BEHIND_TO_NOTIFY or more versions behind, the don't-show-again
                // choice is ignored and the notice comes back.
                if (dontShowAgain != null &&
                    dontShowAgain.Contains(HelpEntry.PlasticNewVersionAvailable) &&
                    mNewVersion.VersionsBehind < MAX_VERSIONS_BEHIND_TO_NOTIFY)
                    return null;

                bool isAlreadyViewed = NewVersionNotificationStorage.IsMarkedAsViewed(
                    mNewVersion.Version);

                if (isAlreadyViewed)
                    return null;

                // Within a day of the last notification, the same version is still returned during
                // the first 20 minutes, without refreshing the stored time. Example: notified at
                // 09:00, a call at 09:15 returns it, a call at 10:00 returns null, and a call at
                // 09:30 the next day (Days = 1) falls through, shows it and stores the new time.
                if (NewVersionNotificationStorage.IsAlreadyNotified(mNewVersion.Version))
                {
                    TimeSpan timeBetweenNow = GetTimeSinceLastNotification(now, mNewVersion.Version);

                    if (timeBetweenNow.Days < 1)
                        return timeBetweenNow.TotalMinutes <= 20 ?
                            mNewVersion :
                            null;
                }

                NewVersionNotificationStorage.SetLastTimeNotified(mNewVersion.Version, now);

                return mNewVersion;
            }
        }


        /// <summary>
        /// In the auto-upgrade variant, a viewed version stays hidden only until a full day has
        /// passed since it was last notified. After that, the viewed mark is cleared and the
        /// version is shown and re-timed. A version never notified gets a span measured from
        /// DateTime.MinValue, so Days is far above 1.
        /// </summary>
        public NewVersionResponse GetNewVersionForAutoUpgrade(
            HashSet<HelpEntry> dontShowAgain,
            DateTime now)
        {
            lock (mLock)
            {
                if (mNewVersion == null)
                    return null;

                if (dontShowAgain != null &&
                    dontShowAgain.Contains(HelpEntry.PlasticNewVersionAvailableWithDownloadAction) &&
                    mNewVersion.VersionsBehind < MAX_VERSIONS_BEHIND_TO_NOTIFY)
                    return null;

                bool isAlreadyViewed = NewVersionNotificationStorage.IsMarkedAsViewed(
                    mNewVersion.Version);

                if (isAlreadyViewed)
                {
                    if (GetTimeSinceLastNotification(now, mNewVersion.Version).Days < 1)
                        return null;

                    NewVersionNotificationStorage.MarkAsNotViewed();
                }

                NewVersionNotificationStorage.SetLastTimeNotified(mNewVersion.Version, now);

                return mNewVersion;
            }
        }

        public Dictionary<HelpAction, Action> BuildHelpActions()
        {
            return new Dictionary<HelpAction, Action>()
            {
                { HelpAction.DownloadNewVersion, DownloadNewVersionHelpAction }
            };
        }

        /// <summary>
        /// Only raises the flag on the current token; the download thread notices it at its next
        /// chunk, and the completion handler in DownloadNewVersion then deletes the file. With no
        /// download started yet the token is null and only the bar is hidden.
        /// </summary>
        public void CancelDownload()
        {
            if (mDownloadCancellationToken != null)
                mDownloadCancellationToken.CancelDownload();

            if (mDownloadNewVersionBar != null)
                mDownloadNewVersionBar.IsVisible = false;
        }

        /// <summary>
        /// Runs the installer found by IsNewVersionDownloaded or by a finished download. If that
        /// path is null or the file is gone, File.Exists is false and a new download starts
        /// instead. If the closer's Close returns false, the upgrade is abandoned.
        /// </summary>
        public void RestartAndUpgrade()
        {
            if (!File.Exists(mDownloadedInstallerPath))
            {
                DownloadNewVersion(TaskDownloader.Get());
                return;
            }

            if (!mApplicationCloser.Close())
                return;

            // The installer is started through the shell with unattended arguments; a failure to
            // start it is logged, not rethrown.
            try
            {
                new Process()
                {
                    StartInfo =
                    {
                        UseShellExecute = true,
                        FileName = mDownloadedInstallerPath,
                        Arguments = "--mode unattended " +
                                    "--unattendedmodeui minimalWithDialogs " +
                                    "--forcetostartappafterunattendedinstall true"
                    }
                }.Start();
            }
            catch (Exception e)
            {
                mLog.ErrorFormat(
                    "An error occurred while running the Plastic installer " +
                    "'{0}': {1}",
                    mDownloadedInstallerPath,
                    e.Message);
                mLog.DebugFormat("Stacktrace: {0}", e.StackTrace);
            }
        }

        /// <summary>
        /// Shows the restart prompt directly, for when IsNewVersionDownloaded found a complete
        /// installer; it needs mNewVersion and the bar to be set.
        /// </summary>
        public void ShowDownloadNewVersionBar()
        {
            mDownloadNewVersionBar.UpdateText(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.NewReleaseProgressRestartAndUpgrade,
                    mNewVersion.Version));
            mDownloadNewVersionBar.ShowRestartAndUpgradeButton();
            mDownloadNewVersionBar.IsVisible = true;
        }

        public bool IsAutoUpgradeAvailable()
        {
            return mDownloadNewVersionBar != null;
        }

        /// <summary>
        /// Makes a network request via GetDownloadedInstallerPath and caches the result in
        /// mDownloadedInstallerPath, which RestartAndUpgrade relies on; a missing or incomplete
        /// file leaves it null.
        /// </summary>
        public bool IsNewVersionDownloaded()
        {
            mDownloadedInstallerPath = DownloadTask.GetDownloadedInstallerPath(
                GetInstallerUrl(mNewVersion));

            return !string.IsNullOrEmpty(mDownloadedInstallerPath);
        }

        /// <summary>
        /// Does nothing while downloadTask is already downloading. A new token is created for every
        /// download, so cancelling an earlier download does not cancel this one.
        /// </summary>
        public void DownloadNewVersion(IDownloadTask downloadTask)
        {
            if (downloadTask.DownloadInProgress())
                return;

            mDownloadNewVersionBar.Reset();
            mDownloadNewVersionBar.IsVisible = true;

            string releaseUri = GetInstallerUrl(mNewVersion);

            Progress progress = new Progress();
            mDownloadCancellationToken = new DownloadTask.DownloadCancellationToken();

            Codice.Client.Common.Threading.IThreadWaiter waiter =
                Codice.Client.Common.Threading.ThreadWaiter.GetModalWaiter();
            // The first delegate performs the download and stores its result. The second handles
            // the outcome and reads waiter.Exception. The third only refreshes the text and
            // percentage from the shared Progress.
            waiter.Execute(
                delegate
                {
                    mDownloadedInstallerPath = downloadTask.Download(
                        releaseUri, progress, mDownloadCancellationToken);
                },
                delegate
                {
                    // On failure only the exception message is shown, and the restart button stays
                    // hidden.
                    if (waiter.Exception != null)
                    {
                        mDownloadNewVersionBar.UpdateText(
                            waiter.Exception.Message);
                        return;
                    }

                    // Marking progress finished makes GetProgress.Text return the
                    // download-finished text instead of the size and time estimate.
                    progress.SetFinished();
                    mDownloadNewVersionBar.UpdateText(
                        GetProgress.Text(progress));
                    mDownloadNewVersionBar.UpdateProgressPercentage(
                        (int)GetProgress.Percentage(progress));

                    // Cancelled
                    if (mDownloadedInstallerPath != null &&
                        mDownloadCancellationToken.IsCancelled())
                    {
                        // Deleting here also covers a file kept when cancellation arrived after
                        // the last chunk had been written; File.Delete does nothing if the file is
                        // already gone.
                        File.Delete(mDownloadedInstallerPath);
                        return;
                    }

                    mDownloadNewVersionBar.UpdateText(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.NewReleaseProgressRestartAndUpgrade,
                            mNewVersion.Version));
                    mDownloadNewVersionBar.ShowRestartAndUpgradeButton();
                },
                delegate
                {
                    mDownloadNewVersionBar.UpdateText(
                        GetProgress.Text(progress));
                    mDownloadNewVersionBar.UpdateProgressPercentage(
                        (int)GetProgress.Percentage(progress));
                });
        }

        /// <summary>
        /// A visible bar means a download or restart prompt is already on screen, so the help
        /// action does nothing then.
        /// </summary>
        void DownloadNewVersionHelpAction()
        {
            if (mDownloadNewVersionBar.IsVisible)
                return;

            DownloadNewVersion(TaskDownloader.Get());
        }

        static TimeSpan GetTimeSinceLastNotification(DateTime now, string version)
        {
            return now - NewVersionNotificationStorage.GetLastTimeNotified(version);
        }

        /// <summary>
        /// Turns the notice's download link into the installer link by replacing every "/download/"
        /// with "/download/downloadinstaller/", so "/download/x" becomes
        /// "/download/downloadinstaller/x". An empty or null link gives an empty string.
        /// </summary>
        static string GetInstallerUrl(NewVersionResponse newVersion)
        {
            if (string.IsNullOrEmpty(newVersion.DownloadLink))
                return string.Empty;

            return newVersion.DownloadLink.Replace(
                DOWNLOAD_URL,
                DOWNLOAD_INSTALLER_URL);
        }

        /// <summary>
        /// Set by IsNewVersionDownloaded and by each download; null when no complete installer is
        /// known.
        /// </summary>
        string mDownloadedInstallerPath;

        NewVersionResponse mNewVersion;
        DownloadTask.IDownloadCancellationToken mDownloadCancellationToken;
        IDownloadNewVersionBar mDownloadNewVersionBar;
        IApplicationCloser mApplicationCloser;

        static readonly Codice.LogWrapper.ILog mLog =
            Codice.LogWrapper.LogManager.GetLogger("NewVersionNotificationControl");

        /// <summary>
        /// Guards mNewVersion in SetNewVersion, HasNewVersion, HelpEntryClosed and the two
        /// GetNewVersionFor methods.
        /// </summary>
        object mLock = new object();

        const int MAX_VERSIONS_BEHIND_TO_NOTIFY = 10;
        const string DOWNLOAD_URL = "/download/";
        const string DOWNLOAD_INSTALLER_URL = "/download/downloadinstaller/";

        /// <summary>
        /// The UI surface the control writes download text, percentage, visibility and the restart
        /// button to.
        /// </summary>
        public interface IDownloadNewVersionBar
        {
            bool IsVisible { get; set; }

            void Reset();

            void UpdateText(string text);

            void UpdateProgressPercentage(int progressPercentage);

            void ShowRestartAndUpgradeButton();

            void SetNewVersionNotificationControl(NewVersionNotificationControl newVersionNotificationControl);
        }

        /// <summary>
        /// Lets DownloadNewVersion be given any downloader; the control's own calls use the shared
        /// TaskDownloader.
        /// </summary>
        public interface IDownloadTask
        {
            string Download(
                string releaseUri,
                Progress progress,
                DownloadTask.IDownloadCancellationToken downloadCancellationToken);

            bool DownloadInProgress();
        }

        /// <summary>
        /// Close returning false stops RestartAndUpgrade before the installer is started.
        /// </summary>
        public interface IApplicationCloser
        {
            bool Close();
        }

        /// <summary>
        /// A single shared downloader, created lazily under a double-checked lock, so
        /// DownloadInProgress reflects a download started from any control instance.
        /// </summary>
        class TaskDownloader : IDownloadTask
        {
            internal static IDownloadTask Get()
            {
                if (mInstance == null)
                {
                    lock (mInitializationLock)
                    {
                        if (mInstance == null)
                            mInstance = new TaskDownloader();
                    }
                }

                return mInstance;
            }

            string IDownloadTask.Download(
                string releaseUri,
                Progress progress,
                DownloadTask.IDownloadCancellationToken downloadCancellationToken)
            {
                // A concurrent second call gets null instead of starting another download; the
                // flag is cleared in finally even when DownloadTask.Download throws.
                if (mbDownloadInProgress)
                    return null;

                mbDownloadInProgress = true;

                try
                {
                    return DownloadTask.Download(
                        releaseUri,
                        progress,
                        downloadCancellationToken);
                }
                finally
                {
                    mbDownloadInProgress = false;
                }
            }

            bool IDownloadTask.DownloadInProgress()
            {
                return mbDownloadInProgress;
            }

            bool mbDownloadInProgress = false;
            static TaskDownloader mInstance;
            static object mInitializationLock = new object();
        }

        static class GetProgress
        {
            internal static string Text(Progress progress)
            {
                Progress.ProgressData currentProgress = progress.CurrentProgress;

                if (currentProgress.FinishedDownloading)
                    return GetFinishedDownloadingProgressText();

                return GetDownloadingProgressText(currentProgress);
            }

            /// <summary>
            /// Gives an integer percent clamped to 100, and a zero total counts as done. Example:
            /// 50 of 200 bytes gives 5000 / 200 = 25.
            /// </summary>
            internal static long Percentage(Progress progress)
            {
                Progress.ProgressData currentProgress = progress.CurrentProgress;

                if (currentProgress.Total == 0)
                    return 100;

                long result = (currentProgress.Completed * 100) / currentProgress.Total;

                if (result > 100)
                    result = 100;

                return result;
            }

            static string GetDownloadingProgressText(
                Progress.ProgressData currentProgress)
            {
                return string.Format(
                    PlasticLocalization.GetString(PlasticLocalization.Name.NewReleaseProgressDownloading),
                    SizeConverter.ConvertToSizeString(currentProgress.Completed),
                    SizeConverter.ConvertToSizeString(currentProgress.Total),
                    GetRemainingTime(currentProgress));
            }

            /// <summary>
            /// Extrapolates from the average rate so far: elapsed TickCount milliseconds times the
            /// bytes left, divided by the bytes done. Example: 10000 ms for 25 of 100 bytes gives
            /// 10000 * 75 / 25 = 30000 ms, shown as "30 seconds". Before any byte arrives, the
            /// estimate is zero.
            /// </summary>
            static string GetRemainingTime(Progress.ProgressData currentProgress)
            {
                long ellapsedTime = System.Environment.TickCount - currentProgress.StartedAt;

                if (currentProgress.Completed == 0)
                    return TimeConverter.ConvertToTimeString(0);

                long remainingTime = ellapsedTime * (currentProgress.Total - currentProgress.Completed) / currentProgress.Completed;

                return TimeConverter.ConvertToTimeString(remainingTime);
            }

            static string GetFinishedDownloadingProgressText()
            {
                return PlasticLocalization.GetString(PlasticLocalization.Name.NewReleaseProgressDownloadFinished);
            }

            static class TimeConverter
            {
                /// <summary>
                /// Takes milliseconds, truncates them to whole seconds and divides by the chosen
                /// unit, so 125000 ms becomes 125 s, unit Minutes, and "2 minutes".
                /// </summary>
                public static string ConvertToTimeString(long ticks)
                {
                    long seconds = ticks / TICKS_IN_SECONDS;

                    EnumTimeUnit unit = GetSuitableUnit(seconds);

                    return string.Format("{0} {1}",
                        ConvertToSize(seconds, unit),
                        GetUnitString(unit));
                }

                static long ConvertToSize(long seconds, EnumTimeUnit unit)
                {
                    return seconds / (int)unit;
                }

                static string GetUnitString(EnumTimeUnit unit)
                {
                    switch (unit)
                    {
                        case EnumTimeUnit.Seconds:
                            return SECOND_STRING;
                        case EnumTimeUnit.Minutes:
                            return MINUTE_STRING;
                        case EnumTimeUnit.Hours:
                            return HOUR_STRING;
                    }
                    return string.Empty;
                }

                /// <summary>
                /// Under 60 seconds gives seconds and under 3600 gives minutes; everything else,
                /// including negative values, gives hours.
                /// </summary>
                static EnumTimeUnit GetSuitableUnit(long seconds)
                {
                    if (seconds >= MIN_SECONDS && seconds < MAX_SECONDS_TO_BE_MINUTES)
                        return EnumTimeUnit.Seconds;

                    if (seconds >= MAX_SECONDS_TO_BE_MINUTES && seconds < MAX_SECONDS_TO_BE_HOURS)
                        return EnumTimeUnit.Minutes;

                    return EnumTimeUnit.Hours;
                }

                /// <summary>
                /// Each value is the number of seconds in the unit and is used directly as the
                /// divisor in ConvertToSize.
                /// </summary>
                public enum EnumTimeUnit
                {
                    Seconds = 1,
                    Minutes = 60,
                    Hours = 3600
                };

                const long TICKS_IN_SECONDS = 1000;
                const long MIN_SECONDS = 0;
                const long MAX_SECONDS_TO_BE_MINUTES = 60;
                const long MAX_SECONDS_TO_BE_HOURS = 3600;
                const string SECOND_STRING = "seconds";
                const string MINUTE_STRING = "minutes";
                const string HOUR_STRING = "hours";
            }
        }
    }
}
