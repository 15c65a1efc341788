/*
 * Serves the server side of the trigger remote calls. For each of seven protocol methods it reads
 * the matching request message from the binary reader, signals that reading is done, passes the
 * decoded values to the ITriggerHandler given at construction, and wraps the outcome in a response
 * message. Handles tells the dispatcher whether a method belongs here, using a range from
 * CreateTrigger to ExecuteAfterTrigger, and ProcessMessage then picks the private method with a
 * switch. Every private method keeps the same order: Deserialize, finished.Notify, handler call,
 * then build the response.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;
using Codice.Utils;
using Codice.LogWrapper;

using PlasticPipe;
using PlasticPipe.PlasticProtocol;
using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Server.Stubs
{
    internal class TriggerHandlerStub : IStub
    {
        internal TriggerHandlerStub(ITriggerHandler handler)
        {
            mTriggerHandler = handler;

            // The range is the only thing Handles consults, while the switch in ProcessMessage
            // decides which methods actually get an answer.
            mMethodRange = new MethodRange();
            mMethodRange.Begin = PlasticMethods.CreateTrigger;
            mMethodRange.End = PlasticMethods.ExecuteAfterTrigger;
        }

        public bool Handles(PlasticMethods method)
        {
            return mMethodRange.Contains(method);
        }

        public INetworkMessage ProcessMessage(
            PlasticMethods method,
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            // A method that passes Handles but has no case here gets null instead of a response
            // message.
            switch (method)
            {
                case PlasticMethods.CreateTrigger:
                    return CreateTrigger(reader, finished);
                case PlasticMethods.DeleteTrigger:
                    return DeleteTrigger(reader, finished);
                case PlasticMethods.UpdateTrigger:
                    return UpdateTrigger(reader, finished);
                case PlasticMethods.GetTrigger:
                    return GetTrigger(reader, finished);
                case PlasticMethods.GetTriggerList:
                    return GetTriggerList(reader, finished);
                case PlasticMethods.GetFullTriggerList:
                    return GetFullTriggerList(reader, finished);
                case PlasticMethods.ExecuteAfterTrigger:
                    return ExecuteAfterTrigger(reader, finished);
                default:
                    return null;
            }
        }

        INetworkMessage CreateTrigger(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            CreateTriggerMessage message = new CreateTriggerMessage();
            message.Deserialize(reader);

            // Notify is raised once the request bytes are consumed and before the handler runs, so
            // the read-finished signal does not wait for the trigger work itself.
            finished.Notify();

            TriggerInfo resultTrigger = mTriggerHandler.CreateTrigger(
                message.Trigger);

            // The response reuses the version read from the request, so the reply carries the same
            // version the client sent.
            return new TriggerInfoResponseMessage()
            {
                Version = message.Version,
                Trigger = resultTrigger
            };
        }

        INetworkMessage DeleteTrigger(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            DeleteTriggerMessage message = new DeleteTriggerMessage();
            message.Deserialize(reader);

            finished.Notify();

            mTriggerHandler.DeleteTrigger(message.Trigger);

            // Delete answers with an empty VoidMessage, so the caller learns nothing beyond the
            // call completing.
            return new VoidMessage();
        }

        INetworkMessage UpdateTrigger(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            UpdateTriggerMessage message = new UpdateTriggerMessage();
            message.Deserialize(reader);

            finished.Notify();

            mTriggerHandler.UpdateTrigger(message.Trigger);

            return new VoidMessage();
        }

        INetworkMessage GetTrigger(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetTriggerMessage message = new GetTriggerMessage();
            message.Deserialize(reader);

            finished.Notify();

            // A single trigger is looked up by its type, subtype and position together, all taken
            // from the request.
            TriggerInfo trigger = mTriggerHandler.GetTrigger(
                message.TriggerType, message.TriggerSubtype, message.Position);

            return new TriggerInfoResponseMessage()
            {
                Version = message.Version,
                Trigger = trigger
            };
        }

        INetworkMessage GetTriggerList(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            GetTriggerListMessage message = new GetTriggerListMessage();
            message.Deserialize(reader);

            finished.Notify();

            // Only triggers matching the requested type and subtype are asked for, whereas
            // GetFullTriggerList asks the handler for the list without any filter.
            TriggerInfo[] triggers = mTriggerHandler.GetTriggerList(
                message.TriggerType, message.TriggerSubtype);

            return new TriggerInfoArrayResponseMessage()
            {
                TriggerArray = triggers,
                Version = message.Version
            };
        }

        INetworkMessage GetFullTriggerList(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            // The message is still deserialized even though only its Version is used, so the
            // reader moves past the whole request before Notify.
            GetFullTriggerListMessage message = new GetFullTriggerListMessage();
            message.Deserialize(reader);

            finished.Notify();

            TriggerInfo[] triggers = mTriggerHandler.GetFullTriggerList();

            return new TriggerInfoArrayResponseMessage()
            {
                TriggerArray = triggers,
                Version = message.Version
            };
        }

        INetworkMessage ExecuteAfterTrigger(
            PlasticBinaryReader reader, IStubReadFinished finished)
        {
            ExecuteAfterTriggerMessage message = new ExecuteAfterTriggerMessage();
            message.Deserialize(reader);

            finished.Notify();

            // The after-trigger is chosen by the GUID carried in the request, and nothing is sent
            // back beyond a VoidMessage.
            mTriggerHandler.ExecuteAfterTrigger(message.GUID);

            return new VoidMessage();
        }

        /// <summary>
        /// Set once in the constructor and shared by every request this stub processes.
        /// </summary>
        ITriggerHandler mTriggerHandler;
        MethodRange mMethodRange;
    }
}
