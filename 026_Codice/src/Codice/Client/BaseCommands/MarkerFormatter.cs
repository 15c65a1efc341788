/*
 * Formats marker objects into string rows for the requested fields. The inherited chain runs
 * first, and then the name, changeset, branch and branchid columns are rewritten from each marker.
 * Name and changeset need only MarkerInfo, but branch and branchid need MarkerExtendedInfo. Which
 * fields a caller can request therefore depends on the type its list holds.
 */
using System.Collections;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class MarkerFormatter : RepObjectFormatter
    {
        public MarkerFormatter(
            RepositoryInfo repInfo,
            IList result,
            string[] fields,
            string dateFormat)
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
                    case "name":
                        ResolveAllFieldInstances(i, NameResolver);
                        break;

                    case "changeset":
                        ResolveAllFieldInstances(i, ChangesetResolver);
                        break;

                    case "branch":
                        ResolveAllFieldInstances(i, BranchResolver);
                        break;

                    case "branchid":
                        ResolveAllFieldInstances(i, BranchIdResolver);
                        break;
                }
            }

            return mSolvedFields;
        }

        string NameResolver(object obj)
        {
            MarkerInfo marker = (MarkerInfo)obj;
            return marker.Name;
        }

        string ChangesetResolver(object obj)
        {
            MarkerInfo marker = (MarkerInfo)obj;
            return marker.Changeset.ToString();
        }

        string BranchResolver(object obj)
        {
            // A plain MarkerInfo reaching this cast throws InvalidCastException, so "branch" works
            // only for lists of extended markers.
            MarkerExtendedInfo marker = (MarkerExtendedInfo)obj;
            return marker.BranchName;
        }

        string BranchIdResolver(object obj)
        {
            // BranchId is printed as a number, whereas "branch" gives the branch name.
            MarkerExtendedInfo marker = (MarkerExtendedInfo)obj;
            return marker.BranchId.ToString();
        }
    }
}
