namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// A change of the call context sent on a connection that already has one.
    /// </summary>
    public interface ICtxChangeMsg : INetworkMessage
    {
        ChangeInCallContext GetType();
        void SetVersion(byte version);
    }
}
