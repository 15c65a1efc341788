/*
 * Tells whether a workspace is dynamic by checking for the plastic.dynamic file that
 * WorkspaceConfigFile resolves for it. CheckProjFs reads that same file and tests its text.
 */
using System.IO;

using Codice.Utils;
using Codice.CM.Common;

namespace Codice.CM.WorkspaceServer
{
    public static class IsDynamicWorkspace
    {
        public static bool Check(WorkspaceInfo wkInfo)
        {
            string dynamicFile = WorkspaceConfigFile.GetPlasticWkConfigFile(
                wkInfo, PLASTICWK_DYNAMIC);

            return File.Exists(dynamicFile);
        }

        public static bool CheckProjFs(WorkspaceInfo wkInfo)
        {
            string dynamicFile = WorkspaceConfigFile.GetPlasticWkConfigFile(
                wkInfo, PLASTICWK_DYNAMIC);

            // ReadAllText throws if the file is missing, so call Check first; the comparison is
            // exact, so "projfs\n" or "ProjFS" gives false.
            string content = File.ReadAllText(dynamicFile);
            return content == DYNAMIC_MODE_TXT_PROJFS;
        }

        const string PLASTICWK_DYNAMIC = "plastic.dynamic";
        const string DYNAMIC_MODE_TXT_PROJFS = "projfs";
    }
}
