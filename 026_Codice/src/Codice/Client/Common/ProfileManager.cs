/*
 * Keeps the list of server connection profiles, loading it from an XML file at creation and
 * writing it back on Save, plus an in-memory set of temporary profiles that is never written to
 * disk. Each factory method runs Init or its testing variant, so mData is non-null from then on.
 * Editing methods replace mData.Profiles with a new array. SetDefaultProfileForServer,
 * AddOrEditProfileByServer and SaveProfile call Save themselves, while AddProfile, DeleteProfile,
 * EditProfile and RenameProfile leave saving to the caller. Lookups by server use stored profiles
 * first and fall back to temporary ones only when none is stored.
 */
namespace Codice.Client.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Codice.CM.Common;

    using PlasticPipe;

    using Codice.Utils;

    using Codice.LogWrapper;

    public class ProfileManager
    {
        /// <summary>
        /// Keeps the given user info, then loads the profiles from the config file through Init.
        /// </summary>
        public static ProfileManager CreateWithUserInfo(
            BuildPlasticServer buildPlasticServer,
            UserInfo userInfo)
        {
            ProfileManager result = new ProfileManager();
            result.mBuildPlasticServer = buildPlasticServer;
            result.mUserInfo = userInfo;

            result.Init();
            return result;
        }

        /// <summary>
        /// Same as CreateWithUserInfo but without user info; SetUserInfoIfNotSet can supply it
        /// later.
        /// </summary>
        public static ProfileManager Create(BuildPlasticServer buildPlasticServer)
        {
            ProfileManager result = new ProfileManager();
            result.mBuildPlasticServer = buildPlasticServer;

            result.Init();
            return result;
        }

        /// <summary>
        /// Starts with an empty profile list and no config path, so Save writes nothing unless
        /// SetConfigFilePath is called first.
        /// </summary>
        public static ProfileManager CreateForTesting(BuildPlasticServer buildPlasticServer)
        {
            ProfileManager result = new ProfileManager();
            result.mBuildPlasticServer = buildPlasticServer;

            result.InitForTesting();
            return result;
        }

        /// <summary>
        /// Overrides the path computed by Init; Reset runs Init again, which recomputes the path.
        /// </summary>
        public void SetConfigFilePath(string configFilePath)
        {
            mConfigFileFullPath = configFilePath;
        }

        /// <summary>
        /// Only the first non-null user info is kept; later calls do nothing once one is set.
        /// </summary>
        public void SetUserInfoIfNotSet(UserInfo userInfo)
        {
            if (mUserInfo == null)
                mUserInfo = userInfo;
        }

        /// <summary>
        /// mData is cleared before Init so that a missing or unreadable file leads to an empty list
        /// instead of the old data. All temporary profiles are dropped afterwards.
        /// </summary>
        public void Reset()
        {
            mData = null;

            Init();

            mTemporaryProfiles = new TemporaryProfiles();
        }

        /// <summary>
        /// The name joins server, working mode and a fresh GUID with underscores, as
        /// "server_mode_guid", so repeated calls for one server still give distinct names. The
        /// profile is not added to the list.
        /// </summary>
        public static ServerProfile CreateProfile(
            string serverName,
            SEIDWorkingMode serverWorkingMode,
            string securityConfig)
        {
            ServerProfile result = new ServerProfile(
                string.Format(
                    "{0}_{1}_{2}",
                    serverName,
                    serverWorkingMode.ToString(),
                    Guid.NewGuid()),
                serverName,
                serverWorkingMode.ToString(),
                securityConfig,
                ProfileConnectionType.OnDemand);

            return result;
        }

        /// <summary>
        /// The profile is held only in memory and replaces any temporary profile already kept under
        /// the same server key.
        /// </summary>
        public void SaveTemporaryProfile(ServerProfile profile)
        {
            mTemporaryProfiles.SaveTemporaryProfile(profile, mBuildPlasticServer);
        }

        /// <summary>
        /// Works on a copy of the array. Among profiles whose Server string equals server exactly,
        /// the one named like profile becomes default and all others lose the flag. Profiles of
        /// other servers keep their flag, and the result is written to disk.
        /// </summary>
        public void SetDefaultProfileForServer(string server, ServerProfile profile)
        {
            List<ServerProfile> profilesList = new List<ServerProfile>(mData.Profiles);

            for (int i = profilesList.Count - 1; i >= 0; i--)
            {
                ServerProfile storeProfile = profilesList[i];

                if (!storeProfile.Server.Equals(server))
                    continue;

                storeProfile.IsDefault = storeProfile.Name.Equals(profile.Name);
            }

            mData.Profiles = profilesList.ToArray();

            Save();
        }

        /// <summary>
        /// Any temporary profile for the server is dropped first. If a stored profile matches by
        /// parsed server, the incoming profile takes that profile's name, which changes the
        /// caller's object, and replaces it by name. Otherwise the profile is added. Either way the
        /// list is saved.
        /// </summary>
        public void AddOrEditProfileByServer(ServerProfile profile)
        {
            mTemporaryProfiles.RemoveTemporaryProfile(profile.Server, mBuildPlasticServer);

            ServerProfile existingProfile = GetStoredProfileForServer(profile.Server);
            if (existingProfile == null)
            {
                AddProfile(profile);
                Save();
                return;
            }

            profile.Name = existingProfile.Name;
            EditProfile(profile);
            Save();
        }

        /// <summary>
        /// Returns false without adding when a stored profile already has the same server, working
        /// mode and security config strings, compared case-sensitively. Otherwise it adds the
        /// profile, saves and returns true.
        /// </summary>
        public bool SaveProfile(ServerProfile profile)
        {
            ServerProfile[] profilesArray = GetPersistentProfiles();

            foreach (ServerProfile storedProfile in profilesArray)
            {
                if (storedProfile.Server.Equals(profile.Server) &&
                    storedProfile.WorkingMode.Equals(profile.WorkingMode) &&
                    storedProfile.SecurityConfig.Equals(profile.SecurityConfig))
                {
                    return false;
                }
            }

            AddProfile(profile);
            Save();
            return true;
        }

        /// <summary>
        /// Returns the array held by mData itself, so changing an element changes the stored
        /// profile.
        /// </summary>
        public ServerProfile[] GetPersistentProfiles()
        {
            return mData.Profiles;
        }

        /// <summary>
        /// Stored profiles come first, then temporary ones; the null check guards against
        /// mData.Profiles being null.
        /// </summary>
        public List<ServerProfile> GetAllProfiles()
        {
            List<ServerProfile> result = new List<ServerProfile>();

            if (mData.Profiles != null)
                result.AddRange(mData.Profiles);

            result.AddRange(mTemporaryProfiles.GetTemporaryProfiles());

            return result;
        }

        /// <summary>
        /// The result lines up index by index with mData.Profiles; GetProfileServers builds the
        /// matching server list in the same order.
        /// </summary>
        public string[] GetProfileNames()
        {
            string[] result = new string[mData.Profiles.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = mData.Profiles[i].Name;
            }
            return result;
        }

        public string[] GetProfileServers()
        {
            string[] result = new string[mData.Profiles.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = mData.Profiles[i].Server;
            }
            return result;
        }

        /// <summary>
        /// Prefers the default profile, else the first one. For example, [A, B(default)] gives B
        /// and [A, B] gives A. A null server or a server with no profiles gives null.
        /// </summary>
        public ServerProfile GetProfileForServer(string server)
        {
            if (server == null) return null;

            List<ServerProfile> profiles = GetProfilesForServer(server);

            if (profiles == null || profiles.Count == 0) return null;

            foreach (ServerProfile profile in profiles)
            {
                if (profile.IsDefault) return profile;
            }

            return profiles[0];
        }

        /// <summary>
        /// Temporary profiles are consulted only when no stored profile matches. A server that
        /// fails to parse also finds no stored profiles and falls through to the temporary ones.
        /// </summary>
        public List<ServerProfile> GetProfilesForServer(string server)
        {
            if (server == null) return null;

            List<ServerProfile> storedProfiles = GetStoredProfilesForServer(server);
            if (storedProfiles != null && storedProfiles.Count > 0)
                return storedProfiles;

            return mTemporaryProfiles.GetTemporaryProfilesForServer(
                server, mBuildPlasticServer);
        }

        /// <summary>
        /// On a name clash the stored profile is a new object whose name has a GUID string
        /// appended, e.g. "work" followed by 36 GUID characters, so the caller's object is not the
        /// one kept. Nothing is saved here.
        /// </summary>
        public void AddProfile(ServerProfile profile)
        {
            if (GetProfile(profile.Name) != null)
            {
                profile = new ServerProfile(
                    profile.Name + Guid.NewGuid().ToString(),
                    profile.Server,
                    profile.WorkingMode,
                    profile.SecurityConfig,
                    profile.ConnectionType);
            }

            List<ServerProfile> profiles;
            if (mData.Profiles != null)
                profiles = new List<ServerProfile>(mData.Profiles);
            else
                profiles = new List<ServerProfile>();

            profiles.Add(profile);
            mData.Profiles = profiles.ToArray();

            mTemporaryProfiles.RemoveTemporaryProfile(profile.Server, mBuildPlasticServer);
        }

        /// <summary>
        /// Searching from the end, removes only the last profile with that name. The list is not
        /// saved.
        /// </summary>
        public void DeleteProfile(string name)
        {
            List<ServerProfile> profileList = new List<ServerProfile>(mData.Profiles);

            for (int i = profileList.Count - 1; i >= 0; i--)
            {
                if (profileList[i].Name == name)
                {
                    profileList.RemoveAt(i);
                    break;
                }
            }

            mData.Profiles = profileList.ToArray();
        }

        /// <summary>
        /// Compares names exactly and case-sensitively, over stored profiles only.
        /// </summary>
        public bool ExistsProfileWithName(string name)
        {
            foreach (ServerProfile profile in mData.Profiles)
            {
                if (profile.Name == name)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces the last stored profile whose name equals config.Name with config itself. If no
        /// name matches, the list is unchanged. The list is not saved.
        /// </summary>
        public void EditProfile(ServerProfile config)
        {
            List<ServerProfile> profileList = new List<ServerProfile>(mData.Profiles);

            for (int i = profileList.Count - 1; i >= 0; i--)
            {
                if (profileList[i].Name == config.Name)
                {
                    profileList[i] = config;
                    break;
                }
            }

            mData.Profiles = profileList.ToArray();
        }

        /// <summary>
        /// Requires both name and server to match, and renames the stored object in place, so
        /// references already handed out see the new name.
        /// </summary>
        public void RenameProfile(ServerProfile config, string newName)
        {
            List<ServerProfile> profileList = new List<ServerProfile>(mData.Profiles);

            for (int i = profileList.Count - 1; i >= 0; i--)
            {
                if (profileList[i].Name != config.Name
                    || profileList[i].Server != config.Server)
                    continue;

                profileList[i].Name = newName;
                break;
            }

            mData.Profiles = profileList.ToArray();
        }

        /// <summary>
        /// A null path, as after CreateForTesting, makes this do nothing.
        /// </summary>
        public void Save()
        {
            if (mConfigFileFullPath == null) return;
            Storage.Save(mData, mConfigFileFullPath);
        }

        ProfileManager() { }

        /// <summary>
        /// Linear search by exact name; AddProfile uses it to detect name clashes.
        /// </summary>
        ServerProfile GetProfile(string name)
        {
            if (mData.Profiles == null)
                return null;

            for (int i = 0; i < mData.Profiles.Length; i++)
            {
                if (mData.Profiles[i].Name == name)
                    return mData.Profiles[i];
            }

            return null;
        }

        /// <summary>
        /// A failure to compute the path is only logged at debug level. File.Exists returns false
        /// for a null path, so the manager then starts with an empty list. A missing file or a
        /// failed load also ends with an empty, non-null list.
        /// </summary>
        void Init()
        {
            try
            {
                mConfigFileFullPath = ConfigFileLocation.GetConfigFilePath(PROFILES_FILE_NAME);
            }
            catch (Exception ex)
            {
                mLog.DebugFormat(ex.Message);
            }

            if (File.Exists(mConfigFileFullPath))
            {
                mData = Storage.Load(mConfigFileFullPath);
            }

            if (mData == null)
            {
                mData = new ServerProfileData();
                mData.Profiles = new ServerProfile[0];
            }
        }

        void InitForTesting()
        {
            mData = new ServerProfileData();
            mData.Profiles = new ServerProfile[0];
        }

        ServerProfile GetStoredProfileForServer(string serverUrl)
        {
            List<ServerProfile> storedProfiles = GetStoredProfilesForServer(serverUrl);
            if (storedProfiles != null && storedProfiles.Count > 0)
                return storedProfiles[0];

            return null;
        }

        /// <summary>
        /// Returns null when there is no data or when the URL parses to the shared Invalid
        /// instance; the object casts make that check a reference comparison. Otherwise it returns
        /// a possibly empty list of profiles whose parsed server EqualsTo the parsed URL.
        /// </summary>
        List<ServerProfile> GetStoredProfilesForServer(string serverUrl)
        {
            if (mData == null || mData.Profiles == null)
                return null;

            List<ServerProfile> storedProfiles = new List<ServerProfile>();

            PlasticServer plasticServer =
                mBuildPlasticServer.FromString(serverUrl);
            if ((object)plasticServer == (object)PlasticServer.Invalid)
                return null;

            for (int i = 0; i < mData.Profiles.Length; i++)
            {
                if (plasticServer.EqualsTo(
                    mBuildPlasticServer.FromString(mData.Profiles[i].Server)))
                    storedProfiles.Add(mData.Profiles[i]);
            }

            return storedProfiles;
        }

        /// <summary>
        /// Reads and writes ServerProfileData as XML with XmlSerializer.
        /// </summary>
        static class Storage
        {
            /// <summary>
            /// FileMode.Create truncates any existing file, so the whole list is rewritten on every
            /// save as indented XML. The writer is disposed before the stream is closed so its
            /// buffered output reaches the file.
            /// </summary>
            internal static void Save(ServerProfileData data, string path)
            {
                FileStream stream =
                    new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
                System.Xml.XmlWriterSettings settings =
                    new System.Xml.XmlWriterSettings();

                settings.Indent = true;
                System.Xml.Serialization.XmlSerializer serializer =
                    new System.Xml.Serialization.XmlSerializer(typeof(ServerProfileData));
                System.Xml.XmlWriter xmlWriter =
                    System.Xml.XmlWriter.Create(stream, settings);
                try
                {
                    serializer.Serialize(xmlWriter, data);
                }
                finally
                {
                    if (xmlWriter != null)
                        xmlWriter.Dispose();
                }
                stream.Close();
            }

            /// <summary>
            /// Opens the file read-only and lets others keep reading it. A deserialization failure
            /// is logged, with the message as an error and the stack trace at debug level, and
            /// returns null, which Init turns into an empty list. The stream is closed in the
            /// finally block either way. Failures to open the file are not caught here.
            /// </summary>
            internal static ServerProfileData Load(string path)
            {
                ServerProfileData profileData = null;

                FileStream stream =
                    new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                try
                {
                    System.Xml.Serialization.XmlSerializer serializer =
                        new System.Xml.Serialization.XmlSerializer(typeof(ServerProfileData));

                    try
                    {
                        profileData =
                            (ServerProfileData)serializer.Deserialize(stream);
                    }
                    catch (Exception ex)
                    {
                        mLog.ErrorFormat("Profiles could not be loaded: {0}", ex.Message);
                        mLog.DebugFormat("Stack trace:{0}{1}",
                            Environment.NewLine, ex.StackTrace);
                        return null;
                    }
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }

                return profileData;
            }
        }

        /// <summary>
        /// Holds profiles in memory only, keyed by server string and compared without regard to
        /// case, so there is one temporary profile per key. Every public operation takes a lock on
        /// the dictionary.
        /// </summary>
        class TemporaryProfiles
        {
            /// <summary>
            /// Logs at info level when a profile is found and returns the first one, or null.
            /// </summary>
            internal ServerProfile GetTemporaryProfileForServer(string server,
                BuildPlasticServer buildPlasticServer)
            {
                List<ServerProfile> list =
                    GetTemporaryProfilesForServer(server, buildPlasticServer);

                if (list.Count > 0)
                {
                    mLog.InfoFormat("Using temporary profile for [{0}]", server);
                    return list[0];
                }

                return null;
            }

            /// <summary>
            /// Keys are unique ignoring case, so at most one profile can be returned. An unknown
            /// server gives an empty list, not null.
            /// </summary>
            internal List<ServerProfile> GetTemporaryProfilesForServer(string server,
                BuildPlasticServer buildPlasticServer)
            {
                List<ServerProfile> result = new List<ServerProfile>();

                lock (mValidProfiles)
                {
                    string serverKey = GetStoredProfileServer(server, buildPlasticServer);
                    if (serverKey == null)
                        return result;

                    foreach (string key in mValidProfiles.Keys)
                    {
                        if (key.Equals(serverKey))
                            result.Add(mValidProfiles[key]);
                    }

                    return result;
                }
            }

            /// <summary>
            /// When no existing key matches, the profile's own server string becomes the key. An
            /// entry already under that key is overwritten.
            /// </summary>
            internal void SaveTemporaryProfile(ServerProfile profile,
                BuildPlasticServer buildPlasticServer)
            {
                lock (mValidProfiles)
                {
                    string server = GetStoredProfileServer(profile.Server, buildPlasticServer);
                    if (server == null) server = profile.Server;

                    if (!mValidProfiles.ContainsKey(server))
                        mValidProfiles.Add(server, profile);
                    else
                        mValidProfiles[server] = profile;

                    mLog.InfoFormat(
                        "Temporary profile [{0}] to connect to [{1}] was saved",
                        profile.Name, server);
                }
            }

            /// <summary>
            /// A server with no matching key is ignored without logging.
            /// </summary>
            internal void RemoveTemporaryProfile(string server,
                BuildPlasticServer buildPlasticServer)
            {
                lock (mValidProfiles)
                {
                    string plasticServer = GetStoredProfileServer(server, buildPlasticServer);
                    if (plasticServer == null)
                        return;

                    mValidProfiles.Remove(plasticServer);
                    mLog.InfoFormat(
                        "Temporary profile for [{0}] server was removed", plasticServer);
                }
            }

            /// <summary>
            /// The copy is made under the lock, so callers can enumerate it while the set changes.
            /// </summary>
            internal List<ServerProfile> GetTemporaryProfiles()
            {
                lock (mValidProfiles)
                {
                    return new List<ServerProfile>(mValidProfiles.Values);
                }
            }

            /// <summary>
            /// The caller must hold the lock on mValidProfiles. An exact key match, ignoring case,
            /// wins. Otherwise only cloud servers are compared by parsed equality against every
            /// key, so a non-cloud server without an exact key yields null.
            /// </summary>
            string GetStoredProfileServer(string serverUrl,
                BuildPlasticServer buildPlasticServer)
            {
                if (mValidProfiles.ContainsKey(serverUrl))
                    return serverUrl;

                PlasticServer plasticServer =
                    buildPlasticServer.FromString(serverUrl);
                if (!plasticServer.IsCloud)
                    return null;

                foreach (string key in mValidProfiles.Keys)
                {
                    if (plasticServer.EqualsTo(
                        buildPlasticServer.FromString(key)))
                        return key;
                }

                return null;
            }

            Dictionary<string, ServerProfile> mValidProfiles =
                new Dictionary<string, ServerProfile>(StringComparer.OrdinalIgnoreCase);

            static readonly ILog mLog = LogManager.GetLogger("ServerProfile");
        }

        /// <summary>
        /// ConfigFileLocation resolves this name to the full path that Init loads from and Save
        /// writes to.
        /// </summary>
        const string PROFILES_FILE_NAME = "profiles.conf";

        ServerProfileData mData;

        string mConfigFileFullPath;

        BuildPlasticServer mBuildPlasticServer;

        UserInfo mUserInfo;

        TemporaryProfiles mTemporaryProfiles = new TemporaryProfiles();

        static readonly ILog mLog = LogManager.GetLogger("ServerProfile");
    }
}
