/*
 * Holds the process-wide client configuration as one shared, lazily created instance. Its data
 * comes from the client.conf path given by ConfigFileLocation, or from data handed to one of the
 * Init methods. Every Init method creates a fresh instance and sets its data; all of them except
 * the Git server one also register comparers and build the shared buffer pool before marking it
 * initialized. Most getters read through the ConfigData property, which throws
 * NotConfiguredClientException while no data is loaded; a few read the raw field and return
 * fallbacks instead. Save writes to disk and then reloads the instance from the file it wrote.
 */
using System;
using System.Reflection;
using System.IO;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.LogWrapper;
using Codice.Utils;
using Codice.Utils.Buffers;

namespace Codice.Client.Common
{
    public class ClientConfig : IGetDefaultServer
    {
        /// <summary>
        /// Creates an empty instance if none exists. If the config file is missing, it returns that
        /// uninitialized instance without throwing, so each later call tries the load again.
        /// </summary>
        public static ClientConfig Get()
        {
            ClientConfig instance = mInstance;
            if (instance == null)
            {
                instance = new ClientConfig();
                mInstance = instance;
            }

            if (instance.IsInitialized())
                return instance;

            // The second IsInitialized check lets a caller that waited on the lock return the
            // instance another caller just loaded, instead of loading it again.
            lock (instance)
            {
                if (instance.IsInitialized())
                    return instance;

                string fileName = ConfigFileLocation.GetConfigFilePath(CLIENT_CONFIG_FILE_NAME);

                // With no file, mClientConfigData stays null, so later getters that go through
                // ConfigData throw NotConfiguredClientException.
                if (!instance.InitFromFile(fileName))
                    return instance;

                instance.InitializeClientComparers();
                instance.InitBufferPool();

                mLog.DebugFormat("Successfully initialized from path: [{0}]", fileName);

                // The flag is set only after the comparers and buffer pool exist, so the unlocked
                // check above only returns fully set-up instances.
                instance.mbInitialized = true;

                return instance;
            }
        }

        /// <summary>
        /// Gives back the current instance without loading anything, so it is null before any
        /// instance exists or after Reset.
        /// </summary>
        public static ClientConfig SafeGetToEnsureSave()
        {
            return mInstance;
        }

        /// <summary>
        /// Does not touch mInstance and skips the comparers and buffer pool, so it only gives the
        /// caller a standalone instance over the given data.
        /// </summary>
        public static ClientConfig CreateForTesting(ClientConfigData data)
        {
            return new ClientConfig
            {
                mClientConfigData = data,
                mbInitialized = true
            };
        }

        public static void InitForTesting(ClientConfigData data)
        {
            mInstance = new ClientConfig();
            mInstance.SetClientConfigData(data);
            mInstance.InitializeClientComparers();
            mInstance.InitBufferPool();

            mInstance.mbInitialized = true;
        }

        public static void InitForWebUI(ClientConfigData data)
        {
            mInstance = new ClientConfig();
            mInstance.SetClientConfigData(data);
            mInstance.InitializeClientComparers();
            mInstance.InitBufferPool();

            mInstance.mbInitialized = true;
            // mbIsWebUI is static, and neither Reset nor the other Init methods clear it.
            mbIsWebUI = true;
        }

        /// <summary>
        /// Unlike Get, this always replaces the current instance, and it throws for a missing file
        /// instead of returning an unloaded instance.
        /// </summary>
        public static void Init(string fileName)
        {
            mInstance = new ClientConfig();

            if (!mInstance.InitFromFile(fileName))
                throw new NotConfiguredClientException(fileName);

            mInstance.InitializeClientComparers();
            mInstance.InitBufferPool();

            mInstance.mbInitialized = true;
        }

        public static void InitFromEmpty()
        {
            mInstance = new ClientConfig();
            mInstance.SetClientConfigData(new ClientConfigData());
            mInstance.InitializeClientComparers();
            mInstance.InitBufferPool();

            mInstance.mbInitialized = true;
        }

        /// <summary>
        /// Only the server and working mode are set; other values keep their ClientConfigData
        /// defaults. No comparers or buffer pool are set up on this path.
        /// </summary>
        public static void InitForGitServer(string server, string workingMode)
        {
            ClientConfigData data = new ClientConfigData();
            data.WorkspaceServer = server;
            data.WorkingMode = workingMode;

            mInstance = new ClientConfig();
            mInstance.SetClientConfigData(data);

            mInstance.mbInitialized = true;
        }

