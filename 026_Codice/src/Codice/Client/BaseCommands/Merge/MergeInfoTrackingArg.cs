/*
 * Prepares a merge tool command so the run leaves a record in the event tracking file. Commands
 * recognized as the built-in merge tool get a --mergeinfooutput argument pointing at that file.
 * For any other tool, the file receives tool= followed by the executable name. Failures are logged
 * and the command is returned unchanged, so tracking never blocks the merge.
 */
using System;
using System.IO;

using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Merge
{
    internal static class MergeInfoTrackingArg
    {
        internal static string TryAppendOnMergeTool(string command, string eventTrackingMergeInfoFile)
        {
            try
            {
                if (string.IsNullOrEmpty(eventTrackingMergeInfoFile))
                    return command;

                string executable;
                string arguments;
                ArgsParser.Parse(command, out executable, out arguments);

                string toolExeFileName = Path.GetFileNameWithoutExtension(executable);

                // For C:\tools\mymerge.exe the file gets tool=mymerge, overwriting any earlier
                // content, and the command runs as given.
                if (!IsPlasticTool.CheckMerge(toolExeFileName, arguments))
                {
                    WriteToolToFile(toolExeFileName, eventTrackingMergeInfoFile);
                    return command;
                }

                // An output argument already present is kept, so it is not passed twice.
                if (command.IndexOf("--mergeinfooutput=") >= 0)
                    return command;

                return command
                    + " --mergeinfooutput=\"" + eventTrackingMergeInfoFile + "\"";
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("Append mergeinfooutput failed: {0}", ex.Message);
                mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, ex.StackTrace);
                return command;
            }
        }

        static void WriteToolToFile(string toolExeFileName, string eventTrackingMergeInfoFile)
        {
            using (StreamWriter w = new StreamWriter(eventTrackingMergeInfoFile))
                w.Write(string.Format("tool={0}", toolExeFileName));
        }

        static readonly ILog mLog = LogManager.GetLogger("MergeInfoTrackingArg");
    }
}
