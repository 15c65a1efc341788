// Stand-in for the engine's scripting runtime profile (.NET Standard 2.1), which lets a KeyValuePair be deconstructed
// (`foreach (var (key, value) in dictionary)`); net48 lacks it.
namespace System.Collections.Generic
{
    public static class KeyValuePairDeconstruct
    {
        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
        {
            key = pair.Key;
            value = pair.Value;
        }
    }
}
