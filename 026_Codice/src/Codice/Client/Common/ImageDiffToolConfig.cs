/*
 * Builds a new DiffToolData on each call that matches binary files of any extension with "*" and
 * lists INTERNAL_BUILTIN_TOOL as its only tool.
 */
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public static class ImageDiffToolConfig
    {
        internal static DiffToolData GetBuiltInTool()
        {
            DiffToolData result = new DiffToolData();
            result.FileExtensions = "*";
            result.FileType = EnumRevisionType.enBinaryFile;
            result.Tools = new string[] { INTERNAL_BUILTIN_TOOL };
            return result;
        }

        public const string INTERNAL_BUILTIN_TOOL = "$internal_builtin_tool";
    }
}
