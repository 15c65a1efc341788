/*
 * Serializable security identity made of a data string, a group flag and a password. Equality and
 * hashing use only data and the group flag, so a user and a group with the same data differ. The
 * password is compared only by EqualsWithPassword.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class SEID : ICloneable
    {
        public SEID()
        {
        }

        public SEID(string data, bool bIsGroup)
        {
            mData = data;
            mbIsGroup = bIsGroup;
        }

        public SEID(string data, bool bIsGroup, string password)
        {
            mData = data;
            mbIsGroup = bIsGroup;
            mPassword = password;
        }

        public override bool Equals(object obj)
        {
            if (obj is SEID)
            {
                SEID theOther = ( SEID )obj;

                return ((theOther.mData == mData) && (theOther.mbIsGroup == mbIsGroup));
            }

            return false;
        }

        /// <summary>
        /// The plain Equals runs first, so the cast below is reached only for a SEID, and null
        /// gives false.
        /// </summary>
        public bool EqualsWithPassword(object obj)
        {
            if (!Equals(obj))
                return false;

            return (((SEID)obj).mPassword == mPassword);
        }

        /// <summary>
        /// The hash is computed once and cached; the cache fields are NonSerialized, so a
        /// deserialized copy computes it again. A null mData joins the string as empty.
        /// </summary>
        public override int GetHashCode()
        {
            if (!mbCalculatedHashCode)
            {
                mHashCode = ( mData + "?" + mbIsGroup ).GetHashCode();
                mbCalculatedHashCode = true;
            }

            return mHashCode;
        }

        public bool IsGroup { get { return mbIsGroup; } }

        public string Data { get { return mData; } }

        public string Password { get { return mPassword; } }

        public object Clone()
        {
            return new SEID(mData, mbIsGroup, mPassword);
        }

        private string mData;
        private bool mbIsGroup;
        [NonSerialized] private bool mbCalculatedHashCode;
        [NonSerialized] private int mHashCode;
        private string mPassword = string.Empty;
    }
}
