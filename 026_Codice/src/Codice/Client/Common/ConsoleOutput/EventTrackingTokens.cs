namespace Codice.Client.Common.ConsoleOutput
{
    /// <summary>
    /// The first field of a machine-readable output line, naming what the line reports.
    /// </summary>
    public static class EventTrackingTokens
    {
        public const string CHANGESET = "CHANGESET";
        public const string MERGE_NEEDED = "MERGE_NEEDED";
        public const string SHELVE = "SHELVE";
    }
}
