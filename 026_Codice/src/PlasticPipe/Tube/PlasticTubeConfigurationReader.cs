/*
 * Loads tube credentials and a server name from a text file in the application directory, or from
 * a path set beforehand. The first line holds user:password and an optional second line names the
 * server. A missing file, an empty file or a first line without a colon is logged and gives null
 * instead of an exception.
 */
using System.IO;

using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Utils;

namespace PlasticPipe.Tube
{
    public static class PlasticTubeConfigurationReader
    {
        public static PlasticTubeConfiguration ReadConfiguration()
        {
            string tubeConfFilePath = GetTubeConfigurationFilePath();

            if (!File.Exists(tubeConfFilePath))
            {
                mLog.Debug("'tube.conf' file does't exists");
                return null;
            }

            string[] tubeConfFileLines = File.ReadAllLines(tubeConfFilePath);

            if (tubeConfFileLines.Length < 1)
            {
                mLog.Error("Wrong 'tube.conf' format (wrong number of lines)");
                return null;
            }

            // Splitting into at most two parts lets the password contain colons. For example,
            // 'user:pa:ss' gives user 'user' and password 'pa:ss'.
            string[] splittedAuthLine = tubeConfFileLines[0].Split(new char[] { ':' }, 2);
            if (splittedAuthLine.Length < 2)
            {
                mLog.Error("Wrong 'tube.conf' format (wrong auth spec user:passwd)");
                return null;
            }

            string userName = splittedAuthLine[0];
            string password = splittedAuthLine[1];
            // With a single line the default server is used, and any lines after the second are
            // ignored.
            string server = tubeConfFileLines.Length == 1 ? DEFAULT_SERVER : tubeConfFileLines[1];

            return new PlasticTubeConfiguration(
                userName,
                password,
                server);
        }

        public static void SetTubeConfigurationFilePath(string path)
        {
            mTubeConfPath = path;
        }

        /// <summary>
        /// Builds the default path on the first call and caches it in mTubeConfPath. A later
        /// SetTubeConfigurationFilePath replaces the cached path, and passing null there makes the
        /// next call rebuild the default.
        /// </summary>
        internal static string GetTubeConfigurationFilePath()
        {
            if (mTubeConfPath != null)
                return mTubeConfPath;

            string executionDir = ApplicationLocation.GetAppPath();

            mTubeConfPath = Path.Combine(executionDir, TUBE_CONF_FILE);

            return mTubeConfPath;
        }

        static string mTubeConfPath = null;

        static ILog mLog = LogManager.GetLogger("Tube");
        const string TUBE_CONF_FILE = "tube.conf";
        const string DEFAULT_SERVER = "tube.example";
    }
}
