/*
 * Runs the clone and replicate (push/pull) commands. It resolves the source and destination specs,
 * picks a remote server profile and credentials, and then either previews, exports or imports a
 * package, or replicates directly between repositories. Clone checks for, or creates, an empty
 * destination repository, turns its options into ReplicationOptions through CloneOps, and then
 * hands off to Replicate. Replicate resolves, in order, an optional hydrate changeset or a source
 * branch, the destination repository, the remote server and its profile, because each step feeds
 * the next. Temporary profiles saved on the connection's profile manager let spec resolution
 * authenticate against the remote side. Output is either a redrawn console progress display or a
 * silent run followed by a summary, and both paths retry once after setting up server encryption
 * when that setup succeeds.
 */
using System;
using System.IO;

using Codice.CM.Interfaces;
using Codice.LogWrapper;
using Codice.CM.Common;
using Codice.CM.Common.Replication;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Encryption;
using Codice.Utils;

namespace Codice.Client.BaseCommands.Replication
{
    /// <summary>
    /// Command implementation for clone and replicate. Messages go through the base class notifier
    /// (mCmdNotifier, NotifyError, NotifyMessage), while mConsoleCmd drives the interactive
    /// progress display and encryption setup.
    /// </summary>
    internal class ReplicationCmdImpl : CmdImpl
    {
        /// <summary>
        /// Raw clone arguments. A non-null PackagePath turns the clone into a package export (Push)
        /// with no destination repository; the auth fields pass unchanged into ReplicationOptions.
        /// </summary>
        internal class CloneOptions
        {
            internal string SourceRepository;
            internal string DestinationSpec;
            internal string PackagePath;
            internal EnumReplicationSEIDTranslationMode TranslationMode;
            internal SEIDTranslationTable TranslationTable;
            internal string AuthMode;
            internal string AuthData;
            internal string AuthFile;
            internal string User;
            internal string Password;
        }

        /// <summary>
        /// Direction of replication. For Push the remote server is the destination's, and with a
        /// package it means export. For Pull the remote server is the source branch's, direct
        /// replication runs as a fetch, and with a package it means import.
        /// </summary>
        internal enum Operation
        {
            Push,
            Pull
        }

        /// <summary>
        /// Full set of replicate arguments. Clone builds one through
        /// CloneOps.CloneToReplicationOptions, and Replicate consumes it.
        /// </summary>
        internal class ReplicationOptions
        {
            internal Operation Operation;
            internal bool IsClone;
            internal string SourceBranch;
            internal string DestinationRepository;
            internal string PackagePath;
            internal EnumReplicationSEIDTranslationMode TranslationMode;
            internal SEIDTranslationTable TranslationTable;
            /// <summary>
            /// Bit flags; the Is* properties below test single bits of this value.
            /// </summary>
            internal FetchOptions FetchOptions;
            internal bool IsPreview;
            /// <summary>
            /// Changeset range, defaulting to -1. Only the package export path passes StartCset and
            /// EndCset on.
            /// </summary>
            internal long StartCset = -1;
            internal long EndCset = -1;
            internal string AuthMode;
            internal string AuthData;
            internal string AuthFile;
            internal string User;
            internal string Password;

            /// <summary>
            /// Tests a single bit. For example, FetchOptions = Hydrate | FetchAcls makes IsHydrate
            /// and IsFetchAcls true and IsNoData false.
            /// </summary>
            internal bool IsHydrate { get { return (FetchOptions & FetchOptions.Hydrate) != 0; } }
            internal bool IsNoData { get { return (FetchOptions & FetchOptions.NoData) != 0; } }
            internal bool IsFetchAcls { get { return (FetchOptions & FetchOptions.FetchAcls) != 0; } }
        }

        /// <summary>
        /// The console command is kept for ReplicateWithProgress, which writes progress through it
        /// and hands it to the interactive encryption setup.
        /// </summary>
        public ReplicationCmdImpl(ICmdNotifier notifier, BaseConsoleCmd consoleCmd)
            : base(notifier)
        {
            mConsoleCmd = consoleCmd;
        }

        /// <summary>
        /// Returns 1 after notifying an error when a spec fails to resolve, when source and
        /// destination are the same, or when the destination already holds data; otherwise returns
        /// Replicate's result.
        /// </summary>
        internal int Clone(
            RepositoryInfo currentRepository,
            CloneOptions cloneOptions,
            bool bIsOutputRedirected)
        {
            // Specs are generated relative to the current repository, so the source argument is
            // parsed against it.
            SpecGenerator specGenerator = new SpecGenerator(currentRepository);

            RepositorySpec srcRepSpec = specGenerator.GenRepositorySpec(
                false, cloneOptions.SourceRepository);

            if (srcRepSpec == null)
            {
                NotifyError(string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ErrorCloneSrcRepNotFound),
                        cloneOptions.SourceRepository));
                return 1;
            }

            // A package clone skips every destination check. It replicates from the current
            // repository as a Push export, with a null destination spec.
            if (cloneOptions.PackagePath != null)
                return Replicate(
                    currentRepository,
                    CloneOps.CloneToReplicationOptions(cloneOptions, srcRepSpec, null),
                    bIsOutputRedirected);

            // The destination defaults to the source repository's name, either on the default
            // server or on a server named by DestinationSpec.
            RepositorySpec dstRepSpec = CloneOps.GetCloneDestinationRepositorySpec(
                specGenerator, srcRepSpec.Name, cloneOptions.DestinationSpec);