        public static void InitAndSetPathForConfigureClient(
            ClientConfigData data, string configFileFullPath)
        {
            mInstance = new ClientConfig();
            mInstance.SetClientConfigData(data);
            mInstance.InitializeClientComparers();
            mInstance.InitBufferPool();

            // The path is set by hand because InitFromFile is not called here; Save later uses it
            // to decide where to write.
            mInstance.mConfigFileFullPath = configFileFullPath;

            mInstance.mbInitialized = true;

            ConfigFileLocation.AddTestConfigFilePath(
                CLIENT_CONFIG_FILE_NAME, configFileFullPath);
        }

        public static bool IsFIPSCompliant()
        {
            // Checking the file first makes an unconfigured client report false instead of
            // reaching Get, whose unloaded instance would throw from ConfigData.
            if (!File.Exists(ConfigFileLocation.GetConfigFilePath(CLIENT_CONFIG_FILE_NAME)))
                return false;

            return Get().ConfigData.FIPSCompliant;
        }

        public bool IsInitialized()
        {
            return mbInitialized;
        }

        public static bool IsWebUI()
        {
            return mbIsWebUI;
        }

        public string GetDefaultServer()
        {
            return GetWorkspaceServer();
        }

        internal void SetCurrentWorkspace(string currentWorkspace)
        {
            ConfigData.CurrentWorkspace = currentWorkspace;
        }

        public ServerProfile GetDefaultProfile()
        {
            // Builds a new on-demand profile on each call, named with the localized default text.
            // It uses the stored workspace server, not the forced override that GetWorkspaceServer
            // honours.
            ServerProfile dummyProfile = new ServerProfile(
                ClientCommonLocalization.GetString(ClientCommonLocalization.Name.UsingDefaultConfiguration),
                ConfigData.WorkspaceServer,
                ConfigData.WorkingMode,
                ConfigData.SecurityConfig,
                ProfileConnectionType.OnDemand);

            return dummyProfile;
        }

        public ServerProfile CreateDefaultProfileForServer(string server)
        {
            ServerProfile dummyProfile = new ServerProfile(
                ClientCommonLocalization.GetString(ClientCommonLocalization.Name.UsingDefaultConfiguration),
                server,
                ConfigData.WorkingMode,
                ConfigData.SecurityConfig,
                ProfileConnectionType.OnDemand);

            return dummyProfile;
        }

        public void SetAuthData(string workingMode, string securityConfig)
        {
            // GetClientConfigData returns the same object that is held, so the change applies in
            // memory at once. Nothing reaches disk until Save.
            ClientConfigData data = GetClientConfigData();

            data.WorkingMode = workingMode;
            data.SecurityConfig = securityConfig;

            SetClientConfigData(data);
        }

        /// <summary>
        /// After this, the next Get builds a new instance and reloads the file. Buffer pool
        /// statistics are stopped so they do not keep running for a dropped instance.
        /// </summary>
        public static void Reset()
        {
            if (mInstance != null)
            {
                if (mInstance.mClientBufferPoolStats != null)
                    mInstance.mClientBufferPoolStats.Stop();

                mInstance = null;
            }

            UserInfo.Reset();
        }

        public string GetWorkspaceServer()
        {
            // The override wins only when it is non-empty; setting it to an empty string makes
            // this fall back to the configured server.
            if (!String.IsNullOrEmpty(mForcedWorkspaceServer))
                return mForcedWorkspaceServer;

            return ConfigData.WorkspaceServer;
        }

        public string GetCacheServer()
        {
            if (!String.IsNullOrEmpty(mForcedCacheServer))
                return mForcedCacheServer;

            return ConfigData.CacheServer;
        }

        public bool IsCacheServerDisabled()
        {
            // Once set, the flag is never cleared on this instance; only a new instance starts
            // with it false.
            return mbCacheServerDisabled;
        }

        public void DisableCacheServer()
        {
            mbCacheServerDisabled = true;
        }

        public void SetForcedWorkspaceServer(string wks)
        {
            mForcedWorkspaceServer = wks;
        }

        public void SetForcedCacheServer(string cacheserver)
        {
            mForcedCacheServer = cacheserver;
        }

        public string GetLanguage()
        {
            // Reads the field directly so that language lookup works before configuration,
            // returning an empty string instead of throwing.
            if (mClientConfigData == null)
                return string.Empty;

            return mClientConfigData.Language;
        }

