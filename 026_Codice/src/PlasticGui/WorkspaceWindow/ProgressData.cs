/*
 * Mutable holder for a progress display: status text, overall and per-phase values, details, a
 * warning, and exception and retry flags.
 */
namespace PlasticGui.WorkspaceWindow
{
    public class ProgressData
    {
        public string Status;
        public double ProgressValue = 0;
        public string Details;
        public string WarningMessage;
        public double[] PhasesProgressValues = null;
        public bool HasExceptionOccurred = false;
        public bool IsRetryAvailable = false;
    }
}
