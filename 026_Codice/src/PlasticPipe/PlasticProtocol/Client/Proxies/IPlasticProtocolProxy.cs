namespace PlasticPipe.PlasticProtocol.Client.Proxies
{
    /// <summary>
    /// A handler proxy that calls the server through an IInvokeMethod.
    /// </summary>
    public interface IPlasticProtocolProxy
    {
        IInvokeMethod GetInvokeMethod();
    }
}
