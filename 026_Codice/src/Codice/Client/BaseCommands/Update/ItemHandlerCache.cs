/*
 * Keeps one item handler per server name, so the connection is asked for a handler only once per
 * server. Server names compare with ordinal, case-insensitive rules, so names differing only in
 * case share one entry. Every lookup, whether a hit or a miss, is timed in the finally block.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Interfaces;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Update
{
    public class ItemHandlerCache
    {
        public IItemHandler Get(string server)
        {
            int initTime = StatTimer.GetTime();

            try
            {
                IItemHandler itemHandler;

                if (mItemHandlers.TryGetValue(server, out itemHandler))
                    return itemHandler;

                itemHandler = CmConnection.Get().GetItemHandler(server);

                mItemHandlers.Add(server, itemHandler);

                return itemHandler;
            }
            finally
            {
                StatTimer.UpdateTimer(
                    StatTimer.KnownTimers.timerGetItemHandler, initTime);
            }
        }

        readonly Dictionary<string, IItemHandler> mItemHandlers = new Dictionary<string, IItemHandler>(
            StringComparer.OrdinalIgnoreCase);
    }
}
