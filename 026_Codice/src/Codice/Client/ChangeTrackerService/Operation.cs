namespace Codice.Client.ChangeTrackerService
{
    /// <summary>
    /// The request a client sends to the change tracker service, as the byte after its version.
    /// </summary>
    public enum Operation : byte
    {
        IsUsnJournalActive = 0,
        GetUsnJournalState = 1,
        GetUsnJournalEntries = 2
    }
}
