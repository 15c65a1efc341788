/*
 * Creates the renderer for checkin upload progress, passing it six localized strings that are
 * looked up again on every call.
 */
using System.Runtime.CompilerServices;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.CheckIn.Progress;

namespace Codice.Client.GameUI.Checkin
{
    public static class CheckinUploadProgressRenderBuilder
    {
        /// <summary>
        /// NoInlining stops the JIT from inlining this method into its callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CheckinUploadProgressRender BuildCheckinUploadProgressRender()
        {
            return new CheckinUploadProgressRender(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CheckinParallelMsg),
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CheckinParallelUploadNumThreads),
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.UploadingFiles),
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CheckinProgressUploadingFileData),
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Of),
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.RemainingMsg));
        }
    }
}
