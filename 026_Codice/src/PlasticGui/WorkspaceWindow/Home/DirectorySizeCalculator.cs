/*
 * Computes the total size of a directory tree through a thread waiter and reports it as formatted
 * text through updateSize, both on progress updates and once at the end. The running total is a
 * local that is passed by reference to the recursive walker and also read by the progress
 * delegate, so intermediate reports show partial sums. Cancellation is checked before each
 * subdirectory, and symlinked directories are skipped.
 */
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.Home
{
    public static class DirectorySizeCalculator
    {
        public static void Calculate(
            string path,
            System.Action<string> updateSize,
            IProgressControls progressControls,
            CancelToken cancelToken)
        {
            long totalSize = 0;

            progressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.CalculatingSize));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                   CalculateSizeOfDirectory(new DirectoryInfo(path), cancelToken, ref totalSize);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                        ExceptionsHandler.DisplayException(waiter.Exception);

                    progressControls.HideProgress();

                    // The final size is reported even after an exception, and then it holds the
                    // partial total reached before the failure.
                    updateSize(BaseServices.GetFileSizeStr(totalSize));
                },
                /*updateProgress*/ delegate
                {
                    updateSize(BaseServices.GetFileSizeStr(totalSize));
                });
        }

        static void CalculateSizeOfDirectory(DirectoryInfo d, CancelToken cancelToken, ref long size)
        {
            FileInfo[] listOfFiles = d.GetFiles();
            foreach (FileInfo file in listOfFiles)
            {
                size += file.Length;
            }

            DirectoryInfo[] directories = d.GetDirectories();
            foreach (DirectoryInfo directory in directories)
            {
                // Checked only between subdirectories, so the files of the current directory are
                // still added before a cancel stops the walk.
                if (cancelToken.IsCancelled())
                    return;

                // Skipping symlinked directories keeps the walk from following links into other
                // trees or around cycles.
                if (Platform.IsSymlink(directory.FullName))
                    continue;

                CalculateSizeOfDirectory(directory, cancelToken, ref size);
            }
        }
    }
}
