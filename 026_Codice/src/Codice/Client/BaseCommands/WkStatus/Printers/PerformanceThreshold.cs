using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    /// <summary>
    /// Tells whether a status took long enough, or found enough private files, to print advice:
    /// more than MAX_PRIVATE_FILES private files, or more than MAX_TIME_MS spent matching moved
    /// items or getting the changes.
    /// </summary>
    internal static class PerformanceThreshold
    {
        internal enum StatusThreshold
        {
            Ok,
            TooManyPrivateFiles,
            TooMuchTimeFindingMoved,
            TooMuchTimeFindingChanged
        }

        internal static StatusThreshold GetPerformanceThresholdForStatus(
            WorkspaceStatusResult statusResult)
        {
            if (statusResult == null)
                return StatusThreshold.Ok;

            if (CountPrivates(statusResult) > MAX_PRIVATE_FILES)
                return StatusThreshold.TooManyPrivateFiles;

            if (statusResult.ExecutionTimes.ProcessingMoved > MAX_TIME_MS)
                return StatusThreshold.TooMuchTimeFindingMoved;

            if (statusResult.ExecutionTimes.GettingChanges > MAX_TIME_MS)
                return StatusThreshold.TooMuchTimeFindingChanged;

            return StatusThreshold.Ok;
        }

        static int CountPrivates(WorkspaceStatusResult statusResult)
        {
            if (statusResult.Changes == null)
                return 0;

            int result = 0;
            foreach (ChangeInfo change in statusResult.Changes)
            {
                if (ChangeTypesOperator.AreAllSet(change.ChangeTypes, ChangeTypes.Private))
                    result++;
            }

            return result;
        }

        const int MAX_PRIVATE_FILES = 1000;
        const int MAX_TIME_MS = 5000;
    }
}
