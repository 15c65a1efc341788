/*
 * Implements the link-handling interface on the client by turning each call into a request
 * message, sending it through the injected invoker to the stored server, and returning a field of
 * the response message. The three queries share one shape: build and fill the request, create an
 * empty response, call Invoke with a method identifier, then read the response. Reading it
 * afterwards relies on Invoke filling that object in place.
 */
namespace PlasticPipe.PlasticProtocol.Client.Proxies
{
    public class LinkHandlerProxy : Codice.CM.Interfaces.ILinkHandler, IPlasticProtocolProxy
    {
        /// <summary>
        /// Both arguments are kept as given, with no null check, and every later call passes the
        /// same server and invoker.
        /// </summary>
        public LinkHandlerProxy(
            PlasticServer server,
            IInvokeMethod invokeMethod)
        {
            mServer = server;
            mInvokeMethod = invokeMethod;
        }

        /// <summary>
        /// This is an explicit interface implementation, so callers reach it only through an
        /// ILinkHandler reference, and any exception from Invoke propagates unchanged.
        /// </summary>
        Codice.CM.Common.LinkInfo Codice.CM.Interfaces.ILinkHandler.GetLinkInfo(
            Codice.CM.Common.RepId repId,
            long linkId)
        {
            PlasticPipe.PlasticProtocol.Messages.GetLinkInfoMessage request =
                new PlasticPipe.PlasticProtocol.Messages.GetLinkInfoMessage();

            request.RepId = repId;
            request.LinkId = linkId;

            PlasticPipe.PlasticProtocol.Messages.LinkInfoResponseMessage response =
                new PlasticPipe.PlasticProtocol.Messages.LinkInfoResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticPipe.PlasticProtocol.Messages.PlasticMethods.GetLinkInfo,
                request,
                response);

            return response.LinkInfo;
        }

        /// <summary>
        /// This is the same exchange as GetLinkInfo, but the link is found by name and a different
        /// method identifier is sent, while the response type is shared.
        /// </summary>
        Codice.CM.Common.LinkInfo Codice.CM.Interfaces.ILinkHandler.GetLinkInfoByName(
            Codice.CM.Common.RepId repId,
            string lnkName)
        {
            PlasticPipe.PlasticProtocol.Messages.GetLinkInfoByNameMessage request =
                new PlasticPipe.PlasticProtocol.Messages.GetLinkInfoByNameMessage();

            request.RepId = repId;
            request.LinkName = lnkName;

            PlasticPipe.PlasticProtocol.Messages.LinkInfoResponseMessage response =
                new PlasticPipe.PlasticProtocol.Messages.LinkInfoResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticPipe.PlasticProtocol.Messages.PlasticMethods.GetLinkInfoByName,
                request,
                response);

            return response.LinkInfo;
        }

        /// <summary>
        /// The array is returned exactly as the response holds it, with no copy or null check.
        /// </summary>
        Codice.CM.Common.LinkInfo[] Codice.CM.Interfaces.ILinkHandler.GetLinkList(
            Codice.CM.Common.RepId repId)
        {
            PlasticPipe.PlasticProtocol.Messages.GetLinkListMessage request =
                new PlasticPipe.PlasticProtocol.Messages.GetLinkListMessage();

            request.RepId = repId;

            PlasticPipe.PlasticProtocol.Messages.LinkInfoArrayResponseMessage response =
                new PlasticPipe.PlasticProtocol.Messages.LinkInfoArrayResponseMessage();

            mInvokeMethod.Invoke(
                mServer,
                PlasticPipe.PlasticProtocol.Messages.PlasticMethods.GetLinkList,
                request,
                response);

            return response.LinkInfoArray;
        }

        IInvokeMethod IPlasticProtocolProxy.GetInvokeMethod()
        {
            return mInvokeMethod;
        }

        PlasticServer mServer;
        IInvokeMethod mInvokeMethod;
    }
}
