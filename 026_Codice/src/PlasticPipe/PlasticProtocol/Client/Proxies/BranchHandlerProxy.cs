/*
 * Client-side forwarder for branch operations. Each IBranchHandler method copies its arguments
 * into a dedicated request message and creates the matching response message. It then calls the
 * shared IInvokeMethod with the stored server and a PlasticMethods id. Return values are read from
 * the response afterwards, and void operations use a VoidMessage response. Look-alike overloads
 * (the two CreateBranch and two GetBranchInfo methods) differ only in which message and method id
 * they send. Nothing changes after construction, and no exception is caught here.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Interfaces;

using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Client.Proxies
{
    public class BranchHandlerProxy : IBranchHandler, IPlasticProtocolProxy
    {
        public BranchHandlerProxy(PlasticServer server, IInvokeMethod invokeMethod)
        {
            mServer = server;
            mInvokeMethod = invokeMethod;
        }

        /// <summary>
        /// Unlike most calls in this class, no RepId argument is sent; only the BranchInfo travels
        /// in the request.
        /// </summary>
        BranchInfo IBranchHandler.CreateBranch(BranchInfo info)
        {
            CreateBranchMessage request = new CreateBranchMessage();
            request.BranchInfo = info;
            BranchInfoResponseMessage response = new BranchInfoResponseMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.CreateBranch, request, response);

            return response.BranchInfo;
        }

        /// <summary>
        /// Does the same as the overload above, but also sends an explicit UTC tick timestamp,
        /// under the separate CreateBranchWithUtcTicks method id.
        /// </summary>
        BranchInfo IBranchHandler.CreateBranch(BranchInfo info, ulong utcTimeTicks)
        {
            CreateBranchWithUtcTimeTicksMessage request = new CreateBranchWithUtcTimeTicksMessage();
            request.BranchInfo = info;
            request.UtcTimeTicks = utcTimeTicks;
            BranchInfoResponseMessage response = new BranchInfoResponseMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.CreateBranchWithUtcTicks, request, response);

            return response.BranchInfo;
        }

        /// <summary>
        /// The answer is the Response flag of the BoolResponseMessage after the call.
        /// </summary>
        bool IBranchHandler.CheckBranchExists(BranchInfo info)
        {
            CheckBranchExistsMessage request = new CheckBranchExistsMessage();
            request.BranchInfo = info;
            BoolResponseMessage response = new BoolResponseMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.CheckBranchExists, request, response);

            return response.Response;
        }

        /// <summary>
        /// Only the repository and branch ids are sent; nothing here checks whether the branch is
        /// empty or is the main branch.
        /// </summary>
        void IBranchHandler.DeleteBranch(RepId repId, long branchId)
        {
            DeleteBranchMessage request = new DeleteBranchMessage();
            request.RepId = repId;
            request.BranchId = branchId;
            VoidMessage response = new VoidMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.DeleteBranch, request, response);
        }

        void IBranchHandler.RenameBranch(RepId repId, long branchId, string newName)
        {
            RenameBranchMessage request = new RenameBranchMessage();
            request.RepId = repId;
            request.BranchId = branchId;
            request.NewName = newName;
            VoidMessage response = new VoidMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.RenameBranch, request, response);
        }

        /// <summary>
        /// Looks up by Guid; the overload below sends GetBranchInfoById with a long id instead.
        /// </summary>
        BranchInfo IBranchHandler.GetBranchInfo(RepId repId, Guid brGuid)
        {
            GetBranchInfoByGuidMessage request = new GetBranchInfoByGuidMessage();
            request.RepId = repId;
            request.GUID = brGuid;
            BranchInfoResponseMessage response = new BranchInfoResponseMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.GetBranchInfoByGuid, request, response);

            return response.BranchInfo;
        }

        BranchInfo IBranchHandler.GetBranchInfo(RepId repId, long branchId)
        {
            GetBranchInfoByIdMessage request = new GetBranchInfoByIdMessage();
            request.RepId = repId;
            request.BranchId = branchId;
            BranchInfoResponseMessage response = new BranchInfoResponseMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.GetBranchInfoById, request, response);

            return response.BranchInfo;
        }

        /// <summary>
        /// Batch form that fetches all ids in one round trip; the list is sent as given, with no
        /// duplicate or empty check here.
        /// </summary>
        List<BranchInfo> IBranchHandler.GetBranchInfos(RepId repId, List<long> branchIds)
        {
            GetBranchInfosMessage request = new GetBranchInfosMessage();
            request.RepId = repId;
            request.BranchIds = branchIds;
            BranchInfoListResponseMessage response = new BranchInfoListResponseMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.GetBranchInfos, request, response);

            return response.BranchInfoList;
        }

        /// <summary>
        /// Looks up by name, a third way to reach the same BranchInfoResponseMessage result.
        /// </summary>
        BranchInfo IBranchHandler.GetBranchInfoByName(RepId repId, string brName)
        {
            GetBranchInfoByNameMessage request = new GetBranchInfoByNameMessage();
            request.RepId = repId;
            request.BranchName = brName;
            BranchInfoResponseMessage response = new BranchInfoResponseMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.GetBranchInfoByName, request, response);

            return response.BranchInfo;
        }

        /// <summary>
        /// Returns the response's array as is, whereas GetBranchHistory below builds a new array.
        /// </summary>
        BranchInfo[] IBranchHandler.GetBranchList(RepId repId)
        {
            GetBranchListMessage request = new GetBranchListMessage();
            request.RepId = repId;
            BranchInfoArrayResponseMessage response = new BranchInfoArrayResponseMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.GetBranchList, request, response);

            return response.BranchInfoArray;
        }

        BranchInfo IBranchHandler.GetMainBranch(RepId repId)
        {
            GetMainBranchMessage request = new GetMainBranchMessage();
            request.RepId = repId;
            BranchInfoResponseMessage response = new BranchInfoResponseMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.GetMainBranch, request, response);

            return response.BranchInfo;
        }

        /// <summary>
        /// Reads merge links for one branch through a MergeLinkListResponseMessage, then converts
        /// them to an array for the interface's return type.
        /// </summary>
        MergeLink[] IBranchHandler.GetBranchHistory(RepId repId, long branchId)
        {
            GetBranchHistoryMessage request = new GetBranchHistoryMessage();
            request.RepId = repId;
            request.BranchId = branchId;
            MergeLinkListResponseMessage response = new MergeLinkListResponseMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.GetBranchHistory, request, response);

            // The response's MergeLinks are copied into a List and then into a new array, so the
            // caller gets an array of its own. A null MergeLinks makes the List constructor throw
            // ArgumentNullException.
            return new List<MergeLink>(response.MergeLinks).ToArray();
        }

        /// <summary>
        /// The branch and changeset ids are sent in one request; nothing here checks that the
        /// changeset belongs to that branch.
        /// </summary>
        void IBranchHandler.UpdateBranchHead(RepId repId, long branchId, long changesetId)
        {
            UpdateBranchHeadMessage request = new UpdateBranchHeadMessage();
            request.RepId = repId;
            request.BranchId = branchId;
            request.ChangesetId = changesetId;
            VoidMessage response = new VoidMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.UpdateBranchHead, request, response);
        }

        /// <summary>
        /// Uses the same BoolResponseMessage as CheckBranchExists and reads its Response flag.
        /// </summary>
        bool IBranchHandler.IsBranchEmpty(RepId repId, long branchId)
        {
            IsBranchEmptyMessage request = new IsBranchEmptyMessage();
            request.RepId = repId;
            request.BranchId = branchId;
            BoolResponseMessage response = new BoolResponseMessage();

            mInvokeMethod.Invoke(mServer, PlasticMethods.IsBranchEmpty, request, response);

            return response.Response;
        }

        /// <summary>
        /// Hands out the invoker, so holders of the IPlasticProtocolProxy view can reuse this
        /// proxy's transport.
        /// </summary>
        IInvokeMethod IPlasticProtocolProxy.GetInvokeMethod()
        {
            return mInvokeMethod;
        }

        /// <summary>
        /// Server for every call, fixed at construction.
        /// </summary>
        PlasticServer mServer;
        IInvokeMethod mInvokeMethod;
    }
}
