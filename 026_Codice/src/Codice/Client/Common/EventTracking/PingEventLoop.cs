/*
 * Runs a background thread that reports a ping event for the current workspace about once an hour
 * until the owner stops it. Callers may set the workspace, the editor version and the plugin
 * version at any time; these values and the stop flag are shared with the thread under one lock.
 * Until a workspace is set, the thread rechecks every second. Stop wakes a waiting thread so it
 * can see the flag and exit.
 */
using System;
using System.Threading;

using Codice.CM.Common;
using Codice.Utils;
using Codice.LogWrapper;

using CodiceApp.EventTracking;
using CodiceApp.EventTracking.Plastic;

namespace Codice.Client.Common.EventTracking
{
    public class PingEventLoop
    {
        public void Start()
        {
            // The thread is a background thread, so a loop that is never stopped does not keep the
            // process alive.
            new Thread(PingLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            lock (mLock)
            {
                mIsFinished = true;
                // Wakes the loop if it is waiting in SleepUntilNextWorkload, so it can exit
                // without finishing the current wait.
                Monitor.Pulse(mLock);
            }
        }

        public void SetWorkspace(WorkspaceInfo wkInfo)
        {
            lock (mLock)
            {
                mWkInfo = wkInfo;
            }
        }

        WorkspaceInfo GetWorkspace()
        {
            lock (mLock)
            {
                return mWkInfo;
            }
        }

        public void SetUnityVersion(string unityVersion)
        {
            lock (mLock)
            {
                mUnityVersion = unityVersion;
            }
        }

        string GetUnityVersion()
        {
            lock (mLock)
            {
                return mUnityVersion;
            }
        }

        public void SetPluginVersion(string pluginVersion)
        {
            lock (mLock)
            {
                mPluginVersion = pluginVersion;
            }
        }

        string GetPluginVersion()
        {
            lock (mLock)
            {
                return mPluginVersion;
            }
        }

        void PingLoop()
        {
            while (true)
            {
                try
                {
                    if (IsFinished()) return;

                    WorkspaceInfo wkInfo = GetWorkspace();
                    if (wkInfo == null)
                    {
                        SleepUntilNextWorkload(1000);
                        continue;
                    }

                    // The organization lookup and the event are passed as delegates; the workspace
                    // they capture is the one read at the top of this pass.
                    TrackEvent.Async(
                        () => GetCloudOrganization.FromRepSpec(
                            CmConnection.Get().GetSelectorHandler().GetRepositorySpec(wkInfo)),
                        () => GetPingEvent());

                    SleepUntilNextWorkload(mInterval);
                }
                catch (Exception ex)
                {
                    // Errors are logged and the loop moves on to its next pass; only the flag set
                    // by Stop ends the thread.
                    mLog.ErrorFormat(
                        "Error running the tasks loop : {0}", ex.Message);
                    mLog.DebugFormat(
                        "Stacktrace: {0}", ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Builds colon-separated key=value pairs, such as
        /// osversion=&lt;os&gt;:unityEditorVersion=&lt;editor&gt;:unityPluginVersion=&lt;plugin&gt;,
        /// and leaves out either version when it is empty.
        /// </summary>
        EventWithExtraInfo GetPingEvent()
        {
            string extraInfo = string.Format("osversion={0}",
                OSVersionName.GetOSVersionName());

            if (!string.IsNullOrEmpty(mUnityVersion))
            {
                extraInfo = string.Format("{0}:unityEditorVersion={1}", extraInfo, mUnityVersion);
            }

            if (!string.IsNullOrEmpty(mPluginVersion))
            {
                extraInfo = string.Format("{0}:unityPluginVersion={1}", extraInfo, mPluginVersion);
            }

            return new EventWithExtraInfo(EventName.PlasticPing, extraInfo);
        }

        void SleepUntilNextWorkload(int interval)
        {
            lock (mLock)
            {
                // Waiting on the monitor instead of sleeping lets Stop cut the wait short; the
                // lock is released for the length of the wait.
                Monitor.Wait(mLock, interval);
            }
        }

        bool IsFinished()
        {
            lock (mLock)
            {
                return mIsFinished;
            }
        }

        bool mIsFinished = false;

        WorkspaceInfo mWkInfo = null;
        string mUnityVersion = string.Empty;
        string mPluginVersion = string.Empty;

        object mLock = new object();

        static int mInterval = 3600000; // 1 hour

        static ILog mLog = LogManager.GetLogger("PingEventLoop");
    }
}
