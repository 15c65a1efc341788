/*
 * Holds the GUI client's user settings as public fields plus one change-notifying property, and
 * stores them in an XML file through XmlSerializer. Load deserializes the file, logs the values at
 * debug level and then replaces a deprecated default for the older-annotation colour with the
 * current one. Save logs the values and writes indented XML, replacing any existing file. Because
 * the serializer builds the object through its constructor, any element missing from the file
 * keeps its field initializer. Only ShowCurrentUser raises GuiPropertyChanged; every other field
 * changes silently.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using Codice.LogWrapper;

namespace Codice.CM.Client.Gui
{
    public class GuiClientConfigData
    {

        /// <summary>
        /// The backing field is XmlIgnore, so the value is saved and loaded through this public
        /// property. During Load the setter runs on a fresh object, which has no subscribers yet,
        /// so no event reaches anyone.
        /// </summary>
        public bool ShowCurrentUser
        {
            get { return mShowCurrentUser; }
            set
            {
                // Skipping equal values keeps handlers from firing on no-op assignments. Setting
                // false while the value is already false returns here with no event.
                if (mShowCurrentUser == value)
                    return;

                mShowCurrentUser = value;
                // The field is assigned before the event is raised, so a handler that reads
                // ShowCurrentUser sees the new value.
                OnPropertyChanged(GuiConfigurationProperty.ShowCurrentUser, value);
            }
        }
        public bool ShowAddComments = true;
        public bool ShowMergeToComments = true;
        public bool ShowEmptyCommentWarning = true;
        public string ComparisonMethod = "NotIgnore";
        public string MergeResolutionType = "Forced";
        public int RepositoryViewMode = 0;
        public int BranchViewMode = 0;
        public int CommitViewMode = 0;
        public bool ShowIgnoredItems = false;

        public bool ShowHiddenChangedItems = false;

        public bool CloseViewAndShowPendingChangesAfterMerge = false;

        public bool CommitShowCheckouts = true;
        public bool CommitShowChanged = true;
        public bool CommitShowPrivates = true;
        public bool CommitShowDeleted = true;
        public bool CommitCalculateManuallyMoved = true;
        public double AllowedChangesPerUnit = 0.1;
        public bool CommitMovedTxtOnlySameExtension = false;
        public bool CommitMovedBinOnlySameExtension = true;
        public bool CommitUseChangeLists = false;
        public bool CommitAutoRefreshView = true;
        public bool CommitAlwaysSelectPrivateFiles = false;
        public bool ShowDiffPanelInPendingChanges = false;

        public bool AnnotateShowLineNumbers = true;
        /// <summary>
        /// Load compares the older colour against a deprecated constant and replaces it, so this
        /// initializer and that migration must use the same current default.
        /// </summary>
        public int AnnotateBackColorOlder = GuiClientConfig.ANNOTATE_REGIONS_DEFAULT_OLDER_COLOR_CODE;
        public int AnnotateBackColorNewer = GuiClientConfig.ANNOTATE_REGIONS_DEFAULT_NEWER_COLOR_CODE;
        public string AnnotateFont = string.Empty;
        /// <summary>
        /// Kept as an int so the serializer writes a plain number. GetAnnotateFields and
        /// SetAnnoteFields convert it to and from the enum.
        /// </summary>
        public int AnnotateFieldsValue = 7;
        public int AnnotateColorModeValue = 0;

        public int RecentWorkspacesCount = 7;
        public bool WarnPendingChangesOnSwitch = true;
        public bool ErrorPendingChangesOnSwitch = true;

        public bool FastUpdate = false;

        public bool HideIgnoredItems = false;

        public bool IsSpellCheckEnabled = true;
        public bool EnableCreateDynamicWorkspace = false;
        public bool ShowMountPlasticDrive = true;
        public bool WarnMergeWithChangedItems = false;

        [XmlIgnore]
        bool mShowCurrentUser = false;

        /// <summary>
        /// With DefaultValue, XmlSerializer leaves out the element when the value equals the
        /// default. An empty string is therefore not written, and on load the initializer supplies
        /// it again.
        /// </summary>
        [DefaultValue("")]
        public string HelpBaseURL = "";

        [DefaultValue("")]
        public string LastUsedRepository = "";

        [DefaultValue("")]
        public string LastUsedRepServer = "";

        [DefaultValue(true)]
        public bool DisplayViewHints = true;

        /// <summary>
        /// These strings have no initializer and stay null until set or loaded. LogData passes most
        /// of them through GetString so the log shows an empty value.
        /// </summary>
        public string HeaderCommentMode;
        public string HeaderCommentStr;

        [DefaultValue("")]
        public string Theme = "";

        public string ResultEncoding;
        public string Encoding;
        public string ItemViewMode;
        public string SelectorExplorerViewMode;
        public string SpellCheckLanguage;

        public AnnotateFields GetAnnotateFields()
        {
            // The cast is unchecked, so an integer from the file that matches no named member
            // still comes back as that raw value.
            return (AnnotateFields)AnnotateFieldsValue;
        }

        public void SetAnnoteFields(AnnotateFields fields)
        {
            AnnotateFieldsValue = (int)fields;
        }

        public AnnotateColorMode GetAnnotateColorMode()
        {
            return (AnnotateColorMode)AnnotateColorModeValue;
        }
        public void SetAnnotateColorMode(AnnotateColorMode mode)
        {
            AnnotateColorModeValue = (int)mode;
        }

        public static GuiClientConfigData Load(string filename)
        {
            mLog.Debug("Loading gui configuration");
            // FileMode.Open throws if the file does not exist, and the exception reaches the
            // caller.
            var fs = new FileStream(
                    filename, FileMode.Open, FileAccess.Read);
            XmlSerializer xmlser = new XmlSerializer(typeof(GuiClientConfigData));
            GuiClientConfigData res = (GuiClientConfigData)xmlser.Deserialize(fs);
            fs.Close();

            // Logging comes before the colour migration, so the log shows the values exactly as
            // the file stored them.
            LogData("Load", filename, res);

            // Only an exact match with the deprecated code is replaced. A colour the user picked,
            // and the newer colour, are never changed here.
            if (res.AnnotateBackColorOlder == GuiClientConfig.DEPRECATED_ANNOTATE_REGIONS_DEFAULT_OLDER_COLOR_CODE)
            {
                res.AnnotateBackColorOlder = GuiClientConfig.ANNOTATE_REGIONS_DEFAULT_OLDER_COLOR_CODE;
            }

            return res;
        }


        public static void Save(
              string filename, GuiClientConfigData data)
        {
            LogData("Save", filename, data);
            // Indentation makes the saved file readable and easy to edit by hand. The serializer
            // reads it back the same way.
            XmlWriterSettings settings = new XmlWriterSettings()
            {
                Indent = true
            };

            var xmlser = new XmlSerializer(typeof(GuiClientConfigData));

            // FileMode.Create makes a new file or truncates an existing one. The nested using
            // blocks dispose the writer before the stream, so the XML is flushed before the file
            // closes.
            using (var fs = new FileStream(
                filename, FileMode.Create, FileAccess.Write))
            using (XmlWriter xmlw = XmlWriter.Create(fs, settings))
            {
                xmlser.Serialize(xmlw, data);
            }
        }

        static void LogData(string action, string fileName, GuiClientConfigData data)
        {
            // Returning early when debug logging is off avoids formatting and boxing dozens of
            // values on every load and save.
            if (!mLog.IsDebugEnabled())
                return;

            mLog.DebugFormat("Action: {0}, File: {1}", action, fileName);

            mLog.Debug("GuiClientConfigData:");
            mLog.DebugFormat("{0} -> {1}", "AnnotateBackColorNewer", data.AnnotateBackColorNewer);
            mLog.DebugFormat("{0} -> {1}", "AnnotateBackColorOlder", data.AnnotateBackColorOlder);
            mLog.DebugFormat("{0} -> {1}", "AnnotateShowLineNumbers", data.AnnotateShowLineNumbers);
            mLog.DebugFormat("{0} -> {1}", "RecentWorkspacesCount", data.RecentWorkspacesCount);
            mLog.DebugFormat("{0} -> {1}", "CommitCalculateManuallyMoved", data.CommitCalculateManuallyMoved);
            mLog.DebugFormat("{0} -> {1}", "AllowedChangesPerUnit", data.AllowedChangesPerUnit);
            mLog.DebugFormat("{0} -> {1}", "CommitShowChanged", data.CommitShowChanged);
            // The label in the log is not the field name, so search the log by this label.
            mLog.DebugFormat("{0} -> {1}", "CloseMergeViewAfterMerge", data.CloseViewAndShowPendingChangesAfterMerge);
            mLog.DebugFormat("{0} -> {1}", "CommitShowCheckouts", data.CommitShowCheckouts);
            mLog.DebugFormat("{0} -> {1}", "CommitShowDeleted", data.CommitShowDeleted);
            mLog.DebugFormat("{0} -> {1}", "CommitShowPrivates", data.CommitShowPrivates);
            mLog.DebugFormat("{0} -> {1}", "CommitUseChangeLists", data.CommitUseChangeLists);
            mLog.DebugFormat("{0} -> {1}", "CommitAutoRefreshView", data.CommitAutoRefreshView);
            mLog.DebugFormat("{0} -> {1}", "CommitAlwaysSelectPrivateFiles", data.CommitAlwaysSelectPrivateFiles);
            mLog.DebugFormat("{0} -> {1}", "ShowDiffPanelInPendingChanges", data.ShowDiffPanelInPendingChanges);
            mLog.DebugFormat("{0} -> {1}", "ComparisonMethod", GetString(data.ComparisonMethod));
            mLog.DebugFormat("{0} -> {1}", "DisplayViewHints", data.DisplayViewHints);
            mLog.DebugFormat("{0} -> {1}", "Encoding", GetString(data.Encoding));
            mLog.DebugFormat("{0} -> {1}", "ResultEncoding", GetString(data.ResultEncoding));
            mLog.DebugFormat("{0} -> {1}", "HeaderCommentMode", GetString(data.HeaderCommentMode));
            mLog.DebugFormat("{0} -> {1}", "HelpBaseURL", GetString(data.HelpBaseURL));
            mLog.DebugFormat("{0} -> {1}", "ItemViewMode", data.ItemViewMode);
            mLog.DebugFormat("{0} -> {1}", "BranchViewMode", data.BranchViewMode);
            mLog.DebugFormat("{0} -> {1}", "CommitViewMode", data.CommitViewMode);
            mLog.DebugFormat("{0} -> {1}", "LastUsedRepository", GetString(data.LastUsedRepository));
            mLog.DebugFormat("{0} -> {1}", "LastUsedRepServer", GetString(data.LastUsedRepServer));
            mLog.DebugFormat("{0} -> {1}", "MergeResolutionType", GetString(data.MergeResolutionType));
            mLog.DebugFormat("{0} -> {1}", "SelectorExplorerViewMode", GetString(data.SelectorExplorerViewMode));
            mLog.DebugFormat("{0} -> {1}", "ShowAddComments", data.ShowAddComments);
            mLog.DebugFormat("{0} -> {1}", "ShowMergeToCommnents", data.ShowMergeToComments);
            mLog.DebugFormat("{0} -> {1}", "ShowEmptyCommentWarning", data.ShowEmptyCommentWarning);
            mLog.DebugFormat("{0} -> {1}", "ShowIgnoredItems", data.ShowIgnoredItems);
            mLog.DebugFormat("{0} -> {1}", "FastUpdate", data.FastUpdate);
            mLog.DebugFormat("{0} -> {1}", "HideIgnoredItems", data.HideIgnoredItems);
            mLog.DebugFormat("{0} -> {1}", "IsSpellCheckEnabled", data.IsSpellCheckEnabled);
            mLog.DebugFormat("{0} -> {1}", "SpellCheckLanguage", data.SpellCheckLanguage);
            mLog.DebugFormat("{0} -> {1}", "ShowCurrentUser", data.ShowCurrentUser);
            mLog.DebugFormat("{0} -> {1}", "WarnPendingChangesOnSwitch", data.WarnPendingChangesOnSwitch);
            mLog.DebugFormat("{0} -> {1}", "ErrorPendingChangesOnSwitch", data.ErrorPendingChangesOnSwitch);
            mLog.DebugFormat("{0} -> {1}", "AnnotateFont", data.AnnotateFont);
            mLog.DebugFormat("{0} -> {1}", "Theme", data.Theme);
            mLog.DebugFormat("{0} -> {1}", "EnableCreateDynamicWorkspace", data.EnableCreateDynamicWorkspace);
        }

        /// <summary>
        /// Turns null into an empty string so the log line shows nothing instead of depending on
        /// how the logger formats null.
        /// </summary>
        static string GetString(string s)
        {
            return s ?? string.Empty;
        }

        /// <summary>
        /// Raised only from the ShowCurrentUser setter, with the changed property and its new value
        /// as an object.
        /// </summary>
        public event GuiConfigurationPropertyChangedDelegate GuiPropertyChanged;
        void OnPropertyChanged(GuiConfigurationProperty property, object newValue)
        {
            // With no subscribers the delegate is null and the change is not reported.
            if (GuiPropertyChanged != null)
                GuiPropertyChanged(property, newValue);
        }

        const string WORKSPACES_DIRECTORY_NAME = @"wkspaces";

        /// <summary>
        /// A single logger, looked up by name once, is shared by the static Load, Save and LogData
        /// methods.
        /// </summary>
        [XmlIgnore]
        static readonly ILog mLog = LogManager.GetLogger("GuiClientConfigData");
    }
}
