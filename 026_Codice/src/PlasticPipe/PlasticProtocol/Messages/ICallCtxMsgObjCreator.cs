namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// Creates the call context messages the transport sends.
    /// </summary>
    public interface ICallCtxMsgObjCreator
    {
        ICmCallContextMessage CreateCtxMsg();
        ITransactionCtxChange CreateTransCtxChangeMsg();
        ISecCtxChange CreateSecurityCtxChangeMsg();
        ICredsCtxChange CreateCredsCtxChangeMsg();
    }
}
