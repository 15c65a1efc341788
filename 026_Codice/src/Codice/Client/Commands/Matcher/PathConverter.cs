/*
 * Rewrites every separator to the given one: '\\' turns slashes into backslashes, and any other
 * character turns backslashes into slashes.
 */
using System;

namespace Codice.Client.Commands.Matcher
{
    public class PathConverter
    {
        public static string GetTranslatedOSPath(char pathSeparator, string path)
        {
            if (pathSeparator == '\\')
                return path.Replace('/', '\\');

            return path.Replace('\\', '/');
        }
    }
}
