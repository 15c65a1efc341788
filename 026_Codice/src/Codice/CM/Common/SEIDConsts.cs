/*
 * Well-known identities for everybody, users in no group (a group SEID) and the owner, each with a
 * localized display name.
 */
using Codice.CM.Common;

namespace Codice.CM.Common
{
    public class SEIDConsts
    {
        /// <summary>
        /// EVERYBODY_SEID_DATA is a const, so it has its value here even though it is declared
        /// below the static fields.
        /// </summary>
        public static readonly SEID EVERYBODY_SEID = new SEID(EVERYBODY_SEID_DATA, false);
        public static readonly string EVERYBODY_SEID_NAME =
            CommonTypesLocalization.GetString(CommonTypesLocalization.Name.EverybodyKey);
        public static readonly string EVERYBODY_SEID_SHORT_NAME = @"all";

        public static readonly SEID NOTGROUPED_USERS = new SEID(@"NOT_GROUPED_USERS", true);
        public static readonly string NOTGROUPED_USERS_NAME =
            CommonTypesLocalization.GetString(CommonTypesLocalization.Name.NotGroupedUsersKey);

        public static readonly SEID OWNER_SEID = new SEID(@"OWNER", false);
        public static readonly string OWNER_SEID_NAME =
            CommonTypesLocalization.GetString(CommonTypesLocalization.Name.OwnerKey);

        const string EVERYBODY_SEID_DATA = @"EVERY_USER_OR_GROUP";
    }
}
