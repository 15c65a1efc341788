/*
 * Decides whether annotate may run on a file, and shows the warning used when it may not.
 */
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;
using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui
{
    public class AnnotateItemCheck
    {
        public static bool CanBeAnnotated(
            IGlobalConfig globalConfig,
            WorkspaceInfo wkInfo,
            string fullPath,
            string name,
            string extension,
            RevisionInfo revInfo)
        {
            FileTypeChecker fileTypeChecker = new FileTypeChecker(
                globalConfig, wkInfo, true);

            bool isBinary = fileTypeChecker.IsBinary(
                fullPath, name, extension, false);

            // Files the checker does not see as binary can always be annotated. A file that looks
            // binary is still allowed when its revision is stored as a text file.
            if (!isBinary)
                return true;

            return revInfo.Type == EnumRevisionType.enTextFile;
        }

        public static void ShowCantAnnotateAlert()
        {
            GuiMessage.ShowWarning(PlasticLocalization.GetString(
                PlasticLocalization.Name.AnnotateCantRunOnBinaryFiles));
        }
    }
}
