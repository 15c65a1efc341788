/*
 * Runs a condition callback and adds its key and value to the result list. If the callback throws,
 * the condition is left out and the error is logged, with the stack trace at debug level. One
 * failing check therefore does not stop the rest of the list from being built.
 */
using System;
using System.Collections.Generic;

using Codice.LogWrapper;

namespace PlasticGui.Help.Conditions
{
    internal static class SecureCondition
    {
        internal static void Add(
            string key,
            Func<object> evaluator,
            List<Condition> result)
        {
            try
            {
                object value = evaluator();
                result.Add(new Condition(key, value));
            }
            catch (Exception e)
            {
                mLog.ErrorFormat("Error evaluating condition for key '{0}': {1}", key, e.Message);
                mLog.DebugFormat("Stack trace:{0}{1}", Environment.NewLine, e.StackTrace);
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("GuiHelpConditions");
    }
}
