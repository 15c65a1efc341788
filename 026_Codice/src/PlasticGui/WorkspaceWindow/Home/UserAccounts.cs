/*
 * Builds the account list by merging every persisted server profile with the profile derived from
 * the client configuration, grouping profiles under one account when type and user name match (and
 * server too for on-prem), then sorting the result. Save, edit and delete operations write through
 * ProfilesConfig and ConfigurationActions. After an edit or delete, the client configuration is
 * pointed at a surviving profile or its auth info is cleared. Failures while reading either
 * source, or while building an account from one profile, are logged and skipped rather than
 * thrown. Accounts saved with the "*@cloud" server can later be completed with a concrete cloud
 * server.
 */
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.Connection;
using Codice.Client.Common.Threading;

using Codice.CM.Common;
using Codice.LogWrapper;

using PlasticGui.Configuration.TeamEdition;
using PlasticGui.WebApi;

namespace PlasticGui.WorkspaceWindow.Home
{
    public static class UserAccounts
    {
        /// <summary>
        /// Reads the live configuration sources; a null from either reader, after a logged failure,
        /// just contributes no accounts.
        /// </summary>
        public static List<UserAccount> Load()
        {
            return Load(
                GetClientConfigData(),
                GetServerProfiles(),
                EditionToken.IsCloudEdition());
        }

        /// <summary>
        /// Persisted profiles are added first, so the client-config profile merges into an existing
        /// account when type and user name match. The account that receives it is flagged
        /// HasClientConfProfile, which later decides whether editing or deleting that account
        /// rewrites the client configuration.
        /// </summary>
        public static List<UserAccount> Load(
            ClientConfigData clientConfig,
            ServerProfile[] profiles,
            bool isCloudEdition)
        {
            List<UserAccount> result = new List<UserAccount>();

            UserNameResolver userResolver = new UserNameResolver();

            AddProfiles(result, userResolver, profiles);

            UserAccount clientConfigAccount = AddClientConfProfile(
                result,
                clientConfig,
                userResolver,
                isCloudEdition);

            if (clientConfigAccount != null)
                clientConfigAccount.HasClientConfProfile = true;

            // Sorts by AccountType enum order, then user name, server and profile servers; see
            // UserAccountComparer.
            result.Sort(new UserAccountComparer());

            return result;
        }

        public static void SetCloudServerToIncompleteAccounts(string cloudServer)
        {
            SetCloudServerToIncompleteProfiles(cloudServer);
            SetCloudServerToIncompleteClientConfig(cloudServer);
        }

        public static void SaveAccountWithFirstAvailableServer(
            string user,
            string clearPassword,
            List<string> organizations,
            string authProviderUrlAction,
            IPlasticWebRestApi restApi,
            IProgressControls progressControls,
            System.Action<string> onAccountCreated,
            SEIDWorkingMode workingMode)
        {
            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.GettingSSOProviders));

            PlasticGui.WebApi.Responses.SsoProvidersResponse ssoProvidersResponse = null;
            string resultOrganization = null;

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Organizations are tried in list order; the first match wins, and the return
                    // leaves the whole delegate. ssoProvidersResponse keeps the last response
                    // fetched, so its Error is still checked afterwards when nothing matched.
                    foreach (string org in organizations)
                    {
                        ssoProvidersResponse = restApi.GetSSOProviders(org);
                        foreach (PlasticGui.WebApi.Responses.SsoProvider ssoProvider
                                 in ssoProvidersResponse.SSOProviders)
                        {
                            if (ssoProvider.UrlAction.Equals(authProviderUrlAction))
                            {
                                resultOrganization = org;
                                return;
                            }
                        }
                    }
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // An Error on the last fetched response aborts without saving anything.
                    if (ssoProvidersResponse != null && ssoProvidersResponse.Error != null)
                    {
                        ExceptionsHandler.HandleError(ssoProvidersResponse.Error.Message);
                        return;
                    }

                    // With no matching organization the account is stored against "*@cloud", which
                    // SetCloudServerToIncompleteAccounts can later replace with a real server.
                    SaveAccount(
                        string.IsNullOrEmpty(resultOrganization) ? "*@cloud" : resultOrganization,
                        workingMode,
                        user,
                        clearPassword,
                        onAccountCreated);

                    if (string.IsNullOrEmpty(resultOrganization))
                        return;

                    PlasticGui.Configuration.CloudEdition.Welcome.GetWelcomePage.Run(restApi, resultOrganization, false);

