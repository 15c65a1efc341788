/*
 * Formats secured paths into a string table with path, tag and branches columns, filled after
 * base.Resolve(). The resolvers expect ExtendedSecuredPathInfo and return an empty string for
 * anything else. A missing tag and missing branch ids are shown with fixed text instead of blank
 * cells.
 */
using System.Text;
using System.Collections;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class SecuredPathFormatter : RepObjectFormatter
    {
        public SecuredPathFormatter(RepositoryInfo repInfo, IList result,
            string[] fields, string dateFormat)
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
                    case "path":
                        ResolveAllFieldInstances(i, SecuredPathResolver);
                        break;
                    case "tag":
                        ResolveAllFieldInstances(i, SecuredPathTagResolver);
                        break;
                    case "branches":
                        ResolveAllFieldInstances(i, BranchIdResolver);
                        break;
                }
            }

            return mSolvedFields;
        }

        string SecuredPathResolver(object obj)
        {
            ExtendedSecuredPathInfo securedPathInfo = obj as ExtendedSecuredPathInfo;
            if (securedPathInfo == null)
                return string.Empty;
            
            return securedPathInfo.Path;
        }

        string SecuredPathTagResolver(object obj)
        {
            ExtendedSecuredPathInfo securedPathInfo = obj as ExtendedSecuredPathInfo;
            if (securedPathInfo == null)
                return string.Empty;

            // A null or empty tag prints NO_TAG.
            if (string.IsNullOrEmpty(securedPathInfo.Tag))
                return NO_TAG;

            return securedPathInfo.Tag;
        } 

        string BranchIdResolver(object obj)
        {
            ExtendedSecuredPathInfo securedPathInfo = obj as ExtendedSecuredPathInfo;
            if (securedPathInfo == null)
                return string.Empty;

            // A null or empty BrIds prints ALL_BRANCHES; otherwise the printed names come from
            // BrNames.
            if (securedPathInfo.BrIds == null || 
                securedPathInfo.BrIds.Length == 0)
                return ALL_BRANCHES;

            // Names are joined with a comma after each one, and the last comma is removed, so
            // 'main' and 'dev' give 'main,dev'.
            StringBuilder allBranches = new StringBuilder();
            foreach (string brName in securedPathInfo.BrNames)
            {
                allBranches.Append(brName);
                allBranches.Append(",");
            }
            allBranches.Remove(allBranches.Length - 1, 1);

            return allBranches.ToString();
        }

        const string ALL_BRANCHES = "ALL BRANCHES";
        const string NO_TAG = "NO TAG SPECIFIED";
    }
}
