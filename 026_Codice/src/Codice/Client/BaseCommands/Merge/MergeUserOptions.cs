/*
 * Carries a merge command's user choices as plain mutable fields, with no validation. Apart from
 * contributor, every field starts at its type's default, which is false for the flags, null for
 * the strings and xmlConfig, and the zero value for strategy.
 */
using Codice.CM.Common;
using Codice.Client.Commands;
using MergeContributorType = Codice.Client.Commands.MergeContributorType;

namespace Codice.Client.BaseCommands.Merge
{
    public class MergeUserOptions
    {
        public bool bDoMerge;
        internal bool bPrintOps;
        public bool bCherryPicking;
        internal bool bForced;
        internal string ancestor;
        public string mergeResolutionType;
        internal bool bKeepSource;
        internal bool bKeepDestination;
        internal bool bNoTotalMode;
        public bool bSilent;
        internal MergeStrategy strategy;
        public bool bInterval;
        internal bool bSubtractive;
        internal string solvedConflictsFile;
        internal string mergeResultFile;
        internal bool bIsInteractiveDirectoryConflictsResolutionDisabled;
        public bool bInteractiveFileConflictsResolutionDisabled;
        internal bool bResolveConflictForPlugin;
        internal string ConflictToResolve;
        internal string ResolutionOption;
        internal string ResolutionInfo;
        internal string AutomaticConflictResolution;
        internal bool bPrintContributors;
        internal bool bSetCurrentMergeAsCompleted;
        /// <summary>
        /// Defaults to MergeContributors when the caller sets nothing else.
        /// </summary>
        public MergeContributorType contributor = MergeContributorType.MergeContributors;
        public string destination;
        public bool bSkipPromotedCheck;
        internal string MountCmPath;
        internal bool bCreateShelve;
        internal bool bEnsureNoDstChanges;
        internal bool bServerXlinkResolution;
        internal XmlOutputConfig xmlConfig;
    }
}
