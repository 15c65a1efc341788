/*
 * Holds the GUI client's user preferences as public fields and converts them to and from keyed
 * entries in a configuration file through ConfigurationManager. Load starts from the hard-coded
 * defaults of GetDefaultPlasticGuiConfigData and overlays each entry the file defines. Several
 * string and bool preferences use LoadOrMigratePreference instead: when the key is absent they
 * take the value from the older GuiClientConfigData read from guiclient.conf, or from a freshly
 * constructed GuiClientConfigData when that file does not exist. Save logs the data, sets every
 * entry in SaveConfigData and only then calls ConfigurationManager.Save, so the save sees the
 * complete set of entries.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.CM.Client.Gui;
using Codice.LogWrapper;
using Codice.CM.Common;
using Codice.Client.Common;
using CmConnection = Codice.Client.Common.CmConnection;
using Codice.Utils;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace PlasticGui
{
    public class PlasticGuiConfigData
    {
        /// <summary>
        /// Editor defaults are public so other code can reset editor options to the same values
        /// that GetDefaultPlasticGuiConfigData assigns.
        /// </summary>
        public const int DEFAULT_TAB_SIZE = 4;
        public const bool DEFAULT_COVERT_TABS_TO_SPACES = true;
        public const bool DEFAULT_SHOW_WHITESPACES = false;
        public const bool DEFAULT_SHOW_EOL = false;

        public string DefaultCloudServer;
        public string CurrentWorkspace;
        public string LastUsedRepository;
        public string LastUsedRepServer;
        public bool CommitCalculateManuallyMoved;
        /// <summary>
        /// Stored as a double, defaulting to 0.1. It is read with ConfigurationManager.GetDouble
        /// and written back with double.ToString().
        /// </summary>
        public double AllowedChangesPerUnit;
        public bool CommitMovedBinOnlySameExtension;
        public bool CommitMovedTxtOnlySameExtension;
        public bool CommitShowChanged;
        public bool CommitShowCheckouts;
        public bool CommitShowDeleted;
        public bool CommitShowPrivates;
        public bool CommitAutoRefresh;
        public bool CommitAlwaysSelectPrivateFiles;
        public bool CommitUseChangeLists;
        public bool WorkspaceExplorerAutoRefresh;
        public bool ShowHiddenChangedItems;
        public bool ShowIgnoredItems;
        public bool ShowCloakedItems;
        public int CommentsHistorySize;
        public string HeaderCommentMode;
        public string HeaderCommentStr;
        /// <summary>
        /// Backing field for DefaultWorkspaceRoot. It may hold null or an empty string, and the
        /// getter substitutes the standard root in both cases.
        /// </summary>
        string mDefaultWorkspaceRoot;
        public string DefaultWorkspaceRoot
        {
            get
            {
                // A null or empty stored value falls back to home path combined with "wkspaces",
                // so the getter never returns empty. For example, after setting
                // DefaultWorkspaceRoot to "", reading it gives the home path plus "wkspaces", and
                // SaveConfigData writes that computed path because it reads through this getter.
                return string.IsNullOrEmpty(mDefaultWorkspaceRoot) ? GetStandardWorkspaceRoot() : mDefaultWorkspaceRoot;
            }

            set
            {
                mDefaultWorkspaceRoot = value;
            }
        }
        /// <summary>
        /// Holds AnnotateFields flags cast to int. The default combines Author, Changeset, Branch,
        /// Date and LineAge, and the value is saved as its decimal integer text.
        /// </summary>
        public int AnnotateMetadataFields;
        /// <summary>
        /// Holds an AnnotateBranchNameMode value cast to int, defaulting to Name. It is persisted
        /// as integer text rather than as the enum name.
        /// </summary>
        public int AnnotateBranchNameMode;
        public int RecentWorkspacesCount;
        public bool DisableAllHelp;
        public bool SignInSsoEnabled;
        public bool ShouldShowLaunchPlasticOrGluonWindow;
        public string ComparisonMethod;
        public string ResultEncoding;
        public string Encoding;
        public string TextEditorFontFamily;
        public string MergeResolutionType;
        public bool CloseMergeAndOpenPendingChanges;
        public bool ErrorPendingChangesOnSwitch;
        public bool WarnMergeWithChangedItems;
        public bool NewMergetoolEnabled;
        public int BrExExpandedOptionsPanels;
        public bool UseLegacyHistoryView;
        public bool ShowEmptyCommentWarning;
        public bool ShowEmptyShelveCommentWarning;
        public double ZoomLevel;
        public int EditorOptionsTabSize;
        public bool EditorOptionsConvertTabsToSpaces;
        public bool EditorOptionsShowWhiteSpaces;
        public bool EditorOptionsShowEOL;
        /// <summary>
        /// Column positions for the editor. Load replaces this with the list parsed by
        /// ColumnGuidesConverter, and Save joins it back into comma-separated text.
        /// </summary>
        public IEnumerable<int> EditorOptionsColumnGuides;
        public bool ShowDeletedRepositories;
        public bool ShowEmbeddedShelveDiffs;
        public bool ShowShelvesView;
        /// <summary>
        /// Persisted as the enum member name and parsed back case-insensitively. It defaults to Ask
        /// when the file has no entry.
        /// </summary>
        public ShelveOperation.UndoBehavior ShelvingUndoBehavior;

        /// <summary>
        /// Entry point for reading preferences. It builds the full object via LoadConfigData and
        /// then logs it through LogData, which does nothing unless debug logging is enabled.
        /// </summary>
        public static PlasticGuiConfigData Load(string configFile)
        {
            mLog.Debug("Loading gui client configuration");

            PlasticGuiConfigData result = LoadConfigData(configFile);

            LogData("Load", configFile, result);
            return result;
        }

        /// <summary>
        /// Builds a fresh instance on every call, including a new empty column-guide list, so two
        /// default objects never share a list. LoadConfigData starts from this object and
        /// overwrites only what the file or migration supplies. Missing keys therefore keep exactly
        /// these values, except for the migrated preferences, which are always replaced.
        /// </summary>
        public static PlasticGuiConfigData GetDefaultPlasticGuiConfigData()
        {
            return new PlasticGuiConfigData()
            {
                DefaultCloudServer = string.Empty,
                CurrentWorkspace = string.Empty,
                DefaultWorkspaceRoot = GetStandardWorkspaceRoot(),
                LastUsedRepository = string.Empty,
                LastUsedRepServer = string.Empty,
                CommitCalculateManuallyMoved = true,
                AllowedChangesPerUnit = 0.1,
                CommitMovedBinOnlySameExtension = true,
                CommitMovedTxtOnlySameExtension = false,
                CommitShowChanged = true,
                CommitShowCheckouts = true,
                CommitShowDeleted = true,
                CommitShowPrivates = true,
                CommitAutoRefresh = true,
                CommitAlwaysSelectPrivateFiles = false,
                CommitUseChangeLists = false,
                ShowHiddenChangedItems = false,
                ShowIgnoredItems = false,
                ShowCloakedItems = false,
                CommentsHistorySize = DEFAULT_COMMENT_HISTORY_SIZE,
                HeaderCommentMode = string.Empty,
                HeaderCommentStr = string.Empty,
                AnnotateMetadataFields = (int)GetDefaultAnnotateMetadataFields(),
                AnnotateBranchNameMode = (int)GetDefaultAnnotateBranchNameMode(),
                RecentWorkspacesCount = DEFAULT_RECENT_WORKSPACES_COUNT,
                WorkspaceExplorerAutoRefresh = true,
                DisableAllHelp = false,
                SignInSsoEnabled = false,
                ShouldShowLaunchPlasticOrGluonWindow = true,
                ComparisonMethod = DEFAULT_COMPARISON_METHOD,
                ResultEncoding = string.Empty,
                Encoding = string.Empty,
                TextEditorFontFamily = string.Empty,
                MergeResolutionType = DEFAULT_MERGE_RESOLUTION_TYPE,
                CloseMergeAndOpenPendingChanges = true,
                ErrorPendingChangesOnSwitch = true,
                WarnMergeWithChangedItems = false,
                NewMergetoolEnabled = true,
                BrExExpandedOptionsPanels = 0,
                UseLegacyHistoryView = false,
                ShowEmptyCommentWarning = true,
                ShowEmptyShelveCommentWarning = true,
                ZoomLevel = 1.0,
                EditorOptionsTabSize = DEFAULT_TAB_SIZE,
                EditorOptionsConvertTabsToSpaces = DEFAULT_COVERT_TABS_TO_SPACES,
                EditorOptionsShowWhiteSpaces = DEFAULT_SHOW_WHITESPACES,
                EditorOptionsShowEOL = DEFAULT_SHOW_EOL,
                EditorOptionsColumnGuides = new List<int>(),
                ShowDeletedRepositories = false,
                ShowEmbeddedShelveDiffs = true,
                ShelvingUndoBehavior = PlasticGui.WorkspaceWindow.PendingChanges.ShelveOperation.UndoBehavior.Ask,
                ShowShelvesView = true
            };
        }

        /// <summary>
        /// Writes every preference in data to configFile without modifying data. The entries are
        /// set first and ConfigurationManager.Save is called last, after logging, so the save
        /// covers all the new values.
        /// </summary>
        public static void Save(string configFile, PlasticGuiConfigData data)
        {
            LogData("Save", configFile, data);
            SaveConfigData(configFile, data);
            ConfigurationManager.Save(configFile);
        }

        static AnnotateBranchNameMode GetDefaultAnnotateBranchNameMode()
        {
            return Codice.CM.Client.Gui.AnnotateBranchNameMode.Name;
        }

        /// <summary>
        /// Combines the platform home path with the "wkspaces" directory name. Both the default
        /// object and the DefaultWorkspaceRoot getter use this as the fallback root.
        /// </summary>
        static string GetStandardWorkspaceRoot()
        {
            return Path.Combine(Platform.GetHomePath(), WORKSPACES_DIR_NAME);
        }

        static AnnotateFields GetDefaultAnnotateMetadataFields()
        {
            return AnnotateFields.Author | AnnotateFields.Changeset | AnnotateFields.Branch | AnnotateFields.Date | AnnotateFields.LineAge;
        }

        /// <summary>
        /// Overlays file entries onto the defaults. Plain preferences change only when
        /// HasEntryDefined reports the key, so a missing key keeps its default. Preferences loaded
        /// through LoadOrMigratePreference are always reassigned: from the file when the key
        /// exists, otherwise from the older GUI client configuration. The order of the assignments
        /// does not matter, because each one targets a different field.
        /// </summary>
        static PlasticGuiConfigData LoadConfigData(string filename)
        {
            PlasticGuiConfigData result = GetDefaultPlasticGuiConfigData();

            // The stored organization value goes through a compatibility conversion. A value
            // without a usable '@' may trigger a call through CmConnection to fetch the default
            // cloud alias.
            if (ConfigurationManager.HasEntryDefined(filename, CLOUD_ORGANIZATION_KEY))
            {
                result.DefaultCloudServer = GetDefaultCloudServerBackwardsCompatibility(
                    ConfigurationManager.GetEntry(filename, CLOUD_ORGANIZATION_KEY));
            }

            if (ConfigurationManager.HasEntryDefined(filename, CURRENT_WORKSPACE_KEY))
                result.CurrentWorkspace = ConfigurationManager.GetEntry(filename, CURRENT_WORKSPACE_KEY);

            // Assigning through the property means an empty stored entry still reads back as the
            // standard workspace root.
            if (ConfigurationManager.HasEntryDefined(filename, DEFAULT_WORKSPACE_ROOT_KEY))
                result.DefaultWorkspaceRoot = ConfigurationManager.GetEntry(filename, DEFAULT_WORKSPACE_ROOT_KEY);

            if (ConfigurationManager.HasEntryDefined(filename, LAST_USED_REPOSITORY_KEY))
                result.LastUsedRepository = ConfigurationManager.GetEntry(filename, LAST_USED_REPOSITORY_KEY);

            if (ConfigurationManager.HasEntryDefined(filename, LAST_USED_REP_SERVER_KEY))
                result.LastUsedRepServer = ConfigurationManager.GetEntry(filename, LAST_USED_REP_SERVER_KEY);

            if (ConfigurationManager.HasEntryDefined(filename, COMMIT_CALCULATE_MANUALLY_MOVED_KEY))
                result.CommitCalculateManuallyMoved = ConfigurationManager.GetBool(filename, COMMIT_CALCULATE_MANUALLY_MOVED_KEY);

            // Reads the key "AllowedChangesPerUnit". The default of 0.1 survives only when the key
            // is missing.
            if (ConfigurationManager.HasEntryDefined(filename, COMMIT_MOVED_ALLOWED_CHANGES_PER_UNIT))
                result.AllowedChangesPerUnit = ConfigurationManager.GetDouble(filename, COMMIT_MOVED_ALLOWED_CHANGES_PER_UNIT);
            if (ConfigurationManager.HasEntryDefined(filename, COMMIT_MOVED_BIN_ONLY_SAME_EXTENSION_KEY))
                result.CommitMovedBinOnlySameExtension = ConfigurationManager.GetBool(filename, COMMIT_MOVED_BIN_ONLY_SAME_EXTENSION_KEY);

            if (ConfigurationManager.HasEntryDefined(filename, COMMIT_MOVED_TXT_ONLY_SAME_EXTENSION_KEY))
                result.CommitMovedTxtOnlySameExtension = ConfigurationManager.GetBool(filename, COMMIT_MOVED_TXT_ONLY_SAME_EXTENSION_KEY);

            if (ConfigurationManager.HasEntryDefined(filename, COMMIT_SHOW_CHANGED_KEY))
                result.CommitShowChanged = ConfigurationManager.GetBool(filename, COMMIT_SHOW_CHANGED_KEY);

            if (ConfigurationManager.HasEntryDefined(filename, COMMIT_SHOW_CHECKOUTS_KEY))
                result.CommitShowCheckouts = ConfigurationManager.GetBool(filename, COMMIT_SHOW_CHECKOUTS_KEY);

            if (ConfigurationManager.HasEntryDefined(filename, COMMIT_SHOW_DELETE_KEY))
                result.CommitShowDeleted = ConfigurationManager.GetBool(filename, COMMIT_SHOW_DELETE_KEY);

            if (ConfigurationManager.HasEntryDefined(filename, COMMIT_SHOW_PRIVATES_KEY))
                result.CommitShowPrivates = ConfigurationManager.GetBool(filename, COMMIT_SHOW_PRIVATES_KEY);

            if (ConfigurationManager.HasEntryDefined(filename, COMMIT_AUTO_REFRESH))
                result.CommitAutoRefresh = ConfigurationManager.GetBool(filename, COMMIT_AUTO_REFRESH);

            if (ConfigurationManager.HasEntryDefined(filename, COMMIT_ALWAYS_SELECT_PRIVATE_FILES))
                result.CommitAlwaysSelectPrivateFiles = ConfigurationManager.GetBool(filename, COMMIT_ALWAYS_SELECT_PRIVATE_FILES);

            if (ConfigurationManager.HasEntryDefined(filename, COMMIT_USE_CHANGELISTS))
                result.CommitUseChangeLists = ConfigurationManager.GetBool(filename, COMMIT_USE_CHANGELISTS);

            if (ConfigurationManager.HasEntryDefined(filename, SHOW_HIDDEN_CHANGED_ITEMS_KEY))
                result.ShowHiddenChangedItems = ConfigurationManager.GetBool(filename, SHOW_HIDDEN_CHANGED_ITEMS_KEY);

            if (ConfigurationManager.HasEntryDefined(filename, SHOW_IGNORED_ITEMS_KEY))
                result.ShowIgnoredItems = ConfigurationManager.GetBool(filename, SHOW_IGNORED_ITEMS_KEY);

            if (ConfigurationManager.HasEntryDefined(filename, SHOW_CLOAKED_ITEMS_KEY))
                result.ShowCloakedItems = ConfigurationManager.GetBool(filename, SHOW_CLOAKED_ITEMS_KEY);

            if (ConfigurationManager.HasEntryDefined(filename, COMMENTS_HISTORY_SIZE))
                result.CommentsHistorySize = ConfigurationManager.GetInt(filename, COMMENTS_HISTORY_SIZE);

            // Header comment settings are migrated. When the key is absent, the value comes from
            // the older GuiClientConfigData rather than the string.Empty default set above.
            result.HeaderCommentMode = LoadOrMigratePreference(filename,
                HEADER_COMMENT_MODE,
                () => ConfigurationManager.GetEntry(filename, (HEADER_COMMENT_MODE)),
                () => GetGuiClientConfigData().HeaderCommentMode);
            
            result.HeaderCommentStr = LoadOrMigratePreference(filename,
                HEADER_COMMENT_STRING,
                () => ConfigurationManager.GetEntry(filename, (HEADER_COMMENT_STRING)),
                () => GetGuiClientConfigData().HeaderCommentStr);

            if (ConfigurationManager.HasEntryDefined(filename, ANNOTATE_METADATA_FIELDS))
                result.AnnotateMetadataFields = ConfigurationManager.GetInt(filename, ANNOTATE_METADATA_FIELDS);

            if (ConfigurationManager.HasEntryDefined(filename, ANNOTATE_BRANCH_NAME_MODE))
                result.AnnotateBranchNameMode = ConfigurationManager.GetInt(filename, ANNOTATE_BRANCH_NAME_MODE);

            // The default of 7 from GetDefaultPlasticGuiConfigData is always overwritten here. It
            // is replaced either by the file value or by the migrated RecentWorkspacesCount.
            result.RecentWorkspacesCount = LoadOrMigratePreference(filename,
                RECENT_WORKSPACES_COUNT,
                () => ConfigurationManager.GetInt(filename, (RECENT_WORKSPACES_COUNT)),
                () => GetGuiClientConfigData().RecentWorkspacesCount);

            if (ConfigurationManager.HasEntryDefined(filename, WORKSPACE_EXPLORER_AUTO_REFRESH))
                result.WorkspaceExplorerAutoRefresh = ConfigurationManager.GetBool(filename, WORKSPACE_EXPLORER_AUTO_REFRESH);

            if (ConfigurationManager.HasEntryDefined(filename, DISABLE_ALL_HELP))
                result.DisableAllHelp = ConfigurationManager.GetBool(filename, DISABLE_ALL_HELP);

            if (ConfigurationManager.HasEntryDefined(filename, SIGN_IN_SSO_ENABLED))
                result.SignInSsoEnabled = ConfigurationManager.GetBool(filename, SIGN_IN_SSO_ENABLED);

            if (ConfigurationManager.HasEntryDefined(filename, SHOULD_SHOW_LAUNCH_PLASTIC_OR_GLUON_WINDOW))
                result.ShouldShowLaunchPlasticOrGluonWindow = ConfigurationManager.GetBool(filename, SHOULD_SHOW_LAUNCH_PLASTIC_OR_GLUON_WINDOW);

            if (ConfigurationManager.HasEntryDefined(filename, NEW_MERGETOOL_ENABLED))
                result.NewMergetoolEnabled = ConfigurationManager.GetBool(filename, NEW_MERGETOOL_ENABLED);

            if (ConfigurationManager.HasEntryDefined(filename, BREX_EXPANDED_OPTIONS_PANELS))
                result.BrExExpandedOptionsPanels = ConfigurationManager.GetInt(filename, BREX_EXPANDED_OPTIONS_PANELS);

            if (ConfigurationManager.HasEntryDefined(filename, USE_LEGACY_HISTORY_VIEW))
                result.UseLegacyHistoryView = ConfigurationManager.GetBool(filename, USE_LEGACY_HISTORY_VIEW);

            if (ConfigurationManager.HasEntryDefined(filename, ZOOM_LEVEL))
                result.ZoomLevel = ConfigurationManager.GetDouble(filename, ZOOM_LEVEL);

            if (ConfigurationManager.HasEntryDefined(filename, SHOW_DELETED_REPOSITORIES))
                result.ShowDeletedRepositories = ConfigurationManager.GetBool(filename, SHOW_DELETED_REPOSITORIES);

            if (ConfigurationManager.HasEntryDefined(filename, SHOW_EMBEDDED_SHELVE_DIFFS))
                result.ShowEmbeddedShelveDiffs = ConfigurationManager.GetBool(filename, SHOW_EMBEDDED_SHELVE_DIFFS);

            if (ConfigurationManager.HasEntryDefined(filename, SHOW_SHELVES_VIEW))
                result.ShowShelvesView = ConfigurationManager.GetBool(filename, SHOW_SHELVES_VIEW);

            // Only the commit empty-comment warning is migrated from the older configuration. The
            // shelve warning just below keeps its default of true when its key is missing.
            result.ShowEmptyCommentWarning = LoadOrMigratePreference(filename, 
                SHOW_EMPTY_COMMENT_WARNING,
                () => ConfigurationManager.GetBool(filename, (SHOW_EMPTY_COMMENT_WARNING)),
                () => GetGuiClientConfigData().ShowEmptyCommentWarning);

            if (ConfigurationManager.HasEntryDefined(filename, SHOW_EMPTY_SHELVE_COMMENT_WARNING))
                result.ShowEmptyShelveCommentWarning = ConfigurationManager.GetBool(filename, SHOW_EMPTY_SHELVE_COMMENT_WARNING);

            result.ComparisonMethod = LoadOrMigratePreference(filename,
                COMPARISON_METHOD,
                () => ConfigurationManager.GetEntry(filename, (COMPARISON_METHOD)),
                () => GetGuiClientConfigData().ComparisonMethod);

            result.ResultEncoding = LoadOrMigratePreference(filename,
                RESULT_ENCODING,
                () => ConfigurationManager.GetEntry(filename, (RESULT_ENCODING)),
                () => GetGuiClientConfigData().ResultEncoding);
            
            result.Encoding = LoadOrMigratePreference(filename,
                ENCODING,
                () => ConfigurationManager.GetEntry(filename, (ENCODING)),
                () => GetGuiClientConfigData().Encoding);
            
            // There is no migration source for the font family. When the key is missing, the
            // fallback lambda returns string.Empty, the same value as the default.
            result.TextEditorFontFamily = LoadOrMigratePreference(filename,
                TEXT_EDITOR_FONT_FAMILY,
                () => ConfigurationManager.GetEntry(filename, (TEXT_EDITOR_FONT_FAMILY)),
                () => string.Empty);

            result.MergeResolutionType = LoadOrMigratePreference(filename,
                MERGE_RESOLUTION_TYPE,
                () => ConfigurationManager.GetEntry(filename, (MERGE_RESOLUTION_TYPE)),
                () => GetGuiClientConfigData().MergeResolutionType);

            // The field name differs from the stored key. This field reads
            // "CloseViewAndShowPendingChangesAfterMerge" and, when that key is missing, falls back
            // to the older configuration's CloseViewAndShowPendingChangesAfterMerge.
            result.CloseMergeAndOpenPendingChanges = LoadOrMigratePreference(filename,
                CLOSE_VIEW_SHOW_PENDING_CHANGES_AFTER_MERGE,
                () => ConfigurationManager.GetBool(filename, (CLOSE_VIEW_SHOW_PENDING_CHANGES_AFTER_MERGE)),
                () => GetGuiClientConfigData().CloseViewAndShowPendingChangesAfterMerge);

            result.ErrorPendingChangesOnSwitch = LoadOrMigratePreference(filename,
                ERROR_PENDING_CHANGES_ON_SWITCH,
                () => ConfigurationManager.GetBool(filename, (ERROR_PENDING_CHANGES_ON_SWITCH)),
                () => GetGuiClientConfigData().ErrorPendingChangesOnSwitch);

            result.WarnMergeWithChangedItems = LoadOrMigratePreference(filename,
                WARN_MERGE_WITH_CHANGED_ITEMS,
                () => ConfigurationManager.GetBool(filename, (WARN_MERGE_WITH_CHANGED_ITEMS)),
                () => GetGuiClientConfigData().WarnMergeWithChangedItems);

            // Editor option keys are lowercase strings such as "converttabstospaces". They must
            // match exactly what SaveConfigData writes, or saved values will not be found on the
            // next load.
            if (ConfigurationManager.HasEntryDefined(filename, EDITOR_OPTIONS_CONVERT_TABS_TO_SPACES))
                result.EditorOptionsConvertTabsToSpaces = ConfigurationManager.GetBool(
                    filename, EDITOR_OPTIONS_CONVERT_TABS_TO_SPACES);

            if (ConfigurationManager.HasEntryDefined(filename, EDITOR_OPTIONS_SHOW_WHITESPACES))
                result.EditorOptionsShowWhiteSpaces = ConfigurationManager.GetBool(
                    filename, EDITOR_OPTIONS_SHOW_WHITESPACES);

            if (ConfigurationManager.HasEntryDefined(filename, EDITOR_OPTIONS_SHOW_EOL))
                result.EditorOptionsShowEOL = ConfigurationManager.GetBool(
                    filename, EDITOR_OPTIONS_SHOW_EOL);

            if (ConfigurationManager.HasEntryDefined(filename, EDITOR_OPTIONS_TAB_SIZE))
                result.EditorOptionsTabSize = ConfigurationManager.GetInt(
                    filename, EDITOR_OPTIONS_TAB_SIZE);

            // Unparseable parts of the stored list are dropped silently by FromString. For
            // example, "80,abc,120" loads as [80, 120].
            if (ConfigurationManager.HasEntryDefined(filename, EDITOR_OPTIONS_COLUMN_GUIDES))
                result.EditorOptionsColumnGuides = ColumnGuidesConverter.FromString(
                    ConfigurationManager.GetEntry(filename, EDITOR_OPTIONS_COLUMN_GUIDES));

            // Enum.Parse with ignoreCase true accepts "ask" as well as "Ask". Text that names no
            // member throws ArgumentException, which propagates out of Load.
            if (ConfigurationManager.HasEntryDefined(filename, SHELVING_UNDO_BEHAVIOR))
                result.ShelvingUndoBehavior = (ShelveOperation.UndoBehavior)Enum.Parse(
                    typeof(ShelveOperation.UndoBehavior),
                    ConfigurationManager.GetEntry(filename, SHELVING_UNDO_BEHAVIOR), true);

            return result;
        }

        static string GetDefaultCloudServerBackwardsCompatibility(string defaultCloudServer)
        {
            if (defaultCloudServer.IndexOf('@') > 0)
                return defaultCloudServer;

            return CloudServer.BuildFullyQualifiedName(
                defaultCloudServer,
                CmConnection.Get().GetWebRestApiInstance().GetDefaultCloudAlias());
        }

        /// <summary>
        /// Writes every field unconditionally, including values equal to their defaults. Each key
        /// here must match the key read in LoadConfigData. Booleans go through GetBoolStr, and
        /// numbers use ToString, so they round-trip through GetInt and GetDouble.
        /// </summary>
        static void SaveConfigData(string configFile, PlasticGuiConfigData data)
        {
            ConfigurationManager.SetEntry(configFile, CLOUD_ORGANIZATION_KEY, data.DefaultCloudServer);
            ConfigurationManager.SetEntry(configFile, CURRENT_WORKSPACE_KEY, data.CurrentWorkspace);
            // Reads through the DefaultWorkspaceRoot getter, so an empty root is saved as the
            // computed standard path rather than as an empty string.
            ConfigurationManager.SetEntry(configFile, DEFAULT_WORKSPACE_ROOT_KEY, data.DefaultWorkspaceRoot);
            ConfigurationManager.SetEntry(configFile, LAST_USED_REPOSITORY_KEY, data.LastUsedRepository);
            ConfigurationManager.SetEntry(configFile, LAST_USED_REP_SERVER_KEY, data.LastUsedRepServer);
            ConfigurationManager.SetEntry(configFile, COMMIT_MOVED_ALLOWED_CHANGES_PER_UNIT, data.AllowedChangesPerUnit.ToString());
            ConfigurationManager.SetEntry(configFile, COMMIT_CALCULATE_MANUALLY_MOVED_KEY, GetBoolStr(data.CommitCalculateManuallyMoved));
            ConfigurationManager.SetEntry(configFile, COMMIT_MOVED_BIN_ONLY_SAME_EXTENSION_KEY, GetBoolStr(data.CommitMovedBinOnlySameExtension));
            ConfigurationManager.SetEntry(configFile, COMMIT_MOVED_TXT_ONLY_SAME_EXTENSION_KEY, GetBoolStr(data.CommitMovedTxtOnlySameExtension));
            ConfigurationManager.SetEntry(configFile, COMMIT_SHOW_CHANGED_KEY, GetBoolStr(data.CommitShowChanged));
            ConfigurationManager.SetEntry(configFile, COMMIT_SHOW_CHECKOUTS_KEY, GetBoolStr(data.CommitShowCheckouts));
            ConfigurationManager.SetEntry(configFile, COMMIT_SHOW_DELETE_KEY, GetBoolStr(data.CommitShowDeleted));
            ConfigurationManager.SetEntry(configFile, COMMIT_SHOW_PRIVATES_KEY, GetBoolStr(data.CommitShowPrivates));
            ConfigurationManager.SetEntry(configFile, COMMIT_AUTO_REFRESH, GetBoolStr(data.CommitAutoRefresh));
            ConfigurationManager.SetEntry(configFile, COMMIT_ALWAYS_SELECT_PRIVATE_FILES, GetBoolStr(data.CommitAlwaysSelectPrivateFiles));
            ConfigurationManager.SetEntry(configFile, COMMIT_USE_CHANGELISTS, GetBoolStr(data.CommitUseChangeLists));
            ConfigurationManager.SetEntry(configFile, SHOW_HIDDEN_CHANGED_ITEMS_KEY, GetBoolStr(data.ShowHiddenChangedItems));
            ConfigurationManager.SetEntry(configFile, SHOW_IGNORED_ITEMS_KEY, GetBoolStr(data.ShowIgnoredItems));
            ConfigurationManager.SetEntry(configFile, SHOW_CLOAKED_ITEMS_KEY, GetBoolStr(data.ShowCloakedItems));
            ConfigurationManager.SetEntry(configFile, COMMENTS_HISTORY_SIZE, data.CommentsHistorySize.ToString());
            ConfigurationManager.SetEntry(configFile, HEADER_COMMENT_MODE, data.HeaderCommentMode);
            ConfigurationManager.SetEntry(configFile, HEADER_COMMENT_STRING, data.HeaderCommentStr);
            // The annotate settings are written as integers, matching the GetInt calls in
            // LoadConfigData rather than enum names.
            ConfigurationManager.SetEntry(configFile, ANNOTATE_METADATA_FIELDS, data.AnnotateMetadataFields.ToString());
            ConfigurationManager.SetEntry(configFile, ANNOTATE_BRANCH_NAME_MODE, data.AnnotateBranchNameMode.ToString());
            ConfigurationManager.SetEntry(configFile, RECENT_WORKSPACES_COUNT, data.RecentWorkspacesCount.ToString());
            // bool.ToString() yields the same "True"/"False" text as GetBoolStr, so this entry
            // round-trips through GetBool like the others.
            ConfigurationManager.SetEntry(configFile, DISABLE_ALL_HELP, data.DisableAllHelp.ToString());
            ConfigurationManager.SetEntry(configFile, SHOULD_SHOW_LAUNCH_PLASTIC_OR_GLUON_WINDOW, GetBoolStr(data.ShouldShowLaunchPlasticOrGluonWindow));
            ConfigurationManager.SetEntry(configFile, COMPARISON_METHOD, data.ComparisonMethod);
            ConfigurationManager.SetEntry(configFile, RESULT_ENCODING, data.ResultEncoding);
            ConfigurationManager.SetEntry(configFile, ENCODING, data.Encoding);
            ConfigurationManager.SetEntry(configFile, TEXT_EDITOR_FONT_FAMILY, data.TextEditorFontFamily);
            ConfigurationManager.SetEntry(configFile, MERGE_RESOLUTION_TYPE, data.MergeResolutionType);
            ConfigurationManager.SetEntry(configFile, CLOSE_VIEW_SHOW_PENDING_CHANGES_AFTER_MERGE, GetBoolStr(data.CloseMergeAndOpenPendingChanges));
            ConfigurationManager.SetEntry(configFile, ERROR_PENDING_CHANGES_ON_SWITCH, GetBoolStr(data.ErrorPendingChangesOnSwitch));
            ConfigurationManager.SetEntry(configFile, WARN_MERGE_WITH_CHANGED_ITEMS, GetBoolStr(data.WarnMergeWithChangedItems));
            ConfigurationManager.SetEntry(configFile, NEW_MERGETOOL_ENABLED, GetBoolStr(data.NewMergetoolEnabled));
            ConfigurationManager.SetEntry(configFile, BREX_EXPANDED_OPTIONS_PANELS, data.BrExExpandedOptionsPanels.ToString());
            ConfigurationManager.SetEntry(configFile, USE_LEGACY_HISTORY_VIEW, GetBoolStr(data.UseLegacyHistoryView));
            ConfigurationManager.SetEntry(configFile, SHOW_EMPTY_COMMENT_WARNING, GetBoolStr(data.ShowEmptyCommentWarning));
            ConfigurationManager.SetEntry(configFile, SHOW_EMPTY_SHELVE_COMMENT_WARNING, GetBoolStr(data.ShowEmptyShelveCommentWarning));
            ConfigurationManager.SetEntry(configFile, ZOOM_LEVEL, data.ZoomLevel.ToString());
            ConfigurationManager.SetEntry(configFile, EDITOR_OPTIONS_CONVERT_TABS_TO_SPACES,
                data.EditorOptionsConvertTabsToSpaces.ToString());
            ConfigurationManager.SetEntry(configFile, EDITOR_OPTIONS_SHOW_WHITESPACES,
                data.EditorOptionsShowWhiteSpaces.ToString());
            ConfigurationManager.SetEntry(configFile, EDITOR_OPTIONS_SHOW_EOL,
                data.EditorOptionsShowEOL.ToString());
            ConfigurationManager.SetEntry(configFile, EDITOR_OPTIONS_TAB_SIZE,
                data.EditorOptionsTabSize.ToString());
            // Joins the guides with commas, for example [80, 120] becomes "80,120". A null list is
            // written as an empty string, which loads back as an empty list.
            ConfigurationManager.SetEntry(configFile, EDITOR_OPTIONS_COLUMN_GUIDES,
                ColumnGuidesConverter.ToString(data.EditorOptionsColumnGuides));
            ConfigurationManager.SetEntry(configFile, SHOW_DELETED_REPOSITORIES, GetBoolStr(data.ShowDeletedRepositories));
            ConfigurationManager.SetEntry(configFile, SHOW_EMBEDDED_SHELVE_DIFFS, GetBoolStr(data.ShowEmbeddedShelveDiffs));
            // Written as the enum member name, for example "Ask", which the case-insensitive
            // Enum.Parse in LoadConfigData reads back.
            ConfigurationManager.SetEntry(configFile, SHELVING_UNDO_BEHAVIOR, data.ShelvingUndoBehavior.ToString());
            ConfigurationManager.SetEntry(configFile, SHOW_SHELVES_VIEW, GetBoolStr(data.ShowShelvesView));
        }

        /// <summary>
        /// Logs the action name, the file, and the location, workspace, commit-view and
        /// comment-history preferences as key/value pairs.
        /// </summary>
        static void LogData(string action, string fileName, PlasticGuiConfigData data)
        {
            // Returns early when debug logging is off. This skips the string conversions done by
            // the LogPreference calls below.
            if (!mLog.IsDebugEnabled())
                return;

            mLog.DebugFormat("Action: {0}, File: {1}", action, fileName);
            mLog.Debug("GuiClientConfigData:");
            LogPreference(CLOUD_ORGANIZATION_KEY, data.DefaultCloudServer);
            LogPreference(CURRENT_WORKSPACE_KEY, data.CurrentWorkspace);
            LogPreference(DEFAULT_WORKSPACE_ROOT_KEY, data.DefaultWorkspaceRoot);
            LogPreference(LAST_USED_REPOSITORY_KEY, data.LastUsedRepository);
            LogPreference(LAST_USED_REP_SERVER_KEY, data.LastUsedRepServer);
            LogPreference(COMMIT_CALCULATE_MANUALLY_MOVED_KEY, data.CommitCalculateManuallyMoved);
            LogPreference(COMMIT_MOVED_BIN_ONLY_SAME_EXTENSION_KEY, data.CommitMovedBinOnlySameExtension);
            LogPreference(COMMIT_MOVED_TXT_ONLY_SAME_EXTENSION_KEY, data.CommitMovedTxtOnlySameExtension);
            LogPreference(COMMIT_SHOW_CHANGED_KEY, data.CommitShowChanged);
            LogPreference(COMMIT_SHOW_CHECKOUTS_KEY, data.CommitShowCheckouts);
            LogPreference(COMMIT_SHOW_DELETE_KEY, data.CommitShowDeleted);
            LogPreference(COMMIT_SHOW_PRIVATES_KEY, data.CommitShowPrivates);
            LogPreference(SHOW_HIDDEN_CHANGED_ITEMS_KEY, data.ShowHiddenChangedItems);
            LogPreference(SHOW_IGNORED_ITEMS_KEY, data.ShowIgnoredItems);
            LogPreference(SHOW_CLOAKED_ITEMS_KEY, data.ShowCloakedItems);
            LogPreference(COMMENTS_HISTORY_SIZE, data.CommentsHistorySize.ToString());
        }

        /// <summary>
        /// Bool overload that formats the value with bool.ToString() and delegates to the string
        /// overload, so every line has the same "key -&gt; value" shape.
        /// </summary>
        static void LogPreference(string key, bool value)
        {
            LogPreference(key, value.ToString());
        }

        static void LogPreference(string key, string value)
        {
            mLog.DebugFormat("{0} -> {1}", key, value);
        }

        /// <summary>
        /// Convert.ToString(bool) returns "True" or "False". This is the boolean text format
        /// written for most flags in SaveConfigData.
        /// </summary>
        static string GetBoolStr(bool flag)
        {
            return Convert.ToString(flag);
        }

        /// <summary>
        /// Both values are passed as delegates, so only one of them runs. The file value is read
        /// when the key is defined; otherwise the migration delegate runs. This means
        /// guiclient.conf is consulted only for keys missing from this file. For example, with
        /// "ComparisonMethod" present in the file, GetGuiClientConfigData is never called for that
        /// preference.
        /// </summary>
        static T LoadOrMigratePreference<T>(string fileName, string preferenceName,
            Func<T> getPreferenceValue, Func<T> getMigratedPreferenceValue)
        {
            if (ConfigurationManager.HasEntryDefined(fileName, preferenceName))
            {
                return getPreferenceValue();
            }

            return getMigratedPreferenceValue();
        }

        /// <summary>
        /// Uses the loaded GuiClientConfig configuration only when guiclient.conf exists at the
        /// configured path. Otherwise it returns a new GuiClientConfigData, whose own defaults then
        /// become the migrated values. It is called once for each migrated preference missing from
        /// the file.
        /// </summary>
        static GuiClientConfigData GetGuiClientConfigData()
        {
            if (File.Exists(ConfigFileLocation.GetConfigFilePath("guiclient.conf")))
                return GuiClientConfig.Get().Configuration;

            return new GuiClientConfigData();
        }

        /// <summary>
        /// Converts column guides between the comma-separated text stored in the file and a list of
        /// integers.
        /// </summary>
        static class ColumnGuidesConverter
        {
            /// <summary>
            /// Null or empty input yields an empty list. Otherwise the text is split on commas,
            /// empty segments are removed, and each remaining part is kept only if int.TryParse
            /// succeeds. For example, "80,,120,x" gives [80, 120], and " 100" parses because
            /// TryParse allows surrounding whitespace by default.
            /// </summary>
            internal static List<int> FromString(string columnGuides)
            {
                List<int> result = new List<int>();

                if (string.IsNullOrEmpty(columnGuides))
                    return result;

                string[] columns = columnGuides.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (string column in columns)
                {
                    int columnNumber;
                    if (int.TryParse(column, out columnNumber))
                        result.Add(columnNumber);
                }

                return result;
            }

            /// <summary>
            /// A null sequence returns string.Empty. Otherwise each integer is formatted and the
            /// results are joined with commas, producing text that FromString parses back to the
            /// same values.
            /// </summary>
            internal static string ToString(IEnumerable<int> columnGuides)
            {
                if (columnGuides == null)
                    return string.Empty;

                return string.Join(",", columnGuides.Select <int, String>(c => c.ToString()).ToArray());
            }
        }

        /// <summary>
        /// Logger shared by the static load, save and logging helpers. It is registered under the
        /// name "GuiClientConfigData".
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("GuiClientConfigData");

        /// <summary>
        /// Keys under which each preference is stored in the configuration file. Changing a key's
        /// text means existing entries are no longer found, so those preferences fall back to
        /// defaults or migration. Some keys differ from their field names, for example
        /// "CommitSelectPrivateFiles" and "ShowShowLaunchPlasticOrGluonWindow".
        /// </summary>
        const string CLOUD_ORGANIZATION_KEY = "CloudOrganization";
        const string CURRENT_WORKSPACE_KEY = "CurrentWorkspace";
        const string DEFAULT_WORKSPACE_ROOT_KEY = "DefaultWorkspaceRoot";
        const string LAST_USED_REPOSITORY_KEY = "LastUsedRepository";
        const string LAST_USED_REP_SERVER_KEY = "LastUsedRepServer";
        const string COMMIT_CALCULATE_MANUALLY_MOVED_KEY = "CommitCalculateManuallyMoved";
        const string COMMIT_MOVED_ALLOWED_CHANGES_PER_UNIT = "AllowedChangesPerUnit";
        const string COMMIT_MOVED_BIN_ONLY_SAME_EXTENSION_KEY = "CommitMovedBinOnlySameExtension";
        const string COMMIT_MOVED_TXT_ONLY_SAME_EXTENSION_KEY = "CommitMovedTxtOnlySameExtension";
        const string COMMIT_SHOW_CHANGED_KEY = "CommitShowChanged";
        const string COMMIT_SHOW_CHECKOUTS_KEY = "CommitShowCheckouts";
        const string COMMIT_SHOW_DELETE_KEY = "CommitShowDeleted";
        const string COMMIT_SHOW_PRIVATES_KEY = "CommitShowPrivates";
        const string COMMIT_AUTO_REFRESH = "CommitAutoRefresh";
        const string COMMIT_ALWAYS_SELECT_PRIVATE_FILES = "CommitSelectPrivateFiles";
        const string SHOW_HIDDEN_CHANGED_ITEMS_KEY = "ShowHiddenChangedItems";
        const string SHOW_IGNORED_ITEMS_KEY = "ShowIgnoredItems";
        const string SHOW_CLOAKED_ITEMS_KEY = "ShowCloakedItems";
        const string COMMENTS_HISTORY_SIZE = "CommentsHistorySize";
        const string HEADER_COMMENT_MODE = "HeaderCommentMode";
        const string HEADER_COMMENT_STRING = "HeaderCommentString";
        const string ANNOTATE_METADATA_FIELDS= "AnnotateMetadataFields";
        const string ANNOTATE_BRANCH_NAME_MODE = "AnnotateBranchNameMode";
        const string RECENT_WORKSPACES_COUNT = "RecentWorkspacesCount";
        const string WORKSPACE_EXPLORER_AUTO_REFRESH = "WorkspaceExplorerAutoRefresh";
        /// <summary>
        /// Directory name used by GetStandardWorkspaceRoot. It is not a configuration key.
        /// </summary>
        const string WORKSPACES_DIR_NAME = "wkspaces";
        const string DISABLE_ALL_HELP = "DisableAllHelp";
        const string SIGN_IN_SSO_ENABLED = "SignInSsoEnabled";
        const string SHOULD_SHOW_LAUNCH_PLASTIC_OR_GLUON_WINDOW = "ShowShowLaunchPlasticOrGluonWindow";
        const string COMMIT_USE_CHANGELISTS = "CommitUseChangeLists";
        const string COMPARISON_METHOD = "ComparisonMethod";
        const string RESULT_ENCODING = "ResultEncoding";
        const string ENCODING = "Encoding";
        const string TEXT_EDITOR_FONT_FAMILY = "TextEditorFontFamily";
        const string MERGE_RESOLUTION_TYPE = "MergeResolutionType";
        const string CLOSE_VIEW_SHOW_PENDING_CHANGES_AFTER_MERGE = "CloseViewAndShowPendingChangesAfterMerge";
        const string ERROR_PENDING_CHANGES_ON_SWITCH = "ErrorPendingChangesOnSwitch";
        const string WARN_MERGE_WITH_CHANGED_ITEMS = "WarnMergeWithChangedItems";
        const string NEW_MERGETOOL_ENABLED = "NewMergetoolEnabled";
        const string BREX_EXPANDED_OPTIONS_PANELS = "BranchExplorerExpandedOptionsPanels";
        const string USE_LEGACY_HISTORY_VIEW = "UseLegacyHistoryView";
        const string SHOW_EMPTY_COMMENT_WARNING = "ShowEmptyCommentWarning";
        const string SHOW_EMPTY_SHELVE_COMMENT_WARNING = "ShowEmptyShelveCommentWarning";
        const string EDITOR_OPTIONS_CONVERT_TABS_TO_SPACES = "converttabstospaces";
        const string EDITOR_OPTIONS_SHOW_WHITESPACES = "showwhitespaces";
        const string EDITOR_OPTIONS_SHOW_EOL = "showeol";
        const string EDITOR_OPTIONS_TAB_SIZE = "tabsize";
        const string EDITOR_OPTIONS_COLUMN_GUIDES = "columnguides";
        const string SHOW_DELETED_REPOSITORIES = "ShowDeletedRepositories";
        const string SHOW_EMBEDDED_SHELVE_DIFFS = "ShowEmbeddedShelveDiffs";
        const string SHOW_SHELVES_VIEW = "ShowShelvesView";
        const string SHELVING_UNDO_BEHAVIOR = "ShelvingUndoBehavior";
        const string ZOOM_LEVEL = "ZoomLevel";

        /// <summary>
        /// Built-in defaults used by GetDefaultPlasticGuiConfigData. The recent-workspaces count,
        /// comparison method and merge resolution type are replaced during load by file or migrated
        /// values.
        /// </summary>
        const int DEFAULT_COMMENT_HISTORY_SIZE = 10;
        const int DEFAULT_RECENT_WORKSPACES_COUNT = 7;
        const string DEFAULT_COMPARISON_METHOD = "NotIgnore";
        const string DEFAULT_MERGE_RESOLUTION_TYPE = "Forced";
    }
}
