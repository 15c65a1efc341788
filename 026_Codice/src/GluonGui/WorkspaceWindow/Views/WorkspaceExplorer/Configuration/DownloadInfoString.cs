/*
 * Builds the download summary text from a file count and a byte total.
 */
using Codice.Client.Common;

using PlasticGui;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    public class DownloadInfoString
    {
        public static string BuildString(int fileCount, long fileSizeInBytes)
        {
            // Size appears only when there are files. Example: 3 files totalling 2048 bytes give
            // the plural message with 3 and the converted size in parentheses; 0 files give the
            // plural message with an empty size; exactly 1 uses the single-file message.
            string formattedFileSizeStr = fileCount > 0 ?
                "(" + SizeConverter.ConvertToSizeString(fileSizeInBytes) + ")" :
                string.Empty;

            return fileCount == 1 ?
                PlasticLocalization.GetString(PlasticLocalization.Name.ConfigurationDownloadingOneFile, formattedFileSizeStr) :
                PlasticLocalization.GetString(PlasticLocalization.Name.ConfigurationDownloadingFiles, fileCount, formattedFileSizeStr);
        }
    }
}
