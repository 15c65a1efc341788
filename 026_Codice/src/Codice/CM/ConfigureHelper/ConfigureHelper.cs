/*
 * Drives a console configuration dialogue and validates the same settings when they are given as
 * ConfigureArgs. Interactive methods print numbered or free-text prompts through GetValidValue and
 * GetValue, which read from an IConsoleReader and re-prompt until the input is acceptable. The
 * parameter path checks values with CheckCommonParameters and then builds the server security
 * string with GetServerSecurityConfigFromParameters. Both paths return a fixed default for
 * non-LDAP working modes. For LDAP they build an LdapParameters string with a ciphered password.
 * GetLanguage also switches both localization components, which changes the text of the prompts
 * that follow.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.SEIDInfo;
using Codice.Utils;

namespace Codice.CM.ConfigureHelper
{
    public static class ConfigureHelper
    {
        /// <summary>
        /// Returned unchanged, by both the interactive and the parameter path, for every working
        /// mode other than LDAP.
        /// </summary>
        const string DEFAULT_SECURITY_CONFIG = "::389:::";

        /// <summary>
        /// Offers every Edition name by number. Parsing the choice succeeds because it came from
        /// Enum.GetNames.
        /// </summary>
        public static Edition GetEdition(IConsoleReader consoleReader)
        {
            string licenseEdition = GetValidValue(
                ConfigureHelperLocalization.GetString(
                    ConfigureHelperLocalization.Name.ConfiguringEdition),
                ConfigureHelperLocalization.GetString(
                    ConfigureHelperLocalization.Name.ChooseEdition),
                Enum.GetNames(typeof(Edition)), consoleReader);

            return GetEdition(licenseEdition);
        }

        /// <summary>
        /// Matches case-insensitively, so "enterprise" gives Edition.Enterprise. An unknown name
        /// makes Enum.Parse throw ArgumentException.
        /// </summary>
        public static Edition GetEdition(string licenseEdition)
        {
            return (Edition)Enum.Parse(typeof(Edition), licenseEdition, true);
        }

        public static string GetLanguage(IConsoleReader consoleReader)
        {
            string language = GetValidValue(
                ConfigureHelperLocalization.GetString(
                    ConfigureHelperLocalization.Name.ConfiguringLanguage),
                ConfigureHelperLocalization.GetString(
                    ConfigureHelperLocalization.Name.ChooseLanguage),
                Localization.GetAvailableCultures(), consoleReader);

            // The menu shows culture display entries. The chosen entry is mapped to its culture id
            // before use.
            string cultureId = Localization.GetCultureId(language);

            // Both localization layers are switched to the same culture id. Prompts printed after
            // this call come from ConfigureHelperLocalization in the new language.
            Codice.CM.Common.Localization.Init(cultureId);
            ConfigureHelperLocalization.SetLanguage(cultureId);
            return cultureId;
        }

        /// <summary>
        /// The user picks a "Name (readable)" entry. It is turned back into the enum and then into
        /// its bare name, for example "LDAPWorkingMode", which is the form GetServerSecurityConfig
        /// compares against.
        /// </summary>
        public static string GetWorkingMode(Edition licenseEdition, IConsoleReader consoleReader)
        {
            return GetSeidWorkingModeFromReadableString(
                GetValidValue(
                    ConfigureHelperLocalization.GetString(
                        ConfigureHelperLocalization.Name.ConfiguringWorkingMode),
                    ConfigureHelperLocalization.GetString(
                        ConfigureHelperLocalization.Name.ChooseWorkingMode),
                    ListWorkingModes(licenseEdition), consoleReader)).ToString();
        }

        /// <summary>
        /// Builds the menu from every enum value, skipping Manual, SSO, Tube and OIDC modes
        /// outright.
        /// </summary>
        public static IEnumerable<string> ListWorkingModes(Edition licenseEdition)
        {
            List<string> availableModes = new List<string>();
            foreach (SEIDWorkingMode workingMode in Enum.GetValues(typeof(SEIDWorkingMode)))
            {
                if (workingMode == SEIDWorkingMode.ManualWorkingMode)
                    continue;

                if (workingMode == SEIDWorkingMode.SSOWorkingMode)
                    continue;

                // AD and LDAP modes are offered only for the Enterprise edition.
                if ((workingMode == SEIDWorkingMode.ADWorkingMode)
                    && (licenseEdition != Edition.Enterprise))
                    continue;

                if ((workingMode == SEIDWorkingMode.LDAPWorkingMode)
                    && (licenseEdition != Edition.Enterprise))
                    continue;

                if (workingMode == SEIDWorkingMode.TubeWorkingMode)
                    continue;

                if (workingMode == SEIDWorkingMode.OIDCWorkingMode)
                    continue;

                // Example entry: "NameWorkingMode (" + localized text + ")". Modes with no
                // readable text in the switch below give an empty pair of parentheses.
                availableModes.Add(
                    string.Format("{0} ({1})",
                       workingMode, GetReadableSeidWorkingMode(workingMode)));
            }
            return availableModes;
        }

        public static string GetReadableSeidWorkingMode(SEIDWorkingMode mode)
        {
            switch (mode)
            {
                case SEIDWorkingMode.NameWorkingMode:
                    return ConfigureHelperLocalization.GetString(
                        ConfigureHelperLocalization.Name.NameWorkingMode);
                case SEIDWorkingMode.NameIDWorkingMode:
                    return ConfigureHelperLocalization.GetString(
                        ConfigureHelperLocalization.Name.NameIdWorkingMode);
                case SEIDWorkingMode.ADWorkingMode:
                    return ConfigureHelperLocalization.GetString(
                        ConfigureHelperLocalization.Name.AdWorkingMode);
                case SEIDWorkingMode.LDAPWorkingMode:
                    return ConfigureHelperLocalization.GetString(
                        ConfigureHelperLocalization.Name.LdapWorkingMode);
                case SEIDWorkingMode.UPWorkingMode:
                    return ConfigureHelperLocalization.GetString(
                        ConfigureHelperLocalization.Name.UpWorkingMode);
                case SEIDWorkingMode.SSOWorkingMode:
                    return ConfigureHelperLocalization.GetString(
                        ConfigureHelperLocalization.Name.SSOWorkingMode);
                case SEIDWorkingMode.OIDCWorkingMode:
                    return ConfigureHelperLocalization.GetString(
                        ConfigureHelperLocalization.Name.OIDCWorkingMode);
                default:
                    // Any mode without its own case maps to an empty string.
                    return string.Empty;
            }
        }

        /// <summary>
        /// Reverses the ListWorkingModes format by cutting at the first space. "LDAPWorkingMode
        /// (LDAP)" becomes "LDAPWorkingMode" before parsing. The parse is case-sensitive.
        /// </summary>
        public static SEIDWorkingMode GetSeidWorkingModeFromReadableString(string readableString)
        {
            // guard
            if (readableString.IndexOf(' ') != -1)
                readableString = readableString.Remove(readableString.IndexOf(' '));

            try
            {
                return (SEIDWorkingMode)Enum.Parse(typeof(SEIDWorkingMode), readableString);
            }
            catch
            {
                // A text that names no enum value becomes UPWorkingMode and raises no error.
                return SEIDWorkingMode.UPWorkingMode; // fallback
            }
        }

        public static string GetServerSecurityConfig(string workingMode, IConsoleReader consoleReader)
        {
            // The separator prints on every call, before the mode check.
            WriteSeparator();
            // This ordinal, case-sensitive comparison expects the canonical enum name, as produced
            // by GetWorkingMode or GetCleanWorkingMode.
            if (!workingMode.Equals(SEIDWorkingMode.LDAPWorkingMode.ToString()))
                return DEFAULT_SECURITY_CONFIG;

            System.Console.WriteLine(
                ConfigureHelperLocalization.GetString(
                    ConfigureHelperLocalization.Name.ConfiguringLdap));
            return GetServerLdapSecurityConfig(consoleReader);
        }

        public static string GetLicenseToken(IConsoleReader consoleReader)
        {
            System.Console.WriteLine(
                ConfigureHelperLocalization.GetString(
                    ConfigureHelperLocalization.Name.ConfiguringLicenseToken));
            // An empty token is accepted and returned as "".
            return GetValue(
                    ConfigureHelperLocalization.GetString(
                        ConfigureHelperLocalization.Name.LicenseToken), true, false, consoleReader);
        }

        /// <summary>
        /// Prints the header with a localized hint for the default answer, then reads one line.
        /// Empty input picks the default.
        /// </summary>
        public static bool GetYesOrNoAnswer(string headerMessage, bool bYesIsDefaultAnswer, IConsoleReader consoleReader)
        {
            string defaultAnswerValue = bYesIsDefaultAnswer ?
                ConfigureHelperLocalization.GetString(
                    ConfigureHelperLocalization.Name.YesOrNoDefaultYes) :
                ConfigureHelperLocalization.GetString(
                    ConfigureHelperLocalization.Name.YesOrNoDefaultNo);

            System.Console.Write("{0} {1}: ", headerMessage, defaultAnswerValue);

            string answer = consoleReader.ReadLine();
            return UserAnsweredYes(answer, bYesIsDefaultAnswer);
        }

        /// <summary>
        /// Null or empty input returns the default. Otherwise the answer counts as yes only if it
        /// exactly equals one of the localized '|'-separated yes words.
        /// </summary>
        static bool UserAnsweredYes(string answer, bool bYesIsDefaultAnswer)
        {
            if (string.IsNullOrEmpty(answer))
                return bYesIsDefaultAnswer;

            string yesAnswers = ConfigureHelperLocalization.GetString(
                ConfigureHelperLocalization.Name.YesAnswers);
            string[] yesValues = yesAnswers.Split('|');

            // Example: " YES " becomes "yes". The localized list therefore has to hold lowercase
            // words with no spaces to match.
            string cleanedAnswer = answer.ToLowerInvariant().Trim();
            foreach (string yesAnswer in yesValues)
            {
                if (yesAnswer == cleanedAnswer)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Prints the values numbered from 1 and loops until the user types one of those numbers.
        /// It returns the value text, not the number.
        /// </summary>
        static string GetValidValue(
            string headerMessage,
            string message,
            IEnumerable<string> values,
            IConsoleReader consoleReader)
        {
            Dictionary<string, string> dicValues = new Dictionary<string, string>();

            int valId = 1;
            System.Console.WriteLine("{0}: ", headerMessage);
            foreach (string value in values)
            {
                System.Console.WriteLine("{0}. {1}", valId, value);
                // Keys are the printed numbers as strings, so "1" selects the first value. Input
                // such as "01" or " 1" does not match.
                dicValues.Add(valId.ToString(), value);
                valId++;
            }

            System.Console.Write(message + ": ");
            string chosenValue = null;
            // Keeps re-prompting with an invalid-option prefix until a typed number matches. There
            // is no attempt limit.
            while (!dicValues.TryGetValue(consoleReader.ReadLine(), out chosenValue))
            {
                System.Console.Write(
                    ConfigureHelperLocalization.GetString(
                        ConfigureHelperLocalization.Name.InvalidOption) + message + ": ");
            }

            return chosenValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetValue(string message, bool allowEmptyValue, bool isPassword, IConsoleReader consoleReader)
        {
            System.Console.Write(message + ": ");
            string line = ReadLine(isPassword, consoleReader);

            if (allowEmptyValue && (line != null) && (line == string.Empty))
                return string.Empty;

            // Re-prompts until the line is non-empty. Password prompts read through
            // ConsoleUtils.ReadPassword on every attempt.
            while (string.IsNullOrEmpty(line))
            {
                System.Console.Write(
                    ConfigureHelperLocalization.GetString(
                        ConfigureHelperLocalization.Name.InvalidValue) + message + ": ");
                line = ReadLine(isPassword, consoleReader);
            }

            return line;
        }

        /// <summary>
        /// Exact, case-sensitive match against fixed help spellings anywhere in args, so "--HELP"
        /// is not detected.
        /// </summary>
        public static bool IsHelpArgument(string[] args)
        {
            string[] helpValues = new string[]
            {
                "--help", "-?", "help", "/?", "-h"
            };

            return IsArgumentPresent(args, helpValues);
        }

        public static bool IsShowEnterMessageArgumentPresent(string[] args)
        {
            string[] helpValues = new string[]
            {
                "--showentermessage",
            };

            return IsArgumentPresent(args, helpValues);
        }

        public static void WriteSeparator()
        {
            System.Console.WriteLine("\n------------\n");
        }
        /// <summary>
        /// Expects args already checked by CheckCommonParameters. Only the LDAP mode reads the LDAP
        /// keys, and all other modes return the default string.
        /// </summary>
        public static string GetServerSecurityConfigFromParameters(ConfigureArgs args, string workingMode)
        {
            if (!workingMode.Equals(SEIDWorkingMode.LDAPWorkingMode.ToString()))
                return DEFAULT_SECURITY_CONFIG;

            string LDAP_Server = args.Get("LDAPserver");
            string LDAP_Port = args.Get("LDAPport");
            string LDAP_Domain = args.Get("LDAPdomain");
            string LDAP_User = args.Get("LDAPuser");
            string LDAP_Password = args.Get("LDAPpassword");
            // The server type is normalized to "ActiveDirectory" or "LDAP". An unknown value
            // prints a message and passes null on.
            string LDAP_ServerType = GetCleanServerType(args.Get("LDAPservertype"));

            return BuildSecurityConfigString(LDAP_ServerType, LDAP_Server, LDAP_Port,
                LDAP_User, LDAP_Password, LDAP_Domain);
        }

        /// <summary>
        /// Builds the parameters through the clear-password factory. BuildSecurityConfigString
        /// instead ciphers the password itself.
        /// </summary>
        public static string BuildLDAPSecurityConfigString(string LDAPuser, string LDAPpassword)
        {
            return LdapParameters.CreateLdapParametersWithClearPassword(
                LDAPuser, LDAPpassword).ToString();
        }

        /// <summary>
        /// Ciphers the password with CryptoServices before building LdapParameters. Both the
        /// interactive and the parameter paths end here.
        /// </summary>
        public static string BuildSecurityConfigString(string LDAPServerType, string LDAPServer,
            string LDAPPort, string LDAPUser, string LDAPPassword, string LDAPDomain)
        {
            LdapParameters ldapParameters = new LdapParameters(
                LDAPServerType, LDAPServer, LDAPPort, LDAPUser,
                CryptoServices.GetCipherPassword(LDAPPassword), LDAPDomain);

            return ldapParameters.ToString();
        }

        /// <summary>
        /// Checks the language first, then the working mode, and checks LDAP fields only for the
        /// LDAP mode. It stops at the first failure, which has already printed its own message.
        /// </summary>
        public static bool CheckCommonParameters(ConfigureArgs args)
        {
            // General settings
            if (!CheckLanguage(args.Get("language")))
                return false;

            string workingmode = GetCleanWorkingMode(args.Get("workingmode"));
            if (workingmode == null)
                return false;

            // Case-insensitive, so "ldapworkingmode" also triggers the LDAP field checks.
            if (!workingmode.Equals("LDAPWorkingMode", StringComparison.InvariantCultureIgnoreCase))
                return true;

            return CheckLDAPServerParameters(args);
        }

        /// <summary>
        /// Returns the canonical enum name for a case-insensitive match, for example
        /// "ldapworkingmode" becomes "LDAPWorkingMode". A missing or unknown value prints a message
        /// and returns null.
        /// </summary>
        public static string GetCleanWorkingMode(string workingMode)
        {
            if (!CheckParameter("workingmode", workingMode))
                return null;

            try
            {
                return Enum.Parse(typeof(SEIDWorkingMode), workingMode, true).ToString();
            }
            catch
            {
                System.Console.WriteLine(
                    ConfigureHelperLocalization.GetString(
                        ConfigureHelperLocalization.Name.InvalidWorkingModeConf, workingMode));
                return null;
            }
        }

        /// <summary>
        /// Treats null and empty the same, printing a "parameter not present" message that names
        /// the parameter.
        /// </summary>
        public static bool CheckParameter(string parameterName, string parameter)
        {
            if (!string.IsNullOrEmpty(parameter))
                return true;

            System.Console.WriteLine(
                ConfigureHelperLocalization.GetString(
                    ConfigureHelperLocalization.Name.ParameterNotPresent, parameterName));
            return false;
        }

        /// <summary>
        /// Accepts integers 0 through 65535 inclusive. Null, non-numeric or out-of-range text
        /// prints a message and returns false.
        /// </summary>
        public static bool CheckPort(string portStr)
        {
            int port;

            if (int.TryParse(portStr, out port) && (port >= 0) && (port <= UInt16.MaxValue))
                return true;

            System.Console.WriteLine(
                ConfigureHelperLocalization.GetString(
                    ConfigureHelperLocalization.Name.InvalidPortNumber, portStr));
            return false;
        }

        /// <summary>
        /// Asks for server, port, domain, user and password in that order, then the server type.
        /// Only the port may be left blank.
        /// </summary>
        static string GetServerLdapSecurityConfig(IConsoleReader consoleReader)
        {
            string LDAP_Server = GetValue(
                ConfigureHelperLocalization.GetString(
                    ConfigureHelperLocalization.Name.LdapServer), false, false, consoleReader);

            string LDAP_Port =
                GetValue(
                    ConfigureHelperLocalization.GetString(
                        ConfigureHelperLocalization.Name.LdapPort), true, false, consoleReader);

            // A blank port answer becomes "389".
            if (string.IsNullOrEmpty(LDAP_Port)) LDAP_Port = "389";

            string LDAP_Domain =
                GetValue(
                    ConfigureHelperLocalization.GetString(
                        ConfigureHelperLocalization.Name.LdapDomain), false, false, consoleReader);

            string LDAP_User =
                GetValue(
                    ConfigureHelperLocalization.GetString(
                        ConfigureHelperLocalization.Name.LdapUser), false, false, consoleReader);

            // The password is read through ConsoleUtils.ReadPassword, not through consoleReader.
            string LDAP_Password =
                GetValue(
                    ConfigureHelperLocalization.GetString(
                        ConfigureHelperLocalization.Name.LdapPassword), false, true, consoleReader);

            // The two menu values are the same canonical spellings that GetCleanServerType returns
            // for the parameter path.
            string LDAP_ServerType =
                GetValidValue(
                    ConfigureHelperLocalization.GetString(
                        ConfigureHelperLocalization.Name.AvailableLdapTypes),
                    ConfigureHelperLocalization.GetString(
                        ConfigureHelperLocalization.Name.ChooseType), new string[] {
                        "ActiveDirectory",
                        "LDAP"
                    }, consoleReader);

            return BuildSecurityConfigString(LDAP_ServerType, LDAP_Server, LDAP_Port, LDAP_User, LDAP_Password, LDAP_Domain);
        }

        /// <summary>
        /// Validates the server type value, then checks each remaining LDAP key only for presence.
        /// The port text is not range-checked here.
        /// </summary>
        static bool CheckLDAPServerParameters(ConfigureArgs args)
        {
            string LDAP_ServerType = GetCleanServerType(args.Get("LDAPservertype"));
            if (LDAP_ServerType == null)
                return false;

            if (!CheckParameter("LDAPserver", args.Get("LDAPserver")))
                return false;

            if (!CheckParameter("LDAPport", args.Get("LDAPport")))
                return false;

            if (!CheckParameter("LDAPdomain", args.Get("LDAPdomain")))
                return false;

            if (!CheckParameter("LDAPuser", args.Get("LDAPuser")))
                return false;

            return CheckParameter("LDAPpassword", args.Get("LDAPpassword"));
        }

        /// <summary>
        /// Maps "activedirectory" or "ldap", in any case, to its canonical spelling. Anything else,
        /// including a missing value, prints a message and returns null.
        /// </summary>
        static string GetCleanServerType(string typeOfServer)
        {
            if (!CheckParameter("LDAPservertype", typeOfServer))
                return null;

            if (typeOfServer.Equals("activedirectory", StringComparison.InvariantCultureIgnoreCase))
                return "ActiveDirectory";

            if (typeOfServer.Equals("ldap", StringComparison.InvariantCultureIgnoreCase))
                return "LDAP";

            System.Console.WriteLine(
                ConfigureHelperLocalization.GetString(
                    ConfigureHelperLocalization.Name.InvalidLdapType, typeOfServer));
            return null;
        }

        /// <summary>
        /// The argument must be a culture id, not a display name. Both sides are lowercased before
        /// comparison.
        /// </summary>
        static bool CheckLanguage(string language)
        {
            if (!CheckParameter("language", language))
                return false;

            foreach (string availableLanguage in Localization.GetAvailableCultures())
                if (Localization.GetCultureId(availableLanguage).ToLower().Equals(language.ToLower()))
                    return true;

            System.Console.WriteLine(
                ConfigureHelperLocalization.GetString(
                    ConfigureHelperLocalization.Name.InvalidLanguage, language));
            return false;
        }

        /// <summary>
        /// Returns true as soon as any real argument exactly equals any queried value. An empty
        /// args array gives false.
        /// </summary>
        static bool IsArgumentPresent(string[] realArgs, string[] queriedValues)
        {
            foreach (string realArg in realArgs)
            {
                foreach (string queriedValue in queriedValues)
                {
                    if (realArg == queriedValue)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// For passwords, consoleReader is bypassed in favour of ConsoleUtils.ReadPassword.
        /// </summary>
        static string ReadLine(bool isPassword, IConsoleReader consoleReader)
        {
            return isPassword ?
                ConsoleUtils.ReadPassword() :
                consoleReader.ReadLine();
        }
    }
}
