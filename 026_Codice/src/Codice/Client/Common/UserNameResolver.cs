/*
 * Returns the user name for a working mode without contacting the server, reading it from the
 * config string or the local platform. Any failure yields an empty string instead of an exception.
 */
using Codice.CM.SEIDInfo;
using Codice.Utils;
using Codice.CM.Common;
using Codice.Client.Common;

namespace Codice.Client.Common
{
    public class UserNameResolver
    {
        private Codice.CM.SEIDInfo.ISEIDInfo mSEIDInfo = null;

        public UserNameResolver()
        {
            mSEIDInfo = SEIDInfoBuilder.Build();
        }

        /// <summary>
        /// The config string is read according to the mode: a user:password string, LDAP
        /// parameters, or the name itself for SSO and OIDC. Name, NameID and AD modes ignore it,
        /// and unknown modes return empty.
        /// </summary>
        public string GetUserName(Codice.CM.Common.SEIDWorkingMode mode, string config)
        {
            try
            {
                switch (mode)
                {
                    case SEIDWorkingMode.UPWorkingMode:
                        return Codice.Client.Common.UserPasswordServices.GetUser(config);

                    case SEIDWorkingMode.NameWorkingMode:
                    case SEIDWorkingMode.NameIDWorkingMode:
                        return mSEIDInfo.GetLocalUserName();

                    case SEIDWorkingMode.ADWorkingMode:
                        return CmEnvironment.UserName;

                    case SEIDWorkingMode.LDAPWorkingMode:
                        return LdapParameters.FromString(config).username;
                        
                    case SEIDWorkingMode.SSOWorkingMode:
                    case SEIDWorkingMode.OIDCWorkingMode:
                        return config;
                        
                    default:
                        return string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
