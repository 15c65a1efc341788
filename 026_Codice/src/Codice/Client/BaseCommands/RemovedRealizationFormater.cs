/*
 * Formats removed-item realizations into a string table and turns their repository paths into
 * local paths. The constructor fixes a root, which is the workspace client path or the bare
 * directory separator when no workspace is given. It also builds a branch-name resolver that
 * BranchResolver uses to map the directory revision's branch id to a name. Resolve calls
 * base.Resolve() once and then fills the itemid, branch, dirrevid, changeset and item/path
 * columns; 'item' and 'path' give the same text.
 */
using System.IO;
using System.Collections;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class RemovedRealizationFormater : RepObjectFormatter
    {
        public RemovedRealizationFormater(RepositoryInfo repInfo, WorkspaceInfo wkInfo,
            IList result, string[] fields, string dateFormat)
            : base(repInfo, result, fields, dateFormat)
        {
            // Without a workspace the root is the separator alone, so on Windows '/src/a.c' ends
            // up as '\src\a.c'.
            mClientPath = wkInfo == null ?
                Path.DirectorySeparatorChar.ToString() : wkInfo.ClientPath;

            // Built once per formatter and shared by every BranchResolver call.
            mBrNameResolver = new BranchNameResolver(repInfo);
        }

        public override string[][] Resolve()
        {
            base.Resolve();

            for (int i = 0; i < mFields.Length; i++)
            {
                switch (mFields[i])
                {
                    case "itemid":
                        ResolveAllFieldInstances(i, ItemResolver);
                        break;
                    case "branch":
                        ResolveAllFieldInstances(i, BranchResolver);
                        break;
                    case "dirrevid":
                        ResolveAllFieldInstances(i, DirRevResolver);
                        break;
                    case "changeset":
                        ResolveAllFieldInstances(i, ChangesetResolver);
                        break;
                    case "item":
                    case "path":
                        ResolveAllFieldInstances(i, PathResolver);
                        break;
                }
            }

            return mSolvedFields;
        }

        string ItemResolver(object obj)
        {
            RemovedRealizationInfo remRealInfo = (RemovedRealizationInfo)obj;
            return remRealInfo.ItemId.ToString();
        }

        string DirRevResolver(object obj)
        {
            RemovedRealizationInfo remRealInfo = (RemovedRealizationInfo)obj;
            return remRealInfo.DirRev.Id.ToString();
        }

        string BranchResolver(object obj)
        {
            RemovedRealizationInfo remRealInfo = (RemovedRealizationInfo)obj;
            return mBrNameResolver.GetBranchName(remRealInfo.DirRev.BranchId);
        }

        static string ChangesetResolver(object obj)
        {
            RemovedRealizationInfo remRealInfo = (RemovedRealizationInfo)obj;
            // Uses RevisionFormatter's changeset text, applied to the directory revision of the
            // removal.
            return RevisionFormatter.ChangesetResolver(remRealInfo.DirRev);
        }

        string PathResolver(object obj)
        {
            RemovedRealizationInfo remRealInfo = (RemovedRealizationInfo)obj;

            // A null realization or a null or empty CmPath gives an empty cell instead of a path.
            if ((remRealInfo == null) || (remRealInfo.CmPath == null)
                || (remRealInfo.CmPath == string.Empty))
                return string.Empty;

            // Separators are converted and the leading one is dropped so that Path.Combine treats
            // the rest as relative. A rooted second argument would make Combine discard
            // mClientPath. Example on Windows: client path C:\wk and CmPath /src/a.c give
            // C:\wk\src\a.c.
            return Path.Combine(
                mClientPath,
                remRealInfo.CmPath.Replace('/', Path.DirectorySeparatorChar).Substring(1));
        }

        string mClientPath;
        BranchNameResolver mBrNameResolver;
    }
}
