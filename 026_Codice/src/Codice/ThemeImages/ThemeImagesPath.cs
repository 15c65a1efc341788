using System.IO;
using System.Reflection;
using Codice.Utils;

namespace Codice.ThemeImages
{
    /// <summary>
    /// Resolves theme image files on disk, falling back to the base theme directory when a named
    /// theme lacks a file.
    /// </summary>
    public class ThemeImagesPath
    {
        public const string THEME_BASE_DIR = "theme";
        public const string COMMON_THEME_BASE_DIR = "default";
        private const string WINDOWS_THEME_BASE_DIR = "theme\\windows";
        private const string PREVIEW_FILE = "preview.png";

        /// <summary>
        /// Overrides the theme base directory for the whole process; a null or empty value restores
        /// the default.
        /// </summary>
        public static void InitializeThemeBaseDir(string baseDir)
        {
            mBaseDir = baseDir;
        }

        public static string GetThemeBaseDir()
        {
            if (!string.IsNullOrEmpty(mBaseDir))
                return mBaseDir;

            return WINDOWS_THEME_BASE_DIR;
        }

        /// <summary>
        /// If the themed file does not exist, the path under the base theme directory is returned
        /// without checking that it exists either.
        /// </summary>
        public static string GetPath(string themeName, string subdir, string fileName)
        {
            string result = DoGetPath(themeName, subdir, fileName);

            if (!File.Exists(result))
                return DoGetPath(GetThemeBaseDir(), subdir, fileName);

            return result;
        }

        /// <summary>
        /// Prefers the assembly's own directory when the theme folder sits beside it, otherwise
        /// uses the assembly's parent directory.
        /// </summary>
        public static string GetBaseDirectory()
        {
            string locationDir = AssemblyLocation.GetAssemblyDirectory(Assembly.GetExecutingAssembly());

            if (Directory.Exists(Path.Combine(locationDir, GetThemeBaseDir())))
                return locationDir;

            return AssemblyLocation.GetAssemblyParentDirectory(Assembly.GetExecutingAssembly());
        }

        public static string GetThemesBaseDirectory()
        {
            return Path.Combine(GetBaseDirectory(), GetThemeBaseDir());
        }

        public static string GetThemeImagePreviewPath(string themeName)
        {
            return Path.Combine(
                Path.Combine(
                    Path.Combine(GetBaseDirectory(), GetThemeBaseDir()),
                themeName),
            PREVIEW_FILE);
        }

        /// <summary>
        /// Builds base/themeDir/themeName/category/fileName, for example
        /// base\theme\windows\dark\icons\a.png.
        /// </summary>
        static string DoGetPath(string themeName, string category, string fileName)
        {
            return Path.Combine(
                Path.Combine(
                    Path.Combine(
                        Path.Combine(GetBaseDirectory(), GetThemeBaseDir()),
                    themeName),
                category),
            fileName);
        }
        
        /// <summary>
        /// Static, so the override set by InitializeThemeBaseDir applies to every caller in the
        /// process.
        /// </summary>
        static string mBaseDir = null;
    }
}
