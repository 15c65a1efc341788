/*
 * Applies a patch file to a working directory by running an external patch executable and passing
 * on what it prints. ApplyPatch checks the patch file and builds the arguments. RunPatch asks
 * IsElevationRequired whether the executable can be started directly; if it can't,
 * TransformPatchExec supplies a temporary copy, which is deleted afterwards. The tool's output and
 * error text go to the notifier, and its exit code is returned as is.
 */
using System;
using System.ComponentModel;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    public class ApplyPatchCmdImpl : CmdImpl
    {
        public ApplyPatchCmdImpl(ICmdNotifier notifier) : base(notifier)
        {
        }

        public int ApplyPatch(string patchFile, string exePath, string wkPath)
        {
            if (!File.Exists(patchFile))
                throw new CmClientException("CMD_PATCH_FILE_NOT_FOUND", patchFile);

            // The patch path is made absolute before it is quoted into PATCH_ARGUMENTS, so the
            // argument does not depend on the directory the tool is started from.
            string patchArguments = string.Format(
                PATCH_ARGUMENTS, Path.GetFullPath(patchFile));

            ProcessResult patchCmdResult = RunPatch(exePath, patchArguments, wkPath);

            // Output is reported before error text, and each is skipped if it trims to nothing.
            PrintMessage(patchCmdResult.Output);
            PrintMessage(patchCmdResult.Error);

            // A failing patch is reported through this exit code, not thrown; only a missing patch
            // file throws.
            return patchCmdResult.ErrorCode;
        }

        ProcessResult RunPatch(string exePath, string arguments, string basePath)
        {
            bool elevationRequired = IsElevationRequired(exePath);

            string nonElevatedPatchPath = exePath;

            try
            {
                if (elevationRequired)
                    nonElevatedPatchPath = TransformPatchExec(exePath);

                // The temporary copy, when one exists, is what gets run; on non-Windows this is
                // still exePath.
                return CmdRunner.ExecuteCommandInThreadWithResult(
                    new string[] { nonElevatedPatchPath, arguments }, basePath);
            }
            finally
            {
                // Deleting only when the path differs from exePath matters: on non-Windows
                // TransformPatchExec returns exePath itself, and deleting it would remove the real
                // executable.
                if (elevationRequired && nonElevatedPatchPath != exePath)
                    BaseServices.DeleteFile(nonElevatedPatchPath);
            }
        }

        bool IsElevationRequired(string exePath)
        {
            try
            {
                // A trial run with --version probes whether the executable starts; WaitForExit
                // blocks until that run ends.
                System.Diagnostics.ProcessStartInfo startInfo =
                    new System.Diagnostics.ProcessStartInfo(exePath, "--version");
                startInfo.UseShellExecute = false;
                System.Diagnostics.Process p =
                    System.Diagnostics.Process.Start(startInfo);
                p.WaitForExit();
                return false;
            }
            catch (Win32Exception ex)
            {
                // Only a Win32Exception carrying EXE_REQUIRES_ELEVATION_NATIVE_ERROR_CODE means
                // elevation is needed; other Win32 codes return false, and other exception types
                // propagate to the caller.
                return ex.NativeErrorCode == EXE_REQUIRES_ELEVATION_NATIVE_ERROR_CODE;
            }
        }

        string TransformPatchExec(string exePath)
        {
            if (!PlatformIdentifier.IsWindows())
                return exePath;

            // The copy keeps the .exe extension so that it can still be launched as a program.
            string tmpExeFile = BaseServices.GetTmpFilePathWithExtension(".exe");

            File.Copy(exePath, tmpExeFile);

            return tmpExeFile;
        }

        void PrintMessage(string message)
        {
            message = message.Trim();

            if (!string.IsNullOrEmpty(message))
                NotifyMessage(message);
        }

        const int EXE_REQUIRES_ELEVATION_NATIVE_ERROR_CODE = 740;
        /// <summary>
        /// Standard patch options: -p1 strips the first path component of each file name in the
        /// patch, -f runs without asking questions, -i names the patch file, and --binary turns off
        /// newline translation.
        /// </summary>
        static string PATCH_ARGUMENTS = "-p1 -f -i \"{0}\" --binary";
    }
}
