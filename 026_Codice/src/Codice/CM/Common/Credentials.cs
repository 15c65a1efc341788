/*
 * Serializable pair of a user SEID and its SEIDWorkingMode, both given to the constructor.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class Credentials
    {
        public Credentials(SEID user, SEIDWorkingMode mode)
        {
            User = user;
            Mode = mode;
        }

        public SEID User;
        public SEIDWorkingMode Mode;
    }
}
