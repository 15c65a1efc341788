/*
 * Runs one trigger either as a web call or as an external process. Paths carrying a web-trigger
 * prefix are stripped of it and get "@name" variables substituted. They then go to a Slack,
 * Discord, email or generic client picked from the prefix. Any other path is split into an
 * executable and arguments with quotes respected. SolveAndEscapeVariablesForArguments then
 * substitutes variables, escapes quotes that came from variable values, converts slashes to the
 * platform separator and quotes arguments containing spaces, and NetProcess runs the result. A
 * client failure or a nonzero exit code is rethrown as a before- or after-trigger exception,
 * chosen by the event type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Codice.CM.Common;

using Codice.LogWrapper;

namespace Codice.CM.Triggers
{
    public static class TriggerProcess
    {
        /// <summary>
        /// Executable and argument list of a parsed trigger command line; argument strings keep any
        /// quote characters they were written with.
        /// </summary>
        public class TriggerCommand
        {
            public readonly string Executable;
            public readonly string[] Arguments;

            internal TriggerCommand(string executable, string[] arguments)
            {
                Executable = executable;
                Arguments = arguments;
            }

            /// <summary>
            /// Joins with single spaces and adds no quoting, so any argument containing a space
            /// must already be wrapped in quotes, as SolveAndEscapeVariablesForArguments does.
            /// </summary>
            public string GetArgumentsString()
            {
                return string.Join(' '.ToString(), Arguments);
            }
        }

        /// <summary>
        /// Variables whose key starts with this are skipped by ReplaceVariables, so they never
        /// reach command lines or web trigger URIs.
        /// </summary>
        internal const string PRIVATE_VARIABLE_PREFIX = "_private";

        static readonly ILog mLog = LogManager.GetLogger("TriggerProcess");

        /// <summary>
        /// Each prefix ends with the space that separates it from the payload; IsWebTrigger
        /// compares against the untyped prefix without that space so that every variant matches.
        /// </summary>
        const string WEB_TRIGGER_PREFIX = "webtrigger ";
        const string SLACK_WEB_TRIGGER_PREFIX = "webtrigger-slack ";
        const string DISCORD_WEB_TRIGGER_PREFIX = "webtrigger-discord ";
        const string EMAIL_WEB_TRIGGER_PREFIX = "webtrigger-email ";
        const string REGULAR_TRIGGER_IN_CLOUD_PREFIX = "internaltrigger ";

        const char DOUBLE_QUOTE_SEPARATOR = '"';
        const char SINGLE_QUOTE_SEPARATOR = '\'';
        const char WHITESPACE_SEPARATOR = ' ';
        /// <summary>
        /// NUL marks a double quote that came from a variable value, so EscapeValueQuotes can
        /// escape those quotes without touching quotes written in the trigger command itself.
        /// </summary>
        const char VALUE_QUOTE_PLACEHOLDER = '\0';

        public static void ExecuteTrigger(
            EnumTriggerEventType eventtype,
            TriggerInfo trigger,
            List<string> input,
            Dictionary<string, string> environmentVariables,
            Dictionary<string, string> plasticVariables,
            bool bFailOnMissing,
            int timeoutMilliseconds,
            TriggerRunner.RunBy runBy,
            HumanReadableMessage humanReadableMessage)
        {
            // Web triggers are handled before the cloud check, so they run under every RunBy mode.
            if (IsWebTrigger(trigger.Path))
            {
                ExecuteWebTrigger(eventtype, trigger, input, environmentVariables, plasticVariables,
                    humanReadableMessage);

                return;
            }

            // CloudServer rejects every process trigger; CloudServerWithRegularTriggers accepts
            // only those whose path starts with "internaltrigger ".
            if (runBy == TriggerRunner.RunBy.CloudServer ||
                (runBy == TriggerRunner.RunBy.CloudServerWithRegularTriggers &&
                 !IsRegularTriggerForCloud(trigger.Path)))
                throw new Exception("Cloud server can only run webtriggers");

            string triggerCommand = trigger.Path;

            // The "internaltrigger " prefix only marks the trigger as allowed in cloud mode and is
            // removed before parsing.
            if (IsRegularTriggerForCloud(triggerCommand))
                triggerCommand = GetCleanInternalCloudTriggerPath(triggerCommand);

            TriggerCommand cmd = ParseCommandArguments(triggerCommand);

            // An empty or all-space path parses to an empty executable; ThrowCmTriggerException
            // always throws, so execution stops here.
            if (string.IsNullOrEmpty(cmd.Executable))
                ThrowCmTriggerException(eventtype, trigger, "ERROR_TRIGGER_EXCEPTION", string.Empty);

            // When there are no variables this returns the parsed command unchanged, which also
            // skips argument quoting and slash conversion.
            cmd = SolveAndEscapeVariablesForArguments(cmd, plasticVariables);

            NetProcess.Result result = NetProcess.Execute(cmd.Executable,
                cmd.GetArgumentsString(),
                trigger,
                input,
                environmentVariables,
                bFailOnMissing,
                timeoutMilliseconds);

            // When NetProcess reports that the process did not run, nothing is raised here; only a
            // process that ran and exited nonzero fails the trigger, with its output in the
            // exception.
            if (!result.ProcessRan) return;

            if (result.ExitCode == 0)
                return;

            ThrowCmTriggerException(eventtype, trigger, "ERROR_TRIGGER_RESULT", result.Output);
        }

        /// <summary>
        /// Returns the text after the trigger's prefix, testing the specific prefixes before the
        /// untyped one. Any other path loses its first 11 characters, the length of "webtrigger ",
        /// and a path shorter than that makes Substring throw.
        /// </summary>
        public static string ExtractPayload(string triggerPath)
        {
            if (IsSlackWebTrigger(triggerPath))
                return triggerPath.Substring(SLACK_WEB_TRIGGER_PREFIX.Length);

            if (IsDiscordWebTrigger(triggerPath))
                return triggerPath.Substring(DISCORD_WEB_TRIGGER_PREFIX.Length);

            if (IsEmailWebTrigger(triggerPath))
                return triggerPath.Substring(EMAIL_WEB_TRIGGER_PREFIX.Length);

            return triggerPath.Substring(WEB_TRIGGER_PREFIX.Length);
        }

        // Web trigger could be a "webtrigger" or "webtrigger-slack" for ex.
        public static bool IsWebTrigger(string triggerPath)
        {
            // Matches "webtrigger" without the trailing space, so the slack, discord and email
            // forms count as web triggers too, as does any path merely starting with those
            // letters.
            return triggerPath.StartsWith(WEB_TRIGGER_PREFIX.TrimEnd(), StringComparison.InvariantCulture);
        }

        public static bool IsUntypedWebTrigger(string triggerPath)
        {
            return triggerPath.StartsWith(WEB_TRIGGER_PREFIX, StringComparison.InvariantCulture);
        }

        public static bool IsSlackWebTrigger(string triggerPath)
        {
            return triggerPath.StartsWith(SLACK_WEB_TRIGGER_PREFIX, StringComparison.InvariantCulture);
        }

        public static bool IsDiscordWebTrigger(string triggerPath)
        {
            return triggerPath.StartsWith(DISCORD_WEB_TRIGGER_PREFIX, StringComparison.InvariantCulture);
        }

        public static bool IsEmailWebTrigger(string triggerPath)
        {
            return triggerPath.StartsWith(EMAIL_WEB_TRIGGER_PREFIX, StringComparison.InvariantCulture);
        }

        public static bool IsRegularTriggerForCloud(string triggerPath)
        {
            return triggerPath.StartsWith(REGULAR_TRIGGER_IN_CLOUD_PREFIX, StringComparison.InvariantCulture);
        }

        public static bool IsValidURI(string uri)
        {
            if (!IsWebTrigger(uri))
                return false;

            Uri res;
            // The payload after the prefix must parse as an absolute URI; variables are not
            // substituted before this check.
            return Uri.TryCreate(GetUriWithoutPrefix(uri), UriKind.Absolute, out res);
        }

        public static string GetUriWithoutPrefix(string triggerPath)
        {
            if (IsSlackWebTrigger(triggerPath))
                return triggerPath.Substring(SLACK_WEB_TRIGGER_PREFIX.Length);

            if (IsDiscordWebTrigger(triggerPath))
                return triggerPath.Substring(DISCORD_WEB_TRIGGER_PREFIX.Length);

            if (IsEmailWebTrigger(triggerPath))
                return triggerPath.Substring(EMAIL_WEB_TRIGGER_PREFIX.Length);

            return triggerPath.Substring(WEB_TRIGGER_PREFIX.Length);
        }

        public static string GetCleanInternalCloudTriggerPath(string triggerPath)
        {
            return triggerPath.Substring(REGULAR_TRIGGER_IN_CLOUD_PREFIX.Length);
        }

        /// <summary>
        /// Variables are substituted into the payload after the prefix is stripped, but the client
        /// type is chosen from the raw path. Only exceptions from the client call are logged and
        /// turned into trigger exceptions; one thrown while building the client propagates as is.
        /// The elapsed time is logged in the finally block, so it is written on failure as well.
        /// </summary>
        static void ExecuteWebTrigger(
            EnumTriggerEventType eventtype,
            TriggerInfo trigger,
            List<string> input,
            Dictionary<string, string> environmentVariables,
            Dictionary<string, string> plasticVariables,
            HumanReadableMessage humanReadableMessage)
        {
            int timeAtStart = Environment.TickCount;

            string triggerUri = ReplaceVariables(
                GetUriWithoutPrefix(trigger.Path),
                plasticVariables);

            IWebTriggerClient client = BuildWebTriggerClient(
                trigger.Path,
                triggerUri,
                plasticVariables);

            try
            {
                client.ExecuteTrigger(environmentVariables, input, humanReadableMessage);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("Unable to run webtrigger {0} {1}-{2} [{3}]: {4}",
                    trigger.Name, eventtype, trigger.Type, trigger.Path, ex.Message);
                ThrowCmTriggerException(eventtype, trigger, "ERROR_TRIGGER_RESULT", ex.Message);
            }
            finally
            {
                mLog.InfoFormat(
                    "ExecuteWebTrigger: {0}-{1}. name:{2}. path:{3}. Took: {4} ms",
                    eventtype, trigger.Type, trigger.Name, trigger.Path, Environment.TickCount - timeAtStart);
            }
        }

        /// <summary>
        /// Tests the Slack, Discord and email prefixes in that order; any other web trigger gets
        /// the generic WebTriggerClient. Only the email client also receives the variables.
        /// </summary>
        static IWebTriggerClient BuildWebTriggerClient(
            string triggerPath,
            string triggerUri,
            Dictionary<string, string> plasticVariables)
        {
            if (IsSlackWebTrigger(triggerPath))
                return new SlackWebTriggerClient(triggerUri);

            if (IsDiscordWebTrigger(triggerPath))
                return new DiscordWebTriggerClient(triggerUri);

            if (IsEmailWebTrigger(triggerPath))
                return EmailWebTriggerClient.BuildFromPayload(triggerUri, plasticVariables);

            return new WebTriggerClient(triggerUri);
        }

        /// <summary>
        /// Always throws: a before event gets CmBeforeTriggerException and every other event type
        /// gets CmAfterTriggerException, both carrying the trigger's event type, type, name and the
        /// given output.
        /// </summary>
        static void ThrowCmTriggerException(
            EnumTriggerEventType eventtype,
            TriggerInfo trigger,
            string messageKey,
            string output)
        {
            if (eventtype == EnumTriggerEventType.before)
                throw new CmBeforeTriggerException(messageKey,
                    trigger.EventType.ToString(),
                    trigger.Type.ToString(),
                    trigger.Name,
                    output);

            throw new CmAfterTriggerException(messageKey,
                trigger.EventType.ToString(),
                trigger.Type.ToString(),
                trigger.Name,
                output);
        }

        /// <summary>
        /// The executable gets plain variable substitution and slash conversion only. Each argument
        /// is substituted from a copy of the variables whose double quotes are replaced by NUL,
        /// converted to platform slashes, has those NULs escaped, and is quoted if it contains a
        /// space. The arguments array of cmd is rewritten in place and shared with the returned
        /// command.
        /// </summary>
        public static TriggerCommand SolveAndEscapeVariablesForArguments(
            TriggerCommand cmd, Dictionary<string, string> plasticVariables)
        {
            if (plasticVariables == null || plasticVariables.Count == 0)
                return cmd;

            string executable = ReplaceVariables(cmd.Executable, plasticVariables);
            executable = GetPlatformSpecificString(executable);

            string[] arguments = cmd.Arguments;
            Dictionary<string, string> argumentVariables = plasticVariables.ToDictionary(
                variable => variable.Key,
                variable => variable.Value == null
                    ? null
                    : variable.Value.Replace(DOUBLE_QUOTE_SEPARATOR, VALUE_QUOTE_PLACEHOLDER));
            for (int i = 0; i < arguments.Length; i++)
            {
                arguments[i] = ReplaceVariables(arguments[i], argumentVariables);

                // Slash conversion runs before escaping because on non-Windows systems it turns
                // backslashes into slashes and would destroy the escape backslashes; substitution
                // runs before it so that slashes inside values are converted too.
                arguments[i] = GetPlatformSpecificString(arguments[i]);

                // Example: argument "@COMMENT" with value say "hi" now becomes say \"hi\" now
                // after escaping, then gets outer quotes because it contains spaces.
                arguments[i] = EscapeValueQuotes(arguments[i]);

                if (!NeedsQuotes(arguments[i], DOUBLE_QUOTE_SEPARATOR))
                    continue;

                arguments[i] = DOUBLE_QUOTE_SEPARATOR + arguments[i] + DOUBLE_QUOTE_SEPARATOR;
            }
            return new TriggerCommand(executable, arguments);
        }

        static string ReplaceVariables(string argument, Dictionary<string, string> plasticVariables)
        {
            if (argument.IndexOf('@') < 0)
                return argument;

            string result = argument;
            foreach (KeyValuePair<string, string> variable in plasticVariables)
            {
                if (variable.Key.StartsWith(PRIVATE_VARIABLE_PREFIX))
                    continue;

                result = result.Replace("@" + variable.Key, variable.Value);
            }

            return result;
        }

        /* This function parses commandLine string to gets its command and arguments,
         * although first of all (and before start parsing it) we have to hide whitespaces 
         * that are between quotes. Once whitespaces between quotes have been hidden, we 
         * replace whitespaces between arguments with '/n' (new line) character.
         * Then using 'split' method with "\n" delimiter we could get all arguments
         */ 
        public static TriggerCommand ParseCommandArguments(string commandLine)
        {
            // Only the space character separates tokens; tabs do not, and quote characters stay
            // inside the tokens.
            char[] arguments = commandLine.ToCharArray();

            bool isInsideSingleQuote = false;
            bool isInsideDoubleQuote = false;
            
            for (int i = 0; i < arguments.Length; i++)
            {
                // Both flags toggle on every matching character, even inside the other kind of
                // quote. An apostrophe within double quotes therefore keeps later spaces unsplit
                // until another apostrophe appears, and an unclosed quote keeps the rest of the
                // line as one token.
                if (arguments[i] == DOUBLE_QUOTE_SEPARATOR)
                    isInsideDoubleQuote = !isInsideDoubleQuote;

                if (arguments[i] == SINGLE_QUOTE_SEPARATOR)
                    isInsideSingleQuote = !isInsideSingleQuote;

                if (isInsideDoubleQuote || isInsideSingleQuote)
                    continue;

                if (arguments[i] == WHITESPACE_SEPARATOR) // Not parsed whitespace
                    arguments[i] = '\n'; // replaced with '\n'
            }

            // RemoveEmptyEntries drops the empty tokens left by repeated, leading or trailing
            // spaces.
            string[] commandArgs = new string(arguments)
                .Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            if (commandArgs.Length == 0)
                return new TriggerCommand(string.Empty, new string[0]);

            UnifyEscapeQuotationAndPlatformSpecifics(commandArgs);

            // Only the executable loses its surrounding double quotes; arguments keep theirs, so
            // NeedsQuotes later treats them as already quoted. Example: "C:\My Tools\hook.exe" 'a
            // b' c gives executable C:\My Tools\hook.exe and arguments "a b" and c.
            if (IsQuotedBy(commandArgs[0], DOUBLE_QUOTE_SEPARATOR))
                commandArgs[0] = commandArgs[0].Substring(1, commandArgs[0].Length - 2);

            return new TriggerCommand(commandArgs[0], commandArgs.Skip(1).ToArray());
        }

        /* This function unifies the quotation used in parts of the command wit quotes. 
         * However there is a piece of the command that is quoted with quotes '
         * then we replace the quotes with a quote "
         */
        static void UnifyEscapeQuotationAndPlatformSpecifics(string[] args)
        {
            for (int i = 0; i < args.Length; ++i)
            {
                string arg = args[i];

                if (!IsQuotedBy(arg, SINGLE_QUOTE_SEPARATOR))
                    continue;

                char[] content = arg.ToCharArray();

                content[0] = DOUBLE_QUOTE_SEPARATOR;

                content[content.Length - 1] = DOUBLE_QUOTE_SEPARATOR;

                args[i] = GetPlatformSpecificString(new string(content));
            }
        }

        static bool IsQuotedBy(string arg, char quoteSymbol)
        {
            // Requires at least two characters, so a lone quote character is not treated as
            // quoted.
            return arg.Length > 1 && (arg[0] == quoteSymbol) && (arg[arg.Length - 1] == quoteSymbol);
        }

        static string EscapeValueQuotes(string arg)
        {
            if (arg.IndexOf(VALUE_QUOTE_PLACEHOLDER) < 0)
                return arg;

            // A run of n backslashes right before a value quote becomes 2n+1 backslashes followed
            // by the quote. A program splitting the line by the usual Windows rules then reads n
            // backslashes and a literal quote. Example: a\ followed by a value quote becomes
            // a\\\".
            StringBuilder result = new StringBuilder();
            int backslashes = 0;
            foreach (char c in arg)
            {
                if (c == VALUE_QUOTE_PLACEHOLDER)
                {
                    result.Append('\\', backslashes + 1);
                    result.Append(DOUBLE_QUOTE_SEPARATOR);
                    backslashes = 0;
                    continue;
                }

                backslashes = c == '\\' ? backslashes + 1 : 0;
                result.Append(c);
            }
            return result.ToString();
        }

        static bool NeedsQuotes(string arg, char quoteSymbol)
        {
            if (IsQuotedBy(arg, quoteSymbol))
                return false;

            // Only a space triggers quoting; an argument already wrapped in double quotes is left
            // alone even if it contains spaces.
            return arg.IndexOf(' ') > -1;
        }

        public static string GetPlatformSpecificString(string path)
        {
            // Well-formed absolute URIs are returned unchanged so their slashes survive.
            // Everything else has both '/' and '\' replaced by the platform separator across the
            // whole string, including option text such as -m a/b.
            if (Uri.IsWellFormedUriString(path, UriKind.Absolute))
                return path;

            return path
                .Replace('/', Path.DirectorySeparatorChar)
                .Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
