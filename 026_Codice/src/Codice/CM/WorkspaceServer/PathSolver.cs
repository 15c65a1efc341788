/*
 * Resolves a batch of item ids in one repository to their last known names with a single call to
 * the item handler of that repository's server, then logs the elapsed milliseconds and the number
 * of ids asked for.
 */
using System;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer
{
    internal class PathSolver
    {
        internal static string[] SolveItemPath(RepositoryInfo repInfo, long[] itemIds)
        {
            // Environment.TickCount counts milliseconds, so subtracting two readings gives the
            // time spent in the remote call.
            int nowTicks = Environment.TickCount;

            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repInfo.Server);

            string[] paths = itemHandler.GetLastItemNames(
                repInfo.Id,
                new LongArray(itemIds));

            logItemLast.DebugFormat(
                "SolveItemPath: [Time: {0}ms. Count: {1}]",
                Environment.TickCount - nowTicks,
                itemIds.Length);

            return paths;
        }

        static readonly ILog logItemLast = LogManager.GetLogger("ItemLastPath");

        PathSolver() { }
    }
}
