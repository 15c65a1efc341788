/*
 * Finds the merge tool configured for a file and recognizes command lines whose executable name
 * matches the platform's mergetool name or semantic merge tool name. A recognized command line can
 * be rewritten into a silenced copy that carries automatic and silent switches, plus --merge-decl
 * for the semantic tool. Each switch is added only when the exact token is not already present.
 */
using System.IO;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Utils;

namespace Codice.Client.BaseCommands.Merge
{
    internal static class MergeToolConfiguration
    {
        internal const string WINDOWS_MERGETOOL_NAME = "mergetool";
        internal const string LEGACY_MAC_MERGETOOL_NAME = "macmergetool";
        internal const string LEGACY_GTK_MERGETOOL_NAME = "gtkmergetool";
        internal const string SEMANTICMERGETOOL_NAME = "semanticmergetool";
        const string MAC_SEMANTICMERGETOOL_NAME = "semanticmerge";

        internal static MergeToolData GetMergeTool(
            EnumRevisionType fileType, string path)
        {
            // Symbolic links are looked up with the text-file tool settings.
            if (fileType == EnumRevisionType.enSymLink)
                return ClientConfig.Get().GetMergeTools(EnumRevisionType.enTextFile, path);

            return ClientConfig.Get().GetMergeTools(fileType, path);
        }

        internal static bool IsPlasticMergeToolConfigured(MergeToolData mergetool)
        {
            // A null or empty tool list counts as not configured.
            if (mergetool.Tools == null || mergetool.Tools.Length < 1)
                return false;

            foreach (string tool in mergetool.Tools)
            {
                if (IsPlasticMergeTool(tool))
                    return true;
            }

            return false;
        }

        internal static MergeToolData GetSilencedMergeToolDataCopy(MergeToolData mergeToolData)
        {
            MergeToolData result = new MergeToolData();

            result.FileExtensions = mergeToolData.FileExtensions;
            result.FileType = mergeToolData.FileType;
            // Expects a non-null Tools array; each entry is either copied or silenced at the same
            // index.
            result.Tools = new string[mergeToolData.Tools.Length];

            for (int i = 0; i < result.Tools.Length; i++)
            {
                if (!IsPlasticMergeTool(mergeToolData.Tools[i]))
                {
                    result.Tools[i] = mergeToolData.Tools[i];
                    continue;
                }

                result.Tools[i] = GetSilencedMergeTool(mergeToolData.Tools[i]);
            }

            return result;
        }

        static bool IsPlasticMergeTool(string tool)
        {
            if (string.IsNullOrEmpty(tool))
                return false;

            if (IsMergeTool(tool, GetMergetoolName()))
                return true;

            return IsMergeTool(tool, GetSemanticMergetoolName());
        }

        static bool IsMergeTool(string tool, string mergetoolName)
        {
            // Only the last occurrence of the name is checked. For example, on Windows
            // "C:\tools\mergetool.exe -s=a" has "mergetool" after a separator and before '.', so
            // it matches, while "mymergetool" fails because 'y' precedes the name.
            int mergetoolPosition = tool.LastIndexOf(mergetoolName);

            if (!IsMergetoolStartCorrect(tool, mergetoolPosition))
                return false;

            return IsMergetoolEndCorrect(tool, mergetoolPosition + mergetoolName.Length);
        }

        static string GetSilencedMergeTool(string mergeTool)
        {
            string result = mergeTool;
            // Arguments are compared as whole space-separated tokens, so "--silent=true" does not
            // count as --silent.
            string[] mergeToolParts = mergeTool.Split(' ');

            // Either the short or the long automatic switch is enough. For example, outside Mac
            // "semanticmergetool -s=a" becomes "semanticmergetool -s=a -a --silent --merge-decl".
            if (!IsArgumentInMergeTool("-a", mergeToolParts) &&
                !IsArgumentInMergeTool("--automatic", mergeToolParts))
            {
                result += " -a";
            }

            if (!IsArgumentInMergeTool("--silent", mergeToolParts))
                result += " --silent";

            // Only a command line recognized as the semantic tool also gets --merge-decl.
            if (!IsMergeTool(mergeTool, GetSemanticMergetoolName()))
                return result;

            if (!IsArgumentInMergeTool("--merge-decl", mergeToolParts))
                result += " --merge-decl";

            return result;
        }

        static bool IsArgumentInMergeTool(string argument, string[] mergetool)
        {
            foreach (string arg in mergetool)
            {
                if (arg == argument)
                    return true;
            }

            return false;
        }

        static string GetMergetoolName()
        {
            if (PlatformIdentifier.IsWindows())
                return WINDOWS_MERGETOOL_NAME;

            if (PlatformIdentifier.IsMac())
                return LEGACY_MAC_MERGETOOL_NAME;

            return LEGACY_GTK_MERGETOOL_NAME;
        }

        static string GetSemanticMergetoolName()
        {
            // On Mac the name "semanticmerge" does not match "semanticmergetool", because the 't'
            // that follows the name fails the end check.
            if (PlatformIdentifier.IsMac())
                return MAC_SEMANTICMERGETOOL_NAME;

            return SEMANTICMERGETOOL_NAME;
        }

        static bool IsMergetoolStartCorrect(string tool, int mergetoolPosition)
        {
            if (mergetoolPosition < 0)
                return false;

            // Position 0 means the command starts with the name, with no path in front of it.
            if (mergetoolPosition == 0)
                return true;

            // Otherwise the name must begin a path component, so a directory separator must come
            // right before it.
            return tool[mergetoolPosition - 1] == Path.DirectorySeparatorChar;
        }

        static bool IsMergetoolEndCorrect(string tool, int mergetoolEndPosition)
        {
            // The name may end the string, or be followed by a space before the arguments or by a
            // dot before an extension.
            if (mergetoolEndPosition >= tool.Length)
                return true;

            return tool[mergetoolEndPosition] == ' ' || tool[mergetoolEndPosition] == '.';
        }
    }
}
