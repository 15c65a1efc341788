/*
 * Declares one void call that executes a trigger from an environment dictionary, input lines and a
 * HumanReadableMessage.
 */
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.CM.Triggers
{
    public interface IWebTriggerClient
    {
        void ExecuteTrigger(
            Dictionary<string, string> environment,
            List<string> inputLines,
            HumanReadableMessage humanReadableMessage);
    }
}
