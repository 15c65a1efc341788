/*
 * Holds the choices a merge dialog collects: the repository, an optional manual ancestor
 * changeset, the cherry-pick, subtractive, forced and interval flags, a strategy, and a nested
 * options object. That options object takes its default resolution type from the GUI configuration
 * when it is constructed, and falls back to Forced.
 */
using System;

using Codice.Client.Common;
using Codice.CM.Client.Differences.Merge;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.Client.Commands;

using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeDialogParameters
    {
        public ChangesetSpec AncestorSpec;
        public RepositorySpec RepositorySpec;

        public bool CherryPicking;
        public bool Subtractive;
        public bool Forced;
        public bool Interval;
        public MergeStrategy Strategy;

        public MergeDialogOptions Options;
    }

    public class MergeDialogOptions
    {
        public MergeResolutionType ResolutionType = MergeResolutionType.Forced;

        public MergeContributorType Contributor = MergeContributorType.MergeContributors;
        public bool IgnoreMergeTracking = false;

        public MergeDialogOptions()
        {
            try
            {
                // Enum.Parse throws on a null, empty or unrecognised name. The empty catch then
                // leaves the Forced value from the field initializer in place.
                ResolutionType = (MergeResolutionType)Enum.Parse(
                    typeof(MergeResolutionType),
                    PlasticGuiConfig.Get().Configuration.MergeResolutionType);
            }
            catch
            {
                // If it's not a valid resolution type
                // set it to forced as default value
            }
        }
    }
}
