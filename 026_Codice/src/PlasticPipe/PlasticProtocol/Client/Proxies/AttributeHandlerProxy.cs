using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Client.Proxies
{
    /// <summary>
    /// The interface methods are implemented explicitly, so they can only be called through an
    /// IAttributeHandler or IPlasticProtocolProxy reference, not through the class type.
    /// </summary>
    public class AttributeHandlerProxy : IAttributeHandler, IPlasticProtocolProxy
    {
        /// <summary>
        /// Both arguments are stored as given and used by every call; nothing here checks them for
        /// null.
        /// </summary>
        public AttributeHandlerProxy(PlasticServer server, IInvokeMethod invokeMethod)
        {
            mServer = server;
            mInvokeMethod = invokeMethod;
        }

        /// <summary>
        /// The object ids and values go out in one request. No length check between ObjectIds and
        /// AttributeValues happens here, so how they are matched up is up to the receiving side.
        /// </summary>
        void IAttributeHandler.AddAttributesToObjects(RepId repId, long attributeId, LongArray objectIds, string[] attributeValues)
        {
            AddAttributesToObjectsMessage request = new AddAttributesToObjectsMessage();
            request.RepId = repId;
            request.AttributeId = attributeId;
            request.ObjectIds = objectIds;
            request.AttributeValues = attributeValues;
            // Operations with no result still pass a VoidMessage, so every call has the same
            // request/response shape for Invoke.
            VoidMessage response = new VoidMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.AddAttributesToObjects, request, response);
        }

        AttributeInfo IAttributeHandler.CreateAttribute(RepId repId, AttributeInfo attrInfo)
        {
            CreateAttributeMessage request = new CreateAttributeMessage();
            request.RepId = repId;
            request.AttributeInfo = attrInfo;
            AttributeInfoResponseMessage response = new AttributeInfoResponseMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.CreateAttribute, request, response);

            // The returned AttributeInfo is the one carried back in the response, not the attrInfo
            // argument that was sent.
            return response.AttributeInfo;
        }

        void IAttributeHandler.DeleteAttribute(RepId repId, long attributeId)
        {
            DeleteAttributeMessage request = new DeleteAttributeMessage();
            request.RepId = repId;
            request.AttributeId = attributeId;
            VoidMessage response = new VoidMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.DeleteAttribute, request, response);
        }

        void IAttributeHandler.DeleteAttributeFromObject(RepId repId, long objectId, long attributeId)
        {
            DeleteAttributeFromObjectMessage request = new DeleteAttributeFromObjectMessage();
            request.RepId = repId;
            request.ObjectId = objectId;
            request.AttributeId = attributeId;
            VoidMessage response = new VoidMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.DeleteAttributeFromObject, request, response);
        }

        /// <summary>
        /// Looks up by numeric id; GetAttributeInfoByName below does the same lookup by name under
        /// its own method id.
        /// </summary>
        AttributeInfo IAttributeHandler.GetAttributeInfo(RepId repId, long attributeId)
        {
            GetAttributeInfoMessage request = new GetAttributeInfoMessage();
            request.RepId = repId;
            request.AttributeId = attributeId;
            AttributeInfoResponseMessage response = new AttributeInfoResponseMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.GetAttributeInfo, request, response);

            return response.AttributeInfo;
        }

        AttributeInfo IAttributeHandler.GetAttributeInfoByName(RepId repId, string attributeName)
        {
            GetAttributeInfoByNameMessage request = new GetAttributeInfoByNameMessage();
            request.RepId = repId;
            request.AttributeName = attributeName;
            AttributeInfoResponseMessage response = new AttributeInfoResponseMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.GetAttributeInfoByName, request, response);

            return response.AttributeInfo;
        }

        /// <summary>
        /// This non-generic overload selects by object ids only and sends
        /// GetAttributeRealizationForObjects. The overload below also sends an attribute name,
        /// under the ByAttName method id. Both read the same response message type.
        /// </summary>
        IList IAttributeHandler.GetAttributeRealizationForObjects(RepId repId, IList objIds)
        {
            GetAttributeRealizationForObjectsMessage request = new GetAttributeRealizationForObjectsMessage();
            request.RepId = repId;
            request.ObjectIds = objIds;
            AttributeRealizationInfoListResponseMessage response = new AttributeRealizationInfoListResponseMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.GetAttributeRealizationForObjects, request, response);

            return response.AttrRealizationList;
        }

        IList<AttributeRealizationInfo> IAttributeHandler.GetAttributeRealizationForObjects(
            RepId repId,
            string attribute,
            IList<long> objIds)
        {
            GetAttributeRealizationForObjectsByAttNameMessage request = new GetAttributeRealizationForObjectsByAttNameMessage();
            request.RepId = repId;
            request.Attribute = attribute;
            request.ObjectIds = objIds;
            AttributeRealizationInfoListResponseMessage response = new AttributeRealizationInfoListResponseMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.GetAttributeRealizationForObjectsByAttName, request, response);

            return response.AttrRealizationList;
        }

        /// <summary>
        /// Selects by attribute name rather than id and returns the response's AttributeValues
        /// list.
        /// </summary>
        IList IAttributeHandler.GetValuesForAttribute(RepId repId, string attributeName)
        {
            GetValuesForAttributeMessage request = new GetValuesForAttributeMessage();
            request.RepId = repId;
            request.AttributeName = attributeName;
            ValuesForAttributeResponseMessage response = new ValuesForAttributeResponseMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.GetValuesForAttribute, request, response);

            return response.AttributeValues;
        }

        /// <summary>
        /// The id and the new name travel together; nothing is returned, so the caller gets no
        /// confirmation beyond Invoke returning.
        /// </summary>
        void IAttributeHandler.RenameAttribute(RepId repId, long attributeId, string newName)
        {
            RenameAttributeMessage request = new RenameAttributeMessage();
            request.RepId = repId;
            request.AttributeId = attributeId;
            request.NewName = newName;
            VoidMessage response = new VoidMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.RenameAttribute, request, response);
        }

        /// <summary>
        /// Exposes the invoker, so code holding only the IPlasticProtocolProxy view can reach the
        /// transport this proxy uses.
        /// </summary>
        IInvokeMethod IPlasticProtocolProxy.GetInvokeMethod()
        {
            return mInvokeMethod;
        }

        /// <summary>
        /// Target server for every call; set once in the constructor and never reassigned.
        /// </summary>
        PlasticServer mServer;
        /// <summary>
        /// Performs the remote call; each method passes it the server, a PlasticMethods id and the
        /// request/response pair.
        /// </summary>
        IInvokeMethod mInvokeMethod;
    }
}
