/*
 * Sets a workspace selector while a marker file named plastic.setselectordontupdate exists in the
 * workspace config directory, and removes that file once the call ends.
 */
namespace Codice.CM.WorkspaceServer
{
    using System.IO;

    using Codice.CM.Common;
    using Codice.CM.Common.Selectors;
    using Codice.Client.Commands;
    using Codice.Utils;

    public static class SetDynamicWkSelector
    {
        public static WorkspaceSelector WithoutUpdate(
            WorkspaceInfo wkInfo, string selectorText, ISelectorHandler selectorHandler)
        {
            string file = WorkspaceConfigFile.GetPlasticWkConfigFile(
                wkInfo, "plastic.setselectordontupdate");

            // The finally block deletes the marker even when SetSelector throws, and it also
            // deletes a marker that already existed before the call.
            try
            {
                if (!File.Exists(file))
                    File.Create(file).Dispose();

                return selectorHandler.SetSelector(wkInfo, selectorText);
            }
            finally
            {
                if (File.Exists(file))
                    File.Delete(file);
            }
        }
    }
}
