/*
 * Picks the diff/merge tool configuration class for the running platform: Windows first, then Mac,
 * with the Gtk variant as the fallback.
 */
using Codice.Utils;

namespace Codice.Client.Common
{
    public static class GetDiffMergeToolConfig
    {
        public static DiffMergeToolConfig ForPlatform()
        {
            if (PlatformIdentifier.IsWindows()) return new WinDiffMergeToolConfig();
            if (PlatformIdentifier.IsMac()) return new MacDiffMergeToolConfig();
            return new GtkDiffMergeToolConfig();
        }
    }
}