        public bool IsForceLanguage()
        {
            if (mClientConfigData == null)
                return false;

            return mClientConfigData.IsForceLanguage();
        }

        public void EnableStackTrace()
        {
            // Session-only flag that makes DumpStackTrace return true whatever the config says.
            mbStackTraceSetForSession = true;
        }

        public void DisableSymlinksForPlasticFs()
        {
            ConfigData.SetSymlinkSupportOnWindows(false);
        }

        public void EnableNewWorkspaceTreeFormat()
        {
            ConfigData.EnableNewWorkspaceTreeFormat = "true";
        }

        public bool ShowPerformanceWarnings()
        {
            if (ConfigData == null)
                return true;

            return ConfigData.GetShowPerformanceWarnings();
        }

        public bool MergeWithPendingChanges()
        {
            if (ConfigData == null)
                return false;

            return ConfigData.GetMergeWithPendingChanges();
        }

        public void SetMergeWithPendingChanges(bool bMergeWithPendingChanges)
        {
            if (ConfigData == null)
                return;

            ConfigData.SetMergeWithPendingChanges(bMergeWithPendingChanges);
        }

        public bool DumpStackTrace()
        {
            // The session flag is checked before the configuration, so EnableStackTrace overrides
            // a stored false.
            if (mbStackTraceSetForSession)
                return true;

            if (ConfigData == null)
                return false;

            return ConfigData.GetDumpStackTrace();
        }

        public bool SetFilesAsReadOnly()
        {
            // This and the plain getters below go through ConfigData, so they throw
            // NotConfiguredClientException while no data is loaded.
            return ConfigData.GetKeepFilesAsReadOnly();
        }

        public bool SetRevisionFileDate()
        {
            return ConfigData.GetKeepRevisionFileDate();
        }

        public bool SupportSmbWorkspaces()
        {
            return ConfigData.GetSupportSmbWorkspaces();
        }

        public EolConversion GetAutoEolConversion()
        {
            return ConfigData.GetAutoEolConversion();
        }

        /// <summary>
        /// Returns true if lz4 is enabled in the config.
        /// </summary>
        /// <returns>True if enabled</returns>
        public bool EnableLz4InPlasticProto()
        {
            return ConfigData.EnableLz4InPlasticProto();
        }

        public bool EnableLeaveConnectionsOpen()
        {
            return ConfigData.EnableLeaveConnectionsOpen();
        }

        public bool IsSemanticMergeCrossPlatformEnabled()
        {
            return ConfigData.IsSemanticMergeCrossPlatformEnabled();
        }

        public bool IsCloudProfilesEnabled()
        {
            return ConfigData.IsCloudProfilesEnabled();
        }

        public bool PerformAddPlusCi()
        {
            return ConfigData.GetPerformAddPlusCi();
        }

        public bool CheckFileContentForChanged()
        {
            return ConfigData.GetCheckFileContentForChanged();
        }

        public bool CheckRevisionMetadataSize()
        {
            return ConfigData.GetCheckRevisionMetadataSize();
        }

        public bool UseChangeTrackerService()
        {
            return ConfigData.GetUseChangeTrackerService();
        }

        public ExtensionConfig[] GetExtensions()
        {
            return ConfigData.Extensions;
        }

        public SEIDWorkingMode GetSEIDWorkingMode()
        {
            // The working mode is stored as a string and converted to the enum on every call.
            return SEIDWorkingModeConverter.GetEnumWorkingMode(
                ConfigData.WorkingMode);
        }

        public string GetSecurityConfig()
        {
            return ConfigData.SecurityConfig;
        }

        public string GetCurrentWorkspace()
        {
            return ConfigData.CurrentWorkspace;
        }

        public static string GetAssemblyPath()
        {
            // GetCallingAssembly makes this the directory of the assembly whose code calls this
            // method, not of this class's assembly.
            return AssemblyLocation.GetAssemblyDirectory(
                Assembly.GetCallingAssembly());
        }

        public static bool IsConfigured()
        {
            return File.Exists(ConfigFileLocation.GetConfigFilePath(CLIENT_CONFIG_FILE_NAME));
        }

        public static bool IsValid()
        {
            // Short-circuit order avoids asking ClientConfigData to validate a file that does not
            // exist.
            return IsConfigured() &&
                ClientConfigData.IsValid(
                    ConfigFileLocation.GetConfigFilePath(CLIENT_CONFIG_FILE_NAME));
        }

