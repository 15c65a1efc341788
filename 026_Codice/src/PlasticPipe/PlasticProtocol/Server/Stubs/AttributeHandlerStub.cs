/*
 * Turns incoming attribute-related protocol requests into calls on an IAttributeHandler and builds
 * the replies. ProcessMessage chooses a private method from the PlasticMethods value. Each of
 * those methods reads its own request message from the reader, calls finished.Notify, makes one
 * handler call with the request's fields, and wraps the result in a response message. Calls that
 * return nothing reply with a VoidMessage. The stub keeps no per-call state, only the handler and
 * the method range it answers for.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

using PlasticPipe.PlasticProtocol.Messages;
using PlasticPipe.PlasticProtocol.Server.Stubs;

namespace PlasticPipe.PlasticProtocol.Server.Stubs
{
    internal class AttributeHandlerStub : IStub
    {
        internal AttributeHandlerStub(IAttributeHandler handler)
        {
            mAttributeHandler = handler;
            // Handles accepts whatever MethodRange.Contains accepts between CreateAttribute and
            // GetValuesForAttribute, so which values qualify depends on their order in
            // PlasticMethods; ProcessMessage has cases for ten of them.
            mMethodRange = new MethodRange();
            mMethodRange.Begin = PlasticMethods.CreateAttribute;
            mMethodRange.End = PlasticMethods.GetValuesForAttribute;
        }

        public bool Handles(
            PlasticMethods method)
        {
            // A new attribute method needs both to fall inside this range and to get its own case
            // in ProcessMessage, or requests for it go unanswered.
            return mMethodRange.Contains(method);
        }

        public INetworkMessage ProcessMessage(
            PlasticMethods method,
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            // Each case reads the request body from the reader itself; a method that Handles
            // accepts but that has no case returns null without reading anything.
            switch (method)
            {
                case PlasticMethods.CreateAttribute:
                    return CreateAttribute(reader, finished);
                case PlasticMethods.DeleteAttribute:
                    return DeleteAttribute(reader, finished);
                case PlasticMethods.RenameAttribute:
                    return RenameAttribute(reader, finished);
                case PlasticMethods.AddAttributesToObjects:
                    return AddAttributesToObjects(reader, finished);
                case PlasticMethods.DeleteAttributeFromObject:
                    return DeleteAttributeFromObject(reader, finished);
                case PlasticMethods.GetAttributeInfo:
                    return GetAttributeInfo(reader, finished);
                case PlasticMethods.GetAttributeInfoByName:
                    return GetAttributeInfoByName(reader, finished);
                case PlasticMethods.GetAttributeRealizationForObjects:
                    return GetAttributeRealizationForObjects(reader, finished);
                case PlasticMethods.GetAttributeRealizationForObjectsByAttName:
                    return GetAttributeRealizationForObjectsByAttName(reader, finished);
                case PlasticMethods.GetValuesForAttribute:
                    return GetValuesForAttribute(reader, finished);
                default:
                    return null;
            }
        }

        INetworkMessage CreateAttribute(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            CreateAttributeMessage msg = new CreateAttributeMessage();
            // Deserialize must consume the whole request before Notify is called.
            msg.Deserialize(reader);

            // Notify comes after reading is complete and before the handler runs; every method
            // below keeps this same order, so the end-of-reading signal never precedes the last
            // byte read.
            finished.Notify();

            // The reply carries the AttributeInfo returned by the handler, not msg.AttributeInfo
            // as sent by the client.
            AttributeInfo attributeCreatedInfo = mAttributeHandler.CreateAttribute(
                msg.RepId,
                msg.AttributeInfo);

            return new AttributeInfoResponseMessage()
            {
                AttributeInfo = attributeCreatedInfo
            };
        }

        INetworkMessage DeleteAttribute(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            DeleteAttributeMessage msg = new DeleteAttributeMessage();
            msg.Deserialize(reader);

            finished.Notify();

            mAttributeHandler.DeleteAttribute(
                msg.RepId,
                msg.AttributeId);

            // A handler exception leaves this method before any reply is built; on success the
            // caller gets an empty VoidMessage.
            return new VoidMessage();
        }

        INetworkMessage RenameAttribute(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            RenameAttributeMessage msg = new RenameAttributeMessage();
            msg.Deserialize(reader);

            finished.Notify();

            mAttributeHandler.RenameAttribute(
                msg.RepId,
                msg.AttributeId,
                msg.NewName);

            return new VoidMessage();
        }
        INetworkMessage AddAttributesToObjects(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            AddAttributesToObjectsMessage msg = new AddAttributesToObjectsMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // The object ids and attribute values go to the handler unchanged; how the two
            // collections pair up is decided there.
            mAttributeHandler.AddAttributesToObjects(
                msg.RepId,
                msg.AttributeId,
                msg.ObjectIds,
                msg.AttributeValues);

            return new VoidMessage();

        }

        INetworkMessage DeleteAttributeFromObject(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            DeleteAttributeFromObjectMessage msg = new DeleteAttributeFromObjectMessage();
            msg.Deserialize(reader);

            finished.Notify();

            mAttributeHandler.DeleteAttributeFromObject(
                msg.RepId,
                msg.ObjectId,
                msg.AttributeId);

            return new VoidMessage();
        }

        INetworkMessage GetAttributeInfo(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            GetAttributeInfoMessage msg = new GetAttributeInfoMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // The attribute is looked up by id here, while GetAttributeInfoByName below looks it
            // up by name; both reply with the same response type.
            Codice.CM.Common.AttributeInfo attributeInfo =
                mAttributeHandler.GetAttributeInfo(
                    msg.RepId,
                    msg.AttributeId);

            return new AttributeInfoResponseMessage()
            {
                AttributeInfo = attributeInfo
            };
        }

        INetworkMessage GetAttributeInfoByName(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            GetAttributeInfoByNameMessage msg = new GetAttributeInfoByNameMessage();
            msg.Deserialize(reader);

            finished.Notify();

            Codice.CM.Common.AttributeInfo attributeInfo =
                mAttributeHandler.GetAttributeInfoByName(
                    msg.RepId,
                    msg.AttributeName);

            return new AttributeInfoResponseMessage()
            {
                AttributeInfo = attributeInfo
            };
        }

        INetworkMessage GetAttributeRealizationForObjects(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            GetAttributeRealizationForObjectsMessage msg =
                new GetAttributeRealizationForObjectsMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // The handler's IList is cast directly to List, so if the handler returns any other
            // IList implementation this throws InvalidCastException and no reply is built.
            var attrRealizationList = mAttributeHandler.GetAttributeRealizationForObjects(
                msg.RepId,
                msg.ObjectIds);

            return new AttributeRealizationInfoListResponseMessage()
            {
                AttrRealizationList = (System.Collections.Generic.List
                    <Codice.CM.Common.AttributeRealizationInfo>)attrRealizationList
            };
        }

        INetworkMessage GetAttributeRealizationForObjectsByAttName(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            GetAttributeRealizationForObjectsByAttNameMessage msg =
                new GetAttributeRealizationForObjectsByAttNameMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // This calls the handler overload that also receives msg.Attribute along with the
            // object ids.
            System.Collections.Generic.IList<AttributeRealizationInfo> attributeRealizationInfo =
                mAttributeHandler.GetAttributeRealizationForObjects(
                    msg.RepId,
                    msg.Attribute,
                    msg.ObjectIds);

            // Unlike the method above, the as conversion yields a null list, not an exception,
            // when the handler's IList is not a List.
            return new AttributeRealizationInfoListResponseMessage()
            {
                AttrRealizationList = attributeRealizationInfo
                    as System.Collections.Generic.List<Codice.CM.Common.AttributeRealizationInfo>
            };
        }

        INetworkMessage GetValuesForAttribute(
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            GetValuesForAttributeMessage msg = new GetValuesForAttributeMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // Values are looked up by attribute name only, with no object ids involved.
            var values = mAttributeHandler.GetValuesForAttribute(
                msg.RepId,
                msg.AttributeName);

            return new ValuesForAttributeResponseMessage()
            {
                AttributeValues = values
            };
        }

        /// <summary>
        /// Both fields are set once in the constructor and never reassigned.
        /// </summary>
        MethodRange mMethodRange;
        IAttributeHandler mAttributeHandler;
    }
}
