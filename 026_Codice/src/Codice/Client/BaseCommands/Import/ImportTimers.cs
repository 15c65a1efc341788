/*
 * Holds one process-wide set of import counters and timers, created on the first Get call. Every
 * later Get returns that same instance, so its values accumulate over the whole run. The fields
 * are public ints with no logic of their own.
 */
namespace Codice.Client.BaseCommands.Import
{
    class ImportTimers
    {
        internal static ImportTimers Get()
        {
            if (mImportTimers == null)
                mImportTimers = new ImportTimers();
            return mImportTimers;
        }

        internal int ProcessedChangesetsCount = 0;

        internal int TotalTimer = 0;
        internal int GetTreeTimer = 0;
        internal int ProcessChangesTimer = 0;
        internal int UploadDataTimer = 0;
        internal int CheckinTimer = 0;
        internal int UpdatingResultTree = 0;

        internal int WriteBlob = 0;
        internal int CalcHashTimer = 0;

        private static ImportTimers mImportTimers;
    }
}
