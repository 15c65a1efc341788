/*
 * Stores a workspace's name and id as two lines in its plastic.workspace file, and reads them back
 * into a standard WorkspaceInfo whose client path comes from the caller, not from the file.
 */
using System;
using System.IO;

using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer
{
    internal static class WorkspaceInfoDataStore
    {
        internal static void WriteWorkspaceInfo(WorkspaceInfo wkInfo)
        {
            string filename = WorkspaceConfigFile.InitPlasticWkConfigFile(wkInfo, "plastic.workspace");

            using (StreamWriter sw = new StreamWriter(filename, false))
                WriteWorkspaceInfo(sw, wkInfo);
        }

        internal static WorkspaceInfo ReadWorkspaceInfo(
            WorkspaceInfo wkInfo)
        {
            return ReadWorkspaceInfoFromMetadataFolder(WorkspaceConfigFile.GetPlasticWkConfigPath(wkInfo), wkInfo.ClientPath);
        }

        /// <summary>
        /// Returns null when the folder has no plastic.workspace file.
        /// </summary>
        internal static WorkspaceInfo ReadWorkspaceInfoFromMetadataFolder(
           string folder, string wkPath)
        {
            string wkInfoFile = Path.Combine(folder, "plastic.workspace");
            if (!File.Exists(wkInfoFile))
                return null;

            using (StreamReader sr = new StreamReader(wkInfoFile))
                return TryReadWorkspaceInfo(sr, wkPath);
        }

        /// <summary>
        /// Writes the name line and then the id line, the order TryReadWorkspaceInfo expects.
        /// </summary>
        static void WriteWorkspaceInfo(TextWriter writer, WorkspaceInfo wkInfo)
        {
            writer.WriteLine(wkInfo.Name);
            writer.WriteLine(wkInfo.Id.ToString());
        }

        /// <summary>
        /// Any read or parse error, such as a missing or malformed GUID line, is logged and yields
        /// null instead of an exception.
        /// </summary>
        static WorkspaceInfo TryReadWorkspaceInfo(TextReader reader, string wkPath)
        {
            try
            {
                string name = reader.ReadLine();
                Guid guid = new Guid(reader.ReadLine());
                return new WorkspaceInfo(name, wkPath, guid, WorkspaceInfo.Type.Standard);
            }
            catch (Exception e)
            {
                mLog.ErrorFormat("Error reading wkInfo from {0}. {1}", wkPath, e.Message);
                return null;
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("WorkspaceDataStore");
    }
}
