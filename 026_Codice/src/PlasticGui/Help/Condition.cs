/*
 * Pairs a string key with an arbitrary value, both fixed once constructed.
 */
using Codice.Client.Common;
using Codice.Client.Common.Threading;

namespace PlasticGui.Help
{
    public class Condition
    {
        public readonly string Key;
        public readonly object Value;

        public Condition(string key, object value)
        {
            Key = key;
            Value = value;
        }
    }
}
