namespace Codice.Client.ChangeTrackerService
{
    /// <summary>
    /// The byte the change tracker service answers each request with, before its result.
    /// </summary>
    public enum ReturnCode : byte
    {
        OK = 0,
        ERROR_SERVICE_VERSION_NOT_MATCH = 1,
        ERROR_OPERATION_NOT_SUPPORTED = 2,
        ERROR_EXCEPTION = 3
    }
}
