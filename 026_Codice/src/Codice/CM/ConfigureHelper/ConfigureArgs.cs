/*
 * Parses command-line arguments of the form --key=value into a case-sensitive key/value lookup.
 * BuildFromCla runs each raw string through the nested Argument parser and adds the results to one
 * dictionary. Any malformed or duplicate argument prints a localized message and makes the whole
 * parse return null rather than a partial set. Callers read values back by exact key through Get.
 */
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.CM.ConfigureHelper
{
    public class ConfigureArgs
    {
        public int Count { get { return mArgs.Count; } }

        /// <summary>
        /// Builds the lookup from raw arguments. An empty array gives an instance with Count 0. The
        /// first bad entry stops the loop and yields null.
        /// </summary>
        public static ConfigureArgs BuildFromCla(string[] cliArgs)
        {
            ConfigureArgs result = new ConfigureArgs();
            foreach (string stringArg in cliArgs)
            {
                try
                {
                    Argument arg = Argument.Build(stringArg);
                    // A null here covers a missing "--" prefix, a missing '=' and an empty key.
                    // Each reports the offending text.
                    if (arg == null)
                    {
                        System.Console.WriteLine(
                            ConfigureHelperLocalization.GetString(
                                ConfigureHelperLocalization.Name.InvalidParameter, stringArg));
                        return null;
                    }

                    // Dictionary.Add throws on a repeated key, so "--a=1 --a=2" ends in the catch
                    // below and returns null.
                    result.mArgs.Add(arg.Key, arg.Value);
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine("{0}{1}",
                        ConfigureHelperLocalization.GetString(
                            ConfigureHelperLocalization.Name.MsgError),
                        Localization.GetCorrectExceptionMessage(ex.Message));

                    return null;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null when the key is absent. Keys match case-sensitively, so "--ldapport=1" is
        /// not found by Get("LDAPport").
        /// </summary>
        public string Get(string key)
        {
            string result;
            if (mArgs.TryGetValue(key, out result))
                return result;
            return null;
        }

        Dictionary<string, string> mArgs = new Dictionary<string, string>();

        /// <summary>
        /// One parsed argument. The key lies between the "--" prefix and the first '=', and the
        /// value is everything after that '='.
        /// </summary>
        class Argument
        {
            internal readonly string Key;
            internal readonly string Value;

            const string ARG_PREFIX = "--";

            internal static Argument Build(string arg)
            {
                if (string.IsNullOrEmpty(arg) || !arg.StartsWith(ARG_PREFIX))
                    return null;

                int posEquals = arg.IndexOf('=');
                if (posEquals == -1)
                    return null;

                // Example: "--LDAPport=389" has its '=' at index 11, so the key is Substring(2, 9)
                // = "LDAPport".
                string key = arg.Substring(ARG_PREFIX.Length, posEquals - ARG_PREFIX.Length);
                // "--=x" gives an empty key and is rejected.
                if (key == string.Empty)
                    return null;

                // An empty value is allowed ("--a=" gives ""). Later '=' signs stay in the value:
                // "--k=a=b" gives "a=b".
                string value = arg.Substring(posEquals + 1);
                return new Argument(key, value);
            }

            private Argument(string key, string value)
            {
                Key = key;
                Value = value;
            }
        }
    }
}
