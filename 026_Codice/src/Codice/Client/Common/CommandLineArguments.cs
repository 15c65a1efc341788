/*
 * Turns a raw argument array into a command name, a table of options and a queue of positional
 * arguments, then hands those out on demand. Parsing runs once at construction: args[0] becomes
 * the command, option-looking items are split at '=' into the option table, the text after "-c" or
 * "-m" becomes the comment, and everything else is queued. Positional arguments are read through
 * PeekArgument and ReadArgument, which expand '*' and '?' patterns against the file system on
 * first use. When the "-" option is present, reading continues line by line from standard input
 * after the queue runs out. Static helpers validate client configuration and encryption options
 * and read them from the parsed table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Mount;
using Codice.Client.Common.Encryption;
using Codice.CM.Common;
using Codice.CM.Common.Encryption;
using Codice.Utils;
using Codice.Client.Commands;

namespace Codice.Client.Common
{
    /// <summary>
    /// Constructs <see cref="CommandLineArguments"/> objects that represent the
    /// cmd arguments passed to the application.
    /// </summary>
    public class CommandLineArguments
    {
        public bool OpenedFromURL { get { return mbOpenedFromURL; } }

        /// <summary>
        /// Either returns false with the configuration error, or applies encryption options and
        /// returns true with an empty message; encryption is only read after configuration
        /// succeeds, and its validation throws CmClientException instead of returning false.
        /// </summary>
        public static bool TryApplyClientConfigurationArguments(
            CommandLineArguments cla,
            out string errorMessage)
        {
            if (!ClientConfigurationArguments.TryProcess(
                cla.GetClientConfValue(),
                cla["--workingmode"],
                cla["--username"], cla["--password"], cla["--token"],
                cla.GetServerValue(), cla.GetCacheServerValue(),
                cla["--tokensconf"], cla["--cloudregionsconf"],
                out errorMessage))
            {
                return false;
            }

            errorMessage = string.Empty;

            ReadAndSetEncryptionSettings(cla);

            return true;
        }

        /// <summary>
        /// This method is used only by the Plastic GUI. Basically it creates a new
        /// instance of CommandLineArguments which translates URLs of the form
        /// plastic://param1/param2 into args of the form --param1=param2
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static CommandLineArguments BuildForPlasticGui(string[] args)
        {
            // This constructor already parses once without URL translation; the options table is
            // then replaced with an empty one so the second parse, now translating, does not hit
            // DUPLICATED_ARG for options added the first time.
            CommandLineArguments cla = new CommandLineArguments(args, 0);
            cla.mTranslatePlasticNetworkProtocolArguments = true;
            cla.mOptions = new StringDictionary();
            cla.ParseArguments();
            return cla;
        }

        #region scaffolding code

        public CommandLineArguments(string[] args)
            : this(args, 1, null)
        {
        }

        public CommandLineArguments(string[] args, int firstArgumentToProcess)
            : this (args, firstArgumentToProcess, null)
        {
        }

        public CommandLineArguments(
            string[] args, IConsoleReader standardInput)
            : this(args, 1, standardInput)
        {
        }

        #endregion

        #region private constructors

        /// <summary>
        /// Parsing happens here, so "-path" takes effect as a side effect of construction and
        /// changes the directory later used for wildcards without a directory part; a null reader
        /// is replaced by the default console reader.
        /// </summary>
        CommandLineArguments(string[] args,
            int firstArgumentToProcess, IConsoleReader standardInput)
        {
            mFirstArgumentToProcess = firstArgumentToProcess;
            mArguments = args;
            ParseArguments();

            if (this["-path"] != null)
            {
                CurrentDirectory.Set(this["-path"]);
            }

            mStandardInput = standardInput;
            if (mStandardInput == null)
                mStandardInput = ReadersFactory.GetConsoleReader(null);
        }

        #endregion

        #region public
        public string GetComment()
        {
            return mComment;
        }

        /// <summary>
        /// Gets a read only collection of the options (keys) specified in the command line
        /// </summary>
        public ICollection GetOptions()
        {
            return mOptions.Keys;
        }

        public bool ContainsOption(string option)
        {
            return mOptions.ContainsKey(option);
        }

        /// <summary>
        /// Also returns true for an option given without '=', whose stored value is the empty
        /// string.
        /// </summary>
        public bool TryGetOption(string option, out string value)
        {
            value = mOptions[option];
            return value != null;
        }

        /// <summary>
        /// The command name is compared case-sensitively against the list below; a missing or empty
        /// command counts as needing configuration.
        /// </summary>
        public bool IsCommandThatRequiresClientConfigured()
        {
            if (String.IsNullOrEmpty(Command))
                return true;

            foreach (string commandInfo in NO_CONFIG_REQUIRED_COMMANDS)
                if (Command.Equals(commandInfo))
                    return false;

            return true;
        }

        public bool IsRecursive()
        {
            return mOptions["-R"] != null ||
                   mOptions["-r"] != null ||
                   mOptions["--recursive"] != null;
        }

        public static Regex GetWildcardPattern(string path, out string basePath)
        {
            basePath = path;

            if (!ContainsWildcards(path))
                return new Regex(".*");

            WildcardArgument extractedWildcardArgument = GetWildCardArgument(path);

            basePath = extractedWildcardArgument.Directory;

            return BuildRegex(extractedWildcardArgument.Wildcard);
        }

        public string Command { get { return mCommandName; } }

        /// <summary>
        /// Returns null for an absent option and the empty string for a flag given without a value,
        /// so callers test flags with != null.
        /// </summary>
        public string this[string key] { get { return mOptions[key]; } }

        public void Remove(string key)
        {
            mOptions.Remove(key);
        }

        /// <summary>
        ///	Peeks the next argument.  Opposite of <code>ReadArgument</code>.
        /// </summary>
        /// <returns>
        ///	Next argument in the list of arguments.
        /// If there are no arguments left, it returns null
        /// </returns>
        public string PeekArgument()
        {
            // Expansion is deferred to the first peek or read so DontExpandWildcards can still
            // turn it off after construction.
            if (mbExpandWilcards)
            {
                ExpandWildcardArguments();
                mbExpandWilcards = false;
            }

            return GetNextArgument(true);
        }

        /// <summary>
        ///	Gets the next argument and increments the current argument index.
        ///	Opposite of <code>PeekArgument</code>.
        /// </summary>
        /// <returns>
        /// Next argument in the list of arguments. If there are no arguments left, it returns null.
        /// </returns>
        public string ReadArgument()
        {
            if (mbExpandWilcards)
            {
                ExpandWildcardArguments();
                mbExpandWilcards = false;
            }

            return GetNextArgument(false);
        }

        /// <summary>
        /// Skips expansion without clearing the flag, so a later ReadArgument still expands and
        /// replaces the list that the read position indexes into.
        /// </summary>
        public string ReadRawArgument()
        {
            return GetNextArgument(false);
        }

        public int ArgumentCount()
        {
            return mArguments.Length;
        }

        /// <summary>
        /// Counts every consumed argument, including lines taken from standard input.
        /// </summary>
        public int ArgumentReadCount()
        {
            return mCurrentArgument;
        }

        public void DontExpandWildcards()
        {
            mbExpandWilcards = false;
        }

        /// <summary>
        /// Leaves the read position unchanged; with the "-" option present, later reads therefore
        /// fall through to standard input.
        /// </summary>
        public void ClearArguments()
        {
            if (mIndependentArguments != null)
                mIndependentArguments.Clear();
        }

        /// <summary>
        /// Gets the paths specified on the command line
        /// </summary>
        /// <returns></returns>
        public string[] GetPathsFromArguments()
        {
            // Drains all remaining arguments, including wildcard expansion and standard input;
            // with a recursive flag each argument is passed to ByRecursion, whose second argument
            // is true exactly when "--symlink" is absent.
            List<string> result = new List<string>();
            string argument;
            while ((argument = this.ReadArgument()) != null)
            {
                if (this.IsRecursive())
                {
                    GetPathsFromArgument.ByRecursion(
                        argument,
                        this["--symlink"] == null,
                        result);
                }
                else
                    result.Add(argument);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Creates a new instance of CommandLineArguments
        /// with the same arguments and options state as the original.
        /// </summary>
        public CommandLineArguments Duplicate()
        {
            // The copy reparses the raw arguments, so its positional list starts unexpanded and it
            // expands wildcards again on first read; only the options and the read position are
            // carried over.
            CommandLineArguments result = new CommandLineArguments(
                new List<string>(mArguments).ToArray());

            StringDictionary options = new StringDictionary();
            foreach (DictionaryEntry entry in this.mOptions)
                options.Add((string)entry.Key, (string)entry.Value);

            result.mOptions = options;

            result.mCurrentArgument = mCurrentArgument;

            return result;
        }

        /// <summary>
        /// Returns a copy of the raw arguments without the command name.
        /// </summary>
        public string[] CopySubcommandRawArgs()
        {
            // Drops args[0], the command name, so the array must hold at least one element.
            string[] result = new string[mArguments.Length - 1];

            Array.Copy(
                mArguments,
                1,
                result,
                0,
                mArguments.Length - 1);

            return result;
        }

        public string GetRawArgsStr()
        {
            string result = string.Empty;

            foreach (string arg in mArguments)
            {
                result += arg;
                result += " ";
            }

            // Each argument is followed by one space, and TrimEnd removes the final one (along
            // with any trailing whitespace of the last argument).
            return result.TrimEnd();
        }

        public List<WildcardArgument> GetWildCardArguments()
        {
            // Returns a copy; the list is only filled once wildcard expansion has run.
            return new List<WildcardArgument>(mWildcardArguments);
        }
        #endregion

        #region private

        private static readonly string[] NO_CONFIG_REQUIRED_COMMANDS = new string[] {
            "version",
            "location",
            "configureclient",
            "configure",
            "cfg",
            "help" };

        /// <summary>
        /// Serves queued arguments first, then standard input lines when "-" was given. A peeked
        /// line is kept in mPeekedStandardInput so the next read returns the same line instead of
        /// consuming another. A null or empty line sets mArgumentEof, which stays set, so every
        /// later call returns null.
        /// </summary>
        private String GetNextArgument(bool bPeekMode)
        {
            if (mArgumentEof)
                return null;

            // Retrieve a non option cmd line argument
            if (mCurrentArgument < mIndependentArguments.Count)
            {
                if (bPeekMode)
                    return mIndependentArguments[mCurrentArgument];
                else
                    return mIndependentArguments[mCurrentArgument++];
            }

            bool bRequestStandardInput = (mOptions["-"] != null);

            if (!bRequestStandardInput)
                return null;

            // Retrieve the next line of the standard input
            string line = mPeekedStandardInput != null ?
                mPeekedStandardInput : mStandardInput.ReadLine();

            // A read clears the cached line so the following read pulls a fresh one from the
            // reader.
            mPeekedStandardInput = bPeekMode ? line : null;

            if (string.IsNullOrEmpty(line))
            {
                mArgumentEof = true;
                return null;
            }

            if (!bPeekMode)
                mCurrentArgument++;

            return line;
        }

        /// <summary>
        /// Only the first '=' splits: "--server=host:port" gives key "--server" and value
        /// "host:port", "-a=b=c" gives "-a" and "b=c", while "-R" and "--server=" both store an
        /// empty value.
        /// </summary>
        private void ParseSingleOption(string s)
        {
            int iPos = s.IndexOf('=');

            if (iPos == -1)
            {
                AddOption(s, string.Empty);
                return;
            }

            string mykey = s.Substring(0, iPos);

            if (s.Length > iPos + 1)
            {
                AddOption(mykey, s.Substring(iPos + 1));
            }
            else
                AddOption(mykey, string.Empty);
        }

        /// <summary>
        /// StringDictionary compares keys case-insensitively, so "-R" and "-r" given together also
        /// count as duplicates and throw.
        /// </summary>
        private void AddOption(string key, string arg)
        {
            if (mOptions.ContainsKey(key))
            {
                throw new CmException("DUPLICATED_ARG", key);
            }

            if (IsComment(key))
                mComment = arg;

            mOptions.Add(key, arg);
        }

        /// <summary>
        /// Plain arguments keep their position; each wildcard argument is replaced in place by its
        /// matches, possibly none, and recorded in mWildcardArguments.
        /// </summary>
        private void ExpandWildcardArguments()
        {
            List<string> expandedArguments = new List<string>();

            foreach (string argument in mIndependentArguments)
            {
                if (!ContainsWildcards(argument))
                {
                    expandedArguments.Add(argument);
                    continue;
                }

                ExpandWildcardArgument(argument,
                    expandedArguments,
                    mWildcardArguments,
                    IsRecursive());
            }

            mIndependentArguments = expandedArguments;
        }

        private static void ExpandWildcardArgument(
            string argument,
            List<string> expandedArguments,
            List<WildcardArgument> wildcardArguments,
            bool isRecursive)
        {
            WildcardArgument wildcardArgument = GetWildCardArgument(argument);

            wildcardArguments.Add(wildcardArgument);

            // A lone "*" lists only the top-level directory even with a recursive flag, while any
            // other pattern under a recursive flag is matched in every subdirectory.
            bool bIsRecursiveForWildcardMatching = isRecursive && !wildcardArgument.IsUniversalMatch();

            expandedArguments.AddRange(
                GetMatchingItems(new FsReader(),
                    wildcardArgument, true, true, bIsRecursiveForWildcardMatching));
        }

        /// <summary>
        /// extract wildcard-containing sub-directories
        /// and return a WildcardArgument
        /// </summary>
        /// <param name="wildcardPath"></param>
        /// <returns></returns>

        public static WildcardArgument GetWildCardArgument(string wildcardPath)
        {
            int directoryLastCharIndex = wildcardPath.LastIndexOf(
                Path.DirectorySeparatorChar);

            if (directoryLastCharIndex > -1)
            {
                string directory = wildcardPath.Substring(0, directoryLastCharIndex);
                string wildcard = wildcardPath.Substring(
                    directoryLastCharIndex + 1);

                return new WildcardArgument(directory, wildcard);
            }

            return new WildcardArgument(
                CurrentDirectory.Get(), wildcardPath);
        }

        /// <summary>
        /// given a wildcardArgument, get matching entries in the file system
        /// </summary>
        /// <param name="fsReader"></param>
        /// <param name="wildcardArg"></param>
        /// <param name="bDirectories"></param>
        /// <param name="bFiles"></param>
        /// <param name="bRecursive"></param>
        /// <returns></returns>
        public static List<string> GetMatchingItems(
            FsReader fsReader,
            WildcardArgument wildcardArg,
            bool bDirectories,
            bool bFiles,
            bool bRecursive)
        {
            // Walks directories breadth-first from the argument's directory, so results come out
            // level by level.
            List<string> result = new List<string>();

            Queue<string> searchFolders = new Queue<string>();

            searchFolders.Enqueue(wildcardArg.Directory);

            Regex wildcardRegex = null;

            while (searchFolders.Count > 0)
            {
                string directory = searchFolders.Dequeue();

                IList<FsNode> entriesInDirectory = fsReader.GetNodes(directory);

                // An unreadable or absent directory yields null and is skipped rather than failing
                // the whole search.
                if (entriesInDirectory == null)
                    continue;

                // The regex is built lazily, only once a listing has been obtained, and reused for
                // every later directory.
                if (wildcardRegex == null)
                    wildcardRegex = BuildRegex(wildcardArg.Wildcard);

                foreach (FsNode node in entriesInDirectory)
                {
                    string fullpath = Path.Combine(directory, node.Name);

                    // Subdirectories are queued before the name test, so recursion enters every
                    // subdirectory whether or not its own name matches.
                    if (bRecursive && node.IsDir)
                        searchFolders.Enqueue(fullpath);

                    // Only the entry name is matched, not the combined path, so "*.cs" matches
                    // "a.cs" at any depth.
                    if (!wildcardRegex.IsMatch(node.Name))
                        continue;

                    if ((bDirectories && node.IsDir) || (bFiles && !node.IsDir))
                        result.Add(fullpath);
                }
            }

            return result;
        }

        public static bool ContainsWildcards(string path)
        {
            return path.IndexOf('*') > -1 ||
                path.IndexOf('?') > -1;
        }

        private static Regex BuildRegex(string wildcard)
        {
            // translate to regex
            string pattern = PatternGenerator.GetPatternFromWildCardPath(
                wildcard);

            // On a case-insensitive file system "*.CS" also matches "a.cs".
            if (PathHelper.IsCaseInsensitiveFs())
                return new Regex(pattern, RegexOptions.IgnoreCase);

            return new Regex(pattern);
        }

        /// <summary>
        /// Parses arguments.  Anything that is not an option goes into
        /// the mIndependentArguments list. Anything that is an option
        /// (see IsSingleOption) is added to the mOptions set.
        /// The comment arguments are special, the following parameter is
        /// stored as the comment.
        /// </summary>
        private void ParseArguments()
        {
            if (mArguments.Length == 0)
                return;

            mCommandName = mArguments[0];

            bool bExpectingComment = false;
            string key = String.Empty;

            List<string> options = new List<string>();
            // args[0] is always the command name; with firstArgumentToProcess 0, as in
            // BuildForPlasticGui, it is also parsed again as an argument.
            for (int i = mFirstArgumentToProcess; i < mArguments.Length; i++)
            {
                string s = mArguments[i];

                // Empty strings are dropped before any other test, which also keeps IsSingleOption
                // from indexing an empty string; "-m", "", "x" stores "x" as the comment.
                if (s.Equals(string.Empty))
                    continue;

                if (IsComment(s))
                {
                    bExpectingComment = true;
                    key = s;
                    continue;
                }

                // The item after "-c" or "-m" is stored as the comment even if it looks like an
                // option; a trailing "-m" with nothing after it adds no option.
                if (bExpectingComment)
                {
                    bExpectingComment = false;
                    AddOption(key, ReplaceLineReturns(s));
                    key = string.Empty;
                    continue;
                }

                // Translation runs before the option test, so a URL argument turned into "--..."
                // is then stored as an option.
                if (mTranslatePlasticNetworkProtocolArguments)
                {
                    if (s.StartsWith(PLASTIC_NETWORK_PROTOCOL))
                    {
                        // remove the network protocol
                        s = s.Remove(0, PLASTIC_NETWORK_PROTOCOL.Length);

                        // convert url friendly arguments to plastic param style
                        s = "--" + URLUtils.Get().UnEscapeUrl(s);

                        mbOpenedFromURL = true;
                    }
                }

                if (IsSingleOption(s))
                {
                    ParseSingleOption(s);
                    continue;
                }

                options.Add(s);
            }

            // Store options in the class members
            mIndependentArguments = options;
        }
        /// <summary>
        /// Turns the two-character escapes backslash-n, backslash-r and double backslash into
        /// newline, carriage return and a single backslash; text before the first backslash is
        /// copied unchanged.
        /// </summary>
        private static string ReplaceLineReturns(string comment)
        {
            int iBackslash = comment.IndexOf('\\');

            if (iBackslash == -1)
                return comment;

            StringBuilder sb = new StringBuilder();
            sb.Append(comment, 0, iBackslash);

            for (int i = iBackslash; i < comment.Length; i++)
            {
                // A backslash followed by any other character, or a trailing backslash, falls
                // through and is copied as is, so backslash-t stays two characters.
                if (comment[i] == '\\' && comment.Length > i + 1)
                {
                    switch (comment[i + 1])
                    {
                        case '\\':
                            sb.Append('\\');
                            i++;
                            continue;
                        case 'n':
                            sb.Append('\n');
                            i++;
                            continue;
                        case 'r':
                            sb.Append('\r');
                            i++;
                            continue;
                        default:
                            break;
                    }
                }

                sb.Append(comment[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Check if arg is an option. An option represents a full string
        /// or a sub part of the string between an initial switch '-' and a switch
        /// char '='.
        /// References: "--server=host:port"
        /// "-wsk=pc:name"
        /// This method returns false for: "8"
        /// "C:\\folder" (probably a file name)
        /// "8=A"
        /// "C\\folder"
        /// "--"
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static bool IsSingleOption(string s)
        {
            // Cases by example: "-" and "-wks" are options, "--server" is an option, while "-/x",
            // "-=x", "--", "--=x" and "---x" are not.
            if (s[0] != '-')
                return false; //not an option

            if (s.Length == 1) //switch "-" -> the standard input is an argument
                return true;

            if (s.Length < 2)
                return false; //not an option

            if (s[1] == '/')
                return false; //the "-/" is not an option

            if (s[1] == '=')
                return false; //the "-=" is not an option

            if (s[1] != '-')
                return true; //option switched with a single '-'

            if (s.Length < 3)
                return false; //option switched with "--" are like "--server"

            return (s[2] != '=' && s[2] != '-');
        }

        private static bool IsComment(string key)
        {
            return key == COMMENT_KEY_M || key == COMMENT_KEY_C;
        }

        /// <summary>
        /// Absent all three options nothing is set; once any is given, server and password become
        /// mandatory, checked in that order, and the method defaults to Aes128.
        /// </summary>
        private static void ReadAndSetEncryptionSettings(CommandLineArguments cla)
        {
            string encryptionMethod = cla["--encryptmethod"];
            string encryptionPassword = cla["--encryptpassword"];
            string encryptionServer = cla["--encryptserver"];

            if (encryptionMethod == null &&
                encryptionPassword == null &&
                encryptionServer == null)
                return;

            ValidateEncryptionServer(encryptionServer);
            ValidateEncryptionPassword(encryptionPassword);

            EnumCompressionType encryptionType = GetValidEncryptionType(encryptionMethod);

            ClientEncryptionServiceProvider.SetInMemoryEncryptionSettingsForServer(
                encryptionServer,
                encryptionType,
                encryptionPassword,
                CmConnection.Get().GetBuildPlasticServer());
        }

        private static void ValidateEncryptionServer(string encryptionServer)
        {
            if (encryptionServer == null)
                throw new CmClientException("MISSING_ENCRYPTION_SERVER");

            if (encryptionServer == string.Empty)
                throw new CmClientException("EMPTY_ENCRYPTION_SERVER");
        }

        private static void ValidateEncryptionPassword(string encryptionPassword)
        {
            if (encryptionPassword == null)
                throw new CmClientException("MISSING_ENCRYPTION_PASSWORD");

            if (encryptionPassword == string.Empty)
                throw new CmClientException("EMPTY_ENCRYPTION_PASSWORD");
        }

        private static EnumCompressionType GetValidEncryptionType(string encryptionMethod)
        {
            if (encryptionMethod == null)
                return EnumCompressionType.Aes128;

            EnumCompressionType encryptionType = EncryptionType.FromString(encryptionMethod);

            // Only Aes128, Aes192 and Aes256 are accepted; any other parsed value throws with the
            // original text.
            if (!IsValidEncryptionType(encryptionType))
                throw new CmClientException("INVALID_ENCRYPTION_METHOD", encryptionMethod);

            return encryptionType;
        }

        private static bool IsValidEncryptionType(EnumCompressionType encryptionType)
        {
            return (encryptionType == EnumCompressionType.Aes128 ||
                encryptionType == EnumCompressionType.Aes192 ||
                encryptionType == EnumCompressionType.Aes256);
        }

        /// <summary>
        /// "-clientconf" wins when it has a non-empty value; otherwise "--clientconf" is returned,
        /// which may be null.
        /// </summary>
        string GetClientConfValue()
        {
            string clientConfValue = this["-clientconf"];

            if (!string.IsNullOrEmpty(clientConfValue))
                return clientConfValue;

            return this["--clientconf"];
        }

        /// <summary>
        /// Precedence is the PLASTICWKS environment variable, then "-wks", then "--server"; empty
        /// values fall through to the next source.
        /// </summary>
        string GetServerValue()
        {
            string server = System.Environment.GetEnvironmentVariable("PLASTICWKS");

            if (!string.IsNullOrEmpty(server))
                return server;

            string serverValue = this["-wks"];

            if (!string.IsNullOrEmpty(serverValue))
                return serverValue;

            return this["--server"];
        }

        /// <summary>
        /// "-cacheserver" wins when non-empty; otherwise "--cacheserver" is returned, possibly
        /// null.
        /// </summary>
        string GetCacheServerValue()
        {
            string cacheServerValue = this["-cacheserver"];

            if (!string.IsNullOrEmpty(cacheServerValue))
                return cacheServerValue;

            return this["--cacheserver"];
        }

        #endregion

        private IConsoleReader mStandardInput;
        private string[] mArguments;
        private string mCommandName;

        // Non-option command line arguments
        private List<string> mIndependentArguments;
        /// <summary>
        /// Index of the first element parsed for options and arguments; 1 by default because
        /// element 0 is the command.
        /// </summary>
        private int mFirstArgumentToProcess = 1;
        private bool mbOpenedFromURL = false;
        private string mComment = string.Empty;
        /// <summary>
        /// Position in mIndependentArguments, also advanced for each standard input line read, so
        /// it can exceed the list's count.
        /// </summary>
        private int mCurrentArgument = 0;
        /// <summary>
        /// Sticky end marker set by the first null or empty standard input line.
        /// </summary>
        private bool mArgumentEof = false;
        /// <summary>
        /// Line fetched by a peek and not yet consumed by a read.
        /// </summary>
        private string mPeekedStandardInput = null;
        private bool mbExpandWilcards = true;

        // Holds ( command, command_option ) couples
        private StringDictionary mOptions = new StringDictionary();

        /// <summary>
        /// Set only by BuildForPlasticGui, before its second parse.
        /// </summary>
        private bool mTranslatePlasticNetworkProtocolArguments = false;

        private List<WildcardArgument> mWildcardArguments = new List<WildcardArgument>();

        private const string COMMENT_KEY_C = "-c";

        private const string COMMENT_KEY_M = "-m";

        private const string PLASTIC_NETWORK_PROTOCOL = "plastic://";

        /// <summary>
        /// Directory to list and the name pattern to match there, as split by GetWildCardArgument.
        /// </summary>
        public class WildcardArgument
        {
            public readonly string Directory;
            public readonly string Wildcard;

            public WildcardArgument(string directory, string wildcard)
            {
                Directory = directory;
                Wildcard = wildcard;
            }

            /// <summary>
            /// True only for exactly "*", which ExpandWildcardArgument uses to keep the search
            /// non-recursive.
            /// </summary>
            public bool IsUniversalMatch()
            {
                return Wildcard.Equals("*");
            }
        }
    }
}
