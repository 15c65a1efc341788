/*
 * Holds one shared log instance named "FileUploader", exposed through Log.
 */
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Upload
{
    static class FileUploaderLogger
    {
        internal static ILog Log { get { return mLog; } }

        internal static ILog mLog = LogManager.GetLogger("FileUploader");
    }
}
