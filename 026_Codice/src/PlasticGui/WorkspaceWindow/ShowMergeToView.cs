/*
 * Turns two branch spec strings into branch objects in a waiter's background operation, then opens
 * a merge-to view from the source into the destination. The first delegate does the lookups and
 * stores them in captured locals; the second runs afterwards, reports any exception, and launches
 * the view.
 */
using System;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Merge;

namespace PlasticGui.WorkspaceWindow
{
    public static class ShowMergeToView
    {
        public static void FromArgs(
            string srcBranch, string dstBranch, IMergeViewLauncher mergeViewLauncher)
        {
            var spg = new SpecGenerator();
            BranchInfo srcBranchInfo = null;
            BranchInfo dstBranchInfo = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    var srcBranchSpec = spg.GetObjectSpec(srcBranch) as BranchSpec;
                    var dstBranchSpec = spg.GetObjectSpec(dstBranch) as BranchSpec;

                    // A spec that parses to something other than a branch raises CmException here,
                    // and the after-operation delegate then displays it.
                    if (srcBranchSpec == null ||
                        dstBranchSpec == null)
                        throw new CmException("INCORRECT_SPEC");

                    srcBranchInfo = Plastic.API.GetObjectInfoFromSpec(srcBranchSpec) as BranchInfo;
                    dstBranchInfo = Plastic.API.GetObjectInfoFromSpec(dstBranchSpec) as BranchInfo;
                },
                /*afterOperationDelegate*/ delegate
                {
                    // Any failure from the lookup delegate is shown to the user, and no view
                    // opens.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // This quietly covers a lookup that returned an object that is not a branch.
                    if (srcBranchInfo == null || dstBranchInfo == null)
                        return;

                    mergeViewLauncher.MergeFromInterval(
                        srcBranchInfo,
                        dstBranchInfo,
                        EnumMergeType.BranchMergeTo);
                });
        }
    }
}
