/*
 * Serves link lookup requests on the server side. Handles claims every method whose value lies
 * between GetLinkInfo and GetLinkList, and ProcessMessage routes each one to a private method.
 * Each of those methods deserializes its request from the reader, calls Notify on finished, asks
 * the injected ILinkHandler for the data and wraps the result in a response message.
 */
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Server.Stubs
{
    internal class LinkHandlerStub : IStub
    {
        internal LinkHandlerStub(ILinkHandler handler)
        {
            mLinkHandler = handler;

            // Containment is checked by enum value, so Handles claims any method declared between
            // these two bounds, even one that has no case in ProcessMessage.
            mMethodRange = new MethodRange();
            mMethodRange.Begin = PlasticMethods.GetLinkInfo;
            mMethodRange.End = PlasticMethods.GetLinkList;
        }

        public bool Handles(PlasticMethods method)
        {
            return mMethodRange.Contains(method);
        }

        public INetworkMessage ProcessMessage(
            PlasticMethods method, PlasticBinaryReader reader, IStubReadFinished finished)
        {
            switch (method)
            {
                case PlasticMethods.GetLinkInfo:
                    return GetLinkInfo(reader, finished);

                case PlasticMethods.GetLinkInfoByName:
                    return GetLinkInfoByName(reader, finished);

                case PlasticMethods.GetLinkList:
                    return GetLinkList(reader, finished);

                // Any method that reaches this point, such as one inside the range without its own
                // case, gets null instead of a response.
                default:
                    return null;
            }
        }

        INetworkMessage GetLinkInfo(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetLinkInfoMessage reqMessage = new GetLinkInfoMessage();
            reqMessage.Deserialize(reader);

            // Notify comes after the request has been fully read and before the handler call, so
            // reading from the reader is finished before the lookup runs.
            finished.Notify();

            Codice.CM.Common.LinkInfo li = mLinkHandler.GetLinkInfo(reqMessage.RepId, reqMessage.LinkId);

            return new LinkInfoResponseMessage()
            {
                LinkInfo = li
            };
        }

        INetworkMessage GetLinkInfoByName(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetLinkInfoByNameMessage reqMessage = new GetLinkInfoByNameMessage();
            reqMessage.Deserialize(reader);

            finished.Notify();

            Codice.CM.Common.LinkInfo li = mLinkHandler.GetLinkInfoByName(reqMessage.RepId, reqMessage.LinkName);

            return new LinkInfoResponseMessage()
            {
                LinkInfo = li
            };
        }

        INetworkMessage GetLinkList(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetLinkListMessage reqMessage = new GetLinkListMessage();
            reqMessage.Deserialize(reader);

            finished.Notify();

            // The whole array from the handler goes back in a single LinkInfoArrayResponseMessage.
            Codice.CM.Common.LinkInfo[] linkInfos = mLinkHandler.GetLinkList(reqMessage.RepId);

            return new LinkInfoArrayResponseMessage()
            {
                LinkInfoArray = linkInfos
            };
        }

        ILinkHandler mLinkHandler;
        MethodRange mMethodRange;
    }
}
