namespace Codice.Client.Commands
{
    /// <summary>
    /// Progress can be derived, for example UpdatedSize 512 of TotalSize 2048 gives 25%.
    /// </summary>
    public struct UpdateOperationStatus
	{
		public long UpdatedFiles;
	    public long TotalFiles;
        public long UpdatedSize; // in bytes
	    public long TotalSize; // in bytes
        /// <summary>
        /// Totals are not final while IsCalculating is true.
        /// </summary>
        public bool IsCalculating; // true while the total number of files/folders is still being calculated
		public bool IsFinished;
	}
}
