/*
 * Internal contract that computes a string key from a path and a key size.
 */
namespace Codice.Client.Commands.Matcher
{
    internal interface IKeyGenerator
    {
        string CalculateKey(
            string path, int keySize);
    }
}
