/*
 * Holds the configureclient option values read from the command line. Alias options are folded
 * into one value each, and the class reports whether any connection option was given, so the
 * command can choose interactive or argument-driven setup.
 */
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class ConfigureClientArgs
    {
        /// <summary>
        /// True only when all seven connection values are null or empty. The three config file
        /// paths are not considered, so passing only --clientconf still gives interactive
        /// configuration.
        /// </summary>
        public bool IsInteractiveConfiguration
        {
            get {
                return string.IsNullOrEmpty(Language) &&
                       string.IsNullOrEmpty(WorkingMode) &&
                       string.IsNullOrEmpty(User) &&
                       string.IsNullOrEmpty(Password) &&
                       string.IsNullOrEmpty(Token) &&
                       string.IsNullOrEmpty(Server) &&
                       string.IsNullOrEmpty(Port);
            }
        }

        public string Language { get; private set; }
        public string WorkingMode { get; private set; }
        public string User { get; private set; }
        public string Password { get; private set; }
        public string Token { get; private set; }
        public string Server { get; private set; }
        public string Port { get; private set; }

        public string TokensConfFilePath { get; private set; }
        public string CloudRegionsConfFilePath { get; private set; }
        public string ClientConfFilePath { get; private set; }

        public static ConfigureClientArgs BuildFromCla(CommandLineArguments cla)
        {
            ConfigureClientArgs result = new ConfigureClientArgs();
            result.Language = cla["--language"];
            result.WorkingMode = cla["--workingmode"];
            // The first non-empty alias wins: with --user empty and --username set to "dev", User
            // becomes "dev".
            result.User = FirstNotNullOrEmpty(cla["--user"], cla["--username"], cla["--LDAPuser"]);
            result.Password = FirstNotNullOrEmpty(cla["--password"], cla["--LDAPpassword"]);
            result.Token = cla["--token"];
            result.Server = FirstNotNullOrEmpty(cla["--server"], cla["--plasticserver"]);
            result.Port = FirstNotNullOrEmpty(cla["--port"], cla["--plasticserverport"]);
            result.TokensConfFilePath = cla["--tokensconf"];
            result.CloudRegionsConfFilePath = cla["--cloudregionsconf"];
            result.ClientConfFilePath = cla["--clientconf"];

            return result;
        }

        /// <summary>
        /// Returns the first argument that is neither null nor empty. If none qualifies, it returns
        /// the first argument as given, which may be null or an empty string. At least one argument
        /// is needed, because args[0] is read.
        /// </summary>
        static string FirstNotNullOrEmpty(params string[] args) 
        {
            foreach(string arg in args)
            {
                if (!string.IsNullOrEmpty(arg))
                    return arg;
            }

            return args[0];
        }
    }
}
