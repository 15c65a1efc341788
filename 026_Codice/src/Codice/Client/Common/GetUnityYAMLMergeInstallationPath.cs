/*
 * Locates the YAML merge tool under versioned editor install folders on Windows and macOS. Each
 * entry point lists the subfolders of a known install directory, parses each folder name as a
 * version through ToolVersion.Build, and keeps the highest with GetLatestVersion. The winning
 * version string is then formatted into the tool path. When the directory is missing or no folder
 * name parses, a fixed default path is returned without checking that it exists.
 */
using System;
using System.IO;

namespace Codice.Client.Common
{
    public static class GetUnityYAMLMergeInstallationPath
    {
        public static string ForWindows()
        {
            if (!Directory.Exists(UNITYMERGE_TOOL_WINDOWS_DIRECTORY))
                return UNITYMERGE_TOOL_WINDOWS_DEFAULT;

            string[] possibleVersions = Directory.GetDirectories(UNITYMERGE_TOOL_WINDOWS_DIRECTORY);
            string latestVersion = GetLatestVersion(possibleVersions);

            if (latestVersion == null)
                return UNITYMERGE_TOOL_WINDOWS_DEFAULT;

            return string.Format(UNITYMERGE_TOOL_WINDOWS_VERSION, latestVersion);
        }

        public static string ForMacOs()
        {
            if (!Directory.Exists(UNITYMERGE_TOOL_MACOS_DIRECTORY))
                return UNITYMERGE_TOOL_MACOS_DEFAULT;

            string[] possibleVersions = Directory.GetDirectories(UNITYMERGE_TOOL_MACOS_DIRECTORY);
            string latestVersion = GetLatestVersion(possibleVersions);

            if (latestVersion == null)
                return UNITYMERGE_TOOL_MACOS_DEFAULT;

            return string.Format(UNITYMERGE_TOOL_MACOS_VERSION, latestVersion);
        }

        public static string GetLatestVersionForTesting(string[] installationPaths)
        {
            return GetLatestVersion(installationPaths);
        }

        /// <summary>
        /// Folders whose names do not parse are skipped; returns null when none parse, including
        /// for an empty array.
        /// </summary>
        static string GetLatestVersion(string[] installationPaths)
        {
            ToolVersion latestVersion = null;

            foreach (string installationPath in installationPaths)
            {
                string version = new DirectoryInfo(installationPath).Name;
                ToolVersion currentVersion = ToolVersion.Build(version);

                if (currentVersion == null)
                    continue;

                latestVersion = GetLatestVersion(latestVersion, currentVersion);
            }

            if (latestVersion == null)
                return null;

            return latestVersion.GetVersionString();
        }

        /// <summary>
        /// Ranks by release type before numbers: a Final build beats any Beta, Alpha or untyped one
        /// regardless of Mayor and Minor, so "2019.4.1f1" wins over "2020.1.0b3". Within the same
        /// type, Mayor and then Minor are compared numerically, and last the build part as
        /// culture-invariant text. On a full tie the earlier candidate is kept.
        /// </summary>
        static ToolVersion GetLatestVersion(ToolVersion latestVersion, ToolVersion currentVersion)
        {
            if (latestVersion == null)
                return currentVersion;

            if (currentVersion == null)
                return latestVersion;

            if (currentVersion.VersionType > latestVersion.VersionType)
                return currentVersion;

            if (currentVersion.VersionType < latestVersion.VersionType)
                return latestVersion;

            // Both sources have the same VersionType...

            if (currentVersion.Mayor > latestVersion.Mayor)
                return currentVersion;

            if (currentVersion.Mayor < latestVersion.Mayor)
                return latestVersion;

            // Both sources have the same Mayor version...

            if (currentVersion.Minor > latestVersion.Minor)
                return currentVersion;

            if (currentVersion.Minor < latestVersion.Minor)
                return latestVersion;

            // Both sources have the same Minor version...

            int result = StringComparer.InvariantCulture.Compare(currentVersion.BuildVersion, latestVersion.BuildVersion);

            if (result > 0)
                return currentVersion;

            return latestVersion;
        }

        /// <summary>
        /// Parsed form of a folder name with three dot-separated parts: two integers and a
        /// non-empty build string whose letters set the release type.
        /// </summary>
        class ToolVersion
        {
            internal enum Type
            {
                None = 0,
                Alpha = 1,
                Beta = 2,
                Final = 3
            }

            readonly ToolVersion.Type mType;
            /// <summary>
            /// These starting values never survive, because the only constructor overwrites every
            /// field.
            /// </summary>
            readonly int mMayor = -1;
            readonly int mMinor = -1;
            readonly string mBuildVersion = string.Empty;

            internal ToolVersion.Type VersionType { get { return mType; } }
            internal int Mayor { get { return mMayor; } }
            internal int Minor { get { return mMinor; } }
            internal string BuildVersion { get { return mBuildVersion; } }

            private ToolVersion(int mayor, int minor, string build)
            {
                mMayor = mayor;
                mMinor = minor;
                mBuildVersion = build;
                mType = GetVersionType(build);
            }

            /// <summary>
            /// Returns null instead of throwing for unusable names: "2020.3.1f1" parses, while
            /// "2020.3", "2020.3.1.2" and "x.3.1f1" do not.
            /// </summary>
            internal static ToolVersion Build(string version)
            {
                if (string.IsNullOrEmpty(version))
                    return null;

                string[] versions = version.Split(new char[] { '.' });

                if (versions.Length != 3)
                    return null;

                int mayor = -1;

                if (!int.TryParse(versions[0], out mayor))
                    return null;

                int minor = -1;

                if (!int.TryParse(versions[1], out minor))
                    return null;

                string build = versions[2];

                if (string.IsNullOrEmpty(build))
                    return null;

                return new ToolVersion(mayor, minor, build);
            }

            internal string GetVersionString()
            {
                return mMayor + "." + mMinor + "." + mBuildVersion;
            }

            /// <summary>
            /// Checks letters in the order f, b, a, so a build containing both f and b counts as
            /// Final; a build of digits only gives None, the lowest rank.
            /// </summary>
            static ToolVersion.Type GetVersionType(string build)
            {
                if (build.Contains("f"))
                    return ToolVersion.Type.Final;

                if (build.Contains("b"))
                    return ToolVersion.Type.Beta;

                if (build.Contains("a"))
                    return ToolVersion.Type.Alpha;

                return ToolVersion.Type.None;
            }
        }

        /// <summary>
        /// Resolved from the Program Files folder when the class is first used; the version path
        /// below keeps a {0} placeholder for the folder name.
        /// </summary>
        static string UNITYMERGE_TOOL_WINDOWS_DIRECTORY = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            "Unity\\Hub\\Editor\\");

        static string UNITYMERGE_TOOL_WINDOWS_VERSION = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
        "Unity\\Hub\\Editor\\{0}\\Editor\\Data\\Tools\\UnityYAMLMerge.exe");

        static string UNITYMERGE_TOOL_WINDOWS_DEFAULT = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
        "Unity\\Editor\\data\\Tools\\UnityYAMLMerge.exe");

        const string UNITYMERGE_TOOL_MACOS_DIRECTORY = "/Applications/Unity/Hub/Editor/";

        const string UNITYMERGE_TOOL_MACOS_VERSION =
            "/Applications/Unity/Hub/Editor/{0}/Unity.app/Contents/Tools/UnityYAMLMerge";

        const string UNITYMERGE_TOOL_MACOS_DEFAULT =
            "/Applications/Unity/Unity.app/Contents/Tools/UnityYAMLMerge";
    }
}
