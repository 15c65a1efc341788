/*
 * Builds the client proxy that matches a handler name and hands each one the same server and
 * invoker, so every proxy sends its calls through that pair. Callers receive a plain object and
 * must cast it to the handler interface they asked for.
 */
namespace PlasticPipe.PlasticProtocol.Client.Proxies
{
    public static class ProxyCreator
    {
        /// <summary>
        /// Each call creates a new proxy, and nothing is cached or shared between calls except the
        /// arguments passed in.
        /// </summary>
        public static object Create(
            string objectName,
            PlasticServer plasticServer,
            IInvokeMethod invokeMethod)
        {
            // The switch compares strings exactly and case-sensitively, so "linkhandler" or a name
            // with extra spaces falls to the default. Fifteen names are recognized.
            switch (objectName)
            {
                case "RepositoryHandler":
                    return new RepositoryHandlerProxy(plasticServer, invokeMethod);
                case "BranchHandler":
                    return new BranchHandlerProxy(plasticServer, invokeMethod);
                case "TriggerHandler":
                    return new TriggerHandlerProxy(plasticServer, invokeMethod);
                case "LinkHandler":
                    return new LinkHandlerProxy(plasticServer, invokeMethod);
                case "AttributeHandler":
                    return new AttributeHandlerProxy(plasticServer, invokeMethod);
                case "MarkerHandler":
                    return new MarkerHandlerProxy(plasticServer, invokeMethod);
                case "LockHandler":
                    return new LockHandlerProxy(plasticServer, invokeMethod);
                case "ReviewHandler":
                    return new ReviewHandlerProxy(plasticServer, invokeMethod);
                case "ItemHandler":
                    return new ItemHandlerProxy(plasticServer, invokeMethod);
                case "InfoHandler":
                    return new InfoHandlerProxy(plasticServer, invokeMethod);
                case "SecurityHandler":
                    return new SecurityHandlerProxy(plasticServer, invokeMethod);
                case "CacheHandler":
                    return new CacheHandlerProxy(plasticServer, invokeMethod);
                case "ReplicationHandler":
                    return new ReplicationHandlerProxy(plasticServer, invokeMethod);
                case "ForwardHandler":
                    return new ForwardHandlerProxy(plasticServer, invokeMethod);
                case "CloudWorkspaceHandler":
                    return new CloudWorkspaceHandlerProxy(plasticServer, invokeMethod);
                // Unknown names and a null objectName return null rather than throwing, so callers
                // must check the result before casting or using it.
                default:
                    return null;
            }
        }
    }
}
