/*
 * Parses the GUI command line into flags and values that callers read through the properties and
 * the HasTo... queries. The array constructor walks the arguments once in ReadArguments, then
 * hands the connection and configuration values to ClientConfigurationArguments.TryProcess and
 * logs each argument with secrets masked. The URL constructor only classifies a single link and
 * skips the configuration step. Public members only read fields and never change them.
 */
using System;

namespace PlasticGui
{
    public class PlasticArguments
    {
        /// <summary>
        /// Order matters: ReadArguments must run first so the fields handed to TryProcess are
        /// filled. The logging loop runs last, so it logs the rewritten form of any legacy link,
        /// because ReadArguments writes that form back into args. An error from TryProcess is only
        /// logged, and construction still succeeds.
        /// </summary>
        public PlasticArguments(string[] args)
        {
            ReadArguments(args);

            // process the args because it must prevail over the configured values
            string error;
            Codice.Client.Common.ClientConfigurationArguments.TryProcess(
                mClientConf,
                mWorkingMode,
                mUser,
                mPassword,
                mToken,
                mServer,
                mCacheServer,
                mTokenConfPath,
                mCloudRegionsConf,
                out error);
            if (!string.IsNullOrEmpty(error))
                mLog.ErrorFormat("Unexpected error processing arguments. {0}", error);

            foreach (string arg in args)
                mLog.DebugFormat("Argument: {0}", HideSecret(arg));
        }

        /// <summary>
        /// Sets at most one of the three link fields. Nothing is passed to TryProcess, so every
        /// other option keeps its default.
        /// </summary>
        public PlasticArguments(string url)
        {
            ProcessPlasticLinkArgument(url);
        }

        public bool IsFrameStyle { get { return mbFrameStyle; } }
        public bool ShowUsage { get { return mbShowUsage; } }
        public bool ShowView { get { return mViewToShow != ViewType.None; } }
        public bool AskForConfiguration { get { return mbAskForConfiguration; } }
        /// <summary>
        /// mWorkspacePath starts as an empty string, so this stays false unless --wk gave a
        /// non-empty value.
        /// </summary>
        public bool HasWorkspace { get { return !string.IsNullOrEmpty(mWorkspacePath); } }
        public bool HasCommandFile { get { return !string.IsNullOrEmpty(mCommandFile); } }
        public bool IsLaunchTest { get { return mIsLaunchTest; } }
        public bool IsStartupTest { get { return mIsStartupTest; } }
        public bool HasToCleanClientConfForTesting { get { return mHasToCleanClientConfForTesting; } }

        public string WorkspacePath { get { return mWorkspacePath; } }
        public string CommandFile { get { return mCommandFile; } }
        public ViewType ViewToShow { get { return mViewToShow; } }
        public string TestInfoFile { get { return mTestInfoFile; } }
        public string PathToAssemblies { get { return mPathToAssemblies; } }
        public int SleepSecs { get { return mSleepSecs; } }

        public string DiffBranch { get { return mDiffBranch; } }
        public string ShowBranch { get { return mShowBranch; } }
        public string DiffChangeset { get { return mDiffChangeset; } }
        public string ShowChangeset { get { return mShowChangeset; } }
        public string DiffChangesetSrc { get { return mDiffChangesetSrc; } }
        public string DiffChangesetDst { get { return mDiffChangesetDst; } }

        public string FilePlasticLink { get { return mFilePlasticLink; } }
        public string DiffPlasticLink { get { return mDiffPlasticLink; } }
        public string CodeReviewPlasticLink { get { return mCodeReviewPlasticLink; } }

        public string MergeFrom { get { return mMergeFrom; } }
        public string MergeTo { get { return mMergeTo; } }

        public string BranchExplorer { get { return mBranchExplorer; } }

        /// <summary>
        /// Maps --theme to three states: exactly "dark" gives true and exactly "light" gives false.
        /// A missing value or any other text gives null, including "Dark", since Equals here
        /// compares case-sensitively.
        /// </summary>
        public bool? UseDarkTheme
        {
            get
            {
                if (string.IsNullOrEmpty(mTheme))
                    return null;

                if (mTheme.Equals("dark"))
                    return true;

                if (mTheme.Equals("light"))
                    return false;

                return null;
            }
        }

        public bool LaunchXMerge { get { return mbLaunchXMerge; } }
        public bool LaunchSemanticMerge { get { return mbLaunchSemanticMerge; } }
        public bool LaunchBinMerge { get { return mbLaunchBinMerge; } }
        public bool Preferences { get { return mPreferences; } }
        public bool CreateWorkspace { get { return mCreateWorkspace; } }