        public static bool HasAuthInfoConfigured()
        {
            if (!IsConfigured())
                return false;

            ClientConfig config = Get();

            // Only null counts as missing, so empty strings pass. The workspace server may come
            // from the forced override rather than from the file.
            return (config.GetSecurityConfig() != null)
                && (config.GetWorkspaceServer() != null);
        }

        public ClientConfigData GetClientConfigData()
        {
            return ConfigData;
        }

        public string GetClientConfigFullPath() { return mConfigFileFullPath; }

        public MergeToolData GetMergeTools(EnumRevisionType type, string fileName)
        {
            // A missing list throws, while a list with no match for the file gives null through
            // the as cast.
            if (ConfigData.MergeTools == null)
            {
                throw new CmClientException("NO_MERGETOOL_DEFINED");
            }

            return GetTool(ConfigData.MergeTools, type, fileName) as MergeToolData;
        }

        public DiffToolData GetDiffTools(EnumRevisionType type, string path)
        {
            if (ConfigData.DiffTools == null)
            {
                throw new CmClientException("NO_DIFFTOOL_DEFINED");
            }

            DiffToolData diffTool = GetTool(ConfigData.DiffTools, type, path) as DiffToolData;
            if (diffTool != null)
                return diffTool;

            // On platforms other than Windows, an unmatched file falls back to the built-in image
            // diff tool; on Windows the result is null.
            if (!PlatformIdentifier.IsWindows())
                return ImageDiffToolConfig.GetBuiltInTool();

            return null;
        }

        ToolData GetTool(ToolData[] tools, EnumRevisionType type, string path)
        {
            // Only the file name is matched, so "src/a.cs" is tested as "a.cs". A null or empty
            // path is passed to the matcher unchanged.
            string fileName = string.IsNullOrEmpty(path) ?
                path : Path.GetFileName(path);

            // The first match in array order wins. A tool whose FileType is enDirectory is
            // considered for every revision type, not only directories.
            foreach (ToolData tool in tools)
            {
                if ((tool.FileType != type) &&
                    (tool.FileType != EnumRevisionType.enDirectory))
                    continue;

                if (ToolExtensionMatcher.IsMatch(fileName, tool.FileExtensions))
                {
                    return tool;
                }
            }

            return null;
        }

        public void Save(ClientConfigData data)
        {
            // The file is written before the reload, so the reload below reads exactly what was
            // saved.
            string fileName = GetValidClientConfigFileToSave();
            ClientConfigData.Save(fileName, data);

            // InitBufferPool below starts a new statistics run, so the old one is stopped first.
            if (mClientBufferPoolStats != null)
                mClientBufferPoolStats.Stop();

            UserInfo.Reset();

            lock (this)
            {
                // If the saved file is gone, the instance keeps its previous data and initialized
                // flag.
                if (!InitFromFile(fileName))
                    return;

                InitializeClientComparers();
                InitBufferPool();

                mbInitialized = true;
            }
        }

        public TriggerVariable[] GetTriggerVariables()
        {
            return ConfigData.TriggerVariables;
        }

        public string GetWkConfigDir()
        {
            if (mClientConfigData == null)
                return ".plastic";

            return mClientConfigData.WkConfigDir;
        }

        public short GetDownloadPoolSize()
        {
            // Values below 1, such as 0 or a negative number, are clamped to 1.
            if (ConfigData.DownloadPoolSize < 1)
                return 1;

            return ConfigData.DownloadPoolSize;
        }

        public long GetCheckinQueuesSize()
        {
            // Converts megabytes to bytes: a setting of 2 gives 2,097,152.
            return ConfigData.CheckinQueuesSize * 1024 * 1024;
        }

        public int GetUploadCompressionSize()
        {
            int value = ConfigData.UploadCompressionSize;
            // Out-of-range values reset to 1 rather than clamping to the nearest end: 0 gives 1,
            // 11 gives 1, and 5 stays 5.
            if (value < 1 || value > 10)
                return 1;
            return value;
        }

        public int GetSocketConnectTimeoutMillisec()
        {
            return ConfigData.SocketConnectTimeoutMillisec;
        }

