/*
 * Two directory server kinds; ActiveDirectory is zero and so the default value.
 */
namespace Codice.CM.SEIDInfo
{
    public enum TypeOfLDAPServer
    {
        ActiveDirectory = 0,
        LDAP = 1,
    }
}
