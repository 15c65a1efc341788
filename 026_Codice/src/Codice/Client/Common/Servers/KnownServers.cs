/*
 * Builds the ordered list of servers a client can offer to connect to. It merges recently used
 * servers (read from a file of name-and-date lines, kept only if used in the last 30 days, and
 * sorted newest first), servers from persistent profiles, entries from a servers file, the
 * configured default server, "local" for DVCS editions and, for cloud editions, a server list
 * fetched through the web API. Every merge keeps the first list's order and appends a later entry
 * only when no case-insensitive match is already present, so earlier sources win. AddRecent loads
 * the recent file, refreshes or adds one entry with the current time, and writes the file back.
 * The cloud list is static state shared by the process and guarded by a lock: it is fetched once
 * and then reused until Reset clears it, and InitializeForWindows can seed it with a single server
 * instead.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.LogWrapper;
using Codice.Client.Commands;
using Codice.Utils;
using PlasticGui.WebApi;
using PlasticGui.WebApi.Responses;

namespace Codice.Client.Common.Servers
{
    public static class KnownServers
    {
        /// <summary>
        /// Makes every later load and save of the recent-servers list use this path instead of the
        /// config-file location.
        /// </summary>
        public static void InitRecentlyUsedForTesting(string recentlyUsedPath)
        {
            RecentlyUsed.InitForTesting(recentlyUsedPath);
        }

        /// <summary>
        /// True for a cloud edition whose cloud list has been neither fetched nor seeded, which
        /// means the next Get would call the web API.
        /// </summary>
        public static bool NeedsToQueryCloudServer()
        {
            return
                EditionToken.IsCloudEdition() &&
                !ServersFromCloud.IsInitialized;
        }

        /// <summary>
        /// Recent servers come first, newest first, followed by each server from the other sources
        /// that is not already present ignoring case.
        /// </summary>
        public static List<string> Get(
            IPlasticWebRestApi restApi,
            ProfileManager profileManager)
        {
            return CombineServers.Combine(
                RecentlyUsed.GetList(),
                GetAllKnownServers(restApi, profileManager));
        }

        /// <summary>
        /// Same list as Get, with extraServers appended afterwards when they are not already
        /// present, so caller-supplied servers come last.
        /// </summary>
        public static List<string> GetCombined(
            List<string> extraServers,
            IPlasticWebRestApi restApi,
            ProfileManager profileManager)
        {
            List<string> knownServers = CombineServers.Combine(
                RecentlyUsed.GetList(),
                GetAllKnownServers(restApi, profileManager));
            return CombineServers.Combine(knownServers, extraServers);
        }

        /// <summary>
        /// Unlike GetCombined, this leaves out recently used servers and takes profile servers only
        /// from profiles whose connection type is automatic.
        /// </summary>
        public static List<string> GetCombinedServersForRepositoryList(
            List<string> extraServers,
            IPlasticWebRestApi restApi,
            ProfileManager profileManager)
        {
            return CombineServers.Combine(
                GetServersForRepositoryList(restApi, profileManager),
                extraServers);
        }

        /// <summary>
        /// This is a read-modify-write of the recent file. Loading drops entries older than 30
        /// days, and the file is then overwritten with what remains plus this server, so expired
        /// lines disappear from disk on each call.
        /// </summary>
        public static void AddRecent(string server)
        {
            RecentlyUsedServers recentlyUsedServers =
                RecentlyUsed.GetRecentlyUsedServers();

            recentlyUsedServers.AddRecent(server, DateTime.Now);

            RecentlyUsedServersSerializer.Save(
                recentlyUsedServers.Get(),
                RecentlyUsed.GetFile());
        }

        public static List<string> GetServersForRepositoryList(
            IPlasticWebRestApi restApi,
            ProfileManager profileManager)
        {
            List<string> fromProfiles = ServersFromProfiles.GetFromAutomatic(profileManager);
            return GetServers(restApi, fromProfiles);
        }

        static List<string> GetAllKnownServers(
            IPlasticWebRestApi restApi,
            ProfileManager profileManager)
        {
            List<string> fromProfiles = ServersFromProfiles.GetAll(profileManager);
            return GetServers(restApi, fromProfiles);
        }

        /// <summary>
        /// The result order is profile servers, then servers-file entries, then "local" for DVCS
        /// editions when it is missing. The default server goes in front next, and cloud servers
        /// are appended last. An unconfigured client returns before the default and cloud steps.
        /// </summary>
        static List<string> GetServers(
            IPlasticWebRestApi restApi,
            List<string> fromProfiles)
        {
            List<string> fromFiles = PlasticServersFile.GetServers();

            List<string> result = CombineServers.Combine(
                fromProfiles, fromFiles);

            // The check ignores case, so a "LOCAL" entry from a profile suppresses this addition.
            if (!ServerList.ContainsIgnoringCase(result, "local") &&
                EditionToken.IsDvcsEdition())
                result.Add("local");

            if (!ClientConfig.IsConfigured())
                return result;

            // InsertFirst only inserts when the server is absent, so a default server already
            // listed, for example from a profile, keeps its current position rather than moving to
            // the front.
            CombineServers.InsertFirst(
                ClientConfig.Get().GetDefaultServer(), result);

            if (!EditionToken.IsCloudEdition())
                return result;

            // The web API token is built here on each call, before ServersFromCloud decides
            // whether its cache already holds the list.
            return CombineServers.Combine(result,
                ServersFromCloud.GetServers(
                    restApi,
                    CmConnection.Get().BuildWebApiTokenForCloudEditionDefaultUser()));
        }

        /// <summary>
        /// Reads the recent-servers file and resolves its location. The path set by InitForTesting
        /// takes precedence over the config-file location.
        /// </summary>
        static class RecentlyUsed
        {
            internal static List<RecentlyUsedServers.Recent> GetList()
            {
                List<RecentlyUsedServers.Recent> result =
                    GetRecentlyUsedServers().Get();

                // The comparer sorts by LastUse descending and breaks ties by server name, so the
                // most recently used server is first.
                result.Sort(new RecentlyUsedServerComparer());

                return result;
            }

            internal static RecentlyUsedServers GetRecentlyUsedServers()
            {
                RecentlyUsedServers result = new RecentlyUsedServers();

                result.Init(
                    RecentlyUsedServersSerializer.Load(
                        GetFile(),
                        delegate (RecentlyUsedServers.Recent recent) {
                            // TimeSpan.Days counts whole days only. An entry 30 days and 23 hours
                            // old gives 30 and is kept, while one 31 days old is dropped.
                            return (DateTime.Now - recent.LastUse).Days <= AGE_LIMIT_IN_DAYS;
                        }));

                return result;
            }

            internal static string GetFile()
            {
                if (mPath != null)
                    return mPath;

                return ConfigFileLocation.GetConfigFilePath(RECENTLY_USED_SERVERS_FILE);
            }

            internal static void InitForTesting(string path)
            {
                mPath = path;
            }

            class RecentlyUsedServerComparer : IComparer<RecentlyUsedServers.Recent>
            {
                int IComparer<RecentlyUsedServers.Recent>.Compare(
                    RecentlyUsedServers.Recent recentX,
                    RecentlyUsedServers.Recent recentY)
                {
                    // Returning -1 when X is later puts later dates earlier, which reverses the
                    // usual ascending order.
                    if (recentX.LastUse > recentY.LastUse)
                        return -1;

                    if (recentX.LastUse < recentY.LastUse)
                        return 1;

                    return recentX.Server.CompareTo(recentY.Server);
                }
            }

            const string RECENTLY_USED_SERVERS_FILE = "recentservers.conf";
            const int AGE_LIMIT_IN_DAYS = 30;
            static string mPath;
        }

        /// <summary>
        /// Merges server lists without case-insensitive duplicates while preserving the order of
        /// the first list. The ForTesting members expose the internal overloads unchanged.
        /// </summary>
        public static class CombineServers
        {
            public static List<string> CombineForTesting(
                List<RecentlyUsedServers.Recent> recentServers,
                List<string> storedServers)
            {
                return Combine(recentServers, storedServers);
            }

            public static List<string> CombineForTesting(
                List<string> listA, List<string> listB)
            {
                return Combine(listA, listB);
            }

            public static void InsertFirstForTesting(
                string server, List<string> servers)
            {
                InsertFirst(server, servers);
            }

            /// <summary>
            /// Recent servers are copied without a duplicate check, and stored servers are added
            /// only when not yet present. For example, recent ["srv:8087"] and stored ["SRV:8087",
            /// "local"] give ["srv:8087", "local"].
            /// </summary>
            internal static List<string> Combine(
                List<RecentlyUsedServers.Recent> recentServers,
                List<string> storedServers)
            {
                List<string> result = new List<string>();

                foreach(RecentlyUsedServers.Recent recent in recentServers)
                    result.Add(recent.Server);

                foreach(string stored in storedServers)
                {
                    if (!ServerList.ContainsIgnoringCase(result, stored))
                        result.Add(stored);
                }

                return result;
            }

            /// <summary>
            /// Builds a new list, so neither input is modified. Duplicates already inside listA are
            /// kept as they are, and only entries from listB are checked against the growing
            /// result.
            /// </summary>
            internal static List<string> Combine(
                List<string> listA, List<string> listB)
            {
                List<string> result = new List<string>(listA);

                foreach(string serverFromB in listB)
                {
                    if (!ServerList.ContainsIgnoringCase(result, serverFromB))
                        result.Add(serverFromB);
                }

                return result;
            }

            /// <summary>
            /// Mutates the given list in place and does nothing when the server is present under
            /// any casing.
            /// </summary>
            internal static void InsertFirst(string server, List<string> servers)
            {
                if (!ServerList.ContainsIgnoringCase(servers, server))
                    servers.Insert(0, server);
            }
        }

        internal static class ServersFromProfiles
        {
            internal static List<string> GetAll(ProfileManager profileManager)
            {
                return GetList(false, profileManager);
            }

            internal static List<string> GetFromAutomatic(ProfileManager profileManager)
            {
                return GetList(true, profileManager);
            }

            /// <summary>
            /// A null or empty profile array gives an empty list. Duplicate servers across profiles
            /// collapse to the first spelling met, and the filter skips any profile whose
            /// connection type is not Automatic.
            /// </summary>
            static List<string> GetList(bool bAutomaticOnly, ProfileManager profileManager)
            {
                List<string> result = new List<string>();

                ServerProfile[] profiles = profileManager.GetPersistentProfiles();

                if (profiles == null || profiles.Length == 0)
                    return result;

                foreach(ServerProfile profile in profiles)
                {
                    if (bAutomaticOnly && profile.ConnectionType != ProfileConnectionType.Automatic)
                        continue;

                    string server = profile.Server;

                    if (!ServerList.ContainsIgnoringCase(result, server))
                        result.Add(server);
                }

                return result;
            }
        }

        static class ServerList
        {
            /// <summary>
            /// Performs a linear scan with ordinal, case-insensitive comparison, so each merge
            /// above costs time proportional to the product of the list lengths.
            /// </summary>
            internal static bool ContainsIgnoringCase(List<string> list, string server)
            {
                foreach(string item in list)
                {
                    if (string.Equals(item, server, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Reads one server per trimmed line from the servers file in the config location. It skips
        /// lines starting with "//" as well as case-insensitive duplicates, and returns an empty
        /// list when the file does not exist.
        /// </summary>
        static class PlasticServersFile
        {
            internal static List<string> GetServers()
            {
                List<string> result = new List<string>();

                string path = ConfigFileLocation.GetConfigFilePath(SERVERS_FILE);

                if (!File.Exists(path))
                    return result;

                using (StreamReader reader = new StreamReader(path))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        line = line.Trim();

                        if (line.StartsWith("//"))
                            continue;

                        if (!ServerList.ContainsIgnoringCase(result, line))
                            result.Add(line);
                    }

                    return result;
                }
            }

            const string SERVERS_FILE = "plastic.servers";
        }

        public static class ServersFromCloud
        {
            /// <summary>
            /// This becomes true once any list is cached. That includes the empty list stored after
            /// a failed fetch, so a failure is not retried until Reset.
            /// </summary>
            internal static bool IsInitialized
            { 
                get
                {
                    lock(mLock)
                    {
                        return mCachedList != null;
                    }
                }
            }

            /// <summary>
            /// Replaces any cached list with just this server, so no web API call is made for cloud
            /// servers until Reset.
            /// </summary>
            public static void InitializeForWindows(string defaultCloudServer)
            {
                lock(mLock)
                {
                    mCachedList = new List<string>();
                    mCachedList.Add(defaultCloudServer);
                }
            }

            /// <summary>
            /// Clearing the cache makes the next GetServers query the web API again.
            /// </summary>
            public static void Reset()
            {
                lock(mLock)
                {
                    mCachedList = null;
                }
            }

            /// <summary>
            /// Always starts with "local", then adds the cached cloud servers. When the caller
            /// merges this into a list that already has "local", Combine drops the duplicate.
            /// </summary>
            internal static List<string> GetServers(
                IPlasticWebRestApi restApi,
                string webApiToken)
            {
                List<string> result = new List<string>();
                result.Add("local");

                result.AddRange(GetCachedCloudServers(restApi, webApiToken));

                return result;
            }

            /// <summary>
            /// The lock is held across the web call, so concurrent first callers wait for a single
            /// fetch instead of each querying. Later calls return the same cached list instance.
            /// </summary>
            static List<string> GetCachedCloudServers(
                IPlasticWebRestApi restApi,
                string webApiToken)
            {
                lock(mLock)
                {
                    if (mCachedList != null)
                        return mCachedList;

                    mCachedList = TryGetCloudServers(restApi, webApiToken);
                    return mCachedList;
                }
            }

            /// <summary>
            /// Any exception is logged with its message and stack trace and turned into an empty
            /// list, which GetCachedCloudServers then caches.
            /// </summary>
            static List<string> TryGetCloudServers(
                IPlasticWebRestApi restApi,
                string webApiToken)
            {
                try
                {
                    return GetCloudServers(restApi, webApiToken);
                }
                catch(Exception ex)
                {
                    mLog.ErrorFormat("There was an error retrieving Cloud organizations: {0}", ex.Message);
                    mLog.DebugFormat("StackTrace:{0}{1}", Environment.NewLine, ex.StackTrace);
                    return new List<string>(0);
                }
            }

            /// <summary>
            /// Sets the token on the shared restApi before the query. A response that carries an
            /// Error yields an empty list rather than its CloudServers.
            /// </summary>
            static List<string> GetCloudServers(
                IPlasticWebRestApi restApi,
                string webApiToken)
            {
                restApi.SetToken(webApiToken);

                OrganizationsResponse response =
                     restApi.GetCloudServers();

                List<string> result = new List<string>();

                if (response.Error != null)
                    return result;

                return response.CloudServers;
            }

            static readonly ILog mLog = LogManager.GetLogger("KnownServers.CloudEdition");
            static object mLock = new object();
            /// <summary>
            /// Null means the list has not been fetched or seeded yet. This field is read and
            /// written only under mLock.
            /// </summary>
            static List<string> mCachedList = null;
        }
    }

    /// <summary>
    /// Holds the recent entries in memory. Init adopts the given list itself, and Get returns that
    /// same list object, so the serializer, the sorter and AddRecent all work on one shared list.
    /// </summary>
    public class RecentlyUsedServers
    {
        public class Recent
        {
            public string Server;
            public DateTime LastUse;

            public Recent(
                string server,
                DateTime lastUse)
            {
                Server = server;
                LastUse = lastUse;
            }
        }

        public void Init(List<Recent> recent)
        {
            mRecentServers = recent;
        }

        public List<Recent> Get()
        {
            return mRecentServers;
        }

        /// <summary>
        /// Matching ignores case. The stored spelling is replaced by the latest one, but LastUse
        /// only moves forward. For example, if "Srv" was used on day 5, AddRecent("srv", day 3)
        /// renames the entry to "srv" and keeps day 5.
        /// </summary>
        public void AddRecent(string server, DateTime now)
        {
            foreach(Recent recent in mRecentServers)
            {
                if (string.Equals(recent.Server, server, StringComparison.OrdinalIgnoreCase))
                {
                    recent.Server = server; // update the server with the cased one
                    if (recent.LastUse < now)
                        recent.LastUse = now;
                    return;
                }
            }

            mRecentServers.Add(new Recent(server, now));
        }

        List<Recent> mRecentServers = new List<Recent>();
    }

    public static class RecentlyUsedServersSerializer
    {
        /// <summary>
        /// Overwrites the file with one "server date" line per entry. The date is written as
        /// yyyy-MM-dd, so the time of day is lost and reloaded entries fall at midnight.
        /// </summary>
        public static void Save(List<RecentlyUsedServers.Recent> recentServers, string path)
        {
            using (StreamWriter writer = new StreamWriter(path))
            {
                foreach(RecentlyUsedServers.Recent recent in recentServers)
                    writer.WriteLine(string.Format("{0} {1:yyyy-MM-dd}",
                        recent.Server, recent.LastUse));
            }
        }

        /// <summary>
        /// A missing file gives an empty list. Blank lines, lines starting with "#", unparsable
        /// lines and entries rejected by the filter are skipped.
        /// </summary>
        public static List<RecentlyUsedServers.Recent> Load(
            string path, Predicate<RecentlyUsedServers.Recent> filter)
        {
            if (!File.Exists(path))
                return new List<RecentlyUsedServers.Recent>();

            Dictionary<string, RecentlyUsedServers.Recent> loadedRecentServers =
                new Dictionary<string, RecentlyUsedServers.Recent>();

            using (StreamReader reader = new StreamReader(path))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();

                    if (line.Length == 0)
                        continue;

                    if (line.StartsWith(COMMENT_START))
                        continue;

                    RecentlyUsedServers.Recent recent = ParseLine(line);
                    if (recent != null && filter(recent))
                    {
                        StoreUnique(recent, loadedRecentServers);
                    }
                }

                // The result follows the dictionary's value order, and RecentlyUsed.GetList sorts
                // it afterwards.
                return new List<RecentlyUsedServers.Recent>(loadedRecentServers.Values);
            }
        }

        /// <summary>
        /// Keys are the exact server strings with the dictionary's default comparer, so "Srv" and
        /// "srv" lines stay separate. A repeated line keeps the later of the two dates.
        /// </summary>
        static void StoreUnique(
            RecentlyUsedServers.Recent recent,
            Dictionary<string, RecentlyUsedServers.Recent> loadedRecentServers)
        {
            if (recent == null)
                return;

            RecentlyUsedServers.Recent existing;
            if (!loadedRecentServers.TryGetValue(recent.Server, out existing))
            {
                loadedRecentServers.Add(recent.Server, recent);
                return;
            }

            if (existing.LastUse < recent.LastUse)
                existing.LastUse = recent.LastUse;
        }

        /// <summary>
        /// Splits the line at its last space, so a server name containing spaces survives. A line
        /// such as "a b &lt;date&gt;" gives server "a b", while a line with no space or an
        /// unparsable date gives null.
        /// </summary>
        static RecentlyUsedServers.Recent ParseLine(string line)
        {
            int lastSpaceIdx = line.LastIndexOf(' ');

            if (lastSpaceIdx == -1)
                return null;

            string date = line.Substring(lastSpaceIdx + 1);

            DateTime lastUse;
            if (!DateTime.TryParse(date, out lastUse))
                return null;

            return new RecentlyUsedServers.Recent(
                line.Remove(lastSpaceIdx).TrimEnd(), lastUse);
        }

        const string COMMENT_START = "#";
    }
}