            if (dstRepSpec == null)
            {
                NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ErrorCloneDstRepNotFound));
                return 1;
            }

            // Cloning a repository onto itself is rejected before any repository is created or
            // checked.
            if (srcRepSpec.Equals(dstRepSpec))
            {
                NotifyError(string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ErrorCloneSrcAndDstEquals),
                        srcRepSpec.ToString()));
                return 1;
            }

            RepositoryInfo dstRepInfo = null;

            // An existing destination is reused only if IsRepositoryEmpty agrees. Otherwise a new
            // repository is created, so dstRepInfo is non-null on both branches.
            if (CloneOps.RepositoryExists(dstRepSpec, out dstRepInfo))
            {
                if (!CloneOps.IsRepositoryEmpty(mCmdNotifier, dstRepInfo))
                {
                    NotifyError(string.Format(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.ErrorCloneDstRepNotEmpty),
                            dstRepInfo));
                    return 1;
                }

                NotifyMessage(string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CloneDstRepositoryAlreadyExists),
                        dstRepSpec));
            }
            else
            {
                dstRepInfo = CloneOps.CreateRepository(mCmdNotifier, dstRepSpec);

                NotifyMessage(string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CloneDstRepositoryCreated),
                        dstRepSpec));
            }

            // The destination's info becomes the current repository for Replicate, so the full
            // "br:/main@..." source spec built by CloneToReplicationOptions is resolved through
            // it.
            return Replicate(
                dstRepInfo,
                CloneOps.CloneToReplicationOptions(cloneOptions, srcRepSpec, dstRepSpec),
                bIsOutputRedirected);
        }

        /// <summary>
        /// Returns 1 when a hydrate destination can't be derived or no remote credentials are
        /// obtained, and 0 after a preview or a replication. Exceptions thrown while resolving
        /// specs or replicating propagate to the caller.
        /// </summary>
        internal int Replicate(
            RepositoryInfo currentRepInfo,
            ReplicationOptions options,
            bool bIsOutputRedirected)
        {
            // A changeset source is produced only when hydrating. If one is produced, no branch
            // spec is generated, so at most one of srcCsetSpec and srcBranchSpec is non-null.
            ChangesetSpec srcCsetSpec = ReplicationOps.GetSourceChangeset(
                currentRepInfo, options.IsHydrate, options.SourceBranch);

            // GetSourceBranch returns null for an empty SourceBranch and throws
            // NO_REP_FOR_CLIENT_SPEC when the branch spec can't be generated or carries no
            // repository.
            BranchSpec srcBranchSpec = srcCsetSpec != null ?
                null : ReplicationOps.GetSourceBranch(
                    currentRepInfo,
                    options.SourceBranch);

            RepositorySpec dstRepSpec = ReplicationOps.GetDestinationRepository(
                options.DestinationRepository);

            // When hydrating without an explicit destination, the destination is derived from the
            // source branch or changeset; if nothing can be derived, the error names the source.
            if (options.IsHydrate && dstRepSpec == null)
            {
                dstRepSpec = ReplicationOps.CalculateHydrateRepository(srcBranchSpec, srcCsetSpec);

                if (dstRepSpec == null)
                {
                    NotifyError(string.Format(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.ErrorReplicateHydrateSourceNotFound),
                        GetSourceNameFromSpec(srcBranchSpec, srcCsetSpec)));
                    return 1;
                }
            }

            // The remote server decides which stored profile applies. It may be null, for example
            // on a pull with no source branch.
            string remoteServer = ReplicationOps.GetRemoteServer(
                options.Operation,
                options.IsHydrate,
                srcBranchSpec,
                dstRepSpec);

            // Becomes true only when neither an auth mode nor an auth file was given and a stored
            // profile exists for the remote server. In that case the later profile adjustments are
            // skipped.
            bool bLoadedFromProfile = false;
            ServerProfile remoteProfile = ReplicationOps.GetRemoteServerProfile(
                options.AuthMode,
                options.AuthData,
                options.AuthFile,
                options.User,
                options.Password,
                remoteServer,
                out bLoadedFromProfile);

            Credentials remoteCredentials = CmConnection.Get().GetRemoteCredsForProfile(
                remoteProfile);

            // No error is notified here; the command just returns 1.
            if (remoteCredentials == null)
                return 1;

            RepositoryInfo srcRepInfo = null;

            // At most one of the two resolution blocks runs, because srcBranchSpec is generated
            // only when srcCsetSpec is null. Both fill srcRepInfo through their out parameter; if
            // neither runs, srcRepInfo and srcBranchInfo stay null.
            BranchInfo srcBranchInfo = null;
            if (srcBranchSpec != null)
            {
                srcBranchInfo = ReplicationOps.ResolveSourceBranch(
                    options.Operation,
                    srcBranchSpec,
                    options.SourceBranch,
                    remoteProfile,
                    options.IsClone,
                    options.IsHydrate,
                    out srcRepInfo);
            }

            if (srcCsetSpec != null)
            {
                srcBranchInfo = ReplicationOps.ResolveSourceBranchForChangeset(
                    options.Operation,
                    srcCsetSpec,
                    options.SourceBranch,
                    remoteProfile,
                    options.IsHydrate,
                    out srcRepInfo);
            }

            // For profiles built from arguments, a stored profile for the remote server, if one is
            // found now, replaces the built one, and the credentials are fetched again to match
            // it.
            if (!bLoadedFromProfile)
            {
                ReplicationOps.AdjustRemoteProfile(
                    remoteServer, ref remoteProfile);

                remoteCredentials = CmConnection.Get().GetRemoteCredsForProfile(
                    remoteProfile);
            }

            RepositoryInfo dstRepInfo = null;
            // The same adjustment is repeated after resolving the destination, since
            // ResolveDestinationRepository may save the profile as a temporary one for a push or a
            // hydrate.
            if (dstRepSpec != null)
            {
                dstRepInfo = ReplicationOps.ResolveDestinationRepository(
                    options.Operation,
                    dstRepSpec,
                    remoteProfile,
                    options.IsHydrate);

                if (!bLoadedFromProfile)
                {
                    ReplicationOps.AdjustRemoteProfile(
                        remoteServer, ref remoteProfile);

                    remoteCredentials = CmConnection.Get().GetRemoteCredsForProfile(
                        remoteProfile);
                }
            }

            // A preview lists pending outgoing and incoming changesets for the source branch's
            // GUID and returns 0 without replicating.
            if (options.IsPreview)
            {
                ReplicationOps.PerformReplicationPreview(
                    options.Operation, srcRepInfo, srcBranchInfo.GUID, dstRepInfo, 
                    remoteCredentials, mCmdNotifier);

                return 0;
            }

            // Output that isn't redirected gets a console progress display. Redirected output gets
            // a silent run and a printed summary instead.
            if (!bIsOutputRedirected)
            {
                // For a clone the branch info is replaced by null, so the package export receives
                // Guid.Empty and direct replication receives no branch.
                ReplicationOps.ReplicateWithProgress(
                    options.Operation, srcRepInfo,
                    options.IsClone ? null : srcBranchInfo,
                    dstRepInfo, remoteCredentials, options.PackagePath,
                    options.StartCset, options.EndCset,
                    options.TranslationMode, options.TranslationTable,
                    options.FetchOptions,
                    mConsoleCmd);

                return 0;
            }

            ReplicationStatus replicaStatus = ReplicationOps.ReplicateInSilentMode(
                options.Operation, srcRepInfo,
                options.IsClone ? null : srcBranchInfo,
                dstRepInfo, remoteCredentials, options.PackagePath,
                options.StartCset, options.EndCset,
                options.TranslationMode, options.TranslationTable,
                options.FetchOptions,
                mCmdNotifier);

            // The summary prints only when the status carries Info.
            ReplicationOps.PrintReplicaStatus(replicaStatus, mCmdNotifier);

            return 0;
        }

        /// <summary>
        /// Helpers for Clone: destination spec defaults, existence and emptiness checks, repository
        /// creation and option conversion.
        /// </summary>
        static class CloneOps
        {
            /// <summary>
            /// Three cases. With an empty dstSpec, a source named "code" maps to "code" on the
            /// client's default server. If dstSpec parses as a server-only spec, the result is
            /// "code" on that server. Otherwise dstSpec must be a full repository spec with a valid
            /// name.
            /// </summary>
            internal static RepositorySpec GetCloneDestinationRepositorySpec(
                SpecGenerator specGen, string srcRepName, string dstSpec)
            {
                RepositorySpec result = null;

                if (string.IsNullOrEmpty(dstSpec))
                {
                    result = new RepositorySpec();
                    result.Name = srcRepName;
                    result.Server = ClientConfig.Get().GetDefaultServer();
                    return result;
                }

                RepositoryServerSpec dstHostSpec =
                    specGen.GenRepositoryServerSpec(true, dstSpec);

                if (dstHostSpec != null)
                {
                    result = new RepositorySpec();
                    result.Name = srcRepName;
                    result.Server = dstHostSpec.Server;
                    return result;
                }

                result = specGen.GenRepositorySpec(false, dstSpec);

                // Null here makes Clone report ErrorCloneDstRepNotFound. A name longer than 100
                // characters, or one that breaks the naming rules, counts as not found.
                if (result == null || !IsValidRepositoryName(result.Name))
                    return null;

                return result;
            }

            /// <summary>
            /// Returns false with a null repInfo when the server reports no repository of that
            /// name. Otherwise it loads the info from the same handler.
            /// </summary>
            internal static bool RepositoryExists(
                RepositorySpec repSpec,
                out RepositoryInfo repInfo)
            {
                IRepositoryHandler repHandler =
                    CmConnection.Get().GetRepositoryHandler(repSpec.Server);

                if (!repHandler.CheckRepositoryExists(repSpec.Name))
                {
                    repInfo = null;
                    return false;
                }

                repInfo = repHandler.GetRepositoryInfo(repSpec.Name);
                // Pins the info to the server named in the spec, so later calls made with this
                // info target that server.
                repInfo.SetExplicitServer(repSpec.Server);
                return true;
            }

            /// <summary>
            /// Treats the repository as empty when a find query over changesets with an id below
            /// 100 returns exactly one row in its first result set.
            /// </summary>
            internal static bool IsRepositoryEmpty(
                ICmdNotifier notifier,
                RepositoryInfo repInfo)
            {
                FindQueryCmdImpl findQueryImpl = new FindQueryCmdImpl(
                    null, notifier, null);

                QueryResult queryResult = findQueryImpl.FindQuery(
                    repInfo, "find changesets where changesetid < 100");

                return queryResult.Result[0].Count == 1;
            }

            /// <summary>
            /// Creates the repository on the spec's server and returns its info; Clone uses that
            /// info as the current repository for Replicate.
            /// </summary>
            internal static RepositoryInfo CreateRepository(
                ICmdNotifier notifier, RepositorySpec repSpec)
            {
                RepositoryCmdImpl repCmd = new RepositoryCmdImpl(notifier);

                return repCmd.CreateRepository(repSpec.Server, repSpec.Name);
            }

            /// <summary>
            /// PackagePath chooses the direction: null gives Pull, anything else gives Push. The
            /// source is always the main branch, written as "br:/main@" followed by the source
            /// spec's text. FetchOptions is fixed to FetchAcls, so a clone never hydrates and never
            /// previews.
            /// </summary>
            internal static ReplicationOptions CloneToReplicationOptions(
                CloneOptions cloneOptions, RepositorySpec srcRepSpec, RepositorySpec dstRepSpec)
            {
                return new ReplicationOptions()
                {
                    Operation = (cloneOptions.PackagePath == null) ?
                        ReplicationCmdImpl.Operation.Pull :
                        ReplicationCmdImpl.Operation.Push,
                    IsClone = true,
                    SourceBranch = "br:/main@" + srcRepSpec.ToString(),
                    DestinationRepository = (dstRepSpec == null) ? null : dstRepSpec.ToString(),
                    PackagePath = cloneOptions.PackagePath,
                    TranslationMode = cloneOptions.TranslationMode,
                    TranslationTable = cloneOptions.TranslationTable,
                    FetchOptions = FetchOptions.FetchAcls,
                    AuthMode = cloneOptions.AuthMode,
                    AuthData = cloneOptions.AuthData,
                    AuthFile = cloneOptions.AuthFile,
                    User = cloneOptions.User,
                    Password = cloneOptions.Password,
                };
            }

            /// <summary>
            /// Runs the 100-character size check and the repository name check, and maps any
            /// exception from either into false.
            /// </summary>
            static bool IsValidRepositoryName(string repName)
            {
                try
                {
                    ArgumentsCheck.CheckFieldSize(
                        repName, LocalizedField.GetRepNameField(), 100);

                    ArgumentsCheck.CheckRepositoryName(
                        repName, LocalizedField.GetRepNameField());

                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Helpers for Replicate: spec parsing, remote server and profile choice, spec resolution
        /// with temporary profiles, and the package, direct, preview and summary paths.
        /// </summary>
        static class ReplicationOps
        {
            /// <summary>
            /// Returns null unless hydrating. Only then is the source argument parsed as a
            /// changeset spec.
            /// </summary>
            internal static ChangesetSpec GetSourceChangeset(
                RepositoryInfo currentRepInfo, bool bIsHydrate, string srcBranch)
            {
                if (!bIsHydrate)
                    return null;

                SpecGenerator specGenerator = new SpecGenerator(currentRepInfo);

                return specGenerator.GenChangesetSpec(true, srcBranch);
            }

            internal static BranchSpec GetSourceBranch(
                RepositoryInfo currentRepInfo,
                string srcBranch)
            {
                if (string.IsNullOrEmpty(srcBranch))
                    return null;

                SpecGenerator specGenerator = new SpecGenerator(currentRepInfo);

                BranchSpec brSpec = specGenerator.GenBranchSpec(false, srcBranch);

                // A branch spec without a repository can't be replicated, so the source text is
                // reported with a sample spec.
                if (brSpec == null || brSpec.repSpec == null)
                    throw new CmException("NO_REP_FOR_CLIENT_SPEC", srcBranch, "br:/main/task001@rep:default@localhost:8084");

                return brSpec;
            }

            /// <summary>
            /// Returns null for an empty argument. For an unparseable spec it calls
            /// ExceptIncorrectSpec, and returns null if that call returns.
            /// </summary>
            internal static RepositorySpec GetDestinationRepository(string dstRepo)
            {
                if (string.IsNullOrEmpty(dstRepo))
                    return null;

                SpecGenerator specGenerator = new SpecGenerator();

                RepositorySpec repSpec = specGenerator.GenRepositorySpec(false, dstRepo);

                if (repSpec == null)
                {
                    specGenerator.ExceptIncorrectSpec(dstRepo);
                    return null;
                }

                return repSpec;
            }

            /// <summary>
            /// Derives the hydrate destination from whichever source spec is set. If both were set,
            /// the changeset's result would overwrite the branch's, but Replicate sets at most one.
            /// </summary>
            internal static RepositorySpec CalculateHydrateRepository(
                BranchSpec srcBranch,
                ChangesetSpec srcCset)
            {
                RepositorySpec result = null;

                if (srcBranch != null)
                {
                    result = HydrateSourceRepositoryCalculator.
                        GetBranchSourceRepository(srcBranch);
                }

                if (srcCset != null)
                {
                    result = HydrateSourceRepositoryCalculator.
                        GetChangesetSourceRepository(srcCset);
                }

                return result;
            }

            internal static string GetRemoteServer(
                Operation operation,
                bool bIsHydrate,
                BranchSpec srcBranch,
                RepositorySpec repSpec)
            {
                // In a push, the remote is always the destination.
                // When hydrating, the remote is the server of the destination
                // repository, which may have been calculated in CalculateHydrateRepository.
                if (operation == Operation.Push || bIsHydrate)
                    return (repSpec == null) ? null : repSpec.Server;

                // On a non-hydrate pull the remote side is the source branch's repository server;
                // with no branch or no repository spec there is no remote server.
                if (srcBranch != null && srcBranch.repSpec != null)
                    return srcBranch.repSpec.Server;

                return null;
            }

            /// <summary>
            /// Checks in this order: invalid parameter combinations return null, an auth file
            /// builds a profile from the file, no auth mode means a stored or default profile, and
            /// an explicit mode builds a profile from user and password or from authData.
            /// </summary>
            internal static ServerProfile GetRemoteServerProfile(
                string authMode,
                string authData,
                string authFile,
                string user,
                string password,
                string remoteServer,
                out bool bLoadedFromProfile)
            {
                // Only the stored-profile path sets this flag to true.
                bLoadedFromProfile = false;

                if (!CheckAuthenticationParameters(
                    authMode, authData, authFile, user, password))
                {
                    return null;
                }

                // An auth file takes precedence over the mode, user, password and authData
                // arguments.
                if (authFile != null)
                    return CreateProfileFromFile(remoteServer, authFile);

                // if no auth mode is provided we use the profile associated to the
                // remote server

                if (authMode == null)
                {
                    ServerProfile serverProfile =
                        CmConnection.Get().GetProfileManager().GetProfileForServer(remoteServer);

                    if (serverProfile != null)
                    {
                        mLog.InfoFormat(
                            "User profile [{0}] to connect to server [{1}]",
                            serverProfile.Name, remoteServer);

                        bLoadedFromProfile = true;
                        return serverProfile;
                    }

                    // With no remote server known, the client's default profile is used; otherwise
                    // a default profile is created for that server.
                    if (string.IsNullOrEmpty(remoteServer))
                        return ClientConfig.Get().GetDefaultProfile();

                    return ClientConfig.Get().CreateDefaultProfileForServer(remoteServer);
                }

                // Both explicit-mode profile builds below use this parsed mode. An unknown name
                // throws before any profile is built.
                SEIDWorkingMode workingMode = ParseSEIDWorkingMode(authMode);

                // User and password win over authData. They are turned into a security config
                // string for the chosen mode.
                if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(password))
                {
                    return ProfileManager.CreateProfile(
                        remoteServer,
                        workingMode,
                        UserInfo.GetSecurityConfigStr(
                            workingMode, user, password));
                }

                return ProfileManager.CreateProfile(
                    remoteServer, workingMode, authData);
            }

            /// <summary>
            /// Returns true when no auth mode or an auth file is given. Name, NameID and AD modes
            /// reject an explicit user. LDAP and UP modes need authData, or both a user and a
            /// password. Any other mode is rejected; for example, mode LDAPWorkingMode with only a
            /// user returns false.
            /// </summary>
            static bool CheckAuthenticationParameters(
                string authMode, string authData, string authFile, string user, string password)
            {
                if (string.IsNullOrEmpty(authMode))
                    return true;

                if (!string.IsNullOrEmpty(authFile))
                    return true;

                switch (ParseSEIDWorkingMode(authMode))
                {
                    case SEIDWorkingMode.NameWorkingMode:
                    case SEIDWorkingMode.NameIDWorkingMode:
                    case SEIDWorkingMode.ADWorkingMode:

                        if (!string.IsNullOrEmpty(user))
                            return false;

                        break;

                    case SEIDWorkingMode.LDAPWorkingMode:
                    case SEIDWorkingMode.UPWorkingMode:

                        if (!string.IsNullOrEmpty(authData))
                            return true;

                        if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(password))
                            return true;

                        // LDAP and UP profiles must be either created
                        // explicitly through authData, or using
                        // provided user and password
                        return false;

                    default:
                        return false;
                }

                return true;
            }

            /// <summary>
            /// Reads the auth file as two lines: the working mode name, then the auth data. It
            /// throws when the file is missing or either line is null or empty.
            /// </summary>
            static ServerProfile CreateProfileFromFile(string remoteServer, string authFile)
            {
                if (string.IsNullOrEmpty(authFile) || !File.Exists(authFile))
                {
                    throw new CmException(
                        "REPLICATION_ERROR_TRYINGTOSETUPAUTHDATAFROMFILE_FILEDOESNTEXIST",
                        authFile);
                }

                string workingModeStr;
                string authDataStr;

                using (StreamReader reader = new StreamReader(authFile))
                {
                    workingModeStr = reader.ReadLine();
                    authDataStr = reader.ReadLine();
                }

                if (string.IsNullOrEmpty(workingModeStr) ||
                    string.IsNullOrEmpty(authDataStr))
                {
                    throw new CmException(
                        "REPLICATION_ERROR_TRYINGTOSETUPAUTHDATAFROMFILE_NODATA",
                        authFile);
                }

                SEIDWorkingMode workingMode = ParseSEIDWorkingMode(workingModeStr);

                return ProfileManager.CreateProfile(
                    remoteServer, workingMode, authDataStr);
            }

            /// <summary>
            /// Matches the text against the enum names, ignoring case; for example,
            /// "ldapworkingmode" gives LDAPWorkingMode. Text that matches no name throws
            /// REPLICATION_ERROR_WRONGAUTHMODE.
            /// </summary>
            static SEIDWorkingMode ParseSEIDWorkingMode(string authMode)
            {
                SEIDWorkingMode[] executionModes =
                    ((SEIDWorkingMode[])Enum.GetValues(typeof(SEIDWorkingMode)));

                foreach (SEIDWorkingMode executionMode in executionModes)
                {
                    if (executionMode.ToString().Equals(
                        authMode, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return executionMode;
                    }
                }

                throw new CmException(
                    "REPLICATION_ERROR_WRONGAUTHMODE", authMode);
            }

            /// <summary>
            /// Always sets repInfo when it returns. For clones it returns a null branch, because
            /// the whole repository is replicated from the main branch spec. Otherwise it loads the
            /// branch info by the resolved id and throws BR_NOT_FOUND if there is none.
            /// </summary>
            internal static BranchInfo ResolveSourceBranch(
                Operation operation,
                BranchSpec brSpec,
                string srcBranch,
                ServerProfile remoteProfile,
                bool bIsClone,
                bool bIsHydrate,
                out RepositoryInfo repInfo)
            {
                repInfo = null;

                long brId = -1;

                // On a plain pull the source lives on the remote server, so the profile is saved
                // as a temporary one before the resolver contacts that server.
                if (operation != Operation.Push && !bIsHydrate)
                {
                    CmConnection.Get().GetProfileManager().
                        SaveTemporaryProfile(remoteProfile);
                }

                SpecResolver specResolver = new SpecResolver();

                brId = specResolver.GetObjectIdFromSpec(brSpec);

                repInfo = specResolver.GetRepInfo(brSpec.repSpec);

                // A spec whose repository can't be resolved is reported with the original source
                // text.
                if (repInfo == null)
                    throw new CmException("NO_REP_FOR_CLIENT_SPEC", srcBranch, "br:/main/task001@rep:default@localhost:8084");

                BranchInfo branchInfo = null;

                if (bIsClone)
                    return branchInfo;

                branchInfo = CmConnection.Get().GetBranchHandler(
                    repInfo.Server).GetBranchInfo(repInfo.Id, brId);

                if (branchInfo == null)
                    throw new CmException("BR_NOT_FOUND", srcBranch);

                return branchInfo;
            }

            /// <summary>
            /// Resolves the changeset and then its branch. The branch info it returns is changed: a
            /// changeset 42 on branch 7 comes back with Id -1 and Changeset 42. It throws
            /// CS_NOT_FOUND or BR_NOT_FOUND when a lookup fails.
            /// </summary>
            internal static BranchInfo ResolveSourceBranchForChangeset(
                Operation operation,
                ChangesetSpec csetSpec,
                string srcCset,
                ServerProfile remoteProfile,
                bool bIsHydrate,
                out RepositoryInfo repInfo)
            {
                repInfo = null;
                if (operation != Operation.Push && !bIsHydrate)
                {
                    CmConnection.Get().GetProfileManager().
                        SaveTemporaryProfile(remoteProfile);
                }

                SpecResolver specResolver = new SpecResolver();

                ChangesetInfo csetInfo =
                    specResolver.GetObjectInfoFromSpec(csetSpec) as ChangesetInfo;

                if (csetInfo == null)
                    throw new CmException("CS_NOT_FOUND", srcCset);

                repInfo = specResolver.GetRepInfo(csetSpec.repSpec);

                BranchInfo branchInfo = CmConnection.Get().GetBranchHandler(
                    repInfo.Server).GetBranchInfo(repInfo.Id, csetInfo.BranchId);

                if (branchInfo == null)
                    throw new CmException("BR_NOT_FOUND", csetInfo.BranchId);

                branchInfo.Id = -1;
                branchInfo.Changeset = csetInfo.ChangesetId;

                return branchInfo;
            }

            /// <summary>
            /// Replaces the given profile with the one stored for the remote server,
            /// if there is any.
            /// </summary>
            internal static void AdjustRemoteProfile(
                string remoteServer, ref ServerProfile remoteProfile)
            {
                ServerProfile profile =
                    CmConnection.Get().GetProfileManager().GetProfileForServer(
                        remoteServer);

                // Without a stored profile for the server, the caller's profile stays as it was.
                if (profile == null)
                    return;

                remoteProfile = profile;
            }

            /// <summary>
            /// Returns the resolver's info for the destination spec. On a push or a hydrate the
            /// destination is the remote side, which is why the profile is saved first.
            /// </summary>
            internal static RepositoryInfo ResolveDestinationRepository(
                Operation operation,
                RepositorySpec repSpec,
                ServerProfile remoteProfile,
                bool bIsHydrate)
            {
                // Save the temporary profile, because otherwise GetRepInfo will fail
                // if it requires authentication to resolve the GUID.

                if (operation == Operation.Push || bIsHydrate)
                    CmConnection.Get().GetProfileManager().SaveTemporaryProfile(remoteProfile);

                SpecResolver sr = new SpecResolver();
                return sr.GetRepInfo(repSpec);
            }

            /// <summary>
            /// Runs only a preview through DirectReplicationOperation; Pull sets the pull flag. The
            /// pending changesets are printed and nothing is replicated.
            /// </summary>
            internal static void PerformReplicationPreview(
                Operation operation,
                RepositoryInfo srcRepInfo,
                Guid branchGuid,
                RepositoryInfo dstRepInfo,
                Credentials remoteCredentials,
                ICmdNotifier cmdNotifier)
            {
                bool bIsPull = (operation == Operation.Pull);

                DirectReplicationOperation op = new DirectReplicationOperation(cmdNotifier);

                PendingChangesets pendingCsets = op.RunPreview(
                    srcRepInfo,
                    branchGuid,
                    dstRepInfo,
                    remoteCredentials,
                    bIsPull);

                PrintReplicaPreview(pendingCsets, cmdNotifier);
            }

            /// <summary>
            /// A push exports the source, using the branch GUID (Guid.Empty when there is no
            /// branch) and the FetchAcls bit, over the changeset range. A pull imports the package
            /// into the destination with the SEID translation settings.
            /// </summary>
            internal static ReplicationStatus ReplicateFromPackage(
                Operation operation,
                RepositoryInfo srcRepInfo,
                BranchInfo srcBrInfo,
                RepositoryInfo dstRepInfo,
                string package,
                long startCset,
                long endCset,
                EnumReplicationSEIDTranslationMode translationMode,
                SEIDTranslationTable translationTable,
                FetchOptions fetchOptions,
                ICmdNotifier notifier)
            {
                return (operation == Operation.Push) ?
                    ReplicationExportPackage(
                        srcRepInfo,
                        srcBrInfo == null ? Guid.Empty : srcBrInfo.GUID,
                        ((fetchOptions & FetchOptions.FetchAcls) != 0),
                        package, startCset, endCset, notifier) :
                    ReplicationImportPackage(
                        dstRepInfo,
                        package, translationMode, translationTable, notifier);
            }

            /// <summary>
            /// A package path takes the package route with no retry. Otherwise it replicates
            /// directly, with Pull meaning fetch, and retries once after silent encryption setup.
            /// </summary>
            internal static ReplicationStatus ReplicateInSilentMode(
                Operation operation,
                RepositoryInfo srcRepInfo,
                BranchInfo srcBrInfo,
                RepositoryInfo dstRepInfo,
                Credentials remoteCredentials,
                string package,
                long startCset,
                long endCset,
                EnumReplicationSEIDTranslationMode translationMode,
                SEIDTranslationTable translationTable,
                FetchOptions fetchOptions,
                ICmdNotifier notifier)
            {
                if (!string.IsNullOrEmpty(package))
                {
                    return ReplicateFromPackage(
                        operation, srcRepInfo, srcBrInfo, dstRepInfo,
                        package, startCset, endCset, translationMode, translationTable, fetchOptions, notifier);
                }

                bool bFetch = operation == Operation.Pull;

                try
                {
                    return ReplicateWithoutPackage(
                        notifier, srcRepInfo, srcBrInfo, dstRepInfo, remoteCredentials, fetchOptions,
                            translationMode, translationTable, bFetch);
                    }
                catch (Exception ex)
                {
                    // For a fetch the destination's server is treated as remote and the source's
                    // as local; for a push it is the other way round.
                    string remoteServer = bFetch ? dstRepInfo.Server : srcRepInfo.Server;
                    string localServer = bFetch ? srcRepInfo.Server : dstRepInfo.Server;

                    // Rethrows unless the error is an encryption-needed error for an admin user on
                    // the remote server and the silent setup succeeds. A failure of the single
                    // retry propagates.
                    if (!IsServerEncryptionConfigurationMissing(ex, remoteServer) ||
                        !MissingEncryptionConfigurationHandler.SetServerEncryptionInSilentMode(
                            remoteServer, localServer))
                    {
                        throw;
                    }

                    return ReplicateWithoutPackage(
                        notifier, srcRepInfo, srcBrInfo, dstRepInfo, remoteCredentials, fetchOptions,
                            translationMode, translationTable, bFetch);
                }
            }

            /// <summary>
            /// Mirrors ReplicateInSilentMode but draws progress on the console, and passes the
            /// console command to the interactive encryption setup before its single retry.
            /// </summary>
            internal static void ReplicateWithProgress(
                Operation operation,
                RepositoryInfo srcRepInfo,
                BranchInfo srcBrInfo,
                RepositoryInfo dstRepInfo,
                Credentials remoteCredentials,
                string package,
                long startCset,
                long endCset,
                EnumReplicationSEIDTranslationMode translationMode,
                SEIDTranslationTable translationTable,
                FetchOptions fetchOptions,
                BaseConsoleCmd consoleCmd)
            {
                // The replication operation writes to this notifier, and the progress callbacks
                // read its status; the same instance is reused for the retry.
                ReplicationNotifier replicationNotifier = new ReplicationNotifier();

                if (!string.IsNullOrEmpty(package))
                {
                    RunWithProgress(
                        consoleCmd,
                        replicationNotifier,
                        () => ReplicateFromPackage(
                            operation, srcRepInfo, srcBrInfo, dstRepInfo,
                            package, startCset, endCset, translationMode, translationTable, fetchOptions, replicationNotifier)
                        );

                    return;
                }

                bool fetch = operation == Operation.Pull;

                try
                {
                    RunWithProgress(
                        consoleCmd,
                        replicationNotifier,
                        () => ReplicateWithoutPackage(
                            replicationNotifier, srcRepInfo, srcBrInfo, dstRepInfo, remoteCredentials, fetchOptions,
                                translationMode, translationTable, fetch)
                        );
                }
                catch (Exception ex)
                {
                    string remoteServer = fetch ? dstRepInfo.Server : srcRepInfo.Server;
                    string localServer = fetch ? srcRepInfo.Server : dstRepInfo.Server;

                    if (!IsServerEncryptionConfigurationMissing(ex, remoteServer) ||
                        !MissingEncryptionConfigurationHandler.SetServerEncryption(
                            remoteServer, localServer, consoleCmd))
                    {
                        throw;
                    }

                    RunWithProgress(
                        consoleCmd,
                        replicationNotifier,
                        () => ReplicateWithoutPackage(
                            replicationNotifier, srcRepInfo, srcBrInfo, dstRepInfo, remoteCredentials, fetchOptions,
                                translationMode, translationTable, fetch)
                        );
                }
            }

            /// <summary>
            /// Runs one direct replication and returns the operation's status. Its exceptions
            /// propagate, so callers can detect a missing encryption configuration.
            /// </summary>
            static ReplicationStatus ReplicateWithoutPackage(
                ICmdNotifier notifier,
                RepositoryInfo srcRepInfo,
                BranchInfo srcBranchInfo,
                RepositoryInfo dstRepInfo,
                Credentials auth,
                FetchOptions fetchOptions,
                EnumReplicationSEIDTranslationMode translationMode,
                SEIDTranslationTable translationTable,
                bool bFetch)
            {
                DirectReplicationOperation op = new DirectReplicationOperation(notifier);

                op.Run(srcRepInfo, srcBranchInfo, dstRepInfo, auth, fetchOptions, translationMode, translationTable, bFetch);

                return op.GetStatus();
            }

            /// <summary>
            /// Both conditions must hold: the exception must mark server encryption as needed, and
            /// the checker must report an admin user for the given server.
            /// </summary>
            static bool IsServerEncryptionConfigurationMissing(Exception ex, string currentServer)
            {
                if (!MissingEncryptionConfigurationChecker.IsServerEncryptionNeededException(ex))
                    return false;

                if (!MissingEncryptionConfigurationChecker.IsAdminUser(currentServer))
                    return false;

                return true;
            }

            /// <summary>
            /// Exports the source branch, or the whole repository when the GUID is empty, over the
            /// given changeset range into packageFile, and returns the operation's status.
            /// </summary>
            static ReplicationStatus ReplicationExportPackage(
                RepositoryInfo srcRepInfo,
                Guid srcBranch,
                bool bFetchAcls,
                string packageFile,
                long startCset,
                long endCset,
                ICmdNotifier notifier)
            {
                ExportPackageOperation op = new ExportPackageOperation(notifier);

                op.Run(srcRepInfo, srcBranch, startCset, endCset, bFetchAcls, packageFile);

                return op.GetStatus();
            }

            /// <summary>
            /// Imports packageFile into the destination repository, applying the SEID translation
            /// mode and table, and returns the operation's status.
            /// </summary>
            static ReplicationStatus ReplicationImportPackage(
                RepositoryInfo dstRepInfo,
                string packageFile,
                EnumReplicationSEIDTranslationMode translationMode,
                SEIDTranslationTable translationTable,
                ICmdNotifier notifier)
            {
                ImportPackageOperation op = new ImportPackageOperation(notifier);

                op.Run(dstRepInfo, packageFile, translationMode, translationTable);

                return op.GetStatus();
            }

            /// <summary>
            /// Runs the operation through CmThreadWaiter with two callbacks. The first redraws the
            /// latest progress and rethrows any exception stored on the waiter, so failures reach
            /// the caller's catch block. The second redraws only non-empty progress and records how
            /// many lines it drew.
            /// </summary>
            static void RunWithProgress(
                BaseConsoleCmd consoleCmd,
                ReplicationNotifier replicationNotifier,
                Action threadOperationDelegate)
            {
                var progressBuilder = new ReplicationProgressBuilder();
                // Shared by both callbacks. Starting at 0 means the first draw doesn't move the
                // cursor, and each later draw overwrites the previous block.
                int linesWritten = 0;

                CmThreadWaiter waiter = new CmThreadWaiter();
                waiter.Execute(
                    threadOperationDelegate,
                    ()=>
                    {
                        var progress = progressBuilder.GetProgress(
                            replicationNotifier.GetReplicationStatus());

                        ResetCursorPosition(linesWritten);
                        consoleCmd.NotifyMessageWrite(progress.Message);

                        if (waiter.Exception != null)
                            throw waiter.Exception;
                    },
                    () =>
                    {
                        var progress = progressBuilder.GetProgress(
                            replicationNotifier.GetReplicationStatus());

                        if (string.IsNullOrEmpty(progress.Message))
                            return;

                        ResetCursorPosition(linesWritten);
                        consoleCmd.NotifyMessageWrite(progress.Message);

                        linesWritten = progress.LineCount;
                    }
                    );
            }

            /// <summary>
            /// Moves the cursor up by the number of lines drawn last, so the next progress block
            /// overwrites them. Windows uses Console.SetCursorPosition; elsewhere the ANSI
            /// cursor-up escape is written, so 3 lines produce "\x1b[3A".
            /// </summary>
            static void ResetCursorPosition(int linesWritten)
            {
                if (linesWritten == 0)
                    return;

                if (PlatformIdentifier.IsWindows())
                    Console.SetCursorPosition(0, Console.CursorTop - linesWritten);
                else
                    Console.Write(string.Format("\x1b[{0}A", linesWritten));
            }

            /// <summary>
            /// Prints outgoing changesets, then incoming ones. Each gets its GUID, a line with the
            /// timestamp followed by owner and id right-aligned in 8-character columns, and its
            /// comment.
            /// </summary>
            static void PrintReplicaPreview(
                PendingChangesets pendingCsets, ICmdNotifier notifier)
            {
                notifier.NotifyMessage(
                    "\nOutgoing changes");

                notifier.NotifyMessage("----------------\n");

                foreach (ChangesetInfo csetInfo in pendingCsets.Outgoing)
                {
                    notifier.NotifyMessage(csetInfo.GUID.ToString());
                    notifier.NotifyMessage(
                        string.Format(
                            "{0} {1, 8} {2, 8}",
                            csetInfo.LocalTimeStamp, csetInfo.Owner.Data, csetInfo.ChangesetId));
                    notifier.NotifyMessage(csetInfo.Comment);
                }

                notifier.NotifyMessage("\nIncoming changes");
                notifier.NotifyMessage("----------------\n");

                foreach (ChangesetInfo csetInfo in pendingCsets.Incoming)
                {
                    notifier.NotifyMessage(csetInfo.GUID.ToString());
                    notifier.NotifyMessage(
                        string.Format(
                            "{0} {1, 8} {2, 8}",
                            csetInfo.LocalTimeStamp, csetInfo.Owner.Data, csetInfo.ChangesetId));
                    notifier.NotifyMessage(csetInfo.Comment);
                }
            }

            /// <summary>
            /// Prints nothing when the status has no Info. Otherwise it prints the created-object
            /// counts, then created branch names and messages when those lists are present.
            /// </summary>
            internal static void PrintReplicaStatus(
                ReplicationStatus status, ICmdNotifier notifier)
            {
                if (status.Info == null)
                    return;

                notifier.NotifyMessage(string.Format("Items {0}", status.Info.CreatedItems));
                notifier.NotifyMessage(string.Format("Revs {0}", status.Info.CreatedRevs));
                notifier.NotifyMessage(string.Format("ACLs {0}", status.Info.CreatedACLs));
                notifier.NotifyMessage(string.Format("Changesets {0}", status.Info.CreatedChangesets));

                notifier.NotifyMessage(string.Format("Labels {0}", status.Info.CreatedLabels));
                notifier.NotifyMessage(string.Format("Applied labels {0}", status.Info.CreatedLabelReals));

                notifier.NotifyMessage(string.Format("Links {0}", status.Info.CreatedLinks));
                notifier.NotifyMessage(string.Format("Applied links {0}", status.Info.CreatedLinkReals));

                notifier.NotifyMessage(string.Format("Attributes {0}", status.Info.CreatedAttributes));
                notifier.NotifyMessage(string.Format("Applied attributes {0}", status.Info.CreatedAttributeReals));

                notifier.NotifyMessage(string.Format("Reviews {0}", status.Info.CreatedReviews));
                notifier.NotifyMessage(string.Format("Review comments {0}", status.Info.CreatedReviewComments));

                if (status.Info.CreatedBranches != null)
                {
                    foreach (BranchInfo branch in status.Info.CreatedBranches)
                        notifier.NotifyMessage(string.Format("Branch {0}", branch.Name));
                }

                if (status.Info.Messages != null)
                {
                    foreach (PlasticMessage msg in status.Info.Messages)
                        notifier.NotifyMessage(msg.Message);
                }
            }
        }

        /// <summary>
        /// Set once in the constructor; only the progress path uses it.
        /// </summary>
        readonly BaseConsoleCmd mConsoleCmd;

        /// <summary>
        /// Names the source in the hydrate error: the branch name when a branch spec exists,
        /// otherwise "cs:" followed by the changeset's GUID for GUID specs or its number, so
        /// changeset 42 gives "cs:42".
        /// </summary>
        static string GetSourceNameFromSpec(BranchSpec branchSpec, ChangesetSpec csSpec)
        {
            if (branchSpec != null)
                return branchSpec.brName;

            if (csSpec is GuidChangesetSpec)
                return "cs:" + ((GuidChangesetSpec)csSpec).csGuid;

            return "cs:" + csSpec.csNumber;
        }

        /// <summary>
        /// Logs which stored profile was picked for a remote server.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("Replication");
    }
}