                    Codice.Client.Common.EventTracking.TrackFeatureUseEvent.For(
                       PlasticGui.EventTracking.GetEventCloudOrganization.FromData(user, resultOrganization),
                       "home panel save account");
                });
        }

        /// <summary>
        /// Writes auth info to the client configuration only when none is configured yet, so the
        /// first saved account becomes the client default. It then persists the server profile and,
        /// for a cloud profile, adds a local-server profile if none exists. For SSO and OIDC modes
        /// it stores a token, and finally notifies onAccountCreated. Returns whatever
        /// ProfilesConfig.SaveProfile returned, which may be null.
        /// </summary>
        public static ServerProfile SaveAccount(
            string server,
            SEIDWorkingMode workingMode,
            string user,
            string clearPassword,
            System.Action<string> onAccountCreated = null,
            string proxy = null)
        {
            //NOTE: must save client conf before the server profile
            if (!ClientConfig.HasAuthInfoConfigured())
            {
                ConfigurationActions.SaveClientConfig(
                    server, workingMode, user, clearPassword, proxy);
            }

            ServerProfile profile = ProfilesConfig.SaveProfile(
                server, workingMode,
                user, clearPassword);

            // EditAccount treats a null profile here as a failed save and stops before deleting
            // anything.
            if (profile != null && profile.IsCloud())
                CreateLocalProfileIfRequired(profile);

            if (workingMode == SEIDWorkingMode.SSOWorkingMode ||
                workingMode == SEIDWorkingMode.OIDCWorkingMode)
            {
                // In these modes the clearPassword argument is what gets saved as the token.
                Plastic.API.SaveToken(server, user, clearPassword);
            }

            if (onAccountCreated != null)
                onAccountCreated(user);

            return profile;
        }

        /// <summary>
        /// Picks the account to fall back on when one is removed: first among accounts of the same
        /// type, then among all accounts. Returns null when the account is not in the list or is
        /// the only one. Example: for [Cloud X, OnPrem Y] with target X, the same-type list [X]
        /// yields null, so the full list is used and Y is returned.
        /// </summary>
        public static UserAccount FindNearestAccount(
            UserAccount account,
            List<UserAccount> accounts)
        {
            if (!accounts.Contains(account))
                return null;

            if (accounts.Count == 1)
                return null;

            List<UserAccount> accountsByType = accounts
                .Where(x => x.AccountType == account.AccountType)
                .ToList();

            UserAccount result = FindNearest(account, accountsByType);
            if (result != null)
                return result;

            return FindNearest(account, accounts);
        }

        /// <summary>
        /// Returns the element before target, or the second element when target is first; for
        /// example, [A, B, C] gives A for B and B for A. Returns default(T) when target is absent
        /// or alone. Contains and IndexOf use T's equality, and the first occurrence counts.
        /// </summary>
        static T FindNearest<T>(T target, List<T> list)
        {
            if (!list.Contains(target))
                return default(T);

            if (list.Count == 1)
                return default(T);

            int targetIndex = list.IndexOf(target);
            if (targetIndex == 0)
                return list[1];

            return list[targetIndex - 1];
        }

        /// <summary>
        /// Saves the edited values first and, only if that yields a profile, removes the old
        /// account's profiles. The client configuration then points at the edited profile if the
        /// old account owned it. No local profile is created afterwards here, since SaveAccount
        /// already handles that for cloud profiles.
        /// </summary>
        public static void EditAccount(
            UserAccount account,
            string server,
            SEIDWorkingMode workingMode,
            string user,
            string clearPassword,
            string proxy)
        {
            ServerProfile editedProfile = SaveAccount(
                server,
                workingMode,
                user,
                clearPassword,
                null,
                proxy);

            if (editedProfile == null)
                return;

            // Reloading after the save puts the new profile into the list FindProfilesToDelete
            // checks for shared names, so a profile sharing a name with the edited one is kept.
            DeleteAccountProfiles(account, Load());

            UpdateClientConfigAfterDeletingAccount(
                account, editedProfile, false);
        }

        /// <summary>
        /// Removes the account's profiles, then repoints the client configuration at the first
        /// profile of the nearest remaining account. If no other account exists, it clears the
        /// client auth info. accounts must still contain accountToDelete, because
        /// FindNearestAccount returns null otherwise and auth info would be cleared.
        /// </summary>
        public static void DeleteAccount(
            UserAccount accountToDelete,
            List<UserAccount> accounts)
        {
            DeleteAccountProfiles(accountToDelete, accounts);

            UserAccount fallbackAccount = FindNearestAccount(accountToDelete, accounts);
            if (fallbackAccount == null)
            {
                ConfigurationActions.ClearAuthInfoFromClientConfig();
                return;
            }

            UpdateClientConfigAfterDeletingAccount(
                accountToDelete,
                fallbackAccount.Profiles.FirstOrDefault(),
                fallbackAccount.AccountType == UserAccount.Type.Cloud);
        }

        static void DeleteAccountProfiles(
            UserAccount accountToDelete,
            List<UserAccount> accounts)
        {
            List<ServerProfile> profilesToDelete = FindProfilesToDelete(
                accountToDelete, accounts);

            ProfilesConfig.DeleteProfiles(profilesToDelete);
        }

        /// <summary>
        /// Clears client auth info when there is no fallback. Otherwise it rewrites the client
        /// configuration only if the removed account was the one it referenced, and for a cloud
        /// fallback ensures a local-server profile exists.
        /// </summary>
        static void UpdateClientConfigAfterDeletingAccount(
            UserAccount deletedAccount,
            ServerProfile fallbackProfile,
            bool isCloud)
        {
            if (fallbackProfile == null)
            {
                ConfigurationActions.ClearAuthInfoFromClientConfig();
            }
            else
            {
                if (deletedAccount.HasClientConfProfile)
                    ConfigurationActions.SaveProfileToClientConfig(fallbackProfile);

                if (isCloud)
                    CreateLocalProfileIfRequired(fallbackProfile);
            }
        }

        /// <summary>
        /// Adds a profile for another server that reuses the first profile's working mode and
        /// security config. Does nothing for an empty server, an account without profiles, or when
        /// a profile with that server and security config already exists. The new profile goes into
        /// the in-memory account as well as the persisted profiles.
        /// </summary>
        public static void SaveServerProfile(UserAccount userAccount, string server)
        {
            if (string.IsNullOrEmpty(server))
                return;

            if (userAccount.Profiles.Count == 0)
                return;

            ServerProfile existingProfile = userAccount.Profiles[0];

            if (userAccount.Profiles.Any(x =>
                x.Server == server && x.SecurityConfig == existingProfile.SecurityConfig))
                return;

            SEIDWorkingMode seidWorkingMode = SEIDWorkingModeConverter.GetEnumWorkingMode(existingProfile.WorkingMode);
            ServerProfile profile = ProfileManager.CreateProfile(server, seidWorkingMode, existingProfile.SecurityConfig);

            userAccount.Profiles.Add(profile);
            ProfilesConfig.SaveProfile(profile);
        }

        static void SetCloudServerToIncompleteProfiles(string cloudServer)
        {
            ServerProfile[] profiles = GetServerProfiles();

            if (profiles == null)
                return;

            foreach (ServerProfile profile in profiles)
            {
                // Only the exact "*@cloud" value is replaced; the profile is edited and then
                // renamed, e.g. cloudServer "myorg@cloud" gives a name of "myorg@cloud_" followed
                // by the profile's WorkingMode.
                if (!profile.Server.Equals("*@cloud"))
                    continue;

                profile.Server = cloudServer;
                ProfilesConfig.EditProfile(profile);
                ProfilesConfig.RenameProfile(profile,
                    string.Format("{0}_{1}", cloudServer, profile.WorkingMode));
            }
        }

        static void SetCloudServerToIncompleteClientConfig(string cloudServer)
        {
            ClientConfigData clientConfigData = GetClientConfigData();

            if (clientConfigData == null)
                return;

            // Any other server value, including null, leaves the client configuration untouched.
            if (clientConfigData.WorkspaceServer != "*@cloud")
                return;

            clientConfigData.WorkspaceServer = cloudServer;
            ClientConfig.Get().Save(clientConfigData);
        }

        /// <summary>
        /// Requires at least one profile; an empty Profiles list throws at the index.
        /// </summary>
        static void CreateLocalProfileIfRequired(UserAccount account)
        {
            ServerProfile profile = account.Profiles[0];

            CreateLocalProfileIfRequired(profile);
        }

        /// <summary>
        /// Builds a local-server profile from savedProfile only when no persisted profile is a
        /// local server yet, so repeated calls add nothing once one exists.
        /// </summary>
        static void CreateLocalProfileIfRequired(ServerProfile savedProfile)
        {
            if (ProfilesConfig.GetPersistentProfiles()
                .Any(x => x.IsLocalServer()))
                return;

            ServerProfile localServerProfile = ConfigurationActions.BuildLocalServerProfile(savedProfile);
            ProfilesConfig.SaveProfile(localServerProfile);
        }

        /// <summary>
        /// Names are counted across every profile of every account, the given account's own
        /// included, and any name seen more than once is kept. Example: account A holds P1 and P2
        /// and account B holds another P2, so only P1 is returned.
        /// </summary>
        internal static List<ServerProfile> FindProfilesToDelete(
            UserAccount account,
            List<UserAccount> accounts)
        {
            List<ServerProfile> result = new List<ServerProfile>();

            IEnumerable<ServerProfile> profiles = accounts.SelectMany(x => x.Profiles);

            List<string> profilesWithSameName = profiles
                .GroupBy(x => x.Name)
                .Where(x => x.Count() > 1)
                .Select(x => x.Key)
                .ToList();

            foreach (ServerProfile serverProfile in account.Profiles)
            {
                /* if two profiles have the same name and only one will be removed
                 * we don't remove any of them because this situation is not allowed */

                if (profilesWithSameName.Contains(serverProfile.Name))
                    continue;

                result.Add(serverProfile);
            }

            return result;
        }

        static UserAccount AddClientConfProfile(
            List<UserAccount> result,
            ClientConfigData clientConfig,
            UserNameResolver userResolver,
            bool isCloudEdition)
        {
            if (clientConfig == null)
                return null;

            try
            {
                if (clientConfig.WorkspaceServer == "local" &&
                    isCloudEdition)
                {
                    // local mode isn't possible with cloud edition, returning the default cloud server profile
                    ServerProfile checkProfile = new ServerProfile(
                        ClientCommonLocalization.GetString(
                        ClientCommonLocalization.Name.UsingDefaultConfiguration),
                        "*@cloud",
                        clientConfig.WorkingMode,
                        clientConfig.SecurityConfig,
                        ProfileConnectionType.OnDemand);

                    AddProfileToList(result, checkProfile, userResolver, UserAccount.Type.Cloud);

                    // always add the well-known profile when something is saved in the client.conf
                    return AddProfileToList(result,
                        BuildWellKnownServerProfile.ForClientConfigData(clientConfig),
                        userResolver, UserAccount.Type.Cloud);
                }

                if (clientConfig.WorkingMode == null &&
                    clientConfig.WorkspaceServer == null &&
                    clientConfig.SecurityConfig == null)
                    return null;

                // AddAccount decides Cloud or OnPrem from the built profile itself.
                ServerProfile profile = BuildWellKnownServerProfile.ForClientConfigData(clientConfig);

                return AddAccount(result, profile, userResolver);
            }
            catch (System.Exception ex)
            {
                mLog.ErrorFormat("Cannot build a UserAccount from client.conf: {0}", ex.Message);
                mLog.Debug(ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// The user name is resolved from the working mode and security config, and each new
        /// account starts holding only this profile.
        /// </summary>
        static UserAccount BuildAccount(
            ServerProfile profile,
            UserNameResolver userResolver,
            UserAccount.Type accountType)
        {
            return new UserAccount(
                userResolver.GetUserName(
                    profile.GetSEIDWorkingMode(),
                    profile.SecurityConfig),
                new List<ServerProfile> { profile },
                accountType);
        }

        static void AddProfiles(
            List<UserAccount> result,
            UserNameResolver userResolver,
            ServerProfile[] profiles)
        {
            if (profiles == null)
                return;

            foreach (ServerProfile profile in profiles)
            {
                try
                {
                    AddAccount(result, profile, userResolver);
                }
                catch (System.Exception ex)
                {
                    mLog.ErrorFormat("Cannot build a UserAccount from the server profile {0}: {1}",
                        profile.Name, ex.Message);
                    mLog.Debug(ex.StackTrace);
                }
            }
        }

        static UserAccount AddAccount(
            List<UserAccount> result,
            ServerProfile profile,
            UserNameResolver userResolver)
        {
            // Local-server profiles count as Cloud, so they merge with cloud accounts of the same
            // user.
            UserAccount.Type accountType = profile.IsCloud() || profile.IsLocalServer() ?
                UserAccount.Type.Cloud : UserAccount.Type.OnPrem;

            return AddProfileToList(result, profile, userResolver, accountType);
        }

        /// <summary>
        /// Merges the profile into the first account IsSameAccount matches, without adding it
        /// twice, or appends a new account. An account whose user name is null or empty is returned
        /// but never added to result, so it does not appear in the list.
        /// </summary>
        static UserAccount AddProfileToList(
            List<UserAccount> result,
            ServerProfile profile,
            UserNameResolver resolver,
            UserAccount.Type accountType)
        {
            UserAccount account = BuildAccount(
                profile,
                resolver,
                accountType);

            if (string.IsNullOrEmpty(account.UserName))
                return account;

            UserAccount foundAccount = FindAccount(result, account);
            if (foundAccount != null)
            {
                if (!foundAccount.Profiles.Contains(profile))
                {
                    foundAccount.Profiles.Add(profile);
                }

                return foundAccount;
            }

            result.Add(account);
            return account;
        }

        static UserAccount FindAccount(List<UserAccount> result, UserAccount account)
        {
            foreach (UserAccount accountInList in result)
            {
                if (IsSameAccount(accountInList, account))
                    return accountInList;
            }

            return null;
        }

        /// <summary>
        /// Cloud accounts match on type and user name alone; on-prem accounts also need an equal
        /// Server. E.g. user1 on two on-prem servers gives two accounts, but on two cloud servers
        /// gives one.
        /// </summary>
        static bool IsSameAccount(UserAccount first, UserAccount second)
        {
            if (first.AccountType != second.AccountType)
                return false;

            if (!first.UserName.Equals(second.UserName))
                return false;

            // no need to check the server in the case of the cloud
            if (first.AccountType == UserAccount.Type.Cloud)
                return true;

            return first.Server.Equals(second.Server);
        }

        /// <summary>
        /// Returns null on any failure, so Load continues with the profiles alone.
        /// </summary>
        static ClientConfigData GetClientConfigData()
        {
            try
            {
                return ClientConfig.Get().GetClientConfigData();
            }
            catch (System.Exception ex)
            {
                mLog.ErrorFormat("Cannot get ClientConfigData from client.conf: {0}", ex.Message);
                mLog.Debug(ex.StackTrace);

                return null;
            }
        }

        /// <summary>
        /// Returns null on any failure, so Load continues with the client configuration alone.
        /// </summary>
        static ServerProfile[] GetServerProfiles()
        {
            try
            {
                return ProfilesConfig.GetPersistentProfiles();
            }
            catch (System.Exception ex)
            {
                mLog.ErrorFormat("Cannot get ServerProfiles: {0}", ex.Message);
                mLog.Debug(ex.StackTrace);

                return null;
            }
        }

        /// <summary>
        /// Orders by AccountType, user name and Server, then by profile count and per-index profile
        /// servers. Null accounts sort first.
        /// </summary>
        class UserAccountComparer : System.Collections.Generic.IComparer<UserAccount>
        {
            public int Compare(UserAccount x, UserAccount y)
            {
                if (x == null && y == null)
                    return 0;

                if (x == null)
                    return -1;

                if (y == null)
                    return 1;

                int accountTypeCompareResult = x.AccountType.CompareTo(y.AccountType);
                if (accountTypeCompareResult != 0)
                    return accountTypeCompareResult;

                int userNameCompareResult = x.UserName.CompareTo(y.UserName);
                if (userNameCompareResult != 0)
                    return userNameCompareResult;

                int serverResult = x.Server.CompareTo(y.Server);
                if (serverResult != 0)
                    return serverResult;

                return CompareProfiles(x.Profiles, y.Profiles);
            }

            /// <summary>
            /// Null lists compare equal, and a shorter list sorts first (1 profile before 2).
            /// Equal-length lists compare Server pairwise by index.
            /// </summary>
            int CompareProfiles(List<ServerProfile> xProfiles, List<ServerProfile> yProfiles)
            {
                if (xProfiles == null || yProfiles == null)
                    return 0;

                if (xProfiles.Count != yProfiles.Count)
                    return xProfiles.Count.CompareTo(yProfiles.Count);

                for (int i = 0; i < xProfiles.Count; i++)
                {
                    int profileResult = xProfiles[i].Server.CompareTo(yProfiles[i].Server);
                    if (profileResult != 0)
                        return profileResult;
                }

                return 0;
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("LoadAccounts");
    }
}
