/*
 * Plain holder for a sync view's name, its source and destination repository specs, and a Result
 * flag.
 */
namespace PlasticGui.CreateSyncViewDialog
{
    public class SyncViewCreationData
    {
        public string SyncViewName;

        public string SourceRepSpec;
        public string DestinationRepSpec;

        public bool Result;
    }
}
