namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// Kind of a call context change, sent as one byte before the change data.
    /// </summary>
    public enum ChangeInCallContext : byte
    {
        TransactionChanged,
        SecurityCtxChanged,
        CredentialsChanged
    }
}
