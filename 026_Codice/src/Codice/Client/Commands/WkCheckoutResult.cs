/*
 * Checkout result that adds a list of skipped per-item errors, starting empty.
 */
using System.Collections.Generic;

namespace Codice.Client.Commands
{
    public class WkCheckoutResult : WkTriggerResult
    {
        public List<ItemError> SkippedErrors = new List<ItemError>();
    }
}
