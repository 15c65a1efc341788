/*
 * Turns each ITriggerHandler call into a remote request. Each method builds a request message from
 * its arguments, sends it through mInvokeMethod.Invoke to mServer with a PlasticMethods id, and
 * returns data from the typed response. The server and invoker are fixed at construction and
 * shared by all calls, so calls need no particular order. GetTriggerById throws instead of sending
 * anything.
 */
using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.Utils;
using PlasticPipe.PlasticProtocol.Client.Proxies;
using PlasticPipe.PlasticProtocol.Messages;
namespace PlasticPipe.PlasticProtocol.Client.Proxies
{
    public class TriggerHandlerProxy : ITriggerHandler, IPlasticProtocolProxy
    {
        /// <summary>
        /// The server and invoker stored here are used by every method, and GetInvokeMethod hands
        /// out the same invoker.
        /// </summary>
        public TriggerHandlerProxy(PlasticServer server, IInvokeMethod invokeMethod)
        {
            mServer = server;
            mInvokeMethod = invokeMethod;
        }

        /// <summary>
        /// Returns the TriggerInfo from the response rather than the argument, so any values the
        /// server fills in come back to the caller.
        /// </summary>
        TriggerInfo ITriggerHandler.CreateTrigger(TriggerInfo trigger)
        {
            CreateTriggerMessage request = new CreateTriggerMessage();
            request.Trigger = trigger;

            TriggerInfoResponseMessage response = new TriggerInfoResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.CreateTrigger, request, response);
            return response.Trigger;
        }

        void ITriggerHandler.DeleteTrigger(TriggerInfo trigger)
        {
            DeleteTriggerMessage request = new DeleteTriggerMessage();
            request.Trigger = trigger;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.DeleteTrigger, request, response);
        }

        /// <summary>
        /// Only the Guid is sent, and the VoidMessage response brings nothing back.
        /// </summary>
        void ITriggerHandler.ExecuteAfterTrigger(System.Guid trId)
        {
            ExecuteAfterTriggerMessage request = new ExecuteAfterTriggerMessage();
            request.GUID = trId;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.ExecuteAfterTrigger, request, response);
        }

        TriggerInfo[] ITriggerHandler.GetFullTriggerList()
        {
            VoidMessage request = new VoidMessage();

            TriggerInfoArrayResponseMessage response = new TriggerInfoArrayResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetFullTriggerList, request, response);
            return response.TriggerArray;
        }

        /// <summary>
        /// A single trigger is picked out by type, event subtype and position, and all three are
        /// sent unchanged.
        /// </summary>
        TriggerInfo ITriggerHandler.GetTrigger(EnumTriggerType type, EnumTriggerEventType subtype, int position)
        {
            GetTriggerMessage request = new GetTriggerMessage();
            request.TriggerType = type;
            request.TriggerSubtype = subtype;
            request.Position = position;

            TriggerInfoResponseMessage response = new TriggerInfoResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetTrigger, request, response);
            return response.Trigger;
        }

        /// <summary>
        /// This is the same query as GetTrigger without a position. It returns every matching
        /// trigger as the array the server sends.
        /// </summary>
        TriggerInfo[] ITriggerHandler.GetTriggerList(EnumTriggerType type, EnumTriggerEventType subtype)
        {
            GetTriggerListMessage request = new GetTriggerListMessage();
            request.TriggerType = type;
            request.TriggerSubtype = subtype;

            TriggerInfoArrayResponseMessage response = new TriggerInfoArrayResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetTriggerList, request, response);
            return response.TriggerArray;
        }

        /// <summary>
        /// The whole TriggerInfo is sent, and unlike CreateTrigger no updated copy comes back.
        /// </summary>
        void ITriggerHandler.UpdateTrigger(TriggerInfo trigger)
        {
            UpdateTriggerMessage request = new UpdateTriggerMessage();
            request.Trigger = trigger;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.UpdateTrigger, request, response);
        }

        // The protocol of this client has no message for a lookup by id, and nothing in the
        // client calls it.
        TriggerInfo ITriggerHandler.GetTriggerById(long id)
        {
            throw new System.NotSupportedException("GetTriggerById");
        }

        /// <summary>
        /// Returns the constructor's invoker reference itself.
        /// </summary>
        IInvokeMethod IPlasticProtocolProxy.GetInvokeMethod()
        {
            return mInvokeMethod;
        }


        PlasticServer mServer;
        IInvokeMethod mInvokeMethod;
    }
}