        /// <summary>
        /// True if any single diff target was given. The source/destination changeset pair counts
        /// only when both halves are present, so --diffchangesetsrc alone returns false.
        /// </summary>
        public bool HasToLaunchDiff()
        {
            if (!string.IsNullOrEmpty(mDiffBranch))
                return true;

            if (!string.IsNullOrEmpty(mShowBranch))
                return true;

            if (!string.IsNullOrEmpty(mDiffChangeset))
                return true;

            if (!string.IsNullOrEmpty(mShowChangeset))
                return true;

            if (!string.IsNullOrEmpty(mDiffChangesetSrc) && !string.IsNullOrEmpty(mDiffChangesetDst))
                return true;

            if (!string.IsNullOrEmpty(mDiffPlasticLink))
                return true;

            return false;
        }

        public bool HasToLaunchCodeReview()
        {
            return !string.IsNullOrEmpty(mCodeReviewPlasticLink);
        }

        public bool HasToLaunchGluon()
        {
            return !string.IsNullOrEmpty(mFilePlasticLink);
        }

        /// <summary>
        /// Covers code review and diff links only; a file link is reported through HasToLaunchGluon
        /// instead.
        /// </summary>
        public bool HasToHandlePlasticLink()
        {
            return !string.IsNullOrEmpty(mCodeReviewPlasticLink) || !string.IsNullOrEmpty(mDiffPlasticLink);
        }

        /// <summary>
        /// Scans left to right and lets the first matching rule claim each argument: bare flags
        /// first, then --test, then plastic links, then the legacy rewrite, then bare application
        /// names, and finally key=value pairs. Unrecognized arguments and unknown keys are skipped
        /// silently, and a repeated key keeps its last value.
        /// </summary>
        void ReadArguments(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                string argument = args[i];

                if (argument == null)
                    continue;

                if (IsUsageArgument(argument))
                {
                    mbShowUsage = true;
                    continue;
                }

                if (argument == CONFIGURE_ARG)
                {
                    mbAskForConfiguration = true;
                    continue;
                }

                // TEST params: --test <info file> <Assembly folder>
                if (argument == TEST_ARG)
                {
                    // --test needs two more entries after it. With three args, "--test" at index 0
                    // passes (0 < 1) and consumes indexes 1 and 2. At index 1 the check fails and
                    // parsing stops entirely, leaving any later arguments unread.
                    if (i >= (args.Length - 2))
                        return;

                    mIsLaunchTest = true;

                    mTestInfoFile = args[++i];
                    mPathToAssemblies = args[++i];

                    continue;
                }

                if (argument == STARTUP_TEST_ARG)
                {
                    mIsStartupTest = true;
                    // Parsing stops here, so every argument after --startup-test is ignored.
                    return;
                }

                if(argument == CLEAN_CLIENT_CONF_FOR_TESTING)
                {
                    mHasToCleanClientConfForTesting = true;
                    continue;
                }

                if (argument == PREFERENCES_ARG)
                {
                    mPreferences = true;
                    continue;
                }

                if (argument == CREATE_WORKSPACE_ARG)
                {
                    mCreateWorkspace = true;
                    continue;
                }

                // Links are matched before the legacy rewrite, so a link accepted here is stored
                // exactly as given.
                if (ProcessPlasticLinkArgument(argument))
                    continue;

                argument = args[i] = ProcessLegacyPlasticLinkArgument(argument);

                if (ProcessApplicationArgument(argument))
                    continue;

                // Requires an '=' after at least one character, so a bare word or "=x" that
                // reaches here is dropped.
                if (!IsKeyValueArgument(argument))
                    continue;

                // Keys are compared against the option constants in turn. --sleep uses int.Parse,
                // so a non-numeric value throws FormatException out of the constructor. --style
                // turns frame style on only for exactly "frame", and any other value turns it off.
                var key = ReadArgumentKey(argument);
                var value = ReadArgumentValue(argument);

                if (key == WK_ARG)
                    mWorkspacePath = value;
                else if (key == VIEW_ARG)
                {
                    // IsDefined with a string matches enum member names exactly. An unknown or
                    // differently cased view name therefore leaves mViewToShow unchanged, where
                    // Enum.Parse would otherwise throw.
                    if (Enum.IsDefined(typeof(ViewType), value))
                        mViewToShow = (ViewType)Enum.Parse(typeof(ViewType), value);
                }
                else if (key == COMMAND_FILE_ARG)
                    mCommandFile = value;
                else if (key == STYLE_ARG)
                    mbFrameStyle = (value == FRAME_STYLE);
                else if (key == CLIENT_CONF_ARG)
                    mClientConf = value;
                else if (key == TOKENS_CONF_ARG)
                    mTokenConfPath = value;
                else if (key == CLOUDREGIONS_CONF_ARG)
                    mCloudRegionsConf = value;
                else if (key == WORKING_MODE_ARG)
                    mWorkingMode = value;
                else if (key == USER_ARG)
                    mUser = value;
                else if (key == PASSWORD_ARG)
                    mPassword = value;
                else if (key == TOKEN_ARG)
                    mToken = value;
                else if (key == SERVER_ARG)
                    mServer = value;
                else if (key == CACHE_SERVER_ARG)
                    mCacheServer = value;
                else if (key == SLEEP_ARG)
                    mSleepSecs = int.Parse(value);
                else if (key == DIFF_BRANCH_ARG)
                    mDiffBranch = value;
                else if (key == Codice.Client.IssueTracker.IssueTrackerExtensionConstants.BRANCH_DIFF_PARAMETER)
                    mShowBranch = value;
                else if (key == DIFF_CHANGESET_ARG)
                    mDiffChangeset = value;
                else if (key == Codice.Client.IssueTracker.IssueTrackerExtensionConstants.CSET_DIFF_PARAMETER)
                    mShowChangeset = value;
                else if (key == DIFF_CHANGESET_SRC_ARG)
                    mDiffChangesetSrc = value;
                else if (key == DIFF_CHANGESET_DST_ARG)
                    mDiffChangesetDst = value;
                else if (key == MERGE_FROM_ARG)
                    mMergeFrom = value;
                else if (key == MERGE_TO_ARG)
                    mMergeTo = value;
                else if (key == THEME_ARG)
                    mTheme = value;
                else if (key == BRANCH_EXPLORER_ARG)
                    mBranchExplorer = value;
            }
        }

