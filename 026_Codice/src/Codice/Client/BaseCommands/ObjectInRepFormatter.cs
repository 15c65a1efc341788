/*
 * Maps field names to resolver methods, and the ObjectFormatter base applies each resolver to
 * every result object to fill mSolvedFields. Id and owner come from each object, cast to
 * RepObjectInfo. The repository id, name and server come from the single RepositoryInfo given at
 * construction, so they are the same on every row. Subclasses may override the id, owner and repid
 * resolvers.
 */
using System.Collections;

using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Base of the formatters of objects that live in a repository: it fills the fields every
    /// such object has (id, owner and the repository's id, name and server); subclasses call
    /// base.Resolve and then fill their own fields.
    /// </summary>
    public class ObjectInRepFormatter : ObjectFormatter
    {
        public ObjectInRepFormatter(
            RepositoryInfo repInfo,
            IList result,
            string[] fields,
            string dateFormat)
            : base(result, fields)
        {
            mRepInfo = repInfo;
            // The date format is never read in this class; it is kept as a protected field for
            // subclasses to use.
            mDateFormat = dateFormat;
        }

        public override string[][] Resolve()
        {
            for (int i = 0; i < mFields.Length; i++)
            {
                switch (mFields[i])
                {
                    case "id":
                        ResolveAllFieldInstances(i, IdResolver);
                        break;
                    case "owner":
                        ResolveAllFieldInstances(i, OwnerResolver);
                        break;
                    case "repid":
                        ResolveAllFieldInstances(i, RepIdResolver);
                        break;
                    case "repository":
                    // Both "repository" and "repname" resolve to the repository name.
                    case "repname":
                        ResolveAllFieldInstances(i, RepNameResolver);
                        break;
                    case "repserver":
                        ResolveAllFieldInstances(i, RepServerResolver);
                        break;
                }
            }

            return mSolvedFields;
        }

        protected virtual string IdResolver(object obj)
        {
            return ((RepObjectInfo)obj).Id.ToString();
        }

        protected virtual string RepIdResolver(object obj)
        {
            return mRepInfo.Id.ToString();
        }

        protected virtual string OwnerResolver(object obj)
        {
            return GetOwnerName(((RepObjectInfo)obj).Owner);
        }

        protected string RepNameResolver(object obj)
        {
            return mRepInfo.Name;
        }

        protected string RepServerResolver(object obj)
        {
            return mRepInfo.Server;
        }

        protected string GetOwnerName(SEID owner)
        {
            // The owner's SEID is turned into a user name by asking the server of this formatter's
            // repository. Every row is therefore resolved against that same server.
            return UserInfo.Get().GetNameFromSeidOnServer(mRepInfo.Server, owner);
        }

        protected readonly RepositoryInfo mRepInfo;
        protected readonly string mDateFormat;
    }
}