        public UserAction GetPendingChangesOnSwitchAction()
        {
            UserAction result = ConfigData.GetPendingChangesOnSwitchAction();

            // The first call with no stored value takes the choice from the GUI client config and
            // persists it through Save. That writes client.conf and reloads this instance; later
            // calls read the stored value.
            if (result == UserAction.NotDefined)
            {
                result = GetPendingChangesOnSwitchActionFromGuiClientConf();
                ConfigData.SetPendingChangesOnSwitchAction(result);
                Save(ConfigData);
            }

            return result;
        }

        public bool IsWatcherEnabled()
        {
            return ConfigData.IsWatcherEnabled();
        }

        public int GetUploadReadPoolSize()
        {
            // Any value of 1 or less, including 0 or a negative number, yields 1.
            return (ConfigData.UploadReadPoolSize > 1) ?
                ConfigData.UploadReadPoolSize : 1;
        }

        public int GetUploadDataThreadCount()
        {
            return (ConfigData.Upload_SendDataThreadCount > 1) ?
                ConfigData.Upload_SendDataThreadCount : 1;
        }

        public bool IgnoreFsProt()
        {
            return ConfigData.GetIgnoreFsProt();
        }

        public bool IsDynamicBranchExplorerLayoutEnabled()
        {
            return ConfigData.IsDynamicBranchExplorerLayoutEnabled();
        }

        public bool IsNewWorkspaceTreeFormatEnabled()
        {
            return ConfigData.IsNewWorkspaceTreeFormatEnabled();
        }

        public bool IsSymlinkSupportEnabledOnWindows()
        {
            return ConfigData.IsSymlinkSupportEnabledOnWindows();
        }

        public string GetAlternativeCloudServer()
        {
            // Returns null instead of throwing while no data is loaded.
            if (mClientConfigData == null)
                return null;

            return mClientConfigData.AlternativeCloudServer;
        }

        public bool IsPurgeEnabled()
        {
            return ConfigData.IsPurgeEnabled();
        }

        private string GetForcedWorkspaceServer()
        {
            return mForcedWorkspaceServer;
        }

        internal int GetWatcherMaxAllowedEventsPerSecond()
        {
            return ConfigData.WatcherMaxAllowedEventsPerSecond;
        }

        private string GetForcedCacheServer()
        {
            return mForcedCacheServer;
        }

        UserAction GetPendingChangesOnSwitchActionFromGuiClientConf()
        {
            var config =
                Codice.CM.Client.Gui.GuiClientConfig.Get().Configuration;

            // The error setting takes precedence over the warning setting; with neither set, no
            // action is returned.
            if (config.ErrorPendingChangesOnSwitch)
                return UserAction.Fail;

            if (config.WarnMergeWithChangedItems)
                return UserAction.Warn;

            return UserAction.None;
        }

        ClientConfig() { }

        void InitializeClientComparers()
        {
            // Passes this instance to ServerLocator together with a server comparer, and gives
            // FSComparer a name comparer.
            ServerLocator.Get().Init(new CmServerComparer(), this);
            FSComparer.Get().Init(new NameComparer());
        }

        void InitBufferPool()
        {
            ClientConfigData data = GetClientConfigData();

            // A zero setting selects the default. A minimum of 0 KB gives 1024 bytes and 4 KB
            // gives 4096 bytes; a maximum of 0 MB gives 16 MB, or 16,777,216 bytes.
            FlexibleBufferPool bufferPool =
                FlexibleBufferPool.BuildPool(
                    data.BufferPool_MinBufferSizeInKB == 0 ?
                        DEFAULT_MIN_BUFFER_SIZE_BYTES :
                        data.BufferPool_MinBufferSizeInKB * 1024,
                    data.BufferPool_MaxBufferSizeInMB == 0 ?
                        DEFAULT_MAX_BUFFER_SIZE_BYTES :
                        data.BufferPool_MaxBufferSizeInMB * SIZE_1MB,
                    FlexibleBufferPoolConfig.GetNumBuffersBeforeWaitBySize(
                        data.BufferPool_NumBuffersBeforeWait,
                        BUFFER_POOL_DEFAULT_NUM_BUFFERS_BEFORE_WAIT),
                    FlexibleBufferPoolConfig.GetWaitTimesBySize(
                        data.BufferPool_WaitTime,
                        BUFFER_POOL_DEFAULT_WAIT_TIMES));

            // The pool becomes the process-wide shared one. The statistics handle is kept so Reset
            // and Save can stop it.
            FlexibleBufferPool.InitShared(bufferPool);

            mClientBufferPoolStats = ClientBufferPoolStats.Start(
                data.BufferPool_StatsFrequencyInMinutes, bufferPool);
        }

