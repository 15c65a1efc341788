/*
 * Formats SEID objects into rows with name, code and group columns. Unlike the repository
 * formatters, it does not call a base Resolve. Any other field name therefore leaves its column
 * null.
 */
using System.Collections;

using Codice.CM.Common;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class UserFormatter : ObjectFormatter
    {
        public UserFormatter(IList result, string[] fields)
            : base(result, fields)
        {
        }

        public override string[][] Resolve()
        {
            for (int i = 0; i < mFields.Length; i++)
            {
                switch (mFields[i])
                {
                    case "name":
                        ResolveAllFieldInstances(i, NameResolver);
                        break;
                    case "code":
                        ResolveAllFieldInstances(i, CodeResolver);
                        break;
                    case "group":
                        ResolveAllFieldInstances(i, GroupResolver);
                        break;
                }
            }

            return mSolvedFields;
        }

        string NameResolver(object seid)
        {
            // Each row's name is looked up on the default server, one call per row.
            return UserInfo.Get().GetNameFromSeidOnDefaultServer(
                (SEID)seid);
        }

        string CodeResolver(object seid)
        {
            // The code column is the raw Data string of the SEID.
            return ((SEID)seid).Data;
        }

        string GroupResolver(object seid)
        {
            // Group SEIDs get "T" and all others get "F".
            if (((SEID)seid).IsGroup)
                return "T";
            else
                return "F";
        }
    }
}
