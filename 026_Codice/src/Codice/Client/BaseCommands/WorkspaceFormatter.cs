/*
 * Formats workspace descriptions into a string table, one row per WorkspaceInfo and one column per
 * requested field. Unlike the repository formatters it takes no RepositoryInfo or date format and
 * calls no base Resolve. Every column comes from the switch on id, name, machine, path, owner and
 * server. The resolvers cast directly, so a non-workspace object in the list throws
 * InvalidCastException.
 */
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class WorkspaceFormatter : ObjectFormatter
    {
        public WorkspaceFormatter(System.Collections.IList result, string[] fields)
            : base(result, fields)
        {}

        public override string[][] Resolve()
        {
            // Field names outside the six cases get no value from this loop.
            for (int i = 0; i < mFields.Length; i++)
            {
                switch (mFields[i])
                {
                    case "id":
                        ResolveAllFieldInstances(i, IdResolver);
                        break;
                    case "name":
                        ResolveAllFieldInstances(i, NameResolver);
                        break;
                    case "machine":
                        ResolveAllFieldInstances(i, MachineResolver);
                        break;
                    case "path":
                        ResolveAllFieldInstances(i, PathResolver);
                        break;
                    case "owner":
                        ResolveAllFieldInstances(i, OwnerResolver);
                        break;
                    case "server":
                        ResolveAllFieldInstances(i, ServerResolver);
                        break;
                }
            }

            return mSolvedFields;
        }

        string IdResolver(object obj)
        {
            WorkspaceInfo wkInfo = (WorkspaceInfo)obj;
            return wkInfo.Id.ToString();
        }

        string NameResolver(object obj)
        {
            WorkspaceInfo wkInfo = (WorkspaceInfo)obj;
            return wkInfo.Name;
        }

        string MachineResolver(object obj)
        {
            WorkspaceInfo wkInfo = (WorkspaceInfo)obj;
            return wkInfo.ClientMachine;
        }

        string PathResolver(object obj)
        {
            WorkspaceInfo wkInfo = (WorkspaceInfo)obj;
            return wkInfo.ClientPath;
        }

        string OwnerResolver(object obj)
        {
            WorkspaceInfo wkInfo = (WorkspaceInfo)obj;
            // Each row triggers a lookup on the default server that turns the stored owner into a
            // user name. There is no fallback here, so a lookup exception propagates out of
            // Resolve.
            return UserInfo.Get().GetNameFromSeidOnDefaultServer(wkInfo.Owner);
        }

        string ServerResolver(object obj)
        {
            WorkspaceInfo wkInfo = (WorkspaceInfo)obj;
            return wkInfo.ServerName;
        }
    }
}
