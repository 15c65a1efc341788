using System;

namespace Codice.CM.Common
{
    public class Constants
    {
        public const string REVNO_CO = "CO";

        /// <summary>
        /// Id of an object not stored yet. Real ids are at or above it.
        /// </summary>
        public const long NullId = -1;
        public const int NullInt = -1;

        /// <summary>
        /// This fixed GUID marks "no transaction". It is kept apart from IMPLICIT_TRANSACTION,
        /// which is Guid.Empty.
        /// </summary>
        public static Guid NO_TRANSACTION = new Guid("{1c683ebb-28f8-47e6-becc-2037b00cd9d0}");
        public static Guid IMPLICIT_TRANSACTION = Guid.Empty;
    }

    public class LocalOnlyServer
    {
        public const string Alias = "local";
    }

    public class CloudServer
    {
        /// <summary>
        /// DefaultAlias and ChinaAlias are consts, so they are already set when this static array
        /// is built, whatever the declaration order.
        /// </summary>
        public static readonly string[] Aliases = new string[] { DefaultAlias, ChinaAlias };

        public const string DefaultAlias = "cloud";
        public const string ChinaAlias = "cloud.cn";

        public const char Separator = '@';
        public static readonly string AtCloudAlias = "@cloud";

        /// <summary>
        /// Example: "acme" and "cloud" give "acme@cloud".
        /// </summary>
        public static string BuildFullyQualifiedName(string orgName, string cloudAlias)
        {
            return orgName + Separator + cloudAlias;
        }
    }

    public class InternalNames
    {
        public const string RootDir = "/";
        public const char CMSeparator = '/';
        public const string CMSeparatorStr = "/";

        public const string MergeLink = "merge";
        public const string CherryPickLink = "cherrypick";
        public const string IntervalCherryPickLink = "intervalcherrypick";
        public const string CherryPickSubtractiveLink = "cherrypicksubtractive";
        public const string IntervalCherryPickSubtractiveLink = "intervalcherrypicksubtractive";
        public const string IntervalLink = "interval";

        /// <summary>
        /// Repository names that start with this mark are treated as deleted, as
        /// RepositoryInfo.IsDeleted shows.
        /// </summary>
        public const string DeletedRepositoryMark = "__DELETED__";
    }

    /// <remarks>
    /// Supposely it won't matter, but the cost of accessing the TLS context is
    /// significantly lower in mono (measured with mono 2.8 in OS X) than in .Net
    /// </remarks>
    internal static class CurrentThreadCC
    {
        /*
         * This will be as fast as passing the info around explicitly:
         * Once the call is done in your host process you must remove the CallContext!
         * Otherwise you'll get leeks if you call it from a Thread Pool (ASP.NET for instance)
         * and moreover you'll be screwed with the next person calling in the thread pool...
         */

        [ThreadStatic]
        static CmCallContext mInstance;

        /// <summary>
        /// Returns null on any thread where Set was never called. Each thread sees only its own
        /// value.
        /// </summary>
        internal static CmCallContext Get()
        {
            return mInstance;
        }

        internal static void Set(CmCallContext context)
        {
            mInstance = context;
        }
    }
}
