/*
 * Sends a ping event from a background thread. While no workspace is set, it rechecks every
 * second; once one is set, it tracks an event every hour tagged with that workspace's cloud
 * organization. One lock guards all mutable fields and is also the monitor the loop waits on, so
 * Stop can wake the sleeping thread. The setters may be called at any time from other threads.
 */
using System;
using System.Threading;

using Codice.CM.Common;
using Codice.CM.WorkspaceServer;
using Codice.LogWrapper;
using Codice.Utils;
using CodiceApp.EventTracking.Plastic;

namespace Codice.Client.BaseCommands.EventTracking
{
	public class PingEventLoop
	{
		public void Start()
		{
			new Thread(PingLoop) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			lock (mLock)
			{
				mIsFinished = true;
				// Pulse cuts short the Wait in SleepUntilNextWorkload, so the loop reaches
				// IsFinished at once instead of after up to an hour.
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
					if (IsFinished())
						return;

					WorkspaceInfo wkInfo = GetWorkspace();
					if (wkInfo == null)
					{
						SleepUntilNextWorkload(1000);
						continue;
					}

					// wkInfo was read once under the lock and is a fresh local each pass, so a
					// later SetWorkspace does not change the workspace captured by this call's
					// delegate.
					TrackEvent.Async(
						() => GetCloudOrganization.FromRepSpec(
							Codice.CM.WorkspaceServer.SelectorHandler.Get().GetRepositorySpec(wkInfo)), 
						() => GetPingEvent());

					SleepUntilNextWorkload(mInterval);
				}
				catch (Exception ex)
				{
					mLog.ErrorFormat("Error running the tasks loop : {0}", ex.Message);
					mLog.DebugFormat("Stacktrace: {0}", ex.StackTrace);
				}
			}
		}

		EventWithExtraInfo GetPingEvent()
		{
			// Example: with both versions set, the text is
			// osversion=A:unityEditorVersion=B:unityPluginVersion=C. An empty version leaves out
			// its part, so with neither set only osversion=A remains.
			string extraInfo = string.Format(
				"osversion={0}", OSVersionName.GetOSVersionName());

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
				// Wait releases the lock while blocked, so the setters and Stop can run meanwhile.
				// It returns on Pulse or after interval milliseconds.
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

		/// <summary>
		/// 3600000 milliseconds is one hour between pings.
		/// </summary>
		static int mInterval = 3600000;
		static ILog mLog = LogManager.GetLogger("PingEventLoop");
	}
}
