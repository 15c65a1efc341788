/*
 * Formats replication log entries. After base.Resolve(), the server, repository, package and date
 * columns are filled from ReplicationLogEntryInfo. The overridden id, repository-id and owner
 * resolvers adapt the base resolvers to log entries. Server and repository come from the entry's
 * Source, while the repository id is the one from the formatter's RepositoryInfo and not from the
 * entry.
 */
using System.Collections;

using Codice.CM.Common;
using Codice.CM.Common.Replication;

namespace Codice.Client.BaseCommands
{
    public class ReplicationLogFormatter : ObjectInRepFormatter
    {
        public ReplicationLogFormatter(RepositoryInfo repInfo,
            IList result, string[] fields, string dateFormat)
            : base(repInfo, result, fields, dateFormat)
        {
        }

        public override string[][] Resolve()
        {
            base.Resolve();

            for (int i = 0; i < mFields.Length; i++)
            {
                switch (mFields[i])
                {
                    case "server":
                        ResolveAllFieldInstances(i, ServerResolver);
                        break;
                    case "repository":
                        ResolveAllFieldInstances(i, RepositoryResolver);
                        break;
                    case "package":
                        ResolveAllFieldInstances(i, PackageResolver);
                        break;
                    case "date":
                        ResolveAllFieldInstances(i, DateResolver);
                        break;
                }
            }

            return mSolvedFields;
        }

        /// <summary>
        /// Casts directly, so an object that is not a log entry throws InvalidCastException.
        /// </summary>
        protected override string IdResolver(object obj)
        {
            ReplicationLogEntryInfo logentry = (ReplicationLogEntryInfo)obj;
            return logentry.Id.ToString();
        }

        protected override string RepIdResolver(object obj)
        {
            // Ignores obj, so every row gets the id of mRepInfo.
            return mRepInfo.Id.ToString();
        }

        protected override string OwnerResolver(object obj)
        {
            ReplicationLogEntryInfo logentry = (ReplicationLogEntryInfo)obj;
            return GetOwnerName(logentry.Owner);
        }

        string ServerResolver(object obj)
        {
            ReplicationLogEntryInfo logentry = (ReplicationLogEntryInfo)obj;
            return logentry.Source.Server;
        }

        string RepositoryResolver(object obj)
        {
            ReplicationLogEntryInfo logentry = (ReplicationLogEntryInfo)obj;
            return logentry.Source.RepositoryName;
        }

        string PackageResolver(object obj)
        {
            ReplicationLogEntryInfo logentry = (ReplicationLogEntryInfo)obj;
            // The package flag prints as 'T' or 'F'.
            return logentry.bPackage ? "T" : "F";
        }

        string DateResolver(object obj)
        {
            ReplicationLogEntryInfo logentry = (ReplicationLogEntryInfo)obj;
            // The inner Format doubles the braces to build a composite format string. With
            // mDateFormat 'yyyy-MM-dd' it yields '{0:yyyy-MM-dd}', which then formats
            // LocalTimeStamp.
            return string.Format(string.Format("{{0:{0}}}", mDateFormat), logentry.LocalTimeStamp);
        }
    }
}
