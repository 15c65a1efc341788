/*
 * Returns an array of the given length with every slot set to one value.
 */
namespace Codice.Client.BaseCommands
{
    internal static class ArrayBuilder
    {
        internal static T[] BuildArray<T>(int length, T value)
        {
            T[] result = new T[length];

            for (int i = 0; i < length; i++)
                result[i] = value;

            return result;
        }
    }
}
