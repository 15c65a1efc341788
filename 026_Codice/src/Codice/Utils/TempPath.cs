using System;
using System.IO;

using Codice.LogWrapper;

namespace Codice.Utils
{
    ///<summary> This class manages temp paths using GetTempPath or using a custom tmp path. It has been added an
    /// argument /path to path where you want to store configuration files
    /// </summary>
    public static class TempPath
    {
        /// <summary>
        /// Method used to know the current configured tmp path to be used
        /// </summary>
        /// <returns>Current configured tmp path</returns>
        public delegate string GetConfiguredTmpPath();

        /// <summary>
        /// Returns the temp path using such preferences: 1) if there's a tmp path custom configured in the settings
        ///it will be returned, 2) Else if there is not custom path, GetTemPath() path will be used.
        /// </summary>
        /// <returns>Returns the ideal path to store tmp files</returns>
        public static string GetTempPath()
        {
            // Copy the volatile field once so a concurrent SetTempPathSetting cannot swap it
            // between the null check and the call.
            GetConfiguredTmpPath getConfiguredTmpPath = mGetConfiguredTmpPath;

            string configuredTempPath = getConfiguredTmpPath == null ?
                null : getConfiguredTmpPath();

            ///We have to check if there is not already configured tmp path or the configured one didn't
            ///change as we don't want to be checking for custom tmp path existence for each request.
            if (configuredTempPath == mLastConfiguredTmpPath)
                return String.IsNullOrEmpty(configuredTempPath) ?
                    Path.GetTempPath() : configuredTempPath;

            // Recording the value means the directory check below only runs when the configured
            // path changes.
            mLastConfiguredTmpPath = configuredTempPath;

            // A null or empty setting falls back to the system temp folder.
            if (String.IsNullOrEmpty(configuredTempPath))
                return Path.GetTempPath();

            EnsureTmpPathExists(configuredTempPath);

            return configuredTempPath;
        }

        /// <summary>
        /// Passing null makes later calls use the system temp folder.
        /// </summary>
        public static void SetTempPathSetting(GetConfiguredTmpPath getConfiguredTmpPath)
        {
            mGetConfiguredTmpPath = getConfiguredTmpPath;
        }

        public static string GetTempFilePath()
        {
            // A new GUID name gives a unique path. The file itself is not created.
            return Path.Combine(GetTempPath(), Guid.NewGuid().ToString());
        }

        public static string GetTempFilePathWithExtension(string extension)
        {
            // The extension is appended as given, so it must include its dot, e.g. ".tmp".
            return GetTempFilePath() + extension;
        }

        static void EnsureTmpPathExists(string tmpPath)
        {
            //Conflicts can happen when more than 1 process want to check and create the same directory, ending up in double
            //directory creation error. We are using a syncLock mechanism to avoid this.
            try
            {
                // The existence check and the creation run under one lock, so threads in this
                // process do not both try to create the directory.
                lock (mSyncLock)
                {
                    if (!Directory.Exists(tmpPath))
                        Directory.CreateDirectory(tmpPath);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged, then rethrown as a plain Exception that carries the path
                // and the original message.
                string error = string.Format("Custom tmp path '{0}' cannot be used. Error: {1}", tmpPath, ex.Message);
                mLog.ErrorFormat(error);
                throw new Exception(error);
            }
        }

        static readonly object mSyncLock = new object();

        static readonly ILog mLog = LogManager.GetLogger("TmpPath");

        static volatile GetConfiguredTmpPath mGetConfiguredTmpPath;
        static volatile string mLastConfiguredTmpPath;
    }
}
