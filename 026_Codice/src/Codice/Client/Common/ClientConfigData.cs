/*
 * Holds the client configuration as public fields that XmlSerializer maps to and from a config
 * file, with typed getters and setters over string flags. Load and IsValid both go through
 * Deserialize, which reads the file and then corrects stored values. It raises old thread counts
 * of 1 to 2. For a cloud server set up with LDAP working mode, it switches to SSO and writes the
 * file back through Save. Save stamps the running edition and applies default diff and merge tools
 * before serializing, so a load can itself rewrite the file. Boolean settings are stored as
 * strings: getters accept "yes" or "true" in any case, and setters write "yes" or "no".
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.ComponentModel;

using Codice.LogWrapper;
using Codice.CM.Common;
using Codice.CM.SEIDInfo;
using PlasticPipe;

namespace Codice.Client.Common
{
    /// <summary>
    /// Every public field is a serialized setting. A field with a DefaultValue attribute is left
    /// out of the written file when it holds that value, and reading a file without it keeps the
    /// field initializer.
    /// </summary>
    public class ClientConfigData
    {
        /// <summary>
        /// Semicolon-separated size=count pairs, one per size from 1KB up to 16MB, with no trailing
        /// semicolon after the last pair. The smallest and largest sizes match
        /// DEFAULT_BUFFERPOOL_MIN_BUFFER_SIZE and DEFAULT_BUFFERPOOL_MAX_BUFFER_SIZE.
        /// </summary>
        public const string DEFAULT_BUFFERPOOL_NUM_BUFFERS_BEFORE_WAIT =
            "1KB=16384;" +
            "2KB=4096;" +
            "4KB=2048;" +
            "8KB=1024;" +
            "16KB=512;" +
            "32KB=256;" +
            "64KB=128;" +
            "128KB=96;" +
            "256KB=48;" +
            "512KB=24;" +
            "1MB=20;" +
            "2MB=20;" +
            "4MB=20;" +
            "8MB=10;" +
            "16MB=10";

        /// <summary>
        /// Same key=value form as the buffer counts, here with a single pair.
        /// </summary>
        public const string DEFAULT_BUFFERPOOL_WAIT_TIME = "0=100";

        private const int KB = 1024;
        /// <summary>
        /// 1 * 1024 = 1024 bytes, the smallest size listed in the default buffer counts.
        /// </summary>
        public const int DEFAULT_BUFFERPOOL_MIN_BUFFER_SIZE = KB * 1; // 1 kb
        private const int MB = KB * 1024;
        /// <summary>
        /// 16 * 1024 * 1024 = 16777216 bytes, the largest size listed in the default buffer counts.
        /// </summary>
        public const int DEFAULT_BUFFERPOOL_MAX_BUFFER_SIZE = 16 * MB;

        public string Language = null;

        public string ShowPerformanceWarnings = "yes";
        /// <summary>
        /// A null string field is left out of the written XML and comes back null on load.
        /// </summary>
        public string WorkspaceServer = null;
        public string WorkingMode = null;
        public string MergeWithPendingChanges = "no";
        public string StackTrace = "no";
        /// <summary>
        /// An '@' here, together with LDAPWorkingMode and a cloud WorkspaceServer, makes
        /// Deserialize switch WorkingMode to SSO, unless this string parses as LdapParameters.
        /// </summary>
        public string SecurityConfig = null;
        public string CurrentWorkspace = null;

        public string SetFilesAsReadOnly = "no";
        public string SetRevisionFileDate = "no";

        /// <summary>
        /// Before each write, Save passes this object to
        /// DiffMergeToolConfig.SetDefaultDiffAndMergeTools, so these arrays may differ on disk from
        /// what a caller set.
        /// </summary>
        public MergeToolData[] MergeTools = null;
        public DiffToolData[] DiffTools = null;

        public string SupportSmbWorkspaces = "no";

        public string PerformAddPlusCi = "no";
        public string CheckFileContentForChanged = "no";

        public string CaseSensitiveFsOnMac = "no";
        public string SameItemDifferentCaseError = "no";

        /// <summary>
        /// The attribute and the initializer carry the same value, so the default directory name is
        /// omitted on save and restored on load.
        /// </summary>
        [DefaultValue(".plastic")]
        public string WkConfigDir = ".plastic";

        public int CheckinQueuesSize = 50;

        /// <summary>
        /// Deserialize raises a loaded value of 1 to 2; see
        /// FixOldDefaulValuesForDownloadAndCompressionThreadsCountSettings.
        /// </summary>
        [DefaultValue(2)]
        public short DownloadPoolSize = 6;

        /// <summary>
        /// Also raised from 1 to 2 by the same fixup after loading.
        /// </summary>
        [DefaultValue(4)]
        public int UploadCompressionSize = 4;

        [DefaultValue(4)]
        public int UploadReadPoolSize = 4;

        [DefaultValue(6)]
        public int Upload_SendDataThreadCount = 6;

        //Max watcher events allowed. 5000 is a number quite big and unreachable by standard editing workflow.
        [DefaultValue(5000)]
        public int WatcherMaxAllowedEventsPerSecond = 5000;

        [DefaultValue("yes")]
        public string WatcherEnabled = "yes";

        public ExtensionConfig[] Extensions = null;

        public TriggerVariable[] TriggerVariables = null;

        public string CacheServer = null;

        /// <summary>
        /// Holds a UserAction name or null, and null reads back as UserAction.NotDefined.
        /// </summary>
        public string PendingChangesOnSwitchAction = null;

        public string FindOutputDateFormat = null;

        public string OutputDateFormat = null;

        public string SyncFolder = null;

        /// <summary>
        /// Empty means EolConversion.None. Any other text must be an EolConversion name, matched
        /// without regard to case, or GetAutoEolConversion throws.
        /// </summary>
        [DefaultValue("")]
        public string AutoEolConversion = "";

        [DefaultValue(0)]
        public int NumBlobWriters = 0;

        [DefaultValue(20)]
        public int NumBlobReaders = 20;

        [DefaultValue(8)]
        public int NumBlobCleaners = 8;

        /// <summary>
        /// 10 * 1048576 = 10485760 bytes.
        /// </summary>
        [DefaultValue(10 * MB)]
        public long MaxPreviewFileSize = 10 * MB;

        [DefaultValue(false)]
        public bool FIPSCompliant = false;

        /// <summary>
        /// Save overwrites this with InstalledEdition.Get() on every write, so a value set by a
        /// caller never reaches the file.
        /// </summary>
        [DefaultValue("")]
        public string LastRunningEdition = String.Empty;

        [DefaultValue("no")]
        public string UseChangeTrackerService = "no";

        [DefaultValue(8089)]
        public int UsnJournalPort = 8089;

        [DefaultValue("no")]
        public string IgnoreFsProt = "no";

        [DefaultValue("yes")]
        public string ServerSideMergeEnabled = "yes";

        [DefaultValue("yes")]
        public string CheckRevisionMetadataSize = "yes";

        [DefaultValue("yes")]
        public string CheckFileSystemLocksBeforeMerge = "yes";

        [DefaultValue("no")]
        public string DynamicBranchExplorerLayout = "no";

        [DefaultValue(30)]
        public int BufferPool_StatsFrequencyInMinutes = 30;

        /// <summary>
        /// Zero matches the DefaultValue, so an unset size is omitted on save. The
        /// DEFAULT_BUFFERPOOL_* constants above hold the built-in sizes.
        /// </summary>
        [DefaultValue(0)]
        public int BufferPool_MinBufferSizeInKB = 0;

        [DefaultValue(0)]
        public int BufferPool_MaxBufferSizeInMB = 0;

        [DefaultValue(null)]
        public string BufferPool_NumBuffersBeforeWait = null;

        [DefaultValue(null)]
        public string BufferPool_WaitTime = null;

        [DefaultValue("no")]
        public string PlasticProtoEnableLz4 = "no";

        [DefaultValue(3000)]
        public int SocketConnectTimeoutMillisec = 3000;

        [DefaultValue("no")]
        public string LeaveConnectionsOpen = "no";

        [DefaultValue("no")]
        public string EnableNewWorkspaceTreeFormat = "no";

        [DefaultValue("yes")]
        public string EnableSymlinkSupportOnWindows = "yes";

        [DefaultValue("no")]
        public string ForceLanguage = "no";

        public string EnableSemanticMergeCrossPlatform = "yes";

        [DefaultValue("no")]
        public string EnableCloudProfiles = "no";

        [DefaultValue("yes")]
        public string PurgeEnabled = "yes";

        /// <summary>
        /// Has no initializer, so it stays null until set. TryFixWrongWorkingModeForSSO hands a
        /// non-empty value to BuildPlasticServer before deciding whether WorkspaceServer is a cloud
        /// server.
        /// </summary>
        [DefaultValue("")]
        public string AlternativeCloudServer;

        /// <summary>
        /// Returns true only for "yes" or "true" in any case. Any other text, such as "1" or "on",
        /// reads as false. A null val throws NullReferenceException, which is why some getters
        /// check for empty first.
        /// </summary>
        private bool GetBoolValueFromString(string val)
        {
            return
                val.Equals("yes", StringComparison.InvariantCultureIgnoreCase) ||
                val.Equals("true", StringComparison.InvariantCultureIgnoreCase);
        }

        public bool GetMergeWithPendingChanges()
        {
            // An empty or missing value reads as false.
            if (String.IsNullOrEmpty(MergeWithPendingChanges))
                return false;

            return GetBoolValueFromString(MergeWithPendingChanges);
        }

        public bool GetShowPerformanceWarnings()
        {
            // Unlike the other getters, an empty or missing value reads as true, matching the
            // field's "yes" default.
            if (String.IsNullOrEmpty(ShowPerformanceWarnings))
                return true;

            return GetBoolValueFromString(ShowPerformanceWarnings);
        }

        public bool GetDumpStackTrace()
        {
            if (String.IsNullOrEmpty(StackTrace))
                return false;

            return GetBoolValueFromString(StackTrace);
        }

        /// <summary>
        /// This getter and the others below without an empty check throw NullReferenceException if
        /// their field has been set to null.
        /// </summary>
        public bool GetCaseSensitiveFsOnMac()
        {
            return GetBoolValueFromString(CaseSensitiveFsOnMac);
        }

        public bool GetSameFileDifferentCaseError()
        {
            return GetBoolValueFromString(SameItemDifferentCaseError);
        }

        public bool GetKeepFilesAsReadOnly()
        {
            return GetBoolValueFromString(SetFilesAsReadOnly);
        }

        public bool GetKeepRevisionFileDate()
        {
            return GetBoolValueFromString(SetRevisionFileDate);
        }

        public bool GetSupportSmbWorkspaces()
        {
            return GetBoolValueFromString(SupportSmbWorkspaces);
        }

        public bool GetPerformAddPlusCi()
        {
            return GetBoolValueFromString(PerformAddPlusCi);
        }

        public bool GetCheckFileContentForChanged()
        {
            return GetBoolValueFromString(CheckFileContentForChanged);
        }

        public bool IsWatcherEnabled()
        {
            return GetBoolValueFromString(WatcherEnabled);
        }

        public bool GetUseChangeTrackerService()
        {
            return GetBoolValueFromString(UseChangeTrackerService);
        }

        public bool IsFileSystemLocksCheckBeforeMergeEnabled()
        {
            return GetBoolValueFromString(CheckFileSystemLocksBeforeMerge);
        }

        public bool IsDynamicBranchExplorerLayoutEnabled()
        {
            return GetBoolValueFromString(DynamicBranchExplorerLayout);
        }

        public bool IsNewWorkspaceTreeFormatEnabled()
        {
            return GetBoolValueFromString(EnableNewWorkspaceTreeFormat);
        }

        public bool IsForceLanguage()
        {
            return GetBoolValueFromString(ForceLanguage);
        }

        public bool IsSymlinkSupportEnabledOnWindows()
        {
            return GetBoolValueFromString(EnableSymlinkSupportOnWindows);
        }

        public bool IsPurgeEnabled()
        {
            return GetBoolValueFromString(PurgeEnabled);
        }

        public bool EnableLz4InPlasticProto()
        {
            return GetBoolValueFromString(PlasticProtoEnableLz4);
        }

        public bool EnableLeaveConnectionsOpen()
        {
            return GetBoolValueFromString(LeaveConnectionsOpen);
        }

        public bool IsSemanticMergeCrossPlatformEnabled()
        {
            return GetBoolValueFromString(EnableSemanticMergeCrossPlatform);
        }

        public bool IsCloudProfilesEnabled()
        {
            return GetBoolValueFromString(EnableCloudProfiles);
        }

        /// <summary>
        /// Reads none of this object's fields, only the static
        /// DisableIncomingChanges.mbIsDisabledForGluon flag, inverted.
        /// </summary>
        public bool IsIncomingChangesEnabled()
        {
            return !DisableIncomingChanges.mbIsDisabledForGluon;
        }

        public EolConversion GetAutoEolConversion()
        {
            if (String.IsNullOrEmpty(AutoEolConversion))
                return EolConversion.None;

            // Enum.Parse with ignoreCase true, so a member name in any case matches; an unknown
            // name throws ArgumentException.
            return (EolConversion)Enum.Parse(typeof(EolConversion), AutoEolConversion, true);
        }

        public UserAction GetPendingChangesOnSwitchAction()
        {
            if (String.IsNullOrEmpty(PendingChangesOnSwitchAction))
                return UserAction.NotDefined;

            // Same parsing rule as GetAutoEolConversion: any case of a UserAction name, and an
            // unknown name throws.
            return (UserAction)Enum.Parse(typeof(UserAction), PendingChangesOnSwitchAction, true);
        }

        public bool GetIgnoreFsProt()
        {
            return GetBoolValueFromString(IgnoreFsProt);
        }

        public bool IsServerSideMergeEnabled()
        {
            // Empty reads as false even though the field's initializer is "yes".
            if (String.IsNullOrEmpty(ServerSideMergeEnabled))
                return false;

            return GetBoolValueFromString(ServerSideMergeEnabled);
        }

        internal bool GetCheckRevisionMetadataSize()
        {
            return GetBoolValueFromString(CheckRevisionMetadataSize);
        }

        public void SetMergeWithPendingChanges(bool boolValue)
        {
            // Setters write only "yes" or "no", so a "true" read from the file is saved back as
            // "yes" once set.
            MergeWithPendingChanges = boolValue ?
                "yes" : "no";
        }

        public void SetKeepFilesAsReadOnly(bool boolValue)
        {
            SetFilesAsReadOnly = boolValue ?
                "yes" : "no";
        }

        public void SetKeepOriginalCreationFileDate(bool boolValue)
        {
            SetRevisionFileDate = boolValue ?
                "yes" : "no";
        }

        public void SetSupportSmbWorkspaces(bool boolValue)
        {
            SupportSmbWorkspaces = boolValue ?
                "yes" : "no";
        }

        public void SetCheckFileContentForChanged(bool boolValue)
        {
            CheckFileContentForChanged = boolValue ?
                "yes" : "no";
        }

        public void SetUseChangeTrackerService(bool boolValue)
        {
            UseChangeTrackerService = boolValue ?
                "yes" : "no";
        }

        public void SetPerformAddPlusCi(bool boolValue)
        {
            PerformAddPlusCi = boolValue ?
                "yes" : "no";
        }

        public void SetSameFileDifferentCase(bool boolValue)
        {
            SameItemDifferentCaseError = boolValue ?
                "yes" : "no";
        }

        public void SetSymlinkSupportOnWindows(bool boolValue)
        {
            EnableSymlinkSupportOnWindows = boolValue ?
                "yes" : "no";
        }

        public void SetPendingChangesOnSwitchAction(UserAction selectedAction)
        {
            // NotDefined is stored as null rather than by name, so the field is omitted on save
            // and GetPendingChangesOnSwitchAction maps it back to NotDefined.
            if (selectedAction == UserAction.NotDefined)
            {
                PendingChangesOnSwitchAction = null;
                return;
            }

            PendingChangesOnSwitchAction = selectedAction.ToString();
        }

        public static bool IsValid(string filename)
        {
            // Only deserialization errors become false. Deserialize opens the file outside its
            // inner catch, so a missing or locked file still throws. A valid file can also be
            // rewritten here, because Deserialize may save an SSO correction.
            ClientConfigData clientConfigData =
                Deserialize(filename, false);

            return clientConfigData != null;
        }

        public static ClientConfigData Load(string filename)
        {
            // Passes bThrowOnError true, so a malformed file throws CmClientException with key
            // CLIENTCONF_WITH_ERRORS instead of returning null.
            return Deserialize(filename, true);
        }

        public static void SaveDefaultWorkspace(string currentWorkspace)
        {
            string clientConfigPath = ClientConfig.Get().GetClientConfigFullPath();
            // Reads the file again instead of using the loaded ClientConfig. Besides
            // CurrentWorkspace, only the edition and tools that Save stamps change compared to the
            // file.
            ClientConfigData data = ClientConfigData.Load(clientConfigPath);
            data.CurrentWorkspace = currentWorkspace;

            ClientConfigData.Save(clientConfigPath, data);

            // Runs after the write, so if Save throws, the in-memory configuration keeps the
            // previous workspace.
            ClientConfig.Get().SetCurrentWorkspace(currentWorkspace);
        }

        /// <summary>
        /// Stamps the running edition and fills default diff/merge tools before writing.
        /// Serialization errors are logged and rethrown, and a failure to open the file also throws
        /// to the caller.
        /// </summary>
        internal static void Save(string file, ClientConfigData data)
        {
            data.LastRunningEdition = InstalledEdition.Get();

            mLog.DebugFormat(
                "About to save the following value for LastRunningEdition: [{0}] on file [{1}]",
                data.LastRunningEdition, file);

            DiffMergeToolConfig.SetDefaultDiffAndMergeTools(data);

            // FileMode.Create truncates an existing file, and FileShare.Read lets other readers
            // open it during the write. The stream is opened before the try, so an open failure is
            // not logged by the catch below.
            FileStream stream = new FileStream(
                file, FileMode.Create, FileAccess.Write, FileShare.Read);

            try
            {
                XmlWriterSettings xmlSettings =
                    new XmlWriterSettings { Indent = true };

                XmlSerializer serializer =
                    new XmlSerializer(typeof(ClientConfigData));

                // Disposing the writer flushes the XML into the stream before the finally block
                // closes it.
                using (XmlWriter writer = XmlWriter.Create(stream, xmlSettings))
                {
                    serializer.Serialize(writer, data);
                }

                mLog.DebugFormat(
                    "Successfully saved the following value for LastRunningEdition: [{0}] on file [{1}]",
                    data.LastRunningEdition, file);
             }
            catch (Exception ex)
            {
                mLog.ErrorFormat(
                    "Failed to serialize client config data to file [{0}]. Calculated LastRunningEdition value was: [{1}]. Error: {2}", 
                    file, data == null ? string.Empty : data.LastRunningEdition, ex.Message);
                mLog.DebugFormat("Stacktrace: {0}", ex.StackTrace);
                // Rethrowing with throw; keeps the original stack trace for the caller.
                throw;
            }
            finally
            {
                stream.Close();
            }
        }

        private static ClientConfigData Deserialize(
            string filename, bool bThrowOnError)
        {
            // Start tick for the load-time message in the finally block; the logged figure is
            // elapsed milliseconds.
            int delta = Environment.TickCount;

            ClientConfigData data = null;
            FileStream fileStream = null;

            try
            {
                fileStream = new FileStream(
                    filename, FileMode.Open, FileAccess.Read, FileShare.Read);

                XmlSerializer reader =
                    new XmlSerializer(typeof(ClientConfigData));

                try
                {
                    data = (ClientConfigData)reader.Deserialize(fileStream);
                }
                catch (Exception e)
                {
                    // This return still runs the finally block, so the stream is closed and the
                    // time logged, but the corrections after the try are skipped.
                    if (!bThrowOnError)
                        return null;

                    string innerErrorMessage = String.Empty;

                    // XmlSerializer wraps parse errors in an outer exception. Only an inner
                    // XmlException adds detail; any other failure gives the key with an empty
                    // message.
                    if (e.InnerException is XmlException)
                    {
                        innerErrorMessage = Localization.GetCorrectExceptionMessage(
                            e.InnerException.Message);
                    }

                    throw new CmClientException("CLIENTCONF_WITH_ERRORS",
                        innerErrorMessage);
                }
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }

                mLog.DebugFormat("Time loading client.conf ({0}) {1} ms",
                    filename, Environment.TickCount - delta);
            }

            // Runs only after a successful read. Both corrections also return early when data is
            // null.
            FixOldDefaulValuesForDownloadAndCompressionThreadsCountSettings(data);
            // A failed rewrite is only logged as a warning. The caller still gets the corrected
            // working mode in memory even if the file keeps the old one.
            if (TryFixWrongWorkingModeForSSO(data))
            {
                mLog.Debug("Wrong working mode detected for SSO on the client.conf. Updated the client.conf with the right working mode.");
                try
                {
                    Save(filename, data);
                }
                catch (Exception ex)
                {
                    mLog.WarnFormat("Cannot update the client.conf with the righ working mode. Error:{0}", ex.Message);
                }
            }

            return data;
        }

        private static bool TryFixWrongWorkingModeForSSO(ClientConfigData data)
        {
            if (data == null)
                return false;

            // Example: WorkingMode "ldapworkingmode" passes this check. It then needs a
            // SecurityConfig with an '@' that LdapParameters.TryParse rejects and a cloud
            // WorkspaceServer to become SSOWorkingMode. Failing any check leaves data untouched.
            if (!SEIDWorkingMode.LDAPWorkingMode.ToString().Equals(data.WorkingMode, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (string.IsNullOrEmpty(data.SecurityConfig) || data.SecurityConfig.IndexOf('@') < 0)
                return false; // LDAP working mode requires an '@' to identify the LDAP server when connecting

            LdapParameters ldapParameters;
            if (LdapParameters.TryParse(data.SecurityConfig, out ldapParameters))
                return false; // Those are not SEID credentials

            var plasticServer = new BuildPlasticServer();
            // Set before FromString so the alternative server is in place when WorkspaceServer is
            // parsed and judged as cloud or not.
            if (!string.IsNullOrEmpty(data.AlternativeCloudServer))
                plasticServer.SetAlternativeCloudServer(data.AlternativeCloudServer);

            if (!plasticServer.FromString(data.WorkspaceServer).IsCloud)
                return false;

            data.WorkingMode = SEIDWorkingMode.SSOWorkingMode.ToString();
            return true;
        }

        /// <summary>
        /// Raises a value of exactly 1 to 2 for both counts. Other values, including 0 or
        /// negatives, pass through unchanged.
        /// </summary>
        static void FixOldDefaulValuesForDownloadAndCompressionThreadsCountSettings(ClientConfigData data)
        {
            if (data == null)
                return;

            if (data.DownloadPoolSize == 1)
                data.DownloadPoolSize = 2;

            if (data.UploadCompressionSize == 1)
                data.UploadCompressionSize = 2;
        }

        /// <summary>
        /// Shared by Save and Deserialize under the "ClientConfig" logger name.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("ClientConfig");
    }
}
