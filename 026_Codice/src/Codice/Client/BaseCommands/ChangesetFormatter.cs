/*
 * Formats changeset objects as string rows with one column per requested field. After the
 * inherited resolution it overwrites the id, branch, parent and root revision columns. Any field
 * name not listed here keeps whatever the base levels put in its column.
 */
using System.Collections;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class ChangesetFormatter : RepObjectFormatter
    {
        public ChangesetFormatter(
            RepositoryInfo repInfo,
            IList result,
            string[] fields,
            string dateFormat)
            : base(repInfo, result, fields, dateFormat)
        {
        }

        public override string[][] Resolve()
        {
            // The inherited columns are filled first so that the cases below take precedence over
            // them.
            base.Resolve();

            for (int i = 0; i < mFields.Length; i++)
            {
                switch (mFields[i])
                {
                    case "changesetid":
                        ResolveAllFieldInstances(i, ChangesetIdResolver);
                        break;
                    case "branch":
                        ResolveAllFieldInstances(i, BranchResolver);
                        break;
                    case "parent":
                        ResolveAllFieldInstances(i, ParentIdResolver);
                        break;
                    case "rootrev":
                        ResolveAllFieldInstances(i, RootRevisionIdResolver);
                        break;
                }
            }

            return mSolvedFields;
        }

        /// <summary>
        /// Because it is internal and static, it can be called from elsewhere in the assembly
        /// without a formatter instance.
        /// </summary>
        internal static string ChangesetIdResolver(object obj)
        {
            ChangesetInfo chInfo = (ChangesetInfo)obj;
            return chInfo.ChangesetId.ToString();
        }

        string BranchResolver(object obj)
        {
            // The "branch" column needs every row to be a ChangesetExtendedInfo, not just a
            // ChangesetInfo, or this cast throws InvalidCastException.
            ChangesetExtendedInfo chInfo = (ChangesetExtendedInfo)obj;
            return chInfo.BranchName;
        }

        string ParentIdResolver(object obj)
        {
            // ParentId is written as stored; the parent changeset is not looked up.
            ChangesetInfo chInfo = (ChangesetInfo)obj;
            return chInfo.ParentId.ToString();
        }

        static string RootRevisionIdResolver(object obj)
        {
            ChangesetInfo chInfo = (ChangesetInfo)obj;
            return chInfo.RootRevId.ToString();
        }
    }
}