        bool InitFromFile(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return false;
            }

            SetClientConfigData(ClientConfigData.Load(fileName));

            // The path is remembered so Save writes back to the same file and ConfigData's error
            // can name it.
            mConfigFileFullPath = fileName;

            return true;
        }

        void SetClientConfigData(ClientConfigData data)
        {
            mClientConfigData = data;
        }

        static string GetValidClientConfigFileToSave()
        {
            // Prefers the path the current instance loaded from and falls back to the user config
            // folder. For a CmException keyed CLIENTCONF_WITH_ERRORS it uses ConfigFileLocation's
            // path instead, and for any other CmException the user folder.
            string configFileToSave = String.Empty;

            try
            {
                configFileToSave = Get().GetClientConfigFullPath();

                if (configFileToSave == null)
                {
                    configFileToSave = UserConfigFolder.GetConfigFile(
                        CLIENT_CONFIG_FILE_NAME);
                }
            }
            catch (CmException ex)
            {
                if (ex.KeyMessage == "CLIENTCONF_WITH_ERRORS")
                    configFileToSave =
                        ConfigFileLocation.GetConfigFilePath(
                            CLIENT_CONFIG_FILE_NAME);
                else
                    configFileToSave = UserConfigFolder.GetConfigFile(
                        CLIENT_CONFIG_FILE_NAME);
            }

            try
            {
                // Creates an empty file if needed so the later save has a target. When that is
                // denied, it switches to client.conf in the application directory and creates that
                // instead.
                if (!File.Exists(configFileToSave))
                {
                    FileStream fs = File.Create(configFileToSave);
                    fs.Close();
                }
            }
            catch (UnauthorizedAccessException)
            {
                configFileToSave = System.IO.Path.Combine(
                    ApplicationLocation.GetAppPath(), CLIENT_CONFIG_FILE_NAME);

                if (!File.Exists(configFileToSave))
                {
                    FileStream fs = File.Create(configFileToSave);
                    fs.Close();
                }
            }

            return configFileToSave;
        }

        ClientConfigData ConfigData
        {
            get
            {
                // The exception names the path the instance loaded from when one is known, and
                // otherwise the default location of client.conf.
                if (mClientConfigData == null)
                {
                    string configFile = ConfigFileLocation.GetConfigFilePath(
                        CLIENT_CONFIG_FILE_NAME);

                    if (mConfigFileFullPath != null)
                        configFile = mConfigFileFullPath;

                    throw new NotConfiguredClientException(configFile);
                }

                return mClientConfigData;
            }
        }

        /// <summary>
        /// The shared instance; each Init method replaces it and Reset clears it.
        /// </summary>
        static ClientConfig mInstance;

        ClientConfigData mClientConfigData;
        /// <summary>
        /// In-memory overrides, never written to the file and lost when the instance is replaced.
        /// </summary>
        string mForcedWorkspaceServer;
        string mForcedCacheServer;

        string mConfigFileFullPath;

        static bool mbIsWebUI = false;
        /// <summary>
        /// Set only at the end of a successful setup; Get uses it to skip loading.
        /// </summary>
        bool mbInitialized = false;
        bool mbCacheServerDisabled = false;
        bool mbStackTraceSetForSession = false;

        ClientBufferPoolStats mClientBufferPoolStats;

        static readonly ILog mLog = LogManager.GetLogger("ClientConfig");

        const int SIZE_1MB = 1024 * 1024;
        const int DEFAULT_MIN_BUFFER_SIZE_BYTES = 1024;
        const int DEFAULT_MAX_BUFFER_SIZE_BYTES = 16 * SIZE_1MB;
        /// <summary>
        /// Default passed with the configured value to FlexibleBufferPoolConfig, holding one
        /// buffer-count entry per buffer size.
        /// </summary>
        const string BUFFER_POOL_DEFAULT_NUM_BUFFERS_BEFORE_WAIT =
            "1KB=16384;2KB=4096;4KB=2048;8KB=1024;16KB=512;32KB=256;64KB=128;" +
            "128KB=96;256KB=48;512KB=24;1MB=20;2MB=20;4MB=20;8MB=10;16MB=10";
        const string BUFFER_POOL_DEFAULT_WAIT_TIMES = "0=100";

        public const string CLIENT_CONFIG_FILE_NAME = "client.conf";
    }
}