        public bool HasToShowMerge()
        {
            return !string.IsNullOrEmpty(mMergeFrom) && !string.IsNullOrEmpty(mMergeTo);
        }

        /// <summary>
        /// Matches the bare words xmerge, semanticmerge and binmerge, which carry no -- prefix.
        /// Returning true tells ReadArguments that the argument is consumed.
        /// </summary>
        bool ProcessApplicationArgument(string argument)
        {
            if (argument == LAUNCH_XMERGE_ARG)
            {
                mbLaunchXMerge = true;
                return true;
            }

            if (argument == LAUNCH_SEMANTICMERGE_ARG)
            {
                mbLaunchSemanticMerge = true;
                return true;
            }

            if (argument == LAUNCH_BINMERGE_ARG)
            {
                mbLaunchBinMerge = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries the file, diff and code review link checks in that order and stores the argument
        /// in the first field that matches, so one argument sets at most one link field. The return
        /// value tells the caller whether the argument was consumed.
        /// </summary>
        bool ProcessPlasticLinkArgument(string arg)
        {
            if (PlasticGui.Gluon.WorkspaceWindow.Views.WorkspaceExplorer.IsFilePlasticLink.FromArgs(arg))
            {
                mFilePlasticLink = arg;
                return true;
            }

            if (PlasticGui.Diff.IsDiffPlasticLink.CheckIsDiffPlasticlink(arg))
            {
                mDiffPlasticLink = arg;
                return true;
            }

            if (PlasticGui.WorkspaceWindow.CodeReview.IsCodeReviewPlasticLink.ForId(arg))
            {
                mCodeReviewPlasticLink = arg;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the first '=' separates key and value, so a value may itself contain '='. For
        /// example, "--password=a=b" gives key "--password" and value "a=b".
        /// </summary>
        string ReadArgumentKey(string argument)
        {
            return argument.Split(EQUALS)[0];
        }

        string ReadArgumentValue(string argument)
        {
            // Only called after IsKeyValueArgument, so IndexOf finds an '=' at position 1 or
            // later. "--wk=" gives an empty value, which HasWorkspace treats as no workspace.
            return argument.Substring(argument.IndexOf(EQUALS) + 1);
        }

        bool IsKeyValueArgument(string argument)
        {
            return argument.IndexOf(EQUALS) > 0;
        }

        /// <summary>
        /// Any of these four spellings sets ShowUsage.
        /// </summary>
        bool IsUsageArgument(string argument)
        {
            return
                argument == HELP_ARG
                || argument == HELP_SHORT_ARG
                || argument == USAGE_ARG
                || argument == USAGE_SHORT_ARG;
        }

        static string ProcessLegacyPlasticLinkArgument(string arg)
        {
            if (!IsPlasticLink.Check(arg))
                return arg;

            arg = arg.Remove(0, "plastic://".Length);
            arg = "--" + Codice.Utils.URLUtils.Get().UnEscapeUrl(arg);

            return arg;
        }

        /// <summary>
        /// Masks the values of --password= and --token= before logging, so "--password=abc" is
        /// logged as "--password=****". Other arguments and null pass through unchanged.
        /// </summary>
        static string HideSecret(string argument)
        {
            if (argument == null)
                return argument;

            if (argument.StartsWith(PASSWORD_ARG + EQUALS) ||
                argument.StartsWith(TOKEN_ARG + EQUALS))
                return argument.Split(EQUALS)[0] + EQUALS + "****";

            return argument;
        }

        bool mbFrameStyle = false;
        bool mbShowUsage = false;
        bool mbAskForConfiguration = false;

        bool mbLaunchXMerge = false;
        bool mbLaunchBinMerge = false;
        bool mbLaunchSemanticMerge = false;

        string mCommandFile;
        string mTestInfoFile;
        string mPathToAssemblies;

        /// <summary>
        /// These connection and configuration values are collected only to be passed to TryProcess;
        /// no property exposes them.
        /// </summary>
        string mClientConf;
        string mTokenConfPath;
        string mCloudRegionsConf;
        string mWorkingMode;
        string mUser;
        string mPassword;
        string mToken;
        string mServer;
        string mCacheServer;
        string mDiffBranch;
        string mShowBranch;
        string mDiffChangeset;
        string mShowChangeset;

        string mDiffChangesetSrc;
        string mDiffChangesetDst;

        string mMergeFrom;
        string mMergeTo;

        /// <summary>
        /// Holds the raw --theme text, which UseDarkTheme interprets.
        /// </summary>
        string mTheme;

        string mFilePlasticLink;
        string mDiffPlasticLink;
        string mCodeReviewPlasticLink;

        string mBranchExplorer;

        bool mPreferences;
        bool mCreateWorkspace;

        string mWorkspacePath = string.Empty;
        bool mIsLaunchTest = false;
        bool mIsStartupTest = false;
        bool mHasToCleanClientConfForTesting = false;

        ViewType mViewToShow = ViewType.None;

        /// <summary>
        /// -1 means --sleep was not given.
        /// </summary>
        int mSleepSecs = -1;

        const char EQUALS = '=';

        const string FRAME_STYLE = "frame";
        const string WK_ARG = "--wk";
        const string VIEW_ARG = "--view";
        const string COMMAND_FILE_ARG = "--command-file";
        const string TEST_ARG = "--test";
        const string STARTUP_TEST_ARG = "--startup-test";
        const string CLEAN_CLIENT_CONF_FOR_TESTING = "--clean-client-conf-testing";
        const string SLEEP_ARG = "--sleep";
        const string STYLE_ARG = "--style";

        const string CLIENT_CONF_ARG = "--clientconf";
        const string TOKENS_CONF_ARG = "--tokensconf";
        const string CLOUDREGIONS_CONF_ARG = "--cloudregionsconf";
        const string WORKING_MODE_ARG = "--workingmode";
        const string USER_ARG = "--username";
        const string PASSWORD_ARG = "--password";
        const string TOKEN_ARG = "--token";
        const string SERVER_ARG = "--server";
        const string CACHE_SERVER_ARG = "--cacheserver";
        const string CONFIGURE_ARG = "--configure";

        const string THEME_ARG = "--theme";

        const string HELP_ARG = "--help";
        const string HELP_SHORT_ARG = "-h";
        const string USAGE_ARG = "--?";
        const string USAGE_SHORT_ARG = "-?";

        const string DIFF_BRANCH_ARG = "--diffbranch";
        const string DIFF_CHANGESET_ARG = "--diffchangeset";
        const string DIFF_CHANGESET_SRC_ARG = "--diffchangesetsrc";
        const string DIFF_CHANGESET_DST_ARG = "--diffchangesetdst";

        const string LAUNCH_XMERGE_ARG = "xmerge";
        const string LAUNCH_SEMANTICMERGE_ARG = "semanticmerge";
        const string LAUNCH_BINMERGE_ARG = "binmerge";

        const string MERGE_FROM_ARG = "--merge";
        const string MERGE_TO_ARG = "--to";

        const string BRANCH_EXPLORER_ARG = "--branchexplorer";

        const string PREFERENCES_ARG = "--preferences";
        const string CREATE_WORKSPACE_ARG = "--createworkspace";

        static readonly Codice.LogWrapper.ILog mLog =
            Codice.LogWrapper.LogManager.GetLogger("PlasticArguments");
    }
}
