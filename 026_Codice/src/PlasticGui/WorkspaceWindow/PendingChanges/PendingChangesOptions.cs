/*
 * Holds the pending-changes view settings and moves them between memory and two configuration
 * stores: the GUI configuration and the client configuration. LoadPendingChangesOptions reads both
 * stores into the fields, with GetWorkspaceStatusOptions turning the GUI's show and find booleans
 * into one flags value. SavePreferences does the reverse: it writes each flag back as a boolean,
 * copies the other fields, and saves both stores. AreSameOptions compares two instances field by
 * field so a caller can tell whether an edit changed anything.
 */
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.LogWrapper;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class PendingChangesOptions
    {
        public WorkspaceStatusOptions WorkspaceStatusOptions { get { return mWorkspaceStatusOptions; } }
        public MovedMatchingOptions MovedMatchingOptions { get { return mMovedMatchingOptions; } }
        public bool UseChangeLists { get { return mbUseChangeLists; } }
        public bool AutoRefresh { get { return mbAutoRefresh; } }
        public bool AlwaysSelectPrivateFiles { get { return mbAlwaysSelectPrivateFiles; } }
        public bool CheckFileContentForChanged { get { return mbCheckFileContentForChanged; } }
        public bool UseTrackerService { get { return mbUseTrackerService; } }

        /// <summary>
        /// Fields keep their type defaults until LoadPendingChangesOptions runs.
        /// </summary>
        public PendingChangesOptions()
        {
        }

        /// <summary>
        /// Fills every field straight from the arguments without reading any configuration, for
        /// example to describe settings the user has just edited.
        /// </summary>
        public PendingChangesOptions(
            WorkspaceStatusOptions wkStatusOptions,
            MovedMatchingOptions matchingOptions,
            bool useChangeLists,
            bool bAutoRefresh,
            bool bAlwaysSelectPrivateFiles,
            bool bCheckFileContentForChanged,
            bool bUseTrackerService)
        {
            mWorkspaceStatusOptions = wkStatusOptions;
            mMovedMatchingOptions = matchingOptions;
            mbUseChangeLists = useChangeLists;
            mbAutoRefresh = bAutoRefresh;
            mbAlwaysSelectPrivateFiles = bAlwaysSelectPrivateFiles;
            mbCheckFileContentForChanged = bCheckFileContentForChanged;
            mbUseTrackerService = bUseTrackerService;
        }

        /// <summary>
        /// Builds the flags from None, adding one or more flags for each enabled setting. Example:
        /// with only CommitShowCheckouts and CommitShowPrivates on, the result is FindCheckouts |
        /// FindReplaced | FindCopied | FindPrivates.
        /// </summary>
        public static WorkspaceStatusOptions GetWorkspaceStatusOptions()
        {
            mLog.Debug("Load pending changes view preferences");

            WorkspaceStatusOptions result = WorkspaceStatusOptions.None;

            // This one setting turns on three flags at once.
            if (PlasticGuiConfig.Get().Configuration.CommitShowCheckouts)
            {
                result |= WorkspaceStatusOptions.FindCheckouts;
                result |= WorkspaceStatusOptions.FindReplaced;
                result |= WorkspaceStatusOptions.FindCopied;
            }

            if (PlasticGuiConfig.Get().Configuration.CommitShowChanged)
            {
                result |= WorkspaceStatusOptions.FindChanged;
            }

            if (PlasticGuiConfig.Get().Configuration.CommitShowPrivates)
            {
                result |= WorkspaceStatusOptions.FindPrivates;
            }

            if (PlasticGuiConfig.Get().Configuration.CommitShowDeleted)
            {
                result |= WorkspaceStatusOptions.FindLocallyDeleted;
            }

            if (PlasticGuiConfig.Get().Configuration.ShowIgnoredItems)
            {
                result |= WorkspaceStatusOptions.ShowIgnored;
            }

            if (PlasticGuiConfig.Get().Configuration.ShowCloakedItems)
            {
                result |= WorkspaceStatusOptions.ShowCloaked;
            }

            if (PlasticGuiConfig.Get().Configuration.ShowHiddenChangedItems)
            {
                result |= WorkspaceStatusOptions.ShowHiddenChanges;
            }

            if (PlasticGuiConfig.Get().Configuration.CommitCalculateManuallyMoved)
            {
                result |= WorkspaceStatusOptions.CalculateLocalMoves;
            }

            // The result is logged only when debug logging is enabled, because LogPreferences
            // returns early otherwise.
            LogPreferences(result);

            return result;
        }

        /// <summary>
        /// Reads the three moved-matching settings from the GUI configuration and returns a new
        /// instance on every call.
        /// </summary>
        public static MovedMatchingOptions GetMovedMatchingOptions()
        {
            return new MovedMatchingOptions
            {
                AllowedChangesPerUnit = PlasticGuiConfig.Get().Configuration.AllowedChangesPerUnit,
                bBinMatchingOnlySameExtension = PlasticGuiConfig.Get().Configuration.CommitMovedBinOnlySameExtension,
                bTxtMatchingOnlySameExtension = PlasticGuiConfig.Get().Configuration.CommitMovedTxtOnlySameExtension
            };
        }

        /// <summary>
        /// Most values come from the GUI configuration, but the file-content check and the change
        /// tracker setting come from the client configuration, which matches where SavePreferences
        /// writes them.
        /// </summary>
        public void LoadPendingChangesOptions()
        {
            mWorkspaceStatusOptions = GetWorkspaceStatusOptions();
            mMovedMatchingOptions = GetMovedMatchingOptions();
            mbUseChangeLists = PlasticGuiConfig.Get().Configuration.CommitUseChangeLists;
            mbAutoRefresh = PlasticGuiConfig.Get().Configuration.CommitAutoRefresh;
            mbAlwaysSelectPrivateFiles = PlasticGuiConfig.Get().Configuration.CommitAlwaysSelectPrivateFiles;
            mbCheckFileContentForChanged = ClientConfig.Get().CheckFileContentForChanged();
            mbUseTrackerService = ClientConfig.Get().UseChangeTrackerService();
        }

        /// <summary>
        /// Writing is not the exact inverse of reading: only FindCheckouts decides
        /// CommitShowCheckouts, so on the next load FindReplaced and FindCopied come back only when
        /// FindCheckouts was set.
        /// </summary>
        public void SavePreferences()
        {
            mLog.Debug("Going to save pending changes view preferences");
            LogPreferences(mWorkspaceStatusOptions);

            // The shared configuration object is changed in place and is written to disk by the
            // Save call below.
            PlasticGuiConfigData data = PlasticGuiConfig.Get().Configuration;
            data.CommitShowCheckouts = IsActivated(WorkspaceStatusOptions.FindCheckouts, mWorkspaceStatusOptions);
            data.CommitShowChanged = IsActivated(WorkspaceStatusOptions.FindChanged, mWorkspaceStatusOptions);
            data.CommitShowPrivates = IsActivated(WorkspaceStatusOptions.FindPrivates, mWorkspaceStatusOptions);
            data.CommitShowDeleted = IsActivated(WorkspaceStatusOptions.FindLocallyDeleted, mWorkspaceStatusOptions);
            data.ShowIgnoredItems = IsActivated(WorkspaceStatusOptions.ShowIgnored, mWorkspaceStatusOptions);
            data.ShowCloakedItems = IsActivated(WorkspaceStatusOptions.ShowCloaked, mWorkspaceStatusOptions);
            data.ShowHiddenChangedItems = IsActivated(WorkspaceStatusOptions.ShowHiddenChanges, mWorkspaceStatusOptions);
            data.CommitCalculateManuallyMoved = IsActivated(WorkspaceStatusOptions.CalculateLocalMoves, mWorkspaceStatusOptions);

            data.CommitUseChangeLists = mbUseChangeLists;
            data.CommitAutoRefresh = mbAutoRefresh;
            data.CommitAlwaysSelectPrivateFiles = mbAlwaysSelectPrivateFiles;

            data.AllowedChangesPerUnit = mMovedMatchingOptions.AllowedChangesPerUnit;
            data.CommitMovedBinOnlySameExtension = mMovedMatchingOptions.bBinMatchingOnlySameExtension;
            data.CommitMovedTxtOnlySameExtension = mMovedMatchingOptions.bTxtMatchingOnlySameExtension;

            // The client configuration is fetched, changed and then handed back to Save.
            ClientConfigData clientData = ClientConfig.Get().GetClientConfigData();
            clientData.SetCheckFileContentForChanged(mbCheckFileContentForChanged);
            clientData.SetUseChangeTrackerService(mbUseTrackerService);

            // The GUI configuration is saved before the client configuration.
            PlasticGuiConfig.Get().Save();
            ClientConfig.Get().Save(clientData);
        }

        /// <summary>
        /// Returns at the first difference it finds. The status flags are compared as one value, so
        /// any single differing bit is enough to return false. The userOptions argument and both
        /// MovedMatchingOptions values are dereferenced, so they must be non-null.
        /// </summary>
        public bool AreSameOptions(PendingChangesOptions userOptions)
        {
            if (mWorkspaceStatusOptions != userOptions.mWorkspaceStatusOptions)
            {
                return false;
            }

            if (mMovedMatchingOptions.bBinMatchingOnlySameExtension != userOptions.mMovedMatchingOptions.bBinMatchingOnlySameExtension)
            {
                return false;
            }

            if (mMovedMatchingOptions.bTxtMatchingOnlySameExtension != userOptions.mMovedMatchingOptions.bTxtMatchingOnlySameExtension)
            {
                return false;
            }

            if (mMovedMatchingOptions.AllowedChangesPerUnit != userOptions.mMovedMatchingOptions.AllowedChangesPerUnit)
            {
                return false;
            }

            if (mbUseChangeLists != userOptions.UseChangeLists)
            {
                return false;
            }

            if (mbAutoRefresh != userOptions.AutoRefresh)
            {
                return false;
            }

            if (mbAlwaysSelectPrivateFiles != userOptions.AlwaysSelectPrivateFiles)
            {
                return false;
            }

            if (mbCheckFileContentForChanged != userOptions.CheckFileContentForChanged)
            {
                return false;
            }

            if (mbUseTrackerService != userOptions.UseTrackerService)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when every bit of singleOption is set in options. Example: options =
        /// FindChanged | FindPrivates with singleOption = FindChanged gives true, while
        /// singleOption = FindMoved gives false.
        /// </summary>
        static bool IsActivated(WorkspaceStatusOptions singleOption, WorkspaceStatusOptions options)
        {
            return (options & singleOption) == singleOption;
        }

        /// <summary>
        /// Builds the text only when debug logging is enabled. Every entry after
        /// CalculateLocalMoves carries a leading " | ", so when that flag is off the text begins "[
        /// | ". Only the flags tested below appear in the message.
        /// </summary>
        static void LogPreferences(WorkspaceStatusOptions result)
        {
            if (!mLog.IsDebugEnabled())
                return;

            string message = "WorkspaceStatusOptions: [";

            if(IsActivated(WorkspaceStatusOptions.CalculateLocalMoves, result))
            {
                message += "CalculateLocalMoves";
            }

            if (IsActivated(WorkspaceStatusOptions.FindAdded, result))
            {
                message += " | FindAdded";
            }

            if (IsActivated(WorkspaceStatusOptions.FindChanged, result))
            {
                message += " | FindChanged";
            }

            if (IsActivated(WorkspaceStatusOptions.FindCheckouts, result))
            {
                message += " | FindCheckouts";
            }

            if (IsActivated(WorkspaceStatusOptions.FindDeleted, result))
            {
                message += " | FindDeleted";
            }

            if (IsActivated(WorkspaceStatusOptions.FindLocallyDeleted, result))
            {
                message += " | FindLocallyDeleted";
            }

            if (IsActivated(WorkspaceStatusOptions.FindMoved, result))
            {
                message += " | FindMoved";
            }

            if (IsActivated(WorkspaceStatusOptions.FindPrivates, result))
            {
                message += " | FindPrivates";
            }

            if (IsActivated(WorkspaceStatusOptions.ShowIgnored, result))
            {
                message += " | ShowIgnored";
            }

            if (IsActivated(WorkspaceStatusOptions.ShowHiddenChanges, result))
            {
                message += " | ShowHiddenChanges";
            }

            message += "]";

            mLog.Debug(message);
        }

        /// <summary>
        /// Instance state set either by the full constructor or by LoadPendingChangesOptions, and
        /// read back by SavePreferences and AreSameOptions.
        /// </summary>
        WorkspaceStatusOptions mWorkspaceStatusOptions;
        MovedMatchingOptions mMovedMatchingOptions;
        bool mbUseChangeLists;
        bool mbAutoRefresh;
        bool mbAlwaysSelectPrivateFiles;
        bool mbCheckFileContentForChanged;
        bool mbUseTrackerService;

        /// <summary>
        /// A single static logger is shared by all instances; it is used for the load and save
        /// trace messages.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("PendingChangesView");
    }
}
