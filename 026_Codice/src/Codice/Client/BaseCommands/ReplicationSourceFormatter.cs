/*
 * Formats replication sources as a string table. After base.Resolve(), the server, repository and
 * guid columns come from ReplicationSourceInfo. The overridden id resolver reads the source's own
 * id. The repository id is taken from mRepInfo for every row, and the owner cell is always empty.
 */
using System.Collections;

using Codice.CM.Common;
using Codice.CM.Common.Replication;

namespace Codice.Client.BaseCommands
{
    public class ReplicationSourceFormatter : ObjectInRepFormatter
    {
        public ReplicationSourceFormatter(RepositoryInfo repInfo,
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
                    case "guid":
                        ResolveAllFieldInstances(i, GuidResolver);
                        break;
                }
            }

            return mSolvedFields;
        }

        /// <summary>
        /// Casts directly, so an object that is not a ReplicationSourceInfo throws
        /// InvalidCastException.
        /// </summary>
        protected override string IdResolver(object obj)
        {
            ReplicationSourceInfo replicationsource = (ReplicationSourceInfo)obj;
            return replicationsource.Id.ToString();
        }

        protected override string RepIdResolver(object obj)
        {
            // obj is ignored, so all rows share the formatter's repository id.
            return mRepInfo.Id.ToString();
        }

        protected override string OwnerResolver(object obj)
        {
            // Every source gets an empty owner cell, whatever object is passed.
            return string.Empty;
        }

        string ServerResolver(object obj)
        {
            ReplicationSourceInfo replicationsource = (ReplicationSourceInfo)obj;
            return replicationsource.Server;
        }

        string RepositoryResolver(object obj)
        {
            ReplicationSourceInfo replicationsource = (ReplicationSourceInfo)obj;
            return replicationsource.RepositoryName;
        }

        string GuidResolver(object obj)
        {
            ReplicationSourceInfo replicationsource = (ReplicationSourceInfo)obj;
            // GUID is printed with its default ToString formatting.
            return replicationsource.GUID.ToString();
        }
    }
}
