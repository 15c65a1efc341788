/*
 * Keeps a lazily created, process-wide record of the current directory. On first use it reads the
 * process working directory and, off Windows, replaces it with a non-empty PWD environment value
 * that differs. Set updates both the record and the process directory.
 */
using Codice.Utils;

namespace Codice.Client.Common
{
    public class CurrentDirectory
    {
        public static string Get()
        {
            return Init().mCurrentPath;
        }

        public static void Set(string path)
        {
            Init().mCurrentPath = path;
            System.Environment.CurrentDirectory = path;
        }

        private static CurrentDirectory Init()
        {
            if (mInstance != null)
                return mInstance;

            mInstance = new CurrentDirectory();
            mInstance.mCurrentPath = System.Environment.CurrentDirectory;

            if (PlatformIdentifier.IsWindows())
                return mInstance;

            string pwd = System.Environment.GetEnvironmentVariable("PWD");
            if (!string.IsNullOrEmpty(pwd) &&
                !pwd.Equals(mInstance.mCurrentPath))
            {
                mInstance.mCurrentPath = pwd;
            }

            return mInstance;
        }

        static CurrentDirectory mInstance = null;
        string mCurrentPath;
    }
}
