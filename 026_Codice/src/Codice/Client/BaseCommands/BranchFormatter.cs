/*
 * Formats BranchInfo objects as rows of strings for the requested fields. Resolve runs the
 * inherited resolution first and then writes the branch-specific columns. A field handled at both
 * levels, such as "guid", therefore ends with this class's value.
 */
using System.Collections;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class BranchFormatter : RepObjectFormatter
    {
        public BranchFormatter(
            RepositoryInfo repInfo,
            IList result,
            string[] fields,
            string dateFormat)
            : base(repInfo, result, fields, dateFormat)
        {
        }

        public override string[][] Resolve()
        {
            // The base call must come first, because each case below replaces a whole column of
            // mSolvedFields.
            base.Resolve();

            for (int i = 0; i < mFields.Length; i++)
            {
                switch (mFields[i])
                {
                    case "name":
                        ResolveAllFieldInstances(i, NameResolver);
                        break;

                    case "type":
                        ResolveAllFieldInstances(i, TypeResolverSm);
                        break;

                    case "parent":
                        ResolveAllFieldInstances(i, ParentNameResolver);
                        break;

                    case "changeset":
                        ResolveAllFieldInstances(i, ChangesetResolver);
                        break;

                    case "guid":
                        ResolveAllFieldInstances(i, GuidResolver);
                        break;
                }
            }

            return mSolvedFields;
        }

        string ChangesetResolver(object obj)
        {
            BranchInfo brInfo = (BranchInfo)obj;
            return brInfo.Changeset.ToString();
        }

        string NameResolver(object obj)
        {
            BranchInfo brInfo = (BranchInfo)obj;
            return brInfo.Name;
        }

        string TypeResolverSm(object obj)
        {
            // Every row gets the constant "T" in the "type" column, whatever the branch.
            return "T";
        }

        string ParentNameResolver(object obj)
        {
            string result = string.Empty;

            BranchInfo brInfo = (BranchInfo)obj;

            // A ParentBranch of -1 marks a branch with no parent, and such a branch gets an empty
            // string.
            if (brInfo.ParentBranch != -1)
            {
                // The parent name is the full branch name cut before its last slash, so
                // "/main/task1" gives "/main".
                int brLongName = brInfo.Name.LastIndexOf("/");
                result = brInfo.Name.Substring(0, brLongName);
            }

            return result;
        }
    }
}
