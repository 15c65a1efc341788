/*
 * Holds LDAP connection settings and converts them to and from a colon-separated text of six
 * fields, keeping the password both as clear text and as cipher text read or produced by
 * CryptoServices. FromString and TryParse split the text and pick a constructor by field count,
 * while ToString writes the six-field form back with the domain rewritten by LdapDomainConverter.
 * LdapDomainConverter turns a dotted domain such as example.com into dc=example,dc=com and back.
 */
using System;
using System.Text;

using Codice.CM.Common;
using Codice.Utils;

namespace Codice.CM.SEIDInfo
{
    public class LdapParameters
    {
        public string typeOfServer;
        public string server;
        public string username;
        /// <summary>
        /// Clear text; set to empty when the cipher text cannot be decrypted or the clear text
        /// cannot be encrypted.
        /// </summary>
        public string password;
        public string domain;
        /// <summary>
        /// Cipher text; this, not the clear password, is what ToString writes out.
        /// </summary>
        public string cypherPassword;
        public int port;

        /// <summary>
        /// Creates the ldap parameters object.
        /// </summary>
        /// <param name='server'> Server. </param>
        /// <param name='port'> Port. </param>
        /// <param name='username'> Username. </param>
        /// <param name='password'> the crypted password. </param>
        public LdapParameters(
            string typeOfServer,
            string server,
            string port,
            string username,
            string password,
            string domain)
        {
            this.typeOfServer = typeOfServer;
            this.server = server;
            this.username = username;
            this.domain = domain;

            // The password argument is cipher text: it is decrypted here, and on failure password
            // becomes empty while cypherPassword keeps its previous value, which is null for a new
            // object.
            SetCryptedPassword(password);

            // An empty port text falls back to 389, the standard LDAP port; any other text must
            // parse as an integer.
            if (port != string.Empty)
                this.port = Int32.Parse(port);
            else
                this.port = 389;
        }

        /// <summary>
        /// Used for the two-field form: no server type or domain is set, and the port text must be
        /// numeric.
        /// </summary>
        LdapParameters(
            string server,
            string port,
            string username,
            string cryptedPassword)
        {
            this.server = server;
            this.port = Int32.Parse(port);
            this.username = username;
            SetCryptedPassword(cryptedPassword);
        }

        LdapParameters (string username)
        {
            this.username = username;
        }

        /// <summary>
        /// Encrypts the given clear password so both forms are set; server, port and domain stay
        /// unset.
        /// </summary>
        public static LdapParameters CreateLdapParametersWithClearPassword(
            string username,
            string clearPassword)
        {
            LdapParameters result = new LdapParameters (username);
            result.SetClearPassword(clearPassword);
            return result;
        }

        public static LdapParameters FromString(string config)
        {
            if (config == null)
                return null;

            LdapParameters result;
            if (TryParse(config, out result))
                return result;

            // Raised for text that is neither six nor two fields long, while null input returns
            // null instead.
            throw new CmException("INVALID_LDAP_CONFIG_DATA");
        }

        public static bool TryParse(string config, out LdapParameters ldapParameters)
        {
            ldapParameters = null;

            if (String.IsNullOrEmpty(config))
                return false;

            // Fields are read in the order type:server:port:user:cipherPassword:domain, the same
            // order ToString writes, so a colon inside any field changes the field count.
            string[] parts = config.Split(":".ToCharArray());

            if (parts.Length == 6)
            {
                ldapParameters = new LdapParameters(parts[0], parts[1], parts[2], parts[3], parts[4], parts[5]);
                return true;
            }

            if (parts.Length == 2)
            {
                // Two fields are taken as user and cipher password; server becomes empty and port
                // 0.
                ldapParameters = new LdapParameters("", "0", parts[0], parts[1]);
                return true;
            }

            return false;
        }

        public static string GetClearLdapPassword(string passwd)
        {
            return CryptoServices.GetClearPassword(passwd);
        }

        void SetCryptedPassword(string passwd)
        {
            try
            {
                password = GetClearLdapPassword(passwd);
                cypherPassword = passwd;
            }
            catch (Exception)
            {
                password = string.Empty;
            }
        }

        /// <summary>
        /// On encryption failure even the given clear password is dropped, leaving password empty
        /// and cypherPassword unchanged.
        /// </summary>
        void SetClearPassword(string passwd)
        {
            try
            {
                password = passwd;
                cypherPassword = CryptoServices.GetCipherPassword(passwd);
            }
            catch (Exception)
            {
                password = string.Empty;
            }
        }

        public override string ToString()
        {
            StringBuilder buildLdapParameters = new StringBuilder();

            buildLdapParameters.Append(typeOfServer);
            buildLdapParameters.Append(":");
            buildLdapParameters.Append(server);
            buildLdapParameters.Append(":");
            buildLdapParameters.Append(port);
            buildLdapParameters.Append(":");
            buildLdapParameters.Append(username);
            buildLdapParameters.Append(":");
            buildLdapParameters.Append(cypherPassword);
            buildLdapParameters.Append(":");
            // A dotted domain is written in dc= form, so parsing this output yields the dc form
            // rather than the text originally given.
            buildLdapParameters.Append(LdapDomainConverter.GetDcDomain(domain));

            return buildLdapParameters.ToString();
        }
    }

    public static class LdapDomainConverter
    {
        private const string DC_TOKEN = "dc=";

        public static string GetDottedDomain(string domain)
        {
            if (string.IsNullOrEmpty(domain))
                return string.Empty;

            // Text without a dc= token, in any letter case, is taken as already dotted and
            // returned unchanged.
            if (domain.IndexOf(DC_TOKEN, StringComparison.OrdinalIgnoreCase) == -1)
            {
                return domain;
            }

            string result = string.Empty;

            // Lowercasing makes the match case-insensitive and lowercases the result:
            // DC=Example,OU=x,DC=com gives example.com, because parts not starting with dc=, such
            // as ou=x, are skipped.
            string[] domainParts = domain.ToLower().Split(new char[] { ',' });

            foreach (string domainPart in domainParts)
            {
                try
                {
                    if (!domainPart.StartsWith(DC_TOKEN))
                        continue;

                    // Each dc part adds its value plus a dot; the trailing dot is cut off after
                    // the loop.
                    result += domainPart.Split(new char[] { '=' })[1].Trim() + ".";
                }
                catch (Exception)
                {
                    throw new CmException("BAD_DOMAIN_SYNTAX", domain);
                }
            }

            return result.Substring(0, result.Length - 1);
        }

        public static string GetDcDomain(string domain)
        {
            try
            {
                if (string.IsNullOrEmpty(domain))
                    return string.Empty;

                // Text already containing '=' is taken as dc form and returned as is.
                if (domain.IndexOf("=") != -1)
                    return domain;

                string result = string.Empty;

                // Example: corp.example.com builds dc=corp,dc=example,dc=com, and the final comma
                // is removed.
                string[] dotted = domain.Split(".".ToCharArray());

                foreach (string part in dotted)
                    result += DC_TOKEN + part + ",";

                return result.Substring(0, result.Length - 1);
            }
            catch (Exception)
            {
                throw new CmException("BAD_DOMAIN_SYNTAX", domain);
            }
        }
    }
}
